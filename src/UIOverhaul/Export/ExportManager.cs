/*
 * Runs the PDF export as a chain of callbacks around one coroutine. ExportPdf picks a cover
 * source, and OnCoverImageChosen starts ExportPdfCoroutine. The coroutine gathers products, area
 * totals, user details and the logo into ExportData, builds the PDF and opens an asynchronous save
 * dialog, after which OnSaveFileSelected writes the file. The PDF bytes wait in _pdfBytes between
 * the coroutine and the dialog callback, and _isExporting stays set across that gap. Each ending
 * path (success, cancel or failure) clears both fields and hides the loading bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UIOverhaul.Auth;
using UIOverhaul.GroundArea;
using UIOverhaul.Screenshot;
using UIOverhaul.SaveLoad;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Orchestrates the PDF export flow:
    ///   1. Let the user pick a cover image (top-down render or a saved screenshot).
    ///   2. Collect ExportData (product counts, area summary, user, date, project name).
    ///   3. Render the PDF via PdfReportBuilder.
    ///   4. Show a native save dialog and write the file to disk.
    /// </summary>
    public class ExportManager : MonoBehaviour
    {
        private static ExportManager _instance;

        public static ExportManager Instance
        {
            get
            {
                // Creates a host object on first access, so callers never receive null.
                if (_instance == null)
                {
                    GameObject go = new GameObject("[ExportManager]");
                    _instance = go.AddComponent<ExportManager>();
                }

                return _instance;
            }
        }

        private void Awake()
        {
            // A second instance destroys itself, keeping the first one as the singleton.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        private void OnDestroy()
        {
            // Clearing only when this is the current instance lets a discarded duplicate die
            // without unsetting the real one.
            if (_instance == this)
                _instance = null;
        }

        private static readonly ExtensionFilter[] PdfFilter = new[]
        {
            new ExtensionFilter("PDF Document", "pdf")
        };

        private bool _isExporting;
        private byte[] _pdfBytes;

        /// <summary>
        /// Begin the export flow. Prompts for a cover image first, then
        /// collects data, builds the PDF, and prompts for a save location.
        /// </summary>
        public void ExportPdf()
        {
            // Blocks re-entry while a previous run is still waiting on the save dialog.
            if (_isExporting)
            {
                Debug.LogWarning("[ExportManager] ExportPdf called while a previous export is still running; ignoring.");
                return;
            }

            // No saved screenshots: skip the picker and use the top-down render.
            if (ScreenshotGallery.List(null).Count == 0)
            {
                OnCoverImageChosen(new PdfImagePicker.Choice(PdfImagePicker.ChoiceKind.TopDown, null));
                return;
            }

            PdfImagePicker.Instance.Show(OnCoverImageChosen);
        }

        private void OnCoverImageChosen(PdfImagePicker.Choice choice)
        {
            // Cancelling the picker ends the flow before any state is set.
            if (choice.Kind == PdfImagePicker.ChoiceKind.Cancelled)
                return;

            StartCoroutine(ExportPdfCoroutine(choice));
        }

        private IEnumerator ExportPdfCoroutine(PdfImagePicker.Choice choice)
        {
            _isExporting = true;

            var bar = GlobalLoadingBar.Instance;

            // ---- Resolve cover image bytes ----
            byte[] coverImageBytes = null;
            // A gallery file that is missing or unreadable leaves the bytes null, which falls
            // through to the top-down capture below.
            if (choice.Kind == PdfImagePicker.ChoiceKind.Gallery && !string.IsNullOrEmpty(choice.GalleryPath))
            {
                bar.Show("Loading selected image...");
                bar.SetProgress(0.1f);

                try
                {
                    if (File.Exists(choice.GalleryPath))
                        coverImageBytes = File.ReadAllBytes(choice.GalleryPath);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[ExportManager] Failed to read gallery image '{choice.GalleryPath}': {ex.Message}");
                    coverImageBytes = null;
                }
            }

            if (coverImageBytes == null)
            {
                // Default = top-down screenshot.
                bar.Show("Capturing screenshot...");
                bar.SetProgress(0.1f);
                // C# forbids yield return inside a try block that has a catch clause, so the
                // capture is awaited here, before the try.
                yield return SceneScreenshotCapture.Instance.CaptureTopDown();
                coverImageBytes = SceneScreenshotCapture.Instance.ResultBytes;
            }

            Debug.Log("[ExportManager] Cover image bytes: " + (coverImageBytes != null ? coverImageBytes.Length.ToString() : "NULL"));
            bar.SetProgress(0.3f, "Collecting project data...");

            try
            {
                // ---- Count products by ProductCode ----
                SceneObject[] sceneObjects = UnityEngine.Object.FindObjectsByType<SceneObject>(FindObjectsSortMode.None);
                Dictionary<string, int> productCounts = new Dictionary<string, int>();

                foreach (SceneObject obj in sceneObjects)
                {
                    // Inactive objects and objects with an empty product code are not counted.
                    // Each remaining code maps to the number of objects that carry it.
                    if (obj == null || !obj.gameObject.activeInHierarchy)
                        continue;

                    string productCode = obj.ProductCode;
                    if (string.IsNullOrEmpty(productCode))
                        continue;

                    if (productCounts.ContainsKey(productCode))
                        productCounts[productCode]++;
                    else
                        productCounts[productCode] = 1;
                }

                // ---- Compute area summary ----
                AreaSummary areaSummary = AreaSummary.Empty;
                string[] areaLabels = Array.Empty<string>();

                if (GroundAreaManager.Exists && GroundAreaManager.Instance.Areas.Count > 0)
                {
                    areaSummary = MaterialAreaCalculator.Calculate(GroundAreaManager.Instance.Areas);

                    if (areaSummary.Materials != null)
                    {
                        // Labels run parallel to Materials, index for index.
                        areaLabels = new string[areaSummary.Materials.Length];
                        for (int i = 0; i < areaSummary.Materials.Length; i++)
                            areaLabels[i] = GroundMaterialDefs.DisplayName(areaSummary.Materials[i].Material);
                    }
                }

                // ---- User info ----
                string userName = null;
                string userFirm = null;
                string userPhone = null;
                string userEmail = null;

                // Without a signed-in user, all four fields stay null.
                if (SessionManager.Exists && SessionManager.Instance.CurrentUser != null)
                {
                    var profile = SessionManager.Instance.CurrentUser;
                    userName = profile.name_surname;
                    userFirm = profile.firm;
                    userPhone = profile.phone;
                    userEmail = profile.email;
                }

                // ---- Load logo from Resources ----
                byte[] logoPngBytes = null;
                Texture2D logoTex = Resources.Load<Texture2D>("Icons/alvobex-logo-beltalor-2111");
                if (logoTex != null)
                {
                    // Blit through a temporary render texture so the logo can be
                    // read back into an RGBA32 texture and encoded as PNG.
                    var readbackRT = RenderTexture.GetTemporary(logoTex.width, logoTex.height, 0);
                    Graphics.Blit(logoTex, readbackRT);
                    RenderTexture.active = readbackRT;

                    var readable = new Texture2D(logoTex.width, logoTex.height, TextureFormat.RGBA32, false);
                    readable.ReadPixels(new Rect(0, 0, logoTex.width, logoTex.height), 0, 0);
                    readable.Apply();

                    // The active render target is restored before the temporary texture returns to
                    // the pool, and the readable copy is destroyed once it is encoded.
                    RenderTexture.active = null;
                    RenderTexture.ReleaseTemporary(readbackRT);

                    logoPngBytes = readable.EncodeToPNG();
                    Destroy(readable);
                }

                // ---- Build export data ----
                bar.SetProgress(0.5f, "Generating PDF...");

                ExportData data = new ExportData
                {
                    ProjectName = SaveLoadManager.Instance.ProjectName,
                    Date = DateTime.Now,
                    UserName = userName,
                    UserFirm = userFirm,
                    UserPhone = userPhone,
                    UserEmail = userEmail,
                    LogoPng = logoPngBytes,
                    ScreenshotPng = coverImageBytes,
                    Products = productCounts,
                    AreaSummary = areaSummary,
                    MaterialDisplayNames = areaLabels,
                };

                // ---- Generate PDF ----
                _pdfBytes = PdfReportBuilder.Build(data);

                // ---- Open save dialog ----
                bar.SetProgress(0.8f, "Saving...");

                // The save result arrives later in OnSaveFileSelected, so this coroutine ends with
                // _isExporting still set.
                string defaultFilename = SanitizeFileName(data.ProjectName);

                StandaloneFileBrowser.SaveFilePanelAsync(
                    "Export PDF",
                    null,
                    defaultFilename,
                    PdfFilter,
                    OnSaveFileSelected);
            }
            catch (Exception ex)
            {
                // A failure here resets the flag itself, because no save callback will follow.
                Debug.LogError($"[ExportManager] Export failed: {ex}");
                bar.Hide();
                ErrorDialog.Show("PDF export failed", ex.ToString());
                _isExporting = false;
            }
        }

        private void OnSaveFileSelected(ItemWithStream item)
        {
            var bar = GlobalLoadingBar.Instance;

            // A cancelled dialog returns no item or an empty name, and the flow then ends quietly.
            if (item == null || string.IsNullOrEmpty(item.Name) || _pdfBytes == null)
            {
                bar.Hide();
                _isExporting = false;
                _pdfBytes = null;
                return;
            }

            string outputPath = item.Name;
            // Example: a chosen name "plan" is written as "plan.pdf", while "Plan.PDF" is kept as
            // is.
            if (!outputPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                outputPath += ".pdf";

            // Write atomically: temp + move.
            string tempPath = outputPath + ".tmp";
            try
            {
                // The bytes go to a temporary file first, so a failed write leaves an existing PDF
                // at the target path untouched. The old file is deleted only once the new bytes
                // are on disk, because the two-argument File.Move does not overwrite.
                File.WriteAllBytes(tempPath, _pdfBytes);

                if (File.Exists(outputPath))
                    File.Delete(outputPath);

                File.Move(tempPath, outputPath);

                bar.SetProgress(1f, "PDF exported!");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ExportManager] Write failed: {ex}");
                bar.Hide();
                ErrorDialog.Show("Saving the PDF failed", ex.ToString());

                // Clean up temp file on failure.
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            }
            finally
            {
                // Runs on success and failure alike. The bar stays up for one second so the
                // completion message can be read.
                _pdfBytes = null;
                _isExporting = false;
                StartCoroutine(HideBarAfterDelay(1.0f));
            }
        }

        private static string SanitizeFileName(string name)
        {
            // An empty project name falls back to a generated default name.
            if (string.IsNullOrEmpty(name))
                return SaveLoadManager.GenerateDefaultProjectName();

            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Example: "Front/Back" becomes "Front_Back".
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                    chars[i] = '_';
            }

            return new string(chars);
        }

        private static IEnumerator HideBarAfterDelay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            GlobalLoadingBar.Instance.Hide();
        }
    }
}
