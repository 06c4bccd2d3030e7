/*
 * Shows the details of the current WiFi connection and keeps them fresh. StartAsync does one
 * refresh on the caller's thread, then a five-second timer polls the service on a thread-pool
 * thread and hands each result to ApplyData on the UI thread. ApplyData fills the text fields and
 * caches the last dBm and percent. DrawRing and UpdateBar read that cache to redraw the signal
 * ring and the dBm bar, and UpdateBar also runs on resize once the control has loaded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views;

public partial class ConnectedPage : UserControl
{
    private readonly WiFiScanService _svc = new();
    private Timer? _timer;
    private bool _started;
    private int _ticking;   // 1 while a timer tick runs, so ticks never overlap
    private double _lastDbm = -100;
    private int    _lastPct  = 0;

    public ConnectedPage()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // The bar width is derived from ActualWidth, so it has to be recomputed whenever the
            // control resizes.
            SizeChanged += (_, __) => UpdateBar();
        };
    }

    public async Task StartAsync()
    {
        // This guard keeps repeated calls from creating a second timer.
        if (_started) return;
        _started = true;
        await RefreshAsync();
        _timer = new Timer(async _ =>
        {
            // Exchange sets the flag and returns its previous value, so a 1 means an earlier tick
            // is still awaiting the service and this tick is dropped.
            if (Interlocked.Exchange(ref _ticking, 1) == 1) return;
            try
            {
                var (net, info) = await _svc.GetConnectedAsync();
                // Labels may only be touched on the dispatcher thread, and Invoke blocks this tick
                // until ApplyData has finished.
                Dispatcher.Invoke(() => ApplyData(net, info));
            }
            catch { }   // a failed tick or a closed window: the next tick tries again
            finally { _ticking = 0; }
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
    }

    public async Task RefreshAsync()
    {
        ScanProgress.Visibility = Visibility.Visible;
        var (net, info) = await _svc.GetConnectedAsync();
        ApplyData(net, info);
        ScanProgress.Visibility = Visibility.Collapsed;
    }

    private void ApplyData(WiFiNetworkModel? n, NetworkInfo info)
    {
        NotConnectedBanner.Visibility = n == null ? Visibility.Visible : Visibility.Collapsed;

        if (n != null)
        {
            // These cached values drive DrawRing and UpdateBar, including redraws from resize
            // events between polls.
            _lastDbm = n.SignalDbm;
            _lastPct = n.SignalPercent;
            SsidVal.Text  = n.DisplaySsid;
            ChVal.Text    = n.Channel > 0 ? n.Channel.ToString() : "--";
            // For example, 2437 MHz is shown as "2.437 GHz".
            FreqVal.Text  = n.FrequencyMHz > 0 ? $"{n.FrequencyMHz/1000.0:F3} GHz" : "--";
            BandVal.Text  = n.BandLabel;
            ProtoVal.Text = n.Protocol;
            BssidVal.Text = n.Bssid;
            AuthVal.Text  = n.Authentication;
            EncVal.Text   = n.Encryption;
            BandBadge.Text = n.BandLabel;
            StatusText.Text = "Connected · " + SignalHelper.GetQualityLabel(n.SignalPercent);
        }
        else
        {
            // A reading of -100 dBm gives an empty bar, and 0% draws no coloured arc.
            _lastDbm = -100; _lastPct = 0;
            SsidVal.Text  = "Not Connected"; StatusText.Text = "No WiFi connection";
            BandBadge.Text = "--";
        }

        Ipv4Val.Text     = info.PrivateIPv4;
        SubnetVal.Text   = info.PrivateSubnet;
        PublicIpVal.Text = info.PublicIPv4;
        ConnVal.Text     = info.HasInternet ? "Internet access" : "Local only";

        DbmLabel.Text = $"{_lastDbm:F0} dBm";
        DrawRing(_lastPct);
        UpdateBar();
    }

    private void DrawRing(int pct)
    {
        RingCanvas.Children.Clear();
        // The grey track sweeps 270° from 135°, centred at 55,55 inside the 110-wide canvas,
        // leaving a gap at the bottom.
        AddArc(55, 55, 46, 9, 135, 270, ThemeHelper.OverlayColor(40));
        if (pct > 0)
        {
            var col   = SignalHelper.GetColor(_lastDbm);
            // The percentage scales the 270° track, so 50% sweeps 135°.
            var sweep = (pct / 100.0) * 270;
            AddArc(55, 55, 46, 9, 135, sweep, col);
        }
        var pt = new TextBlock
        {
            Text = $"{pct}%", FontSize = 24, FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Colors.White), Width = 110,
            TextAlignment = TextAlignment.Center
        };
        // Both labels are as wide as the canvas and centre-aligned, which centres them
        // horizontally over the ring.
        Canvas.SetTop(pt, 30); Canvas.SetLeft(pt, 0);
        RingCanvas.Children.Add(pt);

        var ql = new TextBlock
        {
            Text = SignalHelper.GetQualityLabel(pct), FontSize = 10,
            Foreground = new SolidColorBrush(ThemeHelper.TextTertiary.Color), Width = 110,
            TextAlignment = TextAlignment.Center, FontWeight = FontWeights.SemiBold
        };
        Canvas.SetTop(ql, 58); Canvas.SetLeft(ql, 0);
        RingCanvas.Children.Add(ql);
    }

    private void AddArc(double cx, double cy, double r,
                        double sw, double startDeg, double sweepDeg, System.Windows.Media.Color col)
    {
        // A zero sweep would make start and end coincide, so no arc is drawn.
        if (sweepDeg <= 0) return;
        // WPF's y-axis points down, so increasing angles run clockwise on screen, matching
        // SweepDirection.Clockwise below.
        double startRad = startDeg * Math.PI / 180, endRad = (startDeg + sweepDeg) * Math.PI / 180;
        var start = new Point(cx + r * Math.Cos(startRad), cy + r * Math.Sin(startRad));
        var end   = new Point(cx + r * Math.Cos(endRad), cy + r * Math.Sin(endRad));
        var geo = new PathGeometry();
        var fig = new PathFigure { StartPoint = start };
        // Sweeps over 180° need the large-arc flag, otherwise WPF draws the short way round, for
        // example for the 270° track.
        fig.Segments.Add(new ArcSegment(end, new Size(r, r), 0, sweepDeg > 180,
            SweepDirection.Clockwise, true));
        geo.Figures.Add(fig);
        RingCanvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data = geo, Stroke = new SolidColorBrush(col), StrokeThickness = sw,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
        });
    }

    private void UpdateBar()
    {
        // Resize events can fire before the named element is created.
        if (DbmBarFill == null) return;
        // The width is what remains after fixed layout widths are subtracted; 200 is used when the
        // control is too narrow or not yet measured.
        double barW = ActualWidth - 48 - 110 - 48 - 160 - 24;
        if (barW <= 0) barW = 200;
        // This maps -100..0 dBm onto 0..1, so -60 dBm fills 40% of the bar.
        double pct = Math.Clamp((_lastDbm + 100) / 100.0, 0, 1);
        DbmBarFill.Width = pct * barW;
        DbmBarFill.Fill  = SignalHelper.GetBrush(_lastDbm);
    }
}
