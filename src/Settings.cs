/*
 * Loads the service settings from RbLighting\Settings.json in the machine-wide common application
 * data folder, deserializing them with Json.NET. Every failure is logged and gives null, as does a
 * file holding the JSON literal null, so callers must treat null as no configuration.
 */
using Newtonsoft.Json;
using Rb.Shared.Models;
using Serilog;

namespace RbService
{
    internal class Settings
    {
        public static SettingsModel? LoadSettings()
        {
            var settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RbLighting", "Settings.json");

            try
            {
                string settingsJson = File.ReadAllText(settingsPath);
                return JsonConvert.DeserializeObject<SettingsModel>(settingsJson);
            }
            catch (FileNotFoundException)
            {
                Log.Logger.Information("Settings.json was not found, no configuration loaded.");
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                // With no return here, control falls through to the final return null.
                Log.Logger.Information("ProgramData folder was not found, no configuration loaded.");
            }
            catch(Exception e)
            {
                Log.Logger.Error("Unknown error loading settings: {}", e);
                return null;
            }
            return null;



        }
    }
}
