/*
 * Checks ImageAdjustModule through its public calls. Each test runs in its own temporary
 * configuration folder, and the display controller's static settings choose whether a display is
 * there and which channels it lacks. Stored values are read through a second SignIn, whose new
 * module can only take them from storage. Shown values are read through a key that is never saved.
 */
using Ixtelin.DisplayColor;
using MelraZo.Common.Abstractions;
using MelraZo.ImageAdjust;
using MelraZo.ImageAdjust.Abstrations;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// CortexContext.Default and the display stand-in's settings are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraZo.ImageAdjust.Tests
{
    public class ImageAdjustModuleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public ImageAdjustModuleTests()
        {
            // These settings and the configuration are static, so each test resets them before any
            // module is made.
            DefaultDisplayColorController.NoDisplay = false;
            DefaultDisplayColorController.MissingChannels = DisplayChannels.None;
            CortexContext.Default.Configuration.Folder = _folder;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // Signs the user in and loads a new module, as a host does.
        private static ImageAdjustModule SignIn(string user)
        {
            // Set first: the configuration builds per-user paths from this user on each read and
            // write.
            CortexContext.Default.Authentication.User = user;
            var module = new ImageAdjustModule();
            module.OnUserLoggedIn(CortexContext.Default.Authentication);
            return module;
        }

        // A key never saved gives the live display values.
        private static int ShownContrast(ImageAdjustModule module)
        {
            return module.GetSetting("live").Contrast;
        }

        private static async Task<ImageAdjustModule> SaveRaceAsync(int contrast, bool enabled)
        {
            var module = SignIn("alice");
            // Contrast 40 is set while adjusting is off, then adjusting is turned on, so "Race" is
            // saved enabled and 40 is shown.
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, contrast);
            await module.SetCurrentImageAdjustEnabled(enabled);
            module.SaveCurrentSetting("Race");
            return module;
        }

        [Fact]
        public async Task SignIn_LoadsOnlyThatUsersStoredSettings()
        {
            await SaveRaceAsync(40, true);
            var setting = SignIn("alice").GetSetting("Race");
            Assert.True(setting.IsImageAdjustEabled);
            Assert.Equal(40, setting.Contrast);
            // bob's subfolder has no entry, so his "Race" has adjusting off.
            Assert.False(SignIn("bob").GetSetting("Race").IsImageAdjustEabled);

            // A user switch on the same module, with no Dispose in between.
            var module = SignIn("alice");
            CortexContext.Default.Authentication.User = "bob";
            module.OnUserLoggedIn(CortexContext.Default.Authentication);
            // The second OnUserLoggedIn is expected to drop alice's cache and load bob's empty
            // store.
            Assert.False(module.GetSetting("Race").IsImageAdjustEabled);
        }

        [Fact]
        public async Task UserUpdate_ReloadsStoredSettingsAndKeepsController()
        {
            var module = SignIn("alice");
            await SaveRaceAsync(40, true);
            // This module was loaded before "Race" was saved, so contrast 40 can only come from
            // OnUserUpdate reloading storage.
            module.OnUserUpdate(CortexContext.Default.Authentication);
            Assert.Equal(40, module.GetSetting("Race").Contrast);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 30);
            await module.SetCurrentImageAdjustEnabled(true);
            Assert.Equal(30, ShownContrast(module));
        }

        [Fact]
        public async Task StoredData_EmptyKeepsCacheAndNullGivesEmptySettings()
        {
            var module = await SaveRaceAsync(40, true);
            // Read gives empty text for a missing entry too; the test expects it to leave the
            // cached "Race" in place.
            CortexContext.Default.Configuration.Write("ImageAdjustSetting", true, "");
            module.OnUserUpdate(CortexContext.Default.Authentication);
            Assert.True(module.GetSetting("Race").IsImageAdjustEabled);
            // The JSON null gives no object, which is expected to empty the cache.
            CortexContext.Default.Configuration.Write("ImageAdjustSetting", true, "null");
            module.OnUserUpdate(CortexContext.Default.Authentication);
            Assert.False(module.GetSetting("Race").IsImageAdjustEabled);
            // The current values, contrast 40 and enabled, outlive the emptied cache, so this
            // writes "Race" back enabled.
            module.SaveCurrentSetting("Race");
            Assert.True(SignIn("alice").GetSetting("Race").IsImageAdjustEabled);
        }

        [Fact]
        public async Task GetSetting_GivesCopyOrLiveValuesAndNeedsKey()
        {
            var module = await SaveRaceAsync(40, true);
            module.GetSetting("Race").Contrast = 10;
            Assert.Equal(40, module.GetSetting("Race").Contrast);
            var live = module.GetSetting("Other");
            Assert.False(live.IsImageAdjustEabled);
            // "Other" was never saved: adjusting reads off, yet contrast is 40, the value the
            // display still shows.
            Assert.Equal(40, live.Contrast);
            Assert.Throws<ArgumentNullException>(() => module.GetSetting(""));
            await Assert.ThrowsAsync<ArgumentNullException>(() => module.GetSettingAndApplyAsync(null));
        }

        [Fact]
        public async Task SetCurrenSetting_TakesBoundsAndShowsOnlyWhileEnabled()
        {
            var module = SignIn("alice");
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 100);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Hue, -100);
            // The accepted range is -100 to 100; one past either end throws.
            await Assert.ThrowsAsync<ArgumentException>(() => module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Hue, 101));
            await Assert.ThrowsAsync<ArgumentException>(() => module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Hue, -101));
            // Values set while adjusting is off are held, not shown, so the display reads 0.
            Assert.Equal(0, ShownContrast(module));
            await module.SetCurrentImageAdjustEnabled(true);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Saturation, 5);
            var shown = module.GetSetting("live");
            // Turning on shows the held 100 and -100; the 5 set while on shows at once.
            Assert.Equal((100, -100, 5), (shown.Contrast, shown.Hue, shown.Saturation));
        }

        [Fact]
        public async Task Enabled_OnShowsValuesOffResetsDisplayAndKeepsThem()
        {
            var module = SignIn("alice");
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Luminosity, 20);
            await module.SetCurrentImageAdjustEnabled(true);
            Assert.Equal(20, module.GetSetting("live").Luminosity);
            await module.SetCurrentImageAdjustEnabled(false);
            // Off returns the display to 0 but keeps 20 held for the next on.
            Assert.Equal(0, module.GetSetting("live").Luminosity);
            await module.SetCurrentImageAdjustEnabled(true);
            Assert.Equal(20, module.GetSetting("live").Luminosity);
        }

        [Fact]
        public async Task SaveCurrentSetting_ReplacesEntryAndWritesAllOnlyWhileSignedIn()
        {
            var module = await SaveRaceAsync(40, true);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 50);
            // Saving to an existing key replaces it, so "Race" reloads with 50.
            module.SaveCurrentSetting("Race");
            module.SaveCurrentSetting("Calm");
            var stored = SignIn("alice");
            Assert.Equal(50, stored.GetSetting("Race").Contrast);
            Assert.True(stored.GetSetting("Calm").IsImageAdjustEabled);

            // With nobody signed in, saving is expected to write nothing, so "Night" reloads with
            // adjusting off.
            CortexContext.Default.Authentication.User = null;
            module.SaveCurrentSetting("Night");
            Assert.False(SignIn("alice").GetSetting("Night").IsImageAdjustEabled);
        }

        [Fact]
        public async Task GetSettingAndApply_ShowsEnabledAndOnlyStoresDisabled()
        {
            var module = await SaveRaceAsync(40, true);
            await module.SetCurrentImageAdjustEnabled(false);
            // "Race" is stored enabled, so applying it shows its 40 though adjusting had just been
            // turned off.
            await module.GetSettingAndApplyAsync("Race");
            Assert.Equal(40, ShownContrast(module));

            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 20);
            await module.SetCurrentImageAdjustEnabled(false);
            module.SaveCurrentSetting("Calm");
            await module.SetCurrentImageAdjustEnabled(true);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 30);
            // "Calm" holds contrast 20 with adjusting off, so applying it only makes it current
            // and leaves 30 on the display.
            await module.GetSettingAndApplyAsync("Calm");
            // Off already: asking for off again leaves the screen showing 30.
            await module.SetCurrentImageAdjustEnabled(false);
            Assert.Equal(30, ShownContrast(module));
            module.SaveCurrentSetting("Check");
            // The current values are "Calm"'s, so this save carries 20, not the 30 shown.
            Assert.Equal(20, module.GetSetting("Check").Contrast);
        }

        [Fact]
        public async Task Reset_ReadsBackSupportedChannelsOnly()
        {
            DefaultDisplayColorController.MissingChannels = DisplayChannels.Hue;
            var module = SignIn("alice");
            await module.SetCurrentImageAdjustEnabled(true);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Contrast, 40);
            await module.SetCurrenSettingAsync(ImageAdjustSettingTypes.Hue, 50);
            Assert.False(module.GetSetting("live").IsHueAvailable);
            // A channel the display lacks reads 0 though 50 was set.
            Assert.Equal(0, module.GetSetting("live").Hue);
            await module.ResetCurrentSettingAsync();
            Assert.Equal(0, ShownContrast(module));
            module.SaveCurrentSetting("Race");
            // Reset reads back only channels the display offers: contrast goes from 40 to 0, hue
            // keeps the held 50.
            Assert.Equal((0, 50), (module.GetSetting("Race").Contrast, module.GetSetting("Race").Hue));
        }

        [Fact]
        public async Task Dispose_DropsCacheAndKeepsStored()
        {
            var module = await SaveRaceAsync(40, true);
            module.Dispose(ShutdownTypes.Exit);
            // Dispose empties the cache but leaves the stored entry for a new sign-in.
            Assert.False(module.GetSetting("Race").IsImageAdjustEabled);
            Assert.True(SignIn("alice").GetSetting("Race").IsImageAdjustEabled);
        }

        [Fact]
        public async Task NoDisplay_DisplayCallsDoNothingAndSettingsStillSave()
        {
            // Init now gives an exception, so no display is usable.
            DefaultDisplayColorController.NoDisplay = true;
            var module = await SaveRaceAsync(40, true);
            await module.ResetCurrentSettingAsync();
            await module.GetSettingAndApplyAsync("Race");
            var stored = SignIn("alice").GetSetting("Race");
            Assert.True(stored.IsImageAdjustEabled);
            // Enabled is stored but contrast is 0 and not offered, so the 40 set earlier never
            // reached storage.
            Assert.Equal(0, stored.Contrast);
            Assert.False(stored.IsContrastAvailable);
        }
    }
}
