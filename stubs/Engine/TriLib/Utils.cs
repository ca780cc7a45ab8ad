// Stand-in for TriLib's helpers: TriLibCore.Utils.Dispatcher (runs work on the main thread) and TriLibCore.Extensions.StreamExtensions.
using System;
using System.IO;

namespace TriLibCore.Utils
{
    public static class Dispatcher
    {
        // Runs the action with its state on the main thread in a later frame.
        public static void InvokeAsyncUnchecked<T>(Action<T> action, T state)
            => TriLibRunner.Instance.RunNextFrame(() => action(state));
    }
}

namespace TriLibCore.Extensions
{
    public static class StreamExtensions
    {
        // Reads the rest of the stream and closes it.
        public static byte[] ReadBytes(this Stream stream)
        {
            using (stream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
