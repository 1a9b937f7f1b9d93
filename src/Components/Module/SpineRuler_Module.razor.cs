/*
 * Draws a 60-degree arc gauge in SVG, from -30 to 30 degrees, and moves a marker along it by the
 * device tilt read from the accelerometer. OnInitialized sizes the canvas from the main display,
 * places the circle centre above the canvas and builds the tick list once. BuildRenderTree then
 * draws the base ring, six coloured bands, the ticks, the marker and the numeric readouts. The
 * sensor runs only between SendCommand(1) and SendCommand(0), and each changed reading moves the
 * marker, raises OnAngleChanged and re-renders through the dispatcher. The same 5 and 7 degree
 * thresholds colour both the bands and the marker.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;

namespace sysaRen.Mobile.Components.Module
{
    public class SpineRuler_Module : ComponentBase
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

        /// <summary>
        /// Indexed 0, 1, 2 for the outer, middle and centre bands; GetAngleColor and
        /// RenderSegmentedArc use the same indexes.
        /// </summary>
        private string[] _Colors = new[] { "#eb0f3d", "#f9d200", "#00c86c" };
        /// <summary>
        /// Range of the gauge; the reading handler clamps to the same -30 and 30, written there as
        /// literals.
        /// </summary>
        private int _MinDeg = -30;
        private int _MaxDeg = 30;
        /// <summary>
        /// Filled once in OnInitialized; a second call to InitTicks would append a duplicate set.
        /// </summary>
        private List<Tick> _Ticks = new();

        // 圆心与半径
        private double _CenterX;
        private double _CenterY;
        private double _Radius;
        // 指示器位置
        private double _ScaleX;
        private double _ScaleY;
        // 当前与上一次的角度
        private double nowAngle;
        private double preAngle;
        /// <summary>
        /// Angle between the acceleration vector and the device Z axis, truncated to whole degrees.
        /// </summary>
        private double xzAngle;
        private double preXZAngle;

        #endregion


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Width and Height are also the viewBox, so one SVG unit equals one device-independent
            // unit of the canvas.
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "width", Width);
            builder.AddAttribute(2, "height", Height);
            builder.AddAttribute(3, "viewBox", $"0 0 {Width} {Height}");
            builder.AddAttribute(4, "xmlns", "http://www.w3.org/2000/svg");

            // 底环
            builder.OpenElement(5, "path");
            // The base ring is a 34-wide stroke centred on the circle radius, under the coloured
            // bands and ticks.
            builder.AddAttribute(6, "d", DescribeArc(_CenterX, _CenterY, _Radius, _MinDeg, _MaxDeg));
            builder.AddAttribute(7, "stroke", "#9db6c9");
            builder.AddAttribute(8, "stroke-width", "34");
            builder.AddAttribute(9, "fill", "none");
            builder.AddAttribute(10, "stroke-linecap", "round");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n    \r\n    ");
            builder.AddContent(12, RenderSegmentedArc());

            // 刻度线与刻度文字
            foreach (var tick in _Ticks)
            {
                // Every tick reuses sequence numbers 13 to 20 inside the loop; repeated sequence
                // numbers in a loop are allowed and frames are matched in order.
                builder.OpenElement(13, "line");
                builder.AddAttribute(14, "x1", tick.X1);
                builder.AddAttribute(15, "y1", tick.Y1);
                builder.AddAttribute(16, "x2", tick.X2);
                builder.AddAttribute(17, "y2", tick.Y2);
                builder.AddAttribute(18, "stroke", "#8599ae");
                builder.AddAttribute(19, "stroke-width", tick.Width);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(tick.Label))
                {
                    // Labels are added as raw markup; their text comes only from InitTicks as a
                    // whole number followed by a degree sign.
                    builder.AddContent(20, (MarkupString)$"<text x=\"{tick.LabelX}\" y=\"{tick.LabelY}\" font-size=\"12\" fill=\"#ffffff\" text-anchor=\"middle\">{tick.Label}</text>");
                }
            }

            // 指示器
            builder.OpenElement(21, "circle");
            builder.AddAttribute(22, "cx", _ScaleX);
            builder.AddAttribute(23, "cy", _ScaleY);
            builder.AddAttribute(24, "r", "14");
            builder.AddAttribute(25, "fill", "#fff");
            builder.AddAttribute(26, "stroke", "#fff");
            builder.AddAttribute(27, "stroke-width", "1");
            builder.AddAttribute(28, "fill-opacity", "0.8");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n    ");
            builder.OpenElement(30, "polygon");
            // A downward triangle 14 wide with its tip 10 below the marker centre and its base 4
            // above it, then rotated by the current angle around the marker centre.
            builder.AddAttribute(31, "points", $"{_ScaleX},{_ScaleY + 7 + 3} {_ScaleX - 7},{_ScaleY - 7 + 3} {_ScaleX + 7},{_ScaleY - 7 + 3}");
            builder.AddAttribute(32, "fill", GetAngleColor());
            builder.AddAttribute(33, "fill-opacity", "1");
            builder.AddAttribute(34, "transform", $"rotate({nowAngle}, {_ScaleX}, {_ScaleY})");
            builder.CloseElement();
            // Closes the svg element; the readouts below are its siblings.
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n\r\n");

            // 角度显示
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "angle");
            // Shown without sign and with one decimal, e.g. a reading rounded to -5.7 shows 5.7.
            builder.AddContent(38, Math.Abs(nowAngle).ToString("0.0"));
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "xzAngle");
            builder.AddMarkupContent(42, "垂直度：");
            builder.AddContent(43, xzAngle);
            builder.AddMarkupContent(44, " °");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n\r\n");
            builder.AddMarkupContent(46, "<div class=\"describe\">本工具为脊柱侧弯简易测量辅助工具，测量结果仅供参考，不用于医学诊断。</div>");
        }

        protected override void OnInitialized()
        {
            var deviceInfo = DeviceDisplay.MainDisplayInfo;
            var scale = deviceInfo.Density;//缩放倍数 
            // 获取设备的宽高
            Width = (deviceInfo.Orientation == DisplayOrientation.Landscape ? deviceInfo.Width : deviceInfo.Height) / scale;
            Height = (deviceInfo.Orientation == DisplayOrientation.Landscape ? deviceInfo.Height : deviceInfo.Width) / scale;
            // 给画布预留一定边距
            Width -= 60;
            Height -= 35;


            _CenterX = Width / 2;
            // The centre sits 260 above the canvas and the radius is 1.5 times the height, so only
            // the low part of the circle falls inside; with Height 325 the radius is 487.5 and the
            // 0-degree point is at y 227.5.
            _CenterY = -260;
            _Radius = Height * 1.5;
            InitTicks();

            // Places the marker at 0 degrees before any reading arrives.
            SetScaleXY(0);


        }


        /// <summary>
        /// 开启/重启加速度监测
        /// </summary>
        private bool OpenAccelerometer()
        {
            // Returns true only when this call started the sensor; when it is already monitoring
            // nothing is subscribed again, so a repeated command 1 does not add handlers.
            if (!Accelerometer.Default.IsSupported)
                return false;
            // 检查当前 Accelerometer 是否已经被启动
            if (!Accelerometer.Default.IsMonitoring)
            {
                // 订阅 ReadingChanged 事件(订阅新的事件处理程序时，它不会自动取消现有的相同事件处理程序的订阅)
                Accelerometer.Default.ReadingChanged += Accelerometer_ReadingChanged;
                // 设置更新速度
                Accelerometer.Default.Start(SensorSpeed.Default);
                return true;
            }
            return false;
        }


        /// <summary>
        /// 关闭加速度监测
        /// </summary>
        private bool CloseAccelerometer()
        {
            // The reset and the 0 notification happen before the support check, so the gauge and
            // its parent go back to 0 even on a device without an accelerometer.
            nowAngle = 0;
            // The next reading is compared with this reset angle, so an unchanged tilt is still reported.
            preAngle = 0;
            OnAngleChanged.InvokeAsync(0);
            SetScaleXY(0);
            // 检查当前设备是否支持 Accelerometer
            if (!Accelerometer.Default.IsSupported)
            {
                return false;
            }
            // 取消订阅 ReadingChanged 事件
            Accelerometer.Default.ReadingChanged -= Accelerometer_ReadingChanged;
            Accelerometer.Default.Stop();
            return true;
        }


        /// <summary>
        /// 加速度监测到数据后做相应的输出
        /// </summary>
        private void Accelerometer_ReadingChanged(object? sender, AccelerometerChangedEventArgs e)
        {
            var data = e.Reading;
            double x = data.Acceleration.X;
            double y = data.Acceleration.Y;
            // The angle is atan2(x, y) in degrees minus 90, clamped to ±30: x 1 and y -0.1 give
            // 95.71 - 90 = 5.71, kept as 5.7; x 1 and y 0 give 0; x 0 and y 1 give -90, clamped to
            // -30.
            double z = data.Acceleration.Z;
            // 得到角度
            double angle = Math.Atan2(x, y) * 180 / Math.PI;
            //垂直度角度修正
            angle -= 90;
            //修正在-30~30范围内
            angle = Math.Max(-30, Math.Min(30, angle));


            // Acos of z over the vector length: z 0 gives 90 and a vector along Z gives 0; the
            // cast drops the fraction.
            xzAngle =(int)(Math.Acos(z / Math.Sqrt(x * x + y * y + z * z)) * 180 / Math.PI);
            //用于保存测量到的角度
            nowAngle =  Math.Round(angle,1);
            // 如果角度相同则不刷新
            if (nowAngle == preAngle && xzAngle == preXZAngle)
                return;
            // The previous values change only when the angle or the Z angle changed, so unchanged
            // readings skip the callback and the render.
            preXZAngle = xzAngle;
            preAngle = nowAngle;
            SetScaleXY(nowAngle);
            InvokeAsync(() => OnAngleChanged.InvokeAsync(nowAngle));//将变更的角度发送
            // Readings arrive from the sensor callback, so the callback and the re-render are
            // switched to the renderer's dispatcher.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 将刻度旋转到给定的角度
        /// </summary>
        private void SetScaleXY(double angle)
        {
            // The marker centre is the point on the circle at the angle, raised by 14 (the marker
            // radius) so it rides on the ring.
            _ScaleX = CalculatePointOnCircle(_CenterX, _CenterY, _Radius, angle).X;
            _ScaleY = CalculatePointOnCircle(_CenterX, _CenterY, _Radius, angle).Y - 14;
        }


        /// <summary>
        /// 初始化刻度
        /// </summary>
        private void InitTicks()
        {
            // The inclusive loop gives 61 ticks from -30 to 30; the C# remainder keeps -5 % 5 at
            // 0, so negative multiples of 5 are major ticks too.
            for (int angle = _MinDeg; angle <= _MaxDeg; angle++)
            {
                //角度刻度，每一度画一条线
                double angleInDegrees = angle;
                // 计算刻度线起始点
                var startPoint = CalculatePointOnCircle(_CenterX, _CenterY, _Radius, angleInDegrees);
                // 计算外环线终止点
                var endPoint = CalculatePointOnCircle(_CenterX, _CenterY, _Radius + (angle % 5 == 0 ? 20 : 10), angleInDegrees);
                // 计算文字位置
                var labelPoint = CalculatePointOnCircle(_CenterX, _CenterY, _Radius + 30, angleInDegrees);
                // Major ticks reach 20 beyond the radius with width 2 and an unsigned label such
                // as 25°; minor ticks reach 10 with width 1. Labels sit 30 beyond the radius,
                // shifted 5 down.
                _Ticks.Add(new Tick
                {
                    X1 = startPoint.X,
                    Y1 = startPoint.Y,
                    X2 = endPoint.X,
                    Y2 = endPoint.Y,
                    Width = angle % 5 == 0 ? 2 : 1,
                    Label = angle % 5 == 0 ? Math.Abs(angle) + "°" : null,
                    LabelX = labelPoint.X,
                    LabelY = labelPoint.Y + 5
                });
            }
        }

        /// <summary>
        /// 渲染底环片段(6个)
        /// </summary>
        private RenderFragment RenderSegmentedArc()
        {
            return builder =>
            {
                // Sequence numbers start at 0 because this fragment has its own builder; each band
                // uses five.
                int seq = 0;
                // The bands split at ±5 and ±7, the same thresholds GetAngleColor uses for the
                // marker.
                var segments = new List<(double start, double end, string color)>
                    {
                        (_MinDeg, -7, _Colors[0]),//红
                        (-7, -5, _Colors[1]),//黄
                        (-5, 0, _Colors[2]),//绿
                        (0, 5, _Colors[2]),
                        (5, 7, _Colors[1]),
                        (7, _MaxDeg, _Colors[0]),
                    };
                foreach (var (start, end, color) in segments)
                {
                    builder.OpenElement(seq++, "path");
                    // Drawn at the radius plus 10, outside the base ring's centre line.
                    builder.AddAttribute(seq++, "d", DescribeArc(_CenterX, _CenterY, _Radius + 10, start, end));
                    builder.AddAttribute(seq++, "stroke", color);
                    builder.AddAttribute(seq++, "stroke-width", 10);
                    builder.AddAttribute(seq++, "fill", "none");
                    builder.CloseElement();
                }
            };
        }


        /// <summary>
        /// 画弧
        /// </summary>
        private string DescribeArc(double centerX, double centerY, double radius, double startAngle, double endAngle)
        {
            var start = CalculatePointOnCircle(centerX, centerY, radius, startAngle);
            var end = CalculatePointOnCircle(centerX, centerY, radius, endAngle);
            // Every span passed here is at most 60 degrees, so the flag is 0; sweep flag 1 draws
            // from start to end in increasing angle, which runs along the bottom of the circle.
            int largeArcFlag = endAngle - startAngle <= 180 ? 0 : 1; // 大弧标志
            return $"M {start.X:F2} {start.Y:F2} A {radius:F2} {radius:F2} 0 {largeArcFlag} 1 {end.X:F2} {end.Y:F2}";
        }


        /// <summary>
        /// 计算出具体角度的坐标
        /// </summary>
        private Point CalculatePointOnCircle(double centerX, double centerY, double radius, double angleInDegrees)
        {
            // 转换为弧度
            double angleInRadians = (angleInDegrees + 90) * Math.PI / 180.0;
            // 计算 X 坐标
            double pointX = centerX + radius * Math.Cos(angleInRadians);
            // 计算 Y 坐标
            double pointY = centerY + radius * Math.Sin(angleInRadians);
            // The +90 shift puts angle 0 straight below the centre (cos 90° is 0, sin 90° is 1);
            // positive angles move left, e.g. 30 degrees becomes 120 and lands left of the centre.
            return new Point { X = pointX, Y = pointY };
        }


        /// <summary>
        /// 获取角度的颜色
        /// </summary>
        private string GetAngleColor()
        {
            // Same bands as the coloured arc: 6.2 picks index 1 and -8 picks index 0.
            var absAngle = Math.Abs(nowAngle);
            var color = "";
            if (absAngle >= 0 && absAngle < 5)
                color += _Colors[2];
            if (absAngle >= 5 && absAngle < 7)
                color += _Colors[1];
            if (absAngle >= 7)
                color += _Colors[0];
            return color;
        }


        /// <summary>
        ///  发送指令
        /// </summary>
        public void SendCommand(int command)
        {
            // Only 0 and 1 are acted on; other values do nothing, and the open or close result is
            // discarded.
            switch (command)
            {
                case 0://关闭
                    CloseAccelerometer();
                    break;
                case 1://开启
                    OpenAccelerometer();
                    break;
            }
        }

        /// <summary>
        /// Precomputed geometry for one tick line and its optional label.
        /// </summary>
        private class Tick
        {
            public double X1 { get; set; }
            public double Y1 { get; set; }
            public double X2 { get; set; }
            public double Y2 { get; set; }
            public double Width { get; set; } // 刻度线宽度（大刻度更粗）
            public string? Label { get; set; } // 刻度文字（只在大刻度显示）
            public double LabelX { get; set; }
            public double LabelY { get; set; }
        }

        // 画布宽高，初始化时根据设备尺寸设置
        public double Width { get; set; }
        /// <summary>
        /// Set in OnInitialized from the display, replacing any earlier value.
        /// </summary>
        public double Height { get; set; }
        [Parameter]
        // 角度改变的时候调用
        public EventCallback<double> OnAngleChanged { get; set; }
    }
}
