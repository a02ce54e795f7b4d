using System.Windows.Input;

using Ixdalin.Dralevo.ForensicSearch.Ui;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for MediaPlayerFullScreenWindow.xaml
/// </summary>
public partial class MediaPlayerFullScreenWindow : CloseableDialogWindow
{
    /// <summary>
    /// ApplicationCommands.Close raised inside this window closes it, which raises Closed.
    /// </summary>
    public MediaPlayerFullScreenWindow()
        : base()
    {
        InitializeComponent();

        // Close the window on the Close command
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, a) => Close()));
    }
}
