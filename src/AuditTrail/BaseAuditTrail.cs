using C1.WPF.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.AuditTrail
{
  #region Inner Classes
  /// <summary>
  /// This class defines the methods for reporting Audit Trails.
  /// </summary>
  internal static class BaseAuditTrail
  {
    /// <summary>
    /// Audit trail information list.
    /// </summary>
    private static Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> _auditTrailInfo =
      new Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>>();

    /// <summary>
    /// The advised tab value of key text.
    /// </summary>
    private static int _tab;

    /// <summary>
    /// The advised tab value of value text.
    /// </summary>
    private static int _valueTab;

    /// <summary>
    /// If the values get from resources.
    /// </summary>
    private static Boolean _translations;

    /// <summary>
    /// An initialize method.
    /// </summary>
    /// <param name="translations">Translations</param>
    /// <param name="tabSize">TabSize</param>
    public static void Initialize(Boolean translations = true, int tabSize = 3)
    {
      // These stay in static fields until the next Initialize call. Before the first call,
      // translations are off and the value tab is 0.
      _translations = translations; _valueTab = tabSize;
    }

    /// <summary>
    /// A static class method that creates an audit trails list.
    /// </summary>
    /// <returns></returns>
    public static Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> ProcessSessionInfo(
                                                  IList<Brimerel.MIP.Platform.Domain.AuditTrailSession> auditTrailSessions)
    {
      // Clear the list and initialize the variables
      _auditTrailInfo.Clear(); _tab = 0; Int32 extraTab = 0;

      // Add the section label
      AddData("AuditTrails", String.Empty, 0, 0, Reader_Domain.ReportTreeViewAuditSectionNode);

      // Add new line
      AddData(String.Empty, "", 0, 0, "");
      _tab++;

      // Each session's rows are indented one level by extraTab, and it is decremented at the end of
      // the loop. Added, modified and deleted lists go one level deeper and are restored after
      // each list, so the value is back to 0 for the next session.
      foreach (AuditTrailSession auditTrailSession in auditTrailSessions)
      {
        // This is a reference comparison with the first element, so only the first session has no
        // blank row before it. If the same instance appears again later in the list, that copy
        // also skips its blank line. An empty list gives just the header rows.
        if (auditTrailSession != auditTrailSessions.First())
        {
          // Add new line
          AddData(String.Empty, "", 0, 0, "");
        }

        // Add the session name
        AddData("Session", auditTrailSession.Session.Name, 0, 0, "");
        extraTab++;

        // Verification result
        AddData("Verified", auditTrailSession.Verified.ToString(), extraTab, 0, "");

        // Date of the session
        AddData("Date", AuditTrailXmlBase.AuditTimeString(auditTrailSession.Date), extraTab, 0, "");

        // User's full name of the audit trail session
        AddData("ModifiedBy", auditTrailSession.UserFullName ?? String.Empty, extraTab, 0, "");

        // Action type of the audit trail session
        AddData("Details", "AuditTrailActionType_" + auditTrailSession.ActionType.ToString(), extraTab, 0, String.Empty, true);

        // Check whether the user message is not empty
        if (!String.IsNullOrEmpty(auditTrailSession.UserMessage))
        {
          // User comment
          AddData("Comment", auditTrailSession.UserMessage, extraTab, 0, "");
        }

        // Add new line
        AddData(String.Empty, "", 0, 0, "");

        // Calculate the number of additions, modifications and deletions
        int added = 0; int changed = 0; int deleted = 0;
        // The totals sum the field counts of each list, not the number of types: two types with 3
        // and 4 fields give 7.
        auditTrailSession.AddedTypes.ForEach(x => { added += x.FieldCount; });
        auditTrailSession.ChangedTypes.ForEach(x => { changed += x.FieldCount; });
        auditTrailSession.DeletedTypes.ForEach(x => { deleted += x.FieldCount; });

        // Amount of added item fields
        AddData("Additions", added.ToString(CultureInfo.CurrentCulture), extraTab, 0, "");

        // Amount of modified item fields
        AddData("Modifications", changed.ToString(CultureInfo.CurrentCulture), extraTab, 0, "");

        // Amount of deleted item fields
        AddData("Deletions", deleted.ToString(CultureInfo.CurrentCulture), extraTab, 0, "");

        // Check if any items are added
        if (auditTrailSession.AddedTypes.Count > 0)
        {
          // Add new line
          AddData(String.Empty, "", 0, 0, "");

          // Added items
          AddData("AddedItems", String.Empty, extraTab, 0, "");
          extraTab++;

          foreach (AuditTrailSessionAddedType addedType in auditTrailSession.AddedTypes)
          {
            // The field count is passed both as the key and as anotherTranslation. This keeps the
            // number from being looked up as a resource key, and the type name goes in the value
            // column.
            AddData(addedType.FieldCount.ToString(CultureInfo.CurrentCulture), addedType.TypeName, extraTab, 0, addedType.FieldCount.ToString(CultureInfo.CurrentCulture));
          }

          extraTab--;
        }

        // Check if any items are changed
        if (auditTrailSession.ChangedTypes.Count > 0)
        {
          // Add new line
          AddData(String.Empty, "", 0, 0, "");

          // Modified items
          AddData("ModifiedItems", String.Empty, extraTab, 0, "");
          extraTab++;

          foreach (AuditTrailSessionChangedType changedType in auditTrailSession.ChangedTypes)
          {
            AddData(changedType.FieldCount.ToString(CultureInfo.CurrentCulture), changedType.TypeName, extraTab, 0, changedType.FieldCount.ToString(CultureInfo.CurrentCulture));
          }

          extraTab--;
        }

        // Check if any item are deleted
        if (auditTrailSession.DeletedTypes.Count > 0)
        {
          // Add new line
          AddData(String.Empty, "", 0, 0, "");

          // Deleted items
          AddData("DeletedItems", String.Empty, extraTab, 0, "");
          extraTab++;

          foreach (AuditTrailSessionDeletedType deletedType in auditTrailSession.DeletedTypes)
          {
            AddData(deletedType.FieldCount.ToString(CultureInfo.CurrentCulture), deletedType.TypeName, extraTab, 0, deletedType.FieldCount.ToString(CultureInfo.CurrentCulture));
          }

          extraTab--;
        }
        extraTab--;
      }

      // Substract 1 from the tab to show the details in the audit trail section area.
      _tab--;

      // Return the created list
      return _auditTrailInfo;
    }

    /// <summary>
    /// A class defines method to add data into the list.
    /// </summary>
    /// <param name="value1">A String type values from the list.</param>
    /// <param name="value2">A Boolean type values from the list.</param>
    private static void AddData(string value1, string value2 = "",
                                int value1TabAdds = 0, int value2TabAdds = 0,
                                string anotherTranslation = "", Boolean value2FromResources = false)
    {
      Tuple<string, string> values;

      String v1 = value1;
      String v2 = value2;

      // Determinate the values by using resource file.
      if (_translations && String.IsNullOrEmpty(anotherTranslation) && !String.IsNullOrEmpty(value1))
      {
        // There is no try/catch here. Any key without a resource entry throws while translations
        // are on, so every label key passed in must exist in Reporting.
        v1 = Reporting.ResourceManager.GetObject(value1).ToString();
      }
      else if (_translations && !String.IsNullOrEmpty(anotherTranslation) && !String.IsNullOrEmpty(value1))
      {
        v1 = anotherTranslation;
      }
      else
      {
        v1 = value1;
      }

      if (value2FromResources)
      {
        v2 = Reporting.ResourceManager.GetObject(value2).ToString();
      }

      // The value must not be null, because CompareTo is called on it. Exact "True" and "False"
      // strings are replaced by the pass and fail texts, so a comment or type name with exactly
      // that text is replaced as well.
      if (_translations && value2.CompareTo(Boolean.TrueString) == 0)
      {
        values = new Tuple<String, String>(v1, Reporting.AuditTrailPass);
      }
      else if (_translations && value2.CompareTo(Boolean.FalseString) == 0)
      {
        values = new Tuple<String, String>(v1, Reporting.AuditTrailFail);
      }
      else
      {
        values = new Tuple<String, String>(v1, v2);
      }

      // Determinate the tabs for row
      Tuple<int, int> tabs = new Tuple<int, int>(_tab + value1TabAdds, _tab + _valueTab + value2TabAdds);

      // Set into the dictionary.
      _auditTrailInfo[_auditTrailInfo.Count] = new Tuple<Tuple<String, String>, Tuple<int, int>>(values, tabs);
    }
  }
  #endregion
}
