/*
 * Runs WiFiScanService against canned netsh text. The shared fixture puts a netsh stub first on
 * PATH, the constructor writes networks.txt, and the interface tests also write interfaces.txt.
 * The expected values pin how the service turns netsh lines into models: BSSIDs come out
 * upper-case, each signal percentage becomes half of itself minus 100 in dBm, and channels map to
 * centre frequencies. Scans are sorted strongest first, and the connected lookup matches by BSSID,
 * then by SSID and channel.
 */
using WiFiAnalyze.Models;
using WiFiAnalyze.Services;

namespace WiFiAnalyze.Tests;

[Collection("Environment")]
public class WiFiScanServiceTests
{
    // netsh wlan show networks mode=bssid: HomeNet with two BSSIDs, Cafe, and two hidden networks.
    private const string Networks = """

        Interface name : Wi-Fi
        There are 4 networks currently visible.

        SSID 1 : HomeNet
            Network type            : Infrastructure
            Authentication          : WPA2-Personal
            Encryption              : CCMP
            BSSID 1                 : aa:bb:cc:dd:ee:01
                 Signal             : 90%
                 Radio type         : 802.11ax
                 Channel            : 6
                 Basic rates (Mbps) : 1 2 5.5 11
                 Other rates (Mbps) : 6 9 12 18 24 36 48 54
            BSSID 2                 : aa:bb:cc:dd:ee:02
                 Signal             : 70%
                 Radio type         : 802.11ac
                 Channel            : 36
                 Basic rates (Mbps) : 6 12 24
                 Other rates (Mbps) : 9 18 36 48 54

        SSID 2 : Cafe
            Network type            : Infrastructure
            Authentication          : Open
            Encryption              : None
            BSSID 1                 : 11:22:33:44:55:66
                 Signal             : 40%
                 Radio type         : 802.11n
                 Channel            : 11

        SSID 3 : 
            Network type            : Infrastructure
            Authentication          : WPA2-Personal
            Encryption              : CCMP
            BSSID 1                 : 99:88:77:66:55:44
                 Signal             : 60%
                 Radio type         : 802.11ac
                 Channel            : 149

        SSID 4 : 
            Network type            : Infrastructure
            Authentication          : WPA2-Personal
            Encryption              : CCMP
            BSSID 1                 : 99:88:77:66:55:45
                 Signal             : 30%
                 Radio type         : 802.11n
                 Channel            : 1

        """;

    // netsh wlan show interfaces while connected to HomeNet.
    private static string Interfaces(string bssid, int channel) => $"""

        There is 1 interface on the system:

            Name                   : Wi-Fi
            Description            : Intel(R) Wi-Fi 6 AX201 160MHz
            GUID                   : 0b7d5a52-3f0e-4b36-9c3e-5a1f2b8c9d10
            Physical address       : 12:34:56:78:9a:bc
            State                  : connected
            SSID                   : HomeNet
            BSSID                  : {bssid}
            Network type           : Infrastructure
            Radio type             : 802.11ax
            Authentication         : WPA3-Personal
            Cipher                 : GCMP
            Connection mode        : Auto Connect
            Channel                : {channel}
            Receive rate (Mbps)    : 1201
            Transmit rate (Mbps)   : 1201
            Signal                 : 80%
            Profile                : HomeNet

            Hosted network status  : Not available
        """;

    private readonly TestEnvironment _env;

    public WiFiScanServiceTests(TestEnvironment env)
    {
        _env = env;
        // xUnit builds a new instance for each test, so networks.txt is rewritten before every
        // one, while the fixture and its folders are shared across the collection.
        _env.Netsh("networks.txt", Networks);
    }

    [Fact]
    public async Task ScanAsync_GivesOneNetworkPerBssid_StrongestFirst()
    {
        // Each BSSID block becomes its own network, so HomeNet appears twice.
        var nets = await new WiFiScanService().ScanAsync();

        // As a worked example, HomeNet's first BSSID reports 90%, so 90 / 2 - 100 = -55 dBm, and
        // channel 6 matches 2407 + 5 × 6 = 2437 MHz, while channel 36 matches 5000 + 5 × 36 = 5180
        // MHz. Rows are ordered by dBm, highest first, not by SSID order in the text.
        Assert.Equal(new[]
        {
            ("HomeNet", "AA:BB:CC:DD:EE:01", -55.0, 6,   2437.0, WiFiBand.GHz24, "WPA2-Personal", "CCMP"),
            ("HomeNet", "AA:BB:CC:DD:EE:02", -65.0, 36,  5180.0, WiFiBand.GHz5,  "WPA2-Personal", "CCMP"),
            ("",        "99:88:77:66:55:44", -70.0, 149, 5745.0, WiFiBand.GHz5,  "WPA2-Personal", "CCMP"),
            ("Cafe",    "11:22:33:44:55:66", -80.0, 11,  2462.0, WiFiBand.GHz24, "Open",          "None"),
            ("",        "99:88:77:66:55:45", -85.0, 1,   2412.0, WiFiBand.GHz24, "WPA2-Personal", "CCMP"),
        }, nets.Select(n => (n.Ssid, n.Bssid, n.SignalDbm, n.Channel, n.FrequencyMHz, n.Band, n.Authentication, n.Encryption)));
        // nets[1] is HomeNet's second BSSID, and its radio type 802.11ac is carried into Protocol.
        Assert.Equal("802.11ac", nets[1].Protocol);
        // nets[2] is the SSID 3 entry, whose empty name marks it hidden.
        Assert.True(nets[2].IsHidden);
    }

    [Fact]
    public async Task GetConnectedAsync_FindsTheApByTheInterfaceBssid()
    {
        // The interface reports ee:02 on channel 40, while the scan saw it on 36.
        _env.Netsh("interfaces.txt", Interfaces("aa:bb:cc:dd:ee:02", 40));

        var (conn, _) = await new WiFiScanService().GetConnectedAsync();

        Assert.NotNull(conn);
        // These fields come from the interface text, not the scan. That gives WPA3-Personal and
        // GCMP instead of WPA2 and CCMP, channel 40 rather than 36, and 80% becomes 80 / 2 - 100 =
        // -60 dBm.
        Assert.Equal(("AA:BB:CC:DD:EE:02", true, "WPA3-Personal", "GCMP", "802.11ax", 40, WiFiBand.GHz5, -60.0),
            (conn.Bssid, conn.IsConnected, conn.Authentication, conn.Encryption, conn.Protocol, conn.Channel, conn.Band, conn.SignalDbm));
    }

    [Fact]
    public async Task GetConnectedAsync_FallsBackToSsidAndChannel_WhenTheBssidIsNotInTheScan()
    {
        // This BSSID is absent from the scan, so the match falls to HomeNet on channel 36, which
        // is the ee:02 entry, since ee:01 is on channel 6.
        _env.Netsh("interfaces.txt", Interfaces("de:ad:be:ef:00:01", 36));

        var (conn, _) = await new WiFiScanService().GetConnectedAsync();

        Assert.Equal("AA:BB:CC:DD:EE:02", conn?.Bssid);
    }

    [Fact]
    public async Task GetConnectedAsync_IsNull_WhenTheInterfaceShowsNoSsid()
    {
        // The output is disconnected and has no SSID line, plus an indented continuation line
        // without a key.
        _env.Netsh("interfaces.txt", """

            There is 1 interface on the system:

                Name                   : Wi-Fi
                State                  : disconnected
                Radio status           : Hardware On
                                         Software On
            """);

        var (conn, _) = await new WiFiScanService().GetConnectedAsync();

        Assert.Null(conn);
    }

    [Fact]
    public async Task ScanBySsidAsync_KeepsTheStrongestBssidPerSsid_AndHiddenNetworksApart()
    {
        var nets = await new WiFiScanService().ScanBySsidAsync();

        // HomeNet keeps only ee:01, because -55 dBm beats -65. The two unnamed networks stay
        // separate instead of merging under the empty name, and the order is still strongest
        // first: -55, -70, -80, -85.
        Assert.Equal(new[] { "AA:BB:CC:DD:EE:01", "99:88:77:66:55:44", "11:22:33:44:55:66", "99:88:77:66:55:45" },
            nets.Select(n => n.Bssid));
    }
}
