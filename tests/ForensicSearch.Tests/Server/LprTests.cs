using System.Text.Json;
using Genetec.Sdk.Entities;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using LprIngestion;
using Microsoft.Extensions.DependencyInjection;

namespace ForensicSearch.Tests.Server;

/// <summary>The LprConfigData request of a client, checked against the LPR ingestion stand-in, and the role's LPR settings.</summary>
[Collection(ServerCollection.Name)]
public sealed class LprTests : IDisposable
{
    private readonly LprIngestionServer lpr = new(0, "lpr", "secret");
    private readonly LoadedRole role;

    public LprTests()
    {
        this.lpr.Start();
        this.role = new LoadedRole();
    }

    public void Dispose()
    {
        this.role.Dispose();
        this.lpr.Dispose();
    }

    [Fact]
    public async Task GoodConfigurationPassesBothChecksAndReachesTheWindowsCredentialStore()
    {
        // Only a configuration that passed both checks is stored; the Windows credential store (advapi32) is not here.
        await Assert.ThrowsAsync<DllNotFoundException>(() => this.ValidateAsync(this.Config()));
        // A trailing slash on either address names the same endpoints.
        await Assert.ThrowsAsync<DllNotFoundException>(() => this.ValidateAsync(
            this.Config() with { LprEffectiveV1Address = this.lpr.V1Address + "/", LprEffectiveV2Address = this.lpr.V2Address + "/" }));
    }

    [Fact]
    public async Task WrongV1AddressIsRefused()
    {
        // A reachable endpoint of the wrong kind: the V2 address given as V1.
        var result = await this.ValidateAsync(this.Config() with { LprEffectiveV1Address = this.lpr.V2Address });

        Assert.Equal(LprConfigErrorCode.WrongEffectiveV1Address, result.ErrorCode);
    }

    [Fact]
    public async Task V2AddressWithoutHttpsIsRefused()
    {
        var result = await this.ValidateAsync(this.Config() with { LprEffectiveV2Address = this.lpr.V2Address.Replace("https:", "http:") });

        Assert.Equal(LprConfigErrorCode.NoHttps, result.ErrorCode);
    }

    [Fact]
    public async Task WrongCredentialsAreRefused()
    {
        var result = await this.ValidateAsync(this.Config() with { LprPassword = "wrong" });

        Assert.Equal(LprConfigErrorCode.Unauthorized, result.ErrorCode);
    }

    [Fact]
    public void RemoteRoleChangeUpdatesTheIngestionConnectionAndTheRolesOwnChangeDoesNot()
    {
        var connection = this.role.Services.GetRequiredService<ILprIngestionConnection>();
        var remote = new LprConfig(443, this.lpr.V1Address, this.lpr.V2Address, true);

        this.SetConfiguration(this.role.Client, remote);
        // The role's own engine writes a different configuration last. The assertion shows only
        // the client's change reached the connection.
        this.SetConfiguration(this.role.Plugin.Engine, remote with { Enabled = false });

        Assert.Equal(remote, connection.LprConfig);
    }

    private LprConfigData Config() =>
        new("lpr", "secret", "443", this.lpr.V1Address, this.lpr.V2Address);

    private Task<LprConfigResult> ValidateAsync(LprConfigData data) =>
        this.role.RequestAsync<LprConfigData, LprConfigResult>(data);

    /// <summary>
    /// The change is written through the given engine, so the role sees which engine made it.
    /// </summary>
    private void SetConfiguration(Genetec.Sdk.IEngine engine, LprConfig lprConfig) =>
        engine.GetEntity<Role>(this.role.Host.RoleGuid)!.SpecificConfiguration =
            JsonSerializer.Serialize(new PluginConfig(new Version(1, 0), Constants.ServerClientCommunicationVersion, null, lprConfig));
}
