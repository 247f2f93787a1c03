/*
 * Shows a registry round trip. It selects the company and app key for the static registry helpers,
 * saves the RegSave-marked properties of one settings object and loads them into a fresh instance.
 * It then prints the loaded values and one per-environment configuration value.
 */
using System;
using Saver;

namespace SaverExample
{
    public class ExampleSettings
    {
        [RegSave]
        public string UserName { get; set; }
        [RegSave]
        public int WindowWidth { get; set; }
        /// <summary>
        /// In the tests, a property with these three true flags is stored in a form that differs
        /// from its plain text, yet it loads back as the original value.
        /// </summary>
        [RegSave(true, true, true)]
        public string ApiToken { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            // Saved under HKEY_CURRENT_USER\SOFTWARE\SaverExample\Demo.
            RegistryAccess.Reset("SaverExample", "Demo");

            var saved = new ExampleSettings() { UserName = "ann", WindowWidth = 800, ApiToken = "token-123" };
            RegSave.SaveRegSaveProperties(saved);

            var loaded = new ExampleSettings();
            // Loading fills a separate, empty instance, so the printed values are what came back
            // from the registry, not what was assigned in memory.
            RegSave.LoadRegSaveProperties(loaded);

            Console.WriteLine("UserName: {0}", loaded.UserName);
            Console.WriteLine("WindowWidth: {0}", loaded.WindowWidth);
            Console.WriteLine("ApiToken: {0}", loaded.ApiToken);
            Console.WriteLine("Greeting: {0}", CFG.EnvironmentSetting("Greeting"));
        }
    }
}
