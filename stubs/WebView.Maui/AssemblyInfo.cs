// Stands in for the real package's XAML namespace mapping: <BlazorWebView> and <RootComponent>
// in MAUI's default xmlns.
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
