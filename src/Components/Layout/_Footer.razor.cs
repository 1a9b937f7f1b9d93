/*
 * Renders the fixed bottom navigation bar with four menu entries and a scan button in the middle.
 * OnInitialized captures the current local path once, and BuildRenderTree compares it against
 * fixed path lists to mark the matching entry active. Menu clicks go through Click_Menu, which
 * navigates only when the target differs from that captured path. The scan button opens
 * ScanCodePopup and forwards any result to the scan result page as a query parameter.
 */
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Maui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Layout;
public class _Footer : ComponentBase
{
    [Inject]
    private BackNavigationService? _backNavigationService { get; set; }
    [Inject]
    private LoadingService? _loadingService { get; set; }
    [Inject]
    private ToastService? _toastService { get; set; }
    [Inject]
    private AuthenticationStateProvider? _authenticationStateProvider { get; set; }
    [Inject]
    private HttpClientExtension? _httpClientExtension { get; set; }
    [Inject]
    private IJSRuntime? _jsRuntime { get; set; }
    [Inject]
    private NavigationManager? _navigationManager { get; set; }

    private string _urlPath = "";

    protected override void OnInitialized()
    {
        // LocalPath drops the query string, so /学生信息/_学生列表?id=3 becomes /学生信息/_学生列表 and still
        // matches the active checks below. The value is read only here, so it reflects the page
        // that created this footer instance.
        _urlPath = new Uri(_navigationManager.Uri).LocalPath;
        // The root path is treated as the 体检中心 page, so opening / highlights that entry and
        // clicking it does not navigate again.
        _urlPath = _urlPath == "/" ? "/_体检中心" : _urlPath;
    }

    private async Task Click_ScanCode()
    {
        string scanCode = await ScanCodePopup.PopupScan();
        // A null or empty scan result leaves the current page unchanged.
        if (string.IsNullOrEmpty(scanCode)) return;
        // The scanned text is escaped so spaces or & cannot break the query string, e.g. a b&c
        // becomes a%20b%26c.
        _navigationManager.NavigateTo($"/智能扫码/_体检情况?code={Uri.EscapeDataString(scanCode)}", false, false);
    }

    private Task Click_Menu(string toUrl)
    {
        // Clicking the entry for the page already shown does nothing; the comparison is exact and
        // case-sensitive.
        if (toUrl != _urlPath)
        {
            _navigationManager.NavigateTo(toUrl, false, false);
        }
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "footer");
        __builder.AddAttribute(1, "class", "fixed-bottom footer-nav ios-safe-area");
        __builder.OpenElement(2, "ul");
        __builder.AddAttribute(3, "class", "text-center d-flex align-items-center justify-content-between ps-0 mx-2");
        __builder.OpenElement(4, "li");
        __builder.AddAttribute(5, "class", _urlPath == "/_体检中心" ? "active" : "");
        __builder.AddAttribute<MouseEventArgs>(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ()=>{ return Click_Menu("/_体检中心"); }));
        __builder.AddMarkupContent(7, "<i class=\"bi bi-house\"></i>\r\n            ");
        __builder.AddMarkupContent(8, "<span>体检中心</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n\r\n        ");
        __builder.OpenElement(10, "li");
        // The entry also stays active on its sub-pages; the pe-2 padding class is appended whether
        // or not it is active.
        __builder.AddAttribute(11, "class", ((_urlPath == "/_学生信息" || _urlPath == "/学生信息/_学生列表" || _urlPath == "/学生信息/_体检情况") ? "active" : "") +" pe-2");
        __builder.AddAttribute<MouseEventArgs>(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ()=>{ return Click_Menu("/_学生信息"); }));
        __builder.AddMarkupContent(13, "<i class=\"bi bi-mortarboard\"></i>\r\n            ");
        __builder.AddMarkupContent(14, "<span>学生信息</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\r\n\r\n        ");
        __builder.OpenElement(16, "li");
        // The scan entry has no active state and always calls Click_ScanCode.
        __builder.AddAttribute(17, "class", "scancode");
        __builder.AddAttribute<MouseEventArgs>(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click_ScanCode));
        __builder.AddMarkupContent(19, "<i class=\"bi bi-qr-code\"></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n\r\n        ");
        __builder.OpenElement(21, "li");
        __builder.AddAttribute(22, "class", ((_urlPath == "/_漏检分析" || _urlPath == "/漏检分析/_学生列表" || _urlPath == "/漏检分析/_体检情况") ? "active" : "") +" ps-2");
        __builder.AddAttribute<MouseEventArgs>(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ()=>{ return Click_Menu("/_漏检分析"); }));
        __builder.AddMarkupContent(24, "<i class=\"bi bi-speedometer2\"></i>\r\n            ");
        __builder.AddMarkupContent(25, "<span>漏检分析</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\r\n\r\n        ");
        __builder.OpenElement(27, "li");
        __builder.AddAttribute(28, "class", _urlPath == "/_个人中心" || _urlPath == "/个人中心/_设备管理" ? "active" : "");
        __builder.AddAttribute<MouseEventArgs>(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ()=>{ return Click_Menu("/_个人中心"); }));
        __builder.AddMarkupContent(30, "<i class=\"bi bi-gear\"></i>\r\n            ");
        __builder.AddMarkupContent(31, "<span>个人中心</span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
