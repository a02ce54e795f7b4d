using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// The results pane: the events found by the running search, filtered by camera and rule, and the
/// bookmarks set on them. Selecting an event sends it to the details pane and the player. While
/// active, it receives the events, clear and bookmark messages.
/// </summary>
public sealed partial class ResultsViewModel : ObservableRecipient, IResultsViewModel,
    IRecipient<NewEventsMessage>, IRecipient<ClearEventsMessage>, IRecipient<NewBookmarkMessage>
{
    [ObservableProperty]
    private double progress;

    /// <summary>
    /// One of <see cref="Cameras"/>; the first entry, or none, shows the events of all cameras.
    /// </summary>
    [ObservableProperty]
    private string? selectedCamera = Strings.ResultsViewModel_Dropdown_AllCameras;

    /// <summary>
    /// One of <see cref="Rules"/>; the first entry, or none, shows the events of all rules.
    /// </summary>
    [ObservableProperty]
    private string? selectedRule = Strings.ResultsViewModel_Dropdown_AllRules;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentAlert))]
    private IvaEvent? selectedEvent;

    [ObservableProperty]
    private BookmarkViewModel? selectedBookmark;

    public ResultsViewModel(IMessenger messenger) : base(messenger)
    {
    }

    /// <summary>All events received since the last clear, in order of arrival.</summary>
    public ObservableCollection<IvaEvent> Events { get; } = [];

    /// <summary>The events of <see cref="Events"/> that match the camera and rule filters.</summary>
    public ObservableCollection<IvaEvent> FilteredEvents { get; } = [];

    /// <summary>The camera filter choices: all cameras, then the names of the cameras with events.</summary>
    public ObservableCollection<string> Cameras { get; } = [Strings.ResultsViewModel_Dropdown_AllCameras];

    /// <summary>The rule filter choices: all events, then the names of the rules with events.</summary>
    public ObservableCollection<string> Rules { get; } = [Strings.ResultsViewModel_Dropdown_AllRules];

    /// <summary>The bookmarks set, each once.</summary>
    public ObservableCollection<BookmarkViewModel> Bookmarks { get; } = [];

    public bool HasEvents => Events.Count > 0;

    /// <summary>The position of the selected event among the filtered events, as "Current alert x of y".</summary>
    public string CurrentAlert => string.Format(CultureInfo.CurrentCulture, Strings.ResultsView_Label_CurrentAlert,
        SelectedEvent is null ? 0 : FilteredEvents.IndexOf(SelectedEvent) + 1, FilteredEvents.Count);

    public void Receive(NewEventsMessage message)
    {
        foreach (IvaEvent ivaEvent in message.Value)
        {
            Events.Add(ivaEvent);
            if (!Cameras.Contains(ivaEvent.Camera.Name))
            {
                Cameras.Add(ivaEvent.Camera.Name);
            }

            if (!Rules.Contains(ivaEvent.Rule.Name))
            {
                Rules.Add(ivaEvent.Rule.Name);
            }

            if (MatchesFilters(ivaEvent))
            {
                FilteredEvents.Add(ivaEvent);
            }
        }

        OnPropertyChanged(nameof(HasEvents));
        OnPropertyChanged(nameof(CurrentAlert));
    }

    public void Receive(ClearEventsMessage message)
    {
        SelectedEvent = null;
        Events.Clear();
        FilteredEvents.Clear();
        SelectedCamera = Cameras[0];
        SelectedRule = Rules[0];
        // The "all" entries stay.
        while (Cameras.Count > 1)
        {
            Cameras.RemoveAt(1);
        }

        while (Rules.Count > 1)
        {
            Rules.RemoveAt(1);
        }

        OnPropertyChanged(nameof(HasEvents));
        OnPropertyChanged(nameof(CurrentAlert));
    }

    public void Receive(NewBookmarkMessage message)
    {
        BookmarkViewModel bookmark = message.Value.ToViewModel();
        if (!Bookmarks.Contains(bookmark))
        {
            Bookmarks.Add(bookmark);
        }
    }

    /// <summary>
    /// Tells the details pane and the player; a null event clears their selection.
    /// </summary>
    partial void OnSelectedEventChanged(IvaEvent? value) => Messenger.Send(new SelectedEventChangedMessage(value!));

    /// <summary>
    /// Selects the event the bookmark was set on: same camera, rule and object, bookmarked time within
    /// the event. Nothing changes when that event is not among the results.
    /// </summary>
    partial void OnSelectedBookmarkChanged(BookmarkViewModel? value)
    {
        if (value is null)
        {
            return;
        }

        IvaEvent? bookmarked = Events.FirstOrDefault(e =>
            e.Camera.Id == value.Camera.Id &&
            e.Rule.Name == value.Rule.Name &&
            e.Rule.Type == value.Rule.Type &&
            (value.ObjectId is null || value.ObjectId == e.DetectedObject.Id) &&
            e.StartTime <= value.Time && value.Time <= e.EndTime);
        if (bookmarked is not null)
        {
            SelectedEvent = bookmarked;
        }
    }

    partial void OnSelectedCameraChanged(string? value) => ApplyFilters();

    partial void OnSelectedRuleChanged(string? value) => ApplyFilters();

    private bool MatchesFilters(IvaEvent ivaEvent) =>
        (SelectedCamera is null || SelectedCamera == Cameras[0] || ivaEvent.Camera.Name == SelectedCamera) &&
        (SelectedRule is null || SelectedRule == Rules[0] || ivaEvent.Rule.Name == SelectedRule);

    private void ApplyFilters()
    {
        FilteredEvents.Clear();
        foreach (IvaEvent ivaEvent in Events.Where(MatchesFilters))
        {
            FilteredEvents.Add(ivaEvent);
        }

        OnPropertyChanged(nameof(CurrentAlert));
    }
}
