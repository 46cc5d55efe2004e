using MelraZo.ImageAdjust.Abstrations.Model;
using System.Threading.Tasks;

namespace MelraZo.ImageAdjust.Abstrations
{
    /// <summary>
    /// What the host calls on the image-adjust module, one setting per boost profile key.
    /// </summary>
    public interface IImageAdjustModule
    {
        ImageAdjustSetting GetSetting(string boostPrimeKey);
        Task<ImageAdjustSetting> GetSettingAndApplyAsync(string boostPrimeKey);
        Task ResetCurrentSettingAsync();
        void SaveCurrentSetting(string boostPrimeKey);
        Task SetCurrenSettingAsync(ImageAdjustSettingTypes type, int value);
        Task SetCurrentImageAdjustEnabled(bool enabled);
    }
}
