/*
 * Reads and writes AppSettings as JSON in a per-user application data folder. Load never throws
 * for a missing or unreadable file. Instead it falls back to defaults and fills a blank save
 * folder with a sixScreenRec folder under the user's Videos. Save overwrites the whole file each
 * time.
 */
using System;
using System.IO;
using System.Text.Json;

namespace sixScreenRec.App.Storage
{
    public sealed class SettingsService
    {
        private static string GetSettingsPath()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var settingsFolder = Path.Combine(appDataFolder, "sixScreenRec");
            // The folder is created on every call if needed, so both Load and Save can count on it
            // existing.
            Directory.CreateDirectory(settingsFolder);
            return Path.Combine(settingsFolder, "settings.json");
        }

        public AppSettings Load()
        {
            var path = GetSettingsPath();
            if (!File.Exists(path))
            {
                return new AppSettings
                {
                    OutputDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                        "sixScreenRec")
                };
            }

            try
            {
                var json = File.ReadAllText(path);
                // Properties missing from the JSON keep their initializer defaults, because the
                // deserializer starts from a new instance.
                var settings = JsonSerializer.Deserialize<AppSettings>(json);

                if (settings is null)
                {
                    // Reached when the file holds the JSON literal null. The blank save folder is
                    // filled below, as in the other fallbacks.
                    settings = new AppSettings();
                }

                if (string.IsNullOrWhiteSpace(settings.OutputDirectory))
                {
                    settings.OutputDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                        "sixScreenRec");
                }

                return settings;
            }
            catch
            {
                return new AppSettings
                {
                    OutputDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                        "sixScreenRec")
                };
            }
        }

        public void Save(AppSettings settings)
        {
            var path = GetSettingsPath();
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            // Errors from writing the file are not caught here and reach the caller.
            File.WriteAllText(path, json);
        }
    }
}
