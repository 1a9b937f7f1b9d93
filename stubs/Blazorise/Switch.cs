// Stands in for Blazorise's Switch<TValue> component: a Bootstrap form-switch checkbox bound through
// Checked/CheckedChanged (TValue bool or bool?).
using Blazorise.Bases;

namespace Blazorise;

public class Switch<TValue> : BaseCheckComponent<TValue>
{
    protected override bool IsSwitch => true;
}
