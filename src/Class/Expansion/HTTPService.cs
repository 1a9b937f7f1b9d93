using CommunityToolkit.Maui.Alerts;
using static sysaRen.Mobile.Class.Entity.Struct;
namespace sysaRen.Mobile.Class.Expansion
{
    /// <summary>
    /// HTTP 设备通讯服务（伟伦 VS100：按保存的访问地址读取设备导出的 CSV 数据）
    /// </summary>
    public class HTTPService
    {
        #region 接口和对象
        /// <summary>
        /// HTTP 请求对象（所有实例共用）
        /// </summary>
        private static readonly HttpClient tHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// 设备信息，Config 为访问地址
        /// </summary>
        private PEDevice? tPEDevice { get; set; }
        #endregion
        #region 构造方法
        public HTTPService(PEDevice? peDevice)
        {
            tPEDevice = peDevice;
        }
        #endregion
        #region 读取数据
        /// <summary>
        /// 读取设备数据：返回 CSV 文本（首行表头，次行数据，行分隔为 Environment.NewLine），失败返回空字符串
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetData()
        {
            string address = GetAddress();
            if (string.IsNullOrEmpty(address))
            {
                return "";
            }
            try
            {
                using var response = await tHttpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    await Toast.Make("设备数据获取失败！" + (int)response.StatusCode).Show();
                    return "";
                }
                // The charset of the response is honoured; without one the text is read as UTF-8.
                string text = await response.Content.ReadAsStringAsync();
                // The parser splits rows on Environment.NewLine, so CRLF or CR rows from the device
                // are brought to that form and no "\r" stays on the last column.
                return text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", Environment.NewLine);
            }
            catch (Exception ex)
            {
                await Toast.Make("设备数据获取失败！" + Environment.NewLine + ex.Message).Show();
                return "";
            }
        }
        /// <summary>
        /// 访问地址：取 Config 的第一行，未写协议时按 http 处理
        /// </summary>
        private string GetAddress()
        {
            string? address = tPEDevice?.Config?
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .FirstOrDefault();
            if (string.IsNullOrEmpty(address))
            {
                return "";
            }
            if (!address.Contains("://"))
            {
                address = "http://" + address;
            }
            return address;
        }
        #endregion
        public class ConnDevice
        {
            /// <summary>
            /// HTTP 访问地址
            /// </summary>
            public string Address { get; set; } = "";
        }
    }
}
