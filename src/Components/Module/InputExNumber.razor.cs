using Blazorise;
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace sysaRen.Mobile.Components.Module;

public class InputExNumber<TValue> : ComponentBase
{
    [Inject]
    private BackNavigationService _backNavigationService { get; set; } = default!;
    [Inject]
    private LoadingService _loadingService { get; set; } = default!;
    [Inject]
    private ToastService _toastService { get; set; } = default!;
    [Inject]
    private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
    [Inject]
    private HttpClientExtension _httpClientExtension { get; set; } = default!;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    [Parameter]
    public TValue Value { get; set; } = default!;

    [Parameter]
    public int Decimals { get; set; } = 0;

    [Parameter]
    public string Class { get; set; } = "";

    [Parameter]
    public string Placeholder { get; set; } = "";

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool IsAllowNegative { get; set; } = false;

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs> OnFocus { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, RenderFragmentContent);
    }

    private TValue CurrentValue
    {
        get => Value;
        set
        {
            if (!EqualityComparer<TValue>.Default.Equals(Value, value))
            {
                Value = value;
                ValueChanged.InvokeAsync(value);
            }
        }
    }

    private async Task OnClickHandler(MouseEventArgs args)
    {
        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync(args);
        }
    }

    private RenderFragment RenderFragmentContent => builder2 =>
    {
#if ANDROID

        if (DeviceInfo.Version < new Version(12, 0))
        {
            // 兼容 Android 12以下
            builder2.OpenComponent<NumericEdit<TValue>>(1);
            builder2.AddComponentParameter(2, "ReadOnly", ReadOnly);
            builder2.AddComponentParameter(3, "Disabled", Disabled);
            builder2.AddComponentParameter(4, "Class", Class);
            builder2.AddComponentParameter(5, "Placeholder", Placeholder);
            builder2.AddComponentParameter(6, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickHandler));
            builder2.AddComponentParameter(7, "Value", CurrentValue);
            builder2.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<TValue>(this, (TValue newValue) => CurrentValue = newValue));
            builder2.AddComponentParameter(9, "ValueExpression", (Expression<Func<TValue>>)(() => CurrentValue));
            builder2.AddComponentParameter(21, "Decimals", Decimals);
            builder2.AddComponentParameter(22, "OnFocus", OnFocus);
            builder2.CloseComponent();
        }

        else
        {
            BuildNumericPicker(builder2);
        }
#else

        BuildNumericPicker(builder2);

#endif
    };

    /// <summary>
    /// NumericPicker（支持 Android 12及以上）
    /// </summary>
    private void BuildNumericPicker(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NumericPicker<TValue>>(10);
        builder.AddComponentParameter(11, "IsAllowNegative", IsAllowNegative);
        builder.AddComponentParameter(12, "Decimals", Decimals);
        builder.AddComponentParameter(13, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(14, "Disabled", Disabled);
        builder.AddComponentParameter(15, "Class", Class);
        builder.AddComponentParameter(16, "Placeholder", Placeholder);
        builder.AddComponentParameter(17, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickHandler));
        builder.AddComponentParameter(18, "Value", CurrentValue);
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<TValue>(this, (TValue newValue) => CurrentValue = newValue));
        builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<TValue>>)(() => CurrentValue));
        builder.AddComponentParameter(23, "OnFocus", OnFocus);
        builder.CloseComponent();
    }
}
