/*
 * Presents the app's settings page: it fills its controls from one shared settings object, writes
 * each control change back into that object at once, and persists it only when Save or Reset is
 * pressed. On load, the adapter list is filled first, then the control values, then the change
 * handlers, so that setting initial values does not mark the page as changed. A loading flag also
 * silences the handlers when Reset reloads the controls. A static method recolours the whole
 * application by replacing named brushes in the application resources. A status panel is rebuilt
 * from runtime, OS, adapter and network checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Views;

public partial class SettingsPage : UserControl
{
    /// <summary>
    /// Loaded once when the type is first used and shared by every page instance and by the static
    /// theme method, so edits here are live before they are saved.
    /// </summary>
    public static AppSettings Current { get; private set; } = AppSettings.Load();
    /// <summary>
    /// One-shot timer with no repeat period; only the latest one is kept, so an older timer cannot
    /// clear a newer message early.
    /// </summary>
    private System.Threading.Timer? _savedFadeTimer; // hides the "saved" text after 4s
    /// <summary>
    /// True while LoadAllValues writes into controls; every change handler returns early while it
    /// is set.
    /// </summary>
    private bool _loading = false;

    public SettingsPage()
    {
        InitializeComponent();

        Loaded += SettingsPage_Loaded;
    }

    /// <summary>
    /// Runs when WPF raises Loaded; WireEvents comes after LoadAllValues so the first fill of the
    /// controls raises no handlers and leaves Save disabled.
    /// </summary>
    private async void SettingsPage_Loaded(object sender, RoutedEventArgs e)
    {
        await PopulateAdaptersAsync();
        LoadAllValues();
        WireEvents();
        BuildSystemStatus();
        ApplyThemeNow();
    }

    // ── Load ──────────────────────────────────────────────────────────────────
    private void LoadAllValues()
    {
        // Needed on Reset, when handlers are already wired and would otherwise treat each reloaded
        // value as a user edit.
        _loading = true; // suppress events while setting values

        // Theme & color
        ThemeCombo.SelectedIndex = Current.Theme == "Light" ? 1 : 0;
        // Exactly one radio is checked: any scheme other than "Triad", including an unknown value,
        // shows as Complement.
        RbTriad.IsChecked = Current.ColorScheme == "Triad";
        RbComplement.IsChecked = Current.ColorScheme != "Triad";

        // Scan interval
        IntervalSlider.Value = Current.IntervalDelaySec;
        // Uses FormatSeconds so an interval of 0 reads as manual-only instead of "0 sec".
        IntervalLabel.Text = FormatSeconds(Current.IntervalDelaySec);

        // Lower RSSI border
        LowerDbmSlider.Value = Current.LowerBorderDbm;
        LowerDbmLabel.Text = $"{Current.LowerBorderDbm} dBm";

        // Beeper volume
        BeeperSlider.Value = Current.BeeperVolume;
        BeeperLabel.Text = $"{Current.BeeperVolume} %";

        // Minimal opacity
        OpacSlider.Value = Current.MinimalOpacityPct;
        OpacLabel.Text = $"{Current.MinimalOpacityPct} %";

        // Graph time
        GraphTimeSlider.Value = Current.MaxGraphTimeSec;
        GraphTimeLabel.Text = $"{Current.MaxGraphTimeSec} sec";

        // Graph style
        TrapezoidCb.IsChecked = Current.GraphAsTrapezoid;

        // Network list
        EncCb.IsChecked = Current.AlwaysShowEncryption;
        SortCb.IsChecked = Current.AutoSortNetworkList;

        // Save button: nothing changed yet
        SaveBtn.IsEnabled = false;
        // Also clears any leftover "unsaved" or "saved" text from an earlier edit.
        SavedLabel.Text = "";

        // Reset only after every control is set, so handlers raised by those assignments still see
        // the flag.
        _loading = false;
    }

    // ── Wire events (label updates while dragging) ────────────────────────────
    private void WireEvents()
    {
        // Each handler copies the new control value into Current at once and enables Save; nothing
        // is written to disk until Save or Reset.
        ThemeCombo.SelectionChanged += (_, _) => {
            if (_loading) return;
            // Index 1 maps to Light and every other index to Dark, matching the mapping used in
            // LoadAllValues.
            Current.Theme = ThemeCombo.SelectedIndex == 1 ? "Light" : "Dark";
            // The theme applies as soon as it is picked, before saving.
            ApplyThemeNow();
            MarkChanged();
        };
        RbTriad.Checked += (_, _) => { if (!_loading) { Current.ColorScheme = "Triad"; MarkChanged(); } };
        RbComplement.Checked += (_, _) => { if (!_loading) { Current.ColorScheme = "Complement"; MarkChanged(); } };
        // Only marks the page changed; the chosen adapter is not copied into Current here.
        AdapterCombo.SelectionChanged += (_, _) => { if (!_loading) MarkChanged(); };

        IntervalSlider.ValueChanged += (_, _) => {
            if (_loading) return;
            // The cast truncates toward zero, so a fractional slider position such as 4.7 is
            // stored and shown as 4.
            int v = (int)IntervalSlider.Value; IntervalLabel.Text = FormatSeconds(v);
            Current.IntervalDelaySec = v; MarkChanged();
        };
        LowerDbmSlider.ValueChanged += (_, _) => {
            if (_loading) return;
            int v = (int)LowerDbmSlider.Value; LowerDbmLabel.Text = $"{v} dBm";
            Current.LowerBorderDbm = v; MarkChanged();
        };
        BeeperSlider.ValueChanged += (_, _) => {
            if (_loading) return;
            int v = (int)BeeperSlider.Value; BeeperLabel.Text = $"{v} %";
            Current.BeeperVolume = v; MarkChanged();
        };
        OpacSlider.ValueChanged += (_, _) => {
            if (_loading) return;
            int v = (int)OpacSlider.Value; OpacLabel.Text = $"{v} %";
            Current.MinimalOpacityPct = v; MarkChanged();
        };
        GraphTimeSlider.ValueChanged += (_, _) => {
            if (_loading) return;
            int v = (int)GraphTimeSlider.Value; GraphTimeLabel.Text = $"{v} sec";
            Current.MaxGraphTimeSec = v; MarkChanged();
        };
        TrapezoidCb.Checked += (_, _) => { if (!_loading) { Current.GraphAsTrapezoid = true; MarkChanged(); } };
        TrapezoidCb.Unchecked += (_, _) => { if (!_loading) { Current.GraphAsTrapezoid = false; MarkChanged(); } };
        EncCb.Checked += (_, _) => { if (!_loading) { Current.AlwaysShowEncryption = true; MarkChanged(); } };
        EncCb.Unchecked += (_, _) => { if (!_loading) { Current.AlwaysShowEncryption = false; MarkChanged(); } };
        SortCb.Checked += (_, _) => { if (!_loading) { Current.AutoSortNetworkList = true; MarkChanged(); } };
        SortCb.Unchecked += (_, _) => { if (!_loading) { Current.AutoSortNetworkList = false; MarkChanged(); } };

        ResetBtn.Click += ResetBtn_Click;
        SaveBtn.Click += SaveBtn_Click;
    }

    // ── Save ──────────────────────────────────────────────────────────────────
    public void SaveBtn_Click(object sender, RoutedEventArgs e)
    {
        Current.Save();
        ShowSaved("✓  Settings saved");

        // Close the overlay hosted by MainWindow
        if (Application.Current.MainWindow is MainWindow main)
            main.CloseSettingsOverlay();
    }

    /// <summary>
    /// Called by every change handler, so any edit re-enables Save even after a previous save
    /// disabled it.
    /// </summary>
    private void MarkChanged()
    {
        // Enable Save button and show a subtle "unsaved" indicator
        SaveBtn.IsEnabled = true;
        SavedLabel.Text = "Unsaved changes — press Save";
        SavedLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)); // amber
    }

    /// <summary>
    /// Shows a success message, disables Save until the next edit, and schedules the message to
    /// clear after 4 seconds.
    /// </summary>
    private void ShowSaved(string msg)
    {
        SavedLabel.Text = msg;
        SavedLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0xBB, 0x6A));
        SaveBtn.IsEnabled = false; // re-disable until next change
        _savedFadeTimer?.Dispose();
        // The timer callback runs on a thread-pool thread, so the label is cleared through the
        // Dispatcher on the UI thread.
        _savedFadeTimer = new System.Threading.Timer(_ => Dispatcher.InvokeAsync(() => SavedLabel.Text = ""),
            null, TimeSpan.FromSeconds(4), System.Threading.Timeout.InfiniteTimeSpan);
    }

    // ── Reset ─────────────────────────────────────────────────────────────────
    private void ResetBtn_Click(object sender, RoutedEventArgs e)
    {
        // Save comes before LoadAllValues, so the controls show the values that were written to
        // disk.
        Current.ResetDefaults();
        Current.Save();
        LoadAllValues();
        ApplyThemeNow();
        // Must come after LoadAllValues, which clears SavedLabel and would otherwise erase this
        // message.
        ShowSaved("✓  Reset to defaults and saved");
    }

    /// <summary>
    /// Static, so it can be called from elsewhere using only the shared Current; it overwrites the
    /// same set of resource keys in both branches, so elements that look these keys up dynamically
    /// switch colours without rebuilding.
    /// </summary>
    public static void ApplyThemeNow()
    {
        // Any theme value other than "Light" falls through to the dark palette.
        bool isLight = Current.Theme == "Light";
        var res      = Application.Current.Resources;

        // Local helper that builds an opaque brush and stores it under the given resource key,
        // replacing the previous brush.
        void S(string key, byte r, byte g, byte b) =>
            res[key] = new SolidColorBrush(Color.FromRgb(r, g, b));

        if (isLight)
        {
            // Surfaces
            S("BgBrush",            240, 242, 248);
            S("SurfaceBrush",       255, 255, 255);
            S("Surface2Brush",      228, 230, 240);
            S("BorderBrush",        180, 185, 210);
            S("AccentBrush",         21, 101, 192);
            S("AccentLightBrush",    21, 101, 192);

            // Text — all dark with good contrast on light backgrounds
            S("TextPrimary",         15,  15,  35);   // near-black, high contrast
            S("TextSecondary",       55,  60, 100);   // dark slate, readable
            S("TextTertiary",        90,  95, 130);   // medium, still readable

            S("GoodBrush",           27, 120,  55);
            S("FairBrush",          155, 100,   0);
            S("PoorBrush",          185,  28,  28);

            S("HoverBrush",         210, 215, 235);
            S("TabHoverBrush",      200, 210, 230);
            S("DropdownBrush",      245, 246, 252);
            S("ComboItemBrush",     245, 246, 252);
            S("ComboItemHoverBrush",220, 225, 245);

            // The backdrop uses an explicit alpha so content behind the overlay stays partly
            // visible.
            res["OverlayBackdrop"] = new SolidColorBrush(Color.FromArgb(180, 200, 205, 220));
        }
        else
        {
            // Surfaces
            S("BgBrush",            0x1E, 0x1E, 0x2E);
            S("SurfaceBrush",       0x2A, 0x2A, 0x3E);
            S("Surface2Brush",      0x31, 0x31, 0x48);
            S("BorderBrush",        0x3A, 0x3A, 0x55);
            S("AccentBrush",        0x15, 0x65, 0xC0);
            S("AccentLightBrush",   0x42, 0xA5, 0xF5);

            // Text
            S("TextPrimary",        0xEE, 0xEE, 0xF5);
            S("TextSecondary",      0x99, 0x99, 0xBB);
            S("TextTertiary",       0x66, 0x66, 0x88);

            S("GoodBrush",          0x43, 0xA0, 0x47);
            S("FairBrush",          0xFB, 0xC0, 0x2D);
            S("PoorBrush",          0xE5, 0x39, 0x35);

            S("HoverBrush",         0x2A, 0x2A, 0x4A);
            S("TabHoverBrush",      0x22, 0x33, 0x4A);
            S("DropdownBrush",      0x25, 0x25, 0x35);
            S("ComboItemBrush",     0x2A, 0x2A, 0x3E);
            S("ComboItemHoverBrush",0x3A, 0x3A, 0x5E);

            res["OverlayBackdrop"] = new SolidColorBrush(Color.FromArgb(204, 0x00, 0x00, 0x18));
        }
    }

    // ── Populate WiFi adapters ────────────────────────────────────────────────
    private async System.Threading.Tasks.Task PopulateAdaptersAsync()
    {
        // Entry 0 is always "Auto-detect", and it stays selected even when adapter enumeration
        // throws and is swallowed.
        AdapterCombo.Items.Clear();
        AdapterCombo.Items.Add(new ComboBoxItem { Content = "Auto-detect" });
        try
        {
            foreach (var nic in System.Net.NetworkInformation.NetworkInterface
                .GetAllNetworkInterfaces())
                if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                    AdapterCombo.Items.Add(new ComboBoxItem { Content = nic.Name });
        }
        catch { }
        AdapterCombo.SelectedIndex = 0;
        // Nothing here is truly asynchronous; the method finishes synchronously, and this await
        // only satisfies the async signature.
        await System.Threading.Tasks.Task.CompletedTask;
    }

    // ── System status ─────────────────────────────────────────────────────────
    public void BuildSystemStatus()
    {
        StatusPanel.Children.Clear();
        // Fix is a link target shown only for a failed check; null means no link column for that
        // row.
        var checks = new List<(string Name, bool Ok, string Detail, string? Fix)>();

        string fw = RuntimeInformation.FrameworkDescription;
        // Passes when the runtime major version is 8 or higher, for example 8 or 9; 6 or 7 would
        // fail.
        bool dotnetOk = Environment.Version.Major >= 8;
        checks.Add((".NET Runtime", dotnetOk, fw,
            dotnetOk ? null : "https://dotnet.microsoft.com/download/dotnet/8.0"));

        var osVer = Environment.OSVersion.Version;
        bool windowsOk = osVer.Major >= 10;
        // Build numbers of 22000 and above under major version 10 are labelled Windows 11, for
        // example build 22631 gives "Windows 11 (Build 22631)", while build 19045 gives "Windows
        // 10 (Build 19045)".
        string osLabel = osVer.Major == 10 && osVer.Build >= 22000 ? "Windows 11"
                       : $"Windows {osVer.Major}";
        checks.Add(("Windows version", windowsOk, $"{osLabel} (Build {osVer.Build})",
            windowsOk ? null : "https://microsoft.com/windows"));

        bool wifiAdapter = System.Net.NetworkInformation.NetworkInterface
            .GetAllNetworkInterfaces().Any(n =>
                n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211);
        checks.Add(("WiFi adapter", wifiAdapter,
            wifiAdapter ? "Detected" : "No adapter found — scanning disabled", null));

        // Counts as connected when any non-loopback interface is up and has at least one gateway;
        // no outside host is contacted.
        bool net = System.Net.NetworkInformation.NetworkInterface
            .GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                n.GetIPProperties().GatewayAddresses.Count > 0);   // a route out of the local link
        checks.Add(("Internet access", net,
            net ? "Connected" : "No connection — Speed Test unavailable", null));

        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // Always reported as OK; when the assembly has no version the label falls back to v1.0.
        checks.Add(("WiFi Analyze", true,
            $"v{version?.Major ?? 1}.{version?.Minor ?? 0}", null));

        bool allOk = checks.All(c => c.Ok);
        // A faint tint from the low alpha of 20 plus a solid border, green when every check passes
        // and red when any one fails.
        StatusBorder.Background = new SolidColorBrush(
            Color.FromArgb(20, allOk ? (byte)0x2E : (byte)0xE5,
                               allOk ? (byte)0x7D : (byte)0x39,
                               allOk ? (byte)0x32 : (byte)0x35));
        StatusBorder.BorderBrush = new SolidColorBrush(
            allOk ? Color.FromRgb(0x2E, 0x7D, 0x32) : Color.FromRgb(0xE5, 0x39, 0x35));

        foreach (var (name, ok, detail, fix) in checks)
        {
            var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The fourth 48-pixel column exists only on rows with a fix link, so passing rows keep
            // three columns.
            if (fix is not null) row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

            var dot = new Ellipse { Width = 10, Height = 10, Fill = new SolidColorBrush(ok ? Color.FromRgb(0x4C, 0xAF, 0x50) : Color.FromRgb(0xE5, 0x39, 0x35)), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(dot, 0); row.Children.Add(dot);

            // Reads the current theme's text brush, so calling ApplyThemeNow before this method
            // decides the row colours; white is the fallback if the key is missing.
            var nameText = new TextBlock { Text = name, FontSize = 12, Foreground = Application.Current.Resources["TextPrimary"] as SolidColorBrush ?? new SolidColorBrush(Colors.White), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(nameText, 1); row.Children.Add(nameText);

            var detailText = new TextBlock { Text = detail, FontSize = 12, Foreground = ok ? Application.Current.Resources["TextPrimary"] as SolidColorBrush ?? new SolidColorBrush(Colors.White) : new SolidColorBrush(Color.FromRgb(0xE5, 0x39, 0x35)), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(detailText, 2); row.Children.Add(detailText);

            if (fix is not null)
            {
                var fixLink = new Hyperlink { NavigateUri = new Uri(fix) };
                fixLink.Inlines.Add("Fix ↗");
                fixLink.RequestNavigate += (s, e) =>
                {
                    // Opens the link through the shell; any launch failure is swallowed, and the
                    // event is marked handled either way.
                    try { Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); }
                    catch { }
                    e.Handled = true;
                };
                var tb = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                tb.Inlines.Add(fixLink);
                Grid.SetColumn(tb, 3); row.Children.Add(tb);
            }

            StatusPanel.Children.Add(row);
        }

        var summary = new TextBlock { Text = allOk ? "✓  All systems ready" : "⚠  Issues detected above", FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(allOk ? Color.FromRgb(0x81, 0xC7, 0x84) : Color.FromRgb(0xFF, 0xCC, 0x80)), Margin = new Thickness(0, 8, 0, 0) };
        StatusPanel.Children.Add(summary);
    }
    /// <summary>
    /// Example: 0 gives "Off (manual only)" and 15 gives "15 sec".
    /// </summary>
    private static string FormatSeconds(int v) => v == 0 ? "Off (manual only)" : $"{v} sec";
}

internal static class Extensions
{
    /// <summary>
    /// Runs the action on the object and returns that same object, so setup can be chained inside
    /// an expression.
    /// </summary>
    public static T Also<T>(this T obj, Action<T> action) { action(obj); return obj; }
}
