using System;
using System.IO;
using SharpDX.Direct3D9;
using SharpDX.Direct3D;

namespace Effect_Architect
{
    /// <summary>
    /// Opens #include targets for SharpDX effect compilation as read-only file streams, resolving
    /// names against the directory given at construction, or against the current directory when
    /// that is null or empty.
    /// </summary>
    class IncludeHandler: Include
    {
        string directory;

        public IncludeHandler(string directory)
        {
            this.directory = directory;
        }
        public void Close(Stream stream)
        {
            if (stream != null)
                stream.Close();
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            if (!string.IsNullOrEmpty(directory))
                return new FileStream(Path.Combine(directory, fileName), FileMode.Open, FileAccess.Read);

            return new FileStream(fileName, FileMode.Open, FileAccess.Read);
        }

        public IDisposable Shadow
        {
            get { return this; }
            // Assignments are ignored; the getter always returns this handler.
            set {}
        }

        public void Dispose()
        {
        }
    }
}
