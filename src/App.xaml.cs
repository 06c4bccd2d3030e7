/*
 * Runs the base WPF startup, then has SettingsPage apply its theme.
 */
using System.Windows;
using WiFiAnalyze.Helpers;
using WiFiAnalyze.Views;

namespace WiFiAnalyze;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SettingsPage.ApplyThemeNow();
    }
}
