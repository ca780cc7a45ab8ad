/*
 * Imports a DWG drawing into the scene through a singleton component that is created on first use.
 * A dialog pick or a direct path starts a coroutine that reads the document and extracts shapes
 * and texts in chunks. It then replaces any previous drawing with a new line-renderer object and a
 * new fill-renderer object. The global loading bar is driven only when the import is started
 * through ImportFromPath, and the coroutine variant leaves it to the caller. The active renderers
 * and their source path are the shared state that ClearDrawing tears down and the public
 * properties expose.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using TriLibCore.SFB;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Singleton that reads a .dwg file via ACadSharp, extracts its shapes and texts
    /// on the XY plane, and places them in the scene.
    ///
    /// Pipeline: read and extract in a coroutine → line and fill renderers on the main thread.
    /// </summary>
    public class DwgImportManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake or by the Instance getter; a second component destroys its own GameObject
        /// in Awake so only one stays active.
        /// </summary>
        private static DwgImportManager _instance;

        private DwgDrawingRenderer _activeDrawing;
        private DwgFillRenderer _activeFills;
        private string _activeDrawingPath;

        /// <summary>
        /// Loading-bar fractions: reading ends at 0.5, extraction fills 0.5 to 0.8, mesh building
        /// runs up to 0.92, and completion sets 1.
        /// </summary>
        const float ReadPhaseEnd = 0.50f;
        const float ExtractPhaseEnd = 0.80f;
        const float MeshBuildPhaseEnd = 0.92f;

        /// <summary>
        /// Shared by every import so each final success or failure message stays visible for 0.8 s
        /// before the bar hides.
        /// </summary>
        private static readonly WaitForSeconds FinalMessageHold = new WaitForSeconds(0.8f);

        public static DwgImportManager Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as null, so a
                // fresh GameObject is created after the old one is destroyed.
                if (_instance == null)
                {
                    var go = new GameObject("[DwgImportManager]");
                    _instance = go.AddComponent<DwgImportManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only the line renderer is checked; ClearDrawing and ImportInternal set both renderers
        /// together.
        /// </summary>
        public bool HasDrawing => _activeDrawing != null;
        public DwgDrawingRenderer ActiveDrawing => _activeDrawing;
        public DwgFillRenderer ActiveFills => _activeFills;
        public string ActiveDrawingPath => _activeDrawingPath;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        // ---------------------------------------------------------------
        // Public entry points
        // ---------------------------------------------------------------

        public void ImportFromDialog()
        {
            var extensions = new[]
            {
                new ExtensionFilter("DWG Files", "dwg")
            };

            // The dialog is asynchronous and single-selection; the chosen files arrive in
            // OnFileSelected.
            StandaloneFileBrowser.OpenFilePanelAsync(
                "Import DWG Drawing",
                null,
                extensions,
                false,
                OnFileSelected);
        }

        public void ImportFromPath(string dwgPath)
        {
            StartCoroutine(ImportInternal(dwgPath, manageLoadingBar: true));
        }

        /// <summary>
        /// Returns the enumerator without starting it, so the caller must run or yield it; no
        /// loading bar is shown.
        /// </summary>
        public IEnumerator ImportFromPathCoroutine(string dwgPath)
        {
            return ImportInternal(dwgPath, manageLoadingBar: false);
        }

        private IEnumerator ImportInternal(string dwgPath, bool manageLoadingBar)
        {
            Debug.Log($"[DwgImportManager] Importing: {dwgPath}");

            var bar = manageLoadingBar ? GlobalLoadingBar.Instance : null;
            if (bar != null)
            {
                bar.Show("Reading DWG file...");
                bar.SetProgress(ReadPhaseEnd);
            }
            // Yields a frame so the bar can draw before the blocking read.
            yield return null;

            CadDocument doc = DwgParser.ReadDocument(dwgPath);
            // A failed read ends the import with the previous drawing still in place, because
            // ClearDrawing runs only after extraction succeeds.
            if (doc == null)
            {
                if (bar != null) { bar.SetProgress(1f, "DWG import failed"); yield return FinalMessageHold; bar.Hide(); }
                yield break;
            }

            if (bar != null) bar.SetProgress(ReadPhaseEnd, "Processing shapes...");
            yield return null;

            DwgData data = null;
            // Waits for the chunked extraction; data stays null unless onComplete hands back a
            // result.
            yield return DwgParser.ExtractDataCoroutine(doc, dwgPath,
                onProgress: (processed, total) =>
                {
                    if (bar == null) return;
                    // Maps chunk progress into 0.5–0.8. For example, 300 of 1200 entities gives t
                    // 0.25 and bar 0.575. A total of zero counts as finished.
                    float t = total > 0 ? (float)processed / total : 1f;
                    float mapped = ReadPhaseEnd + (ExtractPhaseEnd - ReadPhaseEnd) * t;
                    bar.SetProgress(mapped, $"Processing shapes ({processed} / {total})...");
                },
                onComplete: result => data = result,
                entitiesPerChunk: 200);

            if (data == null)
            {
                if (bar != null) { bar.SetProgress(1f, "DWG import failed"); yield return FinalMessageHold; bar.Hide(); }
                yield break;
            }

            if (bar != null) bar.SetProgress(ExtractPhaseEnd, "Building meshes...");
            yield return null;

            // The old drawing is destroyed only here, after both the read and the extraction have
            // succeeded.
            ClearDrawing();

            _activeDrawingPath = dwgPath;
            string baseName = Path.GetFileName(dwgPath);

            var lineGo = new GameObject($"[Drawing] {baseName}");
            _activeDrawing = lineGo.AddComponent<DwgDrawingRenderer>();

            var fillGo = new GameObject($"[Drawing Fills] {baseName}");
            _activeFills = fillGo.AddComponent<DwgFillRenderer>();

            if (bar != null) bar.SetProgress(0.86f, "Rendering lines...");
            yield return null;

            // ClearDrawing has just done this reset too; either way it happens before the new data
            // is rendered.
            if (DwgShapeManager.Exists)
                DwgShapeManager.Instance.ResetForNewDrawing();

            _activeDrawing.Render(data);
            _activeFills.Initialize(data);

            if (bar != null) bar.SetProgress(MeshBuildPhaseEnd, "Finalizing...");
            yield return null;

            // Drawing size is converted to meters for the log only. For example, 12000 by 8000
            // units with a factor of 0.001 logs 12.0 x 8.0 m.
            Vector2 sizeDwg = data.BoundsMax - data.BoundsMin;
            float worldW = sizeDwg.x * data.UnitsToMeters;
            float worldD = sizeDwg.y * data.UnitsToMeters;
            Debug.Log(
                $"[DwgImportManager] Imported {data.Shapes.Count} shapes, " +
                $"{data.Texts.Count} texts, " +
                $"size: {worldW:F1} x {worldD:F1} m " +
                $"(units: {data.InsUnits}, factor: {data.UnitsToMeters})");

            if (bar != null)
            {
                bar.SetProgress(1f, "DWG imported");
                yield return FinalMessageHold;
                bar.Hide();
            }
        }

        /// <summary>
        /// Fields are nulled straight away, so HasDrawing reads false at once even though Unity
        /// destroys the objects later in the frame.
        /// </summary>
        public void ClearDrawing()
        {
            if (DwgShapeManager.Exists)
                DwgShapeManager.Instance.ResetForNewDrawing();

            if (_activeFills != null)
            {
                Destroy(_activeFills.gameObject);
                _activeFills = null;
            }

            if (_activeDrawing != null)
            {
                Destroy(_activeDrawing.gameObject);
                _activeDrawing = null;
                // The path is cleared only when a line renderer existed.
                _activeDrawingPath = null;
            }
        }

        private void OnFileSelected(System.Collections.Generic.IList<ItemWithStream> files)
        {
            if (files == null || files.Count == 0) return;

            // Only the first selected item is used, and its Name is taken as the file path.
            string path = files[0].Name;
            if (string.IsNullOrEmpty(path)) return;

            ImportFromPath(path);
        }
    }
}
