// Replaces the outside assembly Enterprise.ObjectStore for this project: an object store over a
// folder, where an object is the file named by its Guid.
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    public interface IObjectStore
    {
        IStoreObject OpenObject(Guid id);
    }

    public interface IStoreObject : IDisposable
    {
        Stream Stream { get; }
        long Size { get; }
    }

    public sealed class FolderObjectStore : IObjectStore
    {
        private readonly string _folder;

        public FolderObjectStore(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// An id with no file in the folder throws FileNotFoundException.
        /// </summary>
        public IStoreObject OpenObject(Guid id)
        {
            return new FileStoreObject(File.OpenRead(Path.Combine(_folder, id.ToString())));
        }

        private sealed class FileStoreObject : IStoreObject
        {
            public FileStoreObject(Stream stream)
            {
                Stream = stream;
                Size = stream.Length;
            }

            public Stream Stream { get; }

            public long Size { get; }

            public void Dispose()
            {
                Stream.Dispose();
            }
        }
    }
}
