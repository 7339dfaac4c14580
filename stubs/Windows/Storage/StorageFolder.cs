// Stand-in for the WinRT Windows.Storage folder type: a folder of the file system by its path.
namespace Windows.Storage
{
    public class StorageFolder
    {
        public string Path { get; set; }

        public string Name => global::System.IO.Path.GetFileName(Path);
    }
}
