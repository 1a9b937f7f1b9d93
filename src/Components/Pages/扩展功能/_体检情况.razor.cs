/*
 * Loads an exam record for the query-string Code, shows its specialty list with a status filter,
 * and links each specialty to its own page. OnParametersSetAsync calls Init only when Code is
 * non-empty and differs from the last loaded code. Init replaces the model and resets the filter
 * to show everything. A failed load shows a warning toast and goes back in browser history.
 */
using Blazorise;
using static sysaRen.Mobile.Class.Entity.Struct;
using static sysaRen.Mobile.Class.Entity.Struct.BasicDict;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.扩展功能;

[Authorize]
public partial class _体检情况 : ComponentBase
{
    #region Params

    [SupplyParameterFromQuery]
    [Parameter]
    public string Code { get; set; } = "";

    #endregion

    #region Fields And Properties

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

    /// <summary>
    /// Last code passed to Init, so parameter updates with an unchanged Code do not fetch again.
    /// </summary>
    private string _previousCode = string.Empty;
    private Spe_PE _model = new();

    /// <summary>
    /// 筛选状态：-1全部，0未检，2放弃，10已检
    /// </summary>
    private int _filterStatus = -1;

    /// <summary>
    /// 筛选后的专科列表
    /// </summary>
    private List<PESpecialty> _filterPESpecialtys = new();

    #endregion

    #region BaseMethods

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        if (string.IsNullOrEmpty(Code)) return;
        if (Code != _previousCode)
        {
            // Recorded before the fetch, so a failed load for this code is not retried on the next
            // parameter update.
            _previousCode = Code;
            await Init(Code);
        }
    }

    #endregion

    #region Methods

    private async Task Init(string code)
    {
        BasicResult<Spe_PE> result = await _httpClientExtension.API_SPE_Get(string.Empty, code);
        if (result.Code != 200)
        {
            _toastService.ShowToast(result.Message, "bottom", "warning");
            // The earlier model and filter stay in place when the request fails.
            await _jsRuntime.InvokeVoidAsync("history.back");
            return;
        }

        _model = result.Data;
        // Resets the filter to "all" so a stale status does not apply to newly loaded data.
        _filterStatus = -1;
        _filterPESpecialtys = _model.Ex_PESpecialtys;
        // Asks for a re-render once the awaited fetch has finished.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 筛选按钮点击处理
    /// </summary>
    private void OnClick_Filter(int situation)
    {
        _filterStatus = situation;
        // -1 shows the full list; any other status is filtered by CommandHelper.
        if (situation == -1)
        {
            // 全部
            _filterPESpecialtys = _model.Ex_PESpecialtys;
        }
        else
        {
            _filterPESpecialtys = CommandHelper.GetSPESpecialtyBySituation(_model, situation);
        }
    }

    /// <summary>
    /// Calls Init directly, so it reloads even when Code is unchanged.
    /// </summary>
    private async Task OnClick_Refresh() => await Init(Code);

    private void ToUrl(PESpecialty peSpecialty)
    {
        string url = CommandHelper.GetPESpecialtyPageUrl(peSpecialty, Code);

        // In-app navigation that adds a history entry rather than replacing the current one.
        _navigationManager.NavigateTo(url, false, false);
    }

    #endregion
}
