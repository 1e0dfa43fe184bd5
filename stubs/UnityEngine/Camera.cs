// Stand-in for the Unity engine's Camera: a full-screen perspective (or orthographic) camera looking along its
// transform's forward, with the projection helpers the game uses; Camera.main is the first live camera tagged
// "MainCamera" (or, failing that, named "Main Camera").
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float _aspect = -1f;

        public Camera()
        {
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            orthographicSize = 5f;
            backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        }

        public float fieldOfView { get; set; }

        public float nearClipPlane { get; set; }

        public float farClipPlane { get; set; }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; }

        public float depth { get; set; }

        public Color backgroundColor { get; set; }

        // Screen.width / Screen.height unless set.
        public float aspect
        {
            get { return _aspect > 0f ? _aspect : (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        public void ResetAspect()
        {
            _aspect = -1f;
        }

        public static Camera main
        {
            get
            {
                Camera named = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled)
                    {
                        continue;
                    }
                    if (camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                    // The fallback to a camera named "Main Camera" is stub behaviour; Unity's
                    // Camera.main only considers cameras tagged MainCamera and otherwise gives
                    // null.
                    if (named == null && camera.gameObject.name == "Main Camera")
                    {
                        named = camera;
                    }
                }
                return named;
            }
        }

        // Viewport: (0,0) bottom left, (1,1) top right, z = distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = SceneQuery.Rotate(SceneQuery.Inverse(transform.rotation), position - transform.position);
            float halfHeight = HalfHeight(local.z);
            float halfWidth = halfHeight * aspect;
            float x = halfWidth != 0f ? local.x / halfWidth : 0f;
            float y = halfHeight != 0f ? local.y / halfHeight : 0f;
            return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + SceneQuery.Rotate(transform.rotation, local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            // The viewport always covers the whole screen here, because the stub has no camera
            // rect, unlike Unity.
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        // Starts on the near plane; perspective rays spread from the camera position, orthographic ones go along forward.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 direction = orthographic ? SceneQuery.Rotate(transform.rotation, new Vector3(0f, 0f, 1f)) : origin - transform.position;
            return new Ray(origin, direction);
        }

        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * System.MathF.Tan(fieldOfView * 0.5f * System.MathF.PI / 180f);
        }
    }
}
