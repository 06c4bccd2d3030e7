/*
 * Checks that AppSettings survive a save and load through settings.json, that an unparsable file
 * loads as defaults, and that ResetDefaults restores the values of a new instance. The Environment
 * collection's fixture points XDG_DATA_HOME at a temporary folder, so every file touched here
 * lives under it.
 */
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Tests;

[Collection("Environment")]
public class AppSettingsTests
{
    private readonly string _file;

    public AppSettingsTests(TestEnvironment env) =>
        _file = Path.Combine(env.DataHome, "WiFiAnalyze", "settings.json");

    [Fact]
    public void SaveThenLoad_GivesTheValuesBack()
    {
        var saved = new AppSettings
        {
            Theme = "Light", ColorScheme = "Triad", IntervalDelaySec = 0, LowerBorderDbm = -80,
            GraphAsTrapezoid = true, MaxGraphTimeSec = 300, AutoSortNetworkList = true, BeeperVolume = 30
        };
        saved.Save();

        Assert.True(File.Exists(_file));
        // strict makes the comparison cover every public member of both objects, so a value that
        // is not saved or loaded fails the test.
        Assert.Equivalent(saved, AppSettings.Load(), strict: true);
    }

    [Fact]
    public void Load_GivesDefaults_WhenSettingsJsonIsUnreadable()
    {
        // Test order is not fixed, so the folder may not exist yet if this runs before the save
        // test.
        Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
        // The JSON is cut off after a key, so parsing fails.
        File.WriteAllText(_file, "{ \"Theme\": ");

        Assert.Equivalent(new AppSettings(), AppSettings.Load(), strict: true);
    }

    [Fact]
    public void ResetDefaults_PutsBackTheDefaults()
    {
        var s = new AppSettings
        {
            SsidFilter = "guest", MinSignalBars = 3, Show5GHz = false, ShowOpen = false, Theme = "Light",
            IntervalDelaySec = 0, UpperBorderDbm = -30, LowerBorderDbm = -70, GraphAsTrapezoid = true,
            MinimalOpacityPct = 80, MaxGraphTimeSec = 30, AlwaysShowEncryption = true, BeeperVolume = 0
        };
        s.ResetDefaults();

        Assert.Equivalent(new AppSettings(), s, strict: true);
    }
}
