// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// the file format of C1PrintDocument.Save and Load (a small binary format of this library).
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace C1.C1Preview
{
    internal static class DocumentSerializer
    {
        private const int Magic = 0x44503143; // "C1PD"
        private const int Version = 1;

        private enum Kind : byte
        {
            None,
            Table,
            Area,
            Text,
            Image
        }

        internal static void Save(C1PrintDocument doc, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                w.Write(Magic);
                w.Write(Version);
                WriteString(w, doc.Name);
                WriteString(w, doc.TagOpenParen);
                WriteString(w, doc.TagCloseParen);
                w.Write((int)doc.FontProcessingOptions.FontHandling);
                w.Write((int)doc.FontProcessingOptions.EmbeddedFontsGlyphsBuildMode);

                var settings = doc.PageLayout.PageSettings;
                w.Write(settings.Landscape);
                w.Write((int)settings.PaperKind);
                WriteUnit(w, settings.LeftMargin);
                WriteUnit(w, settings.TopMargin);
                WriteUnit(w, settings.RightMargin);
                WriteUnit(w, settings.BottomMargin);

                WriteObject(w, doc.PageLayout.PageHeader);
                WriteChildren(w, doc.Body.Children);
            }
        }

        internal static void Load(C1PrintDocument doc, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            using (var r = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // A stream saved by the C1 component's own C1PrintDocument.Save fails this check
                // and throws InvalidDataException, because this stub reads only the binary format
                // written by the Save method above.
                if (r.ReadInt32() != Magic || r.ReadInt32() != Version)
                {
                    throw new InvalidDataException("The stream does not hold a saved C1PrintDocument.");
                }

                doc.Clear();
                doc.Name = ReadString(r);
                doc.TagOpenParen = ReadString(r);
                doc.TagCloseParen = ReadString(r);
                doc.FontProcessingOptions.FontHandling = (FontHandling)r.ReadInt32();
                doc.FontProcessingOptions.EmbeddedFontsGlyphsBuildMode = (EmbeddedFontsGlyphsBuildMode)r.ReadInt32();

                var settings = doc.PageLayout.PageSettings;
                settings.Landscape = r.ReadBoolean();
                settings.PaperKind = (PaperKind)r.ReadInt32();
                settings.LeftMargin = ReadUnit(r);
                settings.TopMargin = ReadUnit(r);
                settings.RightMargin = ReadUnit(r);
                settings.BottomMargin = ReadUnit(r);

                doc.PageLayout.PageHeader = ReadObject(r);
                ReadChildren(r, doc.Body.Children);
            }
        }

        private static void WriteChildren(BinaryWriter w, RenderObjectCollection children)
        {
            w.Write(children.Count);
            foreach (var child in children)
            {
                WriteObject(w, child);
            }
        }

        private static void ReadChildren(BinaryReader r, RenderObjectCollection children)
        {
            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                children.Add(ReadObject(r));
            }
        }

        private static void WriteObject(BinaryWriter w, RenderObject obj)
        {
            switch (obj)
            {
                case null:
                    w.Write((byte)Kind.None);
                    return;
                case RenderTable table:
                    w.Write((byte)Kind.Table);
                    WriteCommon(w, obj);
                    WriteTable(w, table);
                    break;
                case RenderArea area:
                    w.Write((byte)Kind.Area);
                    WriteCommon(w, obj);
                    WriteChildren(w, area.Children);
                    break;
                case RenderText text:
                    w.Write((byte)Kind.Text);
                    WriteCommon(w, obj);
                    w.Write(text.Text);
                    w.Write(text.FontName);
                    w.Write(text.FontSize);
                    w.Write(text.FontBold);
                    w.Write(text.FontItalic);
                    w.Write(text.FontStrikeout);
                    WriteColor(w, text.TextColor);
                    break;
                case RenderImage image:
                    w.Write((byte)Kind.Image);
                    WriteCommon(w, obj);
                    WriteBytes(w, image.Picture.Png);
                    break;
                default:
                    // Saving a document that holds any render object other than a table, area,
                    // text or image throws here in this stub, unlike C1PrintDocument, whose saved
                    // documents can also hold its other render objects, such as paragraphs and
                    // rich text.
                    throw new NotSupportedException("Cannot save a " + obj.GetType().Name + ".");
            }
        }

        private static RenderObject ReadObject(BinaryReader r)
        {
            var kind = (Kind)r.ReadByte();
            if (kind == Kind.None)
            {
                return null;
            }

            var width = ReadUnit(r);
            var height = ReadUnit(r);
            var breakBefore = (BreakEnum)r.ReadInt32();
            var breakAfter = (BreakEnum)r.ReadInt32();
            var split = (SplitBehaviorEnum)r.ReadInt32();

            RenderObject obj;
            switch (kind)
            {
                case Kind.Table:
                    var table = new RenderTable();
                    ReadTable(r, table);
                    obj = table;
                    break;
                case Kind.Area:
                    var area = new RenderArea();
                    ReadChildren(r, area.Children);
                    obj = area;
                    break;
                case Kind.Text:
                    obj = new RenderText
                    {
                        Text = r.ReadString(),
                        FontName = r.ReadString(),
                        FontSize = r.ReadSingle(),
                        FontBold = r.ReadBoolean(),
                        FontItalic = r.ReadBoolean(),
                        FontStrikeout = r.ReadBoolean(),
                        TextColor = ReadColor(r)
                    };
                    break;
                case Kind.Image:
                    obj = new RenderImage(new Picture(ReadBytes(r)));
                    break;
                default:
                    throw new InvalidDataException("Unknown object kind " + kind + ".");
            }

            obj.Width = width;
            obj.Height = height;
            obj.BreakBefore = breakBefore;
            obj.BreakAfter = breakAfter;
            obj.SplitHorzBehavior = split;
            return obj;
        }

        private static void WriteCommon(BinaryWriter w, RenderObject obj)
        {
            WriteUnit(w, obj.Width);
            WriteUnit(w, obj.Height);
            w.Write((int)obj.BreakBefore);
            w.Write((int)obj.BreakAfter);
            w.Write((int)obj.SplitHorzBehavior);
        }

        private static void WriteTable(BinaryWriter w, RenderTable table)
        {
            w.Write((int)table.ColumnSizingMode);
            w.Write(table.Rows.Count);
            w.Write(table.Cols.Count);
            var cells = table.Cells.InOrder.ToList();
            w.Write(cells.Count);
            foreach (var cell in cells)
            {
                w.Write(cell.Row);
                w.Write(cell.Col);
                w.Write(cell.Text);
                w.Write(cell.SpanCols);
                w.Write(cell.SpanRows);
                WriteBytes(w, cell.Picture?.Png);
                WriteStyle(w, cell.StyleIfAny);
            }
        }

        private static void ReadTable(BinaryReader r, RenderTable table)
        {
            table.ColumnSizingMode = (TableSizingModeEnum)r.ReadInt32();
            table.Cells.Grow(r.ReadInt32(), r.ReadInt32());
            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var cell = table.Cells[r.ReadInt32(), r.ReadInt32()];
                cell.Text = r.ReadString();
                cell.SpanCols = r.ReadInt32();
                cell.SpanRows = r.ReadInt32();
                var png = ReadBytes(r);
                cell.Picture = png == null ? null : new Picture(png);
                ReadStyle(r, cell);
            }
        }

        private static void WriteStyle(BinaryWriter w, Style style)
        {
            w.Write(style != null);
            if (style == null)
            {
                return;
            }

            w.Write(style.FontSizeIfSet.HasValue);
            w.Write(style.FontSizeIfSet ?? 0f);
            w.Write(style.FontBold);
            w.Write(style.FontItalic);
            w.Write(style.FontStrikeout);
            w.Write(style.LineSpacing);
            w.Write((int)style.TextAlignHorz);
            w.Write((int)style.TextAlignVert);
            WriteColor(w, style.TextDrawingColor);
            WriteColor(w, style.BackDrawingColor);
            WriteLine(w, style.Borders.Left);
            WriteLine(w, style.Borders.Right);
            WriteLine(w, style.Borders.Top);
            WriteLine(w, style.Borders.Bottom);
        }

        private static void ReadStyle(BinaryReader r, TableCell cell)
        {
            if (!r.ReadBoolean())
            {
                return;
            }

            var style = cell.Style;
            var hasFontSize = r.ReadBoolean();
            var fontSize = r.ReadSingle();
            style.FontSizeIfSet = hasFontSize ? fontSize : null;
            style.FontBold = r.ReadBoolean();
            style.FontItalic = r.ReadBoolean();
            style.FontStrikeout = r.ReadBoolean();
            style.LineSpacing = r.ReadSingle();
            style.TextAlignHorz = (AlignHorzEnum)r.ReadInt32();
            style.TextAlignVert = (AlignVertEnum)r.ReadInt32();
            style.TextDrawingColor = ReadColor(r);
            style.BackDrawingColor = ReadColor(r);
            style.Borders.Left = ReadLine(r);
            style.Borders.Right = ReadLine(r);
            style.Borders.Top = ReadLine(r);
            style.Borders.Bottom = ReadLine(r);
        }

        private static void WriteLine(BinaryWriter w, LineDef line)
        {
            w.Write(line != null);
            if (line != null)
            {
                WriteUnit(w, line.Width);
                WriteColor(w, line.Color);
            }
        }

        private static LineDef ReadLine(BinaryReader r)
        {
            if (!r.ReadBoolean())
            {
                return null;
            }

            var width = ReadUnit(r);
            return new LineDef(width, ReadColor(r));
        }

        private static void WriteUnit(BinaryWriter w, Unit unit)
        {
            w.Write((byte)unit.Kind);
            w.Write(unit.Value);
        }

        private static Unit ReadUnit(BinaryReader r)
        {
            var kind = (Unit.UnitKind)r.ReadByte();
            return Unit.Create(r.ReadDouble(), kind);
        }

        private static void WriteColor(BinaryWriter w, Color color)
        {
            w.Write(!color.IsEmpty);
            w.Write(color.ToArgb());
        }

        private static Color ReadColor(BinaryReader r)
        {
            var set = r.ReadBoolean();
            var argb = r.ReadInt32();
            return set ? Color.FromArgb(argb) : Color.Empty;
        }

        private static void WriteString(BinaryWriter w, string value)
        {
            w.Write(value != null);
            if (value != null)
            {
                w.Write(value);
            }
        }

        private static string ReadString(BinaryReader r) => r.ReadBoolean() ? r.ReadString() : null;

        private static void WriteBytes(BinaryWriter w, byte[] bytes)
        {
            w.Write(bytes?.Length ?? -1);
            if (bytes != null)
            {
                w.Write(bytes);
            }
        }

        private static byte[] ReadBytes(BinaryReader r)
        {
            var length = r.ReadInt32();
            return length < 0 ? null : r.ReadBytes(length);
        }
    }
}
