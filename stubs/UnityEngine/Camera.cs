// Stand-in for Unity's Camera (Unity itself is not part of this project): real projections
// between world, viewport and screen; Render() draws nothing.
using System;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Projections come from the transform, the field of view or orthographic size and the pixel
    /// rect, and Camera.main is searched among Player.Objects; unlike Unity, no image is ever
    /// produced.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float m_aspect = -1;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
        public float far { get { return farClipPlane; } set { farClipPlane = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>How many times Render() was called.</summary>
        public int renderCount { get; private set; }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.Objects)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public float aspect
        {
            get { return m_aspect > 0 ? m_aspect : pixelHeight > 0 ? pixelWidth / pixelHeight : 1f; }
            set { m_aspect = value; }
        }
        public void ResetAspect() { m_aspect = -1; }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1, 1, -1)); }
        }
        public Matrix4x4 worldToCameraMatrix { get { return cameraToWorldMatrix.inverse; } }
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(p);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1);
            float w = Math.Abs(clip.w) > 1e-12f ? clip.w : 1e-12f;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float nx = v.x * 2 - 1, ny = v.y * 2 - 1, d = v.z;
            float hy = orthographic ? orthographicSize : d * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            Vector3 c = new Vector3(nx * hy * aspect, ny * hy, -d);
            return cameraToWorldMatrix.MultiplyPoint3x4(c);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return ViewportToWorldPoint(new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z));
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }

        public void Render()
        {
            // Unlike Unity, Render draws nothing: it only counts the call and creates the target
            // texture, if one is set.
            renderCount++;
            if (targetTexture != null) targetTexture.Create();    // as Unity makes a render texture when a camera first draws into it
        }
    }
}
