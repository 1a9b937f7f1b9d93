/*
 * Shows a bottom offcanvas with three location buttons, a mode button, a close button and the
 * ruler gauge, and stores the gauge's current angle into one of three readings when a location
 * button is pressed. The gauge pushes every angle change into _angle through OnAngleChanged. The
 * first location press only sends command 1 to start the gauge's sensor, and later presses record
 * the angle. The close button passes the three readings to OnValueChanged and then closes the
 * panel; OnClosed clears the readings, sends command 0 and calls ScreenOrientation(false).
 * ShowOffcanvas must be called to open the panel.
 */
using Blazorise;
using Button = Blazorise.Button;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;

namespace sysaRen.Mobile.Components.Module
{
    public class SpineRuler : ComponentBase
    {

        #region Service Injection

        [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] private LoadingService _loadingService { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;

        #endregion


        #region Private Properties

        // 模式：0：量角器，1：脊柱测试模式
        [Parameter]
        public int TestMode { get; set; } = 0;

        /// <summary>
        /// Set by reference capture during the first render; ShowOffcanvas skips Show while it is
        /// still null.
        /// </summary>
        private Offcanvas? _offcanvas;

        /// <summary>
        /// Set by reference capture when the panel body renders; used to send 1 (start) and 0
        /// (stop) to the gauge.
        /// </summary>
        private SpineRuler_Module? _spineRulerModule;

        /// <summary>
        /// Latest angle pushed by the gauge; it is read only when a location button records a
        /// value.
        /// </summary>
        private double _angle = 0;
        /// <summary>
        /// Readings for the three location buttons, in button order; null means not yet measured
        /// and shows the pending label.
        /// </summary>
        private int? atr_1, atr_2, atr_3;

        /// <summary>
        /// False until the first location press after opening, which starts the gauge instead of
        /// recording; OnClosed sets it back to false.
        /// </summary>
        private bool _spineTestEnable = false;


        /// <summary>
        /// Name of the last location pressed while testing; only used to give an unmeasured button
        /// the basic class.
        /// </summary>
        private string _locName = "";
        [Parameter]
        public EventCallback<int?[]> OnValueChanged { get; set; }

        #endregion

        /// <summary>
        /// The sequence numbers 0 to 6 are fixed literals so the diff matches the same frames
        /// across renders; the Closed callback is how OnClosed runs after every close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Offcanvas>(0);
            builder.AddComponentParameter(1, "ShowBackdrop", false);
            builder.AddComponentParameter(2, "Placement", Placement.Bottom);
            builder.AddComponentParameter(3, "Class", "offcanvas_spine_ruler rounded-0");
            builder.AddComponentParameter(4, "Closed", EventCallback.Factory.Create(this, OnClosed));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderBody);
            builder.AddComponentReferenceCapture(6, value => _offcanvas = (Offcanvas)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// 渲染弹出层内容
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<OffcanvasBody>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(body =>
            {
                // 节点按钮
                body.OpenComponent<Div>(0);
                body.AddComponentParameter(1, "Class", "locbuttons");
                body.AddComponentParameter(2, "ChildContent", (RenderFragment)(locs =>
                {
                    // Each button uses two sequence numbers (its Div and its ChildContent), so the
                    // calls start at 0, 3 and 6 and the separators take 2 and 5, keeping numbers
                    // unique within this fragment.
                    RenderLocButton(locs, 0, "胸段", "胸&nbsp;&nbsp;&nbsp;&nbsp;段：", atr_1);
                    locs.AddMarkupContent(2, "\r\n            ");
                    RenderLocButton(locs, 3, "胸腰段", "胸腰段：", atr_2);
                    locs.AddMarkupContent(5, "\r\n            ");
                    RenderLocButton(locs, 6, "腰段", "腰&nbsp;&nbsp;&nbsp;&nbsp;段：", atr_3);
                }));
                body.CloseComponent();
                body.AddMarkupContent(3, "\r\n\r\n        ");

                // 操作按钮
                body.OpenComponent<Div>(4);
                body.AddComponentParameter(5, "Class", "optbuttons");
                body.AddComponentParameter(6, "ChildContent", (RenderFragment)(opts =>
                {
                    opts.OpenComponent<Button>(0);
                    opts.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ModeClicked));
                    // TestMode only adds the btn-ruler-opt-h class here, so toggling it in
                    // ModeClicked changes this button's look on the next render.
                    opts.AddComponentParameter(2, "Class", TestMode == 0 ? "btn-ruler-opt" : "btn-ruler-opt btn-ruler-opt-h");
                    opts.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "脊柱运动试验")));
                    opts.CloseComponent();
                    opts.AddMarkupContent(4, "\r\n            ");
                    opts.OpenComponent<Button>(5);
                    opts.AddComponentParameter(6, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClicked));
                    opts.AddComponentParameter(7, "Class", "btn-ruler-close");
                    opts.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "<i class=\"bi-x-circle\"></i>")));
                    opts.CloseComponent();
                }));
                body.CloseComponent();
                body.AddMarkupContent(7, "\r\n\r\n        ");

                // 刻度尺
                body.OpenComponent<SpineRuler_Module>(8);
                // Each angle update from the gauge lands in OnAngleChanged, which stores it in
                // _angle.
                body.AddComponentParameter(9, "OnAngleChanged", EventCallback.Factory.Create<double>(this, OnAngleChanged));
                body.AddComponentReferenceCapture(10, value => _spineRulerModule = (SpineRuler_Module)value);
                body.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// 渲染单个节点按钮
        /// </summary>
        private void RenderLocButton(RenderTreeBuilder builder, int sequence, string locName, string label, int? atr)
        {
            builder.OpenComponent<Div>(sequence);
            builder.AddComponentParameter(sequence + 1, "ChildContent", (RenderFragment)(div =>
            {
                div.OpenComponent<Button>(0);
                // The lambda captures locName, so each button reports its own name to LocClicked.
                div.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => LocClicked(locName)));
                div.AddComponentParameter(2, "Class", GetBtnClass(locName, atr));
                div.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(0, label);
                    // Readings are shown without sign, e.g. -6 is shown as 6 °; an unmeasured
                    // button shows the pending text.
                    content.AddContent(1, atr.HasValue ? $"{Math.Abs(atr.Value)} °" : "待测");
                }));
                div.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {

        }


        /// <summary>
        /// 当mode按钮被点击时触发
        /// </summary>
        private void ModeClicked()
        {
            // Flips between 0 and 1; any other value set through the parameter becomes 0.
            TestMode = TestMode == 0 ? 1 : 0;
        }


        public async Task ShowOffcanvas()
        {
            // Called with true before showing and with false in OnClosed, so the two calls pair up
            // over one open and close.
            Expansion.ScreenOrientation(true);
            if (_offcanvas != null)
                await _offcanvas.Show();
        }

        private void OnAngleChanged(double angle)
        {
            _angle = angle;
        }

        /// <summary>
        /// 当节点按钮被点击时触发
        /// </summary>
        private void LocClicked(string locName)
        {
            // The first press after opening starts the accelerometer through the gauge and records
            // nothing; only later presses store a value.
            if (!_spineTestEnable)
            {
                _spineRulerModule!.SendCommand(1);
                _spineTestEnable = true;
            }
            else
            {
                _locName = locName;
                if (ConfigFileHelper.gQuickSetup.IsVibration)
                    Vibration.Default.Vibrate(100);
                // The cast truncates toward zero, e.g. 6.8 becomes 6 and -7.4 becomes -7; a name
                // matching none of the three stores nothing but still becomes _locName.
                if (locName == "胸段")
                    atr_1 = (int)_angle;
                else if (locName == "胸腰段")
                    atr_2 = (int)_angle;
                else if (locName == "腰段")
                    atr_3 = (int)_angle;
            }

        }

        /// <summary>
        /// 动态更改按钮样式
        /// </summary>
        private string GetBtnClass(string name, int? atr)
        {
            // Bands follow the gauge colours: absolute value 0 to 4 adds green, 5 or 6 yellow, 7
            // and above red; e.g. -6 gives "btn-ruler-loc yellow".
            string btnClass = "btn-ruler-loc";
            if (atr.HasValue)
            {
                atr = Math.Abs(atr.Value);
                if (atr >= 0 && atr < 5)
                    btnClass += " green";
                if (atr >= 5 && atr < 7)
                    btnClass += " yellow";
                if (atr >= 7)
                    btnClass += " red";
            }
            else
            {
                // Without a reading, only the last pressed location gets the basic class.
                if (_locName == name)
                    btnClass += " basic";
            }
            return btnClass;
        }




        /// <summary>
        /// 关闭按钮被点击时触发
        /// </summary>
        private async Task CloseClicked()
        {
            // The readings are sent before closing because the Closed callback (OnClosed) sets
            // them back to null.
            await OnValueChanged.InvokeAsync([atr_1, atr_2, atr_3]);
            await _offcanvas!.Close(CloseReason.UserClosing);
        }


        /// <summary>
        /// 页面关闭后触发，恢复一些默认值
        /// </summary>
        private void OnClosed()
        {
            // Runs after every close, so the next ShowOffcanvas starts in mode 0 with no readings
            // and with the sensor stopped.
            TestMode = 0;
            _spineTestEnable = false;
            _locName = "";
            atr_1 = atr_2 = atr_3 = null;
            // Command 0 stops the accelerometer and resets the gauge to 0, which also sends 0 back
            // into _angle.
            _spineRulerModule!.SendCommand(0);
            Expansion.ScreenOrientation(false);
        }
    }
}
