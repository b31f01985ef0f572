// Plain stand-in for the Unity engine (not Unity's code): cameras (orthographic 2D math) and the screen.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        Rect viewportRect = new Rect(0f, 0f, 1f, 1f);
        float aspectValue;
        bool aspectSet;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Normalized viewport rectangle, clamped to 0..1 as Unity does.
        public Rect rect
        {
            get { return viewportRect; }
            set
            {
                float xMin = Mathf.Clamp01(value.xMin), yMin = Mathf.Clamp01(value.yMin);
                float xMax = Mathf.Clamp01(value.xMax), yMax = Mathf.Clamp01(value.yMax);
                viewportRect = Rect.MinMaxRect(xMin, yMin, Mathf.Max(xMin, xMax), Mathf.Max(yMin, yMax));
            }
        }

        float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetWidth, h = targetHeight;
                return new Rect(viewportRect.x * w, viewportRect.y * h, viewportRect.width * w, viewportRect.height * h);
            }
            set
            {
                float w = targetWidth, h = targetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        // Width over height of the pixel rect, unless set.
        public float aspect
        {
            get
            {
                if (aspectSet) return aspectValue;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { aspectValue = value; aspectSet = true; }
        }

        /// <summary>
        /// A perspective camera is mapped here as orthographic with half-height 1, whereas Unity
        /// projects it through its field of view and depth.
        /// </summary>
        float halfHeight { get { return orthographic ? orthographicSize : 1f; } }
        float halfWidth { get { return halfHeight * aspect; } }

        // World <-> viewport, orthographic; the camera looks down +z, unrotated.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(
                (position.x - c.x) / (2f * halfWidth) + 0.5f,
                (position.y - c.y) / (2f * halfHeight) + 0.5f,
                position.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(
                c.x + (position.x - 0.5f) * 2f * halfWidth,
                c.y + (position.y - 0.5f) * 2f * halfHeight,
                c.z + position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(
                p.width != 0f ? (position.x - p.x) / p.width : 0f,
                p.height != 0f ? (position.y - p.y) / p.height : 0f,
                position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        // Set by the host (Unity's are read-only); SetResolution also sets them.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
