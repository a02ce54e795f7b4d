/*
 * Opens a role with a fresh recording and the client's services over it, and polls the attributes
 * available in the recording's first minute. It then searches that same minute for persons with
 * gender male and without age senior. The role and the services live only for this test and are
 * disposed through the using declarations.
 */
using CommunityToolkit.Mvvm.Messaging;
using ForensicSearch.Tests.Server;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.DependencyInjection;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Client;

/// <summary>
/// The attribute search through the client's query service, against the role whose parser has stored the observations
/// of a recording made a moment ago (<see cref="LoadedRole.WithRecentRecordings"/>).
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class ClientAttributeSearchTests
{
    private static readonly Camera Entrance = new(LoadedRole.Entrance, "Entrance", string.Empty, null, "Ixdalin", null, null);

    [Fact]
    public async Task AvailableAttributesOfTheRangeThenTheEventsWithTheIncludedAndWithoutTheExcludedValue()
    {
        using var role = LoadedRole.WithRecentRecordings(out var first);
        using var services = ClientServicesTests.Services(role.Client, new StrongReferenceMessenger());
        var queries = services.GetRequiredService<IQueryService>();
        var range = new DatabaseAvailableAttributeQueryData([Entrance], first, first.AddMinutes(1));
        IDictionary<Category, IEnumerable<AttributeValue>> available;
        // Polls every 100 ms until the range reports at least two categories or 10 s pass; if the
        // deadline ends the loop, the last result is still what the asserts check.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while ((available = await queries.GetAvailableAttributesAsync(range)).Count < 2 && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        var events = await queries.GetIvaEventsAsync(new DatabaseAttributeQueryData([Entrance], first, first.AddMinutes(1),
            new SelectedAttributes(Category.Person, [new("gender", "male")], [new("age", "senior")])), _ => { });

        Assert.Equal([Category.Person, Category.Vehicle], available.Keys.Order());
        Assert.Contains(new AttributeValue("age", "senior"), available[Category.Person]);
        var found = Assert.Single(events);
        // One event in the minute, on Entrance, 22 s after first.
        Assert.Equal((Entrance, first.AddSeconds(22)), (found.Camera, found.StartTime));
        Assert.Contains(new AttributeValue("gender", "male"), found.DetectedObject.Attributes);
    }
}
