/*
 * Shows a camera scan page as a modal and returns its scanned text. It returns an empty string
 * when a scan is already open, when camera permission is refused, or when no window has a page. A
 * static flag blocks a second call until the first one finishes.
 */
using CommunityToolkit.Maui.Alerts;

namespace sysaRen.Mobile.Maui;

/// <summary>
/// 单例模式确保页面只被打开一次，防止用户重复触发
/// 使用/开关
/// </summary>
public class ScanCodePopup
{
    private static bool _isPopupOpen;

    /// <summary>
    /// 扫码页面弹窗
    /// </summary>
    public static async Task<string> PopupScan()
    {
        if (_isPopupOpen)
            return "";//已打开

        // Set before the awaited permission check, so a repeated tap during the permission prompt
        // is also rejected.
        _isPopupOpen = true;

        // 检查扫码权限
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        // 如果权限被拒绝，尝试重新请求
        if (status != PermissionStatus.Granted)
        {
            // 如果尚未请求权限或请求失败，立即请求权限
            status = await Permissions.RequestAsync<Permissions.Camera>();
        }

        // 如果权限仍然被拒绝，显示提示
        if (status != PermissionStatus.Granted)
        {
            _isPopupOpen = false;
            await Toast.Make("请授予摄像头访问权限！").Show();
            return "";
        }

        // The modal is pushed onto the first window that has a page.
        var page = Application.Current?.Windows.FirstOrDefault(w => w.Page != null)?.Page;

        if (page == null)
        {
            _isPopupOpen = false;
            return "";
        }
        //打开页面
        var scanPage = new ScanPage();
        //展示页面：先取结果任务，推入时即可识别的条码才不会丢失
        var show = scanPage.ShowAsync();
        await page.Navigation.PushModalAsync(scanPage, false);
        var result= await show;
        // Cleared only after the scan page's result arrives, so the page cannot be opened twice.
        _isPopupOpen= false;
        return result;
    }
}
