/*
 * Unit tests of the VidosLite VCA configuration types. They cover task mapping parsed from script
 * comments, a nested tag list read from bytes and written back unchanged, and refusal of an
 * overlong tag. They also cover renaming a name tag and reading back negative camera-setting
 * floats.
 */
using System.Text;
using Britetec.VidosLite;

namespace ForensicSearch.Tests.VidosLite;

public class VcaConfigurationTests
{
    [Fact]
    public void TaskMapping_OfRuleEngineScript_GivesTaskIdsAndNames()
    {
        const string script = """
            //@Task T:2 I:1 "Entry line"
            int a = 1;
            //@Task T:3 I:2 "Gate"
            int b = 2;
            """;

        var mapping = VcaScript.GetVCATaskMapping(script);

        // Ordering by task id makes the check independent of the mapping's enumeration order; T:2
        // is expected as Crossing Lines and T:3 as Loitering.
        Assert.Equal(
            [(1, "Entry line", "Crossing Lines"), (2, "Gate", "Loitering")],
            mapping.Select(m => (m.Key, m.Value.Name, m.Value.TypeName)).OrderBy(m => m.Key));
    }

    [Fact]
    public void TagList_ReadFromBytesAndWrittenBack_GivesSameBytes()
    {
        byte[] viproc = [0x00, 0x0A, 0x03, 0x11, 0x00, 0x03, 0x00, 0x02, 0xAB, 0xCD, 0, 0, 0, 0];
        byte[] script = Encoding.ASCII.GetBytes("//@Task T:2 I:1 \"Entry line\"");
        // Length bytes are computed from the inner arrays, so the nesting stays consistent if the
        // script text changes.
        byte[] ruleEngine = [0x08, 0x00, 0x01, 0x06, 0x00, 0x11, 0x00, (byte)(script.Length + 4),
            0x01, 0x01, 0x06, 0x00, .. script, 0, 0, 0, 0];
        byte[] bytes = [0x00, 0x0A, 0x03, 0x11,
            0x00, 0x10, 0x00, (byte)(viproc.Length + 1), 0x00, .. viproc,
            0x00, 0x10, 0x00, (byte)(ruleEngine.Length + 1), 0x00, .. ruleEngine, 0, 0, 0, 0];

        var config = new VcaConfiguration(bytes);
        // After flushing, the buffer must equal the input byte for byte.
        config.FlushCache();

        Assert.Equal(bytes, config.Buffer);
        Assert.Equal(viproc, config.GetViproc().Buffer);
        Assert.Equal("//@Task T:2 I:1 \"Entry line\"", config.GetScriptTag().Text);
    }

    [Fact]
    public void TagRunningPastTheEnd_IsRefused_AndGivesAnEmptyConfiguration()
    {
        byte[] bytes = [0x00, 0x0A, 0x03, 0x11, 0x00, 0x03, 0x00, 0x20, 0xAB, 0xCD, 0, 0, 0, 0];

        // The expected result is an Id of zero and an eight-byte zero buffer.
        var config = new VcaConfiguration(bytes);

        Assert.Equal(0u, config.Id);
        Assert.Equal(new byte[8], config.Buffer);
    }

    [Fact]
    public void ConfigName_RenamedToAShorterName_ReadsTheNewName()
    {
        var tag = new VcaConfigName { Name = "Entrance hall" };

        tag.Name = "Gate";

        Assert.Equal("Gate", tag.Name);
        // Length must shrink with the shorter name rather than keep the first name's size.
        Assert.Equal(8u, tag.Length);
    }

    [Fact]
    public void CameraSettings_NegativeRatiosAndDistortions_ReadBackAsWritten()
    {
        var settings = new VcaCameraSettings { PricipalPointRatioPresent = true, RadialDistortionPresent = true };

        settings.PrincipalPointRatioX = -0.25f;
        settings.RadialDistortionK1 = -0.5f;
        settings.RadialDistortionK2 = -0.125f;

        // The tolerance allows small differences but still requires each negative sign to read
        // back.
        Assert.Equal(-0.25f, settings.PrincipalPointRatioX, 0.0001f);
        Assert.Equal(-0.5f, settings.RadialDistortionK1, 0.0001f);
        Assert.Equal(-0.125f, settings.RadialDistortionK2, 0.0001f);
    }
}
