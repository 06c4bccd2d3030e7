/*
 * Describes one scanned access point. IsHidden, DisplaySsid and BandLabel are derived from the
 * stored properties on every read. The static FreqToBand and FreqToChannel each convert a centre
 * frequency in MHz on their own and share no state.
 */
namespace WiFiAnalyze.Models;

public enum WiFiBand { GHz24, GHz5, GHz6, Unknown }

public class WiFiNetworkModel
{
    public string  Ssid           { get; set; } = "";
    public string  Bssid          { get; set; } = "";
    public double  SignalDbm      { get; set; }
    public int     SignalPercent  { get; set; }
    public int     Channel        { get; set; }
    public double  FrequencyMHz   { get; set; }
    public WiFiBand Band          { get; set; }
    public string  Protocol       { get; set; } = "";
    public string  Authentication {get; set;} = "";
    public string  Encryption     { get; set; } = "";
    /// <summary>
    /// A null or empty SSID counts as hidden.
    /// </summary>
    public bool    IsHidden => string.IsNullOrEmpty(Ssid);
    public string  DisplaySsid => IsHidden ? "••••••|HIDDEN" : Ssid;
    public TimeSpan Uptime { get; set; }
    public bool IsConnected { get; set; }

    public string BandLabel => Band switch
    {
        WiFiBand.GHz24   => "2.4 GHz",
        WiFiBand.GHz5    => "5 GHz",
        WiFiBand.GHz6    => "6 GHz",
        _                => "Unknown"
    };

    public static WiFiBand FreqToBand(double mhz)
    {
        // Frequencies below 2400 or between 2500 and 4900 map to Unknown. Everything from 5925 up
        // maps to 6 GHz, with no upper limit.
        return mhz switch
        {
            >= 2400 and < 2500  => WiFiBand.GHz24,
            >= 4900 and < 5925  => WiFiBand.GHz5,
            >= 5925             => WiFiBand.GHz6,
            _ => WiFiBand.Unknown
        };
    }

    /// <summary>
    /// Each band subtracts its base and divides by 5. For example, 2437 gives 6, 5180 gives 36 and
    /// 5955 gives 1. The value 2484 is a special case that returns 14. Anything outside the three
    /// ranges, such as 5905–5954, returns 0.
    /// </summary>
    public static int FreqToChannel(double mhz)
    {
        // 2.4 GHz
        if (mhz >= 2412 && mhz <= 2484)
            return mhz == 2484 ? 14 : (int)Math.Round((mhz - 2407) / 5.0);
        // 5 GHz
        if (mhz >= 5180 && mhz < 5905)
            return (int)Math.Round((mhz - 5000) / 5.0);
        // 6 GHz
        if (mhz >= 5955)
            return (int)Math.Round((mhz - 5950) / 5.0);
        return 0;
    }
}
