/*
 * Runs the Windows netsh tool to list nearby Wi-Fi access points and the adapter's current link,
 * parses its "key : value" text into WiFiNetworkModel objects, and adds local and public IPv4
 * details. ScanAsync feeds both GetConnectedAsync and ScanBySsidAsync. GetConnectedAsync then
 * reads the interface report to find the scan entry for the current link and overwrites it with
 * live values. The parsing helpers are static and keep no state between calls, so every public
 * method starts a fresh netsh scan. ScanAsync swallows any failure and returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Services;

public class WiFiScanService
{
    /// <summary>
    /// Any exception from starting netsh or parsing is swallowed, so an empty list means either
    /// that no networks are in range or that the scan could not run.
    /// </summary>
    public async Task<List<WiFiNetworkModel>> ScanAsync()
    {
        try
        {
            // mode=bssid makes netsh list each access point under its SSID, and ParseNetworks
            // relies on that to emit one model per BSSID.
            var output = await RunNetshAsync("wlan show networks mode=bssid");
            return ParseNetworks(output);
        }
        catch { return new(); }
    }

    /// <summary>
    /// Returns the scan entry that matches the adapter's current link, patched with interface
    /// values, or null when the adapter reports no SSID or no entry matches. Unlike ScanAsync, a
    /// failure while running netsh for the interface report reaches the caller.
    /// </summary>
    public async Task<(WiFiNetworkModel? Connected, NetworkInfo Info)> GetConnectedAsync()
    {
        var all  = await ScanAsync();
        var info = await GetNetworkInfoAsync();

        // Read interface output once
        var ifaceOut = await RunNetshAsync("wlan show interfaces");
        // ParseExactKey compares whole keys, so the "BSSID" line can't be returned for "SSID".
        // Missing keys come back null and take the defaults below.
        var connSsid = ParseExactKey(ifaceOut, "SSID");
        var auth     = ParseExactKey(ifaceOut, "Authentication") ?? "--";
        var cipher   = ParseExactKey(ifaceOut, "Cipher")         ?? "--";
        var bssidStr = ParseExactKey(ifaceOut, "BSSID");
        var radioStr = ParseExactKey(ifaceOut, "Radio type")     ?? "";
        var chStr    = ParseExactKey(ifaceOut, "Channel")        ?? "0";
        var sigStr   = ParseExactKey(ifaceOut, "Signal")         ?? "0";
        // A failed parse leaves 0, which the later checks read as "no value". Channel 0 skips both
        // the channel match and the override, and signal 0 keeps the scanned dBm.
        int.TryParse(chStr.Trim(), out var ifaceChannel);
        // The dBm below uses the same mapping as PctToDbm for 1–99 percent, e.g. "72%" → 72 / 2 −
        // 100 = −64 dBm. At 100% it also gives −50.
        int.TryParse(sigStr.Replace("%","").Trim(), out var ifaceSigPct);
        // Use interface signal% directly as dBm proxy (same scale as scan results)
        var ifaceDbm = ifaceSigPct > 0 ? (ifaceSigPct / 2.0) - 100.0 : -100.0;

        WiFiNetworkModel? conn = null;
        // An empty SSID means the adapter is not associated, so conn stays null.
        if (!string.IsNullOrWhiteSpace(connSsid))
        {
            // 1. match by BSSID (most reliable — MAC never changes)
            if (!string.IsNullOrWhiteSpace(bssidStr))
                conn = all.FirstOrDefault(n =>
                    n.Bssid.Equals(bssidStr, StringComparison.OrdinalIgnoreCase));

            // 2. fallback: match SSID + channel from interface
            if (conn == null)
            {
                // Several access points can share an SSID. The one on the interface's channel is
                // preferred; otherwise the first by name is used, which is the strongest because
                // ParseNetworks sorts by signal.
                var byName = all.Where(n =>
                    n.Ssid.Equals(connSsid, StringComparison.OrdinalIgnoreCase)).ToList();
                conn = ifaceChannel > 0
                    ? byName.FirstOrDefault(n => n.Channel == ifaceChannel) ?? byName.FirstOrDefault()
                    : byName.FirstOrDefault();
            }
        }

        // conn is the instance held in the scan list, so these assignments change that shared
        // object. The interface cipher replaces the scan's Encryption value.
        if (conn != null)
        {
            conn.IsConnected    = true;
            conn.Authentication = auth;
            conn.Encryption     = cipher;
            if (ifaceChannel > 0) conn.Channel = ifaceChannel;
            if (!string.IsNullOrWhiteSpace(radioStr)) conn.Protocol = radioStr;
            // Band is recomputed because the channel or radio type may have just been replaced.
            conn.Band = GuessBand(conn.Channel, conn.Protocol);
            // Always prefer live interface signal over scan result
            if (ifaceSigPct > 0) conn.SignalDbm = ifaceDbm;
        }

        return (conn, info);
    }

    /// <summary>
    /// Fills the IPv4 address and mask of the first wireless adapter that is up, then asks a public
    /// lookup service for the external address. Any field that is never set keeps its initial
    /// value.
    /// </summary>
    public async Task<NetworkInfo> GetNetworkInfoAsync()
    {
        var info = new NetworkInfo();
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only the first wireless adapter in the Up state is examined. The outer break
                // stops after it even if it has no IPv4 address.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    && nic.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                    {
                        // InterNetwork selects IPv4, so the adapter's IPv6 addresses are ignored.
                        if (ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            info.PrivateIPv4  = ua.Address.ToString();
                            info.PrivateSubnet = ua.IPv4Mask?.ToString() ?? "--";
                            break;
                        }
                    }
                    break;
                }
            }

            try
            {
                // The five-second timeout bounds the wait. Any failure, including a timeout, sets
                // "Unavailable" and leaves HasInternet as it was.
                using var hc = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                info.PublicIPv4 = (await hc.GetStringAsync("https://api.ipify.org")).Trim();
                info.HasInternet = true;   // the public address came back over the internet
            }
            catch { info.PublicIPv4 = "Unavailable"; }
        }
        catch { }
        return info;
    }

    // ── Parser ────────────────────────────────────────────────────────────────

    private static List<WiFiNetworkModel> ParseNetworks(string output)
    {
        // Walks the netsh lines as a small state machine. SSID-level values (name, authentication,
        // encryption) persist across that network's BSSID blocks, while per-BSSID values are reset
        // after each model is committed.
        var results    = new List<WiFiNetworkModel>();
        string curSsid = "", curAuth = "--", curEnc = "--";
        string curBssid = ""; int curSignal = 0; string curRadio = ""; int curChannel = 0;
        bool inBssid = false;

        // Emits the pending BSSID, if any, as a model. It runs whenever a new SSID or BSSID line
        // starts, and once more after the last line so the final access point is kept.
        void Commit()
        {
            // An SSID header with no BSSID yet has nothing to commit, so a network without
            // access-point lines produces no model.
            if (string.IsNullOrEmpty(curBssid)) return;
            var freq = ChannelToFreq(curChannel);
            var dbm  = PctToDbm(curSignal);
            results.Add(new WiFiNetworkModel
            {
                Ssid           = curSsid,
                Bssid          = curBssid,
                SignalDbm      = dbm,
                SignalPercent  = curSignal,
                Channel        = curChannel,
                FrequencyMHz   = freq,
                Band           = GuessBand(curChannel, curRadio),
                Protocol       = curRadio,
                Authentication = curAuth,
                Encryption     = curEnc
            });
            // Only per-BSSID state is cleared here. SSID, authentication and encryption carry over
            // to the next BSSID of the same network.
            curBssid = ""; curSignal = 0; curRadio = ""; curChannel = 0;
        }

        foreach (var raw in output.Split('\n'))
        {
            var line = raw.TrimEnd('\r');
            if (string.IsNullOrWhiteSpace(line)) continue;

            // Lines without a colon are skipped. Splitting at the first colon keeps the rest of a
            // MAC such as "aa:bb:cc:dd:ee:ff" intact in val.
            var ci = line.IndexOf(':');
            if (ci < 0) continue;
            var key = line.Substring(0, ci).Trim();
            var val = line[(ci + 1)..].Trim();

            // New network block — must check BSSID before SSID (prefix conflict)
            if (key.StartsWith("SSID", StringComparison.OrdinalIgnoreCase)
                && !key.StartsWith("BSSID", StringComparison.OrdinalIgnoreCase))
            {
                // Committing first ties the previous BSSID to the previous SSID before the
                // network-level fields are reset.
                Commit();
                curSsid = val; curAuth = "--"; curEnc = "--"; inBssid = false;
                continue;
            }

            // StartsWith accepts numbered keys such as "BSSID 1". The MAC is upper-cased so that
            // matching and grouping see a single spelling.
            if (key.StartsWith("BSSID", StringComparison.OrdinalIgnoreCase))
            {
                Commit();
                curBssid = val.ToUpper();
                inBssid  = true;
                continue;
            }

            // Network-level fields (before any BSSID)
            if (!inBssid)
            {
                // Authentication and Encryption are read only before a network's first BSSID. The
                // same keys inside a BSSID block are ignored.
                if (key.Equals("Authentication", StringComparison.OrdinalIgnoreCase)) curAuth = val;
                else if (key.Equals("Encryption", StringComparison.OrdinalIgnoreCase)) curEnc  = val;
            }
            else
            {
                // BSSID-level fields
                if (key.Equals("Signal", StringComparison.OrdinalIgnoreCase))
                {
                    // The percent sign is stripped. An unparsable value leaves the previous value,
                    // which is 0 for a fresh BSSID.
                    if (int.TryParse(val.Replace("%", "").Trim(), out var s)) curSignal = s;
                }
                else if (key.Equals("Radio type", StringComparison.OrdinalIgnoreCase)) curRadio  = val;
                else if (key.Equals("Channel", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(val, out var ch)) curChannel = ch;
                }
            }
        }

        Commit();
        // Sorted strongest first; the SSID fallback in GetConnectedAsync relies on this order when
        // it calls FirstOrDefault.
        return results.OrderByDescending(n => n.SignalDbm).ToList();
    }

    // Parse interface output — uses ParseExactKey to avoid BSSID/SSID key conflict
    // e.g. "BSSID" line must NOT match searchKey "SSID"
    private static string? ParseExactKey(string output, string searchKey)
    {
        // Returns the value of the first line whose key equals searchKey (ignoring case), or null
        // when no line matches.
        foreach (var raw in output.Split('\n'))
        {
            var line = raw.TrimEnd('\r').TrimStart();
            var ci   = line.IndexOf(':');
            if (ci < 0) continue;
            var k = line[..ci].Trim();
            if (!k.Equals(searchKey, StringComparison.OrdinalIgnoreCase)) continue;
            return line[(ci + 1)..].Trim();
        }
        return null;
    }

    // Convert signal percentage (0–100) to dBm
    // Approximation used by Windows: dBm = (pct / 2) - 100
    private static double PctToDbm(int pct) => pct >= 100 ? -50 : pct <= 0 ? -100 : (pct / 2.0) - 100;

    /// <summary>
    /// Maps a channel to a frequency in MHz: 1–13 → 2407 + 5·ch (channel 6 → 2437), 14 → 2484,
    /// 36–177 → 5000 + 5·ch (channel 36 → 5180). Other channels up to 233 use 5950 + 5·ch (channel
    /// 15 → 6025). Anything else gives 0.
    /// </summary>
    private static double ChannelToFreq(int ch)
    {
        if (ch >= 1   && ch <= 13)  return 2407 + ch * 5;
        if (ch == 14)               return 2484;
        if (ch >= 36  && ch <= 177) return 5000 + ch * 5;
        // Reached only for channels 15–35 and 178–233, because the earlier ranges have already
        // returned.
        if (ch >= 1   && ch <= 233) return 5950 + ch * 5;
        return 0;
    }

    /// <summary>
    /// The channel ranges decide first. The radio-type check matters only for channels outside
    /// 1–177; for example, channel 0 with "802.11g" gives 2.4 GHz.
    /// </summary>
    private static WiFiBand GuessBand(int channel, string radioType)
    {
        if (channel >= 36 && channel <= 177) return WiFiBand.GHz5;
        if (channel >= 1 && channel <= 14) return WiFiBand.GHz24;
        if (radioType.Contains("802.11b", StringComparison.OrdinalIgnoreCase) ||
            radioType.Contains("802.11g", StringComparison.OrdinalIgnoreCase))
            return WiFiBand.GHz24;
        // Reached for channels 15–35 and 178–233 without an 802.11b/g radio type. Channel 0 and
        // channels above 233 end as Unknown.
        if (channel >= 1 && channel <= 233) return WiFiBand.GHz6;   // as ChannelToFreq

        return WiFiBand.Unknown;
    }

    /// <summary>
    /// Starts netsh without a window and reads all of stdout before waiting for exit, so the
    /// process can't stall on a full output pipe. The printed text is returned as-is.
    /// </summary>
    private static async Task<string> RunNetshAsync(string args)
    {
        var psi = new ProcessStartInfo("netsh", args) { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
        using var proc = Process.Start(psi)!;
        var output = await proc.StandardOutput.ReadToEndAsync();
        await proc.WaitForExitAsync();
        return output;
    }

    /// <summary>
    /// Keeps one entry per network name. Hidden networks with an empty SSID are keyed by their
    /// BSSID so they don't merge into one entry. This grouping is case-sensitive, unlike the SSID
    /// match in GetConnectedAsync.
    /// </summary>
    public async Task<List<WiFiNetworkModel>> ScanBySsidAsync()
    {
        var all = await ScanAsync();
        // Group by SSID, keep strongest BSSID per SSID
        return all
            .GroupBy(n => string.IsNullOrEmpty(n.Ssid) ? n.Bssid : n.Ssid)
            .Select(g => g.OrderByDescending(x => x.SignalDbm).First())
            .OrderByDescending(n => n.SignalDbm)
            .ToList();
    }
}
