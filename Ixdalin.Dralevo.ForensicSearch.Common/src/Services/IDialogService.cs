using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that shows dialogs and windows</summary>
public interface IDialogService
{
    /// <summary>Shows the window to save the given search</summary>
    /// <param name="intermediateQueryData">Search to save</param>
    /// <returns>True if the search was saved</returns>
    bool ShowSearchSaveWindow(IntermediateQueryData intermediateQueryData);

    /// <summary>Shows the window to open a saved search</summary>
    /// <returns>Search chosen, or null if cancelled</returns>
    SearchDetails? ShowSearchLoadWindow();

    /// <summary>Shows the settings window</summary>
    /// <returns>True if the settings were accepted</returns>
    bool ShowSettingsWindow();

    /// <summary>Shows the media player in a full-screen window until it is closed</summary>
    /// <param name="mediaPlayerViewModel">Player to show</param>
    void ShowMediaPlayerFullScreenWindow(MediaPlayerViewModel mediaPlayerViewModel);

    /// <summary>Asks the user to confirm</summary>
    /// <param name="title">Title of the dialog</param>
    /// <param name="text">Question to confirm</param>
    /// <returns>True if confirmed</returns>
    bool ShowConfirmationDialog(string title, string text);

    /// <summary>Shows a message without waiting for it to be closed</summary>
    /// <param name="title">Title of the message</param>
    /// <param name="text">Text of the message</param>
    void ShowAlert(string title, string text);

    /// <summary>Shows a media player window for debugging</summary>
    void ShowDebugMediaPlayerWindow();
}
