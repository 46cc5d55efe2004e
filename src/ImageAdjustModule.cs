/*
 * Keeps per-key display colour adjustments (contrast, hue, luminosity, saturation) and pushes them
 * to a display colour controller. Signing in creates the controller through Init, then loads a
 * JSON dictionary of saved settings from the per-user configuration. After that, callers read,
 * apply, change, reset and save entries by key. The module keeps its own current values, and the
 * enabled flag decides whether the setters also write them to the controller. The async methods
 * run device work on a thread-pool task and log exceptions instead of rethrowing them, so only the
 * argument checks made before the task reach the caller.
 */
using Ixtelin.DisplayColor;
using MelraZo.Common.Abstractions;
using MelraZo.ImageAdjust.Abstrations;
using MelraZo.ImageAdjust.Abstrations.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelraZo.ImageAdjust
{
    public class ImageAdjustModule : IImageAdjustModule, ICortexModule
    {
        /// <summary>
        /// Null before the first sign-in and after a failed Init. Every device path checks it and
        /// skips its work when it is null.
        /// </summary>
        private DefaultDisplayColorController _cc;
        private int _maxValue;
        private int _minValue;
        private int _defaultValue;
        private bool _isContrastAvailable;
        /// <summary>
        /// Values the module last set. They are kept while adjustment is disabled, so enabling
        /// again can reapply them.
        /// </summary>
        private int _currentContract;
        private bool _isHueAvailable;
        private int _currentHue;
        private bool _isLuminosityAvailable;
        private int _currentLuminosity;
        private bool _isSaturationAvailable;
        private int _currentSaturation;
        private bool _currentImageAdjustEnabled;
        /// <summary>
        /// Saved settings keyed by boostPrimeKey, persisted as one JSON object by SaveSetting and
        /// replaced wholesale by GetImageAdjustSetting.
        /// </summary>
        private Dictionary<string, ImageAdjustSetting> _settingDic;

        public ImageAdjustModule()
        {
            // Values must lie in -100..100, with 0 as the neutral default. Every capability flag
            // is false until Init reads the controller.
            _maxValue = 100;
            _minValue = -100;
            _defaultValue = 0;
            _currentContract = _defaultValue;
            _currentHue = _defaultValue;
            _currentImageAdjustEnabled = false;
            _currentLuminosity = _defaultValue;
            _currentSaturation = _defaultValue;
            _isContrastAvailable = false;
            _isHueAvailable = false;
            _isLuminosityAvailable = false;
            _isSaturationAvailable = false;
            _settingDic = new Dictionary<string, ImageAdjustSetting>();
        }

        //interface impl -begin
        public void Dispose(ShutdownTypes shutdownType)
        {
            // Releases the controller and empties the settings cache. The field itself is left
            // assigned.
            if (_cc != null)
            {
                _cc.Release();
            }
            if (_settingDic != null)
            {
                _settingDic.Clear();
            }
        }

        public ImageAdjustSetting GetSetting(string boostPrimeKey)
        {
            if (string.IsNullOrEmpty(boostPrimeKey)) throw new ArgumentNullException("boost prime key needed");
            // A saved key returns the result of Clone on its cached entry. An unknown key falls
            // back to a fresh snapshot taken from the device.
            if (_settingDic.ContainsKey(boostPrimeKey))
            {
                return (ImageAdjustSetting)_settingDic[boostPrimeKey].Clone();
            }
            else
            {
                return GetCurrentSetting(boostPrimeKey);
            }
        }

        /// <summary>
        /// Returns the setting even when there is no controller. In that case nothing is applied
        /// and the enabled flag is left unchanged.
        /// </summary>
        public async Task<ImageAdjustSetting> GetSettingAndApplyAsync(string boostPrimeKey)
        {
            if (string.IsNullOrEmpty(boostPrimeKey)) throw new ArgumentNullException("boost prime key needed");
            var setting = GetSetting(boostPrimeKey);
            if (_cc != null)
            {
                await Task.Run(() =>
                 {
                     try
                     {
                         // The flag is set before the setters run, so a saved setting with
                         // adjustment disabled only records its values and writes nothing to the
                         // device.
                         _currentImageAdjustEnabled = setting.IsImageAdjustEabled;
                         SetContrast(setting.Contrast);
                         SetHue(setting.Hue);
                         SetLuminosity(setting.Luminosity);
                         SetSaturation(setting.Saturation);
                     }
                     catch (Exception e)
                     {
                         Logger.Error("GetSettingAndApplyAsync failed: " + e.Message + "," + e.StackTrace);
                     }
                 });
            }
            return setting;
        }

        public void OnAllModulesRegistered(ICortexModuleManager moduleManager)
        {
        }

        public void OnCultureUpdate(ICortexCulture culture)
        {
        }

        public void OnGeneralSettingsUpdate(GeneralSettingsChangedArgs e)
        {
        }

        /// <summary>
        /// Init runs first so the controller and availability flags exist before the stored
        /// settings are loaded. A sign-in drops the previous user's cached settings first.
        /// </summary>
        public void OnUserLoggedIn(ICortexAuthentication authen)
        {
            _settingDic.Clear();
            Init();
            GetImageAdjustSetting();
        }

        public void OnUserUpdate(ICortexAuthentication authen)
        {
            // Reloads without clearing the cache first, so when nothing is stored the earlier
            // entries remain.
            GetImageAdjustSetting();
        }

        public async Task ResetCurrentSettingAsync()
        {
            if (_cc != null)
            {
                await Task.Run(() =>
                 {
                     try
                     {
                         // After the hardware reset, each available property's current value is
                         // read back from the device. The enabled flag is left as it was.
                         _cc.Reset();
                         if (_cc.IsContrastAvailable) _currentContract = _cc.Contrast;
                         if (_cc.IsHueAvailable) _currentHue = _cc.Hue;
                         if (_cc.IsLuminosityAvailable) _currentLuminosity = _cc.Luminosity;
                         if (_cc.IsSaturationAvailable) _currentSaturation = _cc.Saturation;
                     }
                     catch (Exception e)
                     {
                         Logger.Error("ResetCurrentSettingAsync failed: " + e.Message + "," + e.StackTrace);
                     }
                 });
            }
        }

        public void SaveCurrentSetting(string boostPrimeKey)
        {
            // Starts from a device snapshot for the limits and availability, then overwrites the
            // values with the module's recorded ones. A value set while adjustment was disabled is
            // therefore saved even though the device never received it.
            var setting = GetCurrentSetting(boostPrimeKey);
            setting.IsImageAdjustEabled = _currentImageAdjustEnabled;
            setting.Contrast = _currentContract;
            setting.Hue = _currentHue;
            setting.Luminosity = _currentLuminosity;
            setting.Saturation = _currentSaturation;
            // Replaces an existing entry or adds a new one. A null key throws from the dictionary
            // lookup.
            if (_settingDic.ContainsKey(boostPrimeKey))
            {
                _settingDic[boostPrimeKey] = setting;
            }
            else
            {
                _settingDic.Add(boostPrimeKey, setting);
            }
            // Persists the whole dictionary, not just this entry.
            SaveSetting();
        }

        public async Task SetCurrenSettingAsync(ImageAdjustSettingTypes type, int value)
        {
            // Checked before the task starts, so the ArgumentException reaches the caller. For
            // example, 101 throws, while -100 and 100 are accepted.
            if (value > _maxValue || value < _minValue) throw new ArgumentException("invalid value");
            await Task.Run(() =>
                 {
                     try
                     {
                         // A type that matches no case does nothing.
                         switch (type)
                         {
                             case ImageAdjustSettingTypes.Contrast:
                                 SetContrast(value);
                                 break;
                             case ImageAdjustSettingTypes.Hue:
                                 SetHue(value);
                                 break;
                             case ImageAdjustSettingTypes.Luminosity:
                                 SetLuminosity(value);
                                 break;
                             case ImageAdjustSettingTypes.Saturation:
                                 SetSaturation(value);
                                 break;
                         }
                     }
                     catch (Exception e)
                     {
                         Logger.Error("SetCurrenSettingAsync failed: " + e.Message + "," + e.StackTrace);
                     }
                 });
        }

        public async Task SetCurrentImageAdjustEnabled(bool enabled)
        {
            // Repeating the current state is a no-op. The flag is flipped before the task so the
            // setters below already see the new state.
            if (enabled != _currentImageAdjustEnabled)
            {
                // Example: contrast recorded as 30, then disabling calls Reset but leaves
                // _currentContract at 30. Enabling again calls SetContrast(30), which writes 30
                // only if the device now reports something else.
                _currentImageAdjustEnabled = enabled;
                await Task.Run(() =>
                 {
                     try
                     {
                         if (enabled)
                         {
                             SetContrast(_currentContract);
                             SetHue(_currentHue);
                             SetLuminosity(_currentLuminosity);
                             SetSaturation(_currentSaturation);
                         }
                         else
                         {
                             // Disabling restores the device defaults through Reset but keeps the
                             // recorded values for a later enable.
                             if (_cc != null)
                             {
                                 _cc.Reset();
                             }
                         }
                     }
                     catch (Exception e)
                     {
                         Logger.Error("SetCurrentImageAdjustEnabled failed: " + e.Message + "," + e.StackTrace);
                     }
                 });
            }
        }
        //interface impl -end

        private void Init()
        {
            // On failure _cc becomes null. Every setter, reset and apply then skips the display,
            // and the availability flags stay false. A controller from an earlier sign-in is
            // released first.
            if (_cc != null)
            {
                _cc.Release();
            }
            // IntPtr.Zero is passed as the controller's handle argument.
            _cc = new DefaultDisplayColorController(IntPtr.Zero);
            var initExcept = _cc.Init();
            if (initExcept != null)
            {
                Logger.Error("ImageAdjustModule init failed." + initExcept.Message + "," + initExcept.StackTrace);
                _cc = null;
            }
            else
            {
                // These cached flags feed GetCurrentSetting, while the setters query the
                // controller's own flags directly.
                _isContrastAvailable = _cc.IsContrastAvailable;
                _isHueAvailable = _cc.IsHueAvailable;
                _isLuminosityAvailable = _cc.IsLuminosityAvailable;
                _isSaturationAvailable = _cc.IsSaturationAvailable;
            }
        }

        /// <summary>
        /// Records the value whenever a controller exists. It touches the device only when the
        /// property is available, adjustment is enabled and the device's value differs, which
        /// avoids redundant hardware writes. SetHue, SetLuminosity and SetSaturation follow the
        /// same rule.
        /// </summary>
        private void SetContrast(int value)
        {
            if (_cc != null)
            {
                _currentContract = value;
                if (_cc.IsContrastAvailable && _currentImageAdjustEnabled)
                {
                    if (_cc.Contrast != value)
                    {
                        _cc.Contrast = value;
                    }
                }
            }
        }

        private void SetHue(int value)
        {
            if (_cc != null)
            {
                _currentHue = value;
                if (_cc.IsHueAvailable && _currentImageAdjustEnabled)
                {
                    if (_cc.Hue != value)
                    {
                        _cc.Hue = value;
                    }
                }
            }
        }

        private void SetLuminosity(int value)
        {
            if (_cc != null)
            {
                _currentLuminosity = value;
                if (_cc.IsLuminosityAvailable && _currentImageAdjustEnabled)
                {
                    if (_cc.Luminosity != value)
                    {
                        _cc.Luminosity = value;
                    }
                }
            }
        }

        private void SetSaturation(int value)
        {
            if (_cc != null)
            {
                _currentSaturation = value;
                if (_cc.IsSaturationAvailable && _currentImageAdjustEnabled)
                {
                    if (_cc.Saturation != value)
                    {
                        _cc.Saturation = value;
                    }
                }
            }
        }

        private ImageAdjustSetting GetCurrentSetting(string boostPrimeKey)
        {
            // Defaults every value to _defaultValue and reports adjustment as disabled. It does
            // not read _currentImageAdjustEnabled.
            var setting = new ImageAdjustSetting()
            {
                BoostPrimeKey = boostPrimeKey,
                MaxValue = _maxValue,
                MinValue = _minValue,
                DefaultValue = _defaultValue,
                IsContrastAvailable = _isContrastAvailable,
                IsHueAvailable = _isHueAvailable,
                IsImageAdjustEabled = false,
                IsLuminosityAvailable = _isLuminosityAvailable,
                IsSaturationAvailable = _isSaturationAvailable,
                Contrast = _defaultValue,
                Hue = _defaultValue,
                Luminosity = _defaultValue,
                Saturation = _defaultValue,
            };
            // Live device readings replace the defaults only for available properties. Without a
            // controller the snapshot keeps the defaults and the availability flags cached by
            // Init.
            if (_cc != null)
            {
                if (_cc.IsContrastAvailable) setting.Contrast = _cc.Contrast;
                if (_cc.IsHueAvailable) setting.Hue = _cc.Hue;
                if (_cc.IsLuminosityAvailable) setting.Luminosity = _cc.Luminosity;
                if (_cc.IsSaturationAvailable) setting.Saturation = _cc.Saturation;
            }
            return setting;
        }

        private string GetSettingPath()
        {
            // A fixed configuration key, the same for every boostPrimeKey, so all entries share
            // one stored document.
            return "ImageAdjustSetting";
        }

        private void SaveSetting()
        {
            // With no signed-in user nothing is written and the in-memory cache is the only copy.
            if (CortexContext.Default.Authentication.User != null)
            {
                try
                {
                    // Serialisation or write failures are logged at Info and swallowed, so the
                    // caller never learns that the save failed.
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(_settingDic);
                    CortexContext.Default.Configuration.Write(GetSettingPath(), true, json);
                }
                catch (Exception e)
                {
                    Logger.Info("SaveSetting failed: " + e.Message + e.StackTrace);
                }
            }
        }

        private void GetImageAdjustSetting()
        {
            if (CortexContext.Default.Authentication.User != null)
            {
                try
                {
                    var json = CortexContext.Default.Configuration.Read(GetSettingPath(), true);
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Replaces the dictionary reference instead of merging. An empty or
                        // missing string leaves the current cache untouched.
                        _settingDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ImageAdjustSetting>>(json);
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("GetImageAdjustSetting failed: " + e.Message + e.StackTrace);
                }
            }
            // Covers stored JSON that deserialises to null, so later ContainsKey and Add calls
            // always have a dictionary.
            if (_settingDic == null)
            {
                _settingDic = new Dictionary<string, ImageAdjustSetting>();
            }
        }
    }
}
