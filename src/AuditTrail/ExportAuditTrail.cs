using System.Collections.Generic;
using System.Linq;
using System.Xml;
using C1.C1Preview;
using C1.WPF.Excel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.AuditTrail
{
  /// <summary>
  ///   Generic exporting audit trail class that can export information to three different formats
  /// </summary>
  internal static class ExportAuditTrail
  {
    /// <summary>
    ///   Creates the Audit Trail export for an excel sheet for each session
    /// </summary>
    /// <param name="auditTrailSessions">The audit trail sessions.</param>
    /// <param name="sheet">The sheet.</param>
    /// <param name="row">Starting excel row.</param>
    public static void CreateSessionExport(IList<AuditTrailSession> auditTrailSessions, XLSheet sheet, int row = 0)
    {
      // Resets the shared static state of BaseAuditTrail before building values; the sheet and PDF
      // exports use the default, so labels are translated.
      BaseAuditTrail.Initialize();

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseAuditTrail.ProcessSessionInfo(auditTrailSessions);

      // Row is passed by reference, so after this call it points past the last row written; the
      // caller's own variable is not updated.
      ExportHelper.GeneralExcelExport(sheet, ref row, values, false);
      ExportHelper.AutoSizeColumns(sheet);
    }

    /// <summary>
    ///   Creates the Audit Trail export for a pdf for each session
    /// </summary>
    /// <param name="auditTrailSessions">The audit trail sessions.</param>
    /// <param name="doc">The document.</param>
    public static void CreateSessionExport(IList<AuditTrailSession> auditTrailSessions, C1PrintDocument doc)
    {
      // Table rows start at 1, leaving row 0 empty above the first entry.
      int row = 1;

      BaseAuditTrail.Initialize();

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseAuditTrail.ProcessSessionInfo(auditTrailSessions);

      RenderTable table = new RenderTable
      {
        Width = Unit.Auto,
        ColumnSizingMode = TableSizingModeEnum.Auto
      };

      foreach (KeyValuePair<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> keyValuePair in values)
      {
        double value;

        // A non-empty, non-numeric label in a column that is a multiple of 3 (0, 3, 6...) is
        // treated as a heading and gets the larger font; for example "Session" at column 3 is a
        // heading, but "12" at column 3 is not.
        if (keyValuePair.Value.Item2.Item1 % 3 == 0 && !string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1) && !double.TryParse(keyValuePair.Value.Item1.Item1, out value))
        {
          table.Cells[row, keyValuePair.Value.Item2.Item1].Style.FontSize = ExportHelper.MAINTITLEFONTSIZE;
        }
        else if (string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1))
        {
          // This placeholder is overwritten by the assignment below, which writes the empty label
          // back into the cell.
          table.Cells[row, keyValuePair.Value.Item2.Item1].Text = " ";
        }
        else
        {
          table.Cells[row, keyValuePair.Value.Item2.Item1].Style.FontSize = ExportHelper.FONTSIZE;
        }

        table.Cells[row, keyValuePair.Value.Item2.Item1].Text = keyValuePair.Value.Item1.Item1;
        // Three leading spaces set the value apart from its label, which sits in the column to its
        // left.
        table.Cells[row, keyValuePair.Value.Item2.Item2].Text = $"   {keyValuePair.Value.Item1.Item2}";
        table.Cells[row, keyValuePair.Value.Item2.Item2].Style.FontSize = ExportHelper.FONTSIZE;

        ++row;
      }

      // Both lines write the same cell, and only the row after the table's last entry is filled;
      // the increment has no effect after this point.
      table.Cells[row, 0].Text = " ";
      table.Cells[row++, 0].Text = " ";

      doc.Body.Children.Add(table);
    }

    /// <summary>
    ///   Creates the Audit Trail export with the specified<see cref="XmlWriter" /> .
    /// </summary>
    /// <param name="auditTrailSessions">The audit trail sessions.</param>
    /// <param name="writer">The Xml writer.</param>
    public static void CreateSessionExport(IList<AuditTrailSession> auditTrailSessions, XmlWriter writer)
    {
      int startTabs = 0;
      string[] headings = { "AddedItems", "ModifiedItems", "DeletedItems" };
      ExportAuditTrail.ItemModificationType itemModificationType = ExportAuditTrail.ItemModificationType.None;

      // The XML export turns translations off, so element names stay as untranslated keys and can
      // be used as XML names.
      BaseAuditTrail.Initialize(false);

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseAuditTrail.ProcessSessionInfo(auditTrailSessions);

      foreach (KeyValuePair<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> keyValuePair in values)
      {
        // Only the section label in column 0 and the three modification labels are headings; any
        // other label is written even when its value is empty, such as a missing user name.
        bool isHeading = string.IsNullOrEmpty(keyValuePair.Value.Item1.Item2) && (keyValuePair.Value.Item2.Item1 == 0 || headings.Contains(keyValuePair.Value.Item1.Item1));

        // Entries with label column 0 are never written here; they only open sections or set the
        // modification type in the branch below.
        if (keyValuePair.Value.Item2.Item1 != 0 && !string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1) && !isHeading)
        {
          // double values come as valuecountstring.
          double doubleValue;
          bool isDouble = double.TryParse(keyValuePair.Value.Item1.Item1, out doubleValue);

          // A new Session closes the previous Session element. Only depth above 1 is closed, so
          // the outer section element stays open.
          if (keyValuePair.Value.Item1.Item1.CompareTo("Session") == 0)
          {
            if (startTabs > 1)
            {
              writer.WriteEndElement();
              --startTabs;
            }

            writer.WriteStartElement(keyValuePair.Value.Item1.Item1);
            writer.WriteAttributeString("name", keyValuePair.Value.Item1.Item2);
            ++startTabs;
          }
          else if (!isDouble)
          {
            writer.WriteElementString(keyValuePair.Value.Item1.Item1, keyValuePair.Value.Item1.Item2);
          }
          else
          {
            // Numeric labels are item counts. They become an element named after the most recent
            // Added, Modified or Deleted heading, or "None" if no such heading came first.
            writer.WriteStartElement(itemModificationType.ToString());
            writer.WriteAttributeString("item", keyValuePair.Value.Item1.Item2);
            writer.WriteAttributeString("count", doubleValue.ToString());
            writer.WriteEndElement();
          }
        }
        else if (!string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1) && isHeading)
        {
          // The three modification headings only switch the current type, while the section
          // heading opens a new nesting element.
          if (keyValuePair.Value.Item1.Item1.CompareTo("AddedItems") == 0)
          {
            itemModificationType = ExportAuditTrail.ItemModificationType.Add;
          }
          else if (keyValuePair.Value.Item1.Item1.CompareTo("ModifiedItems") == 0)
          {
            itemModificationType = ExportAuditTrail.ItemModificationType.Modify;
          }
          else if (keyValuePair.Value.Item1.Item1.CompareTo("DeletedItems") == 0)
          {
            itemModificationType = ExportAuditTrail.ItemModificationType.Delete;
          }
          else
          {
            itemModificationType = ExportAuditTrail.ItemModificationType.None;

            writer.WriteStartElement(keyValuePair.Value.Item1.Item1);
            ++startTabs;
          }
        }
      }

      // Closes every element still open, so the output stays well-formed however the entries end.
      for (; startTabs > 0; --startTabs)
      {
        writer.WriteEndElement();
      }
    }

    private enum ItemModificationType
    {
      None,

      Add,

      Modify,

      Delete
    }
  }
}
