// Stand-in for Unity's ISerializationCallbackReceiver (UnityEngine): hooks Unity's serializer calls around
// serializing and deserializing an object.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
