// Stand-in of the host SDK (Genetec.Sdk): the enums the project uses with the engine, reports and queries.
namespace Genetec.Sdk;

/// <summary>Kind of report query a plug-in supports.</summary>
public enum ReportQueryType
{
    CustomReport,
}

/// <summary>Error reported with a query completion.</summary>
public enum ReportError
{
    NoError,
    WebServiceAvailabilityFailure,
    InternalPluginError,
    InternalError,
}

/// <summary>Query that <see cref="ReportManager.CreateReportQuery"/> makes.</summary>
public enum ReportType
{
    /// <summary>A <see cref="Queries.CustomQuery"/>, answered by the loaded plug-in.</summary>
    Custom,
    Thumbnail,
    EntityConfiguration,
}

/// <summary>Kind of entity.</summary>
public enum EntityType
{
    Role,
    Camera,
}
