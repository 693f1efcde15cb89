// Plain stand-in for the host's app data (Windows.Storage): the local folder is a real folder on
// disk (LOCALSTATE, else ./LocalState), the local and roaming settings live in memory.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>Settable so a test can give each run a folder of its own.</summary>
        public StorageFolder LocalFolder { get; set; } = new StorageFolder(Environment.GetEnvironmentVariable("LOCALSTATE") ?? "LocalState");
        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
        public ApplicationDataContainer RoamingSettings { get; } = new ApplicationDataContainer();
    }

    public class ApplicationDataContainer
    {
        public ValueSet Values { get; } = new ValueSet();
    }

    public class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = global::System.IO.Path.GetFullPath(path);
            Directory.CreateDirectory(Path);
        }
        public string Path { get; }
    }

    public class StorageFile
    {
        public string Path { get; private set; }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("No such file", path);
            return Task.FromResult(new StorageFile { Path = path });
        }
    }
}
