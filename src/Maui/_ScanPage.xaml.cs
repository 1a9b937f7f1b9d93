/*
 * A modal camera page that scans for Code128 or QR codes and hands back the decoded text through a
 * task. A caller gets that task from ShowAsync, and ClosePage completes it once, either with a
 * barcode from OnDetected_Code or with an empty string from the close button. It then turns the
 * camera off and pops the page. The camera settings and the detection handler are set again on
 * each appearing and removed on disappearing. When more than one code is in view, the page
 * switches to aim mode instead of choosing one.
 */
using BarcodeScanning;
using sysaRen.Mobile.Class.Helper;
using Timer = System.Timers.Timer;

namespace sysaRen.Mobile.Maui;

public partial class _ScanPage : ContentPage
{
	/// <summary>
	/// Set by ClosePage and never cleared, so any detection or close click after the first close
	/// does nothing.
	/// </summary>
	private bool _isClosing;
	private TaskCompletionSource<string>? _tcs;

	public string CameraSwitchIcon => DeviceInfo.Platform == DevicePlatform.iOS ? "camera_switch.png" : "camera_switch.svg";
	public string CameraTorchIcon => DeviceInfo.Platform == DevicePlatform.iOS ? "camera_torch.png" : "camera_torch.svg";
	public string CameraCloseIcon => DeviceInfo.Platform == DevicePlatform.iOS ? "camera_close.png" : "camera_close.svg";

	private bool _closeButtonIsEnabled;
	public bool CloseButtonIsEnabled
	{
		get => _closeButtonIsEnabled;
		set
		{
			if (_closeButtonIsEnabled != value)
			{
				_closeButtonIsEnabled = value;
				OnPropertyChanged();
			}
		}
	}

    public _ScanPage()
	{
		InitializeComponent();
		BindingContext = this;

		// The close button binds to CloseButtonIsEnabled and can only be used 1.2 seconds after
		// the page is created.
		Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(1200), () => CloseButtonIsEnabled = true);
	}

    protected override void OnAppearing()
	{
		base.OnAppearing();
		Camera.CaptureQuality = CaptureQuality.Lowest;
		Camera.ForceInverted = false;
		Camera.AimMode = false;
		Camera.ViewfinderMode = true;
		Camera.TapToFocusEnabled = true;
		Camera.VibrationOnDetected = false;
		Camera.PoolingInterval = 500;
		Camera.BarcodeSymbologies = BarcodeFormats.Code128 | BarcodeFormats.QRCode;

		Camera.TorchOn = ConfigFileHelper.gQuickSetup.IsAutoOpenTorch;
		Camera.CameraFacing = ConfigFileHelper.gQuickSetup.IsCameraFront ? CameraFacing.Front : CameraFacing.Back;
		// Disappearing disabled the camera and detached the handler; both come back on each appearing.
		Camera.OnDetectionFinished -= OnDetected_Code;
		Camera.OnDetectionFinished += OnDetected_Code;
		Camera.CameraEnabled = true;
	}

	protected override void OnDisappearing()
    {
        base.OnDisappearing();
		DisableCamera();
	}

    protected override bool OnBackButtonPressed()
    {
        // Returning true swallows the hardware back button, so the page closes only through the
        // close button or a successful scan.
        return true;
    }

    #region Callback

    void Clicked_SwitchCamera(object sender, EventArgs e)
		=> Camera.CameraFacing = Camera.CameraFacing == CameraFacing.Back
			? CameraFacing.Front
			: CameraFacing.Back;

	void Clicked_Torch(object sender, EventArgs e)
		=> Camera.TorchOn = !Camera.TorchOn;

	async void Clicked_Close(object sender, EventArgs e)
		=> await ClosePage(string.Empty);

	async void OnDetected_Code(object sender, OnDetectionFinishedEventArg e)
	{
		if (_isClosing)
			return;

		var results = e.BarcodeResults;
		if (results.Count == 0)
			return;

		if (results.Count == 1)
		{
			// A single code with a null or empty display value is ignored, and scanning goes on.
			var barcode = results.FirstOrDefault()?.DisplayValue;
			if (string.IsNullOrEmpty(barcode))
				return;

			if (ConfigFileHelper.gQuickSetup.IsVibration)
				Vibration.Default.Vibrate(100);

			await ClosePage(barcode);
		}
		else if (results.Count >= 2)
		{
			// 启动AimMode，中间圆圈检测到的将放大连续返回
			Camera.AimMode = true;
		}
	}

	#endregion

	#region PageMethod

	async Task ClosePage(string result)
    {
        if (_isClosing)
            return;
        _isClosing = true;
        // An empty string means the scan was cancelled. If ShowAsync has not been called yet, _tcs
        // is null and the result is dropped.
        if (_tcs is not null && !_tcs.Task.IsCompleted)
            _tcs.SetResult(result);
        DisableCamera();

        // Pops only while this page is on the modal stack. If it is not there, ClosePage just
        // stops the camera.
        if (Navigation.ModalStack.Contains(this))
        {
            await Navigation.PopModalAsync(false);
        }
    }

	void DisableCamera()
	{
		Camera.OnDetectionFinished -= OnDetected_Code;
		if (Camera.CameraEnabled)
		{
			Camera.CameraEnabled = false;
		}
	}

	#endregion

	public Task<string> ShowAsync()
	{
		// Every call replaces the completion source, so only the task from the latest call gets
		// the result.
		_tcs = new TaskCompletionSource<string>();
		return _tcs.Task;
	}
}
