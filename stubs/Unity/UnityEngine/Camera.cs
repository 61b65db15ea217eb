// Stand-in for Unity's Camera (UnityEngine): an orthographic camera at 100 pixels a world unit, centred
// on its position; main is the enabled live camera tagged "MainCamera". Draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float PixelsPerUnit = 100f;

        public int cullingMask { get; set; } = -1;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var found = new List<Camera>();
                foreach (Object o in EngineLoop.LiveObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled) found.Add((Camera)o);
                return found.ToArray();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - pixelWidth / 2f) / PixelsPerUnit,
                               p.y + (position.y - pixelHeight / 2f) / PixelsPerUnit, p.z + position.z);
        }

        /// <summary>The pixel a world point falls on; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) * PixelsPerUnit + pixelWidth / 2f,
                               (position.y - p.y) * PixelsPerUnit + pixelHeight / 2f, position.z - p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), new Vector3(0f, 0f, 1f));
        }
    }
}
