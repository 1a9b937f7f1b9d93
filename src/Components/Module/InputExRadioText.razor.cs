/*
 * Offers the same offcanvas radio picker for plain strings: choosing an option writes its Code
 * into Value unchanged, raises ValueChanged and closes the panel, which ShowOffcanvas opens.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Module
{
    public partial class InputExRadioText : ComponentBase
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public string Title { get; set; } = "";
        [Parameter]
        public List<SelectItem> SelectItems { get; set; } = [];
        private List<string> _selects = [];


        private Blazorise.Offcanvas _offcanvas;
        private bool _showOffcanvas = false;

        private async Task OnCheckedChanged(bool isChecked, SelectItem option)
        {
            // No conversion or name lookup happens here, so the parent receives the Code string
            // exactly as listed in SelectItems.
            Value = option.Code;
            await ValueChanged.InvokeAsync(Value);
            if (_offcanvas is not null)
            {
                _showOffcanvas = false;
                await _offcanvas.Hide();
            }
        }

        private async Task ShowOffcanvas()
        {
            // Opening is skipped while no panel reference is held, leaving the flag false.
            if (_offcanvas is not null)
            {
                _showOffcanvas = true;
                await _offcanvas.Show();
            }
        }
    }
}
