using System.Text.Json;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata.Services;
using Microsoft.Extensions.DependencyInjection;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Server;

[Collection(ServerCollection.Name)]
public class DatabaseTests
{
    private static readonly Camera EntranceCamera = new(LoadedRole.Entrance, "Entrance", string.Empty, null, null, null, null);
    private static readonly Camera ParkingCamera = new(LoadedRole.Parking, "Parking", string.Empty, null, null, null, null);
    private static readonly StorageKey Mine = new("Mine", "alice");
    private static readonly StorageKey Shared = new("Shared", "public");
    private static readonly Version SearchVersion = new(1, 2);

    [Fact]
    public async Task SavedSearchesArePrivateToTheirOwnerOrPublicAndLoadAndDelete()
    {
        using var role = new LoadedRole();

        Assert.True((await Save(role, Mine, Access.Private, "{\"search\":1}")).Success);
        Assert.True((await Save(role, Shared, Access.Public, "{\"search\":2}")).Success);
        var ownerKeys = await role.RequestAsync<GetKeysRequest, GetKeysResponse>(new GetKeysRequest("alice"));
        var otherKeys = await role.RequestAsync<GetKeysRequest, GetKeysResponse>(new GetKeysRequest("bob"));
        var loaded = await role.RequestAsync<LoadRequest, LoadResponse>(new LoadRequest(Mine, "alice"));
        var deleted = await role.RequestAsync<DeleteRequest, DeleteResponse>(new DeleteRequest(Shared, "bob"));

        Assert.Equal([(Mine, Access.Private), (Shared, Access.Public)], ownerKeys.Keys);
        Assert.Equal([(Shared, Access.Public)], otherKeys.Keys);
        Assert.Equal(new LoadResponse(true, "{\"search\":1}", SearchVersion), loaded);
        Assert.Equal(new DeleteResponse(true, "{\"search\":2}"), deleted);
        Assert.Equal([(Mine, Access.Private)], (await role.RequestAsync<GetKeysRequest, GetKeysResponse>(new GetKeysRequest("alice"))).Keys);
    }

    [Fact]
    public async Task StorageRefusesAMissingKeyAndAnotherUsersPrivateEntry()
    {
        using var role = new LoadedRole();
        await Save(role, Mine, Access.Private, "{}");

        Assert.Equal(new LoadResponse(false, null!, null!), await role.RequestAsync<LoadRequest, LoadResponse>(new LoadRequest(new StorageKey("Missing", "alice"), "alice")));
        Assert.Equal(new DeleteResponse(false, null), await role.RequestAsync<DeleteRequest, DeleteResponse>(new DeleteRequest(Mine, "bob")));
        Assert.True((await role.RequestAsync<LoadRequest, LoadResponse>(new LoadRequest(Mine, "alice"))).Success);
    }

    [Fact]
    public void ParserStoresTheRecordingOfTheCamerasToStoreAndTheirAttributesComeBackPerCategoryForTheRange()
    {
        using var role = LoadedRole.WithRecentRecordings(out var first);

        var attributes = WaitForEntranceObservations(role, first);
        var early = AvailableAttributes(role, EntranceCamera, first, first.AddSeconds(5));

        Assert.Equal(
            ["age=adult", "age=senior", "backpack=yes", "bottom_color=black", "bottom_color=blue", "bottom_color=gray",
             "gender=female", "gender=male", "hat=yes", "top_color=black", "top_color=red", "top_color=white"],
            attributes[Category.Person].Select(a => $"{a.Key}={a.Value}"));
        Assert.Equal([new("vehicle_color", "red"), new("vehicle_type", "car")], attributes[Category.Vehicle]);
        // Only the first person was seen in the first five seconds; Parking is recorded but not stored.
        Assert.Equal([Category.Person], early.Keys);
        Assert.Contains(new AttributeValue("gender", "female"), early[Category.Person]);
        Assert.DoesNotContain(new AttributeValue("gender", "male"), early[Category.Person]);
        Assert.Empty(AvailableAttributes(role, ParkingCamera, first, first.AddMinutes(1)));
    }

    [Fact]
    public void AttributeQueryAnswersExactlyTheEventsWithTheIncludedAndWithoutTheExcludedValue()
    {
        using var role = LoadedRole.WithRecentRecordings(out var first);
        WaitForEntranceObservations(role, first);
        var query = new DatabaseAttributeQueryData([EntranceCamera, ParkingCamera], first, first.AddMinutes(1),
            new SelectedAttributes(Category.Person, [new("gender", "male")], [new("age", "senior")]));

        var answer = role.Query(Constants.DatabaseAttributeQuery, JsonSerializer.Serialize(query), LoadedRole.Entrance, LoadedRole.Parking);

        Assert.True(answer.Success);
        var found = Assert.Single(LoadedRole.Rows<IvaEvent>(answer));
        // The fourth object of the recording, seen in frames 22 to 27.
        Assert.Equal((EntranceCamera, first.AddSeconds(22), first.AddSeconds(27)), (found.Camera, found.StartTime, found.EndTime));
        Assert.Equal(Category.Person, found.DetectedObject.Category);
        Assert.Equal(
            [new("age", "adult"), new("bottom_color", "black"), new("gender", "male"), new("top_color", "white")],
            found.DetectedObject.Attributes);
    }

    [Fact]
    public void RegularCleanupRemovesTheObservationsThatEndedBeforeTheRetentionPeriod()
    {
        using var role = LoadedRole.WithRecentRecordings(out var first);
        WaitForEntranceObservations(role, first);
        // Parking's recording of 2025-06-02 in examples/data/archive.json, stored as the parser would have then.
        var handler = role.Services.GetRequiredService<IMetadataHandler>();
        foreach (var (time, data) in LoadedRole.Frames(LoadedRole.Parking))
        {
            handler.ExtractAndStoreMetadata(ParkingCamera, time, data);
        }

        var day = new DateTime(2025, 6, 2, 0, 0, 0, DateTimeKind.Utc);
        role.Host.CleanUpDatabase("Other", 0);
        Assert.Equal([Category.Person, Category.Vehicle], AvailableAttributes(role, ParkingCamera, day, day.AddDays(1)).Keys.Order());

        role.Host.CleanUpDatabase("Regular", 1);

        Assert.Empty(AvailableAttributes(role, ParkingCamera, day, day.AddDays(1)));
        Assert.Equal(2, AvailableAttributes(role, EntranceCamera, first, first.AddMinutes(1)).Count);
    }

    private static Task<SaveResponse> Save(LoadedRole role, StorageKey key, Access access, string value) =>
        role.RequestAsync<SaveRequest, SaveResponse>(new SaveRequest(key, key.Owner, access, value, SearchVersion));

    /// <summary>The available attributes of Entrance once the parser has stored both categories (at most 10 s).</summary>
    private static Dictionary<Category, List<AttributeValue>> WaitForEntranceObservations(LoadedRole role, DateTime first)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        Dictionary<Category, List<AttributeValue>> attributes;
        while ((attributes = AvailableAttributes(role, EntranceCamera, first, first.AddMinutes(1))).Count < 2 && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(100);
        }

        return attributes;
    }

    private static Dictionary<Category, List<AttributeValue>> AvailableAttributes(LoadedRole role, Camera camera, DateTime start, DateTime end)
    {
        var answer = role.Query(Constants.DatabaseAvailableAttributeQuery,
            JsonSerializer.Serialize(new DatabaseAvailableAttributeQueryData([camera], start, end)), camera.Id);
        Assert.True(answer.Success);
        return LoadedRole.Row<Dictionary<Category, List<AttributeValue>>>(answer);
    }
}
