using System.Collections.Concurrent;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using FssServer;
using ForensicSearch.Tests.Server;
using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;
using LprIngestion;
using Microsoft.Extensions.DependencyInjection;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Client;

/// <summary>
/// The client's jobs through its services as the client registers them (AddGenetecClientServices over a client engine),
/// against the role loaded in the stand-in host, with the forensic search server stand-in on a free loopback port.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class ClientServicesTests : IDisposable
{
    /// <summary>
    /// A ten-minute window; the camera-list test expects Entrance's first recording exactly at
    /// From, and Loading bay has none inside it.
    /// </summary>
    private static readonly DateTime From = new(2025, 6, 2, 10, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime To = new(2025, 6, 2, 10, 10, 0, DateTimeKind.Utc);
    private static readonly Camera Entrance = new(LoadedRole.Entrance, "Entrance", string.Empty, null, "Ixdalin", null, null);
    private static readonly Camera Parking = new(LoadedRole.Parking, "Parking", string.Empty, null, "Ixdalin", null, null);
    private static readonly Camera LoadingBay = new(LoadedRole.LoadingBay, "Loading bay", string.Empty, null, "Ixdalin", null, null);

    private readonly FssLog log = new();
    private readonly ForensicSearchServer fss;
    private readonly LoadedRole role;
    private readonly IMessenger messenger = new StrongReferenceMessenger();
    private readonly ServiceProvider services;

    public ClientServicesTests()
    {
        this.fss = new ForensicSearchServer(0, this.log);
        this.fss.Start();
        this.role = new LoadedRole(fssPort: this.fss.Port);
        this.services = Services(this.role.Client, this.messenger);
    }

    private IQueryService Queries => this.services.GetRequiredService<IQueryService>();

    /// <summary>The client's services over the engine, registered as the client registers them.</summary>
    internal static ServiceProvider Services(IEngine engine, IMessenger messenger) =>
        new ServiceCollection().AddGenetecClientServices(engine).AddLogging().AddSingleton(messenger).BuildServiceProvider();

    public void Dispose()
    {
        this.log.Released.Set();
        this.services.Dispose();
        this.role.Dispose();
        this.fss.Dispose();
    }

    [Fact]
    public async Task CameraListForTheWizardHoldsTheIxdalinVcdCamerasPerArchiverOfASystemWithACompatibleRole()
    {
        var cameraService = this.services.GetRequiredService<ICameraService>();

        var archiver = Assert.Single(await cameraService.GetCamerasAsync(Manufacturer.Ixdalin, MetadataType.Vcd));

        Assert.Equal("Archiver", archiver.Name);
        Assert.Equal(["Entrance", "Parking", "Loading bay"], archiver.Cameras.Select(c => c.Name));
        Assert.Empty(await cameraService.GetCamerasAsync(Manufacturer.Ixdalin, MetadataType.Onvif));
        // GetCompatibilities answers per archiver; the single true means the one archiver runs a
        // compatible role.
        Assert.Equal([true], (await this.Queries.GetCompatibilities([archiver])).Values);
        // First and last follow the order asserted above: Entrance and Loading bay.
        var (entrance, loadingBay) = (archiver.Cameras.First(), archiver.Cameras.Last());
        Assert.Equal(From, await cameraService.GetFirstRecordingTimeUtcInRangeAsync(entrance, From.AddHours(-1), To));
        // Loading bay has no recording between From and To, so no first time is found.
        Assert.Null(await cameraService.GetFirstRecordingTimeUtcInRangeAsync(loadingBay, From, To));
    }

    [Fact]
    public async Task ThumbnailIsAnImageWhereTheCameraHasRecordedAndNoneForLoadingBay()
    {
        var cameraService = this.services.GetRequiredService<ICameraService>();

        var image = await cameraService.GetThumbnailAsync(Entrance, From.AddMinutes(1));

        Assert.NotNull(image);
        // The bytes form a BMP: the "BM" signature, the file size as an int at offset 2, and width
        // and height at offsets 18 and 22, here 320 by 180.
        Assert.Equal("BM"u8.ToArray(), image[..2]);
        Assert.Equal(image.Length, BitConverter.ToInt32(image, 2));
        Assert.Equal((320, 180), (BitConverter.ToInt32(image, 18), BitConverter.ToInt32(image, 22)));
        Assert.Null(await cameraService.GetThumbnailAsync(LoadingBay, From.AddMinutes(1)));
    }

    [Fact]
    public async Task ConfigSearchGivesTheConfigurationOfBothCamerasAndProgressToTheEnd()
    {
        var progress = new ConcurrentQueue<double>();

        // The callback keeps every progress value reported, in order, so the last one can be
        // checked.
        var configs = await this.Queries.GetConfigsAsync(new ForensicConfigQueryData([Entrance, Parking], From, To), p => progress.Enqueue(p.Progress));

        Assert.Equal([Entrance, Parking], configs.Select(c => c.Camera).OrderBy(c => c.Name));
        Assert.All(configs, c => Assert.Contains("//@Task", c.Config.RuleEngineScript));
        // The last progress reported must be 1, the full value, so progress reached the end.
        Assert.Equal(1, progress.Last());
    }

    [Fact]
    public async Task IvaSearchIsPolledForItsEventsUntilItCompletes()
    {
        var query = await this.IvaQueryAsync(Entrance, Parking);
        var polled = new ConcurrentQueue<IvaEvent>();
        this.log.Released.Reset();

        // The stand-in holds the searches before they finish until all events have come through polling.
        var events = await this.Queries.GetIvaEventsAsync(query, batch =>
        {
            foreach (var ivaEvent in batch)
            {
                polled.Enqueue(ivaEvent);
            }

            // Nine is the total expected from both cameras. The searches are released only then,
            // so they cannot finish before every event has come through polling. If the count
            // never reaches nine, they stay held.
            if (polled.Count == 9)
            {
                this.log.Released.Set();
            }
        }, _ => { });

        Assert.Equal(9, events.Count);
        // Every returned event was also delivered through the batch callback; comparing sets
        // ignores order and batching.
        Assert.Equal(events.ToHashSet(), polled.ToHashSet());
    }

    [Fact]
    public async Task CancelEndsTheRunningSearchHereAndOnTheServer()
    {
        var query = await this.IvaQueryAsync(Entrance);
        // Reset so the search is still running on the server when the cancel is sent.
        this.log.Released.Reset();
        var search = this.Queries.GetIvaEventsAsync(query, _ => { }, _ => { });
        // The config search above has logged its lines already: wait for the IVA search's own start.
        Assert.True(this.log.WaitFor(": IVA "), "The search did not start");

        this.Queries.CancelQuery();

        // 15 s bounds the wait; any exception derived from OperationCanceledException passes.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => search.WaitAsync(TimeSpan.FromSeconds(15)));
        Assert.True(this.log.WaitFor(": cancel"), "Search.Cancel did not reach the server");
    }

    [Fact]
    public async Task ServerErrorMarksTheCamerasItNames()
    {
        var status = this.services.GetRequiredService<ICameraStatusService>();
        // Both cameras get a report first, so the error can change Loading bay while Entrance
        // keeps its initial Unknown.
        status.AddReports([Entrance, LoadingBay]);

        // Loading bay has no recording in the range, and the server answers with an error naming
        // that camera.
        var error = await Assert.ThrowsAsync<ServerException>(() => this.Queries.GetConfigsAsync(new ForensicConfigQueryData([LoadingBay], From, To), _ => { }));
        status.HandleServerException(error);

        Assert.Equal(new CameraReport(CameraStatus.Error, Strings.DefaultCameraStatusService_Label_ErrorMissingData), status.CameraReports[LoadingBay]);
        Assert.Equal(CameraStatus.Unknown, status.CameraReports[Entrance].Status);
        // One camera in error out of two is not all in error.
        Assert.False(status.IsAllCameraStatusError);
    }

    [Fact]
    public async Task StateOfTheRoleIsOk() => Assert.Equal(ServerState.Ok, await this.Queries.GetServerStateAsync());

    [Fact]
    public async Task SearchIsSavedPrivateAndPublicListedLoadedAndDeleted()
    {
        var storage = this.services.GetRequiredService<IStorageService>();
        var user = this.services.GetRequiredService<IUserService>();
        var search = new SearchDetails(new IntermediateQueryData([Entrance], From, To,
            [new CameraAndConfig(Entrance, new CameraConfig(Entrance, "//@Task 1", [0, 7], null))],
            new SelectedAttributes(Category.Person, [new("gender", "male")], [])), "Morning");
        // The same name under two owners gives two keys: one for the current user and one for the
        // public user.
        StorageKey mine = new("Morning", user.CurrentUsername), shared = new("Morning", user.PublicUsername);

        Assert.True((await storage.SaveAsync(mine, user.CurrentUsername, Access.Private, search)).Success);
        Assert.True((await storage.SaveAsync(shared, user.PublicUsername, Access.Public, search)).Success);
        // Listing for the current user returns the user's private key and the public one, in this
        // order.
        Assert.Equal([(mine, Access.Private), (shared, Access.Public)], (await storage.GetKeysAsync(user.CurrentUsername)).Content);
        var loaded = await storage.LoadAsync<SearchDetails>(mine, user.CurrentUsername);
        // Compared through their JSON, so every serialized field must round-trip through save and
        // load.
        Assert.Equal(JsonSerializer.Serialize(search), JsonSerializer.Serialize(loaded.Content));
        Assert.True((await storage.DeleteAsync<SearchDetails>(shared, user.CurrentUsername)).Success);

        Assert.Equal([(mine, Access.Private)], (await storage.GetKeysAsync(user.CurrentUsername)).Content);
        // Loading the deleted key reports failure rather than throwing.
        Assert.False((await storage.LoadAsync<SearchDetails>(shared, user.CurrentUsername)).Success);
    }

    [Fact]
    public async Task LprConfigurationIsValidatedByTheRole()
    {
        using var lpr = new LprIngestionServer(0, "lpr", "secret");
        lpr.Start();

        var result = await this.services.GetRequiredService<ILprConfigurationService>()
            .ValidateConfigurationAsync(new LprConfigData("lpr", "secret", "443", lpr.V2Address, lpr.V2Address), this.role.Host.RoleGuid);

        Assert.Equal(LprConfigErrorCode.WrongEffectiveV1Address, result.ErrorCode);
    }

    [Fact]
    public void ConnectionSendsTheLoginAndItsStatusAndTheLogoutWhenTheHostGoes()
    {
        var sent = new List<object>();
        // Both handlers append to one list, so the assert checks the order of counts and login
        // events across both message types.
        this.messenger.Register<ConnectionStatusChangedMessage>(this, (_, m) => sent.Add(m.Value.ConnectedConnectionsCount));
        this.messenger.Register<LoginChangedMessage>(this, (_, m) => sent.Add((m.ActionName, m.UserName)));

        this.services.GetRequiredService<IConnectionService<IEngine>>().Connect();
        // Disposing the host ends the connection, which sends the count 0 and the logout.
        this.role.Host.Dispose();

        Assert.Equal([1, (State.Login, Environment.UserName), 0, (State.Logout, Environment.UserName)], sent);
    }

    /// <summary>An IVA query with the configurations the config search finds for the cameras.</summary>
    private async Task<ForensicIvaQueryData> IvaQueryAsync(params Camera[] cameras)
    {
        var configs = await this.Queries.GetConfigsAsync(new ForensicConfigQueryData(cameras, From, To), _ => { });
        // The configurations are keyed by camera id, as the IVA query data takes them.
        return new ForensicIvaQueryData(cameras, From, To, configs.ToDictionary(c => c.Camera.Id, c => c.Config));
    }
}
