/*
 * Renders a login page as a hand-built render tree and runs sign-in for it. Agency code, user name
 * and password are bound to one Login model that a data-annotations EditContext validates, next to
 * a consent checkbox and a privacy popup. On the first render of a first launch the popup opens,
 * and its close result comes back through OnClosePopPrivacy, which records consent, clears the
 * first-launch flag or reruns submission. Submission validates, resolves the agency, requires
 * consent, encrypts the credentials, posts them, hands the token data to the JWT state provider,
 * loads basic dictionaries and navigates to the root.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using static sysaRen.Mobile.Class.Entity.User;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components.Module;
using System.Linq.Expressions;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.Account;

[Route("/Account/_Login")]
public class _Login : ComponentBase
{
    #region ------ [ 服 务 ] ------

    [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
    [Inject] private LoadingService _loadingService { get; set; } = default!;
    [Inject] private ToastService _toastService { get; set; } = default!;
    [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
    [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
    [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject] private NavigationManager _navigationManager { get; set; } = default!;

    #endregion

    #region ------ [ Compoment ] ------
    
    /// <summary>
    /// Single model instance that the inputs write into; OnInitialized wraps this same object in
    /// the EditContext, so validation sees exactly what the user typed.
    /// </summary>
    private Login _model = new();
    /// <summary>
    /// Created once in OnInitialized; OnSubmit_EditForm compares Validate() with false, so a null
    /// context would skip validation rather than fail.
    /// </summary>
    private EditContext? _editContext;
    /// <summary>
    /// Filled by the reference capture while rendering, so it is null until the first render
    /// completes; later uses rely on that with the null-forgiving operator.
    /// </summary>
    private _Pop_Privacy? _pop_Privacy;
    
    #endregion
    
    #region ------ [ 变 量 ] ------

    /// <summary>
    /// Drives both the password input role and the eye icon, so a single toggle keeps them in step.
    /// </summary>
    private bool _showPassword;
    /// <summary>
    /// Consent flag written by the checkbox and by the popup close callback; submission will not
    /// call the login API while it is false.
    /// </summary>
    private bool _successPrivacy;

    #endregion

    #region ------ [ 界 面 ] ------

    /// <summary>
    /// Sequence numbers are literal and distinct per call site so the renderer's diff can match
    /// frames between renders; replacing them with computed or reused values would break that
    /// matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "id", "m-login");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card rounded-4 border-0 py-5");
        builder.AddMarkupContent(6, "<img src=\"/assets/images/logo.png\" class=\"logo rounded-circle\">");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card-body text-center mt-2");
        builder.AddMarkupContent(9, "<p class=\"card-text title-sys\">示例科技</p>");
        builder.AddMarkupContent(10, "<h5 class=\"card-title\">学生健康体检移动端</h5>");

        // The form receives an EditContext instead of a Model and uses OnSubmit rather than
        // OnValidSubmit, so validation runs by hand at the start of OnSubmit_EditForm.
        builder.OpenComponent<EditForm>(11);
        builder.AddComponentParameter(12, "EditContext", _editContext);
        builder.AddComponentParameter(13, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmit_EditForm));
        // The context argument is ignored; the method group BuildFormContent is itself the
        // RenderFragment returned for the form body.
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        //页脚
        builder.OpenElement(15, "footer");
        builder.AddAttribute(16, "class", "copyright footer fixed-bottom text-center");
        builder.AddMarkupContent(17, "<div><a href=\"https://www.product.example\">学生健康管理系统</a> © 2009-2026 <a href=\"https://www.vendor.example\">示例科技</a> All rights reserved.</div>");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "small");
        builder.AddMarkupContent(20, "APP版本：");
        // Read from the app info on every render, so the footer shows the installed package
        // version.
        builder.AddContent(21, Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString);
        builder.CloseElement();
        builder.CloseElement();

        //隐私协议弹窗
        builder.OpenComponent<_Pop_Privacy>(22);
        builder.AddComponentParameter(23, "OnClose", EventCallback.Factory.Create<bool>(this, OnClosePopPrivacy));
        // Stores the popup instance so the lifecycle and submit code can call ShowModal on it.
        builder.AddComponentReferenceCapture(24, value => { _pop_Privacy = (_Pop_Privacy)value; });
        builder.CloseComponent();

        builder.AddMarkupContent(25, "<style>\r\n    body {\r\n        padding-bottom: 0 !important;\r\n    }\r\n</style>");
    }

    /// <summary>
    /// Starts its own sequence numbering at 0; each BuildValidationMessage call uses two numbers (n
    /// and n+1), which is why the numbering jumps from 11 to 13, 24 to 26 and 43 to 45.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        //单位编码
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "mb-3");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "input-group");
        builder.AddMarkupContent(5, InputIcon("bi-building-fill"));
        // Nullable int input with zero decimals; a cleared field writes null into AgencyCode.
        builder.OpenComponent<InputExNumber<int?>>(6);
        builder.AddComponentParameter(7, "Placeholder", "请输入单位编码");
        builder.AddComponentParameter(8, "Decimals", 0);
        builder.AddComponentParameter(9, "Value", _model.AgencyCode);
        // Writes straight into the model; the re-render that follows the event passes the new
        // value back in as Value.
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { _model.AgencyCode = value; }));
        builder.CloseComponent();
        builder.CloseElement();
        BuildValidationMessage(builder, 11, () => _model.AgencyCode);
        builder.CloseElement();

        //用户名
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "mb-3");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "input-group");
        builder.AddMarkupContent(17, InputIcon("bi-person-fill"));
        builder.OpenComponent<Blazorise.TextEdit>(18);
        builder.AddComponentParameter(19, "Placeholder", "请输入用户名");
        builder.AddComponentParameter(20, "MaxLength", 20);
        builder.AddComponentParameter(21, "Text", _model.UserName);
        builder.AddComponentParameter(22, "TextChanged", EventCallback.Factory.Create<string>(this, value => { _model.UserName = value; }));
        // Ties the text edit to the model field so the EditContext can track and validate it; the
        // null-forgiving operator only satisfies the expression's string type.
        builder.AddComponentParameter(23, "TextExpression", (Expression<Func<string>>)(() => _model.UserName!));
        builder.CloseComponent();
        builder.CloseElement();
        BuildValidationMessage(builder, 24, () => _model.UserName);
        builder.CloseElement();

        //密码
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "mb-3");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "input-group");
        builder.AddMarkupContent(30, InputIcon("bi-shield-lock-fill"));
        builder.OpenComponent<Blazorise.TextEdit>(31);
        builder.AddComponentParameter(32, "Placeholder", "请输入密码");
        // While _showPassword is true the password shows as plain text, otherwise it is masked.
        builder.AddComponentParameter(33, "Role", _showPassword ? Blazorise.TextRole.Text : Blazorise.TextRole.Password);
        builder.AddComponentParameter(34, "MaxLength", 20);
        builder.AddComponentParameter(35, "Text", _model.Password);
        builder.AddComponentParameter(36, "TextChanged", EventCallback.Factory.Create<string>(this, value => { _model.Password = value; }));
        builder.AddComponentParameter(37, "TextExpression", (Expression<Func<string>>)(() => _model.Password!));
        builder.CloseComponent();
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "input-group-text bg-transparent");
        // Clicking the eye span flips _showPassword, and the event callback re-renders both the
        // role and the icon.
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_PasswordType));
        builder.OpenElement(41, "i");
        builder.AddAttribute(42, "class", "bi " + (_showPassword ? "bi-eye" : "bi-eye-slash"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        BuildValidationMessage(builder, 43, () => _model.Password);
        builder.CloseElement();

        //隐私协议
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "mb-3 check-privacy");
        builder.OpenComponent<Blazorise.Bootstrap5.Components.Check<bool>>(47);
        builder.AddComponentParameter(48, "Checked", _successPrivacy);
        // Ticking the box sets consent directly, so a later submit skips the popup.
        builder.AddComponentParameter(49, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => { _successPrivacy = value; }));
        builder.AddComponentParameter(50, "CheckedExpression", (Expression<Func<bool>>)(() => _successPrivacy));
        builder.AddComponentParameter(51, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, "我已阅读并同意&nbsp;");
            content.OpenElement(1, "a");
            content.AddAttribute(2, "href", Class.Entity.Const.Web_Agreement);
            content.AddMarkupContent(3, "《用户协议》");
            content.CloseElement();
            content.AddMarkupContent(4, "与");
            content.OpenElement(5, "a");
            content.AddAttribute(6, "href", Class.Entity.Const.Web_Privacy);
            content.AddMarkupContent(7, "《隐私政策》");
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        //登录按钮
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "d-grid pt-3");
        builder.OpenComponent<Blazorise.Button>(54);
        builder.AddComponentParameter(55, "Class", "btn btn_login rounded-pill");
        // A submit-type button triggers the EditForm's OnSubmit and so OnSubmit_EditForm.
        builder.AddComponentParameter(56, "Type", Blazorise.ButtonType.Submit);
        builder.AddComponentParameter(57, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, "登&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;录");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the leading icon as raw markup; for example "bi-person-fill" yields a span wrapping
    /// an i element with class "bi bi-person-fill".
    /// </summary>
    private static string InputIcon(string icon)
    {
        return $"<span class=\"input-group-text bg-transparent\"><i class=\"bi {icon}\"></i></span>";
    }

    /// <summary>
    /// Emits a ValidationMessage bound to the given field expression, using sequence for the
    /// component and sequence + 1 for its For parameter.
    /// </summary>
    private static void BuildValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }

    #endregion
    
    #region ------ [ 事 件 ] ------

    protected override void OnInitialized()
    {
        // Pre-fills the agency code from the saved environment settings before the EditContext is
        // built around the model.
        _model.AgencyCode = ConfigFileHelper.gEnvSet.Agency.Code;
        
        _editContext = new EditContext(_model);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The popup opens only on the first render of a first launch and is given 1 here, while
        // the submit path gives it 0.
        if (ConfigFileHelper.gEnvSet.IsFirstLaunch)
        {
            if (firstRender)
            {
                await _pop_Privacy!.ShowModal(1);
            }
        }
    }
    
    private void OnClick_PasswordType()
    {
        _showPassword = !_showPassword;
    }

    /// <summary>
    /// With false, consent is cleared and nothing else happens. With true on a first launch,
    /// consent is reset, the first-launch flag is saved as false and no submit occurs. With true
    /// otherwise, consent stays set and submission runs again, which is how acceptance of the popup
    /// opened from OnSubmit_EditForm continues the login.
    /// </summary>
    private async Task OnClosePopPrivacy(bool status)
    {
        _successPrivacy = status;
        
        if (!status)
        {
            return;
        }

        if (ConfigFileHelper.gEnvSet.IsFirstLaunch)
        {
            // Acceptance of the first-launch popup is not carried over as login consent; the user
            // must still tick the box or accept again when submitting.
            _successPrivacy = false;
            
            // Each settings change reads the value into a local, edits it and assigns it back, so
            // the setter always receives the updated value.
            var envSet = ConfigFileHelper.gEnvSet;
            envSet.IsFirstLaunch = false;
            ConfigFileHelper.gEnvSet = envSet;
            
            return;
        }
        
        await OnSubmit_EditForm();
    }

    /// <summary>
    /// Steps run in order and each failure returns early: validation, agency lookup, consent, then
    /// login request, then dictionary load.
    /// </summary>
    private async Task OnSubmit_EditForm()
    {
        //验证参数
        if (_editContext?.Validate() == false)
        {
            return;
        }
        
        //检查机构编码
        var agency = Class.Entity.Agency.GetAgency(_model.AgencyCode!);
        if (agency is null)
        {
            _toastService.ShowToast("未查询到相应的单位信息！", "bottom", "warning", 3000, true);
            
            return;
        }
        
        //显示用户隐私协议
        if (!_successPrivacy)
        {
            // Submission stops here; if the user accepts, OnClosePopPrivacy calls this method
            // again with consent now set.
            await _pop_Privacy!.ShowModal(0);
            
            return;
        }
        
        //登录处理
        var envSet = ConfigFileHelper.gEnvSet;
        envSet.Agency = agency;
        ConfigFileHelper.gEnvSet = envSet;
        
        // User name and password are each encrypted with SM4, and the posted Login object carries
        // only the ciphertext.
        var encryptHelper = new EncryptHelper();
        var userName = encryptHelper.SM4Encrypt(_model.UserName!);
        var password = encryptHelper.SM4Encrypt(_model.Password!);

        var tokenResult = await _httpClientExtension.API_Post<Class.Entity.User.Login>("api/account/login", new Class.Entity.User.Login { UserName = userName, Password = password });
        // Any code other than 200 shows the server message as a toast and leaves the user on this
        // page.
        if (tokenResult.Code != 200)
        {
            _toastService.ShowToast(tokenResult.Message, "bottom", "warning", 3000, true);
            
            return;
        }
        
        ((Class.Expansion.JwtAuthenticationStateProvider)_authenticationStateProvider).NotifyUserAuthentication(tokenResult.Data!);
        
        // The state provider has already been told the user is authenticated, so a failed
        // dictionary load leaves a signed-in user still on the login page.
        var dictResult = await _httpClientExtension.API_Get<List<BasicDict>>("api/dict/basic");
        if (dictResult.Code != 200)
        {
            _toastService.ShowToast(dictResult.Message, "bottom", "warning", 3000, true);
            
            return;
        }
        
        // The shared dictionary list is replaced only after a successful response.
        ConfigFileHelper.gBasicDicts = dictResult.Data!;
        // Navigates inside the app without a forced reload and without replacing the history
        // entry, so the login page stays in history.
        _navigationManager.NavigateTo("/", false, false);
    }
    
    #endregion
}
