// Stand-in for the display's colour driver (Ixtelin.DisplayColor), a device that can't be had here.
// It holds what is written to each channel, as a display would. The static settings let a host or
// a test say that no display is there, or which channels the display lacks.
using System;

namespace Ixtelin.DisplayColor
{
    [Flags]
    public enum DisplayChannels
    {
        None = 0,
        Contrast = 1,
        Hue = 2,
        Luminosity = 4,
        Saturation = 8
    }

    public class DefaultDisplayColorController
    {
        public static bool NoDisplay { get; set; }
        public static DisplayChannels MissingChannels { get; set; }

        private DisplayChannels _channels;

        public DefaultDisplayColorController(IntPtr window)
        {
        }

        /// <summary>Gives null when the display is ready, else the exception that stopped it.</summary>
        public Exception Init()
        {
            if (NoDisplay) return new InvalidOperationException("no display found");
            _channels = ~MissingChannels;
            return null;
        }

        public void Release()
        {
            _channels = DisplayChannels.None;
        }

        public void Reset()
        {
            Contrast = Hue = Luminosity = Saturation = 0;
        }

        public bool IsContrastAvailable => _channels.HasFlag(DisplayChannels.Contrast);
        public bool IsHueAvailable => _channels.HasFlag(DisplayChannels.Hue);
        public bool IsLuminosityAvailable => _channels.HasFlag(DisplayChannels.Luminosity);
        public bool IsSaturationAvailable => _channels.HasFlag(DisplayChannels.Saturation);
        public int Contrast { get; set; }
        public int Hue { get; set; }
        public int Luminosity { get; set; }
        public int Saturation { get; set; }
    }
}
