// Stands in for BarcodeScanning.Native.Maui's enums CaptureQuality, BarcodeFormats and CameraFacing,
// BarcodeResult, OnDetectionFinishedEventArg and the UseBarcodeScanning() registration.
namespace BarcodeScanning;

public enum CaptureQuality
{
    Lowest,
    Low,
    Medium,
    High,
    Highest,
}

[Flags]
public enum BarcodeFormats
{
    None = 0,
    Code128 = 1,
    QRCode = 2,
}

public enum CameraFacing
{
    Back,
    Front,
}

public class BarcodeResult
{
    public BarcodeResult(string displayValue) => DisplayValue = displayValue;

    public string DisplayValue { get; }
}

public class OnDetectionFinishedEventArg : EventArgs
{
    public OnDetectionFinishedEventArg(IReadOnlyCollection<BarcodeResult> barcodeResults) => BarcodeResults = barcodeResults;

    public IReadOnlyCollection<BarcodeResult> BarcodeResults { get; }
}

public static class BarcodeScanningExtensions
{
    /// <summary>Nothing to register: the stand-in CameraView needs no platform handler.</summary>
    public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
}
