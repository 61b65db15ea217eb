// Stand-in for Unity's Animator and its state types (UnityEngine): nothing animates. The animator keeps the state
// last played and the parameters set. Its controller is a blank one unless set: it lists no clips, so HasState
// is false, and the current state's clip is a blank clip of length 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const string BaseLayerName = "Base Layer";
        private static AnimationClip s_blankClip;

        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private string _state;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();

        /// <summary>Animator's hash of a state or parameter name (32-bit FNV-1a of the UTF-16 code units).</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name ?? string.Empty)
                hash = (hash ^ c) * 16777619;
            return unchecked((int)hash);
        }

        public void Play(string stateName)
        {
            _state = stateName;
        }

        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetTrigger(string name) { _parameters[name] = true; }

        public int GetInteger(string name) => _parameters.TryGetValue(name, out object value) && value is int i ? i : 0;

        /// <summary>True when the controller has a clip whose name hashes to stateID (states are named after their clips here).</summary>
        public bool HasState(int layerIndex, int stateID) =>
            layerIndex == 0 && FindClip(c => StringToHash(c.name) == stateID) != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            _state == null ? default : new AnimatorStateInfo(StringToHash(BaseLayerName + "." + _state), StringToHash(_state));

        /// <summary>One entry: the controller's clip named after the current state, else a blank clip of length 0.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = FindClip(c => c.name == _state);
            if (clip == null)
                clip = s_blankClip ?? (s_blankClip = new AnimationClip());
            return new[] { new AnimatorClipInfo(clip) };
        }

        private AnimationClip FindClip(Predicate<AnimationClip> match) =>
            runtimeAnimatorController == null ? null : Array.Find(runtimeAnimatorController.animationClips, c => c != null && match(c));
    }

    public struct AnimatorStateInfo
    {
        private readonly int m_FullPath;
        private readonly int m_Name;
        private readonly bool m_Valid;

        internal AnimatorStateInfo(int fullPathHash, int shortNameHash)
        {
            m_FullPath = fullPathHash;
            m_Name = shortNameHash;
            m_Valid = true;
        }

        /// <summary>True when name is the state's name or its full path ("Base Layer.Name").</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return m_Valid && (hash == m_FullPath || hash == m_Name);
        }
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip m_Clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            m_Clip = clip;
        }

        public AnimationClip clip => m_Clip;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length { get; internal set; }
    }
}
