/*
 * Fills the About view the first time it loads. It shows a version label read from the running
 * assembly and builds two lists of icon-and-text rows in code. Building is hooked to the Loaded
 * event, which can fire again when the control is re-added to the visual tree, so a flag makes the
 * build run once. A click handler opens the website link through the shell and ignores any launch
 * failure.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WiFiAnalyze.Helpers;

namespace WiFiAnalyze.Views;

public partial class AboutPage : UserControl
{
    /// <summary>
    /// Set on the first Build call so later Loaded events do not append a second copy of every row
    /// to FeatureList and TechList.
    /// </summary>
    private bool _started;

    public AboutPage()
    {
        InitializeComponent();
        Loaded += (_, _) => Build();
    }

    private void Build()
    {
        if (_started) return;
        _started = true;

        var ver = Assembly.GetExecutingAssembly().GetName().Version;
        VersionLabel.Text = $"Version {ver?.Major ?? 1}.{ver?.Minor ?? 0}.{ver?.Build ?? 0}";

        // Features
        var features = new[]
        {
            ("📶", "Live WiFi signal monitoring"),
            ("📊", "Channel interference analysis"),
            ("📡", "Network scanner with roaming alerts"),
            ("⚡", "Internet speed test"),
            ("🗺", "Signal strength heat map"),
            ("📈", "Connection diagnostics & live traffic"),
            ("🔍", "Detailed network properties"),
            ("🌗", "Dark and light theme"),
        };
        // Each tuple becomes a horizontal row of an icon block and a text block, added in array
        // order.
        foreach (var (icon, txt) in features)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0,4,0,4) };
            row.Children.Add(new TextBlock { Text = icon, FontSize = 14, Margin = new Thickness(0,0,10,0), VerticalAlignment = VerticalAlignment.Center });
            // Foreground is assigned in code, not through a resource reference, so these rows
            // follow a later theme change only if this brush object itself changes.
            row.Children.Add(new TextBlock { Text = txt, FontSize = 13, Foreground = ThemeHelper.TextPrimary, VerticalAlignment = VerticalAlignment.Center });
            FeatureList.Children.Add(row);
        }

        // Tech jokes
        var tech = new[]
        {
            ("⚙", "C# 12 with .NET 8 WPF — because life is too short for Java"),
            ("🔁", "Timers via System.Threading — not Task.Delay, we're not savages"),
            ("📐", "Zero MVVM frameworks abused. Just vibes and code-behind"),
            ("🌀", "Gaussian curve rendering done by hand in 47 lines of trigonometry"),
            ("🔬", "netsh.exe piped and parsed — because WiFi APIs cost money we don't have"),
            ("💸", "Budget: £0.00. Motivation: also £0.00. Shipped anyway"),
            ("🧵", "Cross-thread UI access caught via Dispatcher.Invoke — the hard way"),
            ("📦", "1 NuGet package. One. CommunityToolkit.Mvvm and it's barely used"),
            ("🎨", "17 DynamicResource brushes. All hand-tuned. No design system. No regrets"),
            ("🏴\uDB40\uDC67\uDB40\uDC62\uDB40\uDC73\uDB40\uDC63\uDB40\uDC74\uDB40\uDC7F", "Compiled on a machine that was also running YouTube and 47 browser tabs"),
            ("🧠", "CancellationTokenSource used correctly — a rare sight in the wild"),
            ("☁", "Public IP fetched from ipify.org — the only free thing left on the internet"),
            ("📡", "Cloudflare 1.1.1.1 pinged every 2 seconds — they haven't complained yet"),
            ("🤝", "netsh BSSID parser written from scratch. Third attempt. Don't ask about the first two"),
            ("🐛", "Null reference exceptions: 0 (in production). During development: unknowable"),
        };
        // Uses the same row layout as the feature list, but adds the rows to TechList.
        foreach (var (icon, txt) in tech)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0,4,0,4) };
            row.Children.Add(new TextBlock { Text = icon, FontSize = 14, Margin = new Thickness(0,0,10,0), VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(new TextBlock { Text = txt, FontSize = 13, Foreground = ThemeHelper.TextPrimary, VerticalAlignment = VerticalAlignment.Center });
            TechList.Children.Add(row);
        }
    }

    private void WebsiteLink_Click(object sender, MouseButtonEventArgs e)
    {
        // With UseShellExecute set, the system's default handler opens the address, and any
        // exception from the launch is caught, so a failed click does nothing visible.
        try { Process.Start(new ProcessStartInfo("https://belbero.com") { UseShellExecute = true }); }
        catch { }
    }
}
