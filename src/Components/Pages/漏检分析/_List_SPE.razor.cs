/*
 * Renders a missed-exam summary for one search: a card with the school name, a progress circle and
 * four counts, then a list of students with their missed subjects, all built by hand with
 * RenderTreeBuilder. A parent sets SearchModel and IsDisplay and calls OnSearch, which fetches the
 * data, resets paging, scrolls to the top and re-renders. The list grows one page at a time
 * through LoadMore, each row opens a detail page through ToUrl, and ExportFile writes every loaded
 * student, not only the visible ones, to a CSV file and hands it to the system share sheet.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using static sysaRen.Mobile.Class.Entity.Struct.BasicDict;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components.Module;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System.Net.Http.Json;
using static sysaRen.Mobile.Components.Layout._Footer;

namespace sysaRen.Mobile.Components.Pages.漏检分析
{
    public class _List_SPE : ComponentBase
    {

        #region 参数

        /// <summary>
        /// Page step: each successful search shows this many rows, and each LoadMore adds this many
        /// more.
        /// </summary>
        private int _pageSize = 100;
        /// <summary>
        /// Number of rows currently rendered; it stays 0 until a successful OnSearch sets it to one
        /// page. Example: with 250 students, 100 are shown, then 200, then 300, which exceeds the
        /// count, so Take yields all 250 and the load-more button disappears.
        /// </summary>
        private int _takePageSize = 0;
        /// <summary>
        /// Summary counts from the last successful search; the empty default lets the top card
        /// render before any search has run.
        /// </summary>
        private Misseds<List<Spe_PE>> _model { get; set; } = new Misseds<List<Spe_PE>>();
        /// <summary>
        /// Same list as _model.Datas after a search; it drives the rows, the export link and the
        /// exported file.
        /// </summary>
        private List<Spe_PE> _datas { get; set; } = new List<Spe_PE>();

        /// <summary>
        /// Supplies the school, year and other filters that OnSearch reads; when null, the school
        /// badge is blank and OnSearch does nothing.
        /// </summary>
        [Parameter]
        public Search SearchModel { get; set; } = null!;

        [Parameter]
        public bool IsDisplay { get; set; } = false;

        [Inject]
        private BackNavigationService _backNavigationService { get; set; } = null!;

        [Inject]
        private LoadingService _loadingService { get; set; } = null!;

        [Inject]
        private ToastService _toastService { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;

        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; } = null!;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any element is opened leaves the render tree empty and balanced.
            if (!IsDisplay)
            {
                return;
            }

            // A null School skips the dictionary lookup and leaves the badge empty.
            string? schoolName = SearchModel?.School == null ? null : DictHelper.ToDictName(SearchModel.School, "ORG", "学校");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "top_anal card rounded-4 border-0 mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body position-relative");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top_badge text-center");
            builder.OpenElement(8, "span");
            builder.AddContent(9, schoolName ?? "");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "d-flex align-items-center mt-3");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-flex align-items-center justify-content-center position-relative");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "shm-progress");
            // The circle shows Missed out of Total, for example 12 missed out of 300 students.
            builder.OpenComponent<Progress_Circle>(17);
            builder.AddComponentParameter(18, "TotalValue", _model.Total);
            builder.AddComponentParameter(19, "ProgressValue", _model.Missed);
            builder.AddComponentParameter(20, "Style", "warning");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex align-items-center flex-grow-1");
            RenderCount(builder, _model.Total, "总&nbsp;数");
            RenderCount(builder, _model.Wait, "待&nbsp;检");
            RenderCount(builder, _model.Complete, "检&nbsp;完");
            RenderCount(builder, _model.Missed, "漏&nbsp;检");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            if (_datas.Any())
            {
                builder.OpenElement(55, "a");
                builder.AddAttribute(56, "class", "right-botoom-button d-flex align-items-center justify-content-end");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportFile));
                builder.AddMarkupContent(58, "名单导出<i class=\"bi bi-chevron-right pe-1\"></i>");
                builder.CloseElement();
            }

            // This line and the next close the summary card and the outer container, so the early
            // return below leaves no element open.
            builder.CloseElement();
            builder.CloseElement();

            // Without rows, only the summary card is rendered.
            if (!_datas.Any())
            {
                return;
            }

            builder.OpenElement(59, "main");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "container");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "row mb-3");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "col");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "card rounded-4 border-0");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "card-body py-1");

            // Take limits the list to the current page count; a count larger than the list yields
            // every row.
            foreach (var item in _datas.Take(_takePageSize))
            {
                // A Gender value of 2 selects the female style; any other value, including null
                // (read as 0), gets the male style.
                bool isFemale = item.Gender.GetValueOrDefault() == 2;
                // These are the subjects this student missed; their names become badges and their
                // count fills the corner badge.
                List<PESpecialty> missItems = CommandHelper.GetSPESpecialtyBySituation(item, (int)PE_Situation_Record.miss);

                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "row align-items-center");
                // The lambda captures this iteration's item, so each row navigates with its own
                // Code.
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToUrl(item.Code)));

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "col-auto gender p-0 mx-2 " + (isFemale ? "gender_female" : "gender_male"));
                builder.OpenElement(75, "i");
                builder.AddAttribute(76, "class", "bi " + (isFemale ? "bi-gender-female" : "bi-gender-male"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "col d-flex align-items-center justify-content-between border-bottom py-3 ps-0 position-relative");
                builder.OpenElement(80, "div");

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "title d-flex align-items-center mb-0");
                builder.AddContent(83, item.Name);
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "badge ms-2");
                builder.AddContent(87, DictHelper.ToDictName(item.Gender, "GEN", "性别"));
                builder.AddContent(88, " / ");
                builder.AddContent(89, item.Age);
                builder.AddMarkupContent(90, "岁");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "lh-1 mb-1");
                builder.OpenElement(94, "small");
                builder.AddMarkupContent(95, "<i class=\"bi bi-person-vcard me-1\"></i>");
                builder.AddContent(96, item.Ex_GradeMajorClass);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(98, "div");
                foreach (var missItem in missItems)
                {
                    builder.OpenElement(99, "span");
                    builder.AddAttribute(100, "class", "badge pe_status_missed");
                    builder.AddContent(101, missItem.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "icon_top_right");
                builder.OpenElement(105, "span");
                // The corner badge takes its style suffix from the student's Status, while its
                // number is the missed-subject count.
                builder.AddAttribute(106, "class", "badge pe_status_" + item.Status.ToString());
                builder.AddContent(107, missItems.Count);
                builder.AddMarkupContent(108, "&nbsp;科");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The load-more button stays visible only while fewer rows are rendered than were
            // loaded.
            if (_takePageSize < _datas.Count)
            {
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "text-center mt-3");
                builder.OpenComponent<Blazorise.Button>(111);
                builder.AddComponentParameter(112, "Class", "btn-custom-loadmore rounded-pill btn-sm px-3");
                // The callback is bound to this component, so the component re-renders on its own
                // after LoadMore raises the count.
                builder.AddComponentParameter(113, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMore));
                builder.AddAttribute(114, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(115, "··· 加载更多 ···")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one labelled count cell; the label is inserted as markup, so an entity such as
        /// &amp;nbsp; in it renders as a space instead of showing as text.
        /// </summary>
        private static void RenderCount(RenderTreeBuilder builder, object value, string label)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "item flex-grow-1 text-center");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "num");
            builder.AddContent(28, value);
            builder.CloseElement();
            builder.AddMarkupContent(30, "<div>" + label + "</div>");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The parent calls this directly rather than through an event of this component, so the
        /// method must request its own re-render at the end.
        /// </summary>
        public async Task OnSearch()
        {
            if (SearchModel == null)
            {
                return;
            }

            // School and year are required; without them the fetch is skipped and the previous
            // results stay on screen.
            if (string.IsNullOrEmpty(SearchModel.School) || SearchModel.Year == null)
            {
                return;
            }
            // The comma-separated subject filter is mapped to codes and joined again with commas;
            // a missing filter or a null mapping becomes an empty string.
            var peSpecialtyCodes = (SearchModel.PESpecialtys == null ? null : DictHelper.ToPESpecialtyCodes(CommandHelper.StringSplit(SearchModel.PESpecialtys, ","))) ?? new string[0];
            BasicResult<Misseds<List<Spe_PE>>> result = await _httpClientExtension.API_SPE_Misseds(SearchModel.School, SearchModel.Grade, SearchModel.Year, SearchModel.Round, SearchModel.PEType, string.Join(",", peSpecialtyCodes));

            // On a non-200 reply the message is shown, and the earlier data, paging and scroll
            // position are left as they were.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }
            // Paging restarts at one page, so a new result set is shown from its first rows.
            _takePageSize = _pageSize;
            _model = result.Data;
            _datas = _model.Datas;
            // Calls a JavaScript function by name; the call fails if the host page script does not
            // define it.
            await _jsRuntime.InvokeVoidAsync("JsFunction.scrollToTop");

            // InvokeAsync runs StateHasChanged on the renderer's context, because this method is
            // entered from the parent.
            await InvokeAsync(StateHasChanged);
        }

        private void LoadMore()
        {
            // The count may grow past the list length; both Take and the button check handle that.
            _takePageSize += _pageSize;
        }

        private void ToUrl(string code)
        {
            // Opens the student's detail page, which is identified by Code in the query string.
            _navigationManager.NavigateTo($"/漏检分析/_体检情况?Code={code}");
        }

        /// <summary>
        /// With no rows this would still write a header-only file, but the export link is hidden in
        /// that case.
        /// </summary>
        public async Task ExportFile()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("学校,年级,专业,班级,姓名,漏检科数,漏检科目");

            foreach (var item in _datas)
            {
                List<PESpecialty> missItems = CommandHelper.GetSPESpecialtyBySituation(item, (int)PE_Situation_Record.miss);
                // Missed subject names are joined with commas and wrapped in quotes so they stay
                // in one CSV column; the other fields are written without quotes.
                sb.AppendLine($"{DictHelper.ToDictName(item.School, "ORG", "学校")},{DictHelper.ToDictName(item.Grade, "GEN", "年级")},{item.Major},{item.Class},{item.Name},{missItems.Count},\"{string.Join(",", missItems.Select(s => s.Name))}\"");
            }

            var csvContent = sb.ToString();
            // The file name holds only the date, so a second export on the same day overwrites the
            // earlier file in the cache directory.
            var fileName = $"漏检学生名单_{DateTime.Now:yyyyMMdd}.csv";
            var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

            // 1. 创建并写入文件 (支持 Android 和 iOS)
            try
            {
                await File.WriteAllTextAsync(filePath, csvContent, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // A write failure stops the export here, so the share sheet never opens for a
                // missing or partial file.
                _toastService.ShowToast("文件创建失败！" + ex.Message, "bottom", "warning", 3000, true);
                return;
            }

            // 2. 调用系统分享菜单 (支持 Android 和 iOS)
            try
            {
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "漏检学生名单",
                    File = new ShareFile(filePath)
                });
            }
            catch
            {
                // Share errors are reported without detail, and the written file stays in the
                // cache.
                _toastService.ShowToast("文件分享失败", "bottom", "warning", 3000, true);
            }
        }

        #endregion
    }
}
