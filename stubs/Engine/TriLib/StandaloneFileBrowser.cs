// Stand-in for TriLib's file browser (TriLibCore.SFB): every dialog is answered by the input script's `file` command
// (UnityEngine.StandIn.Player.NextFileAnswer); none queued means the user cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class ItemWithStream
    {
        private Stream _stream;

        public string Name { get; set; }
        public bool HasData => _stream != null || !string.IsNullOrWhiteSpace(Name);

        public void SetStream(Stream stream) => _stream = stream;

        public Stream OpenStream()
        {
            if (_stream != null) return _stream;
            return string.IsNullOrWhiteSpace(Name) ? null : File.OpenRead(Name);
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Title, directory, filters and multiselect are ignored. At most one item comes back, with
        /// its path made absolute, where TriLib shows a native picker that honours them.
        /// </summary>
        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string answer = Player.NextFileAnswer();
            var items = new List<ItemWithStream>();
            if (!string.IsNullOrEmpty(answer))
                items.Add(new ItemWithStream { Name = Path.GetFullPath(answer) });
            return items;
        }

        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, string extension, bool multiselect)
            => OpenFilePanel(title, directory, Filters(extension), multiselect);

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            var items = OpenFilePanel(title, directory, extensions, multiselect);
            Deliver(() => cb?.Invoke(items));
        }

        /// <summary>
        /// The default name and filters are ignored here as well, and only the queued answer sets
        /// the path.
        /// </summary>
        public static ItemWithStream SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string answer = Player.NextFileAnswer();
            return new ItemWithStream { Name = string.IsNullOrEmpty(answer) ? "" : Path.GetFullPath(answer) };
        }

        public static ItemWithStream SaveFilePanel(string title, string directory, string defaultName, string extension)
            => SaveFilePanel(title, directory, defaultName, Filters(extension));

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<ItemWithStream> cb)
        {
            var item = SaveFilePanel(title, directory, defaultName, extensions);
            Deliver(() => cb?.Invoke(item));
        }

        private static ExtensionFilter[] Filters(string extension)
            => string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };

        // The asynchronous dialogs answer on the main thread in a later frame, as the real ones do.
        private static void Deliver(Action callback) => TriLibRunner.Instance.RunNextFrame(callback);
    }
}
