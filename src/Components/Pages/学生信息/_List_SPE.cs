/*
 * Renders a student physical-exam list with four parts: a summary card holding a progress circle
 * and status counts, a row of filter buttons, an export link, and one row per student. A host
 * calls OnSearch, which fetches records through the HTTP extension into _initialModel, resets the
 * filter and re-renders. The filter buttons then narrow _initialModel into _model without fetching
 * again. The counts and the progress circle always read _initialModel, while the student rows and
 * the CSV export read _model, so only the rows and the export follow the active filter. Tapping a
 * row opens a detail page keyed by the student's code.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Pages.学生信息
{
    /// <summary>
    /// Carries no route attribute; it is rendered inside a host that supplies SearchModel and
    /// triggers OnSearch through a captured component reference.
    /// </summary>
    public class _List_SPE : ComponentBase
    {
        /// <summary>
        /// Feeds both the card title and the API query; OnSearch does nothing while it is null.
        /// </summary>
        [Parameter] public sysaRen.Mobile.Class.Entity.Struct.Search SearchModel { get; set; }
        /// <summary>
        /// When false, BuildRenderTree emits nothing, but loaded data and the filter state are
        /// kept.
        /// </summary>
        [Parameter] public bool IsDisplay { get; set; }

        [Inject] sysaRen.Mobile.Class.Expansion.BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.LoadingService _loadingService { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.ToastService _toastService { get; set; } = default!;
        [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] NavigationManager _navigationManager { get; set; } = default!;

        /// <summary>
        /// Holds the full result of the last successful search; it is replaced wholesale and never
        /// filtered in place.
        /// </summary>
        private List<sysaRen.Mobile.Class.Model.Spe_PE> _initialModel { get; set; } = new();
        /// <summary>
        /// Is either the same list instance as _initialModel (filter 0) or a new filtered list
        /// built by OnClick_Filter.
        /// </summary>
        private List<sysaRen.Mobile.Class.Model.Spe_PE> _model { get; set; } = new();
        private int _filterStatus = 0;//0：全部 1：待检 2：体检中 3：体检完

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any OpenElement leaves the component with an empty render tree
            // rather than a hidden container.
            if (!IsDisplay)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "top_anal card rounded-4 border-0 mb-3");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body position-relative");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top_badge text-center");
            builder.OpenElement(8, "span");
            builder.AddContent(9, sysaRen.Mobile.Class.Helper.CommandHelper.ToTitle(SearchModel));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex align-items-center mt-3");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex align-items-center justify-content-center position-relative");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "shm-progress");
            builder.OpenComponent<sysaRen.Mobile.Components.Module.Progress_Circle>(16);
            // The circle gets the total record count and the number of records with Status 8 or
            // higher; e.g. 40 records with 10 at status 8 or above pass 10 of 40.
            builder.AddComponentParameter(17, "TotalValue", _initialModel.Count());
            builder.AddComponentParameter(18, "ProgressValue", _initialModel.Count(w => w.Status >= 8));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "d-flex align-items-center flex-grow-1");
            // Each region restarts sequence numbering, so the helper's fixed sequence numbers 0 to
            // 5 can be reused four times without confusing the diff.
            builder.OpenRegion(21);
            // The label goes through AddMarkupContent, so "&nbsp;" is rendered as a space and not
            // as literal text.
            RenderCount(builder, _initialModel.Count(), "全&nbsp;部");
            builder.CloseRegion();
            builder.OpenRegion(22);
            RenderCount(builder, _initialModel.Count(w => w.Status == 1), "待&nbsp;检");
            builder.CloseRegion();
            builder.OpenRegion(23);
            RenderCount(builder, _initialModel.Count(w => w.Status == 2), "检&nbsp;中");
            builder.CloseRegion();
            builder.OpenRegion(24);
            // This count uses Status >= 3, the same test as filter 3, so a record at status 8 is
            // counted here as well as in the progress circle.
            RenderCount(builder, _initialModel.Count(w => w.Status >= 3), "检&nbsp;完");
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "text-center btns mb-4");
            builder.OpenRegion(27);
            RenderFilterButton(builder, 0, "全部");
            builder.CloseRegion();
            builder.OpenRegion(28);
            RenderFilterButton(builder, 1, "待体检");
            builder.CloseRegion();
            builder.OpenRegion(29);
            RenderFilterButton(builder, 2, "体检中");
            builder.CloseRegion();
            builder.OpenRegion(30);
            RenderFilterButton(builder, 3, "外检完");
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(31, "a");
            builder.AddAttribute(32, "class", "right-botoom-button d-flex align-items-center justify-content-end");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportFile));
            builder.AddMarkupContent(34, "名单导出<i class=\"bi bi-chevron-right pe-1\"></i>");
            builder.CloseElement();

            builder.CloseElement();

            // Before the first search, or when the filter matches nothing, the whole main section
            // is omitted and no empty-state text is shown.
            if (_model.Any())
            {
                builder.OpenElement(35, "main");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "container");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "row mb-3");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "col");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "card rounded-4 border-0");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "card-body py-1");
                foreach (var item in _model)
                {
                    // Rows are not keyed, so on re-render the diff matches them by position in
                    // _model.
                    builder.OpenRegion(46);
                    RenderStudent(builder, item);
                    builder.CloseRegion();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The label is inserted as raw markup, not as text, so callers pass HTML-ready strings
        /// such as ones containing "&amp;nbsp;".
        /// </summary>
        private static void RenderCount(RenderTreeBuilder builder, int count, string label)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "item flex-grow-1 text-center");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "num");
            builder.AddContent(4, count);
            builder.CloseElement();
            builder.AddMarkupContent(5, $"<div>{label}</div>");
            builder.CloseElement();
        }

        private void RenderFilterButton(RenderTreeBuilder builder, int status, string text)
        {
            builder.OpenComponent<Blazorise.Button>(0);
            // Only the button whose status equals _filterStatus gets "active"; e.g. after tapping
            // the status-2 button, only that one is highlighted.
            builder.AddComponentParameter(1, "Class", $"btn-sm btn-outline-primary {(_filterStatus == status ? "active" : "")}");
            // The lambda captures this call's status value, and because the callback's receiver is
            // this component, it re-renders automatically after OnClick_Filter returns.
            builder.AddComponentParameter(2, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_Filter(status)));
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            // The newline between buttons adds whitespace so the inline buttons do not touch.
            builder.AddMarkupContent(4, "\n");
        }

        private void RenderStudent(RenderTreeBuilder builder, sysaRen.Mobile.Class.Model.Spe_PE item)
        {
            // Gender is nullable; null becomes 0, so only exactly 2 gets the female icon and
            // class, and every other value gets the male styling.
            var isFemale = item.Gender.GetValueOrDefault() == 2;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row align-items-center");
            // The whole row is the click target and passes the row's Code to ToUrl.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToUrl(item.Code)));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", $"col-auto gender p-0 mx-2 {(isFemale ? "gender_female" : "gender_male")}");
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", $"bi {(isFemale ? "bi-gender-female" : "bi-gender-male")}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col d-flex align-items-center justify-content-between border-bottom py-3 ps-0");

            builder.OpenElement(9, "div");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "title d-flex align-items-center");
            builder.AddContent(12, item.Name);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "badge ms-2");
            builder.AddContent(15, sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(item.Gender, "GEN", "性别"));
            builder.AddContent(16, " / ");
            builder.AddContent(17, item.Age);
            builder.AddContent(18, "岁");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "des");
            builder.OpenElement(21, "small");
            builder.AddAttribute(22, "class", "pe-2");
            builder.AddMarkupContent(23, "<i class=\"bi bi-upc me-1\"></i>");
            builder.AddContent(24, item.Code);
            builder.CloseElement();
            builder.OpenElement(25, "small");
            builder.AddMarkupContent(26, "<i class=\"bi bi-person-vcard me-1\"></i>");
            // The ID number is shown only in the form returned by the masking helper.
            builder.AddContent(27, sysaRen.Mobile.Class.Helper.StringHelper.MaskIDNumber(item.IDNumber));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "icon");
            builder.OpenElement(30, "span");
            // The badge class is built from the raw status number, so each status value can be
            // styled separately.
            builder.AddAttribute(31, "class", $"badge pe_status_{item.Status}");
            builder.AddContent(32, sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(item.Status, "SPE", "体检状态"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // No data is loaded here; the list stays empty until the host calls OnSearch.
            await base.OnInitializedAsync();
        }

        public async Task OnSearch()
        {
            if (SearchModel == null)
            {
                return;
            }

            // School must be non-empty and Year, Round and PEType non-null, while Grade, Major,
            // Class and Name are passed even when null. A failed check returns silently, with no
            // toast, and keeps the previous list.
            if (SearchModel.School == null || SearchModel.School.Equals(""))//非空判断
            {
                return;
            }
            if (SearchModel.Year == null || SearchModel.Round == null || SearchModel.PEType == null)//非空判断
            {
                return;
            }

            var result = await _httpClientExtension.API_SPE_List(SearchModel.School, SearchModel.Grade, SearchModel.Major, SearchModel.Class, SearchModel.Year, SearchModel.Round, SearchModel.PEType, SearchModel.Name);
            // On a non-200 code the message is shown as a toast, and the previous list and filter
            // stay as they were.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            _initialModel = result.Data;
            // The filter goes back to "all" so the new data is shown unfiltered and the button
            // highlight matches _model.
            _filterStatus = 0;
            _model = _initialModel;
            await _jsRuntime.InvokeVoidAsync("JsFunction.scrollToTop");

            // OnSearch runs from the host rather than from one of this component's own events, so
            // nothing re-renders it automatically; InvokeAsync runs StateHasChanged on the
            // renderer's context.
            await InvokeAsync(StateHasChanged);
        }

        private void OnClick_Filter(int status)
        {
            _filterStatus = status;
            // Case 3 groups every status at 3 or above, and other values match exactly; e.g.
            // status 1 keeps only records with Status == 1.
            switch (status)
            {
                case 0:
                    _model = _initialModel;
                    break;
                case 3:
                    _model = _initialModel.Where(w => w.Status >= 3).ToList();
                    break;
                default:
                    _model = _initialModel.Where(w => w.Status == status).ToList();
                    break;
            }
        }

        private void ToUrl(string code)
        {
            // The detail page receives the student's code as the Code query parameter.
            _navigationManager.NavigateTo($"/学生信息/_体检情况?Code={code}");
        }

        public async Task ExportFile()
        {
            //1、先写文件 cache
            var sb = new System.Text.StringBuilder();
            // The header names six columns in the same order as the values written for each row.
            sb.AppendLine("学校,年级,专业,班级,姓名,体检状态");
            // Exports _model, so the file contains only the rows visible under the current filter.
            foreach (var item in _model)
            {
                // School, grade and status are turned into display names through dictionary
                // lookups, and major, class and name are written as stored.
                sb.AppendLine(
                    $"{sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(item.School, "ORG", "学校")},{sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(item.Grade, "GEN", "年级")},{item.Major},{item.Class},{item.Name},{sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(item.Status, "SPE", "体检状态")}");
            }
            var fileContent = sb.ToString();
            // The name carries only a yyyyMMdd stamp, so a second export on the same day uses the
            // same path and overwrites the earlier file.
            var fileName = $"体检学生名单_{DateTime.Now.ToString("yyyyMMdd")}.csv";
            var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, fileName);

            try
            {
                // If writing fails, the toast includes the exception message and the share step is
                // skipped.
                await System.IO.File.WriteAllTextAsync(filePath, fileContent, System.Text.Encoding.UTF8);

            }
            catch (Exception ex)
            {
                _toastService.ShowToast("文件创建失败！" + ex.Message, "bottom", "warning", 3000, true);
                return;
            }

            //2、再分享 cache
            try
            {
                // Opens the platform share sheet for the cached file; any failure there shows only
                // a generic toast.
                await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
                {
                    Title = "体检学生名单",
                    File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(filePath)
                });
            }
            catch
            {
                _toastService.ShowToast("文件分享失败", "bottom", "warning", 3000, true);
            }
        }

    }
}
