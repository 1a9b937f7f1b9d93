// Stands in for Microsoft.Maui.Media's MediaPicker, TextToSpeech and SpeechOptions
// (Microsoft.Maui.Essentials).
// The camera "takes" the image file SYSAREN_CAMERA_IMAGE names (copied into the cache folder, as a
// camera app would save it); when unset it takes a blank white 640x480 JPEG. Speech is written to the log.
using System.Globalization;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace Microsoft.Maui.Media;

public static class MediaPicker
{
    public static async Task<FileResult?> CapturePhotoAsync()
    {
        var folder = Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, "camera")).FullName;
        var source = StandInSettings.Get("SYSAREN_CAMERA_IMAGE");
        var extension = source != null ? Path.GetExtension(source) : ".jpg";
        if (string.IsNullOrEmpty(extension)) extension = ".jpg";
        var path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}{extension}");
        if (source != null)
        {
            File.Copy(source, path, overwrite: true);
        }
        else
        {
            using var image = new SKBitmap(640, 480);
            image.Erase(SKColors.White);
            await using var file = File.Create(path);
            image.Encode(file, SKEncodedImageFormat.Jpeg, 90);
        }
        Console.WriteLine($"[Camera] photo {path}");
        return new FileResult(path);
    }
}

public class SpeechOptions
{
    public float? Pitch { get; set; }

    public float? Volume { get; set; }
}

public interface ITextToSpeech
{
    Task SpeakAsync(string text, SpeechOptions? options = default, CancellationToken cancelToken = default);
}

public static class TextToSpeech
{
    public static ITextToSpeech Default { get; } = new TextToSpeechImplementation();

    sealed class TextToSpeechImplementation : ITextToSpeech
    {
        /// <summary>What the phone would say is written to the log.</summary>
        public Task SpeakAsync(string text, SpeechOptions? options = default, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            var pitch = options?.Pitch?.ToString(CultureInfo.InvariantCulture) ?? "default";
            var volume = options?.Volume?.ToString(CultureInfo.InvariantCulture) ?? "default";
            Console.WriteLine($"[Speech] {text} (pitch {pitch}, volume {volume})");
            return Task.CompletedTask;
        }
    }
}
