/*
 * Shows a centred modal that offers an app update described by a SoftUpgrade, showing the offered
 * version and the running app version. A parent calls ShowModal with the update details, and the
 * footer then moves through three steps held in _step: a download button, a live progress bar, and
 * an install button. Downloading saves the package in the app cache directory under the file name
 * taken from the update URL, and on success starts installation right away. The install button
 * reuses that same derived path, so it relies on the file from the last download. Tapping the logo
 * instead opens the update URL through the platform launcher.
 */
using Blazorise;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.JSInterop;
using System;
using System.IO;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Module
{
    public class SoftUpdateModal : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture on first render; ShowModal needs it to be set.
        /// </summary>
        private Modal? _modal;

        /// <summary>
        /// 步骤
        /// </summary>
        private int _step = 0;

        /// <summary>
        /// 下载进度值
        /// </summary>
        private double _progress = 0;


        /// <summary>
        /// Holds an empty SoftUpgrade until ShowModal supplies the real details, so the version
        /// text and the URL are blank before then.
        /// </summary>
        SoftUpgrade _softUpgrade = new SoftUpgrade();

        [Inject]
        private BackNavigationService _backNavigationService { get; set; }

        [Inject]
        private LoadingService _loadingService { get; set; }

        [Inject]
        private ToastService _toastService { get; set; }

        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; }

        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            // Routes every close attempt through OnModalClosing, which allows only UserClosing and
            // cancels the rest, such as Escape or a click outside.
            builder.AddComponentParameter(1, "Closing", new Func<ModalClosingEventArgs, Task>(OnModalClosing));
            builder.AddComponentParameter(2, "ScrollToTop", false);
            builder.AddComponentParameter(3, "Class", "SoftUpdateModal");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalBuilder =>
            {
                modalBuilder.OpenComponent<ModalContent>(5);
                modalBuilder.AddComponentParameter(6, "Centered", true);
                modalBuilder.AddAttribute(7, "ChildContent", (RenderFragment)BuildModalContent);
                modalBuilder.CloseComponent();
            }));
            // The captured instance is what ShowModal calls Show on.
            builder.AddComponentReferenceCapture(8, component => _modal = (Modal)component);
            builder.CloseComponent();
        }

        private void BuildModalContent(RenderTreeBuilder builder)
        {
            // An empty styled block with no child content.
            builder.OpenComponent<Div>(0);
            builder.AddComponentParameter(1, "Class", "title");
            builder.CloseComponent();

            builder.OpenComponent<ModalBody>(2);
            builder.AddComponentParameter(3, "Class", "my-3");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(5, "div");
                bodyBuilder.AddAttribute(6, "class", "text-center");
                bodyBuilder.OpenElement(7, "img");
                bodyBuilder.AddAttribute(8, "src", "/assets/images/logo.png");
                bodyBuilder.AddAttribute(9, "class", "rounded-circle");
                // Tapping the logo skips the in-app download and hands the URL to the platform
                // launcher.
                bodyBuilder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked_WebDown));
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();

                bodyBuilder.OpenElement(11, "div");
                bodyBuilder.AddAttribute(12, "class", "mt-2 text-center");
                bodyBuilder.AddMarkupContent(13, "<div class=\"ver_title\">“AI”赋能，“以心”唤物</div>");
                bodyBuilder.OpenElement(14, "div");
                bodyBuilder.AddAttribute(15, "class", "ver_new mt-3");
                bodyBuilder.AddMarkupContent(16, "最新版本：V");
                bodyBuilder.AddContent(17, _softUpgrade.Ver);
                bodyBuilder.CloseElement();
                bodyBuilder.OpenElement(18, "div");
                bodyBuilder.AddAttribute(19, "class", "ver_current mt-1");
                bodyBuilder.AddMarkupContent(20, "当前使用：V");
                // The running app's version, read from the platform, shown beside the offered Ver
                // for comparison.
                bodyBuilder.AddContent(21, AppInfo.Current.VersionString);
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ModalFooter>(22);
            builder.AddComponentParameter(23, "Class", "text-center");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)BuildFooterContent);
            builder.CloseComponent();
        }

        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            // The three step blocks are exclusive: 0 shows the download button, 1 the progress
            // bar, 2 the install button; any other value renders an empty footer.
            if (_step == 0)
            {
                builder.OpenComponent<Blazorise.Button>(0);
                builder.AddComponentParameter(1, "Class", "btn_modal_basic btn_modal_down w-50");
                builder.AddComponentParameter(2, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked_DownLoading));
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(4, "下载并安装")));
                builder.CloseComponent();
            }

            if (_step == 1)
            {
                // The bar gets a truncated whole number while the label keeps two decimals; for
                // 57.89 the bar value is 57 and the label reads "57.89 %".
                int? progressValue = (int)_progress;
                builder.OpenComponent<Blazorise.Progress>(5);
                builder.AddComponentParameter(6, "Value", progressValue);
                builder.AddComponentParameter(7, "Class", "w-100");
                builder.AddComponentParameter(8, "Color", Blazorise.Color.Warning);
                builder.AddComponentParameter(9, "Animated", true);
                builder.AddComponentParameter(10, "Striped", true);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(progressBuilder =>
                {
                    progressBuilder.AddContent(12, _progress.ToString("0.00"));
                    progressBuilder.AddContent(13, " %");
                }));
                builder.CloseComponent();
            }

            if (_step == 2)
            {
                builder.OpenComponent<Blazorise.Button>(14);
                builder.AddComponentParameter(15, "Class", "btn_modal_basic btn_modal_install w-50");
                builder.AddComponentParameter(16, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked_Install));
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(18, "安装新版本")));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Details must be set before Show so the first render of the content already uses the new
        /// version and URL.
        /// </summary>
        public async Task ShowModal(SoftUpgrade softUpgrade)
        {
            _softUpgrade = softUpgrade;
            await _modal.Show();

        }
        /// <summary>
        /// Only a close of reason UserClosing gets through, so the dialog stays until it is closed
        /// with that reason.
        /// </summary>
        private Task OnModalClosing(ModalClosingEventArgs e)
        {

            // 如果是内部关闭，则允许
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = false;
            }
            else
            {
                //其他方式关闭，取消
                e.Cancel = true;
            }

            return Task.CompletedTask;
        }

        private async Task Clicked_DownLoading()
        {
            // Set before the first await so that the render following the handler's first yield
            // already shows the progress bar instead of the button.
            _step = 1;

            // 创建进度报告
            var progress = new Progress<double>(async value =>
            {
                _progress = value;
                // Progress reports can arrive while the download is running, so the refresh goes
                // through InvokeAsync onto the renderer's context.
                await InvokeAsync(StateHasChanged); // 触发 UI 刷新
            });

            // The saved name is the last path segment of the URL; for a URL ending in /app.apk the
            // file is cache/app.apk.
            string fileName = Path.GetFileName(_softUpgrade.Url);
            string savePath = Path.Combine(FileSystem.CacheDirectory, fileName);

            // On failure the step drops back to 0, bringing the download button back, and a toast
            // is shown.
            bool isSuccess = await _httpClientExtension.Download(_softUpgrade.Url, savePath, progress);

            if (!isSuccess)
            {
                _step = 0;
                _toastService.ShowToast("下载失败，请稍后再试！", "bottom", "warning");
                return;
            }

            // Moving to step 2 before installing leaves an install button available if the first
            // install attempt is dismissed.
            _step = 2;

            Expansion.InstallAPK(savePath);
        }

        private  void Clicked_Install()
        {

            // Rebuilds the path exactly as Clicked_DownLoading did, so it points at the file from
            // the last download.
            string fileName = Path.GetFileName(_softUpgrade.Url);
            string savePath = Path.Combine(FileSystem.CacheDirectory, fileName);
            Expansion.InstallAPK(savePath);
        }

        private async Task Clicked_WebDown()
        {
            // Opens the update URL outside the app, independent of the step flow.
            await Launcher.OpenAsync(_softUpgrade.Url);
        }

    }
}
