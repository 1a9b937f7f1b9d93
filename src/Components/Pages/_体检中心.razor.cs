/*
 * Renders the home page of the health-check center as a hand-built Blazor render tree: cached
 * summary counts, two action cards, subject tiles drawn from the subject dictionary, and a bottom
 * bar naming the current school scope. After the first render it may check for an app update on
 * Android. It reloads index data when the shared cache is empty or older than 15 minutes. The
 * header refresh, the stat strip, a scope change in Select_WorkScope and that first-render check
 * all go through GetIndexData. GetIndexData stores results in the static Const.CacheIndexData,
 * which BuildAnalItem reads on every render.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using static sysaRen.Mobile.Class.Entity.Struct.BasicDict;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.JSInterop;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace sysaRen.Mobile.Components.Pages
{
    /// <summary>
    /// Both routes map here, so the app's root URL opens this page, and [Authorize] requires an
    /// authenticated user.
    /// </summary>
    [Authorize]
    [Route("/")]
    [Route("/_体检中心")]
    public class _体检中心 : ComponentBase
    {
        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }


        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the first render;
        /// OnClick_SchoolYearSemester guards for that with a null-conditional call.
        /// </summary>
        private Select_WorkScope? _select_WorkScope;

        /// <summary>
        /// Captured during render as well; OnAfterRenderAsync only uses it when firstRender is
        /// true, after the capture has run.
        /// </summary>
        private SoftUpdateModal? _softUpdateModal;


        /// <summary>
        /// Read once when the component is created and replaced in OnClick_Dict after a dictionary
        /// download, so newly added subjects appear on the next render.
        /// </summary>
        private List<PESpecialty> _peSpecialtys = DictHelper.GetPESpecialtys();


        /// <summary>
        /// The helper methods emit the same literal sequence numbers on every call, which Blazor
        /// accepts for repeated content such as loop items; keep them literal constants so the diff
        /// stays stable between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-index");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "体检中心");
            builder.AddComponentParameter(5, "IsDisplayBack", false);
            builder.AddComponentParameter(6, "IsDisplayPESchool", true);
            // The header gets the same refresh and scope handlers as the stat strip and the bottom
            // bar, so all three places behave identically.
            builder.AddComponentParameter(7, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.AddComponentParameter(8, "PESchoolOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_SchoolYearSemester));
            builder.CloseComponent();

            builder.OpenElement(10, "main");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "container");

            //统计数据
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "anals row text-white text-center mb-4");
            // Clicking anywhere on the stat strip reloads index data, the same as the header
            // refresh button.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            // Indexes 0 to 3 read Anals in order: pending, in progress, finished, total; once
            // Anals is non-null it must hold at least four values or the indexing throws.
            BuildAnalItem(builder, 0, "num", "<div>待&nbsp;&nbsp;检</div>");
            BuildAnalItem(builder, 1, "num", "<div>检&nbsp;&nbsp;中</div>");
            BuildAnalItem(builder, 2, "num", "<div>检&nbsp;&nbsp;完</div>");
            // This item uses badge classes instead of num, so the total is drawn as a positioned
            // pill rather than a plain number.
            BuildAnalItem(builder, 3, "position-absolute top-0 badge rounded-pill", "<i class=\"bi bi-people\"></i>\r\n                    <div>总人数</div>");
            builder.CloseElement();

            //功能入口
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "banner-boxs row mb-3 gx-3 gy-2");
            BuildBannerItem(builder, EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Dict),
                "<div class=\"card-body d-flex align-items-center\"><div class=\"flex-shrink-0 r-bg\"><i class=\"bi bi-book\"></i></div>\r\n                            <div class=\"flex-grow-1 ms-2\"><p class=\"title mb-0\">字典更新</p>\r\n                                <p class=\"text mb-0\">更新数据字典</p></div></div>");
            BuildBannerItem(builder, EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Register),
                "<div class=\"card-body d-flex align-items-center\"><div class=\"flex-shrink-0 r-bg  r-bg-yellow\"><i class=\"bi bi-person-add\"></i></div>\r\n                            <div class=\"flex-grow-1 ms-2\"><p class=\"title mb-0\">体检登记</p>\r\n                                <p class=\"text mb-0\">学生体检登记</p></div></div>");
            builder.CloseElement();

            builder.AddMarkupContent(64, "<div class=\"big_title d-flex justify-content-between align-items-center order-2\"><div class=\"title mb-2 ps-2\">\r\n                    学生健康体检\r\n                </div></div>\r\n\r\n            ");

            //体检科目
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "pe_boxs row mb-3");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "col");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "card rounded-4 border-0");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "card-body");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "row row-cols-4 g-3");
            // The counter is incremented before use, so the first Type 1 subject gets r_bg_1, the
            // second r_bg_2 and so on; the stylesheet needs one class per position.
            var singleIndex = 0;
            // Type 1 subjects fill this single-subject grid and Type 2 fills the grid further
            // down; subjects with any other Type are not shown at all.
            foreach (var specialty in _peSpecialtys.Where(w => w.Type == 1))
            {
                singleIndex++;
                // Single-subject tiles show the short label from GetShortName, while the Type 2
                // tiles below show the full name.
                BuildSpecialtyItem(builder, specialty, "r_bg r_bg_" + singleIndex, GetShortName(specialty.Name));
            }
            builder.CloseElement();

            builder.AddMarkupContent(90, "<div class=\"border-bottom my-4 border-span\"><span>联合体检科目</span></div>\r\n\r\n                            ");
            // These combined-exam tiles are fixed markup with hard-coded links and icons, so a
            // dictionary update does not change them.
            builder.AddMarkupContent(91, "<div class=\"row row-cols-4 g-3\"><div class=\"col\"><a href=\"/学生健康体检/多科联合/_形态肺活量\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_1\"><img src=\"assets/images/pe/XTFH.svg\"></div>\r\n                                            <div class=\"title\">形态肺活量</div></div></a></div>\r\n\r\n                                <div class=\"col\"><a href=\"/学生健康体检/多科联合/_内科外科\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_2\"><img src=\"assets/images/pe/NKWK.svg\"></div>\r\n                                            <div class=\"title\">内/外科</div></div></a></div>\r\n\r\n                                <div class=\"col\"><a href=\"/学生健康体检/多科联合/_口腔眼科耳鼻喉\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_3\"><img src=\"assets/images/pe/KQYKEB.svg\"></div>\r\n                                            <div class=\"title\">五官科</div></div></a></div>\r\n\r\n                                <div class=\"col\"><a href=\"/学生健康体检/多科联合/_眼科耳鼻喉\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_4\"><img src=\"assets/images/pe/YKEB.svg\"></div>\r\n                                            <div class=\"title\">眼耳鼻喉</div></div></a></div>\r\n\r\n                                <div class=\"col\"><a href=\"/学生健康体检/多科联合/_视力屈光\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_5\"><img src=\"assets/images/pe/SLQG.svg\"></div>\r\n                                            <div class=\"title\">视力屈光</div></div></a></div>\r\n\r\n                                <div class=\"col\"><a href=\"/学生健康体检/多科联合/_三围\"><div class=\"d-flex flex-column align-items-center\"><div class=\"p_bg p_bg_6\"><img src=\"assets/images/pe/XTSW.svg\"></div>\r\n                                            <div class=\"title\">三围</div></div></a></div></div>\r\n\r\n                            ");
            builder.AddMarkupContent(92, "<div class=\"border-bottom my-4 border-span\"><span>其他体检科目</span></div>\r\n                            ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "row row-cols-4 g-3");
            // A separate counter restarts Type 2 icons at p_bg_1, the same class names the fixed
            // combined tiles above use for their first six entries.
            var otherIndex = 0;
            foreach (var specialty in _peSpecialtys.Where(w => w.Type == 2))
            {
                otherIndex++;
                BuildSpecialtyItem(builder, specialty, "p_bg p_bg_" + otherIndex, specialty.Name);
            }
            builder.CloseElement();

            // These five closes match the pe_boxs row, col, card, card-body and the outer
            // container opened above. The two closes below it end main and the wrap div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            //工作范围
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "peschool_bottom d-flex justify-content-center align-items-center");
            builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_SchoolYearSemester));
            builder.AddMarkupContent(113, "<div><i class=\"bi bi-geo-alt\"></i></div>\r\n            ");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "ps-1");
            // With no school chosen, a prompt asking for a work scope is shown; otherwise the
            // stored school code is turned into a display name through DictHelper.ToDictName with
            // the ORG dictionary.
            builder.AddContent(116, string.IsNullOrEmpty(ConfigFileHelper.gSearch.School)
                ? "请选择当前工作范围"
                : DictHelper.ToDictName(ConfigFileHelper.gSearch.School, "ORG", "学校"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The footer, scope picker and update modal are added after the wrap div has closed,
            // so they sit beside it at the component's root.
            builder.OpenComponent<_Footer>(118);
            builder.CloseComponent();

            builder.OpenComponent<Select_WorkScope>(120);
            // When the user picks a new scope, the picker raises ValueChanged and index data is
            // reloaded for the new selection.
            builder.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create(this, ValueChanged_Select_WorkScope));
            builder.AddComponentReferenceCapture(122, value => _select_WorkScope = (Select_WorkScope)value);
            builder.CloseComponent();

            builder.OpenComponent<SoftUpdateModal>(124);
            builder.AddComponentReferenceCapture(125, value => _softUpdateModal = (SoftUpdateModal)value);
            builder.CloseComponent();
        }

        //统计项
        private static void BuildAnalItem(RenderTreeBuilder builder, int index, string numClass, string labelMarkup)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", numClass);
            // Shows "-" while nothing is cached; the cast to object lets the dash and the numeric
            // count go through the same AddContent call.
            builder.AddContent(20, Const.CacheIndexData?.Anals == null ? (object)"-" : Const.CacheIndexData.Anals[index]);
            builder.CloseElement();
            builder.AddMarkupContent(21, labelMarkup);
            builder.CloseElement();
        }

        //功能入口项
        private static void BuildBannerItem(RenderTreeBuilder builder, EventCallback<MouseEventArgs> onClick, string bodyMarkup)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "col-6");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "card rounded-4 border-0");
            // The handler sits on the card itself, so a tap anywhere on the card triggers it.
            builder.AddAttribute(54, "onclick", onClick);
            builder.AddMarkupContent(55, bodyMarkup);
            builder.CloseElement();
            builder.CloseElement();
        }

        //体检科目项
        private static void BuildSpecialtyItem(RenderTreeBuilder builder, PESpecialty specialty, string iconClass, string title)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "col");
            builder.OpenElement(77, "a");
            // The link comes from CommandHelper with an empty second argument, and the icon path
            // is built from the subject Code, so every Code needs a matching svg under
            // assets/images/pe.
            builder.AddAttribute(78, "href", CommandHelper.GetPESpecialtyPageUrl(specialty, ""));
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "d-flex flex-column align-items-center");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", iconClass);
            builder.OpenElement(83, "img");
            builder.AddAttribute(84, "src", "assets/images/pe/" + specialty.Code + ".svg");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "title");
            builder.AddContent(88, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        //科目简称
        private static string GetShortName(string name)
        {
            // Only two names get shorter labels; any other name, including one not in the switch,
            // is returned unchanged.
            switch (name)
            {
                case "结核菌素试验":
                    return "PPD";
                case "脊柱弯曲":
                    return "脊柱";
                default:
                    return name;
            }
        }

        /// <summary>
        /// Nothing is loaded here; loading happens in OnAfterRenderAsync, after component
        /// references such as _softUpdateModal have been captured.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                //检查是否更新版本
                if (!Const.CacheIsSoftUpgrade)
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        var response = await _httpClientExtension.API_OTHER_SoftUpgrade();
                        if (response.Code == 200)
                        {
                            Const.CacheIsSoftUpgrade = true;
                            // A 200 response with null Data means there is no update to offer, so
                            // no modal is shown.
                            if (response.Data != null)
                            {
                                await _softUpdateModal.ShowModal(response.Data);
                            }
                        }
                    }
                }

                // Measures the time since the last successful load: data loaded 10 minutes ago is
                // reused, while data loaded 16 minutes ago exceeds the 15-minute limit and is
                // fetched again.
                var lastTimeSpan = DateTime.Now - Const.CacheIndexDataTime;
                if (Const.CacheIndexData == null || lastTimeSpan > TimeSpan.FromMinutes(15))
                {
                    await GetIndexData();
                }
            }
        }

        //读取首页数据
        private async Task GetIndexData()
        {
            var school = ConfigFileHelper.gSearch.School;
            // Without a school scope no request is made, and any cached figures stay on screen
            // unchanged.
            if (string.IsNullOrEmpty(school))
            {
                return;
            }

            // Year, round and exam type come from the same global search settings the scope picker
            // edits; string interpolation turns a null into an empty string.
            var queryParams = new Dictionary<string, string?>()
            {
                { "year", $"{ConfigFileHelper.gSearch.Year}" },
                { "round", $"{ConfigFileHelper.gSearch.Round}" },
                { "peType", $"{ConfigFileHelper.gSearch.PEType}" },
                { "school", school }
            };
            // AddQueryString URL-encodes each key and value, giving
            // api/mobile/index?year=…&round=…&peType=…&school=….
            var url = QueryHelpers.AddQueryString("api/mobile/index", queryParams);

            var response = await _httpClientExtension.API_Get<IndexData>(url);
            if (response.Code != 200)
            {
                // A 203 code is handled as an ended session: the app navigates to the logout page
                // instead of showing an error.
                if (response.Code == 203)
                {
                    _navigationManager.NavigateTo("/Account/_Logout", false, false);
                    await InvokeAsync(StateHasChanged);
                }
                else
                {
                    // Any other failure shows the server message in a 3-second warning toast and
                    // leaves the cache and its timestamp untouched.
                    _toastService.ShowToast(response.Message, "bottom", "warning", 3000, true);
                }
                return;
            }

            // The cache and its timestamp are updated together, and only on success, so the
            // 15-minute check measures from the last good load; InvokeAsync(StateHasChanged) then
            // redraws the stat strip from the new data.
            Const.CacheIndexData = response.Data;
            Const.CacheIndexDataTime = DateTime.Now;
            await InvokeAsync(StateHasChanged);
        }

        //刷新
        private async Task OnClick_Refresh()
        {
            await GetIndexData();
        }

        //选择工作范围
        private void OnClick_SchoolYearSemester()
        {
            // Before the picker reference has been captured, this click does nothing.
            _select_WorkScope?.ShowOffcanvas();
        }

        //工作范围改变
        private async Task ValueChanged_Select_WorkScope()
        {
            await GetIndexData();
        }

        //字典更新
        private async Task OnClick_Dict()
        {
            // Downloads the full basic dictionary list; any non-200 code, including 203, only
            // produces a toast here.
            var response = await _httpClientExtension.API_Get<List<BasicDict>>("api/dict/basic");
            if (response.Code != 200)
            {
                _toastService.ShowToast(response.Message, "bottom", "warning", 3000, true);
                return;
            }

            // The downloaded list replaces the global dictionaries, ConfigFileHelper.Reset runs,
            // and the subject list is re-read. No explicit StateHasChanged is needed because
            // Blazor re-renders after an event callback completes, which redraws the subject
            // tiles.
            ConfigFileHelper.gBasicDicts = response.Data;
            ConfigFileHelper.Reset();
            _peSpecialtys = DictHelper.GetPESpecialtys();

            _toastService.ShowToast("字典信息更新成功！", "bottom", "success", 3000, true);
        }

        //体检登记
        private void OnClick_Register()
        {
            // Navigates to the registration page without forcing a full reload and without
            // replacing the history entry.
            _navigationManager.NavigateTo("/扩展功能/_体检登记", false, false);
        }
    }
}
