using System.Collections.Generic;
using System.Drawing;

namespace Brimerel.MIP.Platform.Domain
{
    public static class Helpers
    {
        private static readonly Dictionary<SampleType, Color> LightSampleColors = new Dictionary<SampleType, Color>
        {
            { SampleType.Blank, Color.FromArgb(0xE0, 0xE0, 0xE0) },
            { SampleType.Standard, Color.FromArgb(0xFF, 0xF2, 0xB3) },
            { SampleType.WorkingStandard, Color.FromArgb(0xFF, 0xE6, 0xB3) },
            { SampleType.Control, Color.FromArgb(0xCC, 0xEE, 0xCC) },
            { SampleType.QC, Color.FromArgb(0xE6, 0xD5, 0xF2) },
            { SampleType.Unknown, Color.FromArgb(0xCC, 0xE5, 0xFF) },
            { SampleType.Diluted, Color.FromArgb(0xD5, 0xF2, 0xF2) },
            { SampleType.NonDiluted, Color.FromArgb(0xF2, 0xD5, 0xD5) },
            { SampleType.Linearity, Color.FromArgb(0xF2, 0xF2, 0xD5) }
        };

        /// <summary>
        /// The light colour that shows a sample type in plate layouts; a colour set by the user
        /// for the type replaces the default. Types without a colour give white.
        /// </summary>
        public static Color GetLightSampleColor(this SampleType sampleType, IDictionary<SampleType, Color> userColors = null)
        {
            Color color;
            if ((userColors != null && userColors.TryGetValue(sampleType, out color)) || LightSampleColors.TryGetValue(sampleType, out color))
            {
                return color;
            }

            return Color.White;
        }
    }
}
