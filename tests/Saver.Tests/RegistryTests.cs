/*
 * Tests the registry store and the RegSave attribute inside a throwaway key. The constructor
 * resets RegistryAccess to company SaverTests and app App, so the static helpers and
 * RegistryAccessor instances built with the same names address the same key. Dispose removes the
 * whole company key after each test. The sample types declared here are shared with
 * ConversionTests.
 */
using System;
using Microsoft.Win32;
using Saver;
using Xunit;

// RegistryAccess, CFG and the event log setting are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Saver.Tests
{
    /// <summary>
    /// Name, Count and Password carry RegSave while NotSaved does not, so tests can check both
    /// cases. Password's flags make it stored in a non-plain form.
    /// </summary>
    public class Settings
    {
        [RegSave]
        public string Name { get; set; }
        [RegSave]
        public int Count { get; set; }
        [RegSave(true, true, true)]
        public string Password { get; set; }
        public string NotSaved { get; set; }
    }

    public class BaseSettings
    {
        [RegSave]
        [PropOrder(5)]
        public virtual string Name { get; set; }
    }

    /// <summary>
    /// The override declares no attributes, so tests can check that RegSave and PropOrder are still
    /// found on the base declaration.
    /// </summary>
    public class DerivedSettings
        : BaseSettings
    {
        public override string Name { get; set; }
    }

    /// <summary>
    /// No attributes here: SavePublicProperties covers these string, int, enum and nullable int
    /// properties.
    /// </summary>
    public class PublicData
    {
        public string Text { get; set; }
        public int Number { get; set; }
        public DayOfWeek Day { get; set; }
        public int? Maybe { get; set; }
    }

    /// <summary>
    /// Every test works under HKCU\SOFTWARE\SaverTests, which is deleted afterwards.
    /// </summary>
    public class RegistryTests
        : IDisposable
    {
        private const string COMPANY = "SaverTests";

        public RegistryTests()
        {
            RegistryAccess.Reset(COMPANY, "App");
        }

        public void Dispose()
        {
            // Passing false keeps DeleteSubKeyTree from throwing when the key is absent, for
            // example after a test that wrote nothing.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\" + COMPANY, false);
        }

        [Fact]
        public void RegSaveSavesAndLoadsMarkedPropertiesWithEncryption()
        {
            var saved = new Settings() { Name = "Ann", Count = 3, Password = "secret", NotSaved = "x" };
            RegSave.SaveRegSaveProperties(saved);

            // By default RegSave keeps a type's values under a sub-key named after the type's full
            // name.
            var sub_path = typeof(Settings).FullName;
            var stored = RegistryAccess.Get("Password", sub_path, String.Empty);
            Assert.NotEqual(String.Empty, stored);
            Assert.DoesNotContain("secret", stored);
            Assert.Equal(String.Empty, RegistryAccess.Get("NotSaved", sub_path, String.Empty));

            saved.Name = "Bob";
            // Only the named property is written again, so the reload sees "Bob" while Count and
            // Password come from the earlier save.
            RegSave.ProperyChangeRegSave(saved, "Name");

            var loaded = new Settings();
            RegSave.LoadRegSaveProperties(loaded);
            Assert.Equal("Bob", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.Equal("secret", loaded.Password);
            Assert.Null(loaded.NotSaved);
        }

        [Fact]
        public void RegSaveNamedPropertiesGoUnderTheGivenSubPath()
        {
            // Only Count is written, because of the name list. The backslashes around "Custom" are
            // accepted, since loading with plain "Custom" finds it.
            RegSave.SaveRegSaveProperties(new Settings() { Name = "Ann", Count = 7 }, "\\Custom\\", new[] { "Count" });

            var loaded = new Settings();
            RegSave.LoadRegSaveProperties(loaded, "Custom", null);
            Assert.Equal(7, loaded.Count);
            Assert.Null(loaded.Name);
            // Nothing went to the default type-named sub-key, so its lookup returns the default.
            Assert.Equal("none", RegistryAccess.Get("Count", typeof(Settings).FullName, "none"));
        }

        [Fact]
        public void RegSaveFindsTheAttributeOnAnOverriddenBaseProperty()
        {
            var pi = typeof(DerivedSettings).GetProperty("Name");
            // This text can only come from the base property's attribute, because the override has
            // none of its own.
            Assert.Equal("Name: Load, Save: Current Access: Both", RegSave.GetRegSaveAccess(pi).ToString());

            RegSave.SaveRegSaveProperties(new DerivedSettings() { Name = "Dee" });
            var loaded = new DerivedSettings();
            RegSave.LoadRegSaveProperties(loaded);
            Assert.Equal("Dee", loaded.Name);
        }

        [Fact]
        public void RegistryValuesSetGetDelete()
        {
            Assert.True(RegistryAccess.Set("A", "1"));
            Assert.True(RegistryAccess.Set("N", 12, "Sub\\Deep"));
            Assert.Equal("1", RegistryAccess.Get("A"));
            Assert.Equal(12, RegistryAccess.GetInt("N", "Sub\\Deep", 0));
            // Sub-key names are compared ignoring case.
            Assert.Equal(new[] { "deep" }, RegistryAccess.GetSubKeyNames("Sub"), StringComparer.OrdinalIgnoreCase);

            // A missing value and a missing key both give the default.
            Assert.Equal("none", RegistryAccess.Get("B", "none"));
            Assert.Equal("none", RegistryAccess.Get("B", "Nowhere", "none"));
            // "A" holds "1" under the app key, but under the missing "Nowhere" key the lookup
            // falls back to 9.
            Assert.Equal(9, RegistryAccess.GetInt("A", "Nowhere", 9));
            Assert.Equal(9, RegistryAccess.GetInt("B", 9));

            // A null or empty string deletes; deleting under a missing key reports false.
            Assert.True(RegistryAccess.Set("A", String.Empty));
            Assert.Equal("gone", RegistryAccess.Get("A", "gone"));
            // Deleting through a null value under the missing "Nowhere" key finds nothing to
            // delete and reports false.
            Assert.False(RegistryAccess.Set("A", null, "Nowhere"));

            RegistryAccess.DeleteKey("Sub");
            // After "Sub" is deleted, the app key has no sub-keys left.
            Assert.Empty(RegistryAccess.GetSubKeyNames());
            RegistryAccess.Set("A", "1");
            // Without an argument, DeleteKey removes the app key itself, so "A" is gone too.
            RegistryAccess.DeleteKey();
            Assert.Equal("none", RegistryAccess.Get("A", "none"));
        }

        [Fact]
        public void RegistryResetKeepsThePreviousRootOnBlankNames()
        {
            // The empty app name throws, and the following Set still lands under App, showing the
            // previous root stays in effect.
            Assert.Throws<ArgumentException>(() => RegistryAccess.Reset(COMPANY, String.Empty));
            RegistryAccess.Set("A", "1");
            Assert.Equal("1", new RegistryAccessor(COMPANY, "App").Get("A"));

            // Resetting with only the company name must use the same default app name as
            // RegistryAccessor(COMPANY), since "B" is visible there.
            RegistryAccess.Reset(COMPANY);
            RegistryAccess.Set("B", "2");
            Assert.Equal("2", new RegistryAccessor(COMPANY).Get("B"));

            // The default root is not the tests' own, so its app key is deleted before asserting.
            RegistryAccess.Reset();
            RegistryAccess.Set("C", "3");
            var value = new RegistryAccessor().Get("C");
            RegistryAccess.DeleteKey();
            Assert.Equal("3", value);
        }

        [Fact]
        public void PublicPropertiesSaveAndLoad()
        {
            var data = new PublicData() { Text = "t", Number = 4, Day = DayOfWeek.Friday, Maybe = 6 };
            // All four properties are saved, under a sub-key named by the type's short name,
            // "PublicData".
            Assert.Equal(4, RegistryAccess.SavePublicProperties(data));
            Assert.Equal("t", RegistryAccess.Get("Text", "PublicData", String.Empty));

            var loaded = RegistryAccess.LoadPublicProperties<PublicData>();
            Assert.Equal("t", loaded.Text);
            Assert.Equal(4, loaded.Number);
            Assert.Equal(DayOfWeek.Friday, loaded.Day);
            Assert.Equal(6, loaded.Maybe);

            var accessor = new RegistryAccessor(COMPANY, "App");
            // Saving an object with Text and Maybe unset reports 3, and loading back reports 2.
            // Text keeps "kept", so properties without a stored value are left as they are.
            Assert.Equal(3, accessor.SavePublicProperties(new PublicData() { Number = 1 }, "Other"));
            var other = new PublicData() { Text = "kept" };
            Assert.Equal(2, accessor.LoadPublicProperties(other, "Other"));
            Assert.Equal("kept", other.Text);
            Assert.Null(accessor.LoadPublicProperties<PublicData>("Other").Maybe);
        }
    }
}
