/*
 * Checks the configuration reader against the test App.config and against temporary config files.
 * The flags are read from the running domain's configuration, so FlagsIn cannot change them in
 * place. Instead it creates a new AppDomain with its own config file, runs ReadFlags inside it and
 * reads the result back through the domain's data slots.
 */
using System;
using System.IO;
using Saver;
using Xunit;

namespace Saver.Tests
{
    /// <summary>
    /// Reads the appSettings of App.config, where Environment is LOCAL.
    /// </summary>
    public class CfgTests
    {
        /// <summary>
        /// Reads IsLocal and IsProduction in a new AppDomain whose config file sets the given
        /// Environment.
        /// </summary>
        private static bool[] FlagsIn(string environment)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<configuration><appSettings>"
                + "<add key=\"Environment\" value=\"" + environment + "\" />"
                + "<add key=\"ProductionEnvironment\" value=\"PROD, LIVE\" />"
                + "</appSettings></configuration>");
            // ApplicationBase lets the new domain load the same test and library assemblies.
            // ConfigurationFile makes it read the temporary file instead of the test App.config.
            var domain = AppDomain.CreateDomain(environment, null, new AppDomainSetup()
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = file
            });
            try
            {
                // ReadFlags runs inside the new domain and stores its array under the "flags" key.
                // GetData then fetches that array back into this domain.
                domain.DoCallBack(ReadFlags);
                return (bool[])domain.GetData("flags");
            }
            finally
            {
                // The domain is unloaded before its configuration file is deleted, and both steps
                // run even when the callback throws.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void ReadFlags()
        {
            AppDomain.CurrentDomain.SetData("flags", new[] { CFG.IsLocal, CFG.IsProduction });
        }

        [Fact]
        public void AppSettingsPlainAndPerEnvironment()
        {
            Assert.Equal("LOCAL", CFG.Environment);
            Assert.Equal("plain value", CFG.AppSetting("Plain"));
            Assert.Equal("local value", CFG.AppSetting("Plain", true));
            Assert.Equal("local value", CFG.EnvironmentSetting("Plain"));
            Assert.Equal("42", CFG.EnvironmentSetting("Number"));
            Assert.Equal("default", CFG.EnvironmentSetting("Missing", "default"));
            Assert.Equal("default", CFG.AppSetting("Missing", "default"));
            Assert.Equal(42, CFG.AppSettingInt("Number", false, null));
            // Read per environment, "Plain" yields "local value", which is not a number, so the
            // default 7 is returned.
            Assert.Equal(7, CFG.AppSettingInt("Plain", true, 7));
            // With the third argument true, a lookup that finds nothing throws even though a
            // default is passed. The next line expects a throw for "Number" with the
            // per-environment flag set, although EnvironmentSetting("Number") above returns 42.
            Assert.Throws<Exception>(() => CFG.AppSetting("Missing", false, true, "default"));
            Assert.Throws<Exception>(() => CFG.AppSetting("Number", true, true, "default"));
        }

        [Fact]
        public void IsLocalAndIsProductionFollowTheEnvironment()
        {
            Assert.True(CFG.IsLocal);
            Assert.False(CFG.IsProduction);
            Assert.Equal(new[] { true, false }, FlagsIn("Local"));
            // The lowercase "live" is expected to match the LIVE entry of the comma-separated
            // ProductionEnvironment list, just as "Local" counts as local despite its case.
            Assert.Equal(new[] { false, true }, FlagsIn("live"));
            Assert.Equal(new[] { false, false }, FlagsIn("TEST"));
        }
    }
}
