/*
 * Renders a Blazor page that records three girth values (胸围, 腰围, 臀围) for one student. A scanned or
 * query-string code loads the student record, the values are typed in or taken from a connected
 * measuring device, and the result is posted to the server. The selected items in _checkItems
 * decide which buttons show as active, which inputs can be edited, which fields are required on
 * submit and where device readings go. _model, _editContext and _messageStore are replaced
 * together, and receivedNum counts device readings for the current model. Device events are
 * subscribed only after a successful connect and are removed when the device is lost or the page
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using sysaRen.Mobile.Maui;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检.多科联合
{
    [Authorize]
    [Route("/学生健康体检/多科联合/_三围")]
    public class _三围 : ComponentBase, IAsyncDisposable
    {
        [Inject] BackNavigationService _backNavigationService { get; set; }

        [Inject] LoadingService _loadingService { get; set; }

        [Inject] ToastService _toastService { get; set; }

        [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; }

        [Inject] HttpClientExtension _httpClientExtension { get; set; }

        [Inject] IJSRuntime _jsRuntime { get; set; }

        [Inject] NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// Passed as the first argument to API_SPE_Get when a student record is loaded.
        /// </summary>
        string _specialty = "XT";

        Spe_PE _model = new Spe_PE();

        /// <summary>
        /// Both the context and the store are tied to the current _model instance, so they must be
        /// rebuilt whenever _model is replaced.
        /// </summary>
        EditContext _editContext;
        ValidationMessageStore _messageStore;
        /// <summary>
        /// Starts from whatever list Const.Cache_SWCheckItems holds when the component is created.
        /// SWButtons_Clicked writes it back, so the item selection carries over to later visits to
        /// this page.
        /// </summary>
        List<string> _checkItems = Const.Cache_SWCheckItems;

        /// <summary>
        /// Passed to the footer as DeviceConnStatus. OnClick_Device treats any value other than 未连接
        /// as already connecting or connected.
        /// </summary>
        private DeviceService.ConnectState _deviceConnectState = DeviceService.ConnectState.未连接;
        private DeviceService _deviceService;
        /// <summary>
        /// Index of the next selected item to fill when several items are selected. It is reset to
        /// 0 whenever the model is rebuilt or the measurement is restarted.
        /// </summary>
        private int receivedNum = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-pe-item");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "三围");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(7, "main");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");

            builder.OpenComponent<Card_Spe_Student>(10);
            builder.AddComponentParameter(11, "Model", _model);
            builder.CloseComponent();

            builder.OpenComponent<EditForm>(12);
            builder.AddComponentParameter(13, "EditContext", _editContext);
            // The lambda ignores the EditContext argument and returns BuildForm as the form's
            // content, so the form reads the component's own fields.
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer_PE>(15);
            // A scan with an empty code makes OnClick_ScanCode open the scan popup. StudentOnClick
            // instead passes a code straight through.
            builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode("")));
            builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            builder.AddComponentParameter(18, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
            builder.AddComponentParameter(19, "IsDisplayDevice", true);
            builder.AddComponentParameter(20, "DeviceOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Device));
            builder.AddComponentParameter(21, "DeviceConnStatus", _deviceConnectState);
            builder.CloseComponent();
        }

        void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row mb-3");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card rounded-4 border-0");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row gx-2 gy-2");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-flex justify-content-between");
            builder.AddMarkupContent(15, "<label class=\"form-label\">拟检项目</label>");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sw-reset-test");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTest_Clicked));
            builder.AddMarkupContent(19, "重新测量");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "btn-group col-12 group-buttons");

            // Each helper call starts its sequence numbers at 0. Wrapping every call in its own
            // region keeps those numbers from clashing with each other and with the outer builder.
            builder.OpenRegion(22);
            BuildItemButton(builder, "胸围", "胸&nbsp;围");
            builder.CloseRegion();

            builder.OpenRegion(23);
            BuildItemButton(builder, "腰围", "腰&nbsp;围");
            builder.CloseRegion();

            builder.OpenRegion(24);
            BuildItemButton(builder, "臀围", "臀&nbsp;围");
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenRegion(25);
            // The last exam value comes from Ex_PE_Last and shows as null when there is no
            // previous record. The setter lambda and the field expression both point at the same
            // model property.
            BuildMeasureField(builder, "胸围", _model.Ex_PE_Last?.XT_51, _model.XT_51, value => _model.XT_51 = value, () => _model.XT_51);
            builder.CloseRegion();

            builder.OpenRegion(26);
            BuildMeasureField(builder, "腰围", _model.Ex_PE_Last?.XT_03, _model.XT_03, value => _model.XT_03 = value, () => _model.XT_03);
            builder.CloseRegion();

            builder.OpenRegion(27);
            BuildMeasureField(builder, "臀围", _model.Ex_PE_Last?.XT_04, _model.XT_04, value => _model.XT_04 = value, () => _model.XT_04);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        void BuildItemButton(RenderTreeBuilder builder, string itemName, string text)
        {
            builder.OpenComponent<Blazorise.Button>(0);
            builder.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => SWButtons_Clicked(itemName)));
            // The button shows as active only while its item is in _checkItems.
            builder.AddComponentParameter(2, "Class", _checkItems.Contains(itemName) ? "col-4 active" : "col-4");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, text)));
            builder.CloseComponent();
        }

        void BuildMeasureField(RenderTreeBuilder builder, string itemName, object lastValue, decimal? value, Action<decimal?> setValue, Expression<Func<decimal?>> field)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");

            builder.OpenComponent<LabelExPE>(2);
            builder.AddComponentParameter(3, "Text", itemName);
            builder.AddComponentParameter(4, "Value", lastValue);
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "position-relative input_unit");
            builder.OpenComponent<InputExNumber<decimal?>>(7);
            // An input is editable only while its item is selected. Unselected inputs keep their
            // values but are styled as read-only.
            builder.AddComponentParameter(8, "ReadOnly", !_checkItems.Contains(itemName));
            builder.AddComponentParameter(9, "Class", _checkItems.Contains(itemName) ? "" : "form-control-readonly");
            builder.AddComponentParameter(10, "Decimals", 1);
            builder.AddComponentParameter(11, "Value", value);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, setValue));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\">cm</small>");
            builder.CloseElement();

            builder.OpenComponent<ValidationMessage<decimal?>>(14);
            // Shows the messages that OnClick_Submit adds for this field through _messageStore.
            builder.AddComponentParameter(15, "For", field);
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            InitModel();

            // When the page is opened with a code query parameter, the student is loaded directly
            // without the scan popup.
            var _code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(_code)) await OnClick_ScanCode(_code);
        }

        void InitModel()
        {
            receivedNum = 0;
            _model = new Spe_PE();
            _editContext = new EditContext(_model);
            _messageStore = new ValidationMessageStore(_editContext);
        }

        async Task OnClick_ScanCode(string code = "")
        {
            // An empty code opens the scan popup. If the popup also returns nothing, the method
            // ends with the current model unchanged.
            if (string.IsNullOrEmpty(code)) code = await ScanCodePopup.PopupScan();
            if (string.IsNullOrEmpty(code)) return;

            var result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            // A non-200 result shows the server message and leaves the current student on screen.
            if (result.Code != 200) { _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true); return; }

            // The server result replaces the model object entirely. The EditContext and message
            // store must be rebuilt because they are bound to the old instance, and the device
            // reading sequence restarts for the new student.
            _model = result.Data;
            receivedNum = 0;

            _editContext = new EditContext(_model);
            _messageStore = new ValidationMessageStore(_editContext);

            await InvokeAsync(StateHasChanged);
        }

        async Task OnClick_Submit()
        {
            // An empty Guid means no student has been loaded yet, either at startup or after a
            // refresh.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            // All three values are sent, including null ones and ones for unselected items. The
            // required checks below apply only to the selected items.
            var dictionary = new Dictionary<string, object>();

            dictionary.Add("XT_03", _model.XT_03);
            dictionary.Add("XT_04", _model.XT_04);
            dictionary.Add("XT_51", _model.XT_51);

            // Old messages are cleared first so that a corrected field no longer shows its earlier
            // error.
            _messageStore?.Clear();

            if (_checkItems.Contains("腰围"))
            {
                if (!_model.XT_03.HasValue) _messageStore?.Add(new FieldIdentifier(_model, "XT_03"), "请填写腰围");
            }

            if (_checkItems.Contains("胸围"))
            {
                if (!_model.XT_51.HasValue) _messageStore?.Add(new FieldIdentifier(_model, "XT_51"), "请填写胸围");
            }

            if (_checkItems.Contains("臀围"))
            {
                if (!_model.XT_04.HasValue) _messageStore?.Add(new FieldIdentifier(_model, "XT_04"), "请填写臀围");
            }

            // Each pair from DictValidate is added as a message on the named field, on top of the
            // required-field messages.
            foreach (var item in ValidationExpansion.DictValidate<Spe_PE>(dictionary)) _messageStore?.Add(new FieldIdentifier(_model, item.Item1), item.Item2);
            // Forces the ValidationMessage components to re-render with the new messages.
            _editContext?.NotifyValidationStateChanged();

            // Any message at all, required or from DictValidate, stops the post.
            if (_messageStore?.GetMessageCount() > 0) return;

            BasicResult<string> result = await _httpClientExtension.API_SPE_Post(_model.Guid, dictionary);

            if (result.Code != 200) { _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true); return; }

            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);

            // After a successful post the page is reset to an empty model, which clears the
            // student card and the inputs before the next scan.
            await OnClick_Refresh();

            // With auto-scan turned on in the quick setup, the scan popup opens right away for the
            // next student.
            if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan) await OnClick_ScanCode();
        }

        async Task OnClick_Refresh()
        {
            InitModel();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears all three values, including unselected ones, and restarts the device reading
        /// order. Because it runs through an EventCallback bound to this component, the page
        /// re-renders afterwards without an explicit StateHasChanged.
        /// </summary>
        void ResetTest_Clicked()
        {
            receivedNum = 0;
            _model.XT_03 = default;
            _model.XT_04 = default;
            _model.XT_51 = default;
        }

        async Task SWButtons_Clicked(string itemName)
        {
            // Clicking a button toggles its item in or out of the selection.
            if (_checkItems.Contains(itemName)) _checkItems.Remove(itemName);
            else _checkItems.Add(itemName);

            var order = new List<string> { "胸围", "腰围", "臀围" };

            // Keeps the list in 胸围, 腰围, 臀围 order, whatever order the clicks came in. OnDeviceValue
            // relies on this order for multi-item readings. For example, clicking 臀围 and then 胸围
            // still gives [胸围, 臀围].
            _checkItems.Sort((x, y) => order.IndexOf(x).CompareTo(order.IndexOf(y)));

            Const.Cache_SWCheckItems = _checkItems;

            await InvokeAsync(StateHasChanged);
        }

        async Task OnClick_Device()
        {
            // The device service is created once with the name 电子软尺 and reused on later clicks,
            // including after the device is lost.
            _deviceService = _deviceService ?? new DeviceService("电子软尺");

            if (_deviceService.tPEDevice == null)
            {
                _toastService.ShowToast("请连接相应设备！", "bottom", "warning", 3000, true);
                return;
            }

            // Blocks a second connect while one is pending or already open.
            if (_deviceConnectState != DeviceService.ConnectState.未连接)
            {
                _toastService.ShowToast("设备已在连接！", "bottom", "warning", 3000, true);
                return;
            }

            // Set before the await so the footer can show 连接中 while Connect runs. A click during
            // that time hits the check above.
            _deviceConnectState = DeviceService.ConnectState.连接中;
            _deviceConnectState = await _deviceService.Connect();

            if (_deviceConnectState == DeviceService.ConnectState.已连接)
            {
                // Handlers are attached only on a successful connect, so a failed attempt leaves
                // nothing subscribed and the state can be retried.
                SubscribeEvents();
            }
        }

        private void SubscribeEvents()
        {
            if (_deviceService != null)
            {
                _deviceService.Handler_DeviceValue += OnDeviceValue;
                _deviceService.Handler_DeviceLost += OnDeviceLost;
            }
        }

        private void UnsubscribeEvents()
        {
            if (_deviceService != null)
            {
                _deviceService.Handler_DeviceValue -= OnDeviceValue;
                _deviceService.Handler_DeviceLost -= OnDeviceLost;
            }
        }

        /// <summary>
        /// Runs as an event handler, so it may fire on a BLE callback thread; the model writes and
        /// the render are marshalled through InvokeAsync. A null or non-decimal-null reading is
        /// dropped.
        /// </summary>
        private async void OnDeviceValue(object sender, object data)
        {
            // The payload is cast straight to a nullable decimal.
            var value = (decimal?)data;

            if (!value.HasValue)
            {
                return;
            }

            await InvokeAsync(() =>
            {
                // With one selected item, every reading overwrites that item's field, and
                // receivedNum is neither checked nor advanced.
                if (_checkItems.Count == 1)
                {
                    switch (_checkItems[0])
                    {
                        case "腰围":
                            _model.XT_03 = value;
                            break;
                        case "臀围":
                            _model.XT_04 = value;
                            break;
                        case "胸围":
                            _model.XT_51 = value;
                            break;
                    }
                    StateHasChanged();
                    return;
                }

                // With several items, readings fill the selected fields in list order, one per
                // reading. For example, with chest and hip selected, the first reading goes to
                // chest and the second to hip. Any later readings are ignored until receivedNum is
                // reset by 重新测量, refresh, a submit or a new student.
                if (receivedNum < _checkItems.Count)
                {
                    switch (_checkItems[receivedNum])
                    {
                        case "胸围":
                            _model.XT_51 = value;
                            break;
                        case "腰围":
                            _model.XT_03 = value;
                            break;
                        case "臀围":
                            _model.XT_04 = value;
                            break;
                    }
                    receivedNum++;
                }

                StateHasChanged();
            });
        }

        /// <summary>
        /// Resets the state to 未连接 so a later OnClick_Device can reconnect with the same service.
        /// It then detaches the handlers and closes the connection before re-rendering the footer.
        /// </summary>
        private async void OnDeviceLost(object sender, string e)
        {
            _deviceConnectState = DeviceService.ConnectState.未连接;
            UnsubscribeEvents();
            if (_deviceService != null)
            {
                await _deviceService.Close();
            }
            await InvokeAsync(StateHasChanged);
        }

        public async ValueTask DisposeAsync()
        {
            // Detaches the handlers before closing, so device events no longer reach this
            // component after it is removed.
            UnsubscribeEvents();
            if (_deviceService != null)
            {
                await _deviceService.Close();
            }
        }
    }
}
