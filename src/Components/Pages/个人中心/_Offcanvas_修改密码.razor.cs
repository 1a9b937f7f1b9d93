/*
 * Drives a password-change offcanvas panel by binding a form model to an EditContext and showing
 * the panel on request. On submit, it validates the form, SM4-encrypts each of the three password
 * fields and posts them to the change-password endpoint. A non-200 response is shown as a warning
 * toast and the panel stays open. Success hides the panel, shows a success toast, waits 3.5
 * seconds and navigates to the logout page. Closing the panel replaces the model and context so
 * the next opening starts empty.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using sysaRen.Mobile.Class.Expansion;

namespace sysaRen.Mobile.Components.Pages.个人中心
{
    public partial class _Offcanvas_修改密码
    {
        #region 服务注入
        [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] private LoadingService _loadingService { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        #endregion

        #region 组件
        Offcanvas? _offcanvas;
        #endregion
        #region 变量
        Class.Entity.User.ChangePassword _model = new Class.Entity.User.ChangePassword();
        #endregion
        #region 绑定
        EditContext? _editContext;
        #endregion
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The EditContext must wrap the same _model instance the form edits, because
            // OnSubmit_EditForm validates through it.
            _editContext = new EditContext(_model);//绑定表单信息
        }
        #region 方法

        public void ShowOffcanvas()
        {
            _offcanvas?.Show();
        }

        /// <summary>
        /// 隐藏Offcanvas时触发
        /// </summary>
        private void OnOffcanvasClosed()
        {
            // Model and context are replaced together; swapping only the model would leave the
            // context tracking the old instance.
            _model = new Class.Entity.User.ChangePassword();
            _editContext = new EditContext(_model);//绑定表单信息
        }
        #endregion
        #region 事件

        /// <summary>
        /// 表单提交事件
        /// </summary>
        /// <returns></returns>
        private async Task OnSubmit_EditForm()
        {
            //判断表单是否验证成功
            if (_editContext?.Validate() == false)
            {
                // Only a definite false returns here; a null _editContext yields null, which does
                // not equal false, so submission continues.
                return;
            }

            var encrypt = new Class.Helper.EncryptHelper();

            // The encrypted values go into a fresh request object, so _model keeps the plaintext
            // the form is bound to.
            var CurrentPassword = encrypt.SM4Encrypt(_model.CurrentPassword);
            var Password = encrypt.SM4Encrypt(_model.Password);
            var RepeatPassword = encrypt.SM4Encrypt(_model.RepeatPassword);
            //使用API修改密码
            var api_Result = await _httpClientExtension.API_Post<Class.Entity.User.ChangePassword>("api/personal/changepassword", new Class.Entity.User.ChangePassword()
            {
                CurrentPassword = CurrentPassword,
                Password = Password,
                RepeatPassword = RepeatPassword
            });
            // Any code other than 200 counts as failure, and the panel stays open with the entered
            // values.
            if (api_Result.Code != 200)
            {
                _toastService.ShowToast(api_Result.Message, "bottom", "warning");
                return;
            }
            _offcanvas?.Hide();
            _toastService.ShowToast("密码修改成功，系统将引导您重新登录！", "bottom", "success");
            // The 3500 ms pause keeps the page in place while the success toast is displayed,
            // before logging out.
            await Task.Delay(3500);
            _navigationManager.NavigateTo("/Account/_Logout", false, false);
        }
        #endregion
    }
}
