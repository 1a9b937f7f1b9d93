/*
 * Records a student's vital capacity screening under the "FH" specialty. A student is loaded from
 * a scanned or query-string code through API_SPE_Get, edited in a form bound to _model, then sent
 * through API_SPE_Post. A result code of 20000 opens a review modal, and confirming it resubmits
 * with the verified flag. An optional device connection pushes readings into FH_01, keeping only
 * the largest. Losing the device and disposing the page both unsubscribe the events and close the
 * device.
 */
using System.Text.Json;
using BarcodeScanning;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components.Module;
using sysaRen.Mobile.Maui;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检;

/// <summary>
/// 肺活量
/// </summary>
[Authorize]
[Route("/学生健康体检/_肺活量")]
public partial class _肺活量 : ComponentBase, IAsyncDisposable
{
    #region Inject
    //各种Service
    [Inject] BackNavigationService _backNavigationService { get; set; } = null!;
    [Inject] LoadingService _loadingService { get; set; } = null!;
    [Inject] ToastService _toastService { get; set; } = null!;
    [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
    [Inject] HttpClientExtension _httpClientExtension { get; set; } = null!;
    [Inject] IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject] NavigationManager _navigationManager { get; set; } = null!;
    #endregion

    // 局部变量
    private readonly string _specialty = "FH";

    // 验证实体
    private EditContext? _editContext;
    /// <summary>
    /// Bound to the form; OnClick_Submit asks it to run only the "FH" rule set.
    /// </summary>
    private Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator = null!;

    // 控件
    private VerifiedModal _verifiedModal = null!;              // 复核弹窗

    // 公共变量 == 体检值
    private string _tipMessage = "";         // 提醒信息
    /// <summary>
    /// Replaced whole on every scan and refresh, so _editContext is rebuilt each time to follow the
    /// new instance.
    /// </summary>
    private Spe_PE _model = new();           // 筛查实体
    /// <summary>
    /// Blocks a second connect while one is pending or live; only OnDeviceLost sets it back to 未连接.
    /// </summary>
    private DeviceService.ConnectState _deviceConnectState = DeviceService.ConnectState.未连接; // 设备连接状态
    /// <summary>
    /// Created on the first device click and reused after that; it stays null until then, so every
    /// helper below checks it.
    /// </summary>
    private DeviceService? _deviceService;               // 设备服务
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        InitModel();

        // 从页面参数中获取 code
        var code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
        // A code in the page URL loads the student at once, without the scan popup.
        if (!string.IsNullOrEmpty(code))
        {
            await OnClick_ScanCode(code);
        }
    }

    /// <summary>
    /// 参数初始化
    /// </summary>
    private void InitModel()
    {
        _tipMessage = ""; // 初始化提醒信息
        _model = new Spe_PE(); // 初始化筛查实体
        _editContext = new EditContext(_model); // 初始化编辑上下文
    }

    /// <summary>
    /// 扫码点击事件
    /// </summary>
    /// <param name="code"></param>
    private async Task OnClick_ScanCode(string? code = "")
    {
        // 如果未传递扫码结果
        if (string.IsNullOrEmpty(code))
        {
            // No code was passed, so this was a button click: open the scanner, and stop if the
            // scan is cancelled or empty.
            code = await ScanCodePopup.PopupScan();
            if (string.IsNullOrEmpty(code)) return;
        }

        // 根据扫描结果，加载学生数据
        var _cardResult = await _httpClientExtension.API_SPE_Get(_specialty, code);
        // On any code other than 200 the server message is shown and the previous student stays
        // loaded.
        if (_cardResult.Code != 200)
        {
            _toastService.ShowToast(_cardResult.Message, "bottom", "warning");
            return;
        }

        // A 未检 situation is then turned into 正常 so the form starts as a normal check, and a new
        // EditContext replaces the one tied to the old model.
        _model = _cardResult.Data!;

        // 检查情况默认选择
        _model.FH_Situation = _model.FH_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.FH_Situation;
        // 重置编辑上下文
        _editContext = new EditContext(_model);

        _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
        // InvokeAsync re-renders on the renderer's context after the awaited popup and HTTP call.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 提交点击事件
    /// </summary>
    private async Task OnClick_Submit(bool _isVerified = false)
    {
        // 学生Guid为空
        if (_model.Guid == Guid.Empty)
        {
            _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning");
            return;
        }

        // 验证
        var _isValid = _model.FH_Situation != (int)CheckSituation.正常 || await _fluentValidationValidator.ValidateAsync(options =>
        {
            // Reached only when FH_Situation is 正常; any other situation short-circuits the || and
            // submits without validation.
            options.IncludeRuleSets(_specialty);
        });
        if (!_isValid) return;

        // 提交体检信息
        var _basicResult = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, _isVerified);
        // 复核单开单
        if (_basicResult.Code == 20000)
        {
            // Code 20000 asks for review; confirming the modal calls Verified_OnSubmit, which
            // repeats this submit with _isVerified true.
            Vibration.Default.Vibrate(300); // 震动提示
            await _verifiedModal.ShowModal(_basicResult.Message!);
            return;
        }

        if (_basicResult.Code != 200)
        {
            _toastService.ShowToast(_basicResult.Message, "bottom", "warning");
            return;
        }

        _toastService.ShowToast("体检信息提交成功！", "bottom", "success");
        // Clears the form before the optional auto scan, so the next student starts empty.
        await OnClick_Refresh();
     
        // 是否自动开启扫码
        if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            await OnClick_ScanCode();
    }

    /// <summary>
    /// 复核_提交点击事件
    /// </summary>
    private async Task Verified_OnSubmit()
    {
        // Same checks and validation as a normal submit; only the verified flag sent to the server
        // differs.
        await OnClick_Submit(true);
    }

    /// <summary>
    /// 刷新点击事件
    /// </summary>
    private async Task OnClick_Refresh()
    {
        InitModel();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 设备点击事件
    /// </summary>
    private async Task OnClick_Device()
    {
        _deviceService ??= new DeviceService("肺活量仪");
       
        // No matching device is set up, so nothing is connected and the state stays 未连接.
        if (_deviceService.tPEDevice == null)
        {
            _toastService.ShowToast("请连接相应设备！", "bottom", "warning");
            return;
        }

        if (_deviceConnectState != DeviceService.ConnectState.未连接)
        {
            _toastService.ShowToast("设备已在连接！", "bottom", "warning");
            return;
        }

        // 连接设备
        _deviceConnectState = DeviceService.ConnectState.连接中;
        // 连接中 is set before this await so a second tap during connection is stopped by the check
        // above.
        _deviceConnectState = await _deviceService.Connect();
        if (_deviceConnectState == DeviceService.ConnectState.已连接)
        {
            // Handlers are added only on success; OnDeviceLost removes them, so a later reconnect
            // does not attach them twice.
            SubscribeEvents();
        }
    }

    /// <summary>
    /// 订阅设备服务事件
    /// </summary>
    private void SubscribeEvents()
    {
        if (_deviceService != null)
        {
            _deviceService.Handler_DeviceValue += OnDeviceValue;
            _deviceService.Handler_DeviceLost += OnDeviceLost;
        }
    }

    /// <summary>
    /// 取消订阅设备服务事件
    /// </summary>
    private void UnsubscribeEvents()
    {
        if (_deviceService != null)
        {
            _deviceService.Handler_DeviceValue -= OnDeviceValue;
            _deviceService.Handler_DeviceLost -= OnDeviceLost;
        }
    }

    /// <summary>
    /// 设备服务接收事件
    /// </summary>
    private async void OnDeviceValue(object? sender, object data)
    {
        // Payloads of any other type are ignored.
        if(data is DeviceService.VitalCapacity item)
        {
            // Keeps the highest reading: with FH_01 at 2500, readings of 2300 then 2800 leave
            // 2800. When FH_01 is null the lifted < is false, so the first reading is taken.
            await InvokeAsync(() =>
            {
                // 是否大于历史记录
                if(item.VC is null || item.VC < _model.FH_01) return;

                _model.FH_01 = item.VC; // 肺活量单位：毫升 (ml)
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// 设备服务丢失事件
    /// </summary>
    private async void OnDeviceLost(object? sender, string e)
    {
        // Reset first so a later device click can reconnect.
        _deviceConnectState = DeviceService.ConnectState.未连接;
        UnsubscribeEvents();
        if (_deviceService != null)
        {
            await _deviceService.Close();
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 实现 IAsyncDisposable，释放资源
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Unsubscribe before closing so device events no longer reach this disposed page.
        UnsubscribeEvents();

        if (_deviceService != null)
        {
            await _deviceService.Close();
        }

    }

}
