/*
 * Plots scanned Wi-Fi networks as bell curves on a canvas, with each curve centred on its channel
 * and its height set by signal strength, and fills a side panel with a channel recommendation,
 * per-channel counts, warnings and a summary. Scan results from WiFiScanService replace _networks,
 * either through RefreshAsync or through the six-second timer that StartIfNeeded starts. DrawGraph
 * and UpdateAnalysisPanel then each rebuild their visuals from a band-filtered copy of that list.
 * Zoom and pan state is shared by the coordinate mapping and the mouse handlers, and every change
 * clears and redraws the whole canvas. No drawing happens until the Loaded event has fired.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views;

public partial class AnalyzePage : UserControl
{
    // Fixed cycle of visually distinct colors, independent of the theme.
    private static readonly Color[] Palette = new[]
    {
        Color.FromRgb(0x4C, 0xAF, 0x50), Color.FromRgb(0x21, 0x96, 0xF3), Color.FromRgb(0xFF, 0x98, 0x00),
        Color.FromRgb(0xE9, 0x1E, 0x63), Color.FromRgb(0x9C, 0x27, 0xB0), Color.FromRgb(0x00, 0xBC, 0xD4),
        Color.FromRgb(0xFF, 0xEB, 0x3B), Color.FromRgb(0x79, 0x55, 0x48), Color.FromRgb(0x60, 0x7D, 0x8B),
        Color.FromRgb(0x8B, 0xC3, 0x4A), Color.FromRgb(0xFF, 0x57, 0x22), Color.FromRgb(0x3F, 0x51, 0xB5),
    };

    private readonly WiFiScanService _svc = new();
    /// <summary>
    /// Replaced as a whole by each scan and only read or assigned on the UI thread; the timer
    /// callback hands its result over through the Dispatcher.
    /// </summary>
    private List<WiFiNetworkModel> _networks = new();
    /// <summary>
    /// Holds the band combo's item text and is compared verbatim with "All", "2.4 GHz", "5 GHz", "6
    /// GHz" and each network's BandLabel.
    /// </summary>
    private string _band = "2.4 GHz";
    private System.Threading.Timer? _timer;
    /// <summary>
    /// _started makes StartIfNeeded run once; _loaded holds off all drawing until the named
    /// elements exist and have a size.
    /// </summary>
    private bool _started, _loaded;
    private int _ticking;   // 1 while a timer tick runs, so ticks never overlap
    /// <summary>
    /// Kept between 1 (whole channel range visible) and 20 by the wheel handler; a zoom of 2 shows
    /// half the range.
    /// </summary>
    private double _zoomFactor = 1.0;
    /// <summary>
    /// Fraction of the full channel range that sits at the left edge of the viewport, kept within 0
    /// to 1 - 1/_zoomFactor by ClampPan.
    /// </summary>
    private double _panOffsetX = 0.0;
    /// <summary>
    /// Pointer position and offset at the start of a drag; each move computes the new offset from
    /// these, so drift does not accumulate.
    /// </summary>
    private System.Windows.Point _panStart;
    private double _panStartOffset;
    /// <summary>
    /// One-shot timer that hides the zoom hint; each wheel step replaces it.
    /// </summary>
    private System.Threading.Timer? _zoomLabelTimer;
    private bool _isPanning = false;

    public AnalyzePage()
    {
        InitializeComponent();
        // Checkbox handlers are attached here rather than in the constructor, so toggles only
        // redraw once the page can draw.
        Loaded += (_, _) =>
        {
            _loaded = true;
            ShowLabels.Checked   += (_, _) => DrawGraph();
            ShowLabels.Unchecked += (_, _) => DrawGraph();
            ShowBssid.Checked    += (_, _) => DrawGraph();
            ShowBssid.Unchecked  += (_, _) => DrawGraph();
        };
    }

    /// <summary>
    /// Starts an immediate scan without awaiting it, then a thread-pool timer whose first tick
    /// comes after 6 seconds and repeats every 6 seconds.
    /// </summary>
    public void StartIfNeeded()
    {
        if (_started) return;
        _started = true;
        _ = RefreshAsync();
        _timer = new System.Threading.Timer(async _ =>
        {
            // Exchange stores 1 and returns the previous value, so a tick that finds 1 returns at
            // once while a slow scan is still running.
            if (Interlocked.Exchange(ref _ticking, 1) == 1) return;
            try
            {
                var data = await _svc.ScanAsync();
                // The new list is assigned and drawn on the UI thread because WPF elements may
                // only be touched there.
                Dispatcher.Invoke(() => { _networks = data; DrawGraph(); UpdateAnalysisPanel(); });
            }
            catch { }   // a failed tick or a closed window: the next tick tries again
            finally { _ticking = 0; }
        }, null, TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(6));
    }

    /// <summary>
    /// Shows the loading panel for the duration of one scan, then rebuilds the graph and the panel
    /// from the result.
    /// </summary>
    public async Task RefreshAsync()
    {
        LoadingPanel.Visibility = Visibility.Visible;
        _networks = await _svc.ScanAsync();
        DrawGraph();
        UpdateAnalysisPanel();
        // DrawGraph also hides the panel, but it returns early before layout or Loaded; this line
        // hides it in those cases too.
        LoadingPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Redraws with the current band only; the settings argument is not read here.
    /// </summary>
    public void ApplyFilters(AppSettings s) => DrawGraph();

    private void BandCombo_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        // Anything that is not a ComboBoxItem with content falls back to "All". Before Loaded,
        // both calls below return without doing anything.
        _band = (BandCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All";
        DrawGraph();
        UpdateAnalysisPanel();
    }

    private void Graph_SizeChanged(object s, SizeChangedEventArgs e) => DrawGraph();

    /// <summary>
    /// Rebuilds both canvases from scratch: grid first, so curves and labels are drawn on top of
    /// it, then the axis labels and the status texts.
    /// </summary>
    private void DrawGraph()
    {
        if (!_loaded) return;
        Graph.Children.Clear();
        YAxis.Children.Clear();
        double w = Graph.ActualWidth, h = Graph.ActualHeight;
        // Before the first layout pass the size is 0, so there is nothing to scale against yet.
        if (w <= 0 || h <= 0) return;

        var nets = GetFiltered();
        LoadingPanel.Visibility = Visibility.Collapsed;

        DrawGridLines(w, h);
        DrawYLabels(h);
        DrawCurves(nets, w, h);
        DrawXLabels(w, h);

        // Searches every network, not just the filtered ones, so the connected name still shows
        // while another band is selected.
        var conn = _networks.FirstOrDefault(n => n.IsConnected);
        ConnLabel.Text    = conn?.DisplaySsid ?? "";
        CountLabel.Text   = $"{nets.Count} networks";
        // Buckets: 0, 1, 2–3 low, 4–7 moderate, 8 or more high; for example, 5 networks gives the
        // moderate message.
        RatingText.Text   = nets.Count switch
        {
            0 => "No networks detected on " + _band + ". Try refreshing.",
            1 => "1 network on " + _band + ". No interference.",
            < 4 => $"{nets.Count} networks on {_band}. Low congestion.",
            < 8 => $"{nets.Count} networks on {_band}. Moderate congestion — see Help → Change Channel to fix this.",
            _ => $"{nets.Count} networks on {_band}. High congestion. Strongly recommend switching channels. (See Help → Change Channel for instructions.)"
        };
    }

    /// <summary>
    /// Draws dashed lines every 10 dBm from -10 to -100; the lines at multiples of 20 are brighter
    /// and thicker, and a solid baseline sits at the bottom edge.
    /// </summary>
    private void DrawGridLines(double w, double h)
    {
        // dBm gridlines -10 → -100
        for (int dbm = -10; dbm >= -100; dbm -= 10)
        {
            // With h = 300: -10 dBm gives y = 30, and -100 dBm gives y = 300, which falls on the
            // baseline.
            double y = DbmToY(dbm, h);
            bool major = dbm % 20 == 0;
            Graph.Children.Add(new Line
            {
                X1 = 0, Y1 = y, X2 = w, Y2 = y,
                Stroke = new SolidColorBrush(Color.FromArgb((byte)(major ? 50 : 25), 180, 180, 220)),
                StrokeThickness = major ? 1 : 0.5,
                StrokeDashArray = new DoubleCollection { 4, 4 }
            });
        }
        // baseline
        Graph.Children.Add(new Line
        {
            X1 = 0, Y1 = h, X2 = w, Y2 = h,
            Stroke = new SolidColorBrush(Color.FromArgb(80, 180, 180, 220)),
            StrokeThickness = 1
        });
    }

    private void DrawYLabels(double h)
    {
        // Matching the axis height to the graph makes DbmToY put each label level with its
        // gridline.
        YAxis.Height = h;
        for (int dbm = -10; dbm >= -100; dbm -= 10)
        {
            var lbl = new TextBlock { Text = $"{dbm}", FontSize = 10, Foreground = new SolidColorBrush(Helpers.ThemeHelper.OverlayColor(160)) };
            // Shifts the 10-pt label up 7 px so its text sits across the gridline rather than
            // below it.
            Canvas.SetTop(lbl, DbmToY(dbm, h) - 7);
            Canvas.SetLeft(lbl, 0);
            YAxis.Children.Add(lbl);
        }
    }

    private void DrawCurves(List<WiFiNetworkModel> nets, double w, double h)
    {
        var (chMin, chMax) = GetChannelRange();
        // Curve width scales with pixels per channel: w = 600 on 1–13 gives 600 / 14 × 1.2 ≈ 51
        // px, while 36–165 gives 600 / 131 × 1.2 ≈ 5.5 px.
        double sigmaBase = (chMax - chMin) > 0 ? (w / ((chMax - chMin) + 2) * 1.2) : w / 10.0;

        bool showLabels = ShowLabels.IsChecked == true;
        bool showBssid  = ShowBssid.IsChecked  == true;

        for (int i = 0; i < nets.Count; i++)
        {
            var net = nets[i];
            // Colour follows the network's position in the filtered list, cycling through 12
            // colours, so the same network can change colour when the list order changes.
            Color col = Palette[i % Palette.Length];
            double cx  = ChToX(net.Channel, chMin, chMax, w);

            // Skip networks far off-screen when zoomed
            if (_zoomFactor > 1.0 && (cx < -sigmaBase * 2 || cx > w + sigmaBase * 2)) continue;

            double py  = DbmToY(net.SignalDbm, h);

            // The connected network gets a denser fill and a thicker outline than the others.
            if (net.IsConnected) DrawGaussian(cx, py, sigmaBase, h, col, 90, 2.5);
            else DrawGaussian(cx, py, sigmaBase, h, col, 45, 1.5);

            if (showLabels)
            {
                // With the BSSID option on, the top label shows the BSSID instead of the name.
                string topText = showBssid ? net.Bssid : net.DisplaySsid;
                var ssidLbl = new TextBlock
                {
                    Text       = topText,
                    FontSize   = net.IsConnected ? 11 : 10,
                    FontWeight = net.IsConnected ? FontWeights.SemiBold : FontWeights.Normal,
                    Foreground = new SolidColorBrush(col),
                    MaxWidth   = 130,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // Labels start 50 px left of the peak and 20 px above it, clamped so they never
                // start off the left or top edge.
                Canvas.SetLeft(ssidLbl, Math.Max(0, cx - 50));
                Canvas.SetTop(ssidLbl,  Math.Max(0, py - 20));
                Graph.Children.Add(ssidLbl);

                var dbmLbl = new TextBlock
                {
                    Text       = $"{net.SignalDbm:F0} dBm",
                    FontSize   = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(180, col.R, col.G, col.B))
                };
                Canvas.SetLeft(dbmLbl, Math.Max(0, cx - 20));
                // The dBm label sits just above the peak but never closer than 10 px to the top.
                Canvas.SetTop(dbmLbl,  Math.Max(10, py - 7));
                Graph.Children.Add(dbmLbl);
            }
        }
    }

    /// <summary>
    /// Draws a filled normal-curve outline from the baseline up to peakY and back, spanning 3.5
    /// sigma on each side in 1-px steps.
    /// </summary>
    private void DrawGaussian(double cx, double peakY, double sigma, double h, Color col, byte fillAlpha, double strokeThickness)
    {
        double baseHeight = h - peakY;
        // A signal at or below -100 dBm puts the peak on or under the baseline, so no curve is
        // drawn for it.
        if (baseHeight <= 0) return;

        var points = new PointCollection();
        double xStart = cx - sigma * 3.5;
        // Starting and ending on the baseline closes the polygon along the bottom, so the fill
        // does not cut across the curve.
        points.Add(new System.Windows.Point(xStart, h));

        for (double x = xStart; x <= cx + sigma * 3.5; x += 1)
        {
            // Height falls as exp(-½((x−cx)/σ)²): about 61% of the peak at one sigma and about
            // 0.2% at 3.5 sigma, close enough to the baseline to end there.
            double amp = baseHeight * Math.Exp(-0.5 * Math.Pow((x - cx) / sigma, 2));
            points.Add(new System.Windows.Point(x, h - amp));
        }
        points.Add(new System.Windows.Point(cx + sigma * 3.5, h));

        Graph.Children.Add(new Polygon
        {
            Points = points,
            Fill   = new SolidColorBrush(Color.FromArgb(fillAlpha, col.R, col.G, col.B)),
            Stroke = new SolidColorBrush(col),
            StrokeThickness = strokeThickness
        });
    }

    /// <summary>
    /// Labels the whole channel range, including positions outside the zoomed viewport, just below
    /// the baseline at h + 4.
    /// </summary>
    private void DrawXLabels(double w, double h)
    {
        var (chMin, chMax) = GetChannelRange();
        int span = chMax - chMin;
        // Spans up to 14 get every channel, up to 50 every 4th, otherwise every 8th; for 36–165
        // (span 129) that gives 36, 44, … 164.
        int step = span <= 14 ? 1 : span <= 50 ? 4 : 8;
        for (int ch = chMin; ch <= chMax; ch += step)
        {
            double x = ChToX(ch, chMin, chMax, w);
            var lbl = new TextBlock { Text = ch.ToString(), FontSize = 10, Foreground = new SolidColorBrush(Helpers.ThemeHelper.OverlayColor(160)) };
            Canvas.SetLeft(lbl, x - 8);
            Canvas.SetTop(lbl, h + 4);
            Graph.Children.Add(lbl);
        }
    }

    /// <summary>
    /// Fills the side panel from the filtered networks: recommendation, channel bars, warnings and
    /// summary, each section cleared before it is rebuilt.
    /// </summary>
    private void UpdateAnalysisPanel()
    {
        if (!_loaded) return;
        var nets   = GetFiltered();
        var connN  = nets.FirstOrDefault(n => n.IsConnected);

        // Clears every section so nothing from the previous band is left on screen.
        if (nets.Count == 0)
        {
            RecommendChannel.Text = "--";
            RecommendReason.Text  = "No networks detected on this band.";
            ChannelTable.Children.Clear();
            WarningsList.Children.Clear();
            NetworkSummary.Children.Clear();
            return;
        }

        // === Recommendation ===
        var (recCh, recReason) = FindBestChannel(nets);
        // A channel of 0 means no recommendation for this band, as happens on 6 GHz.
        RecommendChannel.Text = recCh > 0 ? $"Channel {recCh}" : "N/A";
        RecommendReason.Text  = recReason;

        // === Channel Table ===
        ChannelTable.Children.Clear();
        var byChannel = nets.GroupBy(n => n.Channel).OrderBy(g => g.Key).ToList();
        // The list is non-empty at this point, so maxCount is at least 1 and the ratio below
        // cannot divide by zero.
        int maxCount   = byChannel.Max(g => g.Count());

        foreach (var grp in byChannel)
        {
            var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });

            var chLbl = new TextBlock
            {
                Text       = $"CH {grp.Key}",
                FontSize   = 11,
                Foreground = Helpers.ThemeHelper.TextSecondary,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The busiest channel gets a full 160 px bar; with a maximum of 4, a channel with 2
            // networks gets 80 px. There is a 4 px minimum.
            double ratio = (double)grp.Count() / maxCount;
            int count = grp.Count();
            var track = new Border
            {
                Background       = new SolidColorBrush(Helpers.ThemeHelper.OverlayColor(40)),
                Height           = 14,
                CornerRadius     = new System.Windows.CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Three or more networks give red, two give orange, one gives green.
            var barColor = count >= 3 ? Color.FromRgb(0xE5, 0x39, 0x35)
                         : count == 2 ? Color.FromRgb(0xFF, 0x98, 0x00)
                         : Color.FromRgb(0x4C, 0xAF, 0x50);

            var bar = new Border
            {
                Background       = new SolidColorBrush(barColor),
                Width            = Math.Max(4, ratio * 160),
                Height           = 14,
                CornerRadius     = new System.Windows.CornerRadius(2),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };

            // Both borders share one grid cell, so the coloured bar is drawn over the full-width
            // track.
            var stack = new Grid();
            stack.Children.Add(track);
            stack.Children.Add(bar);

            var cntLbl = new TextBlock
            {
                Text       = grp.Count().ToString(),
                FontSize   = 11,
                Foreground = Helpers.ThemeHelper.TextSecondary,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment   = VerticalAlignment.Center
            };

            Grid.SetColumn(chLbl, 0);
            Grid.SetColumn(stack, 1);
            Grid.SetColumn(cntLbl, 2);
            row.Children.Add(chLbl);
            row.Children.Add(stack);
            row.Children.Add(cntLbl);
            ChannelTable.Children.Add(row);
        }

        // === Warnings ===
        WarningsList.Children.Clear();
        var warnings = BuildWarnings(nets);
        if (warnings.Count == 0)
        {
            AddWarning("✓ No interference issues detected.", Color.FromRgb(0x4C, 0xAF, 0x50));
        }
        else
        {
            foreach (var (msg, col) in warnings)
                AddWarning(msg, col);
        }

        // === Network Summary ===
        NetworkSummary.Children.Clear();
        AddSummaryRow("Total networks", nets.Count.ToString());
        AddSummaryRow("Connected to", connN?.DisplaySsid ?? "—");
        if (connN != null)
        {
            AddSummaryRow("Your channel",  connN.Channel.ToString());
            AddSummaryRow("Your signal",   $"{connN.SignalDbm:F0} dBm ({Helpers.SignalHelper.GetQualityLabel(connN.SignalPercent)})");
            // Counts only the other networks on the user's channel, not the connected one itself.
            int onMyCh = nets.Count(n => n.Channel == connN.Channel && !n.IsConnected);
            AddSummaryRow("Others on same channel", onMyCh.ToString(),
                onMyCh >= 2 ? System.Windows.Media.Color.FromRgb(0xFF, 0x98, 0x00) : System.Windows.Media.Color.FromRgb(0x4C, 0xAF, 0x50));
        }
        // The connected network is excluded, so this shows the strongest neighbouring network.
        var strongest = nets.Where(n => !n.IsConnected).OrderByDescending(n => n.SignalDbm).FirstOrDefault();
        if (strongest != null) AddSummaryRow("Strongest nearby", $"{strongest.DisplaySsid} ({strongest.SignalDbm:F0} dBm)");
    }

    private void AddWarning(string msg, Color accentCol)
    {
        // Tinted card with a 3 px accent stripe on the left in the warning's colour.
        var b = new Border
        {
            CornerRadius    = new System.Windows.CornerRadius(4),
            Background      = new SolidColorBrush(Color.FromArgb(30, accentCol.R, accentCol.G, accentCol.B)),
            BorderBrush     = new SolidColorBrush(accentCol),
            BorderThickness = new System.Windows.Thickness(3, 0, 0, 0),
            Padding         = new Thickness(10, 7, 10, 7),
            Margin          = new Thickness(0, 3, 0, 3)
        };
        b.Child = new TextBlock { Text = msg, FontSize = 11, Foreground = Helpers.ThemeHelper.TextPrimary, TextWrapping = TextWrapping.Wrap };
        WarningsList.Children.Add(b);
    }

    /// <summary>
    /// Two equal columns: the label on the left and a right-aligned value that wraps, optionally in
    /// a highlight colour.
    /// </summary>
    private void AddSummaryRow(string label, string value, Color? valueColor = null)
    {
        var g = new Grid { Margin = new Thickness(0, 3, 0, 3) };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var l = new TextBlock { Text = label, FontSize = 11, Foreground = new SolidColorBrush(Helpers.ThemeHelper.TextSecondary.Color) };
        var v = new TextBlock
        {
            Text       = value,
            FontSize   = 11,
            Foreground = new SolidColorBrush(valueColor ?? Helpers.ThemeHelper.TextPrimary.Color),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            TextWrapping        = TextWrapping.Wrap
        };
        Grid.SetColumn(l, 0);
        Grid.SetColumn(v, 1);
        g.Children.Add(l);
        g.Children.Add(v);
        NetworkSummary.Children.Add(g);
    }

    // === Channel recommendation logic ===
    private (int channel, string reason) FindBestChannel(List<WiFiNetworkModel> nets)
    {
        // The 5 GHz branch is checked first, so "All" with any 5 GHz network present always
        // recommends a 5 GHz channel.
        bool is5  = _band == "5 GHz"  || (_band == "All" && nets.Any(n => n.Band == WiFiBand.GHz5));
        bool is24 = _band == "2.4 GHz" || _band == "All";

        if (is5)
        {
            int[] candidates = { 36, 40, 44, 48, 149, 153, 157, 161 };
            var byCh = nets.GroupBy(n => n.Channel).ToDictionary(g => g.Key, g => g.Count());
            // OrderBy is stable, so ties go to the earliest candidate; with no 5 GHz networks at
            // all the result is 36.
            int best = candidates.OrderBy(c => byCh.GetValueOrDefault(c, 0)).First();
            int count = byCh.GetValueOrDefault(best, 0);
            return (best, count == 0
                ? $"Channel {best} is completely free on 5 GHz."
                : $"Channel {best} has the fewest networks ({count}).");
        }

        if (is24)
        {
            int[] candidates = { 1, 6, 11 };
            // A network overlaps a candidate when it is fewer than 5 channels away: channel 3
            // counts for 1 and 6 but not for 11. Ties go to 1, then 6.
            int best = candidates.OrderBy(ch => nets.Count(n => Math.Abs(n.Channel - ch) < 5)).First();
            int count = nets.Count(n => Math.Abs(n.Channel - best) < 5);
            return (best, count == 0
                ? $"Channel {best} is free. Best choice for 2.4 GHz."
                : $"Channel {best} has fewest overlapping networks.");
        }

        // Reached only for the 6 GHz band.
        return (0, "Switch to 2.4 GHz or 5 GHz view for a recommendation.");
    }

    /// <summary>
    /// Collects coloured messages in order: at most one overlap warning, then one per congested
    /// channel, then a weak-signal warning.
    /// </summary>
    private static List<(string msg, Color col)> BuildWarnings(List<WiFiNetworkModel> nets)
    {
        var warnings = new List<(string, Color)>();

        // Channel overlap (2.4 GHz only) — only the first overlapping network is reported.
        foreach (var net in nets)
        {
            if (net.Band != WiFiBand.GHz24) continue;
            // The distance must be between 1 and 4, so networks on the same channel are not
            // reported as overlapping; they are covered by the congestion check.
            var near = nets.Where(o => o != net && o.Band == WiFiBand.GHz24 && Math.Abs(o.Channel - net.Channel) < 5 && Math.Abs(o.Channel - net.Channel) > 0).ToList();
            if (!near.Any()) continue;

            warnings.Add(($"⚠ {net.DisplaySsid} (CH {net.Channel}) overlaps with {string.Join(", ", near.Select(o => $"CH {o.Channel}"))}.",
                          Color.FromRgb(0xFF, 0x98, 0x00)));
            // Stops at the first 2.4 GHz network that has neighbours, so only one overlap warning
            // appears.
            break;
        }

        // Congested channels
        var congested = nets.GroupBy(n => n.Channel).Where(g => g.Count() >= 3 && g.Any(n => n.SignalDbm > -70));
        // A channel counts as congested with 3 or more networks, at least one of them stronger
        // than -70 dBm.
        foreach (var g in congested)
            warnings.Add(($"🔴 Channel {g.Key} has {g.Count()} networks — high interference risk.",
                          Color.FromRgb(0xE5, 0x39, 0x35)));

        // Weak connection
        var connected = nets.FirstOrDefault(n => n.IsConnected);
        // Works on the filtered list, so a weak connection is only reported while its band is
        // selected.
        if (connected != null && connected.SignalDbm < -70)
            warnings.Add(($"📶 Your signal is weak ({connected.SignalDbm:F0} dBm). Consider moving closer to your router.",
                          Color.FromRgb(0xFF, 0x98, 0x00)));

        return warnings;
    }

    /// <summary>
    /// Always returns a new list. A network is kept only if its BandLabel matches the combo text
    /// exactly.
    /// </summary>
    private List<WiFiNetworkModel> GetFiltered()
        => _band == "All" ? _networks.ToList() : _networks.Where(n => n.BandLabel == _band).ToList();

    /// <summary>
    /// "All" widens to 1–165 only when a 5 GHz network is present; any unrecognised band falls back
    /// to the 2.4 GHz range 1–13.
    /// </summary>
    private (int min, int max) GetChannelRange()
    {
        if (_band == "All")
            return _networks.Any(n => n.Band == WiFiBand.GHz5) ? (1, 165) : (1, 13);
        return _band switch
        {
            "5 GHz" => (36, 165),
            "6 GHz" => (1, 233),
            _ => (1, 13)
        };
    }

    // Maps channel → pixel X, accounting for zoom and pan
    private double ChToX(int ch, int chMin, int chMax, double w)
    {
        // With w = 600, range 1–13 and no zoom, channel 6 gives baseX = 5/12 ≈ 0.417 and x = 30 +
        // 0.417 × 540 ≈ 255. At zoom 2 with pan 0.25 it gives ≈ 210. Channels outside the range
        // map outside the padded area.
        double padding  = 30;
        double range    = Math.Max(1, chMax - chMin);
        double baseX    = (ch - chMin) / range;                       // 0..1 in full coordinate space
        double viewSpan = 1.0 / _zoomFactor;                         // fraction of range visible
        double localX   = (baseX - _panOffsetX) / viewSpan;          // 0..1 in viewport space
        return padding + localX * (w - 2 * padding);
    }

    // Inverse of ChToX
    private double XToChFrac(double x, double w)
    {
        // Returns a fraction of the full range, not a channel; multiply by (chMax − chMin) and add
        // chMin to get the channel.
        double padding  = 30;
        double localX   = (x - padding) / (w - 2 * padding);
        double viewSpan = 1.0 / _zoomFactor;
        return _panOffsetX + localX * viewSpan;                       // fraction in full coordinate space
    }

    // dBm to pixel Y: 0 dBm at top, -100 dBm at bottom
    private static double DbmToY(double dbm, double h)
        => h * (1.0 - (dbm + 100) / 100.0);

    private void Graph_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        if (!_loaded) return;
        double w = Graph.ActualWidth;
        if (w <= 0) return;
        // Pointer position as a fraction of the canvas width; this is the point the zoom is
        // anchored on.
        double mouseX = e.GetPosition(Graph).X / w; // 0..1 in viewport

        // 1.25 and 0.8 multiply to 1, so one step in followed by one step out returns to the same
        // zoom before clamping.
        double factor = e.Delta > 0 ? 1.25 : 0.8;
        double newZoom = Math.Clamp(_zoomFactor * factor, 1.0, 20.0);

        // Keep mouse position fixed during zoom
        double oldViewSpan = 1.0 / _zoomFactor;
        double newViewSpan = 1.0 / newZoom;
        // Zooming from 1 to 1.25 at the centre (0.5) moves the offset by 0.5 × (1 − 0.8) = 0.1, so
        // the view becomes 0.1–0.9 of the range.
        _panOffsetX += mouseX * (oldViewSpan - newViewSpan);

        _zoomFactor = newZoom;
        // Clamp only after storing the new zoom, because the allowed offset range depends on it.
        ClampPan();
        DrawGraph();
        ShowZoomLabel();
        e.Handled = true;
    }

    private void Graph_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // At zoom 1 ClampPan forces the offset to 0, so a drag would have no effect.
        if (_zoomFactor <= 1.0) return; // nothing to pan when zoomed out
        _isPanning = true;
        _panStart  = e.GetPosition(Graph);
        _panStartOffset = _panOffsetX;
        // Capturing the mouse keeps move and up events arriving even when the pointer leaves the
        // canvas mid-drag.
        Graph.CaptureMouse();
        Graph.Cursor = System.Windows.Input.Cursors.SizeWE;
    }

    private void Graph_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (!_isPanning) return;
        double w = Graph.ActualWidth;
        if (w <= 0) return;
        double dx = e.GetPosition(Graph).X - _panStart.X;
        // Dragging right lowers the offset, so the content follows the pointer; at zoom 2, a drag
        // across the full width shifts the view by 0.5 of the range.
        _panOffsetX = _panStartOffset - dx / w / _zoomFactor;
        ClampPan();
        DrawGraph();
    }

    private void Graph_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Runs on every button release, even when no drag started, and restores the crosshair
        // cursor.
        _isPanning = false;
        Graph.ReleaseMouseCapture();
        Graph.Cursor = System.Windows.Input.Cursors.Cross;
    }

    private void ResetZoom_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Both values must be reset together; otherwise ClampPan would keep an offset that is left
        // over from the previous zoom.
        _zoomFactor = 1.0;
        _panOffsetX = 0.0;
        DrawGraph();
        if (ZoomLabel != null) ZoomLabel.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void ClampPan()
    {
        double viewSpan = 1.0 / _zoomFactor;
        // At zoom 4 the offset may range from 0 to 0.75, so the view never runs past either end of
        // the channel range.
        _panOffsetX = Math.Clamp(_panOffsetX, 0, 1.0 - viewSpan);
    }

    private void ShowZoomLabel()
    {
        // The null checks cover the case where the hint elements are not present.
        if (ZoomLabel == null || ZoomText == null) return;
        ZoomText.Text = $"Zoom {_zoomFactor:F1}×  (scroll to zoom · drag to pan · Reset Zoom to reset)";
        ZoomLabel.Visibility = System.Windows.Visibility.Visible;
        // Disposing the earlier timer means only the latest scroll's timer hides the hint, 3
        // seconds after the last wheel step.
        _zoomLabelTimer?.Dispose();
        // The timer fires on a thread-pool thread, so hiding goes through the Dispatcher. If a
        // drag is in progress at that moment the hint stays until the next wheel step or a reset.
        _zoomLabelTimer = new System.Threading.Timer(_ =>
            Dispatcher.InvokeAsync(() => { if (!_isPanning && ZoomLabel != null) ZoomLabel.Visibility = System.Windows.Visibility.Collapsed; }),
            null, TimeSpan.FromSeconds(3), System.Threading.Timeout.InfiniteTimeSpan);
    }

    private void HowToChangeBtn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Only navigates when the application's main window is a MainWindow; otherwise the click
        // does nothing.
        if (System.Windows.Application.Current.MainWindow is MainWindow mw)
        {
            mw.NavigateToHelp("ChangeChannel");
        }
    }
}
