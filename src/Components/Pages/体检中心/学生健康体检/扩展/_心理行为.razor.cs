/*
 * Code-behind for a Blazor page that records one exam specialty, ZE, of a student health check. A
 * student's exam record is loaded by a code, either from the URL on start or from the scanner
 * popup. The user edits the record's extension fields, and these are validated only when the check
 * situation is 正常. The record is then posted back, and the form is reset, reopening the scanner if
 * the quick-setup flag is on. _spePE, _model and _editContext are shared by all handlers and are
 * always replaced together.
 */
using Blazored.FluentValidation;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Maui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using System.Runtime.InteropServices;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检.扩展
{
    [Authorize]
    public partial class _心理行为 : ComponentBase
    {
        [Inject] private BackNavigationService _backNavigationService { get; set; } = null!;
        [Inject] private LoadingService _loadingService { get; set; } = null!;
        [Inject] private ToastService _toastService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;
        //组件
        private EditContext _editContext = null!;
        private FluentValidationValidator _fluentValidationValidator;

        //属性
        private string _specialty = "ZE";
        /// <summary>
        /// Set from CheckPE after each successful load and cleared by InitModel.
        /// </summary>
        private string _tipMessage = "";
        private Spe_PE _spePE = new();
        /// <summary>
        /// After a load this is the Spe_PE_Ext object of _spePE, so edits go into the loaded
        /// record.
        /// </summary>
        private Spe_PE_Ext _model = new();

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Runs before the query check so the form has an EditContext even when no code is
            // present.
            InitModel();

            //地址栏的url链接中是否有code参数
            string strCode = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(strCode))
            {
                // A code in the URL loads the record directly without opening the scanner popup.
                await OnClick_ScanCode(strCode);
            }
        }



        //初始化数据模型
        void InitModel()
        {
            _tipMessage = "";

            _spePE = new();
            _model = new();
            // The EditContext must be rebuilt whenever _model is replaced, or the form would keep
            // tracking the old object.
            _editContext = new EditContext(_model);
        }

        #region 按钮

        /// <summary>
        /// 扫描事件
        /// </summary>
        private async Task OnClick_ScanCode(string code = "")
        {
            if (string.IsNullOrEmpty(code))
            {
                // A cancelled or empty scan leaves code empty, and the next check returns without
                // any request.
                code = await ScanCodePopup.PopupScan();
            }

            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            var result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000);
                return;
            }

            _spePE = result.Data;
            _model = _spePE.Spe_PE_Ext;
            // Null fields are replaced with empty strings and 0 so the bound inputs get defined
            // values.
            _model.ZE_01 = _model.ZE_01 ?? "";
            _model.ZE_02 = _model.ZE_02 ?? "";
            _model.ZE_03 = _model.ZE_03 ?? 0;
            // An unchecked record starts as 正常, which makes submit run validation; any other
            // situation is kept as loaded.
            _model.ZE_Situation = _model.ZE_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.ZE_Situation;
            _editContext = new EditContext(_model);

            _tipMessage = CommandHelper.CheckPE(_specialty, _spePE.Status, _spePE.Ex_PESpecialtys);


            // InvokeAsync is used because this may complete after the scanner popup rather than in
            // a UI event.
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// 提交事件
        /// </summary>
        private async Task OnClick_Submit()
        {
            // A fresh model from InitModel has an empty Guid, so this means no student has been
            // loaded yet.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000);
                return;
            }


            //根据检查情况，决定是否调用验证规则
            bool isValid;
            // Any situation other than 正常 skips validation entirely and submits as is.
            if (_model.ZE_Situation != (int)CheckSituation.正常)
            {
                isValid = true;
            }
            else
            {
                isValid = await _fluentValidationValidator.ValidateAsync(options =>
                {
                    // Only the rule set named by _specialty, "ZE", is evaluated.
                    options.IncludeRuleSets(_specialty);
                });
            }

            if (!isValid)
            {
                return;
            }

            // The edited model is written back into the record so the posted object carries the
            // changes.
            _spePE.Spe_PE_Ext = _model;
            var result = await _httpClientExtension.API_SPE_Post(2, _specialty, _spePE);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000);
                return;
            }

            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000);
            // The form is cleared first, so a failed or cancelled follow-up scan leaves an empty
            // form.
            await OnClick_Refresh();
            if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                await OnClick_ScanCode();
            }
        }


        /// <summary>
        /// 刷新事件
        /// </summary>      
        private async Task OnClick_Refresh()
        {
            InitModel();
            await InvokeAsync(StateHasChanged);
        }
        #endregion

    }
}
