// Stand-in for the Unity engine: Camera. It renders nothing, but its screen/world mapping is
// computed for real, orthographic and perspective.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public bool allowDynamicResolution { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera on an object named "Main Camera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera eerste = null;
                foreach (var go in Speellus.Objecten)
                {
                    if (go._vernietigd || !go.activeInHierarchy) continue;
                    var c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.name == "Main Camera") return c;
                    eerste ??= c;
                }
                return eerste;
            }
        }

        // What a blank frame holds: the background colour when the camera clears to it, else black.
        internal static Color Scherm()
        {
            var c = main;
            return c != null && c.clearFlags == CameraClearFlags.SolidColor ? new Color(c.backgroundColor.r, c.backgroundColor.g, c.backgroundColor.b, 1f) : Color.black;
        }

        // Draws nothing; into a render texture it leaves the cleared background.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture._vulling = backgroundColor;
        }

        // Half the view's height at depth d (world units).
        float Half(float d) => orthographic ? orthographicSize : d * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Screen point in pixels (origin bottom left), z = distance along the view direction.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var t = transform;
            float h = Half(p.z);
            float nx = (p.x / pixelWidth) * 2f - 1f, ny = (p.y / pixelHeight) * 2f - 1f;
            return t.position + t.forward * p.z + t.right * (nx * h * aspect) + t.up * (ny * h);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var t = transform;
            Vector3 d = p - t.position;
            float z = Vector3.Dot(d, t.forward);
            float h = Half(z);
            float nx = Vector3.Dot(d, t.right) / (h * aspect), ny = Vector3.Dot(d, t.up) / h;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, z);
        }

        // A ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 begin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(begin, orthographic ? transform.forward : begin - transform.position);
        }
    }
}
