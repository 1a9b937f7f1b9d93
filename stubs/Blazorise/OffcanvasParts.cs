// Stands in for Blazorise's OffcanvasHeader, OffcanvasBody and OffcanvasFooter components: plain Bootstrap
// offcanvas sections around their content.
using Blazorise.Bases;

namespace Blazorise;

public class OffcanvasHeader : BaseSection
{
    protected override string SectionClass => "offcanvas-header";
}

public class OffcanvasBody : BaseSection
{
    protected override string SectionClass => "offcanvas-body";
}

public class OffcanvasFooter : BaseSection
{
    protected override string SectionClass => "offcanvas-footer";
}
