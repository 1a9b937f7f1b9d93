/*
 * Shows a bottom slide-in panel that draws color test images on a canvas and reports the user's
 * verdict to the parent through OnValueChanged. ShowOffcanvas and ClickedGroup both end in
 * ClickedPage. ClickedPage picks an index in the current number group, loads that image from a
 * local cache file or from the server, and hands it to the JavaScript CanvasImage functions. The
 * rotation angle is kept in Const.CacheColorTestImageAngle, outside this component. Every draw
 * passes that angle, so a rotation set once carries over to later images. ShowOffcanvas needs the
 * panel reference captured on first render, so it does nothing before the component has rendered.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.IO;
using System.Text.Json;

namespace sysaRen.Mobile.Components.Module
{
    /// <summary>
    /// The markup is built by hand in BuildRenderTree instead of a .razor template, so the UI and
    /// the paging logic live in this single class.
    /// </summary>
    public class ColorTest : ComponentBase
    {
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree, so it stays null until
        /// the first render has run.
        /// </summary>
        private Blazorise.Offcanvas _offcanvas;

        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        /// <summary>
        /// Used only by ClickedPage to download an image that is not yet cached.
        /// </summary>
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        /// <summary>
        /// Calls the global CanvasImage.initBase64 and CanvasImage.rotate functions, which must be
        /// loaded on the page.
        /// </summary>
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// 傳回一個數值
        /// </summary>
        [Parameter] public EventCallback<int> OnValueChanged { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per source position, and the renderer diffs by them. New
        /// frames need their own unused numbers, and existing numbers must not be shuffled.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Blazorise.Offcanvas>(0);
            builder.AddComponentParameter(1, "ShowBackdrop", false);
            builder.AddComponentParameter(2, "Placement", Blazorise.Placement.Bottom);
            builder.AddComponentParameter(3, "Class", "offcanvas_colortest rounded-0");
            // The Opened and Closed callbacks point at empty handlers, so they currently do
            // nothing.
            builder.AddComponentParameter(4, "Opened", EventCallback.Factory.Create(this, OnOpened));
            builder.AddComponentParameter(5, "Closed", EventCallback.Factory.Create(this, OnClosed));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(offcanvasBuilder =>
            {
                offcanvasBuilder.OpenComponent<Blazorise.OffcanvasBody>(7);
                offcanvasBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(body =>
                {
                    //关闭按钮
                    body.OpenElement(9, "div");
                    body.AddAttribute(10, "class", "d-flex justify-content-end fixed-top");
                    body.OpenComponent<Blazorise.Button>(11);
                    body.AddComponentParameter(12, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClicked));
                    body.AddComponentParameter(13, "Class", "btn-close");
                    body.CloseComponent();
                    body.CloseElement();
                    body.AddMarkupContent(14, "\r\n\r\n        ");

                    //图片区域
                    body.OpenElement(15, "div");
                    body.AddAttribute(16, "Class", "center-image text-center");
                    // The canvas id imgCanvas must match the id that ClickedPage passes to
                    // CanvasImage.initBase64, or nothing is drawn.
                    body.AddMarkupContent(17, "<div class=\"image\"><canvas id=\"imgCanvas\" class=\"img-canvas\"></canvas></div>\r\n\r\n            ");

                    //类组按钮
                    body.OpenElement(18, "div");
                    body.AddAttribute(19, "class", "btn-group btn-group-sm btn-mode");
                    body.OpenComponent<Blazorise.Button>(20);
                    // The active class follows _group. Clicking a group updates _group inside an
                    // EventCallback bound to this component, which re-renders it and moves the
                    // highlight.
                    body.AddComponentParameter(21, "Class", _group == "A" ? "btn-outline-primary active" : "btn-outline-primary");
                    body.AddComponentParameter(22, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedGroup("A")));
                    body.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(24, "通&nbsp;用")));
                    body.CloseComponent();
                    body.AddMarkupContent(25, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(26);
                    body.AddComponentParameter(27, "Class", _group == "B" ? "btn-outline-primary active" : "btn-outline-primary");
                    body.AddComponentParameter(28, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedGroup("B")));
                    body.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(30, "单&nbsp;色")));
                    body.CloseComponent();
                    body.AddMarkupContent(31, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(32);
                    body.AddComponentParameter(33, "Class", _group == "C" ? "btn-outline-primary active" : "btn-outline-primary");
                    body.AddComponentParameter(34, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedGroup("C")));
                    body.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(36, "功&nbsp;能")));
                    body.CloseComponent();
                    body.AddMarkupContent(37, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(38);
                    body.AddComponentParameter(39, "Class", _group == "D" ? "btn-outline-primary active" : "btn-outline-primary");
                    body.AddComponentParameter(40, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedGroup("D")));
                    body.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(42, "后&nbsp;天")));
                    body.CloseComponent();
                    body.AddMarkupContent(43, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(44);
                    // The empty-string group is the "no limit" choice and maps to all numbers 1 to
                    // 48.
                    body.AddComponentParameter(45, "Class", _group == "" ? "btn-outline-primary active" : "btn-outline-primary");
                    body.AddComponentParameter(46, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedGroup("")));
                    body.AddAttribute(47, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(48, "不&nbsp;限")));
                    body.CloseComponent();
                    body.CloseElement();
                    body.AddMarkupContent(49, "\r\n\r\n            ");

                    //翻页与旋转按钮
                    body.OpenElement(50, "div");
                    body.AddAttribute(51, "class", "d-flex align-items-center btn-page");
                    body.OpenElement(52, "div");
                    body.AddAttribute(53, "class", "btn-group btn-group-sm");
                    body.OpenComponent<Blazorise.Button>(54);
                    body.AddComponentParameter(55, "Class", "btn-outline-primary");
                    body.AddComponentParameter(56, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedPage("PRE")));
                    body.AddAttribute(57, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(58, "<i class=\"bi bi-chevron-left\"></i>上一张")));
                    body.CloseComponent();
                    body.AddMarkupContent(59, "\r\n                    ");
                    body.OpenComponent<Blazorise.Button>(60);
                    body.AddComponentParameter(61, "Class", "btn-outline-primary");
                    body.AddComponentParameter(62, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedPage("RND")));
                    body.AddAttribute(63, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(64, "随<i class=\"bi bi-chevron-expand\"></i>机")));
                    body.CloseComponent();
                    body.AddMarkupContent(65, "\r\n                    ");
                    body.OpenComponent<Blazorise.Button>(66);
                    body.AddComponentParameter(67, "Class", "btn-outline-primary");
                    body.AddComponentParameter(68, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedPage("NEXT")));
                    body.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(70, "下一张<i class=\"bi bi-chevron-right\"></i>")));
                    body.CloseComponent();
                    body.AddMarkupContent(71, "\r\n                    ");
                    body.OpenComponent<Blazorise.Button>(72);
                    // Rotation only turns the image already on the canvas and does not reload it.
                    body.AddComponentParameter(73, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => RotateClicked()));
                    body.AddComponentParameter(74, "Class", "btn-sm btn-rotate me-3 flex-shrink-0");
                    body.AddAttribute(75, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(76, "<i class=\"bi bi-cursor me-1\"></i>旋转")));
                    body.CloseComponent();
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                    body.AddMarkupContent(77, "\r\n\r\n        ");

                    //结果按钮
                    body.OpenElement(78, "div");
                    body.AddAttribute(79, "class", "d-flex justify-content-between fixed-bottom");
                    body.OpenElement(80, "div");
                    body.OpenComponent<Blazorise.Button>(81);
                    body.AddComponentParameter(82, "Class", "me-2");
                    // The result codes are 1, 2 and 3 for these three buttons and 0 for the last
                    // button. The parent gets only the integer.
                    body.AddComponentParameter(83, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedResults(1)));
                    body.AddAttribute(84, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(85, "异常")));
                    body.CloseComponent();
                    body.AddMarkupContent(86, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(87);
                    body.AddComponentParameter(88, "Class", "me-2");
                    body.AddComponentParameter(89, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedResults(2)));
                    body.AddAttribute(90, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(91, "色弱")));
                    body.CloseComponent();
                    body.AddMarkupContent(92, "\r\n                ");
                    body.OpenComponent<Blazorise.Button>(93);
                    body.AddComponentParameter(94, "Class", "me-2");
                    body.AddComponentParameter(95, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedResults(3)));
                    body.AddAttribute(96, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(97, "色盲")));
                    body.CloseComponent();
                    body.CloseElement();
                    body.AddMarkupContent(98, "\r\n\r\n            ");
                    body.OpenComponent<Blazorise.Button>(99);
                    body.AddComponentParameter(100, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickedResults(0)));
                    body.AddAttribute(101, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(102, "正常")));
                    body.CloseComponent();
                    body.CloseElement();
                }));
                offcanvasBuilder.CloseComponent();
            }));
            // Stores the Offcanvas instance so that ShowOffcanvas, ClickedResults and CloseClicked
            // can open and close it.
            builder.AddComponentReferenceCapture(103, value => _offcanvas = (Blazorise.Offcanvas)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Empty: no image is loaded until ShowOffcanvas runs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
        }

        //绑定页面绘制
        public async Task ShowOffcanvas()
        {
            // Before the first render the reference is null, and the call returns without loading
            // or showing anything.
            if (_offcanvas != null)
            {
                // A random image from the current group is loaded first, so the panel opens with a
                // picture instead of an empty canvas.
                await ClickedPage("RND");
                await _offcanvas.Show();
            }
        }

        //当前类组
        private string _group = "A";
        /// <summary>
        /// Groups are contiguous and do not overlap: A is 1–30, B is 31–35, C is 36–43 and D is
        /// 44–48.
        /// </summary>
        private int[] _groups_a = Enumerable.Range(1, 30).ToArray();
        private int[] _groups_b = Enumerable.Range(31, 5).ToArray();
        private int[] _groups_c = Enumerable.Range(36, 8).ToArray();
        private int[] _groups_d = Enumerable.Range(44, 5).ToArray();
        /// <summary>
        /// Expression-bodied, so each access builds a new dictionary and a new concatenated
        /// 48-element array for the "" key.
        /// </summary>
        private Dictionary<string, int[]> _groupMap => new()
        {
            { "A", _groups_a },
            { "B", _groups_b },
            { "C", _groups_c },
            { "D", _groups_d },
            { "", _groups_a.Concat(_groups_b).Concat(_groups_c).Concat(_groups_d).ToArray() }
        };
        /// <summary>
        /// A _group value not in the map falls back to group A's numbers.
        /// </summary>
        private int[] _currentGroup => _groupMap.ContainsKey(_group) ? _groupMap[_group] : _groups_a;

        //当前页码（基于0）
        private int _currentIndex = 0;

        /// <summary>
        /// 点击显示对应类组
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public async Task ClickedGroup(string group)
        {
            // After switching group, a random image from the new group is shown.
            _group = group;
            _currentIndex = 0;
            await ClickedPage("RND");
        }

        /// <summary>
        /// 转换页码
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public async Task ClickedPage(string page)
        {
            int[] group = _currentGroup;
            // Guards the modulo and Random.Next below against a zero length, although none of the
            // fixed groups is empty.
            if (group.Length == 0) return;

            // Matching is case-insensitive. Any other value leaves _currentIndex unchanged and
            // just redraws the current image.
            switch (page.ToUpper())
            {
                case "PRE":
                    //上一张,用取模处理边界
                    _currentIndex = (_currentIndex - 1 + group.Length) % group.Length;
                    break;
                case "NEXT":
                    //下一张
                    _currentIndex = (_currentIndex + 1) % group.Length;
                    break;
                case "RND":
                    //随机
                    _currentIndex = new Random().Next(group.Length);
                    break;
            }

            // Converts the index to an image number. For example, group B at index 2 gives 33.
            int number = group[_currentIndex];
            // The cache path depends on both group and number, so the same number fetched under ""
            // and under "B" is cached twice.
            string cacheFile = CommandHelper.GetColorTestImageCachePath(_group, number);

            string imageContent = "";
            // A cached file skips the network request, so an image already seen can be redrawn
            // without contacting the server.
            if (File.Exists(cacheFile))
            {
                //使用缓存
                imageContent = await File.ReadAllTextAsync(cacheFile, System.Text.Encoding.UTF8);
            }
            else
            {
                //从服务端下载
                var result = await _httpClientExtension.API_Get<string>($"api/spe/colortest?group={_group}&number={number}");
                // On a non-200 reply the user sees a warning toast, nothing is cached, and the
                // canvas keeps showing the previous image.
                if (result.Code != 200)
                {
                    _toastService.ShowToast(result.Message, "bottom", "warning");
                    return;
                }

                // The response data is treated as base64 image text. It is stored as-is and
                // prefixed only when drawn.
                imageContent = result.Data;

                //写到缓存
                await File.WriteAllTextAsync(cacheFile, imageContent, System.Text.Encoding.UTF8);
            }
            // Builds a data URL from the base64 text, which is the form CanvasImage.initBase64 is
            // given.
            string currentImage = "data:image;base64," + imageContent;

            //使用Canvas绘制，可以旋转移动处理
            await _jsRuntime.InvokeVoidAsync("CanvasImage.initBase64", "imgCanvas", Const.CacheColorTestImageAngle, currentImage);
        }

        /// <summary>
        /// 旋转90度
        /// </summary>
        /// <returns></returns>
        private async Task RotateClicked()
        {
            //同步旋转标识
            Const.CacheColorTestImageAngle += 90;
            // Keeps the angle in 0–359. For example, 270 + 90 = 360, and 360 % 360 = 0.
            Const.CacheColorTestImageAngle = Const.CacheColorTestImageAngle % 360;

            // Only the canvas is rotated. The stored angle is updated first so later image loads
            // match it.
            await _jsRuntime.InvokeVoidAsync("CanvasImage.rotate", Const.CacheColorTestImageAngle);
        }

        /// <summary>
        /// 点击传回结果
        /// </summary>
        /// <param name="results"></param>
        public async Task ClickedResults(int results)
        {
            // The parent is notified before the panel closes. If its handler throws, Close is
            // never reached and the panel stays open.
            await OnValueChanged.InvokeAsync(results);
            await _offcanvas.Close(Blazorise.CloseReason.UserClosing);
        }

        private async Task CloseClicked()
        {
            // Closes without calling OnValueChanged, so the parent receives no result.
            await _offcanvas.Close(Blazorise.CloseReason.UserClosing);
        }

        /// <summary>
        /// Empty handler wired to the panel's Opened event.
        /// </summary>
        private async Task OnOpened()
        { }

        /// <summary>
        /// Empty handler wired to the panel's Closed event. Closing does not reset _group,
        /// _currentIndex or the angle.
        /// </summary>
        private async Task OnClosed()
        { }
    }
}
