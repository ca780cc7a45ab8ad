/*
 * Moves every active SceneObject under one temporary root, asks the user for a save path, writes
 * that root to GLB or FBX, then returns each object to its previous parent at its previous sibling
 * index. Export gathers the objects, records their parents in _originalParents and opens the
 * asynchronous save dialog. OnSavePathSelected runs when the dialog returns, whether or not the
 * user cancelled. It is the only place the objects are put back and _isExporting is cleared, so
 * that flag blocks a second export until the first has fully finished. Progress and the outcome
 * are shown on the shared loading bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using TriLibCore.SFB;
using UIOverhaul.Export.GlbBridge;
using UIOverhaul.SaveLoad;
using UIOverhaul.UI;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Orchestrates exporting the scene's SceneObjects to GLB or FBX by re-parenting them
    /// under a temp root and invoking the appropriate runtime exporter.
    /// </summary>
    public class SceneExporter : MonoBehaviour
    {
        /// <summary>
        /// Save-dialog filters; Export picks one of the two by format so the dialog offers only the
        /// matching extension.
        /// </summary>
        private static readonly ExtensionFilter[] GlbFilter = {
            new ExtensionFilter("GLB File", "glb")
        };
        private static readonly ExtensionFilter[] FbxFilter = {
            new ExtensionFilter("FBX File", "fbx")
        };

        /// <summary>
        /// Singleton slot: set by Awake or by the lazy getter, and cleared in OnDestroy.
        /// </summary>
        private static SceneExporter _instance;
        /// <summary>
        /// Set only after objects have actually been reparented and cleared only in
        /// OnSavePathSelected; while it is true, ExportGlb and ExportFbx return at once.
        /// </summary>
        private bool _isExporting;

        // Track original parents for restoration after export
        private List<(Transform obj, Transform parent, int siblingIndex)> _originalParents;

        /// <summary>
        /// Creates a new GameObject carrying this component on first access when none exists, so
        /// callers always get an instance.
        /// </summary>
        public static SceneExporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SceneExporter]");
                    _instance = go.AddComponent<SceneExporter>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second copy destroys its own GameObject so that only one exporter ever holds
            // _originalParents.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            // Clearing the slot lets the next Instance access build a fresh exporter instead of
            // returning a destroyed one.
            if (_instance == this)
                _instance = null;
        }

        // --- Public API ---

        public void ExportGlb() => Export(ExportFormat.GLB);

        public void ExportFbx() => Export(ExportFormat.FBX);

        private void Export(ExportFormat format)
        {
            if (_isExporting) return;

            // Find all SceneObjects in scene
            var sceneObjects = FindObjectsByType<SceneObject>(FindObjectsSortMode.None);
            // Returns before the flag is set and before the bar is shown, so there is nothing to
            // undo.
            if (sceneObjects.Length == 0)
            {
                Debug.LogWarning("[SceneExporter] No SceneObjects to export.");
                return;
            }

            _isExporting = true;

            // Show loading bar
            var bar = GlobalLoadingBar.Instance;
            bar.Show("Preparing export...");
            bar.SetProgress(0.2f);

            // Create temp root
            var tempRoot = new GameObject("__ExportRoot__");

            // Collect valid objects and reparent to temp root
            _originalParents = new List<(Transform, Transform, int)>();
            foreach (var obj in sceneObjects)
            {
                // The null check catches destroyed objects; inactive objects keep their own
                // parents and are left out of the file.
                if (obj == null) continue;
                if (!obj.gameObject.activeInHierarchy) continue;

                // The sibling index is read before SetParent, because reparenting removes the
                // object from its old parent's child list.
                _originalParents.Add((obj.transform, obj.transform.parent, obj.transform.GetSiblingIndex()));
                // worldPositionStays true keeps each object at its current world pose, so exported
                // positions match the scene even though the parent changes.
                obj.transform.SetParent(tempRoot.transform, true);
            }

            bar.SetProgress(0.4f, "Exporting...");

            // Show save dialog
            string defaultName = SanitizeFileName(UIOverhaul.SaveLoad.SaveLoadManager.Instance.ProjectName);
            string extension = format == ExportFormat.GLB ? "glb" : "fbx";
            var extensions = format == ExportFormat.GLB ? GlbFilter : FbxFilter;

            // From here the objects stay under tempRoot until the callback runs; every exit path
            // of OnSavePathSelected restores them.
            StandaloneFileBrowser.SaveFilePanelAsync(
                "Export " + extension.ToUpper(),
                null,
                defaultName,
                extensions,
                item => OnSavePathSelected(item, tempRoot, format)
            );
        }

        /// <summary>
        /// async void: nothing awaits this method, so all failures inside the try are caught and
        /// reported here, and the finally block is what guarantees restoration.
        /// </summary>
        private async void OnSavePathSelected(ItemWithStream item, GameObject tempRoot, ExportFormat format)
        {
            var bar = GlobalLoadingBar.Instance;

            // This path returns before the try, so it repeats the restore and cleanup that the
            // finally block does for real exports.
            if (item == null || string.IsNullOrEmpty(item.Name))
            {
                // User cancelled
                _originalParents.Reverse();
                foreach (var (obj, parent, siblingIndex) in _originalParents)
                {
                    if (obj != null)
                    {
                        obj.SetParent(parent, true);
                        obj.SetSiblingIndex(siblingIndex);
                    }
                }
                Destroy(tempRoot);
                bar.Hide();
                _isExporting = false;
                return;
            }

            string path = item.Name;
            string ext = format == ExportFormat.GLB ? ".glb" : ".fbx";

            // Ensure extension
            if (!path.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                path += ext;

            try
            {
                if (format == ExportFormat.GLB)
                {
                    bar.SetProgress(0.6f, "Writing GLB file...");

                    // Awaited, so the finally block only restores the hierarchy after the GLB
                    // write has completed.
                    bool success = await GlbExporter.ExportToFile(tempRoot, path);
                    if (!success)
                        throw new Exception("GLB export failed. Check console for glTFast logs.");
                }
                else
                {
                    bar.SetProgress(0.85f, "Writing FBX file (may take several seconds)...");
                    // Let the UI paint the progress bar one more time before
                    // the blocking main-thread export call.
                    await Task.Yield();

                    ExportFbxToFile(tempRoot, path);
                }

                // Example: ext ".fbx" gives the message "FBX exported!".
                bar.SetProgress(1f, ext.TrimStart('.').ToUpper() + " exported!");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SceneExporter] Export failed: {ex}");
                // Failure also sets full progress, so the bar stops moving and shows the reason
                // until it is hidden.
                bar.SetProgress(1f, "Export failed: " + ex.Message);
            }
            finally
            {
                // Runs after success, failure or a thrown exception alike, putting every surviving
                // object back where it was recorded.
                _originalParents.Reverse();
                foreach (var (obj, parent, siblingIndex) in _originalParents)
                {
                    if (obj != null)
                    {
                        obj.SetParent(parent, true);
                        obj.SetSiblingIndex(siblingIndex);
                    }
                }
                Destroy(tempRoot);
                _isExporting = false;
                // The delay keeps the success or failure message readable for 1.5 seconds before
                // the bar hides.
                StartCoroutine(HideBarAfterDelay(1.5f));
            }
        }

        /// <summary>
        /// Exports the hierarchy under <paramref name="root"/> to an FBX file using the
        /// runtime Autodesk.Fbx bridge.
        /// </summary>
        private static void ExportFbxToFile(GameObject root, string path)
        {
            // The bridge reports failure by returning false; throwing turns that into the same
            // catch path that GLB failures use.
            if (!FbxBridge.RuntimeFbxExporter.Export(root, path))
                throw new Exception("FBX export failed. Check console for Autodesk.Fbx logs.");
        }

        /// <summary>
        /// Used for the dialog's default name. An empty name gets a generated default; otherwise
        /// each character that the platform forbids in file names becomes '_'. On Windows, for
        /// example, "Plan: A/B" becomes "Plan_ A_B".
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return UIOverhaul.SaveLoad.SaveLoadManager.GenerateDefaultProjectName();
            char[] invalid = Path.GetInvalidFileNameChars();
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0) chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>
        /// Static so it can be started from the finally block after export; it looks up the bar
        /// again when the wait ends.
        /// </summary>
        private static IEnumerator HideBarAfterDelay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            GlobalLoadingBar.Instance.Hide();
        }
    }
}
