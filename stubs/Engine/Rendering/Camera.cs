// Stand-in for Unity's UnityEngine.Camera (real perspective and orthographic projection with Unity's conventions; Render only clears the target texture).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    // The camera looks along +Z of its transform (position and rotation; scale is ignored);
    // screen and viewport origins are bottom-left; screen z and viewport z are the distance
    // along the camera's forward axis in world units.
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;

        public static Camera current { get; private set; }

        internal override void CoreCopyFrom(Component source, Func<Object, Object> remap)
        {
            base.CoreCopyFrom(source, remap);
            EngineFields.Copy(source, this, remap);
        }

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (Camera cam in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (cam != null && cam.isActiveAndEnabled && cam.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera cam in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (cam != null && cam.isActiveAndEnabled)
                    {
                        list.Add(cam);
                    }
                }
                return list.ToArray();
            }
        }

        public Rect rect
        {
            get => m_Rect;
            set => m_Rect = value;
        }

        // The viewport rect in pixels of the screen (or of the target texture).
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax);
                float y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set => m_Aspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float a = aspect;
                if (orthographic)
                {
                    float s = orthographicSize;
                    return Matrix4x4.Ortho(-s * a, s * a, -s, s, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, a, nearClipPlane, farClipPlane);
            }
        }

        // OpenGL-style view matrix: camera space looks down -Z (as Unity's worldToCameraMatrix).
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * view;
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return ViewportToScreenPoint(v);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            double z = local.z;
            double nx, ny;
            if (orthographic)
            {
                double halfH = orthographicSize;
                nx = local.x / (halfH * aspect);
                ny = local.y / halfH;
            }
            else
            {
                double tan = Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
                nx = local.x / (z * tan * aspect);
                ny = local.y / (z * tan);
            }
            return new Vector3((float)((nx + 1.0) * 0.5), (float)((ny + 1.0) * 0.5), (float)z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            double nx = position.x * 2.0 - 1.0;
            double ny = position.y * 2.0 - 1.0;
            double z = position.z;
            double lx, ly;
            if (orthographic)
            {
                double halfH = orthographicSize;
                lx = nx * halfH * aspect;
                ly = ny * halfH;
            }
            else
            {
                double tan = Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
                lx = nx * z * tan * aspect;
                ly = ny * z * tan;
            }
            return transform.position + transform.rotation * new Vector3((float)lx, (float)ly, (float)z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z);
        }

        // The ray starts on the near plane; perspective rays point away from the camera position,
        // orthographic rays along the camera's forward axis.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        // Nothing is drawn: the target texture (if any) is cleared to the background colour.
        public void Render()
        {
            Camera previous = current;
            current = this;
            try
            {
                if (targetTexture != null)
                {
                    // Only SolidColor uses backgroundColor. Skybox, Depth and Nothing all fill
                    // black here, whereas Unity draws the skybox for Skybox, keeps the colour for
                    // Depth and leaves the texture untouched for Nothing.
                    targetTexture.Fill(clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.black);
                }
            }
            finally
            {
                current = previous;
            }
        }
    }
}
