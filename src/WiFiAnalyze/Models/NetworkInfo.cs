/*
 * Holds local and public IPv4 details and an internet flag. The string properties start as
 * placeholder text until they are set.
 */
namespace WiFiAnalyze.Models;

public class NetworkInfo
{
    public string PrivateIPv4  { get; set; } = "--";
    public string PrivateSubnet { get; set; } = "--";
    public string PublicIPv4   { get; set; } = "Fetching...";
    public bool   HasInternet  { get; set; }
}
