/*
 * Reads and writes the program's settings and saved workspaces as indented JSON files. Settings
 * live in a fixed file under the user's application-data folder, and loading them swallows every
 * failure. Workspace files go to any path the caller gives, and their read and parse errors
 * propagate.
 */
using System;
using System.IO;
using System.Text.Json;

namespace HoureiDeck
{
    public static class StorageHelper
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        /// <summary>
        /// Computed on every access, so a change to where the application-data folder points takes
        /// effect on the next load or save.
        /// </summary>
        private static string SettingsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HoureiDeck", "settings.json");

        /// <summary>
        /// A missing or unreadable file gives the defaults, so the program always starts.
        /// </summary>
        public static AppSettings LoadSettings()
        {
            try
            {
                if (File.Exists(SettingsPath))
                    return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
            }
            catch { }
            return new AppSettings();
        }

        public static void SaveSettings(AppSettings settings)
        {
            // Creates the HoureiDeck folder on first save; WriteAllText fails when the folder is
            // missing.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings, JsonOptions));
        }

        public static void SaveWorkspace(string path, WorkspaceState state)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(state, JsonOptions));
        }

        /// <summary>
        /// Read and parse errors reach the caller, which shows them.
        /// </summary>
        public static WorkspaceState? LoadWorkspace(string path)
        {
            return JsonSerializer.Deserialize<WorkspaceState>(File.ReadAllText(path));
        }
    }
}
