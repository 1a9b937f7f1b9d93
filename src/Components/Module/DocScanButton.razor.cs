/*
 * Renders a button group for one examinee and report type: scan a report, upload the scanned file,
 * and view the stored report. A scan stores the local path in FilePath. A non-empty FilePath makes
 * the upload button appear on the next render. A successful upload clears the validation text and
 * deletes the local file. Viewing sends the same peGuid and reportType query to the server and
 * opens the returned location. ShowValidMessage lets a caller show a prompt in the validation div
 * under the buttons.
 */
using Blazorise;
using Button = Blazorise.Button;
using Blazorise.Bootstrap5;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Win32;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.Reflection;

namespace sysaRen.Mobile.Components.Module
{
    /// <summary>
    /// 报告扫描上传按钮
    /// </summary>
    public class DocScanButton : ComponentBase
    {
        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// 报告类型
        /// </summary>
        [Parameter]
        public int Type { get; set; }

        /// <summary>
        /// 体检个人GUID
        /// </summary>
        [Parameter]
        public Guid PEGuid { get; set; }

        /// <summary>
        /// 禁用参数
        /// </summary>
        [Parameter]
        public bool Disabled { set; get; }

        /// <summary>
        /// 文件路径
        /// </summary>
        [Parameter]
        public string FilePath { set; get; }

        /// <summary>
        /// Text shown in the validation div. It is set only by ShowValidMessage and emptied only
        /// after a successful upload.
        /// </summary>
        private string _validMessage = "";

        /// <summary>
        /// The markup is built by hand, so each sequence number is tied to one source position. The
        /// conditional upload button keeps its own range (8 to 12), which keeps diffing stable
        /// whether or not it is rendered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "btn-group docscan");

            builder.OpenComponent<Button>(3);
            // Handlers are bound with this component as receiver, so the component re-renders
            // after each handler completes. That is how a path stored by a scan makes the upload
            // button appear.
            builder.AddComponentParameter(4, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ShootClicked));
            builder.AddComponentParameter(5, "Disabled", Disabled);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(7, "<i class=\"bi bi-camera me-1\"></i>扫&nbsp;描");
            }));
            builder.CloseComponent();

            // The upload button exists only while a scanned file path is held.
            if (!string.IsNullOrEmpty(FilePath))
            {
                builder.OpenComponent<Button>(8);
                builder.AddComponentParameter(9, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, UploadClicked));
                builder.AddComponentParameter(10, "Disabled", Disabled);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(12, "<i class=\"bi bi-cloud-upload me-1\"></i>上&nbsp;传");
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<Button>(13);
            builder.AddComponentParameter(14, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClicked));
            builder.AddComponentParameter(15, "Disabled", Disabled);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(17, "<i class=\"bi bi-image me-1\"></i>查&nbsp;阅");
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n\r\n    ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "validation-message");
            builder.AddContent(21, _validMessage);
            builder.CloseElement();

            builder.CloseElement();
        }

        public async Task ShowValidMessage()
        {
            _validMessage = "请上传扫描的报告";
            // InvokeAsync runs the re-render on the renderer's dispatcher, so this public method
            // can be called from outside this component's own event handlers.
            await InvokeAsync(StateHasChanged);
        }

        private async Task ShootClicked()
        {
            // Guid.Empty is the default when no examinee has been supplied, so scanning is refused
            // until one is.
            if (PEGuid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }
            // Whatever DocumentScan returns replaces FilePath. An empty or null result hides the
            // upload button again.
            FilePath = await Expansion.DocumentScan();
        }

        private async Task UploadClicked()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                _toastService.ShowToast("请扫描报告单后上传！", "bottom", "warning", 3000, true);
                return;
            }
            string url = "api/spe/post/file";
            Dictionary<string, string?> queryParams = new Dictionary<string, string?>
            {
                { "peGuid", $"{PEGuid}" },
                { "reportType", $"{Type}" }
            };
            // AddQueryString URL-encodes and appends the pairs. For example, Type 2 gives
            // "api/spe/post/file?peGuid=<guid in 8-4-4-4-12 form>&reportType=2".
            var modifiedUrl = QueryHelpers.AddQueryString(url, queryParams);
            var result = await _httpClientExtension.API_PostFile(modifiedUrl, FilePath);
            // Any code other than 200 shows the server message and leaves FilePath and the local
            // file as they are, so the upload can be retried.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }
            _validMessage = "";
            // FilePath is cleared only after Delete returns. If deletion throws, the exception is
            // swallowed, the path is kept and the upload button stays visible.
            try { File.Delete(FilePath); FilePath = ""; } catch { }
        }

        private async Task ShowClicked()
        {
            string url = "api/spe/get/file";
            Dictionary<string, string?> queryParams = new Dictionary<string, string?>
            {
                { "peGuid", $"{PEGuid}" },
                { "reportType", $"{Type}" }
            };
            var modifiedUrl = QueryHelpers.AddQueryString(url, queryParams);
            // Uses the same peGuid and reportType as the upload, so it asks for the report stored
            // for this examinee and type.
            var result = await _httpClientExtension.API_Get<string>(modifiedUrl);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }
            // The server returns a location string that the platform launcher opens; a success
            // without one is warned of, as the launcher cannot open an empty location.
            if (string.IsNullOrEmpty(result.Data))
            {
                _toastService.ShowToast("未查询到报告！", "bottom", "warning", 3000, true);
                return;
            }
            await Launcher.OpenAsync(result.Data);
        }
    }
}
