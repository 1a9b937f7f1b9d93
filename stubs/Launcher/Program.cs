// Stand-in for tapping the app's icon on the phone: Android (stubs/Android) creates the app's
// [Application] and launcher [Activity] on this thread, which becomes the app's main thread, and
// runs until the app quits. The BlazorWebView writes the address to open to the log
// ("[WebView] LoadUrl http://127.0.0.1:5000/ ...", setting SYSAREN_WEB_URL).
Android.Runtime.AndroidHost.Run(typeof(sysaRen.Mobile.MauiProgram).Assembly);
