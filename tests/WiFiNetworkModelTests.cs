/*
 * Pins the edges of the frequency conversions, using the first value in or just outside each band.
 * 2484 MHz is expected as channel 14, and 5905 MHz is expected to map to no channel.
 */
using WiFiAnalyze.Models;

namespace WiFiAnalyze.Tests;

public class WiFiNetworkModelTests
{
    [Theory]
    [InlineData(2400, WiFiBand.GHz24)]
    [InlineData(2500, WiFiBand.Unknown)]
    [InlineData(4900, WiFiBand.GHz5)]
    [InlineData(5925, WiFiBand.GHz6)]
    public void FreqToBand_AtTheBandEdges(double mhz, WiFiBand band) =>
        Assert.Equal(band, WiFiNetworkModel.FreqToBand(mhz));

    [Theory]
    [InlineData(2412, 1)]
    [InlineData(2484, 14)]
    [InlineData(5180, 36)]
    [InlineData(5905, 0)]
    [InlineData(5955, 1)]
    public void FreqToChannel_AtTheBandEdges(double mhz, int channel) =>
        Assert.Equal(channel, WiFiNetworkModel.FreqToChannel(mhz));
}
