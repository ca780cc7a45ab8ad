/*
 * Handles saving and opening projects from the UI. It shows native file dialogs through
 * StandaloneFileBrowser, writes ProjectSerializer's JSON through a temporary file, and reads and
 * parses a file before handing it to ProjectSerializer.LoadSceneCoroutine. It keeps the current
 * path and project name in step with the top bar. A lazily created singleton MonoBehaviour hosts
 * the load coroutine and the delayed hiding of the bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using TriLibCore.SFB;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;


namespace UIOverhaul.SaveLoad
{
    public class SaveLoadManager : MonoBehaviour
    {
        /// <summary>
        /// Both dialogs offer the project extension and plain JSON, and OnSaveFileSelected keeps
        /// either one.
        /// </summary>
        private static readonly ExtensionFilter[] FileFilter = new[]
        {
            new ExtensionFilter("AlvobexZone Project", "cemerzone"),
            new ExtensionFilter("JSON", "json"),
        };

        public string ProjectName { get; private set; } = GenerateDefaultProjectName();

        /// <summary>
        /// Invariant culture keeps the digits and pattern the same regardless of the user's locale.
        /// </summary>
        public static string GenerateDefaultProjectName()
        {
            return "AlvobexZone-" + DateTime.Now.ToString("ddMMyyyy-HHmmss", CultureInfo.InvariantCulture);
        }

        private static SaveLoadManager _instance;
        /// <summary>
        /// Creates a GameObject with this component on first access if none exists. Awake keeps the
        /// first instance and destroys the GameObjects of later duplicates.
        /// </summary>
        public static SaveLoadManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SaveLoadManager]");
                    _instance = go.AddComponent<SaveLoadManager>();
                }
                return _instance;
            }
        }

        public string CurrentFilePath { get; private set; }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        /// <summary>
        /// Clearing the static reference makes the next Instance access create a fresh manager
        /// instead of returning a destroyed one.
        /// </summary>
        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        /// <summary>
        /// Without a current path, this falls back to SaveAs, which asks for the path
        /// asynchronously.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(CurrentFilePath))
            {
                SaveAs();
                return;
            }
            SaveToFile(CurrentFilePath);
        }

        public void SaveAs()
        {
            string defaultName = SanitizeFileName(ProjectName);
            StandaloneFileBrowser.SaveFilePanelAsync("Save Project", null, defaultName, FileFilter, OnSaveFileSelected);
        }

        public void Open()
        {
            StandaloneFileBrowser.OpenFilePanelAsync("Open Project", null, FileFilter, false, OnOpenFileSelected);
        }

        /// <summary>
        /// Clears the scene synchronously and resets the path and name, so the next Save prompts
        /// for a path.
        /// </summary>
        public void NewProject()
        {
            var bar = GlobalLoadingBar.Instance;
            bar.Show("Creating new project...");
            bar.SetProgress(0.5f);

            ProjectSerializer.ClearScene();
            CurrentFilePath = null;
            ProjectName = GenerateDefaultProjectName();
            UpdateTopBarName();

            bar.SetProgress(1f, "Ready!");
            bar.Hide();
        }

        private void OnSaveFileSelected(ItemWithStream item)
        {
            if (item == null || string.IsNullOrEmpty(item.Name))
                return;

            string savePath = item.Name;
            // Appends the project extension unless the chosen name already ends in one of the two
            // accepted extensions.
            if (!savePath.EndsWith(".cemerzone") && !savePath.EndsWith(".json"))
                savePath += ".cemerzone";

            SaveToFile(savePath);
        }

        private void OnOpenFileSelected(IList<ItemWithStream> files)
        {
            if (files == null || files.Count == 0)
                return;

            string path = files[0].Name;
            if (string.IsNullOrEmpty(path))
                return;

            LoadFromFile(path);
        }

        private void SaveToFile(string path)
        {
            var bar = GlobalLoadingBar.Instance;
            bar.Show("Collecting project data...");
            bar.SetProgress(0.1f);

            // Deleted models are purged and the command manager is cleared before CollectSceneData
            // reads the scene.
            UIOverhaul.Commands.DeleteModelCommand.PurgeDeleted();
            UIOverhaul.Commands.CommandManager.Instance.Clear();

            // The project name becomes the file name without its extension, so the name stored
            // inside the file matches the file.
            ProjectName = Path.GetFileNameWithoutExtension(path);
            var data = ProjectSerializer.CollectSceneData(ProjectName);

            bar.SetProgress(0.4f, "Building JSON...");
            string json = ProjectSerializer.ToJson(data);

            bar.SetProgress(0.7f, "Writing file...");

            // Writes to a ".tmp" sibling first and then replaces the target, so a failed write
            // leaves the previous file in place. On failure the temp file is removed and
            // CurrentFilePath stays unchanged.
            string tempPath = path + ".tmp";
            try
            {
                File.WriteAllText(tempPath, json, System.Text.Encoding.UTF8);

                if (File.Exists(path))
                    File.Delete(path);
                File.Move(tempPath, path);

                CurrentFilePath = path;
                UpdateTopBarName();
                bar.SetProgress(1f, "Saved!");
                Debug.Log($"[SaveLoadManager] Saved: {path}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SaveLoadManager] Save failed: {ex.Message}");
                bar.SetProgress(1f, "Save error: " + ex.Message);
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            }

            // The bar is hidden 0.8 s later whether or not the save succeeded, leaving time to
            // read the message.
            StartCoroutine(HideBarAfterDelay(0.8f));
        }

        /// <summary>
        /// Read and parse errors are shown on the bar and stop the load before anything in the
        /// scene changes. Only after a successful parse are the path and name taken over and the
        /// scene replaced; LoadSceneCoroutine hides the bar itself.
        /// </summary>
        private void LoadFromFile(string path)
        {
            var bar = GlobalLoadingBar.Instance;
            bar.Show("Reading file...");
            bar.SetProgress(0.05f);

            string json;
            try
            {
                json = File.ReadAllText(path, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SaveLoadManager] Read failed: {ex.Message}");
                bar.SetProgress(1f, "Read error: " + ex.Message);
                StartCoroutine(HideBarAfterDelay(1.5f));
                return;
            }

            ProjectFileData data;
            try
            {
                data = ProjectSerializer.FromJson(json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SaveLoadManager] Parse failed: {ex.Message}");
                bar.SetProgress(1f, "File format error: " + ex.Message);
                StartCoroutine(HideBarAfterDelay(1.5f));
                return;
            }

            CurrentFilePath = path;
            // A file without a projectName falls back to its file name.
            ProjectName = data.projectName ?? Path.GetFileNameWithoutExtension(path);
            UpdateTopBarName();

            StartCoroutine(ProjectSerializer.LoadSceneCoroutine(data));
        }

        private void UpdateTopBarName()
        {
            if (AppShell.Instance?.TopBar != null)
                AppShell.Instance.TopBar.ProjectName = ProjectName;
        }

        /// <summary>
        /// Replaces each character that is invalid in file names with '_', and returns a fresh
        /// default name for empty input.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return GenerateDefaultProjectName();
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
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
