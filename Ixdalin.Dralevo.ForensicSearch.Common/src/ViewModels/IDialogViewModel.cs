namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model of a dialog window that can ask its window to close</summary>
public interface IDialogViewModel
{
    /// <summary>Raised when the dialog should close with the given result</summary>
    event EventHandler<RequestCloseEventArgs>? RequestCloseDialog;
}
