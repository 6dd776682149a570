// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// a picture placed on a sheet by setting it as a cell's value.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace C1.WPF.Excel
{
    /// <summary>
    /// A picture anchored at the cell whose Value it is. The bitmap is encoded to PNG in the
    /// constructor (which needs WPF), so the object itself holds no WPF type.
    /// </summary>
    public class XLPictureShape
    {
        /// <param name="image">The picture.</param>
        /// <param name="rectangle">Offset from the cell's top-left corner and size, in twips.</param>
        public XLPictureShape(BitmapSource image, Rect rectangle)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                PngData = stream.ToArray();
            }

            Left = (int)Math.Round(rectangle.X);
            Top = (int)Math.Round(rectangle.Y);
            Width = (int)Math.Round(rectangle.Width);
            Height = (int)Math.Round(rectangle.Height);
        }

        internal byte[] PngData { get; private set; }

        /// <summary>Offsets and size in twips.</summary>
        internal int Left { get; private set; }

        internal int Top { get; private set; }

        internal int Width { get; private set; }

        internal int Height { get; private set; }

        /// <summary>A picture has no text, so a cell holding one displays (and measures) as empty.</summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
