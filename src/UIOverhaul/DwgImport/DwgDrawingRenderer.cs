/*
 * Builds a DwgData into child GameObjects of this component: one mesh object per layer from
 * DwgMeshBuilder and one flat TextMeshPro label per non-blank text. Everything is shifted so the
 * bounds centre sits at the local origin and is scaled from drawing units to meters. Nothing is
 * built until Render is called, and each call clears the previous children first. Layer meshes are
 * kept in _layerMeshes with their original colours, so ApplyThemeColors can recolour them after
 * each Render and on every theme change while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// MonoBehaviour that owns the imported DWG drawing GameObject hierarchy.
    /// Reads a <see cref="DwgData"/>, builds mesh-based line segments
    /// under itself, also emits TextMeshPro labels for TEXT/MTEXT entities.
    /// </summary>
    public class DwgDrawingRenderer : MonoBehaviour
    {
        // Visible polyline rendering uses width-expanded quad meshes per layer.
        private const float LineWidth = 0.03f;
        /// <summary>
        /// Lines sit slightly above y = 0, and text is placed 0.001 higher still so labels draw
        /// over the lines.
        /// </summary>
        private const float GroundY = 0.005f;

        /// <summary>
        /// One material shared by every layer of every drawing renderer; it is created on first
        /// use.
        /// </summary>
        private static UnityEngine.Material _lineMaterial;

        public DwgData Data { get; private set; }

        public void Render(DwgData data)
        {
            Data = data;
            // Clearing first makes repeated Render calls replace the drawing instead of stacking a
            // second one on top.
            Clear();

            // Use bounds center as coordinate origin so the drawing is centered near (0, 0).
            Vector2 centerDwg = (data.BoundsMin + data.BoundsMax) * 0.5f;

            // DWG coords are in native drawing units; convert to Unity meters.
            float toMeters = data.UnitsToMeters > 0f ? data.UnitsToMeters : 0.001f;

            // ---- Visible polylines (width-expanded meshes per layer) ----
            RenderWithMeshes(data, centerDwg, toMeters);

            // ---- Text labels ----
            RenderTexts(data, centerDwg, toMeters);

            // Apply the current UI theme to all layer meshes
            ApplyThemeColors(AppShell.Instance.CurrentTheme);

            Debug.Log($"[DwgDrawingRenderer] Rendered {data.Shapes.Count} shapes, " +
                      $"{data.Texts.Count} texts (units×{toMeters})");
        }

        /// <summary>
        /// Subscribing on enable and unsubscribing on disable stops theme changes from reaching a
        /// disabled or destroyed renderer. If AppShell is missing at enable time, no subscription
        /// is made, but Render still applies the theme once.
        /// </summary>
        private void OnEnable()
        {
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged += ApplyThemeColors;
        }

        private void OnDisable()
        {
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= ApplyThemeColors;
        }

        private void OnDestroy() => DestroyLayerMeshes();

        private void DestroyLayerMeshes()
        {
            foreach (var entry in _layerMeshes)
                if (entry?.Mesh != null) Destroy(entry.Mesh);
        }

        public void Clear()
        {
            // Destroy takes effect at the end of the frame; the loop counts down over the current
            // children.
            for (int i = transform.childCount - 1; i >= 0; i--)
                Destroy(transform.GetChild(i).gameObject);

            DestroyLayerMeshes();

            // Forgets the old layer entries so later theme changes no longer touch meshes from a
            // previous drawing.
            _layerMeshes.Clear();
        }

        /// <summary>
        /// Always recolours from OriginalColors, not from the mesh's current colours, so switching
        /// themes back and forth never compounds the brightening or darkening.
        /// </summary>
        private void ApplyThemeColors(ShellTheme theme)
        {
            bool darkTheme = (theme == ShellTheme.Dark);
            int count = 0;

            // Remap vertex colors on each layer mesh
            foreach (var entry in _layerMeshes)
            {
                if (entry?.Mesh == null || entry.OriginalColors == null) continue;

                var remapped = new UnityEngine.Color32[entry.OriginalColors.Length];
                for (int i = 0; i < remapped.Length; i++)
                    remapped[i] = DwgColorPalette.Remap(entry.OriginalColors[i], darkTheme);

                entry.Mesh.SetColors(remapped);
                count++;
            }

            Debug.Log($"[DwgDrawingRenderer] Theme '{theme}' applied to {count} layer mesh(es)");
        }

        // ------------------------------------------------------------------ mesh builder entry

        private readonly List<DwgLayerMesh> _layerMeshes = new();

        /// <summary>
        /// Each layer returned by the builder gets its own child named after the layer, with the
        /// shared line material and shadows switched off.
        /// </summary>
        private void RenderWithMeshes(DwgData data, Vector2 centerDwg, float toMeters)
        {
            var layerMeshes = DwgMeshBuilder.Build(
                data.Shapes,
                centerDwg,
                toMeters,
                lineHalfWidth: 0.015f,
                groundY: GroundY);

            var material = GetLineMaterial();

            foreach (var lm in layerMeshes)
            {
                var go = new GameObject("Layer_" + lm.LayerName);
                go.transform.SetParent(transform, false);

                var mf = go.AddComponent<MeshFilter>();
                // sharedMesh places the very Mesh object held in _layerMeshes on the filter, so
                // SetColors in ApplyThemeColors changes what is drawn.
                mf.sharedMesh = lm.Mesh;

                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = material;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;

                _layerMeshes.Add(lm);
            }
        }

        // ------------------------------------------------------------------ text renderer

        private void RenderTexts(DwgData data, Vector2 centerDwg, float toMeters)
        {
            if (data.Texts == null || data.Texts.Count == 0) return;

            foreach (var text in data.Texts)
            {
                if (string.IsNullOrWhiteSpace(text.Content)) continue;

                var go = new GameObject("Text_" + text.LayerName);
                go.transform.SetParent(transform, false);

                // Example: a position of (1500, 2000) with centre (1000, 1000) and toMeters 0.001
                // gives local x 0.5 and z 1.0.
                float x = (text.Position.x - centerDwg.x) * toMeters;
                float z = (text.Position.y - centerDwg.y) * toMeters;
                go.transform.localPosition = new Vector3(x, GroundY + 0.001f, z);

                // Lay the text flat (top-down view), turned by the entity's rotation
                go.transform.localRotation = Quaternion.Euler(90f, -text.RotationDeg, 0f);

                // Scale so the label matches the entity's height in meters.
                float worldHeight = text.Height * toMeters;
                // Example: a height of 250 units at 0.001 gives a uniform scale of 0.25 for the
                // whole label.
                go.transform.localScale = Vector3.one * worldHeight;

                var tmp = go.AddComponent<TextMeshPro>();
                tmp.text = text.Content;
                tmp.fontSize = 4f; // multiplied by scale → final world size
                // Labels use the entity colour as is; ApplyThemeColors only recolours layer
                // meshes.
                tmp.color = text.Color;
                tmp.alignment = TextAlignmentOptions.Center;
                // With word wrapping off, a label always stays on one line whatever its length.
                tmp.enableWordWrapping = false;

                // Use the project's standard TMP font asset if available so the label
                // looks consistent with the rest of the UI. Falls back silently to default.
                var pipelineFont = TMP_Settings.defaultFontAsset;
                if (pipelineFont != null) tmp.font = pipelineFont;

                // TextMeshPro brings its own MeshRenderer, so shadows are turned off on it here
                // just as on the line meshes.
                var meshRenderer = go.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    meshRenderer.receiveShadows = false;
                }
            }
        }

        // ------------------------------------------------------------------ material

        private static Material GetLineMaterial()
        {
            if (_lineMaterial != null) return _lineMaterial;

            // Prefer the vertex-color sprite shader; fall back to Unlit/Color.
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
                shader = Shader.Find("Unlit/Color");

            // Sprites/Default draws vertex colours, which is what lets the colours set by
            // ApplyThemeColors show up.
            var mat = new Material(shader);
            mat.name = "DwgDrawingLine";

            _lineMaterial = mat;
            return _lineMaterial;
        }
    }
}
