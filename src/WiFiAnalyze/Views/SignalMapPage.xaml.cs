/*
 * Builds a grid map of WiFi signal strength by sampling the connected network's dBm while the user
 * moves between physical spots. Readings live in _values and the highlighted cells in _selected.
 * RebuildGrid redraws every cell from those two after each change, so neither is shown directly.
 * Scans either cover the selected cells or walk the whole grid row by row. The _scanning flag
 * stops scans, clears and overlapping runs from mixing, and only the whole-map scan can be
 * cancelled, through _cts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views;

public partial class SignalMapPage : UserControl
{
    readonly WiFiScanService _svc = new();
    /// <summary>
    /// _started keeps the Loaded setup from running twice if Loaded fires again. _scanning is
    /// checked by both scan handlers and by Clear.
    /// </summary>
    bool _started, _scanning;
    /// <summary>
    /// Non-null only while a whole-map scan runs, so a Stop click at any other time does nothing
    /// through the null-conditional call.
    /// </summary>
    CancellationTokenSource? _cts;

    int _cols = 10;
    int _rows = 8;
    /// <summary>
    /// Indexed [row, col], with null meaning no reading recorded. Its dimensions must match _rows
    /// and _cols, which is why every size change reallocates it. The initial 8 by 10 matches the
    /// default 10 x 8 choice.
    /// </summary>
    double?[,] _values = new double?[8, 10];
    /// <summary>
    /// A set, so clicking a cell toggles it and the same cell can never be listed twice.
    /// </summary>
    readonly HashSet<(int row, int col)> _selected = new();

    public SignalMapPage()
    {
        InitializeComponent();
        Loaded += SignalMapPage_Loaded;
    }

    void SignalMapPage_Loaded(object sender, RoutedEventArgs e)
    {
        if (_started) return;
        _started = true;
        GridSizeCombo.Items.Add("6 x 5"); GridSizeCombo.Items.Add("8 x 6");
        GridSizeCombo.Items.Add("10 x 8"); GridSizeCombo.Items.Add("12 x 10");
        // Index 2 is "10 x 8", matching the field defaults. It is set before the handler is
        // attached, so startup does not reallocate or clear anything.
        GridSizeCombo.SelectedIndex = 2;
        GridSizeCombo.SelectionChanged += GridSizeCombo_SelectionChanged;
        RebuildGrid();
    }

    public void StartIfNeeded() { }

    void GridSizeCombo_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        // For example "12 x 10" splits on 'x' into "12 " and " 10", which are trimmed and parsed.
        // The first number is taken as columns and the second as rows.
        var parts = (GridSizeCombo.SelectedItem as string ?? "10 x 8")
            .Split('x').Select(p => int.Parse(p.Trim())).ToArray();
        _cols = parts[0]; _rows = parts[1];
        // The old readings are discarded because their indices would not fit the new dimensions.
        _values = new double?[_rows, _cols];
        _selected.Clear();
        RebuildGrid();
    }

    // ---------------------------------------------------------------
    //  Scan Selected Cells — 3-sample average per selected cell
    // ---------------------------------------------------------------
    async void ScanCellBtn_Click(object sender, RoutedEventArgs e)
    {
        if (_selected.Count == 0) { MapStatus.Text = "Click one or more cells first to select them"; return; }
        if (_scanning) return;
        _scanning = true;
        // The grid-size combo is disabled so _values keeps its shape while the loop writes into it
        // by index.
        SetButtons(false);

        // Takes a row-major copy of the selection, so cells are scanned in a stable order. Clicks
        // during the awaits then change _selected without disturbing this enumeration.
        var toScan = _selected.OrderBy(c => c.row).ThenBy(c => c.col).ToList();
        int done = 0;
        foreach (var (row, col) in toScan)
        {
            MapStatus.Text = $"Scanning cell ({col + 1}, {row + 1})... ({done + 1} of {toScan.Count})";
            var readings = new List<double>();
            for (int i = 0; i < 3; i++)
            {
                var dbm = await GetCurrentDbmAsync();
                if (dbm.HasValue) readings.Add(dbm.Value);
                await Task.Delay(200);
            }
            // Averages only the samples that succeeded. For example, -55, no signal and -61 store
            // -58. If all three samples fail, the cell goes back to null and is drawn as
            // unscanned.
            _values[row, col] = readings.Count > 0 ? readings.Average() : null;
            done++;
            RebuildGrid();
            if (toScan.Count > 1) await Task.Delay(300);
        }

        // For a single cell, reads the stored value back to report it, or "no signal" if it ended
        // up null.
        MapStatus.Text = done == 1
            ? $"Scanned 1 cell — {(_values[toScan[0].row, toScan[0].col] is double d ? d.ToString("F0") + " dBm" : "no signal")}"
            : $"Scanned {done} cells";
        _scanning = false;
        SetButtons(true);
    }

    // ---------------------------------------------------------------
    //  Scan Entire Map — cell by cell, 3-sample average per cell
    // ---------------------------------------------------------------
    async void ScanAllBtn_Click(object sender, RoutedEventArgs e)
    {
        if (_scanning) return;
        _scanning = true;
        _cts = new CancellationTokenSource();

        ScanAllBtn.Visibility = Visibility.Collapsed;
        StopScanBtn.IsEnabled = true;
        StopScanBtn.Visibility = Visibility.Visible;
        ScanCellBtn.IsEnabled = false;
        GridSizeCombo.IsEnabled = false;
        ScanAllProgress.Visibility = Visibility.Visible;
        ScanAllProgress.Value = 0;

        int total = _rows * _cols;
        int done = 0;
        bool stopped = false;

        // Cancellation is tested at every loop level, so after Stop no new row, cell or sample is
        // started.
        for (int r = 0; r < _rows && !_cts.Token.IsCancellationRequested; r++)
        {
            for (int c = 0; c < _cols && !_cts.Token.IsCancellationRequested; c++)
            {
                // Replaces any user selection with the current cell so RebuildGrid highlights it.
                // The selection is emptied again when the scan ends.
                _selected.Clear();
                _selected.Add((r, c));
                MapStatus.Text = $"Scanning cell ({c + 1}, {r + 1}) of {total}  —  press ⏹ Stop to cancel";

                var readings = new List<double>();
                for (int i = 0; i < 3 && !_cts.Token.IsCancellationRequested; i++)
                {
                    var dbm = await GetCurrentDbmAsync();
                    if (dbm.HasValue) readings.Add(dbm.Value);
                    // Passing the token lets Stop cut the pause short. The exception only ends the
                    // sampling loop, and the check below decides what happens next.
                    try { await Task.Delay(200, _cts.Token); } catch (TaskCanceledException) { break; }
                }

                // A cell interrupted by Stop is not written, even if some samples were taken. So
                // done counts only fully recorded cells.
                if (!_cts.Token.IsCancellationRequested)
                {
                    _values[r, c] = readings.Count > 0 ? readings.Average() : null;
                    done++;
                    // Percent complete. For example, 20 of 80 cells gives 25.
                    ScanAllProgress.Value = done * 100.0 / total;
                    RebuildGrid();
                    // This break leaves only the column loop. The row loop's condition then sees
                    // the cancellation and stops as well.
                    try { await Task.Delay(300, _cts.Token); } catch (TaskCanceledException) { break; }
                }
            }
        }

        // Read before disposing, because the token cannot be queried after the source is gone.
        stopped = _cts.Token.IsCancellationRequested;
        _cts.Dispose(); _cts = null;
        _selected.Clear();
        ScanAllProgress.Visibility = Visibility.Collapsed;
        MapStatus.Text = stopped
            ? $"Scan stopped — {done} of {total} cells recorded"
            : $"Scan complete — {total} cells recorded";
        RebuildGrid();

        StopScanBtn.Visibility = Visibility.Collapsed;
        ScanAllBtn.Visibility = Visibility.Visible;
        ScanCellBtn.IsEnabled = true;
        GridSizeCombo.IsEnabled = true;
        _scanning = false;
    }

    void StopScanBtn_Click(object sender, RoutedEventArgs e)
    {
        // Cancel only requests a stop. The scan loop notices it at its next check or pending
        // delay, then runs its own cleanup. The button is disabled to prevent repeat presses.
        _cts?.Cancel();
        StopScanBtn.IsEnabled = false;
        MapStatus.Text = "Stopping after current cell...";
    }

    void ClearBtn_Click(object sender, RoutedEventArgs e)
    {
        // Refused during any scan, because reallocating _values would swap the array the scan loop
        // is filling.
        if (_scanning) return;
        _values = new double?[_rows, _cols];
        _selected.Clear();
        RebuildGrid();
        MapStatus.Text = "Map cleared — ready to scan";
    }

    // ---------------------------------------------------------------
    //  Rebuild the grid from _values + _selected
    // ---------------------------------------------------------------
    void RebuildGrid()
    {
        // Returns quietly when the named container is not available, instead of throwing.
        if (MapContainer == null) return;
        // Discards every cell and builds a fresh grid each time, with fixed 80 by 64 pixel slots.
        MapContainer.Children.Clear();

        var outerGrid = new Grid();
        for (int c = 0; c < _cols; c++)
            outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
        for (int r = 0; r < _rows; r++)
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(64) });

        for (int r = 0; r < _rows; r++)
            for (int c = 0; c < _cols; c++)
            {
                var cellBorder = BuildCell(r, c);
                Grid.SetRow(cellBorder, r);
                Grid.SetColumn(cellBorder, c);
                outerGrid.Children.Add(cellBorder);
            }

        MapContainer.Children.Add(outerGrid);
    }

    Border BuildCell(int row, int col)
    {
        var dbm = _values[row, col];
        bool selected = _selected.Contains((row, col));

        // Cells without a reading get a faint theme overlay instead of a signal color.
        Color fill = dbm.HasValue ? DbmToColor(dbm.Value) : ThemeHelper.OverlayColor(40);

        var cell = new Border
        {
            Background = new SolidColorBrush(fill),
            BorderBrush = selected
                ? new SolidColorBrush(ThemeHelper.Accent.Color)
                : new SolidColorBrush(ThemeHelper.OverlayColor(60)),
            BorderThickness = selected ? new Thickness(2) : new Thickness(1),
            Margin = new Thickness(2),
            CornerRadius = new CornerRadius(4),
            Cursor = Cursors.Hand
        };

        var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center,
                                     VerticalAlignment = VerticalAlignment.Center };
        if (dbm.HasValue)
        {
            inner.Children.Add(new TextBlock
            {
                Text = $"{dbm.Value:F0}",
                FontSize = 15, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            inner.Children.Add(new TextBlock
            {
                Text = "dBm",
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                HorizontalAlignment = HorizontalAlignment.Center
            });
        }
        else
        {
            inner.Children.Add(new TextBlock
            {
                Text = $"{col + 1},{row + 1}",
                FontSize = 10,
                Foreground = ThemeHelper.OverlayBrush(160),
                HorizontalAlignment = HorizontalAlignment.Center
            });
        }

        cell.Child = inner;

        // The handler captures this build's row and col. Every rebuild recreates the cells and
        // their handlers, so the coordinates always match the cell clicked.
        cell.MouseLeftButtonDown += (_, _) =>
        {
            var key = (row, col);
            if (_selected.Contains(key)) _selected.Remove(key);
            else _selected.Add(key);
            RebuildGrid();

            int n = _selected.Count;
            // The status line is derived from the selection count after the toggle.
            if (n == 0) MapStatus.Text = "No cells selected — click cells to select them";
            else if (n == 1)
            {
                var cell1 = _selected.First();
                MapStatus.Text = $"Selected ({cell1.col + 1}, {cell1.row + 1})"
                               + (_values[cell1.row, cell1.col] is double d ? $" — {d:F0} dBm" : " — press Scan Selected Cell to record");
            }
            else MapStatus.Text = $"{n} cells selected — press Scan Selected Cell to scan all selected";
        };

        return cell;
    }

    // ---------------------------------------------------------------
    //  Helpers
    // ---------------------------------------------------------------
    async Task<double?> GetCurrentDbmAsync()
    {
        var (net, _) = await _svc.GetConnectedAsync();
        // Yields null when the service reports no connected network. Callers treat that as a
        // failed sample rather than an error.
        return net?.SignalDbm;
    }

    /// <summary>
    /// Toggles only the cell-scan button and the size combo. The whole-map button relies on the
    /// _scanning guard instead.
    /// </summary>
    void SetButtons(bool enabled)
    {
        ScanCellBtn.IsEnabled = enabled;
        GridSizeCombo.IsEnabled = enabled;
    }

    /// <summary>
    /// Converts dBm to a percentage first, then maps that to a quality label through SignalHelper.
    /// </summary>
    static string GetLabel(double dbm)
        => SignalHelper.GetQualityLabel(SignalHelper.DbmToPercent(dbm));

    /// <summary>
    /// The comparisons are strict, so a value exactly on a boundary falls into the weaker band. For
    /// example, -50 takes the second color and -85 takes the last.
    /// </summary>
    static Color DbmToColor(double dbm) => dbm switch
    {
        > -50 => Color.FromRgb(46, 125, 50),
        > -60 => Color.FromRgb(124, 179, 66),
        > -70 => Color.FromRgb(249, 168, 37),
        > -80 => Color.FromRgb(255, 143, 0),
        _ => Color.FromRgb(229, 57, 53)
    };
}
