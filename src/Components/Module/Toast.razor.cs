/*
 * Shows one toast notice at a time, driven by the injected ToastService's show and hide events and
 * by navigation. ShowToast stores the text, layout and colour, re-renders, then waits the given
 * delay on a cancellation token before hiding. HideToast clears the notice and swaps in a fresh
 * token, which stops any pending wait from hiding a later notice. The show flag can also make a
 * navigation hide the notice, and Dispose detaches every handler.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Module
{
    public class Toast : ComponentBase, IDisposable
    {
        //构造
        private string _message { get; set; } = "";
        /// <summary>
        /// Used as a class suffix: a value of top gives toastify-top.
        /// </summary>
        private string _fixed { get; set; } = "";
        /// <summary>
        /// Also a class suffix: success gives toastify-success.
        /// </summary>
        private string _color { get; set; } = "";
        private bool _visible { get; set; }
        private int _delay { get; set; }
        private bool _locationChangedHide { get; set; }
        /// <summary>
        /// Holds the token for the current wait, and is replaced on every show and hide so each
        /// notice waits on its own token.
        /// </summary>
        private CancellationTokenSource cts = new();
        //注册服务
        [Inject]
        BackNavigationService _backNavigationService { get; set; }
        [Inject]
        LoadingService _loadingService { get; set; }
        [Inject]
        ToastService _toastService { get; set; }
        [Inject]
        AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject]
        HttpClientExtension _httpClientExtension { get; set; }
        [Inject]
        IJSRuntime _jsRuntime { get; set; }
        [Inject]
        NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// Renders nothing while hidden; the sequence numbers are constants so the diff stays
        /// stable between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_visible)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "id", "toast");
                builder.AddAttribute(2, "class", $"toastify toastify-center toastify-{_fixed} toastify-{_color}");
                // The message is emitted as raw markup, so HTML tags inside it become elements
                // rather than text.
                builder.AddContent(3, new MarkupString(_message));
                // The close link appears only for delays above 3000 ms: 5000 shows it, while 3000
                // does not.
                if (_delay > 3000)
                {
                    builder.OpenElement(4, "a");
                    builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideToast));
                    builder.AddAttribute(6, "class", "stretched-link");
                    builder.AddMarkupContent(7, "<i class=\"bi bi-x-circle-fill toastify-close\"></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        #region 触发方法
        //初始化
        protected override void OnInitialized()
        {
            // Both subscriptions and the navigation handler are removed in Dispose.
            _toastService.OnShow += ShowToast;
            _toastService.OnHide += HideToast;
            //全局导航监听
            _navigationManager.LocationChanged += HandleLocationChanged;
        }
        #endregion
        #region 触发方法
        private async void ShowToast(string message, string @fixed, string color, int delay, bool locationChangedHide)
        {
            // A newer notice ends the pending delay of the one it replaces and waits on a fresh
            // token.
            cts.Cancel();
            cts = new CancellationTokenSource();
            var token = cts.Token;
            _visible = true;
            this._message = message;
            this._fixed = @fixed;
            this._color = color;
            this._delay = delay;
            this._locationChangedHide = locationChangedHide;
            // InvokeAsync moves the re-render onto the renderer's context, since the service event
            // may be raised from elsewhere.
            await InvokeAsync(StateHasChanged);

            try
            {
                // A cancelled token makes the delay throw, and the empty catch swallows that so
                // the check below decides.
                await Task.Delay(delay, token);
            }
            catch { }

            // If the notice was hidden early or replaced by a later one, its token is already
            // cancelled and this run must not hide a later notice.
            if (!token.IsCancellationRequested)
            {
                HideToast();
            }
        }
        /// <summary>
        /// This runs from the service, from the close link, from navigation or when the delay ends.
        /// </summary>
        private async void HideToast()
        {
            _visible = false;
            _message = string.Empty;

            await InvokeAsync(StateHasChanged);

            // Cancelling here ends a pending wait: if a 2000 ms notice is closed at 500 ms, its
            // wait stops and its own hide is skipped.
            cts.Cancel();
            cts = new CancellationTokenSource();
        }
        /// <summary>
        /// Hides only if the last notice shown asked to vanish on navigation.
        /// </summary>
        private void HandleLocationChanged(object sender, LocationChangedEventArgs e)
        {
            //导航时是否带消失标识
            if (_locationChangedHide)
            {
                HideToast();
            }
        }
        public void Dispose()
        {
            //取消服务，释放内存
            _toastService.OnShow -= ShowToast;
            _toastService.OnHide -= HideToast;
            _navigationManager.LocationChanged -= HandleLocationChanged;
            cts.Cancel();
            cts.Dispose();
        }
        #endregion
    }
}
