/*
 * Checks that SettingsService reads back what it saved, and that it falls back to defaults when
 * its file is missing, malformed or only partly filled in. Each test gets a new instance, so the
 * constructor points XDG_CONFIG_HOME at a fresh temp folder and Dispose puts the old value back
 * and deletes that folder.
 */
using sixScreenRec.App.Storage;

namespace sixScreenRec.Tests;

// SettingsService keeps its file under the user's application data folder, which on Linux follows
// XDG_CONFIG_HOME; each test points it at a fresh folder.
public sealed class SettingsServiceTests : IDisposable
{
    private readonly string _configHome = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Captured before the constructor overwrites it; if it was null, Dispose removes the variable
    /// again.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public SettingsServiceTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_configHome, true);
    }

    [Fact]
    public void SavedSettingsLoadBack()
    {
        var service = new SettingsService();
        var settings = service.Load();
        settings.Fps = 30;
        settings.ZoomFactor = 2.5f;
        settings.BaseWidth = 360;
        settings.OutputDirectory = "/tmp/clips";
        service.Save(settings);

        // A separate service instance loads the file, so the check goes through the saved file.
        var loaded = new SettingsService().Load();

        // BaseHeight was never set, so the expected 480 comes from the defaults.
        Assert.Equal((30, 2.5f, 360.0, 480.0, "/tmp/clips"),
            (loaded.Fps, loaded.ZoomFactor, loaded.BaseWidth, loaded.BaseHeight, loaded.OutputDirectory));
    }

    [Theory]
    [InlineData(null, 60)]
    [InlineData("{ not json", 60)]
    [InlineData("{\"Fps\": 30}", 30)]
    public void MissingCorruptOrPartialFileFallsBackToDefaults(string? content, int expectedFps)
    {
        if (content is not null)
        {
            var folder = Path.Combine(_configHome, "sixScreenRec");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "settings.json"), content);
        }

        var settings = new SettingsService().Load();

        Assert.Equal(expectedFps, settings.Fps);
        // Even the partial file, which only sets Fps, keeps the other defaults: 270 by 480 and
        // zoom 1.
        Assert.Equal((270.0, 480.0, 1.0f), (settings.BaseWidth, settings.BaseHeight, settings.ZoomFactor));
        Assert.Equal("sixScreenRec", Path.GetFileName(settings.OutputDirectory));
    }
}
