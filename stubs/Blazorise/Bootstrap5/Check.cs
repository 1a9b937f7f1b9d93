// Stands in for Blazorise.Bootstrap5's Check<TValue> component: a Bootstrap form-check checkbox with its
// label (ChildContent), bound through Checked/CheckedChanged (TValue bool or bool?).
using Blazorise.Bases;

namespace Blazorise.Bootstrap5.Components;

public class Check<TValue> : BaseCheckComponent<TValue>
{
    protected override bool IsSwitch => false;
}
