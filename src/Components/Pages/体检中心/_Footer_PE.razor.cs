/*
 * Renders a fixed bottom footer with an optional device button, a submit button, a scan button and
 * an embedded student-selector panel. Parent parameters decide which buttons appear and what the
 * submit button shows, and clicks go back to the parent's callbacks. OnParametersSetAsync turns
 * DeviceConnStatus into the CSS class the device button reads on the next render. After the first
 * render, a JavaScript long-press listener is registered with a reference to this component. A
 * long press calls back into Handle_OnLongPress, which opens the captured selector panel, and
 * Dispose releases that reference.
 */
using sysaRen.Mobile.Class.Expansion;
using static sysaRen.Mobile.Class.Expansion.DeviceService;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.体检中心;

public partial class _Footer_PE : ComponentBase, IDisposable
{
  #region 构造函数



  #endregion

  #region 参数

  [Parameter] public bool IsDisplayDevice { get; set; }
  [Parameter] public ConnectState DeviceConnStatus { get; set; }
  [Parameter] public EventCallback<MouseEventArgs> DeviceOnClick { get; set; }
  [Parameter] public EventCallback<MouseEventArgs> SubmitOnClick { get; set; }
  [Parameter] public EventCallback<MouseEventArgs> ScanCodeOnClick { get; set; }
  [Parameter] public string Specialty { get; set; } = "";
  [Parameter] public EventCallback<string> StudentOnClick { get; set; }
  [Parameter] public string TipMessage { get; set; } = "";

  #endregion

  #region 属性

  /// <summary>
  /// Classes for the device button, rebuilt from DeviceConnStatus on each parameter set; for
  /// example, 已连接 gives "device bg-status-10".
  /// </summary>
  private string _deviceConnClass = "";
  private DotNetObjectReference<_Footer_PE>? _dotNetRef;

  #endregion

  #region 布局

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "footer");
    builder.AddAttribute(1, "class", "fixed-bottom footer-pe ios-safe-area");
    builder.OpenElement(2, "ul");
    builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center gap-3 ps-0 mx-3");

    // The device button needs both the parent's flag and the global quick-setup IsOpenDevice
    // setting; if either is false, the list holds only the submit and scan buttons.
    if (IsDisplayDevice && ConfigFileHelper.gQuickSetup.IsOpenDevice)
    {
      builder.OpenElement(4, "li");
      builder.OpenComponent<Blazorise.Button>(5);
      builder.AddComponentParameter(6, "Class", _deviceConnClass);
      builder.AddComponentParameter(7, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, DeviceOnClick));
      builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        content.AddMarkupContent(9, "<i class=\"bi bi-bluetooth\"></i>")));
      builder.CloseComponent();
      builder.CloseElement();
    }

    builder.OpenElement(10, "li");
    builder.AddAttribute(11, "class", "flex-grow-1");
    builder.OpenComponent<Blazorise.Button>(12);
    builder.AddComponentParameter(13, "Class", "btn_submit w-100");
    builder.AddComponentParameter(14, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitOnClick));
    // Submit is disabled whenever TipMessage is non-empty, and that message replaces the button
    // label.
    builder.AddComponentParameter(15, "Disabled", !string.IsNullOrEmpty(TipMessage));
    // The text is cast to MarkupString, so any HTML in TipMessage is rendered as markup; the
    // default label uses &nbsp; entities to space its two characters apart.
    builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
      content.AddContent(17, (MarkupString)(!string.IsNullOrEmpty(TipMessage) ? TipMessage : "保&nbsp;&nbsp;&nbsp;&nbsp;存"))));
    builder.CloseComponent();
    builder.CloseElement();

    builder.AddMarkupContent(18, "\r\n\r\n        ");

    builder.OpenElement(19, "li");
    builder.OpenComponent<Blazorise.Button>(20);
    builder.AddComponentParameter(21, "Class", "scancode");
    builder.AddComponentParameter(22, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ScanCodeOnClick));
    builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
      content.AddMarkupContent(24, "<i class=\"bi bi-qr-code\"></i>")));
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
    builder.CloseElement();

    builder.AddMarkupContent(25, "\r\n\r\n");

    builder.OpenComponent<_Select_Spe_Student>(26);
    builder.AddComponentParameter(27, "Specialty", Specialty);
    builder.AddComponentParameter(28, "StudentOnClick", EventCallback.Factory.Create<string>(this, StudentOnClick));
    // Keeps the selector instance so Handle_OnLongPress can open it; the field stays null until
    // this component has rendered.
    builder.AddComponentReferenceCapture(29, value => _select_Spe_Student = (_Select_Spe_Student)value);
    builder.CloseComponent();
  }

  #endregion

  #region 生命周期

  /// <summary>
  /// Maps 连接中 to "device bg-status-1" and 已连接 to "device bg-status-10"; every other state leaves
  /// only "device", the uncoloured style.
  /// </summary>
  protected override async Task OnParametersSetAsync()
  {
    var selectorPrefix = "device";
    switch (DeviceConnStatus)
    {
      case ConnectState.连接中:
        _deviceConnClass = $"{selectorPrefix} bg-status-1";
        break;

      case ConnectState.已连接:
        _deviceConnClass = $"{selectorPrefix} bg-status-10";
        break;

      default:
        _deviceConnClass = selectorPrefix;
        break;
    }

    // Queues a render through the component's dispatcher so the new class reaches the device
    // button.
    await InvokeAsync(StateHasChanged);
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    // The listener is registered only once; registering on every render would stack duplicate
    // handlers. The DotNetObjectReference is kept so Dispose can release it when the footer goes.
    if (firstRender)
      await _jsRuntime.InvokeVoidAsync("LongPressHelper.addLongPressListener", _dotNetRef = DotNetObjectReference.Create(this));
  }

  /// <summary>
  /// If the first render never finished registering, _dotNetRef is null and nothing is released.
  /// </summary>
  public void Dispose() => _dotNetRef?.Dispose();

  #endregion

  #region 事件

  #region 连接设备事件

  /// <summary>
  /// Each of these handlers passes the event on only when the parent bound a delegate, so an
  /// unbound callback is a no-op.
  /// </summary>
  private async Task Handle_DeviceOnClick(MouseEventArgs e)
  {
    if (DeviceOnClick.HasDelegate) await DeviceOnClick.InvokeAsync(e);
  }

  #endregion

  private async Task Handle_SubmitOnClick(MouseEventArgs e)
  {
    if (SubmitOnClick.HasDelegate) await SubmitOnClick.InvokeAsync(e);
  }

  private async Task Handle_ScanCodeOnClick(MouseEventArgs e)
  {
    if (ScanCodeOnClick.HasDelegate) await ScanCodeOnClick.InvokeAsync(e);
  }

  #region 学生信息面板事件

  private _Select_Spe_Student? _select_Spe_Student;

  /// <summary>
  /// Exposed to JavaScript under the name OnLongPress; it returns early if the selector reference
  /// has not been captured yet.
  /// </summary>
  [JSInvokable("OnLongPress")]
  public async Task Handle_OnLongPress()
  {
    if (_select_Spe_Student == null) return;
    await _select_Spe_Student.ShowOffcanvas();
  }

  /// <summary>
  /// Passes the student code to the parent unchanged.
  /// </summary>
  private async Task Handle_StudentClick(string code)
  {
    if (StudentOnClick.HasDelegate) await StudentOnClick.InvokeAsync(code);
  }

  #endregion

  #endregion

  #region 依赖注入

  [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
  [Inject] private LoadingService _loadingService { get; set; } = default!;
  [Inject] private ToastService _toastService { get; set; } = default!;
  [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
  [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
  /// <summary>
  /// Used only in OnAfterRenderAsync to register the long-press listener.
  /// </summary>
  [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
  [Inject] private NavigationManager _navigationManager { get; set; } = default!;

  #endregion
}
