using System.ComponentModel;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Builder for query data for use with database connections</summary>
public interface IQueryDataBuilder
{
    /// <summary>Event raised when the data in this builder has changed</summary>
    event EventHandler DataChanged;

    /// <summary>Cameras included in the query data</summary>
    IReadOnlyCollection<Camera> Cameras { get; }

    /// <summary>Start time in UTC</summary>
    DateTime StartTimeUtc { get; }

    /// <summary>End time in UTC</summary>
    DateTime EndTimeUtc { get; }

    /// <summary>User-selected attributes</summary>
    SelectedAttributes Attributes { get; }

    /// <summary>All configurations managed by this builder</summary>
    IReadOnlyCollection<CameraAndConfig> Configs { get; }

    /// <summary>Configurations for cameras with rules updated</summary>
    IReadOnlyCollection<CameraAndConfig> ConfigsWithRule { get; }

    /// <summary>Configurations for cameras with both rules and thumbnails updated</summary>
    IReadOnlyCollection<CameraAndConfig> ConfigsWithRuleAndThumbnail { get; }

    /// <summary>True if any cameras have rules updated</summary>
    bool HasAnyWithRule { get; }

    /// <summary>True if any cameras have thumbnails updated</summary>
    bool HasAnyWithThumbnail { get; }

    /// <summary>True if any cameras have both rules and thumbnails updated</summary>
    bool HasAnyWithRuleAndThumbnail { get; }

    /// <summary>True if all cameras have rules updated</summary>
    bool HasAllRules { get; }

    /// <summary>True if all cameras have thumbnails updated</summary>
    bool HasAllThumbnails { get; }

    /// <summary>Cameras missing rules</summary>
    IEnumerable<Camera> CamerasMissingRules { get; }

    /// <summary>Cameras missing thumbnails</summary>
    IEnumerable<Camera> CamerasMissingThumbnails { get; }

    /// <summary>Data structure for intermediate query data used with Azure query connection</summary>
    IntermediateQueryData IntermediateData { get; }

    /// <summary>Sets the cameras to the given ones</summary>
    /// <param name="cameras">Cameras to set</param>
    void SetCameras(IEnumerable<Camera> cameras);

    /// <summary>Removes the given camera</summary>
    /// <param name="camera">Camera to remove along with its config data (rules, thumbnail, etc)</param>
    void RemoveCameraAndConfig(Camera camera);

    /// <summary>Sets the start and end times to the specified ones should be in UTC format</summary>
    /// <param name="startTimeUtc">Start time in UTC</param>
    /// <param name="endTimeUtc">End time in UTC</param>
    void SetTimeRange(DateTime startTimeUtc, DateTime endTimeUtc);

    /// <summary>Resets the UTC time range to its defaults</summary>
    void ResetTimeRange();

    /// <summary>Sets the attributes to the specified ones</summary>
    /// <param name="category">Category to set</param>
    /// <param name="included">Attribute values to include</param>
    /// <param name="excluded">Attribute values to exclude</param>
    void SetAttributes(Category category, IEnumerable<AttributeValue> included, IEnumerable<AttributeValue> excluded);

    /// <summary>Removes attribute value from all attributes</summary>
    /// <param name="attributeValue">Attribute value to remove</param>
    void RemoveAttribute(AttributeValue attributeValue);

    /// <summary>Resets the selected attributes to their defaults</summary>
    void ResetAttributes();

    /// <summary>Sets the configurations to the specified ones</summary>
    /// <param name="cameraAndConfigs">Camera and configurations</param>
    void SetConfigs(IEnumerable<CameraAndConfig> cameraAndConfigs);

    /// <summary>Updates the specified configuration</summary>
    /// <param name="cameraAndConfig">Camera and configuration</param>
    void UpdateConfig(CameraAndConfig cameraAndConfig);

    /// <summary>Resets the configurations to empty</summary>
    void ResetConfigs();

    /// <summary>Sets the thumbnail for given camera</summary>
    /// <param name="camera">Camera to set thumbnail for</param>
    /// <param name="thumbnail">Thumbnail to set</param>
    void SetThumbnail(Camera camera, byte[] thumbnail);

    /// <summary>Resets all thumbnails on the available cameras</summary>
    void ResetThumbnails();

    /// <summary>Clears all data stored in the builder</summary>
    void Reset();

    /// <summary>Checks if the schema for the type is ready to build</summary>
    /// <typeparam name="TQueryData">Column schema type</typeparam>
    /// <returns>True if columns exist and can build into <typeparamref name="TQueryData" /></returns>
    bool CanBuild<TQueryData>()
        where TQueryData : IQueryData;

    /// <summary>Builds a column schema of desired type</summary>
    /// <typeparam name="TQueryData">Column schema type</typeparam>
    /// <returns>Building result</returns>
    TQueryData Build<TQueryData>()
        where TQueryData : class, IQueryData;
}
