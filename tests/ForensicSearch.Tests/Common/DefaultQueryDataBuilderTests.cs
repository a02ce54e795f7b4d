/*
 * Drives DefaultQueryDataBuilder through its setters and checks what CanBuild reports and what
 * Build gives for config, IVA and attribute queries. Each test uses a fresh builder. Every camera
 * gets a new Guid, so two cameras with the same name still differ.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace ForensicSearch.Tests.Common;

public class DefaultQueryDataBuilderTests
{
    private static readonly DateTime Start = new(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime End = Start.AddHours(1);

    private static Camera Cam(string name) => new(Guid.NewGuid(), name, "Fixed", false, null, null, null);

    /// <summary>
    /// A configuration that counts as a rule, matching the first row of the theory below.
    /// </summary>
    private static CameraAndConfig WithRule(Camera camera) => new(camera, new CameraConfig(camera, "Task 1 Line", [0, 7], null));

    [Fact]
    public void Queries_hold_the_selected_cameras_and_time_range_and_only_configs_with_a_rule()
    {
        var builder = new DefaultQueryDataBuilder();
        Camera a = Cam("A"), b = Cam("B");
        builder.SetCameras([a, b]);
        builder.SetTimeRange(Start, End);

        var config = builder.Build<ForensicConfigQueryData>();
        Assert.Equal([a, b], config.Cameras);
        Assert.Equal((Start, End), (config.StartTimeUtc, config.EndTimeUtc));
        // No camera has a configuration yet, so no IVA query can be built.
        Assert.False(builder.CanBuild<ForensicIvaQueryData>());

        builder.UpdateConfig(WithRule(b));
        var iva = builder.Build<ForensicIvaQueryData>();
        // Only b has a configuration, so only b goes into the IVA query.
        Assert.Equal([b], iva.Cameras);
        Assert.Equal(b, Assert.Single(iva.Configs, c => c.Key == b.Id).Value.Camera);
        Assert.Equal((Start, End), (iva.StartTimeUtc, iva.EndTimeUtc));
    }

    /// <summary>
    /// A Task script with a non-zero byte counts; a script without Task, all-zero bytes or an empty
    /// script does not.
    /// </summary>
    [Theory]
    [InlineData("Task 1 Line", new byte[] { 0, 7 }, true)]
    [InlineData("Rule 1 Line", new byte[] { 0, 7 }, false)]
    [InlineData("Task 1 Line", new byte[] { 0, 0 }, false)]
    [InlineData("", new byte[] { 7 }, false)]
    public void A_config_counts_as_a_rule_only_with_a_Task_script_and_a_non_zero_Vipro_byte(string script, byte[] vipro, bool isRule)
    {
        var builder = new DefaultQueryDataBuilder();
        var camera = Cam("A");
        builder.SetCameras([camera]);
        builder.SetConfigs([new CameraAndConfig(camera, new CameraConfig(camera, script, vipro, null))]);

        Assert.Equal(isRule, builder.CanBuild<ForensicIvaQueryData>());
    }

    [Fact]
    public void Kept_cameras_keep_their_config_when_the_selection_changes()
    {
        var builder = new DefaultQueryDataBuilder();
        Camera a = Cam("A"), b = Cam("B");
        builder.SetCameras([a, b]);
        builder.SetConfigs([WithRule(a), WithRule(b)]);

        // b is kept together with its configuration, a is dropped, and C comes without one, so the
        // IVA query holds only b.
        builder.SetCameras([b, Cam("C")]);

        Assert.Equal([b], builder.Build<ForensicIvaQueryData>().Cameras);
    }

    [Fact]
    public void An_attribute_query_holds_the_selected_attributes_and_needs_a_category()
    {
        var builder = new DefaultQueryDataBuilder();
        var camera = Cam("A");
        builder.SetCameras([camera]);
        // No category has been set yet, so no attribute query can be built.
        Assert.False(builder.CanBuild<DatabaseAttributeQueryData>());

        builder.SetAttributes(Category.Person, [new AttributeValue("top_color", "blue")], [new AttributeValue("gender", "male")]);
        var query = builder.Build<DatabaseAttributeQueryData>();

        Assert.Equal([camera], query.Cameras);
        Assert.Equal(Category.Person, query.SelectedAttributes.Category);
        Assert.Equal([new AttributeValue("top_color", "blue")], query.SelectedAttributes.Included);
        Assert.Equal([new AttributeValue("gender", "male")], query.SelectedAttributes.Excluded);
    }

    [Fact]
    public void A_config_query_over_more_than_ten_cameras_cannot_be_built()
    {
        var builder = new DefaultQueryDataBuilder();
        // Eleven cameras, one more than the limit of ten.
        builder.SetCameras(Enumerable.Range(0, 11).Select(i => Cam("C" + i)));

        Assert.False(builder.CanBuild<ForensicConfigQueryData>());
        // Build throws when CanBuild is false, instead of returning a query.
        Assert.Throws<InvalidOperationException>(() => builder.Build<ForensicConfigQueryData>());
    }
}
