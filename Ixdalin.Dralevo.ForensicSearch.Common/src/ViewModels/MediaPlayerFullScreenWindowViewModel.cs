/*
 * Hosts a media player view model in a full-screen dialog and closes that dialog on request. The
 * constructor subscribes to close messages on the given messenger, and Receive turns each message
 * into a RequestCloseDialog event for whatever dialog host listens.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using System;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
public sealed partial class MediaPlayerFullScreenWindowViewModel : ObservableObject, IDisposable, IDialogViewModel, IRecipient<CloseMediaPlayerFullScreenWindowMessage>
{
    [ObservableProperty]
    private MediaPlayerViewModel mediaPlayerViewModel;

    public MediaPlayerFullScreenWindowViewModel(IMessenger messenger, MediaPlayerViewModel mediaPlayerViewModel)
    {
        this.MediaPlayerViewModel = mediaPlayerViewModel;
        // From here on, each CloseMediaPlayerFullScreenWindowMessage sent on this messenger
        // reaches Receive.
        messenger.Register(this);
    }

    //handle MediaPlayerFullScreenWindow close event
    public event EventHandler<RequestCloseEventArgs> RequestCloseDialog;

    public void Receive(CloseMediaPlayerFullScreenWindowMessage message)
    {
        // Does nothing when no dialog host has subscribed yet.
        RequestCloseDialog?.Invoke(this, new RequestCloseEventArgs(true));
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
