namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

/// <summary>
/// Ids and names shared by the server role and its clients: the role's plug-in id and the ids of
/// the custom reports the role answers.
/// </summary>
public static class Constants
{
    /// <summary>The plug-in id of the server role (its descriptor's PluginGuid, a role's SubType).</summary>
    public static readonly Guid ServerPlugin = new("8fd340e9-1c88-4e8a-a009-b5ade9526482");

    /// <summary>The name of the server role.</summary>
    public const string RoleName = "Forensic Search";

    /// <summary>
    /// The version of the protocol between server and client; the role writes it into its
    /// configuration so a client can check that it speaks the same.
    /// </summary>
    public static readonly Version ServerClientCommunicationVersion = new(1, 0);

    /// <summary>Answers the role's PluginConfig (versions).</summary>
    public static readonly Guid VersionQuery = new("d4126327-41b1-4810-bdca-a37e77237fe9");

    /// <summary>Answers the role's ServerState.</summary>
    public static readonly Guid StateQuery = new("16879c3c-7020-4239-94a9-8aa00c688a41");

    /// <summary>Answers the progress and new events of a running search; FilterData is its query id as JSON.</summary>
    public static readonly Guid PollingQuery = new("fdd15eb3-9457-483c-839e-c4570f0cb008");

    /// <summary>Runs a config search; FilterData is a ForensicConfigQueryData as JSON.</summary>
    public static readonly Guid ConfigQuery = new("3c39381b-12c9-4efc-974c-8492b3a7d201");

    /// <summary>Runs an IVA search; FilterData is a ForensicIvaQueryData as JSON.</summary>
    public static readonly Guid ForensicIvaQuery = new("fe69380d-4bcf-42fe-8d56-f421c4124202");

    /// <summary>Answers the attributes stored for cameras and a time range; FilterData is a DatabaseAvailableAttributeQueryData as JSON.</summary>
    public static readonly Guid DatabaseAvailableAttributeQuery = new("b855f560-8322-454f-b862-ef9977414e0f");

    /// <summary>Answers the stored observations matching attributes; FilterData is a DatabaseAttributeQueryData as JSON.</summary>
    public static readonly Guid DatabaseAttributeQuery = new("750ac747-0758-4ae8-9caf-079da565a433");
}
