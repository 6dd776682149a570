using System;
using System.Collections.Generic;
using System.Text;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Reporting.General
{
    /// <summary>
    /// This class provides set of methods for general info export.
    /// </summary>
    internal static class BaseGeneral
    {
        /// <summary>
        /// Specifies the format which must be used when the TimeSpan object must be formatted in the string representation with ToString method or with parsing from string.
        /// </summary>
        private const string TIMESPANPARSE = @"hh\:mm\:ss";

        /// <summary>
        /// This variable stores currently used number of tabs before General category item name.
        /// </summary>
        private static int _tab;

        /// <summary>
        ///  This variable stores number of tabs from actually used tabs number which should be added before general category item value.
        /// </summary>
        private static int _valueTab;

        /// <summary>
        /// This variable stores if the all names of general category items will be translated and saved to general information list.
        /// </summary>
        private static bool _translations;


        #region Public methods.

        /// <summary>
        /// Sets the default values for export class.
        /// </summary>
        /// <param name="translations">Indicates if all used data or set of data should be translated.</param>
        /// <param name="tabSize">Size of the tab in general category.</param>
        public static void Initialize(bool translations = true, int tabSize = 3)
        {
            // Static state shared by every export, so each export must call Initialize before
            // ProcessGeneralInfo; the last call's settings apply to all later rows.
            _translations = translations;
            // Every value column sits this many tabs to the right of its name; with the default 3,
            // an item at tab 1 gets its value at tab 4.
            _valueTab = tabSize;
        }

        /// <summary>
        /// This methods processes the general category elements and fill _generalInfo with general category data.
        /// </summary>
        /// <param name="uiData">This structure contains all messages general category.</param>
        /// <returns>Sorted dictionary of general category data with defined tabs count before each data.</returns>
        public static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> ProcessGeneralInfo(ReportExportUiData uiData)
        {
            // The same dictionary instance is returned on every call, so clearing it here also
            // empties any result a caller kept from an earlier call.
            _generalInfo.Clear();
            // Reset in case an earlier run threw between an increment and its matching decrement.
            _tab = 0;
            StringBuilder softwareVersion = new StringBuilder();

            // General information header.
            AddData("GeneralInformation", "");

            // Added first tab before software version and OptICal response compensation information and set functional tab value to 1. 
            AddData(string.Empty, "");
            // Items added after this get a name indent of 1 until the matching decrement below;
            // each increment must be paired or later rows shift right.
            _tab++;

            // Software version.
            softwareVersion.Append(uiData.ApplicationName);
            // Gives a string such as "App RE, ver. 1.2" from the name, the edition label and the
            // version.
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
            softwareVersion.Append(uiData.ApplicationVersion);

            AddData("SoftwareVersion", softwareVersion.ToString());

            // Optical response compensation.
            string optCompansationAsString = string.Empty;
            if (ExportHelper.OpticalResponseCompensation)
            {
                // XML output keeps the fixed English words so that files read the same whatever
                // the session language.
                optCompansationAsString = _translations ? Reporting.True : "True";
            }
            else
            {
                optCompansationAsString = (_translations ? Reporting.False : "False");
            }

            AddData("OpticalResponseCompensation", optCompansationAsString);

            // Functional tab value is restored to 0.
            _tab--;
            
            // If laboratory name, address, phone number or email are not empty, laboratory information should be added.
            if (!string.IsNullOrEmpty(ExportHelper.LaboratoryAddress) || !string.IsNullOrEmpty(ExportHelper.LaboratoryEmail) || !string.IsNullOrEmpty(ExportHelper.LaboratoryName) || !string.IsNullOrEmpty(ExportHelper.LaboratoryPhoneNumber))
            {
                // Laboratory information header surrounded by empty rows; functional tab value is not used.
                AddData(string.Empty, string.Empty);
                // This key and the other item names must exist in the Reporting resources when
                // translating, since a missing key makes GetObject return null and ToString then
                // throws.
                AddData("LaboratoryInformation", string.Empty);
                AddData(string.Empty, string.Empty);

                // Added first tab before all laboratory data and set functional tab value to 1. 
                _tab++;
                // Each laboratory field is written only when set, so the block can hold one to
                // four rows, always in the order name, address, phone, e-mail.
                if (!string.IsNullOrEmpty(ExportHelper.LaboratoryName))
                {
                    AddData("LaboratoryName", ExportHelper.LaboratoryName);
                }

                if (!string.IsNullOrEmpty(ExportHelper.LaboratoryAddress))
                {
                    AddData("LaboratoryAddress", ExportHelper.LaboratoryAddress);
                }

                if (!string.IsNullOrEmpty(ExportHelper.LaboratoryPhoneNumber))
                {
                    AddData("LaboratoryPhone", ExportHelper.LaboratoryPhoneNumber);
                }

                if (!string.IsNullOrEmpty(ExportHelper.LaboratoryEmail))
                {
                    AddData("LaboratoryEmail", ExportHelper.LaboratoryEmail);
                }
                
                // Functional tab value is restored to 0.
                _tab--; 
            }

            // Keys run from 0 in insertion order, which is the order the rows are printed.
            return _generalInfo;
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Adds general category element with specified values to _generalInfo dictionary.
        /// </summary>
        /// <param name="value1">Value which must be placed in the left column.</param>
        /// <param name="value2">Value which must be placed in the right column.</param>
        /// <param name="value1TabAdds">Extra tabs which should be added for value1.</param>
        /// <param name="value2TabAdds">Extra tabs which should be added for value2.</param>
        /// <param name="anotherTranslation">String to be used of translated into the left column.</param>
        private static void AddData(string value1, string value2 = "", int value1TabAdds = 0, int value2TabAdds = 0, string anotherTranslation = "")
        {
            Tuple<string, string> generalCategoryItem;
            string value1Translation = value1;

            // Translation to the language set in the session if translation to resource language should be perfomed and anotherTranslation is not specified.
            if (_translations && string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                // value1 is used as a resource key, not as display text; an empty value1 stays
                // empty and gives a blank spacer row.
                value1Translation = Reporting.ResourceManager.GetObject(value1).ToString();
            }
            else if (_translations && !string.IsNullOrEmpty(anotherTranslation) && !string.IsNullOrEmpty(value1))
            {
                // anotherTranslation replaces the resource lookup only when translation is on;
                // with translation off value1 is kept as given.
                value1Translation = anotherTranslation;
            }
            else
            {
                value1Translation = value1;
            }

            generalCategoryItem = new Tuple<string, string>(value1Translation, value2);

            // Making and adding tabs for value1 and value2.
            Tuple<int, int> tabs = new Tuple<int, int>(_tab + value1TabAdds, _tab + _valueTab + value2TabAdds);

            // Keys equal the current count, so entries stay contiguous from 0; Convert.ToUInt16
            // throws OverflowException past 65535 entries.
            _generalInfo[Convert.ToUInt16(_generalInfo.Count)] = new Tuple<Tuple<string, string>, Tuple<int, int>>(generalCategoryItem, tabs);
        }

        /// <summary>
        /// This storage contains general category data and count tabs which should be used before string value printing.
        /// </summary>
        private static Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> _generalInfo = new Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>>();

        #endregion
    }
}
