using System.Collections.Generic;
using System.Xml;
using C1.C1Preview;
using C1.WPF.Excel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Signatures
{
  /// <summary>
  ///   Generic exporting signature class that can export information to three different formats
  /// </summary>
  internal static class ExportSignatures
  {
    /// <summary>
    ///   Creates the Audit Trail export for an excel sheet for each session
    /// </summary>
    /// <param name="sessionSignatures">The session signatures.</param>
    /// <param name="sheet">The sheet.</param>
    /// <param name="row">Starting excel row.</param>
    public static void CreateSessionExport(IList<SessionSignature> sessionSignatures, XLSheet sheet, int row = 0)
    {
      BaseSignatures.Initialize();

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseSignatures.ProcessSessionInfo(sessionSignatures);

      ExportHelper.GeneralExcelExport(sheet, ref row, values, false);
      ExportHelper.AutoSizeColumns(sheet);
    }

    /// <summary>
    ///   Creates the Audit Trail export for a pdf for each session
    /// </summary>
    /// <param name="sessionSignatures">The session signatures.</param>
    /// <param name="doc">The document.</param>
    public static void CreateSessionExport(IList<SessionSignature> sessionSignatures, C1PrintDocument doc)
    {
      BaseSignatures.Initialize();

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseSignatures.ProcessSessionInfo(sessionSignatures);

      // Output starts at row 1.
      ExportHelper.GeneralPdfExport(doc, 1, values, false, true);
    }

    /// <summary>
    ///   Creates the Audit Trail export with the specified<see cref="XmlWriter" /> .
    /// </summary>
    /// <param name="sessionSignatures">The session signatures.</param>
    /// <param name="writer">The Xml writer.</param>
    public static void CreateSessionExport(IList<SessionSignature> sessionSignatures, XmlWriter writer)
    {
      int startTabs = 0;

      // The XML export turns translations off, so the labels are plain keys that can be used as
      // element names.
      BaseSignatures.Initialize(false);

      Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> values = BaseSignatures.ProcessSessionInfo(sessionSignatures);

      foreach (KeyValuePair<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> keyValuePair in values)
      {
        // Entries in label column 0 are the root heading or Session entries; blank spacer entries
        // are skipped because their labels are empty.
        if (keyValuePair.Value.Item2.Item1 != 0 && !string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1))
        {
          if (keyValuePair.Value.Item1.Item1.CompareTo("Session") == 0)
          {
            // A new Session closes the previous one, and the depth-1 root element stays open.
            if (startTabs > 1)
            {
              writer.WriteEndElement();
              --startTabs;
            }

            writer.WriteStartElement(keyValuePair.Value.Item1.Item1);
            writer.WriteAttributeString("name", keyValuePair.Value.Item1.Item2);
            ++startTabs;
          }
          else
          {
            writer.WriteElementString(keyValuePair.Value.Item1.Item1, keyValuePair.Value.Item1.Item2);
          }
        }
        else if (keyValuePair.Value.Item2.Item1 == 0 && !string.IsNullOrEmpty(keyValuePair.Value.Item1.Item1))
        {
          // Each Session and the root heading opens an element here. A second Session opened here
          // is nested inside the previous one, because the closing branch above never runs for it.
          writer.WriteStartElement(keyValuePair.Value.Item1.Item1);
          ++startTabs;
        }
      }

      // Closes every element still open, so the output stays well-formed.
      for (; startTabs > 0; --startTabs)
      {
        writer.WriteEndElement();
      }
    }
  }
}
