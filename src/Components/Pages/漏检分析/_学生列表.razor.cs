/*
 * An authorized page that lists missed-exam students by hosting the list component between a
 * header and a footer. It takes its filters from ConfigFileHelper.gSearch, passes them to the
 * list, and captures a reference to the list. That reference lets it call the list's OnSearch
 * after the first render and again each time the header's refresh button is clicked.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Graphics.Platform;

namespace sysaRen.Mobile.Components.Pages.漏检分析
{
    [Authorize]
    [Route("/漏检分析/_学生列表")]
    public class _学生列表 : ComponentBase
    {
        /// <summary>
        /// OnInitializedAsync replaces this with the value from ConfigFileHelper.gSearch, so the
        /// default instance is only used before initialization.
        /// </summary>
        private Search _searchModel { get; set; } = new Search();

        /// <summary>
        /// The reference capture sets this during rendering, so it is null until the first render
        /// has finished; that is why searching waits for OnAfterRenderAsync.
        /// </summary>
        private _List_SPE _list_SPE = null!;

        [Inject]
        private BackNavigationService _backNavigationService { get; set; } = null!;

        [Inject]
        private LoadingService _loadingService { get; set; } = null!;

        [Inject]
        private ToastService _toastService { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;

        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; } = null!;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-student");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "漏检学生");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenComponent<_List_SPE>(8);
            builder.AddComponentParameter(9, "SearchModel", _searchModel);
            builder.AddComponentParameter(10, "IsDisplay", true);
            builder.AddComponentReferenceCapture(11, component => _list_SPE = (_List_SPE)component);
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<_Footer>(13);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // This runs before the first render, so the list receives these filters with its first
            // set of parameters.
            _searchModel = ConfigFileHelper.gSearch;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render triggers a search; later renders, including the one OnSearch
            // requests, must not start another fetch.
            if (firstRender)
            {
                await Search();
            }
        }

        private async Task OnClick_Refresh()
        {
            await Search();
        }

        private async Task Search()
        {
            await _list_SPE.OnSearch();
        }
    }
}
