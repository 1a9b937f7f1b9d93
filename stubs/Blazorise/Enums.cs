// Stands in for Blazorise's enums Placement, ButtonType, TextRole and CloseReason (only the values src/ uses,
// plus each enum's zero value).
namespace Blazorise;

/// <summary>Where an Offcanvas slides in from. Default renders as Bootstrap's "start".</summary>
public enum Placement
{
    Default,
    Top,
    Bottom,
    End,
}

/// <summary>The type attribute of a Button.</summary>
public enum ButtonType
{
    Button,
    Submit,
}

/// <summary>The type attribute of a TextEdit's input.</summary>
public enum TextRole
{
    Text,
    Password,
}

/// <summary>Why a Modal or Offcanvas is being closed.</summary>
public enum CloseReason
{
    None,
    /// <summary>Closed by the app's own code (Close(CloseReason.UserClosing)).</summary>
    UserClosing,
    /// <summary>Closed by a click on the backdrop.</summary>
    FocusLostClosing,
}
