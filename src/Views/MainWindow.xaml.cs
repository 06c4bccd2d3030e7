/*
 * Shows one page control at a time inside the Pages panel by collapsing the others, then tells the
 * shown page to start its work. Navigation buttons, Help requests and Ctrl+1/Ctrl+2 all go through
 * ShowPage. F5 and the refresh button refresh whichever of Connected or Analyze is visible.
 * Closing the settings overlay pushes the current settings into Analyze and Help.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WiFiAnalyze.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // Connected is the first page visible at startup, and its loading begins here.
        ShowPage(Connected);
    }

    // ── Navigation ────────────────────────────────────────────────────────────
    private void ShowPage(UserControl page)
    {
        foreach (UIElement child in Pages.Children)
            child.Visibility = child == page ? Visibility.Visible : Visibility.Collapsed;

        // Connected restarts on every visit, while the other pages only go through StartIfNeeded;
        // the returned task is not awaited.
        if      (page == Connected)  _ = Connected.StartAsync();
        else if (page == Analyze)    Analyze.StartIfNeeded();
        else if (page == Properties) Properties.StartIfNeeded();
        else if (page == SignalMap)  SignalMap.StartIfNeeded();
    }

    private void NavBtn_Click(object sender, RoutedEventArgs e)
        => ShowPage((UserControl)FindName((string)((Button)sender).Tag));

    public void NavigateToHelp(string key)
    {
        ShowPage(Help);
        Help.NavigateTo(key);
    }

    // ── Refresh ───────────────────────────────────────────────────────────────
    private void RefreshBtn_Click(object sender, RoutedEventArgs e)
    {
        if      (Connected.Visibility == Visibility.Visible) _ = Connected.RefreshAsync();
        else if (Analyze.Visibility   == Visibility.Visible) _ = Analyze.RefreshAsync();
    }

    // ── Settings overlay ──────────────────────────────────────────────────────
    private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        => SettingsOverlay.Visibility = Visibility.Visible;

    public void CloseSettingsOverlay()
    {
        SettingsOverlay.Visibility = Visibility.Collapsed;
        Analyze.ApplyFilters(SettingsPage.Current);
        Help.RefreshContent();
    }

    // ── Keyboard ──────────────────────────────────────────────────────────────
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        // Equality means Control alone, so Ctrl+Shift+1 does not navigate.
        bool ctrl = Keyboard.Modifiers == ModifierKeys.Control;
        if      (e.Key == Key.F5)             RefreshBtn_Click(sender, e);
        else if (e.Key == Key.Escape)         CloseSettingsOverlay();
        else if (ctrl && e.Key == Key.D1)     ShowPage(Connected);
        else if (ctrl && e.Key == Key.D2)     ShowPage(Analyze);
    }
}
