/*
 * Tests the results pane by sending it messages on a private StrongReferenceMessenger and checking
 * its lists, filters and selection. The pane is resolved from the view-model registrations,
 * activated, and checked to be a ResultsViewModel. The test class also listens for
 * SelectedEventChangedMessage, so every selection the pane sends out, including null, ends up in a
 * list for the tests to compare.
 */
using CommunityToolkit.Mvvm.Messaging;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace ForensicSearch.Tests.ViewModels;

public class ResultsViewModelTests
{
    /// <summary>
    /// A fixed UTC start makes event times depend only on the minute offset.
    /// </summary>
    private static readonly DateTime Start = new(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
    private static readonly Camera Gate = new(Guid.NewGuid(), "Gate", "Fixed", false, null, null, null);
    private static readonly Camera Yard = new(Guid.NewGuid(), "Yard", "Fixed", false, null, null, null);

    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own messenger
    /// and registrations.
    /// </summary>
    private readonly IMessenger messenger = new StrongReferenceMessenger();
    private readonly ResultsViewModel results;
    private readonly List<IvaEvent?> selected = [];

    public ResultsViewModelTests()
    {
        var services = new ServiceCollection().AddViewModels();
        services.AddSingleton(messenger);
        var pane = services.BuildServiceProvider().GetRequiredService<IResultsViewModel>();
        // The pane is activated before the tests send it any messages.
        pane.IsActive = true;
        results = Assert.IsType<ResultsViewModel>(pane);
        messenger.Register<SelectedEventChangedMessage>(this, (_, m) => selected.Add(m.Value));
    }

    /// <summary>
    /// Each event lasts one minute from Start plus minute; objectId tells apart events that share a
    /// camera, rule and time.
    /// </summary>
    private static IvaEvent Event(Camera camera, string rule, int minute, uint objectId = 1) =>
        new(camera, Start.AddMinutes(minute), Start.AddMinutes(minute + 1), new Rule(rule, "Line"),
            new DetectedObject(objectId, new BoundingBox(0.1f, 0.1f, 0.2f, 0.2f), Category.Person, []));

    [Fact]
    public void New_events_are_listed_and_filtered_and_the_selected_one_is_sent()
    {
        IvaEvent gateCrossing = Event(Gate, "Crossing", 0), yardCrossing = Event(Yard, "Crossing", 1), yardLoitering = Event(Yard, "Loitering", 2);

        messenger.Send(new NewEventsMessage([gateCrossing, yardCrossing]));
        // A second message adds to the events already listed and does not replace them.
        messenger.Send(new NewEventsMessage([yardLoitering]));

        Assert.True(results.HasEvents);
        Assert.Equal([gateCrossing, yardCrossing, yardLoitering], results.FilteredEvents);
        // Each dropdown starts with its "all" entry, followed by the camera or rule names seen so
        // far.
        Assert.Equal([Strings.ResultsViewModel_Dropdown_AllCameras, "Gate", "Yard"], results.Cameras);
        Assert.Equal([Strings.ResultsViewModel_Dropdown_AllRules, "Crossing", "Loitering"], results.Rules);

        results.SelectedCamera = "Yard";
        results.SelectedRule = "Crossing";
        // Camera and rule filters apply together.
        Assert.Equal([yardCrossing], results.FilteredEvents);

        results.SelectedEvent = yardCrossing;
        Assert.Equal([yardCrossing], selected);
        // Both format arguments are 1 here: one event is selected out of one filtered event.
        Assert.Equal(string.Format(Strings.ResultsView_Label_CurrentAlert, 1, 1), results.CurrentAlert);
    }

    [Fact]
    public void Clear_empties_the_results_and_clears_the_selection_of_the_other_panes()
    {
        IvaEvent gateCrossing = Event(Gate, "Crossing", 0);
        messenger.Send(new NewEventsMessage([gateCrossing]));
        results.SelectedCamera = "Gate";
        results.SelectedEvent = gateCrossing;

        messenger.Send(new ClearEventsMessage());

        Assert.False(results.HasEvents);
        Assert.Empty(results.FilteredEvents);
        // Clearing also resets the camera dropdown to just its "all" entry.
        Assert.Equal([Strings.ResultsViewModel_Dropdown_AllCameras], results.Cameras);
        Assert.Null(results.SelectedEvent);
        // The null sent after the selected event tells the other panes that the selection is gone.
        Assert.Equal([gateCrossing, null], selected);

        IvaEvent yardCrossing = Event(Yard, "Crossing", 1);
        messenger.Send(new NewEventsMessage([yardCrossing]));
        // The Yard event is listed even though Gate was the selected camera before the clear, so
        // the clear reset the filter.
        Assert.Equal([yardCrossing], results.FilteredEvents);
    }

    [Fact]
    public void A_bookmark_is_listed_once_and_selects_the_event_it_was_set_on()
    {
        // The two events differ only in their object id.
        IvaEvent first = Event(Gate, "Crossing", 0, objectId: 1), second = Event(Gate, "Crossing", 0, objectId: 2);
        messenger.Send(new NewEventsMessage([first, second]));
        // The bookmark falls 30 seconds into the shared span and carries object id 2, which only
        // the second event has.
        var bookmark = new Bookmark(Gate, second.StartTime.AddSeconds(30), second.Rule, 2);

        messenger.Send(new NewBookmarkMessage(bookmark));
        // The same bookmark is sent twice but listed only once.
        messenger.Send(new NewBookmarkMessage(bookmark));
        results.SelectedBookmark = Assert.Single(results.Bookmarks);

        Assert.Equal(second, results.SelectedEvent);
        // Only the event chosen through the bookmark is sent out.
        Assert.Equal([second], selected);
    }
}
