/*
 * Renders a read-only field that shows the Name of the chosen SelectItem and opens a bottom
 * Offcanvas on tap. The Offcanvas lists the items as radios and has a search box that filters
 * them. Picking a radio converts its Code to TValue and raises ValueChanged, then KeyOnClick, and
 * then hides the panel. OnParametersSet keeps the filter list and the display text in step with
 * the parent's parameters. While the panel is open, a script listener on the backdrop calls back
 * into OnBackdropClick.
 */
using BarcodeScanning;
using Blazorise;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Timers;

namespace sysaRen.Mobile.Components.Module;

public partial class InputExDict<TValue> : ComponentBase
{
    [Inject]
    private BackNavigationService _backNavigationService { get; set; } = default!;
    [Inject]
    private LoadingService _loadingService { get; set; } = default!;
    [Inject]
    private ToastService _toastService { get; set; } = default!;
    [Inject]
    private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
    [Inject]
    private HttpClientExtension _httpClientExtension { get; set; } = default!;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    /// <summary>
    /// Matched against item Codes through ToString(), so Code must hold the same text that
    /// Value.ToString() produces.
    /// </summary>
    [Parameter]
    public TValue Value { get; set; } = default!;

    /// <summary>
    /// Raised with the converted Code when a radio is picked, and with default when the clear
    /// button is used.
    /// </summary>
    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    /// <summary>
    /// 按标题 见Input_sn
    /// </summary>
    [Parameter]
    public EventCallback<TValue> KeyOnClick { get; set; }

    /// <summary>
    /// Used in the default placeholder ("请选择" + Title) and in the panel header.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "";
    [Parameter]
    public string PlaceHolder { get; set; } = "";
    /// <summary>
    /// The filter is reset only when the parent passes a different list instance, because
    /// UpdateSelectItems compares references; changing the same list in place leaves the current
    /// filter as it is.
    /// </summary>
    [Parameter]
    public List<SelectItem> SelectItems { get; set; } = [];

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        _filterSelectItems = SelectItems;
    }

    /// <summary>
    /// Either the same instance as SelectItems or a filtered copy of it; the radio list is drawn
    /// from this.
    /// </summary>
    private List<SelectItem> _filterSelectItems { get; set; } = [];
    private Offcanvas? _offcanvas;
    /// <summary>
    /// Keeps the panel's content empty while it is closed; ShowOffcanvas sets it to true before
    /// opening and the close paths set it back to false.
    /// </summary>
    private bool _showOffcanvas = false;
    private string _searchKey = "";
    private string _valueText = "";

    private TValue previousValue = default!;
    /// <summary>
    /// The last SelectItems reference seen, so a new list can be detected.
    /// </summary>
    private List<SelectItem>? _previousSelectItems = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // 显示文本（点击弹出选择界面）
        builder.OpenComponent<TextEdit>(0);
        builder.AddComponentParameter(1, "Text", _valueText);
        builder.AddComponentParameter(2, "ReadOnly", true);
        builder.AddComponentParameter(3, "Placeholder", string.IsNullOrEmpty(PlaceHolder) ? "请选择" + Title : PlaceHolder);
        // Tapping the read-only display field opens the selection panel.
        builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOffcanvas));
        builder.CloseComponent();

        // 隐藏的实际值
        builder.OpenComponent<TextEdit>(6);
        // Hidden field that carries the raw Value as text next to the display name.
        builder.AddComponentParameter(7, "Text", Value?.ToString());
        builder.AddComponentParameter(8, "Display", Display.None);
        builder.CloseComponent();

        builder.OpenComponent<Offcanvas>(10);
        builder.AddComponentParameter(11, "ShowBackdrop", true);
        builder.AddComponentParameter(12, "Placement", Placement.Bottom);
        builder.AddComponentParameter(13, "Class", "offcanvas_keyboard_selectitem rounded-4");
        // Opened and Closed add and remove the script backdrop listener.
        builder.AddComponentParameter(14, "Opened", EventCallback.Factory.Create(this, OnOpened));
        builder.AddComponentParameter(15, "Closed", EventCallback.Factory.Create(this, OnClosed));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            // Nothing below is rendered until ShowOffcanvas has set the flag.
            if (!_showOffcanvas)
            {
                return;
            }

            contentBuilder.OpenComponent<OffcanvasHeader>(17);
            contentBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(19, "div");
                headerBuilder.AddAttribute(20, "class", "offcanvas_title text-center");
                headerBuilder.OpenElement(21, "span");
                headerBuilder.AddMarkupContent(22, "请选择");
                headerBuilder.AddContent(23, Title);
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            }));
            contentBuilder.CloseComponent();

            contentBuilder.OpenComponent<OffcanvasBody>(24);
            contentBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(bodyBuilder =>
            {
                foreach (var item in _filterSelectItems)
                {
                    bodyBuilder.OpenElement(26, "div");
                    bodyBuilder.AddAttribute(27, "class", "py-2 text-center border-bottom");
                    bodyBuilder.OpenComponent<Radio<string>>(28);
                    bodyBuilder.AddComponentParameter(29, "Group", "radios");
                    bodyBuilder.AddComponentParameter(30, "Value", item.Code);
                    // For example, an int Value of 3 checks the item whose Code is "3".
                    bodyBuilder.AddComponentParameter(31, "Checked", Value?.ToString() == item.Code);
                    // Each iteration's lambda captures its own item, so each radio reports its own
                    // option.
                    bodyBuilder.AddComponentParameter(32, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool isChecked) => OnCheckedChanged(isChecked, item)));
                    bodyBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(radioBuilder =>
                    {
                        radioBuilder.AddContent(34, item.Name);
                    }));
                    bodyBuilder.CloseComponent();
                    bodyBuilder.CloseElement();
                }
            }));
            contentBuilder.CloseComponent();

            contentBuilder.OpenComponent<OffcanvasFooter>(35);
            contentBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(37, "div");
                footerBuilder.AddAttribute(38, "class", "offcanvas_search text-center pt-2");
                footerBuilder.OpenElement(39, "div");
                footerBuilder.AddAttribute(40, "class", "input-group");

                footerBuilder.OpenComponent<TextEdit>(41);
                footerBuilder.AddComponentParameter(42, "Immediate", true);
                // Debounce delays TextChanged until typing pauses, so filtering does not run on
                // every keystroke.
                footerBuilder.AddComponentParameter(43, "Debounce", true);
                footerBuilder.AddComponentParameter(44, "Text", _searchKey);
                footerBuilder.AddComponentParameter(45, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged_SearchKey));
                footerBuilder.AddComponentParameter(46, "Class", "rounded-start-pill");
                footerBuilder.AddComponentParameter(47, "Placeholder", "请输入待检索的关键字");
                footerBuilder.CloseComponent();

                footerBuilder.OpenElement(49, "span");
                footerBuilder.AddAttribute(50, "class", "input-group-text");
                // Backspace icon: clears the search key and shows every item again.
                footerBuilder.AddAttribute<MouseEventArgs>(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Reset));
                footerBuilder.AddMarkupContent(52, "<i class=\"bi bi-backspace\"></i>");
                footerBuilder.CloseElement();

                footerBuilder.OpenElement(54, "span");
                footerBuilder.AddAttribute(55, "class", "input-group-text rounded-end-pill");
                // Reboot icon: clears the selected value and closes the panel.
                footerBuilder.AddAttribute<MouseEventArgs>(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Clean));
                footerBuilder.AddMarkupContent(57, "<i class=\"bi bi-bootstrap-reboot\"></i>");
                footerBuilder.CloseElement();

                footerBuilder.CloseElement();
                footerBuilder.CloseElement();
            }));
            contentBuilder.CloseComponent();
        }));
        // The reference is set only after the first render, so until then ShowOffcanvas and the
        // other hide calls do nothing.
        builder.AddComponentReferenceCapture(58, component => _offcanvas = (Offcanvas)component);
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // SelectItems is refreshed first. UpdateValueText reads SelectItems, not the filtered
        // list, so the display name does not depend on the search.
        UpdateSelectItems();
        UpdateValueText();
    }

    private void UpdateSelectItems()
    {
        if (_previousSelectItems != SelectItems)
        {
            _filterSelectItems = SelectItems;
            _previousSelectItems = SelectItems;
        }
    }

    private void UpdateValueText()
    {
        previousValue = Value;
        // For example, a Value of 5 with an item {Code "5", Name "A"} shows "A". If no Code
        // matches, or Value is null, the field shows an empty string.
        _valueText = SelectItems.FirstOrDefault(w => w.Code == Value?.ToString())?.Name ?? "";
    }

    /// <summary>
    /// radio.OnChange
    /// </summary>
    /// <param name="isChecked"></param>
    /// <param name="option"></param>
    /// <returns></returns>
    private async Task OnCheckedChanged(bool isChecked, SelectItem option)
    {
        object converted = null;
        try
        {
            // Unwraps nullable types, so int? converts as int.
            var targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);

            // 特殊处理 Guid 类型
            if (targetType == typeof(Guid) || targetType == typeof(Guid?))
            {
                // If the Code is not a valid Guid, converted stays null and Value becomes default.
                if (Guid.TryParse(option.Code, out var guidValue))
                {
                    converted = guidValue;
                }
            }
            else
            {
                // 使用 Convert.ChangeType 进行通用类型转换
                converted = Convert.ChangeType(option.Code, targetType);
            }

        }
        catch (Exception ex)
        {
            converted = null;//未能成功实现 后端得做空值处理
        }

        // A null result gives default, which is null for int? and 0 for int.
        Value = converted is null ? default! : (TValue)converted;
        // The display text is set here directly instead of waiting for the parent to pass Value
        // back.
        _valueText = option.Name;

        // The order is ValueChanged first, then KeyOnClick, then hiding the panel, so both
        // callbacks see the new Value.
        await ValueChanged.InvokeAsync(Value);

        if (KeyOnClick.HasDelegate)
        {
            await KeyOnClick.InvokeAsync(Value);
        }

        if (_offcanvas != null)
        {
            // The flag is cleared before Hide so that the next render empties the panel's content.
            _showOffcanvas = false;
            await _offcanvas.Hide();
        }
    }

    /// <summary>
    /// 已选择弹出
    /// </summary>
    /// <returns></returns>
    private async Task ShowOffcanvas()
    {
        if (_offcanvas != null)
        {
            // The flag must be true before Show so that the content renders when the panel opens.
            _showOffcanvas = true;
            await _offcanvas.Show(); // 显示选择界面
        }
    }

    /// <summary>
    /// 1 重置为显示所有的数据源
    /// </summary>
    private void OnClick_Reset()
    {
        _searchKey = "";
        // Restores the full list by reusing the same instance that UpdateSelectItems compares
        // against.
        _filterSelectItems = SelectItems;
    }

    /// <summary>
    /// 2 一键清空选择
    /// </summary>
    /// <returns></returns>
    private async Task OnClick_Clean()
    {
        // Only the callbacks receive default here. The local Value and _valueText change only when
        // the parent passes Value back in and OnParametersSet runs.
        await ValueChanged.InvokeAsync(default!);
        if (KeyOnClick.HasDelegate)
        {
            await KeyOnClick.InvokeAsync(default!);
        }
        if (_offcanvas != null)
        {
            _showOffcanvas = false;
            await _offcanvas.Hide();
        }
    }

    /// <summary>
    /// 3 字符查询
    /// </summary>
    /// <param name="searchKey"></param>
    private async Task OnTextChanged_SearchKey(string searchKey)
    {
        // The key is stored so the search box re-renders with the same text.
        _searchKey = searchKey;

        if (string.IsNullOrEmpty(_searchKey))
        {
            _filterSelectItems = SelectItems;
            return;
        }
        else
        {
            // string.Contains is ordinal and case-sensitive, so the key "ab" matches "cab" but not
            // "AB".
            _filterSelectItems = SelectItems.Where(w => w.Name.Contains(_searchKey)).ToList();
        }

        // Re-renders so the radio list shows the filtered items.
        await InvokeAsync(StateHasChanged);
    }

    #region 单击遮罩层，关闭offcanvas
    /// <summary>
    /// Called from script through the DotNetObjectReference passed in OnOpened when the backdrop is
    /// clicked.
    /// </summary>
    [JSInvokable]
    public async Task OnBackdropClick()
    {
        if (_offcanvas == null) return;
        await _offcanvas.Hide();
    }
    #endregion

    public async Task OnOpened()
    {
        // Hands the script a reference to this component so the backdrop listener can call
        // OnBackdropClick.
        await _jsRuntime.InvokeVoidAsync("addBackdropClickListener", DotNetObjectReference.Create(this));
    }

    public async Task OnClosed()
    {
        // Removes the backdrop listener so no more clicks are forwarded after the panel closes.
        await _jsRuntime.InvokeVoidAsync("removeBackdropClickListener");
    }
}
