// Stands in for Android.OS (Mono.Android): Build.VERSION.SdkInt and Bundle.
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        VanillaIceCream = 35,
        Baklava = 36,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>From SYSAREN_ANDROID_VERSION (default 14.0, API 34).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidSettings.SdkInt;
        }
    }

    /// <summary>The saved instance state; the stand-in always starts fresh (null is passed).</summary>
    public sealed class Bundle
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}
