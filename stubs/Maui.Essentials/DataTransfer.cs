// Stands in for Microsoft.Maui.ApplicationModel.DataTransfer's Share, ShareFileRequest and ShareFile
// (Microsoft.Maui.Essentials). The share sheet is written to the log.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFile
{
    public ShareFile(string fullPath) => FullPath = fullPath;

    public string FullPath { get; }
}

public class ShareFileRequest
{
    public string? Title { get; set; }

    public ShareFile? File { get; set; }
}

public static class Share
{
    public static Task RequestAsync(ShareFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.File == null) throw new ArgumentException("No file to share.", nameof(request));
        Console.WriteLine($"[Share] {request.Title}: {request.File.FullPath}");
        return Task.CompletedTask;
    }
}
