// Stand-in for Unity's Light, Graphics, DynamicGI, QualitySettings, SystemInfo and the URP settings types (GraphicsSettings, UniversalRenderPipelineAsset, UniversalAdditionalCameraData, ShadowCastingMode, IndexFormat, RenderQueue): plain settings holders; Graphics.Blit copies pixels for real, DrawMesh draws nothing.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2,
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;

        internal override void CoreCopyFrom(Component source, Func<Object, Object> remap)
        {
            base.CoreCopyFrom(source, remap);
            EngineFields.Copy(source, this, remap);
        }
    }

    public static class Graphics
    {
        // Copies (scaled, bilinear) the source's pixels into the destination render texture.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null || source == null)
            {
                return;
            }
            Color32[] dst = dest.Pixels;
            int w = dest.width, h = dest.height;
            if (source is RenderTexture rt)
            {
                _ = rt.Pixels;
            }
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    dst[y * w + x] = source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
                }
            }
        }

        /// <summary>
        /// The material is ignored, so this is the same scaled copy as the two-argument form,
        /// whereas Unity draws the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null)
        {
        }
    }

    // Only named by a `using static` in src.
    public sealed class GraphicsBuffer
    {
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Empty here, while Unity recomputes the environment lighting.
        /// </summary>
        public static void UpdateEnvironment()
        {
        }
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class SystemInfo
    {
        // Unity's form: "Windows 11 (10.0.22000) 64bit", "Mac OS X 14.0", "Linux 6.1 ...".
        public static string operatingSystem
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    // This yields "Windows (10.0.22000.0) 64bit", with the four-part version and
                    // no product name such as 11, unlike Unity's form above.
                    return $"Windows ({Environment.OSVersion.Version}) {(Environment.Is64BitOperatingSystem ? "64bit" : "32bit")}";
                }
                if (OperatingSystem.IsMacOS())
                {
                    return $"Mac OS X {Environment.OSVersion.Version}";
                }
                return RuntimeInformation.OSDescription;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000,
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        private static RenderPipelineAsset s_Default;

        // The project renders with URP, so a URP asset with URP's default settings is active.
        public static RenderPipelineAsset defaultRenderPipeline
        {
            get => s_Default != null ? s_Default : (s_Default = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>());
            set => s_Default = value;
        }

        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline != null ? QualitySettings.renderPipeline : defaultRenderPipeline;

        public static RenderPipelineAsset renderPipelineAsset
        {
            get => defaultRenderPipeline;
            set => defaultRenderPipeline = value;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 4,
        R8G8B8A8_UNorm = 8,
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float shadowDistance { get; set; } = 50f;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
    }
}
