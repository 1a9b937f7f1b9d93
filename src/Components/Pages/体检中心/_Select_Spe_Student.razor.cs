/*
 * A Blazor picker that lists the students of one physical-exam round in an offcanvas panel and
 * reports the chosen student's code to its parent. The search criteria start from the shared
 * ConfigFileHelper.gSearch and are written back to it after each search. ShowOffcanvas loads the
 * list and then shows the panel. A pinyin initial narrows the visible list. While the panel is
 * open, a JavaScript backdrop listener calls back into OnBackdropClick to close it.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.体检中心
{
    public partial class _Select_Spe_Student : ComponentBase
    {
        #region Inject

        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        #endregion

        private Search _searchModel { get; set; } = new Search();

        private List<Spe_PE> _initialModel { get; set; } = new List<Spe_PE>();

        private List<Spe_PE> _model { get; set; } = new List<Spe_PE>();

        private bool _showFilter = true;
        private string[] _fullPinYins = [];

        [Parameter] public string Specialty { get; set; } = "";
        [Parameter] public EventCallback<string> StudentOnClick { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // The edit context and message store are built on the search model, so they must be
            // created after the model is assigned here.
            _searchModel = ConfigFileHelper.gSearch;
            _editContext = new EditContext(_searchModel);
            _messageStore = new ValidationMessageStore(_editContext);
        }

        private async Task Init()
        {
            // Major is not checked and is passed on as it is. When any other criterion is missing,
            // the method returns quietly and the lists from the last load stay on screen.
            if (string.IsNullOrEmpty(_searchModel.School) ||
                string.IsNullOrEmpty(_searchModel.Grade) ||
                _searchModel.Class == null ||
                _searchModel.Year == null ||
                _searchModel.Round == null ||
                _searchModel.PEType == null)
            {
                return;
            }


            var peList = await _httpClientExtension.API_SPE_List(_searchModel.School, _searchModel.Grade, _searchModel.Major, _searchModel.Class, _searchModel.Year, _searchModel.Round, _searchModel.PEType);
            // A failed call shows its message for 3000 ms and leaves the earlier lists unchanged.
            if (peList.Code != 200)
            {
                _toastService.ShowToast(peList.Message, "bottom", "warning", 3000);
                return;
            }

            _initialModel = new List<Spe_PE>();
            foreach (var item in peList.Data!)
            {
                _initialModel.Add(new Spe_PE()
                {
                    Code = item.Code,
                    Name = item.Name,
                    Gender = item.Gender,
                    Age = item.Age,
                    Ex_PYName = item.Ex_PYName,
                    Ex_Situation = CommandHelper.GetSPESituation(item, Specialty)
                });
            }

            // Rows are ordered by situation and then by pinyin name, so two rows with the same
            // situation, "Li" and "Wang", list "Li" first.
            _initialModel = _initialModel.OrderBy(o => o.Ex_Situation).ThenBy(o => o.Ex_PYName).ToList();

            // Both fields point to one list until PinYinOnClick assigns a newly filtered list.
            _model = _initialModel;
            // The filter panel opens when nothing was found and closes when there are rows.
            _showFilter = _initialModel.Count <= 0;
            _fullPinYins = _initialModel.Select(s => s.Ex_PYName).ToArray();
            await InvokeAsync(() => StateHasChanged());
        }

        public async Task ShowOffcanvas()
        {
            // Init runs before Show so the panel opens with the new list. With incomplete
            // criteria, it opens with the previous one.
            await Init();
            await _offcanvas.Show();
        }

        private Blazorise.Offcanvas _offcanvas;
        private async Task OnClick_Close()
        {
            await _offcanvas.Hide();
        }

        private void OnClick_Filter()
        {
            _showFilter = !_showFilter;
        }

        #region 搜索

        private EditContext _editContext;
        private ValidationMessageStore _messageStore;

        private async Task OnSubmit_SearchForm()
        {
            _messageStore?.Clear();
            // Validation messages are recorded, but the search goes on whatever they say.
            _messageStore?.ValidationSearch("长按弹窗", _searchModel);
            _editContext?.NotifyValidationStateChanged();

            _searchModel.Method = 1;
            _searchModel.Name = "";

            // Storing the criteria back here lets the next opening start from this search.
            ConfigFileHelper.gSearch = _searchModel;
            await Init();
        }


        #endregion

        private void PinYinOnClick(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                _model = _initialModel;
                return;
            }

            // Only the first character of each pinyin name is compared, so "Z" keeps "ZhangSan"
            // but not "LiZhi".
            _model = _initialModel?.Where(w => w.Ex_PYName.Substring(0, 1) == pinyin).ToList();
        }

        private async Task Handle_StudentOnClick(string code)
        {
            // The panel is hidden first, and the code is sent only if the parent bound a handler.
            await _offcanvas.Hide();
            if (StudentOnClick.HasDelegate)
                await StudentOnClick.InvokeAsync(code);
        }

        /// <summary>
        /// JavaScript calls this through the object reference registered in OnOpened.
        /// </summary>
        [JSInvokable]
        public async Task OnBackdropClick()
        {
            if (_offcanvas is null)
                return;

            await _offcanvas.Hide();
        }

        private bool _showOffcanvas;

        public async Task OnOpened()
        {
            _showOffcanvas = true;
            // Registers this component so that a backdrop click reaches OnBackdropClick.
            await _jsRuntime.InvokeVoidAsync("addBackdropClickListener", DotNetObjectReference.Create(this));
        }

        public async Task OnClosed()
        {
            // Removes the backdrop listener that was added in OnOpened.
            _showOffcanvas = false;
            await _jsRuntime.InvokeVoidAsync("removeBackdropClickListener");
        }
    }
}
