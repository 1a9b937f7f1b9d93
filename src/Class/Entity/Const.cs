/*
 * Holds app-wide settings and caches, a catalog of supported measuring and printing devices, a
 * label print template and tooth chart templates, plus plain data shapes for device messages and
 * for one person's guide code. Const exposes everything statically. The Cache properties and the
 * two vision collections are shared mutable state. PE_Devices, Tpl_TSPL, PE_Tooths and
 * PE_ToothPositions build a brand-new object on every read. DeviceData only nests message classes
 * for each device model, and GuideCode derives one combined grade, major and class string from its
 * own fields.
 */
using sysaRen.Mobile.Class.Helper;
using static sysaRen.Mobile.Class.Entity.Struct;
using System;
using System.Collections.Generic;
using System.Text;

namespace sysaRen.Mobile.Class.Entity;

/// <summary>
/// Settable static properties are process-wide, so a value written from one place is what every
/// other reader sees until it is written again; nothing in this class resets them.
/// </summary>
public class Const
{
    /// <summary>
    /// 强制升级软件版本
    /// </summary>
    public static bool CacheIsSoftUpgrade { get; set; } = false;

    /// <summary>
    /// The default list holds a single entry; because the list object itself is shared, Add or
    /// Remove on it changes it for every reader without going through the setter.
    /// </summary>
    public static List<string> Cache_SWCheckItems { get; set; } = ["腰围"];

    /// <summary>
    /// Starts at 0 and is stored exactly as assigned; no range check or wrapping to 0–359 happens
    /// here.
    /// </summary>
    public static int CacheColorTestImageAngle { get; set; } = 0;

    /// <summary>
    /// Index缓存的数据时间
    /// </summary>
    public static DateTime CacheIndexDataTime { get; set; }

    /// <summary>
    /// Null until assigned, while CacheIndexDataTime starts as DateTime.MinValue, so an untouched
    /// cache carries the earliest possible timestamp rather than a recent one.
    /// </summary>
    public static IndexData CacheIndexData { get; set; }

    /// <summary>
    /// 用户协议
    /// </summary>
    public static string Web_Agreement { get; } = @"https://www.school-health.example/docs/agreement.html";

    /// <summary>
    /// 隐私政策
    /// </summary>
    public static string Web_Privacy { get; } = @"https://www.school-health.example/docs/privacy.html";

    /// <summary>
    /// Get-only with an initializer, so the value is fixed when the type is first used and cannot
    /// be replaced at run time.
    /// </summary>
    public static string App_Store { get; } = @"https://apps.apple.com/cn/app/school-health/id0000000000";


    /// <summary>
    /// A public field that is not readonly, so both the array reference and its elements can be
    /// reassigned by any code. Decimal equality ignores trailing zeros, so a Contains check with 3m
    /// or 3.00m matches 3.0m. Entries 3.3 to 3.9 and 9 are also keys of PE_Visions; -1, 0, 3.0 to
    /// 3.2 and 5.4 to 5.6 are not.
    /// </summary>
    public static decimal[] PE_SkipVisions = new decimal[] { -1, 0, 9, 3.0m, 3.1m, 3.2m, 3.3m, 3.4m, 3.5m, 3.6m, 3.7m, 3.8m, 3.9m, 5.4m, 5.5m, 5.6m }; //跳过和缺失的数据

    /// <summary>
    /// Maps each value from 3.3 to 5.3 in steps of 0.1 to its one-decimal text, and 9 to "缺失",
    /// giving 22 keys in all. The collection initializer calls Add, so a repeated key would throw
    /// during type initialization and make every Const member unusable. Because decimal keys
    /// compare by value, TryGetValue(4m) finds the 4.0m entry and returns "4.0".
    /// </summary>
    public static Dictionary<decimal, string> PE_Visions = new()
    {
        {3.3m,"3.3" },
        {3.4m,"3.4" },
        {3.5m,"3.5" },
        {3.6m,"3.6" },
        {3.7m,"3.7" },
        {3.8m,"3.8" },
        {3.9m,"3.9" },
        {4.0m,"4.0" },
        {4.1m,"4.1" },
        {4.2m,"4.2" },
        {4.3m,"4.3" },
        {4.4m,"4.4" },
        {4.5m,"4.5" },
        {4.6m,"4.6" },
        {4.7m,"4.7" },
        {4.8m,"4.8" },
        {4.9m,"4.9" },
        {5.0m,"5.0" },
        {5.1m,"5.1" },
        {5.2m,"5.2" },
        {5.3m,"5.3" },
        {9,"缺失" },
    };

    /// <summary>
    /// PE专用设备清单
    /// </summary>
    public static List<PEDevice> PE_Devices
    {
        // Builds a fresh list on each read, so callers may sort or filter their copy freely, but
        // changes are not seen by the next read. Most GUIDs are 16-bit Bluetooth IDs in the base
        // form 0000xxxx-0000-1000-8000-00805f9b34fb. One ffe1 characteristic string is written in
        // upper-case hex, so only a case-insensitive comparison or Guid parsing treats it as equal
        // to the others.
        get
        {
            // Framing fields follow three patterns: PacketMode 1 pairs a header with a fixed
            // PacketLength, mode 2 pairs a header with a footer, and mode 3 adds PacketContain to
            // a header and footer. These byte strings are hyphen-separated hex, the format
            // BitConverter.ToString produces. Entries without IsPacket set none of them. HTTP and
            // UDP entries carry no GUIDs, and the BLC entry has only a service GUID and Android
            // alone. Many entries share one GUID pair, so only Type, Brand and Model together tell
            // entries apart.
            return new()
            {
                //身高体重
                new() { Type = "身高体重仪", Brand = "乐佳", Model = "HW-700", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb" },
                new() { Type = "身高体重仪", Brand = "乐佳", Model = "HW-700-V2", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ff00-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ff01-0000-1000-8000-00805f9b34fb", IsPacket = true, PacketMode = 2, PacketHeader = "4C-4A", PacketFooter = "59-24"},
                new() { Type = "身高体重仪", Brand = "乐佳", Model = "HW-700-V3", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb", IsPacket = true, PacketMode = 2, PacketHeader = "4C-4A", PacketFooter = "59-24"},
                new() { Type = "身高体重仪", Brand = "格利特", Model = "HWGRT-100", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb" },
                new() { Type = "身高体重仪", Brand = "欧姆龙", Model = "SK-L08", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb", IsPacket = true, PacketMode = 1, PacketLength = 61, PacketHeader = "61-6C-6C" },
                new() { Type = "身高体重仪", Brand = "贝雅", Model = "BYH08", ConnectionMode = "BLE",  Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb", IsPacket = true, PacketMode = 1, PacketLength = 50, PacketHeader = "02-40"},

                //血压
                new() { Type = "血压计", Brand = "瑞光康泰", Model = "RBP", ConnectionMode = "BLE",  Platforms = "Android,iOS", GenericServiceGuid = "0000fff0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000fff1-0000-1000-8000-00805f9b34fb" },
                new() { Type = "血压计", Brand = "鱼跃", Model = "YE900", ConnectionMode = "BLE", Platforms = "Android,iOS", GenericServiceGuid = "00001810-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "00002a35-0000-1000-8000-00805f9b34fb" },
                new() { Type = "血压计", Brand = "京东京造", Model = "CP-S226", ConnectionMode = "BLE", BleTransport = true, Platforms = "Android,iOS", GenericServiceGuid = "0000fff0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000fff6-0000-1000-8000-00805f9b34fb" },


                //肺活量
                new() { Type = "肺活量仪", Brand = "飞旭云", Model = "E600-FH", ConnectionMode = "BLE", Platforms = "Android,iOS", GenericServiceGuid = "0000ffb0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffb2-0000-1000-8000-00805f9b34fb" },

                //视力表
                new() { Type = "视力表", Brand = "益视优", Model = "K185", Platforms = "Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb" },
                new() { Type = "视力表", Brand = "爱唯视", Model = "EV-16-03-01", Platforms = "Android", ConnectionMode = "BLC", GenericServiceGuid = "00001101-0000-1000-8000-00805f9b34fb" },

                //验光仪
                new() { Type = "验光仪", Brand = "美沃", Model = "V100" ,ConnectionMode="BLE",Platforms = "Android,iOS" ,IsPacket = true, PacketMode = 2,PacketHeader = "7B",PacketFooter = "7D", GenericServiceGuid = "00000001-1e3c-fad4-74e2-97a033f1bfaa", CharacteristicGuid = "00000002-1e3c-fad4-74e2-97a033f1bfaa"},
                new() { Type = "验光仪", Brand = "安视康", Model = "Columba300" ,ConnectionMode="BLE",Platforms = "Android,iOS",IsPacket = true, PacketMode = 2,PacketHeader = "7B",PacketFooter = "7D", GenericServiceGuid = "00000001-1e3c-fad4-74e2-97a033f1bfaa", CharacteristicGuid = "00000002-1e3c-fad4-74e2-97a033f1bfaa"},
                new() { Type = "验光仪", Brand = "伟伦", Model = "VS100" ,ConnectionMode="HTTP",Platforms = "Android,iOS"},
                new() { Type = "验光仪", Brand = "万灵帮桥", Model = "SL-100" ,ConnectionMode="BLE",Platforms = "Android,iOS", IsPacket = true,PacketMode = 2,PacketHeader = "0A-0A",PacketFooter = "0A-0A", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805F9B34FB" },
                new() { Type = "验光仪", Brand = "佳视盈", Model = "VS550" ,ConnectionMode="BLE",Platforms = "Android,iOS",GenericServiceGuid = "00001813-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "00002a06-0000-1000-8000-00805f9b34fb" , IsPacket = true,PacketMode = 2,PacketHeader = "40-30-30-5B-53-54-41-52-54",PacketFooter = "5B-45-4E-44-5D"},
                new() { Type = "验光仪", Brand = "微视", Model = "WSRMK-8000", Platforms = "Android,iOS", ConnectionMode = "UDP" },
                new() { Type = "验光仪", Brand = "巨目", Model = "ARK-1" ,ConnectionMode="BLE" ,Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 1,PacketLength = 127,PacketHeader = "02"},
                new() { Type = "验光仪", Brand = "巨目", Model = "AR-1" ,ConnectionMode="BLE",Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 3,PacketHeader = "52",PacketFooter = "0A",PacketContain="50-44-3D"},
                new() { Type = "验光仪", Brand = "拓普康", Model = "KR/RM-800" ,ConnectionMode="BLE"  ,Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 1, PacketLength = 429,PacketHeader = "40-0D"},
                new() { Type = "验光仪", Brand = "尼德克", Model = "ARK-1-BT578" ,ConnectionMode="BLE" ,Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 1,PacketLength = 157,PacketHeader = "01-44-52-4D"},
                new() { Type = "验光仪", Brand = "尼德克", Model = "ARK-1-BT580" ,ConnectionMode="BLE" ,Platforms = "Android,iOS", GenericServiceGuid = "0000fff0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000fff6-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 1,PacketLength = 157,PacketHeader = "01-44-52-4D"},
                new() { Type = "验光仪", Brand = "法里奥", Model = "FKR-710" ,ConnectionMode="BLE" ,Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 2,PacketHeader = "23-21-3C",PacketFooter = "23-21-3E"},
                new() { Type = "验光仪", Brand = "法里奥", Model = "FKR-8900" ,ConnectionMode="BLE",Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 2,PacketHeader = "3C",PacketFooter = "3E"},
                new() { Type = "验光仪", Brand = "新缘", Model = "FA-6500", ConnectionMode="BLE",Platforms = "Android,iOS", GenericServiceGuid = "0000ffe0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000ffe1-0000-1000-8000-00805f9b34fb",IsPacket = true, PacketMode = 2,PacketHeader = "20-0D-52",PacketFooter = "0D-0A"},

                //脊柱侧弯
                new() { Type = "脊柱侧弯电子测量仪", Brand = "健升", Model = "ATR-2", ConnectionMode = "BLE", Platforms = "Android,iOS", GenericServiceGuid = "0000fff0-0000-1000-8000-00805f9b34fb", CharacteristicGuid = "0000fff1-0000-1000-8000-00805f9b34fb", IsPacket = true, PacketMode = 1, PacketLength = 82, PacketHeader = "F0-F0-F0" },

                //电子软尺
                new PEDevice { Type = "电子软尺", Brand = "GemRed", Model="通用",   ConnectionMode = "BLE", Platforms = "Android,iOS", GenericServiceGuid = "0783b03e-8535-b5a0-7140-a304d2495cb7", CharacteristicGuid = "0783b03e-8535-b5a0-7140-a304d2495cb8" },
                new PEDevice { Type = "打印机",Brand = "打印机", Model ="ESC指令", Platforms="Android,iOS", ConnectionMode = "BLE", GenericServiceGuid = "49535343-fe7d-4ae5-8fa9-9fafd205e455", CharacteristicGuid = "49535343-8841-43f4-a8d4-ecbe34729bb3" },
                new PEDevice { Type = "打印机",Brand = "打印机", Model ="TSPL指令", Platforms="Android,iOS", ConnectionMode = "BLE", GenericServiceGuid ="49535343-fe7d-4ae5-8fa9-9fafd205e455", CharacteristicGuid ="49535343-8841-43f4-a8d4-ecbe34729bb3" },
            };
        }
    }


    /// <summary>
    /// Returns a TSPL label script whose {{...}} placeholders stay as literal text; this getter
    /// performs no substitution and rebuilds the string on each read.
    /// </summary>
    public static string Tpl_TSPL
    {
        get
        {
            StringBuilder tpl_tspl = new StringBuilder();
            tpl_tspl.AppendLine("SIZE 50 mm, 30 mm"); //标签尺寸50*30毫米
            // AppendLine("\n") writes the "\n" itself plus Environment.NewLine, so where the
            // newline is "\n" each command is followed by three newline characters, for example
            // "DIRECTION 0,0\n\n\n".
            tpl_tspl.AppendLine("\n");
            tpl_tspl.AppendLine("DIRECTION 0,0"); //打印方向
            tpl_tspl.AppendLine("\n");
            // CLS clears the image buffer, so it has to stay after SIZE and DIRECTION and before
            // the BARCODE and TEXT commands that draw into that buffer.
            tpl_tspl.AppendLine("CLS");
            tpl_tspl.AppendLine("\n");
            // Draws a Code 128 barcode at x 20, y 15, 100 dots high, with no human-readable line
            // and no rotation, using 3 and 2 as the narrow and wide bar widths. Its bottom edge is
            // at 15 + 100 = 115, just above the text at y 120.
            tpl_tspl.AppendLine("BARCODE 20,15,\"128\",100,0,0,3,2,\"{{Code}}\"");
            tpl_tspl.AppendLine("\n");
            // Prints the code as text in built-in font "2", since the barcode line above is drawn
            // without readable digits.
            tpl_tspl.AppendLine("TEXT 20,120,\"2\",0,1,1, \"{{Code}}\"");
            tpl_tspl.AppendLine("\n");
            // The three lines with Chinese placeholders use the TSS24.BF2 font and step down 30
            // dots each, to y 150, 180 and 210. Substituted values sit inside TSPL double quotes,
            // so they must not contain a double quote themselves.
            tpl_tspl.AppendLine("TEXT 20,150,\"TSS24.BF2\",0,1,1, \"{{姓名}} / {{性别}}\"");
            tpl_tspl.AppendLine("\n");
            tpl_tspl.AppendLine("TEXT 20,180,\"TSS24.BF2\",0,1,1, \"{{学校}}\"");
            tpl_tspl.AppendLine("\n");
            // The placeholder name itself contains slashes; GuideCode.Ex_GradeMajorClass builds
            // text in the same grade, major, class order with " / " between the parts.
            tpl_tspl.AppendLine("TEXT 20,210,\"TSS24.BF2\",0,1,1, \"{{年级/专业/班级}}\"");
            tpl_tspl.AppendLine("\n");
            // PRINT 1,1 asks for one set of one copy and is the only command not followed by the
            // extra "\n" line.
            tpl_tspl.AppendLine("PRINT 1,1");
            return tpl_tspl.ToString();
        }
    }


    /// <summary>
    /// 获取PE牙齿状态字典
    /// </summary>
    public static List<PETooth> PE_Tooths
    {
        // Parses the embedded JSON on every read, so each caller gets its own two-group list whose
        // State and Description values it can change without affecting later reads.
        get
        {
            // A verbatim string, so each doubled quote is one quote character in the JSON, and
            // edits must keep that doubling. The "乳牙" group has 32 items with empty State. Its
            // Description is "无" for 14 to 11, 21 to 25, 45 to 41 and 31 to 35, and empty for 18
            // to 15, 26 to 28, 48 to 46 and 36 to 38. The "恒牙" group lists the same 32 SN values
            // with "无" throughout.
            string str = @"
[
    {
        ""Type"":""乳牙"",
        ""Items"":[
        {
        ""SN"": 18,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 17,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 16,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 15,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 14,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 13,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 12,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 11,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 21,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 22,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 23,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 24,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 25,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 26,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 27,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 28,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 48,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 47,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 46,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 45,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 44,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 43,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 42,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 41,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 31,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 32,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 33,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 34,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 35,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 36,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 37,
        ""State"": """",
        ""Description"": """"
        },
        {
        ""SN"": 38,
        ""State"": """",
        ""Description"": """"
        }
        ]
    },
    {
        ""Type"":""恒牙"",
        ""Items"":[
        {
        ""SN"": 18,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 17,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 16,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 15,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 14,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 13,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 12,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 11,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 21,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 22,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 23,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 24,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 25,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 26,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 27,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 28,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 48,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 47,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 46,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 45,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 44,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 43,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 42,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 41,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 31,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 32,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 33,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 34,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 35,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 36,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 37,
        ""State"": """",
        ""Description"": ""无""
        },
        {
        ""SN"": 38,
        ""State"": """",
        ""Description"": ""无""
        }
        ]
    }
]
";
            // Items in both groups run 18–11, 21–28, 48–41, 31–38, whereas PE_ToothPositions puts
            // the 31–38 row before the 48–41 row. Matching the two by list index would therefore
            // pair different teeth; their SN values line up one to one.
            return JsonHelper.Deserialize<List<PETooth>>(str);
        }
    }

    /// <summary>
    /// 获取牙齿位置编号
    /// </summary>
    public static List<int[]> PE_ToothPositions
    {
        // Returns four new eight-element arrays on each read, so changing one does not alter later
        // results.
        get 
        {
            // Rows run 18 down to 11, 21 up to 28, 31 up to 38, then 48 down to 41. Together they
            // hold all 32 SN values used in PE_Tooths, each exactly once.
            return new List<int[]>
            {
                new[]{ 18,17,16,15,14,13,12,11 }
                ,new[]{ 21,22,23,24,25,26,27,28 }
                ,new[]{ 31,32,33,34,35,36,37,38 }
                ,new[]{ 48,47,46,45,44,43,42,41 }
            };
        }
    }
}

/// <summary>
/// 设备返回数据集合
/// </summary>
public class DeviceData
{
    /// <summary>
    /// Holds no state; the class only groups the nested message types, one set for each device
    /// model.
    /// </summary>
    public DeviceData() { }

    //美沃
    public class MeiWoV100
    {
        public MeiWoV100() { }
        /// <summary>
        /// Incoming message shape: msg text plus the string lists OS, OD and BINO. The lists have
        /// no initializer, so they are null until assigned.
        /// </summary>
        public class Receive
        {
            public string msg { get; set; }
            public List<string> OS { get; set; } 
            public List<string> OD { get; set; } 
            public List<string> BINO { get; set; } 
        }

        /// <summary>
        /// Outgoing shapes: a CMD&lt;T&gt; envelope wraps a body of type BodySearch or BodyStu. For
        /// example, a CMD&lt;BodySearch&gt; carries cmd text and a body whose pid is filled.
        /// </summary>
        public class Send
        {
            public Send() { }

            //命令壳
            public class CMD<T>
            {
                /// <summary>
                /// Starts as an empty string, so a new envelope never holds a null cmd unless one
                /// is assigned; body has no default and stays null until set.
                /// </summary>
                public string cmd { get; set; } = "";
                public T body { get; set; }
            }

            //搜索数据
            public class BodySearch
            {
                /// <summary>
                /// pid starts empty rather than null, the same default BodyStu gives its own pid.
                /// </summary>
                public string pid { get; set; } = "";
            }

            //验光数据
            public class BodyStu
            {
                public string pid { get; set; } = "";
                /// <summary>
                /// glass is text and defaults to "1"; every other BodyStu field except pid starts
                /// null.
                /// </summary>
                public string glass { get; set; } = "1";
                public string firstname { get; set; }
                public string lastname { get; set; }
                public string sex { get; set; }
                public string birthday { get; set; }
                /// <summary>
                /// The three report fields are plain strings, so any structured report has to be
                /// turned into text before it is stored here.
                /// </summary>
                public string reportOD { get; set; }
                public string reportOS { get; set; }
                public string reportBino { get; set; }
                public string diagnosed { get; set; }
                public string uploadToServer { get; set; }
            }

        }
    }

    public class Columba300
    {
        public Columba300() { }
        /// <summary>
        /// Flat record of one person's identity and per-eye results; every measurement is kept as a
        /// string, so numeric parsing and validation are left to the code that reads it.
        /// </summary>
        public class Receive
        {
            //学生数据
            public string number { get; set; }
            public string name { get; set; }
            public string sex { get; set; }
            public string birthdate { get; set; }
            public string phone { get; set; }
            public string usrname { get; set; }
            public string password { get; set; }
            public string equipment { get; set; }
            public string testdate { get; set; }
            public string pupilDistance { get; set; }

            /// <summary>
            /// Left-eye values, mirrored one for one by the right-eye group below.
            /// </summary>
            public string leftSph { get; set; }
            public string leftCyl { get; set; }
            public string leftAx { get; set; }
            public string leftSe { get; set; }
            public string leftPd { get; set; }
            /// <summary>
            /// Nullable, so an absent value stays null and stays distinct from false.
            /// </summary>
            public bool? LeftPtosis { get; set; }
            public string leftHs { get; set; }
            public string leftVs { get; set; }

            public string rightSph { get; set; }
            public string rightCyl { get; set; }
            public string rightAx { get; set; }
            public string rightSe { get; set; }
            public string rightPd { get; set; }
            public bool? rightPtosis { get; set; }
            public string rightHs { get; set; }
            public string rightVs { get; set; }

        }
    }

    public class WSRMK8000
    {
        public WSRMK8000() { }
        public class Receive
        {
            /// <summary>
            /// Seven string fields: three with matching left_ and right_ names for each eye, plus
            /// one pd value; none is parsed here.
            /// </summary>
            public string left_a_avg { get; set; }
            public string left_c_avg { get; set; }
            public string left_s_avg { get; set; }
            public string pd { get; set; }
            public string right_a_avg { get; set; }
            public string right_c_avg { get; set; }
            public string right_s_avg { get; set; }
        }
    }
    /// <summary>
    /// Message shapes for this model: Receive and Send.NewSubject each carry a func name with its
    /// payload held as a string.
    /// </summary>
    public class ManyLinksSL100
    {
        public ManyLinksSL100() { }

        //接收
        public class Receive
        {
            public string func { get; set; }

            /// <summary>
            /// data is plain text, and no Receive property has the nested Data type, so reaching
            /// Items takes a separate parse of that text.
            /// </summary>
            public string data { get; set; }

            public class Data
            {
                /// <summary>
                /// Items has no initializer and is null until set.
                /// </summary>
                public List<Item> Items { get; set; }
                public class Item
                {
                    /// <summary>
                    /// PD and the two axis values are nullable integers, while the per-eye pupil,
                    /// SE, DS and DC values are strings.
                    /// </summary>
                    public int? PD { get; set; }

                    public string LPupil { get; set; }

                    public string LSE { get; set; }
                    public string LDS { get; set; }
                    public string LDC { get; set; }
                    public int? LAxis { get; set; }
                    public string RPupil { get; set; }
                    public string RSE { get; set; }
                    public string RDS { get; set; }
                    public string RDC { get; set; }
                    public int? RAxis { get; set; }
                }
            }
        }

        //发送
        public class Send
        {
            public Send() { }

            public class NewSubject
            {
                /// <summary>
                /// func starts empty; data has no default and starts null.
                /// </summary>
                public string func { get; set; } = "";

                public string data { get; set; }
            }


            public class Reply
            {
                /// <summary>
                /// Single-field reply shape; stat holds text, and no fixed set of values is defined
                /// here.
                /// </summary>
                public string stat { get; set; }
            }

        }

    }

    public class EyesWS
    {
        public EyesWS() { }

        public class Receive
        {
            /// <summary>
            /// index and showMultipleLine are nullable, so a missing value stays null; level is a
            /// plain int and reads 0 when never set.
            /// </summary>
            public int? index { get; set; }

            public int? showMultipleLine { get; set; }

            public string direction { get; set; }

            public int level { get; set; }
        }
    }
}


/// <summary>
/// Most strings start empty, but Major starts null and Class and Age are nullable ints. This is why
/// Ex_GradeMajorClass tests Major with IsNullOrEmpty and Class with HasValue.
/// </summary>
public class GuideCode
{
    /// <summary>
    /// 二维码
    /// </summary>
    public string Code { get; set; } = "";

    public string Name { get; set; } = "";

    public string IDNumber { get; set; } = "";

    public string Gender { get; set; } = "";

    public string School { get; set; } = "";

    public string Grade { get; set; } = "";

    public string Major { get; set; }

    /// <summary>
    /// Nullable, so 0 remains a real value distinct from "not set".
    /// </summary>
    public int? Class { get; set; }

    public int? Age { get; set; }

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public string[] PEItems { get; set; } = [];

    /// <summary>
    /// Grade is always the first segment, with Major and then Class appended after " / "
    /// separators. For example, Grade "高一" with Major "" and Class 3 gives "高一 / 3班", and Grade
    /// "高一" with Major "计算机" and Class null gives "高一 / 计算机".
    /// </summary>
    public string Ex_GradeMajorClass
    {
        get 
        {
            // If Grade is empty, the result starts with the separator, as in " / 计算机". If Grade is
            // null and neither Major nor Class is set, null is returned.
            string value = Grade;
            //专业如果不为空,则再次拼接
            if (!string.IsNullOrEmpty(Major))
            {
                value += $" / {Major}";
            }
            // The class segment is appended only when Class is set.
            if (Class.HasValue)
            {
                // Interpolating an int? that has a value writes the number, so Class 12 adds " /
                // 12班".
                value += $" / {Class}班";
            }
            return value;
        }
    }

}
