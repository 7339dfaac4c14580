using System;
using System.IO;

namespace Evritra.Voice.Tests.Common
{
    /// <summary>
    /// Keeps a file of the user's data folder as it was (its bytes, or that it did not exist) and
    /// puts it back when disposed, so a test that writes it leaves the user's file alone.
    /// </summary>
    internal sealed class KeptFile : IDisposable
    {
        private readonly string path;
        private readonly byte[] bytes;

        public KeptFile(string path)
        {
            this.path = path;
            bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Dispose()
        {
            if (bytes == null)
                File.Delete(path);
            else
                File.WriteAllBytes(path, bytes);
        }
    }
}
