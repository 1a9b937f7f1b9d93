/*
 * Turns raw readings from screening instruments into typed results and sends commands back to some
 * of them. The constructor picks one configured device by type. Connect opens the transport named
 * by its ConnectionMode and hooks that transport's value and connection-lost events. Each incoming
 * byte array goes to OnDeviceValueChange, which chooses a Get* parser by device type; the parser
 * then chooses by model or brand_model, and the result is raised through Handler_DeviceValue.
 * HttpGet is a separate pull path that feeds CSV text to the string overload of GetRefraction.
 * lastDirection links the vision-chart sender to the vision-chart reader, so a send must come
 * before the matching read.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.DeviceData.ManyLinksSL100;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Class.Expansion
{
    public class DeviceService
    {
        /// <summary>
        /// The last direction code (96 to 99) chosen by GetRandomDirection. GetVision reads it for
        /// one chart model to report which direction was shown, and GetRandomDirection uses it to
        /// avoid repeating a direction.
        /// </summary>
        int? lastDirection;
        /// <summary>
        /// Connect assigns only the transport field that matches the device's ConnectionMode and
        /// leaves the others untouched. The null checks in the subscribe, unsubscribe and send
        /// methods depend on the unused fields being null.
        /// </summary>
        private BluetoothLEService _bluetoothLEService { get; set; }
        private BluetoothLCService _bluetoothLCService { get; set; }
        private UDPService _udpService { get; set; }
        /// <summary>
        /// Created on first use by HttpGet and reused after that. Connect and Close never open or
        /// close it.
        /// </summary>
        private HTTPService _httpService { get; set; }

        /// <summary>
        /// Chosen once in the constructor and null when no configured device matches. When it is
        /// null, Connect returns 未连接 and Close does nothing. Its Type, Brand, Model and
        /// ConnectionMode drive every dispatch in this class.
        /// </summary>
        public PEDevice? tPEDevice { get; set; }
        public DeviceService(string type)
        {
            // Returns the first entry whose Type equals type exactly and whose Config is not null
            // or empty. An entry with a matching type but an empty Config is skipped, so a type
            // whose only entries lack Config leaves tPEDevice null.
            tPEDevice = ConfigFileHelper.gPEDevices.Where(w => w.Type == type && !string.IsNullOrEmpty(w.Config))?.FirstOrDefault();
        }

        /// <summary>
        /// Raised once for each non-null byte array a transport delivers. The payload is null when
        /// the type or model is not handled or the frame is rejected, so subscribers must accept
        /// null.
        /// </summary>
        public event EventHandler<object> Handler_DeviceValue;
        /// <summary>
        /// Relays the transport's connection-lost event with an empty string as its payload.
        /// </summary>
        public event EventHandler<string> Handler_DeviceLost;
        /// <summary>
        /// Returns 已连接 only when the transport's Connect reports success, and event handlers are
        /// attached only then. Every other path returns 未连接, including an unrecognised
        /// ConnectionMode. 连接中 is never returned here.
        /// </summary>
        public async Task<ConnectState> Connect()
        {
            if (tPEDevice == null)
            {
                return ConnectState.未连接;
            }

            // A transport left from an earlier connect (e.g. a failed attempt) is closed first, so
            // the new one does not run beside it.
            await Close();
            ConnectState connectState = ConnectState.未连接;
            switch (tPEDevice.ConnectionMode)
            {
                case "BLE":
                    // If initialization fails, the method returns before any connect attempt. The
                    // field still holds the new instance, so a later Close calls that instance's
                    // Close.
                    _bluetoothLEService = await BluetoothLEService.Create(tPEDevice);
                    if (!_bluetoothLEService.IsInitialized)
                    {
                        return ConnectState.未连接;
                    }
                    if (await _bluetoothLEService.Connect())
                    {
                        DeviceSubscribeEvents();
                        connectState = ConnectState.已连接;
                    }
                    break;
                case "BLC":
                    _bluetoothLCService = await BluetoothLCService.Create(tPEDevice);
                    if (!_bluetoothLCService.IsInitialized)
                    {
                        return ConnectState.未连接;
                    }
                    if (await _bluetoothLCService.Connect())
                    {
                        DeviceSubscribeEvents();
                        connectState = ConnectState.已连接;
                    }
                    break;
                case "UDP":
                    // Unlike the Bluetooth paths, the UDP transport is built directly and has no
                    // initialization check before Connect.
                    _udpService = new UDPService(tPEDevice);
                    if (await _udpService.Connect())
                    {
                        DeviceSubscribeEvents();
                        connectState = ConnectState.已连接;
                    }
                    break;
            }
            return connectState;
        }

        /// <summary>
        /// Works without Connect, because it only needs tPEDevice to build the HTTP service. A null
        /// or empty response gives null. Any other text goes to the string overload of
        /// GetRefraction, which returns a result for one model only.
        /// </summary>
        public async Task<object?> HttpGet()
        {
            if (_httpService == null)
            {
                _httpService = new HTTPService(tPEDevice);
            }
            string jsonString = await _httpService.GetData();
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }
            return GetRefraction(jsonString);
        }

        /// <summary>
        /// Handlers are detached before the transport is closed, so nothing raised during shutdown
        /// reaches OnDeviceValueChange. The transport fields are not cleared; the next Connect
        /// replaces the field for its mode.
        /// </summary>
        public async Task Close()
        {
            if (tPEDevice == null)
            {
                return;
            }
            switch (tPEDevice.ConnectionMode)
            {
                case "BLE":
                    DeviceUnsubscribeEvents();
                    if (_bluetoothLEService != null)
                    {
                        await _bluetoothLEService.Close();
                    }
                    break;
                case "BLC":
                    DeviceUnsubscribeEvents();
                    if (_bluetoothLCService != null)
                    {
                        _bluetoothLCService.Close();
                    }
                    break;
                case "UDP":
                    DeviceUnsubscribeEvents();
                    if (_udpService != null)
                    {
                        _udpService.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// The underlying values are 0, 1 and 10, so code that stores or compares these numbers
        /// must use 10 for 已连接. Only 未连接 and 已连接 are produced in this class.
        /// </summary>
        public enum ConnectState
        {
            未连接 = 0,
            连接中 = 1,
            已连接 = 10
        }

        public enum ReceivedState
        {
            等待帧头 = 0,
            采集数据 = 1
        }

        /// <summary>
        /// Attaches to every non-null transport, not only the current mode's. Adding a handler that
        /// is already attached adds a second copy and doubles each event. Connect avoids this by
        /// running Close, and with it DeviceUnsubscribeEvents, before subscribing.
        /// </summary>
        private void DeviceSubscribeEvents()
        {
            if (_bluetoothLEService != null)
            {
                _bluetoothLEService.Handler_DeviceValueChanged += OnDeviceValueChange;
                _bluetoothLEService.Handler_DeviceConnectionLost += OnDeviceConnectionLost;
            }
            if (_bluetoothLCService != null)
            {
                _bluetoothLCService.Handler_DeviceValueChanged += OnDeviceValueChange;
                _bluetoothLCService.Handler_DeviceConnectionLost += OnDeviceConnectionLost;
            }
            if (_udpService != null)
            {
                _udpService.Handler_DeviceValueChanged += OnDeviceValueChange;
                _udpService.Handler_DeviceConnectionLost += OnDeviceConnectionLost;
            }
        }
        /// <summary>
        /// Removes the handlers from every non-null transport. Removing a handler that was never
        /// attached has no effect, so this can run before any successful Connect.
        /// </summary>
        private void DeviceUnsubscribeEvents()
        {
            if (_bluetoothLEService != null)
            {
                _bluetoothLEService.Handler_DeviceValueChanged -= OnDeviceValueChange;
                _bluetoothLEService.Handler_DeviceConnectionLost -= OnDeviceConnectionLost;
            }
            if (_bluetoothLCService != null)
            {
                _bluetoothLCService.Handler_DeviceValueChanged -= OnDeviceValueChange;
                _bluetoothLCService.Handler_DeviceConnectionLost -= OnDeviceConnectionLost;
            }
            if (_udpService != null)
            {
                _udpService.Handler_DeviceValueChanged -= OnDeviceValueChange;
                _udpService.Handler_DeviceConnectionLost -= OnDeviceConnectionLost;
            }
        }

        private void OnDeviceConnectionLost(object? sender, EventArgs e)
        {
            Handler_DeviceLost?.Invoke(this, "");
        }
        /// <summary>
        /// A null array is dropped without raising an event. A non-null array always raises
        /// Handler_DeviceValue, even when no parser matches and the value stays null.
        /// </summary>
        private void OnDeviceValueChange(object? sender, byte[] bytes)
        {
            if (bytes == null)
            {
                return;
            }

            object? currentValue = null;
            // Chooses the parser by device type. Each parser then checks Model or Brand_Model
            // itself and returns null for any model it does not know.
            switch (tPEDevice?.Type)
            {
                case "身高体重仪":
                    currentValue = GetHeightWeight(bytes);
                    break;
                case "血压计":
                    currentValue = GetBloodPressure(bytes);
                    break;
                case "肺活量仪":
                    currentValue = GetVitalCapacity(bytes);
                    break;
                case "视力表":
                    currentValue = GetVision(bytes);
                    break;
                case "验光仪":
                    currentValue = GetRefraction(bytes);
                    break;
                case "电子软尺":
                    currentValue = GetTape(bytes);
                    break;
                case "脊柱侧弯电子测量仪":
                    currentValue = GetScoliosis(bytes);
                    break;
            }
            Handler_DeviceValue?.Invoke(this, currentValue);
        }

        #region 类型转换辅助方法
        /// <summary>
        /// Returns null for null, empty or unparsable text; parsing uses the current culture. With
        /// precision set, Math.Round uses its default to-even midpoint rule. For example, "12.96"
        /// with precision 1 gives 13.0, and "2.25" with precision 1 gives 2.2.
        /// </summary>
        private decimal? ParseDecimal(string? value, int? precision = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (decimal.TryParse(value, out var result))
            {
                return precision == null ? result : Math.Round(result, precision.Value);
            }

            return null;
        }

        /// <summary>
        /// Accepts whole numbers only. For example, "+90" gives 90, while "90.0" and "" give null.
        /// </summary>
        private int? ParseInt(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (int.TryParse(value, out var result))
            {
                return result;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// 获取屈光数据
        /// </summary>
        public Refraction? GetRefraction(byte[] data)
        {
            string text = "";
            Refraction objRefraction = new Refraction();

            // The key is Brand and Model joined by "_". With no device the key is "_", which
            // matches no case, so the method returns null. Most formats are decoded as ASCII text.
            // One is decoded as UTF-8 with newlines trimmed from both ends. Two binary formats are
            // accepted only at an exact length. A null here means the frame was rejected, while
            // the parsers may return an empty Refraction for content they cannot read.
            switch ($"{tPEDevice?.Brand}_{tPEDevice?.Model}")
            {
                case "美沃_V100":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return MeiWo_V100(text);

                case "安视康_Columba300":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return Ask_Columba300(text);

                case "巨目_ARK-1":
                    // The float reads in JuMu_ARK_1 go up to offset 73 plus four bytes. The exact
                    // length check of 127 bytes comes before them.
                    if (data.Length != 127)
                    {
                        return null;
                    }
                    return JuMu_ARK_1(data);

                case "巨目_AR-1":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return JuMu_AR_1(text);

                case "目乐_CSVX":
                    // A 160-byte frame yields a Refraction whose members are all null; any other
                    // length yields null.
                    if (data.Length != 160)
                    {
                        return null;
                    }
                    return objRefraction;

                case "微视_WSRMK-8000":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return WS_WSRMK_8000(text);

                case "拓普康_KR/RM-800":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return Topcon_KR_RM_800(text);

                case "万灵帮桥_SL-100":
                    // Newlines are trimmed from both ends of the text before the JSON deserializer
                    // reads it.
                    text = CommandHelper.ToUTF8(data).Trim('\n');
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return ManyLinks_SL100(text);

                case "佳视盈_VS550":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }

                    return Vistel_VS550(text);
                // These two model names share one parser.
                case "尼德克_ARK-1-BT578":
                case "尼德克_ARK-1-BT580":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return Nidek_ARK_1(text);
                case "法里奥_FKR-710":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    // This exact text is treated as a trigger rather than data. The request writer
                    // is started without awaiting, so this method returns null at once and no
                    // result is raised for the trigger frame.
                    if (text == "#!<DATY00#!>")
                    {
                        FKR710Send();
                        return null;
                    }
                    return FarLiao_FKR_710(text);
                case "法里奥_FKR-8900":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return FarLiao_FKR_8900(text);

                case "新缘_FA-6500":
                    text = CommandHelper.ToASCII(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    return XinYuan_FA_6500(text);
            }
            return null;
        }

        /// <summary>
        /// 获取屈光数据
        /// </summary>
        public Refraction? GetRefraction(string content)
        {
            Refraction objRefraction = new Refraction();

            // Only one model is handled, and every other model returns null. Header names must
            // match the header cells exactly, including case, because GetCsvField uses
            // Array.IndexOf. The left and right equivalent-sphere headers are spelled differently.
            if (tPEDevice?.Model == "VS100")
            {
                objRefraction.LeftEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(GetCsvField(content, "格式化左眼 DS")),
                    Cylinder = ParseDecimal(GetCsvField(content, "格式化左眼 DC")),
                    Axis = ParseInt(GetCsvField(content, "格式化左眼散光轴")),
                    EquivalentSphere = ParseDecimal(GetCsvField(content, "OS SE"))
                };

                objRefraction.RightEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(GetCsvField(content, "格式化右眼 DS")),
                    Cylinder = ParseDecimal(GetCsvField(content, "格式化右眼 DC")),
                    Axis = ParseInt(GetCsvField(content, "格式化右眼散光轴")),
                    EquivalentSphere = ParseDecimal(GetCsvField(content, "Od SE"))
                };

                objRefraction.PupillaryDistance = ParseInt(GetCsvField(content, "格式化瞳距"));

                return objRefraction;
            }


            return null;
        }

        string? GetCsvField(string content, string field, int dataRowIndex = 1)
        {
            string[] lines = CommandHelper.StringSplit(content, Environment.NewLine);
            if (lines.Length < 2)
                return null;

            string[] headers = lines[0].Split(",");
            string[] values = lines[dataRowIndex].Split(",");

            int index = Array.IndexOf(headers, field);
            if (index == -1)
                return null;

            // The value at the header's index is trimmed of '@' and '°' at both ends. For example,
            // headers "A,B" with values "1.25,90°" and field "B" give "90".
            return values[index].Trim('@').Trim('°');
        }

        /// <summary>
        /// 美沃_V100
        /// </summary>
        private Refraction? MeiWo_V100(string dataText)
        {
            //四舍五入到最近的0.25
            decimal? MeiWoRoundQuarter(decimal? num)
            {
                if (!num.HasValue)
                {
                    return null;
                }
                // Divides the raw value by 100, then rounds to the nearest quarter, with midpoints
                // rounded away from zero. For example, -137 gives -1.37, times 4 is -5.48, rounded
                // to -5, over 4 is -1.25. A midpoint case, 12.5, gives 0.125, times 4 is 0.5,
                // rounded to 1, giving 0.25.
                return Math.Round(num.Value / 100 * 4, MidpointRounding.AwayFromZero) / 4;
            }

            Refraction objRefraction = new Refraction();
            Entity.DeviceData.MeiWoV100.Receive? objData = JsonHelper.Deserialize<Entity.DeviceData.MeiWoV100.Receive>(dataText);
            // A deserialization failure or a msg other than "OK" returns an empty Refraction, not
            // null, so the event still carries a non-null object.
            if (objData == null || objData.msg != "OK")
            {
                return objRefraction;
            }
            if (objData.OD == null || objData.OS == null || objData.BINO == null)
            {
                return objRefraction;
            }
            // Each eye array is read by position: 4 is axis, 5 is cylinder, 6 is sphere and 7 is
            // equivalent sphere, so each array needs at least eight entries. The sphere, cylinder
            // and equivalent sphere are passed through the quarter rounding; the axis is not.
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = MeiWoRoundQuarter(ParseDecimal(objData.OS[6])),
                Cylinder = MeiWoRoundQuarter(ParseDecimal(objData.OS[5])),
                Axis = ParseInt(objData.OS[4]),
                EquivalentSphere = MeiWoRoundQuarter(ParseDecimal(objData.OS[7]))
            };

            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = MeiWoRoundQuarter(ParseDecimal(objData.OD[6])),
                Cylinder = MeiWoRoundQuarter(ParseDecimal(objData.OD[5])),
                Axis = ParseInt(objData.OD[4]),
                EquivalentSphere = MeiWoRoundQuarter(ParseDecimal(objData.OD[7]))
            };
            // Integer division by 100 truncates. For example, "6250" gives 62 and "6299" also
            // gives 62. A non-integer string gives null, and null divided by 100 stays null.
            objRefraction.PupillaryDistance = ParseInt(objData.BINO[1]) / 100;
            return objRefraction;
        }

        /// <summary>
        /// 佳视盈_VS550
        /// </summary>
        private Refraction? Vistel_VS550(string dataText)
        {
            // Each value is found by its "key=value" text with ExtractItemValue. A missing key
            // leaves that field null rather than failing, so this parser always returns a
            // Refraction.
            string? Ls = ExtractItemValue(dataText, "L_Sphere");
            string? Lc = ExtractItemValue(dataText, "L_Cylinder");
            string? La = ExtractItemValue(dataText, "L_Axis");
            string? Lse = ExtractItemValue(dataText, "L_SE");
            string? Rs = ExtractItemValue(dataText, "R_Sphere");
            string? Rc = ExtractItemValue(dataText, "R_Cylinder");
            string? Ra = ExtractItemValue(dataText, "R_Axis");
            string? Rse = ExtractItemValue(dataText, "R_SE");
            string? Pd = ExtractItemValue(dataText, "PD");

            Refraction objRefraction = new Refraction();
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(Ls),
                Cylinder = ParseDecimal(Lc),
                Axis = ParseInt(La),
                EquivalentSphere = ParseDecimal(Lse)
            };

            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(Rs),
                Cylinder = ParseDecimal(Rc),
                Axis = ParseInt(Ra),
                EquivalentSphere = ParseDecimal(Rse)
            };

            objRefraction.PupillaryDistance = ParseInt(Pd);
            return objRefraction;
        }

        /// <summary>
        /// 安视康_Columba300
        /// </summary>
        private Refraction? Ask_Columba300(string dataText)
        {
            Refraction objRefraction = new Refraction();
            // A deserialization failure returns an empty Refraction. The device's string fields go
            // through the same null-tolerant parsing as the other formats.
            Entity.DeviceData.Columba300.Receive? objAskData = JsonHelper.Deserialize<Entity.DeviceData.Columba300.Receive>(dataText);
            if (objAskData == null)
            {
                return objRefraction;
            }
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(objAskData.leftSph),
                Cylinder = ParseDecimal(objAskData.leftCyl),
                Axis = ParseInt(objAskData.leftAx),
                EquivalentSphere = ParseDecimal(objAskData.leftSe)
            };

            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(objAskData.rightSph),
                Cylinder = ParseDecimal(objAskData.rightCyl),
                Axis = ParseInt(objAskData.rightAx),
                EquivalentSphere = ParseDecimal(objAskData.rightSe)
            };

            objRefraction.PupillaryDistance = ParseInt(objAskData.pupilDistance);

            return objRefraction;
        }


        /// <summary>
        /// 万灵帮桥_SL-100
        /// </summary>
        private Refraction? ManyLinks_SL100(string dataText)
        {
            Refraction objRefraction = new Refraction();
            // The payload is nested: the outer object's data property is itself a JSON string that
            // is deserialized a second time. Only the first item is used, and a failure at any
            // stage returns an empty Refraction.
            Receive? objMLData = JsonHelper.Deserialize<Receive>(dataText);
            if (objMLData == null)
            {
                return objRefraction;
            }
            if (string.IsNullOrEmpty(objMLData.data))
            {
                return objRefraction;
            }
            Receive.Data? objData = JsonHelper.Deserialize<Receive.Data>(objMLData.data);
            if (objData == null)
            {
                return objRefraction;
            }
            Receive.Data.Item? objItem = objData.Items?.FirstOrDefault();
            if (objItem == null)
            {
                return objRefraction;
            }

            // Axis values are taken from the item as they are, without ParseInt; sphere, cylinder
            // and equivalent sphere are parsed from text.
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(objItem.LDS),
                Cylinder = ParseDecimal(objItem.LDC),
                Axis = objItem.LAxis,
                EquivalentSphere = ParseDecimal(objItem.LSE)
            };

            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(objItem.RDS),
                Cylinder = ParseDecimal(objItem.RDC),
                Axis = objItem.RAxis,
                EquivalentSphere = ParseDecimal(objItem.RSE)
            };
            // Assigned only when PD is present, so a missing value leaves PupillaryDistance null.
            if (objItem.PD != null)
            {
                objRefraction.PupillaryDistance = Convert.ToInt16(objItem.PD);
            }

            return objRefraction;
        }

        /// <summary>
        /// 微视_WSRMK-8000    
        /// </summary>
        private Refraction? WS_WSRMK_8000(string dataText)
        {
            Refraction objRefraction = new Refraction();
            Entity.DeviceData.WSRMK8000.Receive? objData = JsonHelper.Deserialize<Entity.DeviceData.WSRMK8000.Receive>(dataText);
            if (objData == null)
            {
                return objRefraction;
            }
            // Uses the averaged readings. Equivalent sphere is computed by CommandHelper.CalcSE
            // from the parsed sphere and cylinder instead of being read from the message.
            var leftSph = ParseDecimal(objData.left_s_avg);
            var leftCyl = ParseDecimal(objData.left_c_avg);
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = leftSph,
                Cylinder = leftCyl,
                Axis = ParseInt(objData.left_a_avg),
                EquivalentSphere = CommandHelper.CalcSE(leftSph, leftCyl)
            };

            var rightSph = ParseDecimal(objData.right_s_avg);
            var rightCyl = ParseDecimal(objData.right_c_avg);
            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = rightSph,
                Cylinder = rightCyl,
                Axis = ParseInt(objData.right_a_avg),
                EquivalentSphere = CommandHelper.CalcSE(rightSph, rightCyl)
            };

            objRefraction.PupillaryDistance = ParseInt(objData.pd);

            return objRefraction;
        }

        /// <summary>
        /// 拓普康_KR/RM-800
        /// </summary>
        private Refraction? Topcon_KR_RM_800(string dataText)
        {
            Refraction objRefraction = new Refraction();
            // Splits on "\r" and reads fixed line indexes: 7 and 8 for the right eye, 11 and 12
            // for the left eye, and 15 for pupillary distance.
            string[] strLines = CommandHelper.StringSplit(dataText, "\r");
            string rightLine = strLines[7];
            string rightSELine = strLines[8];
            string leftLine = strLines[11];
            string leftSELine = strLines[12];
            string pDistance = strLines[15].Trim();

            if (string.IsNullOrEmpty(leftLine) || string.IsNullOrEmpty(leftSELine)
                || string.IsNullOrEmpty(rightLine) || string.IsNullOrEmpty(rightSELine))
            {
                return objRefraction;
            }

            // An eye line must be exactly 15 characters: 6 for sphere, 6 for cylinder and 3 for
            // axis. For example, " -1.25 -0.50 90" gives sphere -1.25, cylinder -0.50 and axis 90.
            // A field that does not parse becomes 0 through ?? 0, not null.
            if (leftLine.Length != 15 || leftSELine.Length != 6
                || rightLine.Length != 15 || rightSELine.Length != 6)
            {
                return objRefraction;
            }

            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(leftLine.Substring(0, 6).Replace(" ", "")) ?? 0,
                Cylinder = ParseDecimal(leftLine.Substring(6, 6).Replace(" ", "")) ?? 0,
                Axis = ParseInt(leftLine.Substring(12, 3).Replace(" ", "")) ?? 0,
                EquivalentSphere = ParseDecimal(leftSELine.Replace(" ", "")) ?? 0,
            };

            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = ParseDecimal(rightLine.Substring(0, 6).Replace(" ", "")) ?? 0,
                Cylinder = ParseDecimal(rightLine.Substring(6, 6).Replace(" ", "")) ?? 0,
                Axis = ParseInt(rightLine.Substring(12, 3).Replace(" ", "")) ?? 0,
                EquivalentSphere = ParseDecimal(rightSELine.Replace(" ", "")) ?? 0,
            };

            // A pupillary-distance line of any other length leaves PupillaryDistance null. A
            // 4-character line that is not a whole number gives 0.
            if (!string.IsNullOrEmpty(pDistance) && pDistance.Length == 4)
            {
                objRefraction.PupillaryDistance = ParseInt(pDistance.Replace(" ", "")) ?? 0;
            }

            return objRefraction;
        }


        /// <summary>
        /// 巨目_ARK-1
        /// </summary>
        public Refraction? JuMu_ARK_1(byte[] data)
        {
            Refraction objRefraction = new Refraction();

            // Each value is a 4-byte float read in the platform's byte order at a fixed offset.
            // Right eye: 9, 13 and 17, with equivalent sphere at 69. Left eye: 21, 25 and 29, with
            // equivalent sphere at 73. Pupillary distance is at 65.
            var rsph = (decimal)BitConverter.ToSingle(data, 9);
            var rcyl = (decimal)BitConverter.ToSingle(data, 13);
            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = rsph,
                Cylinder = rcyl,
                Axis = (int)BitConverter.ToSingle(data, 17),
                EquivalentSphere = (decimal)BitConverter.ToSingle(data, 69)
            };

            var lsph = (decimal)BitConverter.ToSingle(data, 21);
            var lcyl = (decimal)BitConverter.ToSingle(data, 25);
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = lsph,
                Cylinder = lcyl,
                Axis = (int)BitConverter.ToSingle(data, 29),
                EquivalentSphere = (decimal)BitConverter.ToSingle(data, 73)
            };

            objRefraction.PupillaryDistance = (int)BitConverter.ToSingle(data, 65);
            return objRefraction;
        }

        /// <summary>
        /// 巨目_AR-1
        /// </summary>
        public Refraction? JuMu_AR_1(string dataText)
        {
            string[] lines = CommandHelper.StringSplit(dataText, "\n");
            if (lines.Length != 9)
            {
                return null;
            }
            string? rs = ExtractRowValue(lines[1]);
            string? rc = ExtractRowValue(lines[2]);
            string? ra = ExtractRowValue(lines[3]);

            string? ls = ExtractRowValue(lines[5]);
            string? lc = ExtractRowValue(lines[6]);
            string? la = ExtractRowValue(lines[7]);

            string? pd = ExtractRowValue(lines[8]);

            Refraction objRefraction = new Refraction();
            
            // Equivalent sphere is computed through CommandHelper.CalcSE from the parsed sphere
            // and cylinder, not read from the text.
            var rsph = ParseDecimal(rs);
            var rcyl = ParseDecimal(rc);
            objRefraction.RightEye = new Refraction.EyeData
            {
                Sphere = rsph,
                Cylinder = rcyl,
                Axis = ParseInt(ra),
                EquivalentSphere = CommandHelper.CalcSE(rsph, rcyl)
            };

            var lsph = ParseDecimal(ls);
            var lcyl = ParseDecimal(lc);
            objRefraction.LeftEye = new Refraction.EyeData
            {
                Sphere = lsph,
                Cylinder = lcyl,
                Axis = ParseInt(la),
                EquivalentSphere = CommandHelper.CalcSE(lsph, lcyl)
            };

            // Pupillary distance is parsed as a decimal, then the cast truncates it. For example,
            // "62.5" gives 62, and unparsable text stays null.
            objRefraction.PupillaryDistance = (int?)ParseDecimal(pd);
            return objRefraction;
        }

        /// <summary>
        /// 尼德克_ARK-1
        /// </summary>
        /// <param name="dataText"></param>
        /// <returns></returns>
        public Refraction? Nidek_ARK_1(string dataText)
        {
            // 处理平均值测量:手动和自动
            decimal? ParseAve(string s)
            {
                // Drops the first character, which is the L or R prefix, then reads the 5
                // characters that start at index 13 of the rest. Text that does not parse gives
                // null.
                s = s.Substring(1);
                return decimal.TryParse(s.Substring(13, 5), out var ave) ? ave : null;
            }

            // Items are separated by character 0x17, and empty items are dropped. A corneal radius
            // is stored only when that eye's refraction item came earlier in the stream and
            // parsed, because LeftEye or RightEye must already be non-null.
            var items = dataText.Split((char)0x17, StringSplitOptions.RemoveEmptyEntries);
            Refraction objRefraction = new Refraction();

            foreach (string item in items)
            {
                // Removes every control character and whitespace so that the prefix checks and the
                // fixed offsets in ParseEyeData and ParseAve work on compact text.
                var s = Regex.Replace(item, @"[\x00-\x1F\s]+", "");

                // 处理屈光数据
                if (s.StartsWith("OL"))
                    objRefraction.LeftEye = ParseEyeData(s);
                if (s.StartsWith("OR"))
                    objRefraction.RightEye = ParseEyeData(s);

                // 瞳距
                if (s.StartsWith("PD") && int.TryParse(Regex.Replace(s, @"[^\d.]", ""), out int pd))
                {
                    objRefraction.PupillaryDistance = pd;
                }

                // 如果开头含有 “DKM”，则截取掉（取子串）
                if (s.StartsWith("DKM"))
                    s = s.Substring(3).Trim();

                // 角膜中心曲率半径 (mm)
                if (s.StartsWith("L") && objRefraction.LeftEye != null)
                    objRefraction.LeftEye.CornealCurvatureRadius = ParseAve(s);
                if (s.StartsWith("R") && objRefraction.RightEye != null)
                    objRefraction.RightEye.CornealCurvatureRadius = ParseAve(s);
            }

            return objRefraction;
        }

        /// <summary>
        /// 法里奥_FKR-710
        /// </summary>
        /// <param name="dataText"></param>
        /// <returns></returns>
        public Refraction? FarLiao_FKR_710(string dataText)
        {
            // 去掉开始和结束标志
            string content = dataText.Replace("#!<", "").Replace("#!>", "");

            // After the markers are removed, the fields are fixed-width: type at 0 to 3, pupillary
            // distance at 6 to 9, equivalent sphere at 15 to 20, sphere at 23 to 28, cylinder at
            // 29 to 34 and axis at 35 to 37. The content must therefore be at least 38 characters.
            Refraction objRefraction = new Refraction();

            // 前4位是测量类型
            string type = content.Substring(0, 4); // REFR 或 REFL

            // 截取其他部分
            string priority = content.Substring(4, 2);
            string pd = content.Substring(6, 4);
            string expectedDistance = content.Substring(10, 5); // 带符号
            string se = content.Substring(15, 6);             // 带符号
            string axisMarker = content.Substring(21, 2);
            string sphere = content.Substring(23, 6);         // 带符号
            string cylinder = content.Substring(29, 6);       // 带符号
            string axis = content.Substring(35, 3);

            // 如果数据OK则解析
            int.TryParse(priority, out int acquisitionObject);
            decimal.TryParse(pd, out decimal pdValue);
            decimal.TryParse(expectedDistance, out decimal expectedDistanceValue);
            decimal.TryParse(se, out decimal sphericalEquivalentValue);
            decimal.TryParse(sphere, out decimal sphereValue);
            decimal.TryParse(cylinder, out decimal cylinderValue);
            int.TryParse(axis, out int axisValue);

            // The cast truncates pupillary distance; for example, "63.5" gives 63.
            objRefraction.PupillaryDistance = (int)pdValue;

            var eyeData = new Refraction.EyeData
            {
                Sphere = sphereValue,
                Cylinder = cylinderValue,
                Axis = Math.Clamp(axisValue, 0, 180),
                EquivalentSphere = sphericalEquivalentValue
            };

            // Each frame fills only one eye. A type other than REFL or REFR leaves both eyes null
            // and keeps only the pupillary distance.
            if (type == "REFL")
            {
                objRefraction.LeftEye = eyeData;
            }
            else if (type == "REFR")
            {
                objRefraction.RightEye = eyeData;
            }

            return objRefraction;
        }

        /// <summary>
        /// 法里奥_FKR-8900（565）
        /// </summary>
        public Refraction? FarLiao_FKR_8900(string dataText)
        {
            Refraction objRefraction = new Refraction();

            // 浮点数支持
            string FloatPattern = @"[-+]?\d+\.?\d*";
            // 匹配右眼屈光数据
            var rightMatch = Regex.Match(dataText,
                $@"R,[^,]*S=(?<S>{FloatPattern}),C=(?<C>{FloatPattern}),A=(?<A>{FloatPattern}),SE=(?<SE>{FloatPattern})");
            // The pattern needs "R," then any characters except commas, then S, C, A and SE in
            // that order. For example, "R,X S=-1.25,C=-0.50,A=180,SE=-1.50" gives -1.25, -0.50,
            // 180 and -1.50. Only the first match is used. An axis written with a fraction, such
            // as "180.0", fails ParseInt and leaves Axis null.
            if (rightMatch.Success)
            {
                objRefraction.RightEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(rightMatch.Groups["S"].Value),
                    Cylinder = ParseDecimal(rightMatch.Groups["C"].Value),
                    Axis = ParseInt(rightMatch.Groups["A"].Value),
                    EquivalentSphere = ParseDecimal(rightMatch.Groups["SE"].Value)
                };
            }

            // 匹配左眼屈光数据
            var leftMatch = Regex.Match(dataText,
                $@"L,[^,]*S=(?<S>{FloatPattern}),C=(?<C>{FloatPattern}),A=(?<A>{FloatPattern}),SE=(?<SE>{FloatPattern})");
            if (leftMatch.Success)
            {
                objRefraction.LeftEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(leftMatch.Groups["S"].Value),
                    Cylinder = ParseDecimal(leftMatch.Groups["C"].Value),
                    Axis = ParseInt(leftMatch.Groups["A"].Value),
                    EquivalentSphere = ParseDecimal(leftMatch.Groups["SE"].Value)
                };
            }

            // 匹配瞳距
            var pdMatch = Regex.Match(dataText, @"PD=(?<PD>\d+)");
            // The PD group takes digits only and stops at any other character. For example,
            // "PD=62.5" gives 62.
            if (pdMatch.Success)
            {
                objRefraction.PupillaryDistance = int.Parse(pdMatch.Groups["PD"].Value);
            }

            return objRefraction;
        }

        /// <summary>
        /// 新缘_FA-6500
        /// </summary>
        public Refraction XinYuan_FA_6500(string dataText)
        {
            Refraction objRefraction = new Refraction();
            var lines = dataText.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length != 11)
            {
                return objRefraction;  // 返回空结果表示数据不完整
            }

            // O.D 右眼
            string rightEyeLine = lines[3].Trim();

            // O.D 右眼球面力, 等效球镜
            string rightEyeEquivalent = lines[4].Trim();

            // O.S 左眼
            string leftEyeLine = lines[7].Trim();

            // O.S 左眼球面力, 等效球镜
            string leftEyeEquivalent = lines[8].Trim();

            // P.D.(mm) 瞳距
            string pdLine = lines[10].Replace(" ", "").Trim();

            // 解析O.D：用空格分隔
            var parts = CommandHelper.StringSplit(rightEyeLine, " ");
            // An eye is filled only when its line splits into exactly three parts. Otherwise that
            // eye stays null while the rest of the result is still returned.
            if (parts.Length == 3)
            {
                objRefraction.RightEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(parts[0].Trim()),
                    Cylinder = ParseDecimal(parts[1].Trim()),
                    Axis = ParseInt(parts[2].Trim()),
                    EquivalentSphere = ParseDecimal(CommandHelper.StringSplit(rightEyeEquivalent, " ").LastOrDefault()?.Trim())
                };
            }

            // 解析O.S：用空格分隔
            parts = CommandHelper.StringSplit(leftEyeLine, " ");
            if (parts.Length == 3)
            {
                objRefraction.LeftEye = new Refraction.EyeData
                {
                    Sphere = ParseDecimal(parts[0].Trim()),
                    Cylinder = ParseDecimal(parts[1].Trim()),
                    Axis = ParseInt(parts[2].Trim()),
                    EquivalentSphere = ParseDecimal(CommandHelper.StringSplit(leftEyeEquivalent, " ").LastOrDefault()?.Trim())
                };
            }

            // 解析P.D：用等号分隔，取右侧
            objRefraction.PupillaryDistance = ParseInt(CommandHelper.StringSplit(pdLine, "=").LastOrDefault());

            return objRefraction;
        }
        #region 传输数据
        /// <summary>
        /// 美沃_V100
        /// </summary>
        public async Task<bool> MeiWoTestSend(string? code, string? name, int? gender, DateTime? dateOfBirth)
        {
            // Needs only the BLE transport object, not a confirmed connection. The two JSON
            // commands are each framed by "____" and "====" and sent one second apart. The first
            // registers the patient and the second starts the test for the same pid.
            if (_bluetoothLEService == null)
            {
                return false;
            }
            Entity.DeviceData.MeiWoV100.Send.CMD<Entity.DeviceData.MeiWoV100.Send.BodyStu>? cmd = new Entity.DeviceData.MeiWoV100.Send.CMD<Entity.DeviceData.MeiWoV100.Send.BodyStu>
            {
                cmd = "addPatient",
                body = new Entity.DeviceData.MeiWoV100.Send.BodyStu
                {
                    pid = code,
                    firstname = name,
                    sex = gender == 2 ? "F" : "M",
                    birthday = CommandHelper.ToDateString(dateOfBirth, "yyyy-MM-dd") ?? ""
                }
            };
            await _bluetoothLEService.Write("____" + JsonHelper.Serialize(cmd) + "====");

            await Task.Delay(1000);
            Entity.DeviceData.MeiWoV100.Send.CMD<Entity.DeviceData.MeiWoV100.Send.BodySearch>? sendOne = new Entity.DeviceData.MeiWoV100.Send.CMD<Entity.DeviceData.MeiWoV100.Send.BodySearch>
            {
                cmd = "runPatientTest",
                body = new Entity.DeviceData.MeiWoV100.Send.BodySearch
                {
                    pid = code
                }
            };
            await _bluetoothLEService.Write("____" + JsonHelper.Serialize(sendOne) + "====");
            return true;
        }

        /// <summary>
        /// 安视康_Columba300
        /// </summary>
        public async Task<bool> AskTestSend(string? code, DateTime? dateOfBirth)
        {
            if (_bluetoothLEService == null)
            {
                return false;
            }
            // Uses the format "yyyy/M/d" with no leading zeros. For example, 7 March 2015 gives
            // "2015/3/7" and the frame "<<ARCHIVES_MW:code,,2015/3/7,,>>".
            string birthday = CommandHelper.ToDateString(dateOfBirth, "yyyy/M/d");
            string strFunction = $"<<ARCHIVES_MW:{code},,{birthday},,>>";
            await _bluetoothLEService.Write(strFunction);
            return true;
        }

        /// <summary>
        /// 万灵帮桥_SL-100
        /// </summary>
        public async Task<bool> ManyLinksSend(int type, string? code, DateTime? dateOfBirth)
        {
            if (_bluetoothLEService == null)
            {
                return false;
            }

            string text = "";
            // Type 1 sends a new_subject message whose data property is a JSON string built by
            // concatenation. Type 2 sends a fixed status text. Any other type leaves text empty,
            // so only the newline framing is written.
            switch (type)
            {
                //1:受检者信息，通知PC端客户编号。
                case 1:

                    Entity.DeviceData.ManyLinksSL100.Send.NewSubject newSubject = new Entity.DeviceData.ManyLinksSL100.Send.NewSubject
                    {
                        func = "new_subject",
                        data = "{\"Items\":[{\"Num\":\"" + code + "\",\"BirthDate\":\"" + CommandHelper.ToDateString(dateOfBirth, "yyyy-MM-dd") + "\"}]}"
                    };
                    text = JsonHelper.Serialize(newSubject);
                    break;

                case 2:
                    text = "{\"stat\":\"succ\"}";

                    break;
            }

            //强行使用协议多1个字节的bug
            await _bluetoothLEService.Write("\n\n" + text + "\n\n");
            // Waits one second after the write before returning true. The write's result does not
            // change the return value.
            await Task.Delay(1000);
            return true;
        }

        /// <summary>
        /// 法里奥_FKR-710
        /// </summary>
        public async Task<bool> FKR710Send()
        {
            // 下发的格式：右眼：#!<REFR01#!>； 左眼：#!<REFL01#!>

            if (_bluetoothLEService == null)
            {
                return false;
            }
            // Requests the right eye first, pauses 1.5 seconds, then requests the left eye. This
            // matches the frame parser for this model, which fills one eye for each REFR or REFL
            // frame.
            await _bluetoothLEService.Write("#!<REFR01#!>");
            await Task.Delay(1500);
            await _bluetoothLEService.Write("#!<REFL01#!>");
            return true;
        }
        #endregion

        /// <summary>
        /// 获取肺活量参数
        /// E600-FH
        /// </summary>
        public VitalCapacity? GetVitalCapacity(byte[] data)
        {
            VitalCapacity vitalCapacity = new VitalCapacity();

            if (tPEDevice?.Model == "E600-FH")
            {
                // Accepts exactly 5 bytes. One specific frame, hex "00-00-00-01-00" in
                // CommandHelper.ToHex's dashed form, is ignored and gives null.
                if (data.Length != 5)
                {
                    return null;
                }
                if (CommandHelper.ToHex(data) == "00-00-00-01-00")
                {
                    return null;
                }
                // The bytes are read as ASCII digits. For example, "03250" gives VC 3250.
                // Non-numeric text still returns an object, with VC null.
                vitalCapacity.VC = ParseInt(CommandHelper.ToASCII(data));
                return vitalCapacity;
            }

            return null;
        }

        /// <summary>
        /// 读取电子卷尺
        /// </summary>
        public decimal? GetTape(byte[] data)
        {
            // Accepts a 9-byte frame that contains "SM". The first five characters become a
            // decimal divided by 100; for example, "01234SM.." gives 12.34. A zero reading or any
            // conversion error gives null.
            if (tPEDevice?.Brand + "_" + tPEDevice?.Model == "GemRed_通用")
            {
                if (data.Length != 9)
                {
                    return null;
                }

                try
                {
                    string info = CommandHelper.ToASCII(data);
                    if (!info.Contains("SM"))
                        return null;
                    string substr = info.Substring(0, 5);

                    decimal value = Convert.ToDecimal(substr);

                    if (value == 0) return null;

                    return value / 100;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }


        /// <summary>
        /// 获取脊柱侧弯参数
        /// </summary>
        public List<Scoliosis.ATRData>? GetScoliosis(byte[] data)
        {
            if (tPEDevice?.Model == "ATR-2")
            {
                if (data == null)
                {
                    return null;
                }
                return JianSheng_ATR_2(data);
            }

            return null;
        }

        /// <summary>
        /// 健盛_ATR-2
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<Scoliosis.ATRData> JianSheng_ATR_2(byte[] data)
        {
            // Reads four byte pairs, each holding an angle byte then a direction byte, at offsets
            // 54, 56, 58 and 60. The list always has four entries, and an entry is null when its
            // pair lies past the end of the array.
            var ColTh = ParseATRData(data, 54);
            var ColLu = ParseATRData(data, 56);
            var ColL = ParseATRData(data, 58);
            var ColR = ParseATRData(data, 60);

            return new List<Scoliosis.ATRData>
            {
                ColTh,
                ColLu,
                ColL,
                ColR
            };
        }

        /// <summary>
        /// 获取血压参数
        ///  "RBP", "CP-S226", "YE900"
        /// </summary>
        public BloodPressure? GetBloodPressure(byte[] data)
        {
            BloodPressure bloodPressure = new BloodPressure();

            switch (tPEDevice?.Model)
            {
                case "RBP":
                    if (data.Length != 20)
                        return null;
                    // Two bytes are combined high byte first. For example, data[13] = 0x00 and
                    // data[14] = 0x78 give 120.
                    bloodPressure.Systolic = data[13] * 256 + data[14];
                    bloodPressure.Diastolic = data[15] * 256 + data[16];
                    bloodPressure.HeartRate = data[17] * 256 + data[18];
                    return bloodPressure;

                case "YE900":
                    if (data.Length != 18)
                        return null;
                    // BitConverter reads in the platform's byte order. On a little-endian
                    // platform, bytes 0x78 and 0x00 at offsets 1 and 2 give 120.
                    bloodPressure.Systolic = BitConverter.ToUInt16(data, 1);
                    bloodPressure.Diastolic = BitConverter.ToUInt16(data, 3);
                    bloodPressure.HeartRate = BitConverter.ToUInt16(data, 14);
                    return bloodPressure;

                case "CP-S226":
                    if (data.Length != 16)
                        return null;
                    // Each reading is a single unsigned byte, so values range from 0 to 255.
                    bloodPressure.Systolic = data[4];
                    bloodPressure.Diastolic = data[5];
                    bloodPressure.HeartRate = data[6];
                    return bloodPressure;

                default:
                    return null;
            }
        }

        /// <summary>
        /// 处理视力表数据
        /// K185，EV-16-03-01
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Vision? GetVision(byte[] data)
        {
            string text = "";
            Vision objVision = new Vision();

            switch (tPEDevice?.Model)
            {
                case "K185":
                    text = CommandHelper.ToUTF8(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    // The frame's content is not parsed; any non-empty text is accepted. The
                    // direction comes from lastDirection, mapped as 97 to 1, 98 to 2, 99 to 3 and
                    // 96 to 4. When lastDirection is null or another value, Direction stays null
                    // but the object is still returned.
                    switch (lastDirection)
                    {
                        case 97:
                            objVision.Direction = 1;
                            break;
                        case 98:
                            objVision.Direction = 2;
                            break;
                        case 99:
                            objVision.Direction = 3;
                            break;
                        case 96:
                            objVision.Direction = 4;
                            break;
                    }
                    break;
                case "EV-16-03-01":
                    text = CommandHelper.ToUTF8(data);
                    if (string.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                    Entity.DeviceData.EyesWS.Receive? objData = JsonHelper.Deserialize<Entity.DeviceData.EyesWS.Receive>(text);
                    if (objData == null || string.IsNullOrEmpty(objData.direction))
                    {
                        return null;
                    }
                    // Uses the same 1 to 4 numbering as the other chart model: up, down, left and
                    // right in that order. Any other string leaves Direction null.
                    switch (objData.direction)
                    {
                        case "up":
                            objVision.Direction = 1;
                            break;
                        case "down":
                            objVision.Direction = 2;
                            break;
                        case "left":
                            objVision.Direction = 3;
                            break;
                        case "right":
                            objVision.Direction = 4;
                            break;
                    }
                    break;
                default:
                    return null;
            }
            return objVision;
        }

        #region 传输数据
        /// <summary>
        /// 视力表
        /// </summary>
        /// <param name="connectionMode">连接方式</param>
        /// <param name="value">视力</param>
        /// <returns></returns>
        public async Task<bool> VisionSend(string connectionMode, decimal value)
        {
            if (string.IsNullOrEmpty(connectionMode))
            {
                return false;
            }

            bool result;
            // Only the exact mode "BLC" takes the classic Bluetooth path; every other non-empty
            // mode, including "UDP", goes to the BLE path.
            if (connectionMode == "BLC")
            {
                result = await BLCVisionSend(value);
            }
            else
            {
                result = await BLEVisionSend(value);
            }
            return result;
        }

        /// <summary>
        /// 蓝牙经典传输视力表
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<bool> BLCVisionSend(decimal value)
        {
            if (_bluetoothLCService == null)
            {
                return false;
            }
            // The cast truncates toward zero. For example, 4.8 gives 48 minus 40, which is 8, and
            // 5.3 gives 13. One model receives this level as the last byte of a 13-byte frame. The
            // other receives it in a JSON command, such as {"cmd":"VisualChart","level":8}. Any
            // other model returns false.
            var level = (int)((value * 10) - 40);
            byte[]? command = null;

            switch (tPEDevice?.Model)
            {
                case "BAT-100":
                    command = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x05, 0x01, 0x00, 0x00, 0x00, (byte)level };
                    break;
                case "EV-16-03-01":
                    string message = @"{""cmd"":""VisualChart"",""level"":" + level + "}";
                    command = System.Text.Encoding.UTF8.GetBytes(message);
                    break;
            }

            if (command == null) return false;

            return await _bluetoothLCService.Write(command);
        }

        /// <summary>
        /// 蓝牙低功耗传输视力表
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<bool> BLEVisionSend(decimal value)
        {
            if (_bluetoothLEService == null)
            {
                return false;
            }
            string msg = "";

            // Only one model builds a message, and any other model returns false.
            // GetRandomDirection also updates lastDirection, which GetVision later reports. Its
            // value is inserted as decimal digits; for example, 97 appears as "97" in the dashed
            // hex text.
            if (tPEDevice?.Model == "K185")
            {
                // Converts the five-point score to the decimal scale through ScoreConversion, then to
                // hundredths. For example, 4.8 gives 0.6, then 60, which is sent as hex "3C". A
                // score missing from the table gives 0 and is sent as "00".
                int acuity = (int)(Vision.ScoreConversion.GetValueOrDefault(value, 0) * 100);
                msg = $"D5-00-{acuity.ToString("X2")}-FD-00-{GetRandomDirection()}-FF-00";
            }

            if (string.IsNullOrEmpty(msg))
            {
                return false;
            }
            byte[]? command = CommandHelper.ToBytes(msg);
            if (command == null)
            {
                return false;
            }

            return await _bluetoothLEService.Write(command);
        }
        #endregion


        #region 视标
        /// <summary>
        /// Picks among codes 96 to 99 and excludes the previous pick, so two consecutive picks
        /// always differ. The first call chooses from all four. Each call creates a new Random, and
        /// the choice is stored in lastDirection.
        /// </summary>
        int GetRandomDirection()
        {
            List<int> allDirections = new List<int> { 96, 97, 98, 99 };

            List<int> candidates = lastDirection != null
                ? allDirections.FindAll(d => d != lastDirection.Value)
                : allDirections;

            int index = new Random().Next(candidates.Count);
            int direction = candidates[index];

            lastDirection = direction;
            return direction;
        }
        #endregion

        /// <summary>
        /// 获取身高体重参数
        /// "HNH-318", "HW-700", "HWGRT-100", "SK-L08" "BYH08"
        /// </summary>
        public HeightWeight? GetHeightWeight(byte[] data)
        {
            string text = "";
            HeightWeight objHeightWeight = new HeightWeight();

            switch (tPEDevice?.Model)
            {
                case "HW-700":
                    if (data.Length != 14)
                    {
                        return null;
                    }
                    try
                    {
                        text = CommandHelper.ToASCII(data);
                        // The pattern requires the whole 14-character text: "W", four digits,
                        // "$H", four digits and "$R$". For example, "W0652$H1453$R$" gives weight
                        // "065.2", which is 65.2, and height "145.3", which is 145.3.
                        Regex regex = new Regex(@"^W(\d{4})\$[H](\d{4})\$[R]\$$");
                        var match = regex.Match(text);

                        if (match.Success)
                        {
                            string w = match.Groups[1].Value;
                            string h = match.Groups[2].Value;
                            objHeightWeight.Weight = ParseDecimal(w.Insert(3, "."));
                            objHeightWeight.Height = ParseDecimal(h.Insert(3, "."));
                            objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);
                            return objHeightWeight;
                        }
                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                case "HW-700-V2":
                case "HW-700-V3":
                    try
                    {
                        text = CommandHelper.ToASCII(data);
                        // HW-700 协议示例: $W01296$H1687$R$
                        Regex regex = new Regex(@"\$W(\d{5})\$H(\d{4})\$");
                        var match = regex.Match(text);

                        if (match.Success)
                        {
                            string w = match.Groups[1].Value;
                            string h = match.Groups[2].Value;

                            objHeightWeight.Weight = ParseDecimal(w.Insert(3, "."), 1);
                            objHeightWeight.Height = ParseDecimal(h.Insert(3, "."));
                            objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);
                            return objHeightWeight;
                        }
                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                case "HWGRT-100":
                    if (data.Length != 10)
                    {
                        return null;
                    }
                    try
                    {
                        // Each byte is one decimal digit. Height is d1×100 + d2×10 + d3 + d4/10;
                        // for example, bytes 1 to 4 of 1, 6, 5 and 3 give 165.3. Weight uses bytes
                        // 5 to 8 the same way.
                        objHeightWeight.Height = (data[1] * 100) + (data[2] * 10) + (decimal)data[3] + (decimal)data[4] / 10;
                        objHeightWeight.Weight = (data[5] * 100) + (data[6] * 10) + (decimal)data[7] + (decimal)data[8] / 10;
                        objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);

                        return objHeightWeight;
                    }
                    catch
                    {
                        return null;
                    }

                case "SK-L08":
                    if (data.Length != 61)
                    {
                        return null;
                    }
                    try
                    {
                        string dataText = CommandHelper.ToASCII(data);

                        // Each label must be followed by a number with a decimal point. A whole
                        // number with no dot does not match and leaves that value null, while BMI
                        // is still computed from whatever was found.
                        string heightPattern = @"Height:\s*(\d+\.\d+)";
                        string weightPattern = @"Weight:\s*(\d+\.\d+)";
                        decimal? height = null;
                        decimal? weight = null;

                        Match heightMatch = Regex.Match(dataText, heightPattern);
                        if (heightMatch.Success)
                        {
                            string heightValue = heightMatch.Groups[1].Value;
                            height = decimal.Parse(heightValue);
                        }

                        Match weightMatch = Regex.Match(dataText, weightPattern);
                        if (weightMatch.Success)
                        {
                            string weightValue = weightMatch.Groups[1].Value;
                            weight = decimal.Parse(weightValue);
                        }
                        objHeightWeight.Weight = weight;
                        objHeightWeight.Height = height;
                        objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);
                        return objHeightWeight;
                    }
                    catch
                    {
                        return null;
                    }
                case "HNH-318":
                    if (data.Length != 65)
                    {
                        return null;
                    }
                    try
                    {
                        string dataText = CommandHelper.ToASCII(data);

                        // The three labelled lines must appear in order with CRLF line breaks. The
                        // device's BMI is captured but not used; BMI is recomputed from weight and
                        // height. Unlike the other cases, an exception here returns the object
                        // instead of null.
                        string pattern = @"Height: (\d+\.\d+)\r\nWeight: (\d+\.\d+)\r\nBMI: (\d+\.\d+)";
                        Match match = Regex.Match(dataText, pattern);
                        if (match.Success)
                        {
                            objHeightWeight.Weight = ParseDecimal(match.Groups[2].Value);
                            objHeightWeight.Height = ParseDecimal(match.Groups[1].Value);
                            objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);

                            return objHeightWeight;
                        }
                        return null;
                    }
                    catch
                    {
                        return objHeightWeight;
                    }
                case "BYH08":
                    // A wrong length here returns an empty object rather than null.
                    if (data.Length != 50)
                    {
                        return objHeightWeight;
                    }
                    text = CommandHelper.ToASCII(data);
                    try
                    {
                        string dataText = CommandHelper.ToASCII(data);
                        //第3~7位是体重， 第8~12位是 身高
                        string w = dataText.Substring(2, 5);
                        string h = dataText.Substring(7, 5);
                        objHeightWeight.Weight = decimal.Parse(w) / 100;
                        objHeightWeight.Height = decimal.Parse(h) / 10;
                        objHeightWeight.BMI = CommandHelper.CalcBMI(objHeightWeight.Weight, objHeightWeight.Height);
                        return objHeightWeight;
                    }
                    catch
                    {
                        return null;
                    }

            }
            return null;
        }

        /// <summary>
        /// 正则提取数据项
        /// </summary>
        /// <param name="input"></param>
        /// <param name="itemName"></param>
        /// <returns></returns>
        internal static string? ExtractItemValue(string input, string itemName)
        {
            // 匹配格式 "itemName=xxx"，注意 @ 是数据分隔符，要排除在值中
            string pattern = $@"{itemName}=([^@\]]+)";
            // 说明：[^@\]]+ 表示匹配除 @ 和 ] 之外的任意字符，+ 表示一次或多次匹配

            Match match = Regex.Match(input, pattern);
            if (match.Success)
            {
                // Uses the first match only. Every "D" and "deg" is removed from the value, then
                // it is trimmed. For example, "L_Sphere=-1.25D@" gives "-1.25" and "L_Axis=90deg]"
                // gives "90". itemName is inserted into the pattern unescaped.
                return match.Groups[1].Value
                    .Replace("D", "")
                    .Replace("deg", "")
                    .Trim();
            }
            return null;  // 未找到
        }

        /// <summary>
        /// 提取数据值
        /// </summary>
        /// <param name="rowText"></param>
        /// <returns></returns>
        internal static string? ExtractRowValue(string rowText)
        {
            // Takes the part after the first "=" with all spaces removed; any further parts are
            // ignored. For example, "S = -1.25" gives "-1.25".
            string[] parts = CommandHelper.StringSplit(rowText, "=");
            if (parts.Length < 2)
            {
                return null;
            }
            return parts[1].Replace(" ", "");
        }

        /// <summary>
        /// 数据转为屈光参数
        /// </summary>
        internal static Refraction.EyeData? ParseEyeData(string s)
        {
            // 删除前2个字符
            string data = s.Substring(2);

            // 使用正则表达式按位置截取球镜、柱镜和轴位
            var match = Regex.Match(data, @"^(?<S>[+-]\d{2,3}\.\d{2})(?<C>[+-]\d{2,3}\.\d{2})(?<A>\d{3})$");

            // After the two-character OL or OR prefix, the whole remainder must match: a signed
            // sphere with 2 or 3 whole digits and 2 decimals, a signed cylinder in the same form,
            // then a 3-digit axis. For example, "-01.25-00.50090" gives -1.25, -0.50 and 90. Any
            // mismatch gives null.
            if (!match.Success)
            {
                return null;
            }

            // 解析球镜
            if (!decimal.TryParse(match.Groups["S"].Value, out decimal sphere))
            {
                return null;
            }

            // 解析柱镜
            if (!decimal.TryParse(match.Groups["C"].Value, out decimal cylinder))
            {
                return null;
            }

            // 解析轴位
            if (!int.TryParse(match.Groups["A"].Value, out int axis))
            {
                return null;
            }

            // 轴位约束在 0-180
            axis = Math.Max(0, Math.Min(180, axis));

            // 等效球镜
            var se = CommandHelper.CalcSE(sphere, cylinder);

            // Equivalent sphere is computed through CommandHelper.CalcSE from the parsed sphere
            // and cylinder, not read from the data.
            return new Refraction.EyeData
            {
                Sphere = sphere,
                Cylinder = cylinder,
                Axis = axis,
                EquivalentSphere = se,
            };
        }

        /// <summary>
        /// 解析脊柱侧弯角度和方向
        /// </summary>
        internal static Scoliosis.ATRData? ParseATRData(byte[] data, int startIndex)
        {
            // Both bytes of the pair must lie inside the array. For example, with length 60,
            // startIndex 58 passes because 59 < 60, while startIndex 60 gives null. Values are
            // unsigned bytes from 0 to 255.
            if (data == null || startIndex + 1 >= data.Length)
            {
                return null;
            }

            return new Scoliosis.ATRData
            {
                ATR = data[startIndex],
                Direction = data[startIndex + 1]
            };
        }

        /// <summary>
        /// 屈光数据
        /// </summary>
        public class Refraction
        {
            /// <summary>
            /// A null eye means no data was parsed for that eye. Some parsers return a Refraction
            /// with every member null for unreadable content, so callers must check each member and
            /// not only the object.
            /// </summary>
            public EyeData? LeftEye { get; set; }
            public EyeData? RightEye { get; set; }
            public int? PupillaryDistance { get; set; }

            public class EyeData
            {
                public decimal? Sphere { get; set; }
                public decimal? Cylinder { get; set; }
                public int? Axis { get; set; }
                public decimal? EquivalentSphere { get; set; }
                /// <summary>
                /// Set only by the parser that reads "L" and "R" radius items after the matching
                /// refraction item.
                /// </summary>
                public decimal? CornealCurvatureRadius { get; set; }
                public decimal? AxialLength { get; set; }
            }
        }

        /// <summary>
        /// 肺活量数据
        /// </summary>
        public class VitalCapacity
        {
            public int? VC { get; set; }
        }

        /// <summary>
        /// 脊柱侧弯数据
        /// </summary>
        public class Scoliosis
        {
            public class ATRData
            {
                public int? ATR { get; set; }
                public int? Direction { get; set; }
            }
        }

        /// <summary>
        /// 血压数据
        /// </summary>
        public class BloodPressure
        {
            public int? Systolic { get; set; }
            public int? Diastolic { get; set; }
            public int? HeartRate { get; set; }
        }

        /// <summary>
        /// 视力数据
        /// </summary>
        public class Vision
        {
            /// <summary>
            /// Uses the same numbering for both chart models: 1 up, 2 down, 3 left and 4 right, or
            /// null when the direction is unknown.
            /// </summary>
            public int? Direction { get; set; }

            /// <summary>
            /// Maps five-point scores from 3.7 to 5.3, in steps of 0.1, to decimal-scale values.
            /// Decimal keys compare by numeric value, so 4.80 finds the 4.8 entry, while a value
            /// between entries, such as 4.85, finds nothing.
            /// </summary>
            public static Dictionary<decimal, decimal> ScoreConversion = new Dictionary<decimal, decimal>
            {
                { 3.7m, 0.05m },
                { 3.8m, 0.06m },
                { 3.9m, 0.08m },
                { 4.0m, 0.1m },
                { 4.1m, 0.12m },
                { 4.2m, 0.15m },
                { 4.3m, 0.2m },
                { 4.4m, 0.25m },
                { 4.5m, 0.3m },
                { 4.6m, 0.4m },
                { 4.7m, 0.5m },
                { 4.8m, 0.6m },
                { 4.9m, 0.8m },
                { 5.0m, 1.0m },
                { 5.1m, 1.2m },
                { 5.2m, 1.5m },
                { 5.3m, 2.0m }
            };
        }

        /// <summary>
        /// 身高体重数据
        /// </summary>
        public class HeightWeight
        {
            public decimal? Height { get; set; }
            public decimal? Weight { get; set; }
            /// <summary>
            /// Computed by CommandHelper.CalcBMI from the parsed weight and height, never read from
            /// a device frame.
            /// </summary>
            public decimal? BMI { get; set; }
        }

    }
}
