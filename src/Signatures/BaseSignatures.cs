/*
 * Flattens a list of session signatures into one ordered table of label/value pairs, each carrying
 * the column where its label and its value go, for the export classes to render. Initialize sets
 * two static settings: whether labels and values are translated, and the gap between the label and
 * value columns. ProcessSessionInfo then rebuilds the shared dictionary through repeated AddData
 * calls and returns it. All state is static, so Initialize must come first, and each
 * ProcessSessionInfo call overwrites the previous result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Signatures
{
  /// <summary>
  ///   Holds logic for all three exports for specialized classes to consume
  /// </summary>
  internal static class BaseSignatures
  {
    #region Private statics

    /// <summary>
    /// Base column for the current nesting level: 0 for the section header, 1 while sessions are
    /// written.
    /// </summary>
    private static int _tab;

    /// <summary>
    /// The same instance is cleared and returned on every call. Any earlier result a caller still
    /// holds changes with it.
    /// </summary>
    private static Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>>
      _sessionSignaturesInfo = new Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>>();

    /// <summary>
    /// Column gap between a label and its value. It defaults to 3.
    /// </summary>
    private static int _valueTab;

    private static bool _translations;

    #endregion Private statics

    /// <summary>
    /// Initializes whether translations are required
    /// </summary>
    /// <param name="translations">if set to <c>true</c> [translations].</param>
    /// <param name="tabSize">Size of the tab.</param>
    public static void Initialize(bool translations = true, int tabSize = 3)
    {
      // The shown XML export passes false so raw keys such as "Verified" stay usable as element
      // names.
      _translations = translations;
      _valueTab = tabSize;
    }

    /// <summary>
    /// Processes the session signatures and sets 
    /// the information into a dictionary for further processing
    /// </summary>
    /// <param name="sessionSignatures">The session signatures.</param>
    public static Dictionary<int, System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>> ProcessSessionInfo(IList<SessionSignature> sessionSignatures)
    {
      _sessionSignaturesInfo.Clear();

      _tab = 0;
      int parentCount = 0;

      // Passing anotherTranslation makes a translated run take the header label from the
      // section-node resource instead of a lookup by key.
      AddData("SessionSignatures", string.Empty, 0, 0, Reader_Domain.ReportTreeViewSignatureSectionNode);
      AddData(string.Empty, "", 0, 0, "");
      ++_tab;

      foreach (SessionSignature sessionSignature in sessionSignatures)
      {
        // Inserts a blank row between sessions. A repeated reference to the first instance gets no
        // separator. An empty list yields only the two header rows.
        if (!ReferenceEquals(sessionSignature, sessionSignatures.First()))
          AddData(string.Empty, "", 0, 0, "");

        AddData("Session", sessionSignature.SessionName, 0, 0, "");
        ++parentCount;

        // parentCount is always 1 here. With the default gap, the session row sits at columns 1
        // and 4, and these fields sit at columns 2 and 5.
        AddData("Verified", sessionSignature.Verified.ToString(), parentCount, 0, "");
        AddData("ExportedBy", sessionSignature.UserDomainName, parentCount, 0, "");
        AddData("PrintName", sessionSignature.PrintName, parentCount, 0, "");
        AddData("Date", AuditTrailXmlBase.AuditTimeString(sessionSignature.Date), parentCount, 0, "");
        AddData("Type", sessionSignature.Type.ToString(), parentCount, 0, "");

        if (sessionSignature.AfterRunSigned)
        {
          AddData("State", _translations ? Reporting.SignedAfterRun : "SignedAfterRun", parentCount, 0, "");
        }
        else
        {
          AddData("State", _translations ? Reporting.SignedBeforeRun : "SignedBeforeRun", parentCount, 0, "");
        }

        AddData("SignedBehalfOf", sessionSignature.BehalfOf, parentCount, 0, "");
        AddData("Comment", sessionSignature.Comment, parentCount, 0, "");

        --parentCount;
      }

      --_tab;

      return _sessionSignaturesInfo;
    }

    /// <summary>
    /// Adds the data to a static dictionary
    /// </summary>
    /// <param name="value1">The value1.</param>
    /// <param name="value2">The value2.</param>
    /// <param name="value1TabAdds">The value1 tab adds.</param>
    /// <param name="value2TabAdds">The value2 tab adds.</param>
    /// <param name="anotherTranslation">Name of the another translation.</param>
    private static void AddData(string value1, string value2 = "",
      int value1TabAdds = 0, int value2TabAdds = 0, string anotherTranslation = "")
    {
      string lineInformation = value1;
      System.Tuple<string, string> labelAndValue;

      // Untranslated output renames this label to "SignedBy". Translated output still looks it up
      // under "ExportedBy".
      if (value1.CompareTo("ExportedBy") == 0 && !_translations)
      {
        lineInformation = "SignedBy";
      }
      else if (_translations && string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
      {
        // The label text is read from resources using the raw key as its name.
        lineInformation = Reporting.ResourceManager.GetObject(value1).ToString();
      }
      else if (_translations && !string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
      {
        lineInformation = anotherTranslation;
      }
      else
      {
        // Empty labels keep the blank-row entries blank.
        lineInformation = value1;
      }

      // A null value drops the whole row, so a null Comment produces no Comment entry.
      if (value2 != null)
      {

        // "True" and "False" come from the bool Verified field, and "Reviewed" and "Approved" are
        // matched against the Type string. These are mapped only when translations are on.
        if (_translations && value2.CompareTo("True") == 0)
        {
          labelAndValue = new System.Tuple<string, string>(lineInformation, Reporting.AuditTrailPass);
        }
        else if (_translations && value2.CompareTo("False") == 0)
        {
          labelAndValue = new System.Tuple<string, string>(lineInformation, Reporting.AuditTrailFail);
        }
        else if (_translations && value2.CompareTo("Reviewed") == 0)
        {
          labelAndValue = new System.Tuple<string, string>(lineInformation, Reporting.SignaturesReviewed);
        }
        else if (_translations && value2.CompareTo("Approved") == 0)
        {
          labelAndValue = new System.Tuple<string, string>(lineInformation, Reporting.SignaturesApproved);
        }
        else
        {
          labelAndValue = new System.Tuple<string, string>(lineInformation, value2);
        }

        // For example, with _tab 1, value1TabAdds 1 and _valueTab 3, the label goes in column 2
        // and the value in column 5.
        System.Tuple<int, int> tabs = new System.Tuple<int, int>(_tab + value1TabAdds, _tab + _valueTab + value2TabAdds);

        // The key equals the count before insertion, so keys run 0, 1, 2 in insertion order.
        // Convert.ToUInt16 throws OverflowException once the count passes 65535.
        _sessionSignaturesInfo[Convert.ToUInt16(_sessionSignaturesInfo.Count)] = new System.Tuple<System.Tuple<string, string>, System.Tuple<int, int>>(labelAndValue, tabs);
      }
    }
  }
}
