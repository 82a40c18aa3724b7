namespace sixScreenRec.Tests;

// The repository's stubs/ folder, found by walking up from the test binaries to sixScreenRec.slnx.
internal static class RepoPaths
{
    public static readonly string Stubs = FindStubs();

    private static string FindStubs()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "sixScreenRec.slnx")))
        {
            root = root.Parent!;
        }

        return Path.Combine(root.FullName, "stubs");
    }
}
