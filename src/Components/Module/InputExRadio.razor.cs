/*
 * Lets the user pick one of SelectItems from an offcanvas panel and binds the picked option's
 * Code, converted to TValue, back to the parent. OnParametersSet turns the incoming Value into its
 * option's Name for display. OnCheckedChanged converts the chosen Code, updates Value and its
 * text, raises ValueChanged and then the optional CheckValueChanged, and closes the panel, which
 * ShowOffcanvas opens.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Module
{
    public partial class InputExRadio<TValue> : ComponentBase
    {
        [Parameter]
        public TValue Value { get; set; }

        [Parameter]
        public bool Disabled { get; set; } = false;

        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string PlaceHolder { get; set; } = "";

        [Parameter]
        public List<SelectItem> SelectItems { get; set; } = [];



        [Parameter]
        public EventCallback<TValue> CheckValueChanged { get; set; }

        private string _valueText = "";

        private Blazorise.Offcanvas _offcanvas;
        private bool _showOffcanvas = false;
        private TValue previousValue;

        protected override void OnParametersSet()
        {
            // A value bound from the loaded record shows its option's Name, as a picked one does.
            previousValue = Value;
            // Matching compares each Code with Value's ToString, so a Value of 3 finds the option
            // whose Code is "3"; a null Value or no match leaves the text empty.
            _valueText = SelectItems.FirstOrDefault(w => w.Code == Value?.ToString())?.Name ?? "";
        }

        private async Task OnCheckedChanged(bool isChecked, SelectItem option)
        {
            object convertedValue = null;
            try
            {
                // For a nullable field such as int? the conversion targets int, so Code "3"
                // becomes 3 and is then cast back to int?.
                var targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
                convertedValue = Convert.ChangeType(option.Code, targetType);
            }
            catch
            {
                // A code that fails to convert to the field's type becomes the field's default
                // (null, or 0 for an int field) instead of throwing here.
                convertedValue = null;
            }

            Value = convertedValue is null ? default! : (TValue)convertedValue;
            _valueText = option.Name;

            // ValueChanged fires first, so the parent's bound value is already updated when
            // CheckValueChanged runs.
            await ValueChanged.InvokeAsync(Value);

            if (CheckValueChanged.HasDelegate)
            {
                await CheckValueChanged.InvokeAsync(Value);
            }

            // Hiding is skipped while no panel reference is held.
            if (_offcanvas is not null)
            {
                _showOffcanvas = false;
                await _offcanvas.Hide();
            }
        }

        private async Task ShowOffcanvas()
        {
            if (_offcanvas is not null)
            {
                _showOffcanvas = true;
                await _offcanvas.Show();
            }
        }
    }
}
