using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Views
{
    public partial class PropertiesPage : UserControl
    {
        private readonly WiFiScanService _svc = new();
        private Timer? _timer;
        private bool _started;
        private int _ticking;   // 1 while a timer tick runs, so ticks never overlap

        public PropertiesPage()
        {
            InitializeComponent();
            Loaded   += PropertiesPage_Loaded;
            // The timer is paused, not disposed, so a later Loaded can resume it.
            Unloaded += (_, __) => _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private async void PropertiesPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first load _timer is still null and this does nothing. On later loads it
            // restarts the 5-second tick that Unloaded stopped.
            _timer?.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));   // resumes what Unloaded paused
            // Loaded fires every time the page is shown again, but the setup below runs only once.
            if (_started) return;
            _started = true;
            HighlightNav(BtnDevice);
            await RefreshDataAsync();

            _timer = new Timer(async _ =>
            {
                // Timer callbacks run on thread-pool threads, and an async tick can outlast the
                // 5-second period. The exchange lets only one tick in at a time, and a tick that
                // arrives while another runs is dropped rather than queued.
                if (Interlocked.Exchange(ref _ticking, 1) == 1) return;
                try
                {
                    var (net, info) = await _svc.GetConnectedAsync();
                    // The callback runs off the UI thread, so header text is set through the
                    // Dispatcher. With no network, the header shows "Not Connected" at -100 dBm.
                    Dispatcher.Invoke(() => UpdateHeader(net?.Ssid ?? "Not Connected",
                                                         net?.SignalDbm ?? -100));
                }
                catch { }   // a failed tick or a closed window: the next tick tries again
                finally { _ticking = 0; }
            }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        public void StartIfNeeded() { }

        // ── Data refresh ──────────────────────────────────────────────────────
        private async Task RefreshDataAsync()
        {
            if (HeaderSsid is null) return;

            var (net, info) = await _svc.GetConnectedAsync();
            if (net is null)
            {
                HeaderSsid.Text = "Not Connected";
                ClearGrids();
                return;
            }

            UpdateHeader(net.Ssid, net.SignalDbm);

            // netsh commands
            string ifaceOut   = await RunNetshAsync("wlan show interfaces");
            // Double quotes are stripped from the SSID so it cannot close the quoted name argument
            // early.
            string profileOut = await RunNetshAsync($"wlan show profile name=\"{net.Ssid?.Replace("\"", "")}\" key=clear");

            // Grids are cleared only after the netsh calls finish, so the old rows stay visible
            // while they run.
            ClearGrids();

            // ── Device ───────────────────────────────────────────────────────
            var deviceRows = new[]
            {
                ("SSID",         net.Ssid),
                ("BSSID",        net.Bssid),
                ("Protocol",     net.Protocol),
                ("Channel",      net.Channel > 0 ? net.Channel.ToString() : "--"),
                ("Band",         net.BandLabel),
                ("Frequency",    net.FrequencyMHz > 0 ? $"{net.FrequencyMHz / 1000.0:F3} GHz" : "--"),
                ("Network Type", "Infrastructure"),
                ("Radio Type",   ParseNetsh(ifaceOut, "Radio type") ?? "--"),
            };
            PopulateGrid(DeviceGrid, deviceRows);

            // ── Security ─────────────────────────────────────────────────────
            string quality = SignalHelper.GetQualityLabel(net.SignalPercent);
            var secRows = new[]
            {
                ("RSSI",           $"{net.SignalDbm:F0} dBm"),
                ("Signal Quality", $"{net.SignalPercent}%  ({quality})"),
                ("Authentication", net.Authentication),
                ("Encryption",     net.Encryption),
                ("Is Connectable", "True"),
            };
            PopulateGrid(SecurityGrid, secRows);

            // ── IP ───────────────────────────────────────────────────────────
            string privateIp = "--", subnet = "--", gateway = "--", dns1 = "--", dns2 = "--";
            // Only the first wireless adapter that is up is used. The break ends the search there.
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 ||
                    nic.OperationalStatus   != OperationalStatus.Up) continue;

                var props = nic.GetIPProperties();
                // If the adapter has several IPv4 addresses, the last one listed wins, because
                // each overwrites the one before.
                foreach (var ua in props.UnicastAddresses)
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        privateIp = ua.Address.ToString();
                        subnet    = ua.IPv4Mask?.ToString() ?? "--";
                    }

                var gws = props.GatewayAddresses
                    .Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(g => g.Address.ToString())
                    .ToList();
                gateway = gws.FirstOrDefault() ?? "--";

                var dnsList = props.DnsAddresses
                    .Where(d => d.AddressFamily == AddressFamily.InterNetwork)
                    .Select(d => d.ToString())
                    .ToList();
                // ElementAtOrDefault gives null past the end, so with one DNS server, DNS 2 shows
                // "--".
                dns1 = dnsList.ElementAtOrDefault(0) ?? "--";
                dns2 = dnsList.ElementAtOrDefault(1) ?? "--";
                break;
            }

            // Public IP (async fetch from ipify)
            string publicIp = "--";
            // Any failure, including the 5-second timeout, leaves "--".
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                publicIp = (await client.GetStringAsync("https://api.ipify.org")).Trim();
            }
            catch { }

            var ipRows = new[]
            {
                ("Private IPv4", privateIp),
                ("Subnet Mask",  subnet),
                ("Gateway",      gateway),
                ("DNS 1",        dns1),
                ("DNS 2",        dns2),
                ("Public IPv4",  publicIp),
            };
            PopulateGrid(IpGrid, ipRows);
        }

        private void UpdateHeader(string ssid, double dbm)
        {
            HeaderSsid.Text   = ssid;
            HeaderSignal.Text = $"{dbm:F0} dBm";
        }

        private void ClearGrids()
        {
            DeviceGrid.Children.Clear();   DeviceGrid.RowDefinitions.Clear();
            SecurityGrid.Children.Clear(); SecurityGrid.RowDefinitions.Clear();
            IpGrid.Children.Clear();       IpGrid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Rows are placed from index 0, so the grid must be emptied by ClearGrids first, or new
        /// rows would land on top of the old ones.
        /// </summary>
        private static void PopulateGrid(Grid grid, (string Label, string Value)[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var lbl = new TextBlock
                {
                    Text  = rows[i].Label,
                    Style = (Style)Application.Current.Resources["DetailLabel"],
                    Margin = new Thickness(0, 4, 0, 4)
                };
                var val = new TextBlock
                {
                    Text  = rows[i].Value,
                    Style = (Style)Application.Current.Resources["DetailValue"],
                    Margin = new Thickness(0, 4, 0, 4),
                    // Mono font for address values
                    FontFamily = rows[i].Label.Contains("IP") ||
                                 rows[i].Label == "BSSID" ||
                                 rows[i].Label.Contains("DNS") ||
                                 rows[i].Label == "Gateway" ||
                                 rows[i].Label == "Subnet Mask"
                                 ? new FontFamily("Consolas")
                                 : new FontFamily("Segoe UI"),
                };
                Grid.SetRow(lbl, i); Grid.SetColumn(lbl, 0);
                Grid.SetRow(val, i); Grid.SetColumn(val, 1);
                grid.Children.Add(lbl);
                grid.Children.Add(val);
            }
        }

        /// <summary>
        /// Tags must be "Device", "Security" or "IP". Any other tag leaves all three panels
        /// collapsed but still highlights the button.
        /// </summary>
        private void NavBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;

            PanelDevice.Visibility   = Visibility.Collapsed;
            PanelSecurity.Visibility = Visibility.Collapsed;
            PanelIp.Visibility       = Visibility.Collapsed;

            switch (btn.Tag?.ToString())
            {
                case "Device":   PanelDevice.Visibility   = Visibility.Visible; break;
                case "Security": PanelSecurity.Visibility = Visibility.Visible; break;
                case "IP":       PanelIp.Visibility       = Visibility.Visible; break;
            }
            HighlightNav(btn);
        }

        private void HighlightNav(Button active)
        {
            foreach (var b in new[] { BtnDevice, BtnSecurity, BtnIp })
                b.Foreground = b == active
                    ? new SolidColorBrush(ThemeHelper.Accent.Color)
                    : new SolidColorBrush(ThemeHelper.TextSecondary.Color);
        }

        private async void RefreshBtn_Click(object sender, RoutedEventArgs e)
            => await RefreshDataAsync();

        // ── Helpers ───────────────────────────────────────────────────────────
        private static string? ParseNetsh(string output, string key)
        {
            // Splitting on '\n' alone leaves a '\r' at the end of each line, which the trimming
            // removes.
            foreach (var line in output.Split('\n'))
            {
                // Only the first colon splits key from value, so values that contain colons, such
                // as MAC addresses, stay whole. The first matching line wins.
                int idx = line.IndexOf(':');
                if (idx < 0) continue;
                if (line[..idx].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line[(idx + 1)..].Trim().TrimEnd('\r');
            }
            return null;
        }

        private static async Task<string> RunNetshAsync(string args)
        {
            var psi = new ProcessStartInfo("netsh", args)
            {
                RedirectStandardOutput = true,
                UseShellExecute        = false,
                CreateNoWindow         = true
            };
            using var proc = Process.Start(psi)!;
            // Output is read to the end before waiting for exit, so a full output pipe cannot
            // stall netsh.
            string output  = await proc.StandardOutput.ReadToEndAsync();
            await proc.WaitForExitAsync();
            return output;
        }
    }
}
