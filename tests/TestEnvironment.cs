namespace WiFiAnalyze.Tests;

// Tests that change PATH or environment variables share this collection, so they never run side by side.
[CollectionDefinition("Environment")]
public class EnvironmentCollection : ICollectionFixture<TestEnvironment> { }

// Puts stubs/ first on PATH, points stubs/netsh at a temporary folder of netsh text,
// and LocalApplicationData (XDG_DATA_HOME here) at another, so no test touches the user's settings.
public class TestEnvironment
{
    /// <summary>
    /// Each fixture instance creates fresh temporary folders under the system temp directory.
    /// </summary>
    public string NetshData { get; } = Directory.CreateTempSubdirectory("netsh").FullName;
    public string DataHome  { get; } = Directory.CreateTempSubdirectory("data").FullName;

    public TestEnvironment()
    {
        // Walks up from the build output to the first folder holding stubs/netsh; if none exists,
        // Parent becomes null at the drive root and the loop throws.
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "stubs", "netsh"))) root = root.Parent!;

        // Prepended, so the stub netsh is found before any real one.
        Environment.SetEnvironmentVariable("PATH",
            Path.Combine(root.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("NETSH_DATA", NetshData);
        // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }

    // Writes what netsh answers, with Windows' line ends.
    public void Netsh(string file, string text) =>
        File.WriteAllText(Path.Combine(NetshData, file), text.ReplaceLineEndings("\r\n"));
}
