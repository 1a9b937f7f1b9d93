/*
 * Renders the personal-center page as a hand-built Blazor render tree: a header, the signed-in
 * user's name and institution from token claims, an account menu, an app menu and a logout link,
 * followed by four offcanvas panels, an update modal and a footer. Menu rows open one of those
 * panels through references captured during rendering, navigate elsewhere, or run handlers for
 * cache cleanup and update checks. Two strings, the app version and the cache text, are filled by
 * Init on first load. The header's refresh button and closing the 便捷配置 panel both refresh them
 * again, and each render reads them back into the app menu.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using sysaRen.Mobile.Components.Pages.个人中心;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace sysaRen.Mobile.Components.Pages
{
    /// <summary>
    /// Both attributes act through the Blazor router: the page answers /_个人中心, and when the app's
    /// router applies authorization it is shown only to an authenticated user.
    /// </summary>
    [Authorize]
    [Route("/_个人中心")]
    public class _个人中心 : ComponentBase
    {
        [Inject]
        protected BackNavigationService _backNavigationService { get; set; } = null!;

        [Inject]
        protected LoadingService _loadingService { get; set; } = null!;

        [Inject]
        protected ToastService _toastService { get; set; } = null!;

        [Inject]
        protected AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;

        [Inject]
        protected HttpClientExtension _httpClientExtension { get; set; } = null!;

        [Inject]
        protected IJSRuntime _jsRuntime { get; set; } = null!;

        [Inject]
        protected NavigationManager _navigationManager { get; set; } = null!;

        /// <summary>
        /// Shown beside 软件更新; it stays empty until Init reads the app's version string, so the
        /// first render can show a blank span.
        /// </summary>
        string _appVer = "";
        /// <summary>
        /// Shown beside 清理缓存; it holds whatever text CommandHelper.GetCache returns, read in Init
        /// and again after each cleanup.
        /// </summary>
        string _appCache = "";

        /// <summary>
        /// These are set by the reference captures near the end of BuildRenderTree, so each stays
        /// null until that render has run; the click handlers call them with ?. and skip the call
        /// while null.
        /// </summary>
        _Offcanvas_个人信息? _offcanvas_个人信息;
        _Offcanvas_修改密码? _offcanvas_修改密码;
        _Offcanvas_便捷配置? _offcanvas_便捷配置;
        _Offcanvas_登录日志? _offcanvas_登录日志;

        /// <summary>
        /// Captured the same way as the panels; OnClick_SoftUpgrade reaches it only after a
        /// response with code 200 that carries data.
        /// </summary>
        SoftUpdateModal? _softUpdateModal;

        /// <summary>
        /// Each sequence number is a fixed literal so Blazor's diff can match frames across
        /// renders; edits to this markup need unique numbers that keep increasing in source order.
        /// Open and Close calls must pair exactly, because the builder tracks nesting only from the
        /// order of these calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-user");

            // The header shows no back button and sends its refresh click to OnClick_Refresh,
            // which runs Init again.
            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "个人中心");
            builder.AddComponentParameter(5, "IsDisplayBack", false);
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n    ");

            // user info
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "user_info row align-items-center g-0 mb-4");
            builder.AddMarkupContent(12, "<div class=\"col-auto\"><img src=\"assets/images/logo.png\" class=\"rounded-circle\"></div>\r\n            ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col ms-3");
            builder.OpenElement(15, "div");
            // Name and institution are read through JwtParser on every render rather than kept in
            // fields.
            builder.AddContent(16, JwtParser.GetClaimValue("RealName"));
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n                ");
            builder.OpenElement(18, "div");
            builder.AddContent(19, JwtParser.GetClaimValue("InstitutionalName"));
            builder.CloseElement();
            // Closes col ms-3, the user_info row and the container, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n    ");

            builder.OpenElement(21, "main");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "container");

            // account menu
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row mb-3");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card rounded-4 border-0");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "card-body py-1");

            builder.OpenElement(32, "a");
            // Each account row only opens its offcanvas panel; none of them navigates away from
            // this page.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Profile));
            builder.AddMarkupContent(34, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-person-circle\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">个人信息</div>\r\n                                        <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                            ");

            builder.OpenElement(36, "a");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_ChangePassword));
            builder.AddMarkupContent(38, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-lock\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">修改密码</div>\r\n                                        <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n\r\n                            ");

            builder.OpenElement(40, "a");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_QuickSetup));
            builder.AddMarkupContent(42, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-gear\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">便捷配置</div>\r\n                                        <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n\r\n                            ");

            builder.OpenElement(44, "a");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_LoginLog));
            builder.AddMarkupContent(46, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-journal-text\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">登录日志</div>\r\n                                        <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n\r\n\r\n            ");

            // app menu
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "row mb-3");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "col");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "card rounded-4 border-0");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "card-body py-1");

            // The device row is rendered only while this flag is set, and the flag is read again
            // on every render. Its sequence numbers 56–58 sit inside the branch, so when the flag
            // changes Blazor adds or removes just these frames and the rows after it keep their
            // numbers.
            if (ConfigFileHelper.gQuickSetup.IsOpenDevice)
            {
                builder.OpenElement(56, "a");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Device));
                builder.AddMarkupContent(58, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-bluetooth\"></i></div>\r\n                                        <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">设备管理</div>\r\n                                            <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
                builder.CloseElement();
            }

            // The cache and version rows are built element by element rather than as one markup
            // string, because each carries a live field value in its span.
            builder.OpenElement(59, "a");
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_CleanCache));
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "row align-items-center");
            builder.AddMarkupContent(63, "<div class=\"col-auto\"><i class=\"bi bi-trash\"></i></div>\r\n                                    ");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "col d-flex align-items-center justify-content-between border-bottom py-3 ps-0");
            builder.AddMarkupContent(66, "<div class=\"title\">清理缓存</div>\r\n                                        ");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "right_icon");
            builder.OpenElement(69, "span");
            builder.AddContent(70, _appCache);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                                            <i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n\r\n                            ");

            builder.OpenElement(73, "a");
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_SoftUpgrade));
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "row align-items-center");
            builder.AddMarkupContent(77, "<div class=\"col-auto\"><i class=\"bi bi-arrow-down-circle\"></i></div>\r\n                                    ");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "col d-flex align-items-center justify-content-between border-bottom py-3 ps-0");
            builder.AddMarkupContent(80, "<div class=\"title\">软件更新</div>\r\n                                        ");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "right_icon");
            builder.OpenElement(83, "span");
            builder.AddContent(84, _appVer);
            builder.CloseElement();
            builder.AddMarkupContent(85, "\r\n                                            <i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n\r\n                            ");

            builder.OpenElement(87, "a");
            // Unlike the menu rows above, this row uses an href to Const.Web_Privacy instead of a
            // click handler, so the link navigation takes care of it.
            builder.AddAttribute(88, "href", Const.Web_Privacy);
            builder.AddMarkupContent(89, "<div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-shield-lock\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">隐私政策</div>\r\n                                        <div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div></div></div>");
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n\r\n                            ");

            // A fully static row with no handler or field value, so one markup frame and one
            // sequence number cover it.
            builder.AddMarkupContent(91, "<a href=\"https://www.product-site.example/\"><div class=\"row align-items-center\"><div class=\"col-auto\"><i class=\"bi bi-info-circle\"></i></div>\r\n                                    <div class=\"col d-flex align-items-center justify-content-between border-bottom py-3 ps-0\"><div class=\"title\">关于我们</div>\r\n                                        <div class=\"right_icon\"><span>product-site.example</span>\r\n                                            <i class=\"bi bi-chevron-right\"></i></div></div></div></a>");

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n\r\n            ");

            // Logout is a plain link to /Account/_Logout; nothing else on this page ends the
            // session.
            builder.AddMarkupContent(93, "<div class=\"d-grid\"><a class=\"btn btn_submit rounded rounded-3\" href=\"/Account/_Logout\">退出登录</a></div>");

            // Closes main's container div, then main, then the outer wrap div opened first.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n\r\n\r\n");

            // panels
            builder.OpenComponent<_Offcanvas_个人信息>(95);
            // The capture runs once this child component instance exists and assigns it to the
            // field; the cast matches the component type opened just above.
            builder.AddComponentReferenceCapture(96, value => _offcanvas_个人信息 = (_Offcanvas_个人信息)value);
            builder.CloseComponent();
            builder.AddMarkupContent(97, "\r\n");

            builder.OpenComponent<_Offcanvas_修改密码>(98);
            builder.AddComponentReferenceCapture(99, value => _offcanvas_修改密码 = (_Offcanvas_修改密码)value);
            builder.CloseComponent();
            builder.AddMarkupContent(100, "\r\n");

            builder.OpenComponent<_Offcanvas_便捷配置>(101);
            // This is the only panel that reports its closing, and the page refreshes in response,
            // which lets a settings change such as IsOpenDevice show up in the device row.
            builder.AddComponentParameter(102, "OnClosed", EventCallback.Factory.Create(this, OnClosed_便捷配置));
            builder.AddComponentReferenceCapture(103, value => _offcanvas_便捷配置 = (_Offcanvas_便捷配置)value);
            builder.CloseComponent();
            builder.AddMarkupContent(104, "\r\n");

            builder.OpenComponent<_Offcanvas_登录日志>(105);
            builder.AddComponentReferenceCapture(106, value => _offcanvas_登录日志 = (_Offcanvas_登录日志)value);
            builder.CloseComponent();
            builder.AddMarkupContent(107, "\r\n\r\n");

            builder.OpenComponent<SoftUpdateModal>(108);
            builder.AddComponentReferenceCapture(109, value => _softUpdateModal = (SoftUpdateModal)value);
            builder.CloseComponent();
            builder.AddMarkupContent(110, "\r\n\r\n");

            builder.OpenComponent<_Footer>(111);
            builder.CloseComponent();
        }

        /// <summary>
        /// Init runs once here; later refreshes come only from the header button and from the 便捷配置
        /// panel closing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            await Init();
        }

        async Task Init()
        {
            // Both values are read synchronously, so the only awaited step in Init is the
            // re-render request.
            _appVer = AppInfo.Current.VersionString;
            _appCache = CommandHelper.GetCache();

            // InvokeAsync runs StateHasChanged on the component's dispatcher, so the re-render is
            // queued the same way whether Init is reached from lifecycle code or from a click.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Re-reads only the version and cache text; claims and the config flag are picked up by
        /// the render this triggers.
        /// </summary>
        async Task OnClick_Refresh()
        {
            await Init();
        }

        void OnClick_Profile()
        {
            _offcanvas_个人信息?.ShowOffcanvas();
        }

        void OnClick_ChangePassword()
        {
            _offcanvas_修改密码?.ShowOffcanvas();
        }

        void OnClick_QuickSetup()
        {
            _offcanvas_便捷配置?.ShowOffcanvas();
        }

        /// <summary>
        /// Reuses the refresh path so the page renders again after the panel closes; if
        /// IsOpenDevice is now false, the device row disappears on that render.
        /// </summary>
        async Task OnClosed_便捷配置()
        {
            await OnClick_Refresh();
        }

        void OnClick_LoginLog()
        {
            _offcanvas_登录日志?.ShowOffcanvas();
        }

        void OnClick_Device()
        {
            // Navigates inside the app without a full reload (forceLoad false) and pushes a new
            // history entry instead of replacing the current one (replace false).
            _navigationManager.NavigateTo("/个人中心/_设备管理", false, false);
        }

        /// <summary>
        /// Runs synchronously, so the loading indicator is shown and hidden within one call. Once
        /// the handler returns, Blazor re-renders this component, and that is how the new _appCache
        /// value reaches its span without an explicit StateHasChanged.
        /// </summary>
        void OnClick_CleanCache()
        {
            _loadingService.ShowLoading();

            CommandHelper.DelCache();
            _appCache = CommandHelper.GetCache();

            _loadingService.HideLoading();
            _toastService.ShowToast("缓存清理完成！", "bottom", "success", 3000, true);
        }

        /// <summary>
        /// On iOS no server check happens: the target in Const.App_Store is opened through the
        /// platform launcher. Every other platform asks the server for a newer version.
        /// </summary>
        async Task OnClick_SoftUpgrade()
        {
            //store
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // The launch result is discarded and the handler returns right after the launch
                // request, so nothing below runs on iOS.
                _ = await Launcher.OpenAsync(Const.App_Store);
                return;
            }

            var response = await _httpClientExtension.API_OTHER_SoftUpgrade();

            // Any code other than 200 shows the server's message as a warning and ends the
            // handler; for example, a 500 response shows its Message and never opens the modal.
            if (response.Code != 200)
            {
                _toastService.ShowToast(response.Message!, "bottom", "warning", 3000, true);
                return;
            }

            // A successful response with no data means no newer version exists. When data is
            // present, the update dialog opens as it does on the home page.
            if (response.Data == null)
            {
                _toastService.ShowToast("当前已是最新版本！", "bottom", "success", 3000, true);
            }
            else
            {
                // The response data goes straight to the modal, whose reference was captured
                // during an earlier render of this page.
                await _softUpdateModal!.ShowModal(response.Data);
            }
        }
    }
}
