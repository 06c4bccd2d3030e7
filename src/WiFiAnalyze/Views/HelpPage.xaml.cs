/*
 * Renders an in-app help viewer and exports the same help as one standalone HTML page. A static
 * dictionary maps each topic key to a title, an icon and an ordered list of heading/body sections.
 * The on-screen view and the HTML export both read it. Clicking a navigation button, or calling
 * NavigateTo, recolours the buttons through HighlightNav and then rebuilds the content panel
 * through ShowContent for that key. The export writes the generated page into a folder under the
 * user's Documents and opens it with the shell's default handler.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views;

public partial class HelpPage : UserControl
{
    /// <summary>
    /// Each key must equal the Tag of one navigation button, because NavigateTo looks buttons up by
    /// Tag and NavBtn_Click passes the Tag back as the key. The same keys become the HTML anchor
    /// ids in BuildFullHtml, so they should stay free of spaces and markup characters. Body text
    /// uses "\n" for line breaks, which the screen view keeps through TextBlock and the export
    /// keeps through its pre-line CSS.
    /// </summary>
    private static readonly Dictionary<string, (string Title, string Icon, HelpSection[] Sections)> _helpContent = new()
    {
        ["Connected"] = ("Connected Tab", "📶", new[]
        {
            new HelpSection("Overview", "Shows live details about your currently active WiFi connection. Data refreshes automatically every 5 seconds."),
            new HelpSection("Signal Ring", "The circular gauge shows your signal quality as a percentage.\n\n• 80–100% — EXCELLENT (green)\n• 60–79%  — GOOD (light green)\n• 40–59%  — FAIR (yellow)\n• 20–39%  — POOR (orange)\n• 0–19%   — WEAK (red)"),
            new HelpSection("dBm Bar", "Shows the raw signal strength in decibel-milliwatts (dBm). Closer to 0 is stronger. Typical values:\n\n• −50 dBm or better — Excellent\n• −60 dBm           — Good\n• −70 dBm           — Marginal\n• −80 dBm or worse  — Unreliable"),
            new HelpSection("Network Details", "SSID — the name of the network.\nBSSID — the MAC address of the access point you're connected to.\nChannel — the radio channel (1–13 for 2.4 GHz, 36–177 for 5 GHz).\nProtocol — the 802.11 standard in use (ax = Wi-Fi 6, ac = Wi-Fi 5, n = Wi-Fi 4)."),
            new HelpSection("IP Details", "Private IPv4 — your local address on the network (e.g. 192.168.x.x).\nSubnet — defines the size of your local network.\nPublic IPv4 — your external internet-facing address fetched from ipify.org.")
        }),
        ["Analyze"] = ("Analyze Tab", "📊", new[]
        {
            new HelpSection("Overview", "Displays a real-time Gaussian channel overlap graph. Each curve represents one access point. Overlapping curves indicate interference between networks."),
            new HelpSection("Reading the Graph", "X axis — WiFi channel numbers for the selected band.\nY axis — signal strength in dBm (higher = closer to the top = stronger).\n\nTall, narrow peaks = strong nearby networks.\nOverlapping peaks = channel congestion — consider switching your router to a less crowded channel."),
            new HelpSection("Band Selector", "• All     — shows every visible network across all bands on one graph.\n• 2.4 GHz — channels 1–13. Longer range but more crowded.\n• 5 GHz   — channels 36–177. Faster and less congested.\n• 6 GHz   — channels 1–233. Wi-Fi 6E networks only."),
            new HelpSection("Channel Analysis Bar", "Below the graph, WiFi Analyze rates the congestion level on the selected band and tells you whether it is a good environment for your connection."),
            new HelpSection("Best Channels for 2.4 GHz", "For 2.4 GHz, only channels 1, 6, and 11 are non-overlapping. If your router is on a different channel and you see congestion, log into your router admin page and switch to whichever of 1, 6, or 11 has the fewest competing networks.")
        }),
        ["Networks"] = ("Networks Tab", "📡", new[]
        {
            new HelpSection("Overview", "Lists all visible WiFi networks sorted by signal strength by default. The blue header row shows your currently connected network. Scans automatically every 5 seconds."),
            new HelpSection("Signal Bar", "Each row has a coloured bar showing relative signal strength. The dBm value is shown as a badge on the right. Green = strong, yellow = moderate, red = weak."),
            new HelpSection("Search", "Type any part of an SSID name in the search box to filter the list in real time."),
            new HelpSection("Sort Options", "• By Signal  — strongest network first (default).\n• By Channel — grouped by channel number.\n• By Name    — alphabetical order."),
            new HelpSection("Protocol Badge", "The small badge on the right of each row shows the 802.11 protocol (802.11ax, 802.11ac, etc). This tells you what standard the access point supports.")
        }),
        ["Properties"] = ("Properties Tab", "🔍", new[]
        {
            new HelpSection("Overview", "Deep-dive into your connected network. Three sub-sections are available via the left navigation panel."),
            new HelpSection("Device and Connection", "Shows SSID, BSSID, protocol, channel, band, and exact frequency. Useful for confirming which access point and band you are actually connected to when you have a mesh or multi-band router."),
            new HelpSection("Status and Security", "RSSI — the raw signal in dBm.\nSignal Quality — percentage (0–100%).\nAuthentication — the security protocol (WPA2-Personal, WPA3, Open, etc).\nEncryption — the cipher used (AES-CCMP is the strongest common option)."),
            new HelpSection("IP Information", "Shows your full network addressing:\n\nPrivate IPv4 + Subnet — your local address.\nGateway — your router's address.\nDNS — the servers resolving domain names for you.\nPublic IPv4 — your external internet address.")
        }),
        ["SpeedTest"] = ("Speed Test Tab", "⚡", new[]
        {
            new HelpSection("Overview", "Measures your real internet performance. Uses Cloudflare's public speed endpoints — no account or API key needed."),
            new HelpSection("Metrics Explained", "Ping — round-trip time to a server in milliseconds. Lower is better. Under 20 ms is excellent for gaming/video calls.\n\nJitter — variation in ping over time. Low jitter = consistent connection.\n\nDownload — how fast data comes to you (Mbps). Affects streaming, browsing, downloads.\n\nUpload — how fast data goes from you (Mbps). Affects video calls, cloud backups."),
            new HelpSection("Running a Test", "Press Run Test. The test takes about 20–40 seconds:\n\n1. 10 ping measurements are taken first.\n2. A 10 MB download test measures download speed.\n3. A 2 MB upload test measures upload speed.\n\nA history of your last 5 results is shown below the gauge."),
            new HelpSection("Interpreting Results", "For typical home use:\n\n• Ping under 30 ms — excellent\n• Download over 25 Mbps — suitable for 4K streaming\n• Upload over 5 Mbps — suitable for video calls\n\nIf your speed is much lower than your plan, try the test near your router to determine whether the bottleneck is WiFi or your ISP connection.")
        }),
        ["SignalMap"] = ("Signal Map Tab", "🗺", new[]
        {
            new HelpSection("Overview", "Walk around your home or office and build a visual heat map of WiFi signal strength at different physical locations. Helps you find dead zones and optimal router placement."),
            new HelpSection("How to Use — Step by Step", "1. Choose a grid size that matches your space (e.g. 10×8 for a large house).\n2. Each cell represents a physical zone in your space.\n3. Walk to the location that corresponds to cell (1,1) — top left.\n4. Click that cell to select it (it highlights blue).\n5. Press Scan Selected Cell. The live signal is recorded.\n6. Move to the next location and repeat.\n\nOr press Scan All Cells to auto-scan every cell in sequence — useful if you move through each location as the scan progresses automatically."),
            new HelpSection("Scan All Cells", "Scans every cell automatically from top-left to bottom-right. Each cell takes 3 readings and averages them. Move to the corresponding physical location before each cell is scanned. A progress bar shows how far through the scan you are."),
            new HelpSection("Reading the Map", "Dark green   — Excellent (above −50 dBm)\nLight green  — Good (−50 to −60 dBm)\nYellow       — Fair (−60 to −70 dBm)\nOrange       — Poor (−70 to −80 dBm)\nRed          — Weak (below −80 dBm)\n\nLarge red regions suggest you should move your router or add a WiFi extender.")
        }),
        ["Filters"] = ("Filters Panel", "🔧", new[]
        {
            new HelpSection("Opening Filters", "Click the Filters button in the top-right toolbar. The panel appears as a flyout and closes when you click elsewhere."),
            new HelpSection("SSID Search", "Type part of a network name to show only matching networks. Prefix a term with − to exclude it (e.g. −guest hides all guest networks)."),
            new HelpSection("Minimal Signal Bars", "Drag the slider to hide networks below a certain signal strength. 0 bars = show all. 4 bars = show only excellent-signal networks."),
            new HelpSection("Band Filters", "Toggle the 2.4 GHz, 5 GHz, and 6 GHz checkboxes to hide entire bands. Useful when you only want to compare networks on one frequency."),
            new HelpSection("Network Type Filters", "• Secure      — networks with WPA/WPA2/WPA3 encryption.\n• Open        — networks with no password.\n• Hidden      — networks that broadcast no SSID name.\n• Overlapping — only shows networks sharing a channel with another.\n• Out of range — show/hide very weak networks (below scan threshold)."),
            new HelpSection("Remember Between Sessions", "Toggle this on to save your filter choices to disk. They will be automatically restored the next time you open WiFi Analyze.")
        }),
        ["Settings"] = ("Settings", "⚙", new[]
        {
            new HelpSection("Theme", "Switch between Dark (default) and Light visual themes. The change applies immediately."),
            new HelpSection("Refresh Interval", "Controls how often the app automatically rescans networks (0–30 seconds). 0 seconds means only scan when you press Refresh or F5."),
            new HelpSection("Signal Strength Borders", "Upper and Lower dBm borders control what range is displayed on the Analyze graph's Y axis. Narrowing the range zooms in on a specific signal window."),
            new HelpSection("Graph Opacity", "Controls how transparent the filled area under each Gaussian curve is. Higher opacity makes curves more visible but overlapping areas harder to read."),
            new HelpSection("Restore Defaults", "Resets every setting back to its factory default. Your scan data is not affected — only preferences are reset.")
        }),
        ["Diagnostics"] = ("Diagnostics Tab", "📡", new[]
        {
            new HelpSection("Overview", "Monitors your WiFi connection health in real time. Starts automatically when you open the tab and runs continuously in the background."),
            new HelpSection("Live Traffic Graph", "Shows download (blue) and upload (green) speeds sampled every second over the last 60 seconds. Hover the graph to see the Y-axis scale. Peak speeds are tracked for the session.\n\nSession Data shows total bytes transferred since you opened the Diagnostics tab."),
            new HelpSection("Ping Stability Graph", "Pings a reliable server (default: 1.1.1.1 Cloudflare) every 2 seconds and plots the round-trip time. The orange dashed line is your latency alert threshold.\n\n• Green: under 30 ms — excellent\n• Yellow: 30–80 ms — good\n• Orange: 80–150 ms — moderate\n• Red: over 150 ms — poor"),
            new HelpSection("Packet Loss and Drops", "Packet loss % is calculated from all pings since the tab was opened. A 'drop' is counted each time a ping times out after a previous success. Under 1% loss is normal. Over 5% indicates a problem."),
            new HelpSection("Status Pill", "The coloured pill in the header summarises connection health:\n\n● Good    — low latency, no packet loss\n● Warning — latency above threshold or minor packet loss\n● Degraded — timeout or loss above 10%"),
            new HelpSection("Alert Settings", "Click the Alert Settings button to configure:\n\n• Signal drop alert — warns when your WiFi dBm falls below a chosen level\n• Latency alert — warns when ping exceeds your threshold\n• Disconnect alert — logs an event when a ping times out\n• Packet loss alert — warns when loss exceeds 5% over 20 pings\n• Ping target — choose which server to ping (Cloudflare, Google, etc)"),
            new HelpSection("Event Log", "A timestamped log of all alerts and notable events since the tab was opened. Newest events appear at the top. Up to 50 events are kept.")
        }),
        ["ChangeChannel"] = ("How to Change Your WiFi Channel", "🔧", new[]
        {
            new HelpSection("What is a channel?",
                "A WiFi channel is a specific radio frequency your router broadcasts on. " +
                "Think of it like a lane on a motorway. If too many routers in your area are " +
                "using the same channel, they slow each other down — this is called interference " +
                "or congestion. Switching to a less crowded channel can dramatically improve " +
                "your speed and reliability."),

            new HelpSection("Which channel should I pick?",
                "Check the Analyze tab — the Recommended Channel panel tells you exactly which " +
                "channel has the least competition.\n\n" +
                "For 2.4 GHz: Only channels 1, 6, and 11 are truly non-overlapping. Always pick one of these three.\n\n" +
                "For 5 GHz: Channels 36, 40, 44, 48, 149, 153, 157, and 161 are all non-overlapping. Any of these is fine.\n\n" +
                "For 6 GHz: Any channel is non-overlapping. Pick the one WiFi Analyze recommends."),

            new HelpSection("Step 1 — Open your router admin page",
                "Open a web browser and type one of these into the address bar:\n\n" +
                "  192.168.1.1  (most common)\n" +
                "  192.168.0.1\n" +
                "  192.168.68.1  (some BT / Sky routers)\n\n" +
                "If none work, open Command Prompt and type: ipconfig\n" +
                "Look for Default Gateway — that is your router address."),

            new HelpSection("Step 2 — Log in",
                "The username and password are usually on a sticker on the back of your router.\n\n" +
                "Common defaults:\n" +
                "  Username: admin   Password: admin\n" +
                "  Username: admin   Password: password\n" +
                "  Username: admin   Password: (blank)\n\n" +
                "BT, Sky, and Virgin routers use the password printed on the router sticker."),

            new HelpSection("Step 3 — Find the wireless settings",
                "Every router looks different but look for a menu labelled:\n\n" +
                "  Wireless\n" +
                "  WiFi Settings\n" +
                "  Advanced Wireless\n" +
                "  Radio Settings\n\n" +
                "Some routers have separate sections for 2.4 GHz and 5 GHz. Make sure you change the right one."),

            new HelpSection("Step 4 — Change the channel",
                "Find the Channel dropdown (usually set to Auto) and change it to the channel number " +
                "WiFi Analyze recommended. Save the settings. Your WiFi will disconnect for about " +
                "10-30 seconds while the router applies the change. Reconnect and come back to the " +
                "Analyze tab to confirm."),

            new HelpSection("Step 5 — Verify in WiFi Analyze",
                "After reconnecting, go to the Analyze tab and check:\n\n" +
                "  Connected tab shows your new channel number\n" +
                "  Analyze graph shows your network peak has moved\n" +
                "  Channel Analysis bar shows less congestion\n\n" +
                "If others switch to that channel over time, run the scan again and WiFi Analyze " +
                "will recommend a new best channel."),

            new HelpSection("My router does not let me change the channel",
                "Some ISP-supplied routers lock the channel to Auto. Your options:\n\n" +
                "  Ask your ISP if a firmware update unlocks the setting\n" +
                "  Buy your own router (TP-Link, ASUS, or Netgear) and put the\n" +
                "  ISP router into modem-only mode\n" +
                "  Add a WiFi access point on ethernet that you can control")
        }),
        ["Hotkeys"] = ("Keyboard Shortcuts", "⌨", new[]
        {
            new HelpSection("Navigation", "Ctrl + 1   — Go to Connected tab\nCtrl + 2   — Go to Analyze tab\nCtrl + 3   — Go to Networks tab"),
            new HelpSection("Actions", "F5         — Refresh the current tab\nEscape     — Close the Settings panel"),
            new HelpSection("Tips", "All toolbar buttons (Filters, Refresh, Settings) are also accessible by clicking their labels in the top-right of the window.")
        })
    };

    /// <summary>
    /// Set on every HighlightNav call to the button that was just highlighted.
    /// </summary>
    private Button? _activeNav;
    private bool _wired;   // the buttons below are wired on the first load only

    /// <summary>
    /// Two Loaded handlers are attached, and WPF runs them in the order they were added. Default
    /// content is shown first, then the click handlers are wired.
    /// </summary>
    public HelpPage()
    {
        // Creates the named XAML elements (NavConnected, ContentArea and the rest). Before this
        // call they are null, which is why ShowContent guards against a null ContentArea.
        InitializeComponent();
        // Loaded can fire again each time the control is put back into a visual tree, so every
        // load resets the view to the Connected topic rather than keeping the last one shown.
        Loaded += (_, _) =>
        {
            HighlightNav(NavConnected);
            ShowContent("Connected");
        };
        Loaded += (_, _) =>
        {
            // Without this guard, each repeated Loaded would add another copy of every handler,
            // and a single click would then run NavBtn_Click or the export several times.
            if (_wired) return;
            _wired = true;
            NavConnected.Click += NavBtn_Click;
            NavAnalyze.Click += NavBtn_Click;
            NavNetworks.Click += NavBtn_Click;
            NavProperties.Click += NavBtn_Click;
            NavSpeedTest.Click += NavBtn_Click;
            NavSignalMap.Click += NavBtn_Click;
            NavFilters.Click += NavBtn_Click;
            NavSettings.Click += NavBtn_Click;
            NavDiagnostics.Click += NavBtn_Click;
            NavChangeChannel.Click += NavBtn_Click;
            NavHotkeys.Click += NavBtn_Click;
            // Two export buttons share one handler, so both produce the same file.
            ExportHtmlBtn.Click += ExportHtmlBtn_Click;
            ExportHtmlBtnTop.Click += ExportHtmlBtn_Click;
        };
    }

    /// <summary>
    /// Shared click handler for all navigation buttons; the button's Tag chooses which topic to
    /// show.
    /// </summary>
    private void NavBtn_Click(object sender, RoutedEventArgs e)
    {
        // Only a Button carries the Tag this handler relies on; any other sender is ignored.
        if (sender is not Button btn) return;
        HighlightNav(btn);
        // A button with no Tag falls back to the Connected topic. A Tag that is not a dictionary
        // key clears the panel, because ShowContent finds no entry for it.
        ShowContent(btn.Tag?.ToString() ?? "Connected");
    }

    /// <summary>
    /// Public entry point for jumping straight to a topic by key, for example "Diagnostics".
    /// </summary>
    public void NavigateTo(string key)
    {
        // Unknown keys are ignored entirely, so the current highlight and content stay unchanged.
        if (!_helpContent.ContainsKey(key)) return;

        // Find matching nav button
        var navBtn = new[] { NavConnected, NavAnalyze, NavNetworks, NavProperties, NavSpeedTest, NavSignalMap, NavDiagnostics, NavChangeChannel, NavFilters, NavSettings, NavHotkeys }
            .FirstOrDefault(b => b?.Tag?.ToString() == key);

        // If no button's Tag matches, the content still switches but the previously highlighted
        // button stays coloured.
        if (navBtn != null) HighlightNav(navBtn);
        ShowContent(key);
    }

    /// <summary>
    /// Rebuilds the current topic in place, for example after a theme change. ShowContent reads the
    /// ThemeHelper colours only at build time, so existing TextBlocks keep their old brushes until
    /// this runs.
    /// </summary>
    public void RefreshContent() => ShowContent(_currentKey);

    /// <summary>
    /// Colours exactly one button with the accent colour and every other button in the list with
    /// the secondary text colour.
    /// </summary>
    private void HighlightNav(Button active)
    {
        _activeNav = active;
        // A new brush is built from each theme brush's colour at call time. Buttons therefore keep
        // that colour until HighlightNav runs again, even if the theme brushes change later.
        foreach (var btn in new[] { NavConnected, NavAnalyze, NavNetworks, NavProperties, NavSpeedTest, NavSignalMap, NavDiagnostics, NavChangeChannel, NavFilters, NavSettings, NavHotkeys })
            btn.Foreground = btn == active
                ? new SolidColorBrush(ThemeHelper.Accent.Color)
                : new SolidColorBrush(ThemeHelper.TextSecondary.Color);
    }

    /// <summary>
    /// Remembers the last key passed to ShowContent so RefreshContent can redraw the same topic; it
    /// starts at Connected to match the default view.
    /// </summary>
    private string _currentKey = "Connected";

    /// <summary>
    /// Replaces everything in ContentArea with a title line followed by, for each section, a
    /// heading, a wrapped body and a one-pixel divider. With the five Connected sections this gives
    /// 1 + 5 × 3 = 16 children.
    /// </summary>
    private void ShowContent(string key)
    {
        // Guards against calls made before the XAML elements exist.
        if (ContentArea == null) return;
        // Stored before the key is validated, so a later RefreshContent repeats whatever key was
        // last requested, even an unknown one.
        _currentKey = key;

        // The separate title bar is updated only for known keys, so an unknown key leaves the
        // previous title in place.
        if (ContentTitleBar != null && _helpContent.TryGetValue(key, out var titleData))
            ContentTitleBar.Text = $"{titleData.Icon}  {titleData.Title}";

        // The panel is cleared before the lookup, so an unknown key ends with an empty panel
        // rather than stale content.
        ContentArea.Children.Clear();

        if (!_helpContent.TryGetValue(key, out var data)) return;
        var (title, icon, sections) = data;

        // Title
        ContentArea.Children.Add(new TextBlock
        {
            Text = $"{icon}  {title}",
            FontSize = 22,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = ThemeHelper.TextPrimary,
            Margin = new System.Windows.Thickness(0, 0, 0, 24)
        });

        foreach (var section in sections)
        {
            // Section headings use the accent colour, matching the highlighted navigation button.
            ContentArea.Children.Add(new TextBlock
            {
                Text = section.Heading,
                FontSize = 13,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(ThemeHelper.Accent.Color),
                Margin = new System.Windows.Thickness(0, 16, 0, 6)
            });

            // Body text wraps, and embedded "\n" characters start new lines inside the same
            // TextBlock.
            ContentArea.Children.Add(new TextBlock
            {
                Text = section.Body,
                FontSize = 13,
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary.Color),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                LineHeight = 22
            });

            // The divider colour comes from ThemeHelper.OverlayColor with argument 40.
            ContentArea.Children.Add(new System.Windows.Shapes.Rectangle
            {
                Height = 1,
                Fill = new SolidColorBrush(ThemeHelper.OverlayColor(40)),
                Margin = new System.Windows.Thickness(0, 16, 0, 0)
            });
        }
    }

    /// <summary>
    /// Writes the full help as an HTML file and opens it. Any failure along the way, such as
    /// directory creation, file writing or launching the viewer, is reported in a message box
    /// instead of propagating.
    /// </summary>
    private void ExportHtmlBtn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The target folder is a "WiFi Analyze" subfolder of the user's Documents folder.
            var folder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "WiFi Analyze");
            // CreateDirectory does nothing if the folder already exists, so repeated exports need
            // no existence check.
            System.IO.Directory.CreateDirectory(folder);

            // The name carries only the local date, so a second export on the same day produces
            // the same path and File.WriteAllText replaces the earlier file.
            var filename = $"WiFiAnalyze_Help_{DateTime.Now:yyyy-MM-dd}.html";
            var path = System.IO.Path.Combine(folder, filename);
            File.WriteAllText(path, BuildFullHtml(), System.Text.Encoding.UTF8);
            // UseShellExecute lets the operating system open the .html path with whatever program
            // is registered for it; starting a file path this way needs it set to true.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Only the exception message is shown, and the user is left on the help page.
            MessageBox.Show($"Could not save help file:\n{ex.Message}", "Export Failed");
        }
    }

    /// <summary>
    /// Builds the export as one self-contained HTML string in a fixed order: inline CSS, a header,
    /// a contents grid linking to each chapter, one chapter per dictionary entry, and a footer. The
    /// dictionary text is passed through HtmlEnc wherever it is written.
    /// </summary>
    private static string BuildFullHtml()
    {
        // Version comes from the executing assembly's metadata.
        var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        var verStr = $"v{ver?.Major ?? 1}.{ver?.Minor ?? 0}";

        var sb = new System.Text.StringBuilder();
        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html lang=\"en\"><head><meta charset=\"UTF-8\"/>");
        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"/>");
        sb.AppendLine("<title>WiFi Analyze - User Guide</title>");
        sb.AppendLine("<style>");
        // Print styles shrink the base font to 11pt and define helper classes for hiding elements
        // and forcing page breaks when printed.
        sb.AppendLine("@media print{.no-print{display:none}body{font-size:11pt}.page-break{page-break-before:always}}");
        sb.AppendLine("*{box-sizing:border-box;margin:0;padding:0}");
        sb.AppendLine("body{font-family:'Segoe UI',Arial,sans-serif;background:#F5F6FA;color:#1A1A2E;line-height:1.6}");
        sb.AppendLine(".header{background:linear-gradient(135deg,#1565C0 0%,#0D47A1 100%);color:white;padding:40px 60px;display:flex;align-items:center;justify-content:space-between}");
        sb.AppendLine(".header-left{display:flex;align-items:center;gap:20px}");
        sb.AppendLine(".header-icon{width:60px;height:60px;background:rgba(255,255,255,0.2);border-radius:14px;display:flex;align-items:center;justify-content:center;font-size:30px}");
        sb.AppendLine(".header-title{font-size:26px;font-weight:700;letter-spacing:-0.5px}");
        sb.AppendLine(".header-sub{font-size:14px;opacity:0.8;margin-top:3px}");
        sb.AppendLine(".header-right{text-align:right;font-size:12px;opacity:0.75}");
        sb.AppendLine(".toc{background:white;border-radius:10px;padding:28px 36px;margin:32px auto;max-width:900px;box-shadow:0 2px 12px rgba(0,0,0,0.08)}");
        sb.AppendLine(".toc-title{font-size:13px;font-weight:700;color:#9999BB;text-transform:uppercase;letter-spacing:0.8px;margin-bottom:16px}");
        sb.AppendLine(".toc-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(180px,1fr));gap:10px}");
        sb.AppendLine(".toc-item{display:flex;align-items:center;gap:8px;padding:8px 12px;border-radius:6px;background:#F0F2F8;font-size:13px;color:#1565C0;text-decoration:none}");
        sb.AppendLine(".toc-item:hover{background:#E0E6F5}");
        sb.AppendLine(".content{max-width:900px;margin:0 auto;padding:0 24px 60px}");
        sb.AppendLine(".chapter{background:white;border-radius:10px;padding:32px 36px;margin-bottom:24px;box-shadow:0 2px 12px rgba(0,0,0,0.08)}");
        sb.AppendLine(".chapter-header{display:flex;align-items:center;gap:14px;margin-bottom:24px;padding-bottom:16px;border-bottom:2px solid #E8E8F5}");
        sb.AppendLine(".chapter-icon{font-size:28px}");
        sb.AppendLine(".chapter-title{font-size:20px;font-weight:700;color:#1A1A2E}");
        sb.AppendLine(".section{margin-bottom:22px}");
        sb.AppendLine(".section-heading{font-size:13px;font-weight:700;color:#1565C0;margin-bottom:6px;text-transform:uppercase;letter-spacing:0.4px}");
        // pre-line keeps the "\n" breaks from section bodies as visible line breaks while still
        // collapsing runs of spaces, so multi-line bodies render as they do in the app.
        sb.AppendLine(".section-body{font-size:13px;color:#2A2A4A;white-space:pre-line;line-height:1.7}");
        sb.AppendLine(".section-divider{height:1px;background:#F0F0F8;margin-top:22px}");
        sb.AppendLine(".footer{text-align:center;font-size:12px;color:#9999BB;padding:24px;border-top:1px solid #E0E0EE;max-width:900px;margin:0 auto}");
        sb.AppendLine("</style></head><body>");

        // Header
        sb.AppendLine("<div class=\"header\">");
        sb.AppendLine("<div class=\"header-left\">");
        sb.AppendLine("<div class=\"header-icon\">📶</div>");
        sb.AppendLine("<div>");
        sb.AppendLine("<div class=\"header-title\">WiFi Analyze</div>");
        sb.AppendLine("<div class=\"header-sub\">User Guide &amp; Documentation</div>");
        sb.AppendLine("</div></div>");
        // The right side of the header shows the version string and the local date of generation.
        sb.AppendLine($"<div class=\"header-right\">WiFi Analyze {verStr}<br/>Generated {DateTime.Now:dd MMMM yyyy}<br/>belbero</div>");
        sb.AppendLine("</div>");

        // TOC
        sb.AppendLine("<div class=\"toc\">");
        sb.AppendLine("<div class=\"toc-title\">Contents</div>");
        sb.AppendLine("<div class=\"toc-grid\">");
        // The contents grid and the chapter loop below both enumerate the same dictionary, so each
        // link's "#key" target matches a chapter element whose id is that key.
        foreach (var (key, (title, icon, _)) in _helpContent)
        {
            // Titles are encoded, but keys and icons are written as they are.
            sb.AppendLine($"<a class=\"toc-item\" href=\"#{key}\">{icon} {HtmlEnc(title)}</a>");
        }
        sb.AppendLine("</div></div>");

        // Chapters
        sb.AppendLine("<div class=\"content\">");
        // Tracks the first chapter so dividers go only between chapters, giving n − 1 dividers for
        // n chapters.
        bool first = true;
        foreach (var (key, (title, icon, sections)) in _helpContent)
        {
            if (!first) sb.AppendLine("<div class=\"section-divider\"></div><br/>");
            first = false;

            // The id here is the anchor the contents links point to.
            sb.AppendLine($"<div class=\"chapter\" id=\"{key}\">");
            sb.AppendLine($"<div class=\"chapter-header\">");
            sb.AppendLine($"<span class=\"chapter-icon\">{icon}</span>");
            sb.AppendLine($"<span class=\"chapter-title\">{HtmlEnc(title)}</span>");
            sb.AppendLine($"</div>");

            // Each section becomes a heading div and a body div, mirroring the heading and body
            // pair shown on screen.
            foreach (var section in sections)
            {
                sb.AppendLine($"<div class=\"section\">");
                sb.AppendLine($"<div class=\"section-heading\">{HtmlEnc(section.Heading)}</div>");
                // Encoding turns characters such as "<" in bodies into text rather than markup,
                // and the "\n" breaks pass through unchanged for the pre-line style.
                sb.AppendLine($"<div class=\"section-body\">{HtmlEnc(section.Body)}</div>");
                sb.AppendLine($"</div>");
            }

            sb.AppendLine("</div>");
        }
        sb.AppendLine("</div>");

        // The footer year is taken from the current local date.
        sb.AppendLine($"<div class=\"footer\">WiFi Analyze &nbsp;&middot;&nbsp; belbero &nbsp;&middot;&nbsp; {DateTime.Now:yyyy}</div>");
        sb.AppendLine("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Escapes the three characters that would otherwise be read as markup in element text. "&amp;"
    /// must be replaced first: if "&lt;" became "&amp;lt;" first, the later "&amp;" pass would turn
    /// it into "&amp;amp;lt;". With the given order, "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp;
    /// c". Quotes are not touched, so the result is meant for element text, not attribute values.
    /// </summary>
    private static string HtmlEnc(string s) =>
        s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}

/// <summary>
/// One help block: a short heading and its body text, where the body may contain "\n" line breaks.
/// </summary>
public record HelpSection(string Heading, string Body);
