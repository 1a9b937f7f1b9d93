// Stands in for Blazorise's ModalClosingEventArgs: handed to Modal.Closing, which may set Cancel.
namespace Blazorise;

public class ModalClosingEventArgs : EventArgs
{
    public ModalClosingEventArgs(bool cancel, CloseReason closeReason)
    {
        Cancel = cancel;
        CloseReason = closeReason;
    }

    /// <summary>Set to true to keep the modal open.</summary>
    public bool Cancel { get; set; }

    public CloseReason CloseReason { get; }
}
