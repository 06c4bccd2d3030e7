/*
 * Converts a signal reading into display values. GetBrush and GetColor sort a dBm value into the
 * same five colour bands, with cut points at -50, -60, -70 and -80. DbmToPercent scales dBm
 * linearly to 0–100, and GetQualityLabel sorts a percentage into five labels. The methods hold no
 * state, so a caller can pass DbmToPercent's result straight to GetQualityLabel.
 */
using System.Windows.Media;

namespace WiFiAnalyze.Helpers;

public static class SignalHelper
{
    /// <summary>Returns a color dot (brush) for the given dBm value.</summary>
    public static SolidColorBrush GetBrush(double dbm) =>
        dbm switch
        {
            > -50  => new SolidColorBrush(Color.FromRgb(0x43, 0xA0, 0x47)), // green
            > -60  => new SolidColorBrush(Color.FromRgb(0x8B, 0xC3, 0x4A)), // yellow-green
            > -70  => new SolidColorBrush(Color.FromRgb(0xFB, 0xC0, 0x2D)), // yellow
            > -80  => new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)), // amber
            _      => new SolidColorBrush(Color.FromRgb(0xE5, 0x39, 0x35))  // red
        };

    /// <summary>
    /// Uses the same thresholds and colours as GetBrush, so a change to one band must be made in
    /// both.
    /// </summary>
    public static Color GetColor(double dbm) =>
        dbm switch
        {
            > -50  => Color.FromRgb(0x43, 0xA0, 0x47),
            > -60  => Color.FromRgb(0x8B, 0xC3, 0x4A),
            > -70  => Color.FromRgb(0xFB, 0xC0, 0x2D),
            > -80  => Color.FromRgb(0xFF, 0x98, 0x00),
            _      => Color.FromRgb(0xE5, 0x39, 0x35)
        };

    public static string GetQualityLabel(int pct) =>
        pct switch
        {
            >= 80 => "EXCELLENT",
            >= 60 => "GOOD",
            >= 40 => "FAIR",
            >= 20 => "POOR",
            _     => "WEAK"
        };

    public static int DbmToPercent(double dbm)
    {
        if (dbm >= -50) return 100;
        if (dbm <= -100) return 0;
        // Values between the two clamps map linearly. For example, -72.3 dBm gives 2 × 27.7 =
        // 55.4, and the cast truncates that to 55 (GOOD).
        return (int)(2.0 * (dbm + 100));
    }
}
