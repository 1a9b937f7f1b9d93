/*
 * Hosts the student list page, which renders a header with back and refresh controls, the embedded
 * _List_SPE fed with the search criteria, and a footer. The search model is taken from
 * ConfigFileHelper.gSearch during initialization. The list loads after the first render and again
 * whenever the header's refresh is clicked, both times by calling OnSearch on the captured child
 * reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Pages.学生信息
{
    /// <summary>
    /// The page is reachable at its route only for an authenticated user.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Components.Route("/学生信息/_学生列表")]
    public class _学生列表 : ComponentBase
    {
        [Inject] sysaRen.Mobile.Class.Expansion.BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.LoadingService _loadingService { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.ToastService _toastService { get; set; } = default!;
        [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] sysaRen.Mobile.Class.Expansion.HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] NavigationManager _navigationManager { get; set; } = default!;

        /// <summary>
        /// Set by the reference capture during rendering, so it cannot be used before the first
        /// render completes.
        /// </summary>
        private _List_SPE _list_SPE = default!;
        private sysaRen.Mobile.Class.Entity.Struct.Search _searchModel { get; set; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-student");

            builder.OpenComponent<sysaRen.Mobile.Components.Layout._Header>(3);
            builder.AddComponentParameter(4, "Title", "学生列表");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenComponent<_List_SPE>(7);
            builder.AddComponentParameter(8, "SearchModel", _searchModel);
            builder.AddComponentParameter(9, "IsDisplay", true);
            builder.AddComponentReferenceCapture(10, component => _list_SPE = (_List_SPE)component);
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<sysaRen.Mobile.Components.Layout._Footer>(11);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Assigned before the first render, so the child receives this model in its first
            // parameter set.
            _searchModel = sysaRen.Mobile.Class.Helper.ConfigFileHelper.gSearch;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Searching waits for the first render because _list_SPE is only captured then; later
            // renders do not fetch again.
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
            // The child does its own validation and re-renders itself, so nothing else is needed
            // here.
            await _list_SPE.OnSearch();
        }

    }
}
