/*
 * Collects the session summary as an ordered table of label, value and two indent levels for the
 * session exports. Initialize stores the translation flag, value indent and description wrap
 * length in static fields. ProcessSessionInfo then clears the shared dictionary and adds, through
 * AddData, a section title, a blank row, then the name, description, software version, execution
 * time if any, and user. AddData translates each resource key when translations are on and takes
 * indents from the current _tab level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using System.Text.RegularExpressions;

namespace Brimerel.MIP.Reader.Reporting.Session
{
    internal static class BaseSession
    {
        private static int _descriptionWrapLength = 80;
        /// <summary>
        /// Keys run from 0 in insertion order, and the same instance is returned and cleared on
        /// every call.
        /// </summary>
        private static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> _sessionInfo = new Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>>();
        private const string TIMESPANPARSE = "hh\\:mm\\:ss";
        private static int _tab = 0;
        /// <summary>
        /// Extra indent of values over their labels, set by Initialize.
        /// </summary>
        private static int _valueTab = 0;
        private static bool _translations = false;

        /// <summary>
        /// session is not read; the settings persist in static fields until the next call.
        /// </summary>
        public static void Initialize(Platform.Domain.Session session, bool translations = true, int tabSize = 3, int descriptionWrapLength = 80)
        {
            _translations = translations;
            _valueTab = tabSize;
            _descriptionWrapLength = descriptionWrapLength;
        }

        //Returns a dictionary of Tuples of Tuples, tuple1: title\value, tuple2: text tab, value
        public static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> ProcessSessionInfo(Platform.Domain.Session session, ReportExportUiData uiData)
        {
            _sessionInfo.Clear();
            _tab = 0;
            var softwareVersion = new StringBuilder();

            AddData("SessionInformation", string.Empty, 0, 0, Reader_Domain.ReportTreeViewSessionSectionNode);
            AddData(string.Empty, "", 0, 0, "");
            // Fields sit one level below the title: with tab size 3 each field gets label indent 1
            // and value indent 4, while the title gets 0 and 3.
            _tab++;
            AddData("SessionName", session.Name);
            // A null description is stored as null; otherwise text reaching the wrap length is
            // replaced by its wrapped form.
            if (session.Description == null)
            {
                AddData("SessionDescription", session.Description);
            }
            else
            {
                var wrappedText = ExportHelper.TruncateWithBreaks(session.Description, _descriptionWrapLength);
                if (session.Description.Length < _descriptionWrapLength)
                {
                    AddData("SessionDescription", session.Description);
                }
                else
                {
                    AddData("SessionDescription", wrappedText);
                }
            }

            // Strips digits, dots and commas, then collapses double spaces once, so "Reader 2.1
            // Pro" becomes "Reader Pro".
            string applicationName = Regex.Replace(uiData.ApplicationName, "[0-9.,]", string.Empty).Replace("  ", " ");
            softwareVersion.Append(applicationName);
            softwareVersion.Append(" ");
            if (ExportHelper.IsDde)
            {
                softwareVersion.Append(Reporting.ApplicationVersionDDE);
            }
            else
            {
                softwareVersion.Append(Reporting.ApplicationVersionRE);
            }
            softwareVersion.Append(", ver. ");
            // N/A remains only when the session was executed but stores no version; a session
            // never run shows the running application's version.
            var appVersion = "N/A";
            if (session.ExecutionStart.HasValue)  // Check if sesion was run, if so use the session ReportVersion properties
            {
                if (!string.IsNullOrWhiteSpace(session.Version)) // If sesion version is not empthy use that...
                {
                    appVersion = session.Version;
                }
            }
            else
            {
                appVersion = uiData.ApplicationVersion;  // If sesion version is empthy us the appsetting version
            }
            softwareVersion.Append(appVersion);
            AddData("SoftwareVersion", softwareVersion.ToString());
            if (session.ExecutionStart.HasValue)
            {
                // Converted to local time and formatted with the current culture's general date
                // and long time pattern.
                AddData("SessionExecutedTime", session.ExecutionStart.Value.ToLocalTime().ToString("G"));
            }

            AddData("SessionUser", session.User.Name);
            // Returns the indent level to 0.
            _tab--;

            return _sessionInfo;
        }
        #region dataProcessing
        private static void AddData(string value1, string value2 = "", int value1TabAdds = 0, int value2TabAdds = 0, string anotherTranslation = "")
        {
            string translation1;
            if (_translations && string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                // Looks the key up in the report resources; with translations off the key itself
                // is kept.
                translation1 = Reporting.ResourceManager.GetObject(value1).ToString();
            }
            else if (_translations && !string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                translation1 = anotherTranslation;
            }
            else
            {
                translation1 = value1;
            }

            var entry1Tuple = new Tuple<string, string>(translation1, value2);
            var tabs = new Tuple<int, int>(_tab + value1TabAdds, _tab + _valueTab + value2TabAdds);
            // The current count, passed through Convert.ToUInt16, becomes the next consecutive
            // key.
            _sessionInfo[Convert.ToUInt16(_sessionInfo.Count)] = new Tuple<Tuple<string, string>, Tuple<int, int>>(entry1Tuple, tabs);
        }
        #endregion

    }
}
