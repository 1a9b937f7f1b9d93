// Stands in for Microsoft.Maui.Storage.FileSystem and FileResult (Microsoft.Maui.Essentials).
// The phone's app-private folders are <SYSAREN_DATA_DIR>/files and <SYSAREN_DATA_DIR>/cache;
// SYSAREN_DATA_DIR defaults to "sysaRen.Mobile" under the user's local application data.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    static string Root
    {
        get
        {
            var dir = StandInSettings.Get("SYSAREN_DATA_DIR");
            if (dir != null) return Path.GetFullPath(dir);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(local)) local = Path.GetTempPath();
            return Path.Combine(local, "sysaRen.Mobile");
        }
    }

    static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    /// <summary>The app's private data folder (created on first use).</summary>
    public static string AppDataDirectory => Folder("files");

    /// <summary>The app's cache folder (created on first use).</summary>
    public static string CacheDirectory => Folder("cache");

    /// <summary>Opens a file shipped with the app: here a file in the app's output folder.</summary>
    public static Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename));
        var path = Path.Combine(AppContext.BaseDirectory, filename.Replace('\\', '/'));
        return Task.FromResult<Stream>(File.OpenRead(path));
    }
}

/// <summary>A file handed back by a picker (here: the camera).</summary>
public class FileResult
{
    public FileResult(string fullPath) => FullPath = fullPath;

    public string FullPath { get; }

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}
