/*
 * Supplies colours that follow the active theme. The text, surface and border brushes first look
 * up a key in the application resources. If that fails, they fall back to a fixed light or dark
 * colour chosen by IsLight, which reads the theme from SettingsPage.Current. The overlay and
 * signal-quality values are chosen from IsLight alone. Fallback and computed brushes are created
 * anew on each read, so they reflect whatever theme is set at that moment.
 */
using System.Windows;
using System.Windows.Media;

namespace WiFiAnalyze.Helpers;

/// <summary>
/// Centralises theme color access so graph colours always match the active theme.
/// </summary>
public static class ThemeHelper
{
    /// <summary>
    /// Only the exact string "Light" selects light colours. Any other value, including "Dark" or an
    /// unexpected spelling, counts as dark.
    /// </summary>
    public static bool IsLight =>
        Views.SettingsPage.Current.Theme == "Light";

    // ─ Dynamic brushes read from Application.Current.Resources ──────────────
    public static SolidColorBrush TextPrimary   => Get("TextPrimary")   ?? new SolidColorBrush(IsLight ? Color.FromRgb(0x0F, 0x0F, 0x23) : Color.FromRgb(0xEE, 0xEE, 0xF5));
    public static SolidColorBrush TextSecondary => Get("TextSecondary") ?? new SolidColorBrush(IsLight ? Color.FromRgb(0x37, 0x3C, 0x64) : Color.FromRgb(0x99, 0x99, 0xBB));
    public static SolidColorBrush TextTertiary  => Get("TextTertiary")  ?? new SolidColorBrush(IsLight ? Color.FromRgb(0x5A, 0x5F, 0x82) : Color.FromRgb(0x66, 0x66, 0x88));
    /// <summary>
    /// The resource key here, "AccentLightBrush", does not match the property name, and the same
    /// key is used in both themes.
    /// </summary>
    public static SolidColorBrush Accent        => Get("AccentLightBrush")?? new SolidColorBrush(IsLight ? Color.FromRgb(0x15, 0x65, 0xC0) : Color.FromRgb(0x42, 0xA5, 0xF5));
    public static SolidColorBrush Surface       => Get("SurfaceBrush")  ?? new SolidColorBrush(IsLight ? Colors.White                  : Color.FromRgb(0x2A, 0x2A, 0x3E));
    public static SolidColorBrush Surface2      => Get("Surface2Brush") ?? new SolidColorBrush(IsLight ? Color.FromRgb(0xE4, 0xE6, 0xF0) : Color.FromRgb(0x31, 0x31, 0x48));
    public static SolidColorBrush Border        => Get("BorderBrush")   ?? new SolidColorBrush(IsLight ? Color.FromRgb(0xB4, 0xB9, 0xD2) : Color.FromRgb(0x3A, 0x3A, 0x55));

    /// <summary>
    /// Overlay color – muted slate blue in light theme, soft lavender in dark.
    /// </summary>
    public static Color OverlayColor(byte alpha) => IsLight
        ? Color.FromArgb(alpha, 0x50, 0x5A, 0x8C)
        : Color.FromArgb(alpha, 0xB4, 0xB4, 0xDC);

    /// <summary>
    /// The alpha runs from 0 (fully transparent) to 255 (opaque) over the theme's overlay RGB.
    /// </summary>
    public static SolidColorBrush OverlayBrush(byte alpha) =>
        new(OverlayColor(alpha));

    // ─ Signal quality (adapted per theme for contrast) ────────────────────────
    /// <summary>Returns adjusted green for light theme (darker) vs dark theme (brighter).</summary>
    public static SolidColorBrush Good => IsLight
        ? new SolidColorBrush(Color.FromRgb(0x1B, 0x78, 0x37))
        : new SolidColorBrush(Color.FromRgb(0x43, 0xA0, 0x47));

    /// <summary>
    /// In the dark theme, Good, Fair and Poor reuse SignalHelper's green, yellow and red. In the
    /// light theme they use darker shades instead.
    /// </summary>
    public static SolidColorBrush Fair => IsLight
        ? new SolidColorBrush(Color.FromRgb(0x9B, 0x64, 0x00))
        : new SolidColorBrush(Color.FromRgb(0xFB, 0xC0, 0x2D));

    public static SolidColorBrush Poor => IsLight
        ? new SolidColorBrush(Color.FromRgb(0xB9, 0x1C, 0x1C))
        : new SolidColorBrush(Color.FromRgb(0xE5, 0x39, 0x35));

    private static SolidColorBrush? Get(string key)
    {
        // Returns null when the key is absent, when the resource is not a SolidColorBrush, or when
        // the lookup throws. One case is a null Application.Current. In every such case the
        // calling property falls back to its fixed colour.
        try { return Application.Current.Resources[key] as SolidColorBrush; }
        catch { return null; }
    }
}
