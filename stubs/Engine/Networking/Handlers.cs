// Stand-in for Unity's UnityEngine.Networking upload and download handlers (buffer, file, texture) and UnityWebRequestTexture.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The buffer and texture handlers gather the body chunks in memory and copy them out at End,
    /// the texture one decoding them only in Complete, while the file handler writes each chunk
    /// straight to its file, creating missing directories first, and on Abort deletes the file only
    /// when removeFileOnAbort is set.
    /// </summary>
    public abstract class UploadHandler : IDisposable
    {
        protected byte[] m_Data;

        public byte[] data => m_Data;
        public string contentType { get; set; }
        public float progress { get; internal set; }

        /// <summary>
        /// An empty body here; Unity's Dispose releases the handler's native object.
        /// </summary>
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data ?? Array.Empty<byte>();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;

        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // Called on the request's worker thread: open, receive chunks, then close.
        internal virtual void Begin(long expectedLength) { }
        internal abstract void Receive(byte[] buffer, int count);
        internal virtual void End() { }

        // Called on the main thread when the request completes; returns an error text if the data can't be used.
        internal virtual string Complete(bool success) => null;

        internal virtual void Abort() { }

        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private MemoryStream _stream = new MemoryStream();
        private byte[] _bytes;

        internal override void Receive(byte[] buffer, int count) => _stream.Write(buffer, 0, count);
        internal override void End() => _bytes = _stream.ToArray();
        protected override byte[] GetData() => _bytes ?? (isDone ? Array.Empty<byte>() : null);

        public override void Dispose()
        {
            _stream = new MemoryStream();
            _bytes = null;
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
        }

        internal override void Begin(long expectedLength)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            _file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        internal override void Receive(byte[] buffer, int count) => _file?.Write(buffer, 0, count);

        internal override void End()
        {
            _file?.Dispose();
            _file = null;
        }

        internal override void Abort()
        {
            End();
            if (removeFileOnAbort)
            {
                try { if (File.Exists(_path)) File.Delete(_path); } catch (IOException) { }
            }
        }

        protected override string GetText() => throw new NotSupportedException("Raw data access is not supported by DownloadHandlerFile.");
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported by DownloadHandlerFile.");
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly bool _readable;
        private byte[] _bytes;
        private Texture2D _texture;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable)
        {
            _readable = readable;
        }

        public Texture2D texture => _texture;

        internal override void Receive(byte[] buffer, int count) => _stream.Write(buffer, 0, count);
        internal override void End() => _bytes = _stream.ToArray();
        protected override byte[] GetData() => _bytes;

        // The image is decoded on the main thread once the body has arrived (Texture2D is a main-thread object).
        internal override string Complete(bool success)
        {
            if (!success || _bytes == null) return null;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(_bytes, !_readable))
                return "Failed to decode the downloaded image.";
            _texture = tex;
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www?.downloadHandler is DownloadHandlerTexture handler))
                throw new InvalidOperationException("The request's download handler is not a DownloadHandlerTexture.");
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }
}
