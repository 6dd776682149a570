/*
 * Builds the run log as an ordered table for the Excel, PDF and XML exports. ProcessSessionInfo
 * clears a static dictionary and fills it through AddData: a section title at key 0, a header
 * entry marked "Title" at key 1, then one entry per execution log sorted by entry time. Initialize
 * must run first because it sets whether labels are translated. The returned dictionary is the
 * same static instance that the next call clears.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.RunLog
{
    internal static class BaseRunLog
    {
        /// <summary>
        /// Keys run 0, 1, 2 in insertion order; Item1 is a label, "Title" or empty, and Item2 holds
        /// the log columns.
        /// </summary>
        private static Dictionary<int, Tuple<string, LogData>> _sessionInfo = new Dictionary<int, Tuple<string, LogData>>();
        private static bool _translations = false;

        public struct LogData
        {
            public string Time, Name, MessageType, Message, Event;
        }

        public static void Initialize(Platform.Domain.Session session, bool translations = true)
        {
            // session is not read; only the translation flag is kept for AddData.
            _translations = translations;

        }

        public static Dictionary<int, Tuple<string, LogData>> ProcessSessionInfo(Platform.Domain.Session session,
            IList<ExecutionLog> runLog, ISessionService platformSessionService)
        {
            _sessionInfo.Clear();
            AddData("RunLog", Reader_Domain.ReportTreeViewLogSectionNode);
            AddData(string.Empty, "", new LogData());
            if (runLog.Count > 0)
            {

                foreach (var log in runLog.OrderBy(o => o.EntryTime))
                {
                    ProtocolStep ps = null;

                    // Logs without a step id keep an empty step name.
                    if (log.StepId != Guid.Empty)
                    {
                        ps = session.GetProtocolStep(log.StepId);
                    }

                    var rule = platformSessionService.GetProtocolRules(session).InstrumentCapability;

                    // Called before TimeStamp, Info and Event are read below.
                    log.FillViewData(session, rule);

                    var logData = new LogData();
                    logData.Time = log.TimeStamp;
                    logData.Name = ps == null ? string.Empty : ps.Name;
                    // The numeric message type is stored as its enum name.
                    logData.MessageType = ((MessageType)log.MessageType).ToString();
                    logData.Message = log.Info;
                    logData.Event = log.Event;

                    AddData(string.Empty, string.Empty, logData);
                }
            }
            return _sessionInfo;
        }
        #region dataProcessing
        private static void AddData(string value1, string anotherTranslation = "", LogData logData = new LogData())
        {
            string translation1;
            if (_translations && string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                translation1 = Reporting.ResourceManager.GetObject(value1).ToString();
            }
            else if (_translations && !string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                translation1 = anotherTranslation;
            }
            else if(string.IsNullOrWhiteSpace(value1) && string.IsNullOrEmpty(logData.Time))
            {
                // An entry with no label and no time becomes the header row. A log whose TimeStamp
                // is empty also lands here and gets the header texts.
                translation1 = "Title";
                logData.Time = _translations ? Reporting.LogEntryTime : "EntryTime";
                logData.Event = _translations ? Reporting.LogEvent : "Event";
                logData.Message = _translations ? Reporting.LogMessage : "Message";
            }
            else
            {
                translation1 = value1;
            }

            // Using Count as the key gives consecutive indexes from 0.
            _sessionInfo[_sessionInfo.Count] = new Tuple<string, LogData>(translation1, logData);
        }
        #endregion

    }
}
