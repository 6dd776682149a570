// Stand-in for the commercial WPF chart renderer (DevExpress.Xpf.Charts), written for this project:
// the chart control, its titles, legend and palette. It draws nothing; it only holds what the
// reports set and read.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// The chart as a WPF element. Size, background and border come from Control; with no template
    /// it measures, arranges and renders as an empty element.
    /// </summary>
    public class ChartControl : Control
    {
        public Collection<Title> Titles { get; } = new Collection<Title>();

        public Legend Legend { get; set; }

        public XYDiagram2D Diagram { get; set; }

        public Palette Palette { get; set; } = new Palette();
    }

    /// <summary>A chart title; its text is the Content.</summary>
    public class Title : ContentControl
    {
    }

    /// <summary>The chart's legend; shown or hidden through Visibility.</summary>
    public class Legend : Control
    {
    }

    /// <summary>
    /// The colours a chart gives its series in turn. An index past the end starts again from the
    /// first colour, so a caller counting up to Count still gets a colour.
    /// </summary>
    public class Palette
    {
        // ARGB values, so the class loads without WPF; converted to a WPF Color when read.
        private static readonly uint[] Colours =
        {
            0xFF1F77B4, 0xFFFF7F0E, 0xFF2CA02C, 0xFFD62728, 0xFF9467BD, 0xFF8C564B,
            0xFFE377C2, 0xFF7F7F7F, 0xFFBCBD22, 0xFF17BECF, 0xFF000080, 0xFF808000
        };

        public int Count
        {
            get { return Colours.Length; }
        }

        public Color this[int index]
        {
            get
            {
                int i = ((index % Colours.Length) + Colours.Length) % Colours.Length;
                uint argb = Colours[i];
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
        }
    }
}
