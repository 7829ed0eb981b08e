// Stand-in for the engine's UnityEngine.Camera: an orthographic camera with the engine's screen/viewport/world conversions (engine not available here; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> _cameras = new List<Camera>();

        public Camera()
        {
            _cameras.Add(this);
        }

        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // The first enabled camera tagged MainCamera; without one, the first enabled camera.
        public static Camera main
        {
            get
            {
                _cameras.RemoveAll(c => c._destroyed);
                Camera first = null;
                foreach (var camera in _cameras)
                {
                    if (camera.gameObject is null || camera.gameObject._isPrefab || !camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    first = first ?? camera;
                }
                return first;
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        // The screen z is the distance in front of the camera along its forward axis.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var viewport = ScreenToViewportPoint(position);
            var height = 2f * orthographicSize;
            var local = new Vector3((viewport.x - 0.5f) * height * aspect, (viewport.y - 0.5f) * height, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var height = 2f * orthographicSize;
            var width = height * aspect;
            return new Vector3((local.x / width + 0.5f) * pixelWidth, (local.y / height + 0.5f) * pixelHeight, local.z);
        }
    }
}
