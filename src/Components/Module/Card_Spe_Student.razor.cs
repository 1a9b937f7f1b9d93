/*
 * Shows one student record, passed in as Model, as a card. The user can open an offcanvas panel
 * that shows a QR code built from the record's code, or print a guide slip made from the record.
 * Before printing, gender, school and grade are turned into display names through dictionary
 * lookups. The print button is disabled while the print request runs, and a warning toast appears
 * when the result code is not 200.
 */
using System.Net;
using Blazorise;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Class.Entity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Module
{
    public partial class Card_Spe_Student : ComponentBase
    {
        [Inject]
        private BackNavigationService _backNavigationService { get; set; }
        [Inject]
        private LoadingService _loadingService { get; set; }
        [Inject]
        private ToastService _toastService { get; set; }
        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Parameter]
        public Spe_PE Model { get; set; }
        private Offcanvas _offcanvas;

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private void ShowInformed(string remarks)
        {
            // Null or empty remarks return early, so no blank toast is shown.
            if (string.IsNullOrEmpty(remarks)) { return; }

            _toastService.ShowToast(remarks, "bottom", "warning", 3000, true);
        }

        private async Task ShowOffcanvas()
        {
            // The QR code is drawn before the panel opens, so it is already in place when the
            // panel appears. A null Model passes null as the code.
            await _jsRuntime.InvokeVoidAsync("XQRCode.makeCode", Model?.Code);
            await _offcanvas.Show();
        }

        // 标记是否禁用打印按钮
        private bool isPrintDisabled = false;
        private async Task Print_Clicked()
        {
            if (Model == null) { return; }

            // The flag is set before the await, so the button stays disabled for the whole print
            // request.
            isPrintDisabled = true;
            var result = await PrintService.PrintGuideCode(new GuideCode
            {
                Code = Model.Code,
                Name = Model.Name,
                IDNumber = Model.IDNumber,
                Gender = Model.Gender.ToDictName("GEN", "性别"),
                Age = Model.Age,
                School = Model.School.ToDictName("ORG", "学校"),
                Grade = Model.Grade.ToDictName("GEN", "年级"),
                Class = Model.Class,
                Major = Model.Major
            });
            // Any result code other than 200 shows the returned message as a warning toast for
            // 3000 ms.
            if (result.Code != (int)HttpStatusCode.OK)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
            }
            isPrintDisabled = false;
        }
    }
}
