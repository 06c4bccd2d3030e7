/*
 * Holds user preferences and persists them as indented JSON in settings.json under the local
 * application data folder. The property initializers define the defaults. Load returns those
 * defaults whenever the file is missing, unreadable or malformed. Save creates the folder and
 * overwrites the file. Both methods swallow every exception, so failures stay silent.
 * ResetDefaults copies values back from a fresh instance but does not persist them; call Save
 * afterwards to write them out.
 */
using System.IO;
using System.Text.Json;

namespace WiFiAnalyze.Models;

public class AppSettings
{
    /// <summary>
    /// The path is static and computed once, so every instance reads and writes the same file.
    /// </summary>
    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "WiFiAnalyze", "settings.json");

    // ── Presets ───────────────────────────────────────────────────────────
    public string SsidFilter    { get; set; } = "";
    public int    MinSignalBars { get; set; } = 0;
    public bool   Show24GHz    { get; set; } = true;
    public bool   Show5GHz     { get; set; } = true;
    public bool   Show6GHz     { get; set; } = true;
    public bool   ShowSecure   { get; set; } = true;
    public bool   ShowOpen     { get; set; } = true;
    public bool   ShowHidden   { get; set; } = true;
    public bool   ShowOutOfRange { get; set; } = true;
    public bool   ShowOverlappingOnly { get; set; } = false;
    public bool   RememberFilters { get; set; } = false;

    // ── Appearance ────────────────────────────────────────────────────────
    public string Theme       { get; set; } = "Dark";
    public string ColorScheme { get; set; } = "Complement";

    // ── Signal ────────────────────────────────────────────────────────────
    public int IntervalDelaySec { get; set; } = 5;
    public int UpperBorderDbm   { get; set; } = -10;
    public int LowerBorderDbm   { get; set; } = -100;

    // ── Graph ─────────────────────────────────────────────────────────────
    public bool GraphAsTrapezoid          { get; set; } = false;
    public int  MinimalOpacityPct         { get; set; } = 20;
    public int  MaxGraphTimeSec           { get; set; } = 120;

    // ── Network List ──────────────────────────────────────────────────────
    public bool AlwaysShowEncryption      { get; set; } = false;
    public bool AutoSortNetworkList       { get; set; } = false;

    // ── Audio ─────────────────────────────────────────────────────────────
    public int BeeperVolume               { get; set; } = 100;

    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(_path))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path)) ?? new AppSettings();
        }
        catch { }
        return new AppSettings();
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Serializes every public property and replaces the whole file on each call.
            File.WriteAllText(_path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }

    /// <summary>Reset all presets to their defaults.</summary>
    public void ResetDefaults()
    {
        // ColorScheme and RememberFilters are not copied here, so they keep their current values.
        var d = new AppSettings();
        SsidFilter = d.SsidFilter; MinSignalBars = d.MinSignalBars;
        Show24GHz = d.Show24GHz; Show5GHz = d.Show5GHz; Show6GHz = d.Show6GHz;
        ShowSecure = d.ShowSecure; ShowOpen = d.ShowOpen; ShowHidden = d.ShowHidden;
        ShowOutOfRange = d.ShowOutOfRange; ShowOverlappingOnly = d.ShowOverlappingOnly;
        Theme = d.Theme;
        IntervalDelaySec = d.IntervalDelaySec;
        UpperBorderDbm = d.UpperBorderDbm; LowerBorderDbm = d.LowerBorderDbm;
        GraphAsTrapezoid   = d.GraphAsTrapezoid;
        MinimalOpacityPct  = d.MinimalOpacityPct;
        MaxGraphTimeSec    = d.MaxGraphTimeSec;
        AlwaysShowEncryption = d.AlwaysShowEncryption;
        AutoSortNetworkList  = d.AutoSortNetworkList;
        BeeperVolume = d.BeeperVolume;
    }
}
