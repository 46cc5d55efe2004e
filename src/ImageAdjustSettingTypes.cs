/*
 * Picks which of the four channels SetCurrenSettingAsync changes.
 */
namespace MelraZo.ImageAdjust.Abstrations
{
    public enum ImageAdjustSettingTypes
    {
        Contrast,
        Hue,
        Luminosity,
        Saturation
    }
}
