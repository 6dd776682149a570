using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Resources;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Helpers shared by the platform's views and reports.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// Instrument position units in one millimetre.
        /// </summary>
        public const int InstrumentUnitsPerMm = 100;

        /// <summary>
        /// A WPF bitmap as a System.Drawing bitmap (through PNG).
        /// </summary>
        public static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                return new Bitmap(new Bitmap(stream));
            }
        }

        public static System.Drawing.Color DrawingColorFromMediaColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// A length in millimetres in the instrument's position units (hundredths of a
        /// millimetre).
        /// </summary>
        public static uint ConvertMmToInstrumentUnits(decimal millimetres)
        {
            return (uint)Math.Round(millimetres * InstrumentUnitsPerMm);
        }

        /// <summary>
        /// The Excel name of a zero-based column index: 0 is "A", 26 is "AA".
        /// </summary>
        public static string GetColumnName(int column)
        {
            var name = new StringBuilder();
            for (int number = column + 1; number > 0; number = (number - 1) / 26)
            {
                name.Insert(0, (char)('A' + ((number - 1) % 26)));
            }

            return name.ToString();
        }

        /// <summary>
        /// Reads a cell reference such as "B3" into its row and column, one-based or zero-based;
        /// false when the text is not a cell reference.
        /// </summary>
        public static bool TryGetCellLocation(string cell, out int row, out int column, bool zeroBasedIndexing)
        {
            row = 0;
            column = 0;
            string text = (cell ?? string.Empty).Trim().ToUpperInvariant();
            int index = 0;
            for (; index < text.Length && text[index] >= 'A' && text[index] <= 'Z'; index++)
            {
                column = (column * 26) + (text[index] - 'A' + 1);
            }

            if (index == 0 || index == text.Length || !int.TryParse(text.Substring(index), out row) || row < 1)
            {
                return false;
            }

            if (zeroBasedIndexing)
            {
                row--;
                column--;
            }

            return true;
        }

        /// <summary>
        /// The name of a sample type in the user's language.
        /// </summary>
        public static string GetLocalizedSampleType(SampleType sampleType)
        {
            return Platform_Domain.ResourceManager.GetString("SampleType_" + sampleType) ?? sampleType.ToString();
        }
    }
}
