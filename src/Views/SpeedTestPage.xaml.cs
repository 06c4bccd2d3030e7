/*
 * Runs a user-triggered network test: latency and jitter by ICMP ping, then download and upload
 * throughput against fixed HTTP endpoints. Results are shown as text, as a two-arc gauge drawn on
 * a canvas, and in a short history list. StartBtn_Click drives the steps in order and moves the
 * progress bar between them; an exception from any step ends the run with a failure message.
 * Results are appended to _history so that a resize can redraw the gauge from the latest run. The
 * drawing helpers rebuild GaugeCanvas from scratch on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views;

public partial class SpeedTestPage : UserControl
{
    /// <summary>
    /// Stops a second run from starting while one is still awaiting. It is cleared once the run
    /// ends, whether it succeeded or failed.
    /// </summary>
    private bool _running;
    /// <summary>
    /// Requests 10,000,000 bytes, which MeasureDownloadAsync times as a single transfer.
    /// </summary>
    private const string DownloadUrl = "https://speed.cloudflare.com/__down?bytes=10000000";
    private const string UploadUrl   = "https://speed.cloudflare.com/__up";
    /// <summary>
    /// Only the last entry is read, when redrawing on resize. Entries are appended without limit,
    /// while the visible panel is capped separately at five rows.
    /// </summary>
    private readonly List<(DateTime Time, double PingMs, double Jitter, double Download, double Upload)> _history = new();

    public SpeedTestPage()
    {
        InitializeComponent();
        // On an empty list, LastOrDefault yields a tuple of zeros, so the gauge redraws with only
        // its background arc.
        SizeChanged += (_, _) => { var last = _history.LastOrDefault(); DrawGauge(last.Download, last.Upload); };
        // Before layout, ActualWidth is 0 and DrawGauge returns early. Loaded draws the empty
        // gauge once the canvas has a size.
        Loaded      += (_, _) => DrawGauge(0, 0);
    }

    /// <summary>
    /// The steps run one after another; overlapping them would let the transfers and pings share
    /// the link and skew each figure.
    /// </summary>
    private async void StartBtn_Click(object sender, RoutedEventArgs e)
    {
        if (_running) return;
        _running = true;
        StartBtn.IsEnabled = false;
        PingValue.Text     = "--";
        JitterValue.Text   = "--";
        DownloadValue.Text = "--";
        UploadValue.Text   = "--";
        TestProgress.Value = 0;

        try
        {
            // Ping
            StatusText.Text    = "Testing latency...";
            TestProgress.Value = 10;
            // Ten pings of up to about 2.1 s each. If none succeed it throws PingException, which
            // the catch below turns into the status message.
            var (ping, jitter) = await MeasurePingAsync("1.1.1.1", 10);
            PingValue.Text   = $"{ping:F0}";
            JitterValue.Text = $"{jitter:F1}";
            TestProgress.Value = 30;

            // Download
            StatusText.Text  = "Testing download speed...";
            var down = await MeasureDownloadAsync();
            DownloadValue.Text = $"{down:F2}";
            TestProgress.Value = 70;

            // Upload (small payload)
            StatusText.Text    = "Testing upload speed...";
            var up = await MeasureUploadAsync();
            UploadValue.Text   = $"{up:F2}";
            TestProgress.Value = 100;

            // The gauge, history row and _history change only after all three measurements
            // succeed. A failed run leaves the previous drawing and history in place.
            StatusText.Text = $"Test complete — {DateTime.Now:HH:mm:ss}";
            DrawGauge(down, up);
            AddHistoryRow(ping, jitter, down, up);
            _history.Add((DateTime.Now, ping, jitter, down, up));
        }
        catch (Exception ex)
        {
            StatusText.Text = "Test failed: " + ex.Message;
        }

        // Reached after success or after any exception, since the catch handles every Exception
        // type.
        _running = false;
        StartBtn.IsEnabled = true;
    }

    /// <summary>
    /// Failed or timed-out pings are skipped rather than counted. Jitter is the mean absolute
    /// difference between consecutive successful times: for 10, 14 and 12 ms the differences are 4
    /// and 2, giving jitter 3 ms and an average of 12 ms.
    /// </summary>
    private static async Task<(double ping, double jitter)> MeasurePingAsync(string host, int count)
    {
        var times = new List<double>();
        using var ping = new System.Net.NetworkInformation.Ping();
        for (var i = 0; i < count; i++)
        {
            try
            {
                var r = await ping.SendPingAsync(host, 2000);
                if (r.Status == IPStatus.Success) times.Add(r.RoundtripTime);
            }
            catch { }
            // With the 2000 ms timeout and this pause, ten unanswered pings take about 21 s before
            // the exception is thrown.
            await Task.Delay(100);
        }
        if (times.Count == 0) throw new PingException($"no reply from {host}");
        var avg    = times.Average();
        var jitter = times.Count > 1 ? times.Zip(times.Skip(1), (a, b) => Math.Abs(a - b)).Average() : 0;
        return (avg, jitter);
    }

    /// <summary>
    /// The timed span covers the whole request, including connection setup and server latency.
    /// Failures are rewrapped with a "download failed" prefix for the status text.
    /// </summary>
    private static async Task<double> MeasureDownloadAsync()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            var sw   = System.Diagnostics.Stopwatch.StartNew();
            var data = await client.GetByteArrayAsync(DownloadUrl);
            sw.Stop();
            var seconds = sw.Elapsed.TotalSeconds;
            // Bits divided by 1,000,000 per second: 10,000,000 bytes in 2 s → 80,000,000 bits / 2
            // → 40 Mbps.
            return data.Length * 8.0 / 1_000_000 / seconds;
        }
        catch (Exception ex) { throw new HttpRequestException("download failed: " + ex.Message, ex); }
    }

    private static async Task<double> MeasureUploadAsync()
    {
        try
        {
            // Random bytes fill the 2,000,000-byte payload. For example, 2,000,000 bytes in 0.5 s
            // → 16,000,000 bits / 0.5 → 32 Mbps.
            var data = new byte[2_000_000];
            new Random().NextBytes(data);
            using var client  = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            using var content = new ByteArrayContent(data);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using var response = await client.PostAsync(UploadUrl, content);
            sw.Stop();
            // The stopwatch has already stopped when PostAsync returned. A non-success status then
            // throws and is rewrapped as "upload failed".
            response.EnsureSuccessStatusCode();
            var seconds = sw.Elapsed.TotalSeconds;
            return data.Length * 8.0 / 1_000_000 / seconds;
        }
        catch (Exception ex) { throw new HttpRequestException("upload failed: " + ex.Message, ex); }
    }

    /// <summary>
    /// Download is scaled against 1000 Mbps and upload against 500 Mbps, each filling at most a
    /// quarter circle: 250 Mbps down → 0.25 × 90 = 22.5°. Clearing first keeps repeated calls from
    /// stacking shapes.
    /// </summary>
    private void DrawGauge(double down, double up)
    {
        if (GaugeCanvas is null) return;
        GaugeCanvas.Children.Clear();

        var W = GaugeCanvas.ActualWidth;
        var H = GaugeCanvas.ActualHeight;
        if (W <= 0 || H <= 0) return;

        var cx = W / 2;
        // The centre sits near the bottom so that the upper half-circle fits. The radius is
        // limited by both width and height.
        var cy = H * 0.85;
        var r  = Math.Min(W * 0.35, H * 0.75);

        // Background arc
        DrawArc(cx, cy, r, 12, 180, 180, ThemeHelper.OverlayColor(40));
        // Download arc (green, left side)
        var downFrac = Math.Min(down / 1000.0, 1.0);
        // Angles follow screen coordinates with y pointing down, so 180° is the left end and 270°
        // the top. Download grows from the left toward the top, just outside the background arc.
        if (downFrac > 0) DrawArc(cx, cy, r + 4, 10, 180, downFrac * 90, Color.FromRgb(67, 160, 71));
        // Upload arc (blue, right side)
        var upFrac = Math.Min(up / 500.0, 1.0);
        // Upload starts at the top and grows clockwise toward the right, just inside the
        // background arc.
        if (upFrac > 0) DrawArc(cx, cy, r - 4, 10, 270, upFrac * 90, Color.FromRgb(33, 150, 243));

        // Labels
        EmitLabel("↓ Download", cx - r * 0.5, cy - r * 0.3, 11, Color.FromRgb(67, 160, 71));
        EmitLabel("↑ Upload",   cx + r * 0.1, cy - r * 0.3, 11, Color.FromRgb(33, 150, 243));
    }

    /// <summary>
    /// Builds one ArcSegment between two points on a circle of radius r, with sw as the stroke
    /// width. Sweeps of zero or less draw nothing, and the large-arc flag is set only above 180°.
    /// </summary>
    private void DrawArc(double cx, double cy, double r, double sw, double startDeg, double sweepDeg, Color col)
    {
        if (sweepDeg <= 0) return;
        var a1 = startDeg * Math.PI / 180;
        var a2 = (startDeg + sweepDeg) * Math.PI / 180;
        var p1 = new System.Windows.Point(cx + r * Math.Cos(a1), cy + r * Math.Sin(a1));
        var p2 = new System.Windows.Point(cx + r * Math.Cos(a2), cy + r * Math.Sin(a2));
        var geo = new PathGeometry();
        var fig = new PathFigure { StartPoint = p1 };
        fig.Segments.Add(new ArcSegment(p2, new System.Windows.Size(r, r), 0, sweepDeg > 180, SweepDirection.Clockwise, true));
        geo.Figures.Add(fig);
        GaugeCanvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data            = geo,
            Stroke          = new SolidColorBrush(col),
            StrokeThickness = sw,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap   = PenLineCap.Round
        });
    }

    /// <summary>
    /// Positions the text by its top-left corner on GaugeCanvas. The next DrawGauge clears it.
    /// </summary>
    private void EmitLabel(string t, double x, double y, double fs, Color col)
    {
        var tb = new TextBlock { Text = t, FontSize = fs, Foreground = new SolidColorBrush(col) };
        Canvas.SetLeft(tb, x);
        Canvas.SetTop(tb, y);
        GaugeCanvas.Children.Add(tb);
    }

    /// <summary>
    /// Adds a five-column row (time, ping, jitter, download, upload) at the top of HistoryPanel.
    /// The time shown is read when the row is built, not taken from _history.
    /// </summary>
    private void AddHistoryRow(double ping, double jitter, double down, double up)
    {
        var outer = new Border
        {
            Background = new SolidColorBrush(ThemeHelper.OverlayColor(30)),
            CornerRadius = new System.Windows.CornerRadius(6),
            Padding = new System.Windows.Thickness(16, 10, 16, 10),
            Margin = new System.Windows.Thickness(0, 0, 0, 6)
        };

        var grid = new Grid();
        for (var c = 0; c < 5; c++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var labels = new[] {
            DateTime.Now.ToString("HH:mm"),
            $"{ping:F0} ms",
            $"{jitter:F1} ms",
            $"{down:F2} Mbps",
            $"{up:F2} Mbps"
        };
        // Colours line up with the labels by index. The download and upload colours match the
        // gauge arcs.
        var cols = new[] { ThemeHelper.TextSecondary.Color,
                           ThemeHelper.TextSecondary.Color,
                           ThemeHelper.TextSecondary.Color,
                           Color.FromRgb(67, 160, 71),
                           Color.FromRgb(33, 150, 243) };
        for (var c = 0; c < 5; c++)
        {
            var tb = new TextBlock
            {
                Text       = labels[c],
                FontSize   = 12,
                Foreground = new SolidColorBrush(cols[c]),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            Grid.SetColumn(tb, c);
            grid.Children.Add(tb);
        }

        outer.Child = grid;
        HistoryPanel.Children.Insert(0, outer);
        // Keeps only the five newest rows by trimming from the bottom.
        while (HistoryPanel.Children.Count > 5)
            HistoryPanel.Children.RemoveAt(HistoryPanel.Children.Count - 1);
    }
}
