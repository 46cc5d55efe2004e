/*
 * Holds one key's image-adjust values: the four channel levels, which channels the display offers,
 * the min, max and default values, and whether adjusting is on.
 */
using System;

namespace MelraZo.ImageAdjust.Abstrations.Model
{
    /// <summary>
    /// The image-adjust setting of one boost profile key, stored as JSON in the user's configuration.
    /// </summary>
    public class ImageAdjustSetting : ICloneable
    {
        public string BoostPrimeKey { get; set; }
        public int MaxValue { get; set; }
        public int MinValue { get; set; }
        public int DefaultValue { get; set; }
        public bool IsContrastAvailable { get; set; }
        public bool IsHueAvailable { get; set; }
        public bool IsLuminosityAvailable { get; set; }
        public bool IsSaturationAvailable { get; set; }
        public bool IsImageAdjustEabled { get; set; }
        public int Contrast { get; set; }
        public int Hue { get; set; }
        public int Luminosity { get; set; }
        public int Saturation { get; set; }

        public object Clone()
        {
            // Every property is a value type or a string, so the shallow copy shares nothing a
            // caller could change in place.
            return MemberwiseClone();
        }
    }
}
