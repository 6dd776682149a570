using C1.C1Preview;
using C1.WPF.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Instrument
{
  using Session = Brimerel.MIP.Platform.Domain.Session;

  #region Inner Classes
  /// <summary>
  /// This class defines the methods for reporting Instrument Information.
  /// </summary>
  internal class BaseInstrumentInfo
  {
    #region Constants

    /// <summary>
    /// DateTime parse specification.
    /// </summary>
    private const String TIMESPANPARSE = "hh\\:mm\\:ss";

    #endregion

    #region Methods

    #region Public

    /// <summary>
    /// An initialize method to overwrite the 
    /// default setting for the tab text.
    /// </summary>
    /// <param name="session">Session.</param>
    /// <param name="translations">Translations.</param>
    /// <param name="tabSize">TabSize.</param>
    public static void Initialize(Session session, bool translations = true, int tabSize = 3)
    {
      // The session argument is not read here. Both settings stay in static fields and apply to
      // every later AddData call until Initialize runs again, so each export sets them before
      // building its rows.
      _translations = translations; _valueTab = tabSize;
    }
    #endregion Public

    #region Private

    /// <summary>
    /// A static class method that creates a list with the instrument configuration
    /// </summary>
    /// <param name="session">A session object type</param>
    /// <returns>A list which contains the instrument configuration</returns>
    public static Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> ProcessInstrumentInfo(Session session)
    {
      // The rows go into one shared static dictionary that is cleared on each run. The returned
      // reference is that same dictionary, so a second call overwrites rows a caller may still
      // hold, and two calls running at once would mix their rows.
      StringBuilder stringBuilder = new StringBuilder();

      // Clear the list and initialize the variables
      _generalInfo.Clear(); _tab = 0; Int32 extraTab = 0; Boolean addedTopModule = false; Boolean addedBottomModule = false;

      // Add the section label
      AddData("InstrumentInformation", String.Empty, 0, 0, Reader_Domain.ReportTreeViewIntrumentSectionNode);

      // Add new line
      AddData(String.Empty, "", 0, 0, "");
      // Every row added after this point is indented one level. The label row and the blank row
      // before it stay at level zero.
      _tab++;

      // Add the instrument name, Product version & the serial number
      AddData("Name", session.Instrument.InstrumentType.Name, extraTab, 0, "");

      // Build the formatted product version
      stringBuilder.Clear(); stringBuilder.Append(session.Instrument.MajorVersion); stringBuilder.Append(".");

      // Some products use the minor version without leading zeros
      if (session.Instrument.InstrumentType.ProductId == 392 || session.Instrument.InstrumentType.ProductId == 374)
      {
        // No zero padding for these products: minor 5 with build 0 gives "2.5", and minor 5 with
        // build 12 gives "2.5.12".
        stringBuilder.Append(session.Instrument.MinorVersion.ToString());

        // No trailing '.' and build number for build 0
        if (session.Instrument.Build != 0)
        {
          stringBuilder.Append(".");
          stringBuilder.Append(session.Instrument.Build);
        }
      }
      else
      {
        // Minor is padded to two digits and the build is always appended: major 2, minor 5, build
        // 0 gives "2.05.0".
        stringBuilder.Append(session.Instrument.MinorVersion.ToString("D2"));
        stringBuilder.Append(".");
        stringBuilder.Append(session.Instrument.Build);
      }

      // Add the version to the list
      AddData("ESWVersion", stringBuilder.ToString(), 0, 0, "");

      // Check whether instrument temperature is available and add to list
      if (session.Instrument.IncubatorSetTemperature != 0 && session.Instrument.IncubatorSetTemperature != Int32.MinValue)
      {
        // The setting is stored in tenths of a degree: 370 prints as "37.00 °C". Zero and
        // Int32.MinValue both mean there is no setting, so no row is written.
        AddData("InstrumentSetTemperature", String.Format("{0} °C", (session.Instrument.IncubatorSetTemperature / 10.0).ToString("F2")), 0, 0, "");
      }

      ExtraInstrumentSettings extraInstrumentSettings = session.Instrument.GetExtraSettings();

      // Check whether the gas control module is installed for this product and add to list
      if (session.Instrument.InstrumentType.ProductId == 3020 && extraInstrumentSettings.IsGasControlModuleInstalled)
      {
        // Int32.MinValue marks an unset level. The value is stored in tenths of a percent, so 50
        // prints as "5.00 %".
        if (extraInstrumentSettings.GasControlOxygenLevel != Int32.MinValue)
        {
          AddData("InstrumentTargetO2", String.Format("{0} %", (extraInstrumentSettings.GasControlOxygenLevel / 10.0).ToString("F2")), 0, 0, "");
        }

        if (extraInstrumentSettings.GasControlCarbonDioxideLevel != Int32.MinValue)
        {
          AddData("InstrumentTargetCO2", String.Format("{0} %", (extraInstrumentSettings.GasControlCarbonDioxideLevel / 10.0).ToString("F2")), 0, 0, "");
        }
      }

      // Add the instrument serial number to the list
      AddData("InstrumentSerialNumber", session.Instrument.SerialNumber, extraTab, 0, "");

      // check if protocol is empty
      if (!string.IsNullOrWhiteSpace(session.Instrument.CommProtocol))
      {
        //xml doc load string with all contents
        var ethernetConverterNumbers = new XmlDocument();
        // With no resolver, external entities and DTDs named in the protocol string are not
        // fetched. LoadXml throws if the string is not well-formed XML, and that stops the whole
        // report.
        ethernetConverterNumbers.XmlResolver = null;
        ethernetConverterNumbers.LoadXml(session.Instrument.CommProtocol);
        // Only the first child node of the document is read. If it has no attributes, no converter
        // rows are added.
        var node = ethernetConverterNumbers.ChildNodes[0];

        //read attributes of xml node
        foreach (XmlAttribute attribute in node.Attributes)
        {
          switch (attribute.Name)
          {
            // Add serial number to list
            case "converterSerial":
              AddData("EthernetConverterSerialNumber", attribute.Value, extraTab, 0, "");
              break;
            // Add firmware version to list
            case "converterVersion":
              AddData("EthernetConverterFirmwareVersion", attribute.Value, extraTab, 0, "");
              break;
          }
        }
      }

      // Add new line
      AddData(String.Empty, "", 0, 0, "");

      // Add the instrument modules
      AddData("InstrumentModules", "", 0, 0, "");

      // Add new line
      AddData(String.Empty, "", 0, 0, "");
      // Module rows are indented one level deeper than the general instrument rows. This is undone
      // after the product-specific rows.
      extraTab++;

      // Add the modules to the list
      foreach (InstrumentModule module in session.Instrument.InstrumentModules.OrderByDescending(x => x.MeasurementMethods))
      {
        // Filters are written before each module's own rows. This happens whatever the measurement
        // method is and whether the module has a serial number.
        WriteFilters(extraTab, module);
        MeasurementMethods measurementMethod = module.MeasurementMethods;

        // Check if the measurement method is not none and the serial number is not empty
        if (measurementMethod.ToString().CompareTo("None") != 0 && !String.IsNullOrEmpty(module.SerialNumber))
        {
          // Check if the plate carrier is null
          if (module.PlateCarrier != null)
          {
            // Add plate carrier name and type
            AddData("PlateCarrierName", module.PlateCarrier.Name, extraTab, 0, "");
            AddData("PlateCarrierType", module.PlateCarrier.Type.ToString(), extraTab, 0, "");
          }
          else
          {
            // Add the module name and the serial number
            AddData("ModuleName", module.GetModuleDisplayName(false, session.Instrument.InstrumentType.ProductId), extraTab, 0, "");
            AddData("ModuleSerialNumber", module.SerialNumber, extraTab, 0, "");
          }

          // Check if the module description is not empty
          if (!String.IsNullOrEmpty(module.Description))
          {
            // Add the module description
            AddData("ModuleDescription", module.Description, extraTab, 0, "");
          }

          // Add the serial number of the submodules
          foreach (InstrumentModule subModule in module.InstrumentModules)
          {
            // Add new line
            AddData(String.Empty, "", 0, 0, "");

            // Add the module name and the serial number
            AddData("ModuleName", subModule.GetModuleDisplayName(false, session.Instrument.InstrumentType.ProductId), extraTab, 0, "");
            AddData("ModuleSerialNumber", subModule.SerialNumber, extraTab, 0, "");
          }
        }
        else
        {
          // Only modules without a method or without a serial number reach this point. The Top and
          // Bottom Optics flags are set only from these modules, and a module matching both counts
          // only as top.
          if (IsTopOpticsModuleMeasurement(module.MeasurementMethods))
          {
            addedTopModule = true;
          }
          else if (IsBottomOpticsModuleMeasurement(module.MeasurementMethods))
          {
            addedBottomModule = true;
          }

          // Check if the module type is a measurement module and the plate adapter is not empty
          if (module.InstrumentModuleType == InstrumentModuleType.MeasurementModule && module.PlateAdapter != null)
          {
            // Add the plate adapter name and number
            AddData("PlateAdapterName", module.PlateAdapter.Name, extraTab, 0, "");
            AddData("PlateAdapterNumber", module.PlateAdapter.Number.ToString(), extraTab, 0, "");

            // Add new line
            AddData(String.Empty, "", 0, 0, "");
          }
        }
      }

      // Add the information whether this instrument contain a fluidics module or not to the report
      AddData(InstrumentModuleType.FluidicsModule.ToString(),
        (session.Instrument.InstrumentModules.FirstOrDefault(x => x.InstrumentModuleType == InstrumentModuleType.FluidicsModule) != null ? "Yes" : "No"), extraTab, 0, "");

      // Special condition for a single product
      if (session.Instrument.InstrumentType.ProductId == 3020)
      {
        // Add the information whether this instrument contain a spectro module or not to the report
        AddData(InstrumentModuleType.SpectroModule.ToString(),
          (session.Instrument.InstrumentModules.FirstOrDefault(x => x.InstrumentModuleType == InstrumentModuleType.SpectroModule) != null ? "Yes" : "No"), extraTab, 0, "");
      }

      // These products get no optics or dispenser rows. Products 374 and 392 get the dispenser row
      // but not the optics rows.
      if (session.Instrument.InstrumentType.ProductId != 357 &&
          session.Instrument.InstrumentType.ProductId != 1510 &&
          session.Instrument.InstrumentType.ProductId != 1540 &&
          session.Instrument.InstrumentType.ProductId != 1530)
      {

        // Special condition for some products
        if (session.Instrument.InstrumentType.ProductId != 374 &&
            session.Instrument.InstrumentType.ProductId != 392)
        {
          // Add the information whether this instrument contain a top optics module or not to the report
          AddData("TopOptics", (addedTopModule ? "Yes" : "No"), extraTab, 0, "");

          // Add the information whether this instrument contain a bottom optics module or not to the report
          AddData("BottomOptics", (addedBottomModule ? "Yes" : "No"), extraTab, 0, "");
        }

        // Add the information whether this instrument contain a dispenser or not to the report
        List<InstrumentModule> dispensers = session.Instrument.InstrumentModules.Where(x => x.InstrumentModuleType == InstrumentModuleType.Dispenser).OrderBy(x => x.Dispenser).ToList();

        if (dispensers.Count > 0)
        {
          foreach (var dispenser in dispensers)
          {
            // This text is fetched from the resources even when translations are off. It is passed
            // as anotherTranslation, so it appears only when translations are on; otherwise the
            // row key is the raw "Dispenser".
            var instrumentLine = Reporting.ResourceManager.GetString(InstrumentModuleType.Dispenser.ToString());
            if (dispenser.Dispenser.HasValue)
            {
              // A numbered dispenser is shown as, for example, "Dispenser 2". Dispensers with no
              // number keep the plain resource text, and null numbers sort first.
              instrumentLine = String.Format("{0} {1}", instrumentLine, dispenser.Dispenser.Value);
            }

            AddData(InstrumentModuleType.Dispenser.ToString(), "Yes", extraTab, 0, instrumentLine);
          }
        }
        else
        {
          AddData(InstrumentModuleType.Dispenser.ToString(), "No", extraTab, 0, "");
        }
      }

      // Special condition for some products
      if (session.Instrument.InstrumentType.ProductId == 1510 ||
          session.Instrument.InstrumentType.ProductId == 1540 ||
          session.Instrument.InstrumentType.ProductId == 1530)
      {
        // Add the information whether this instrument contain a dual scan dichroic optics module or not to the report
        AddData(InstrumentModuleType.DualScanDichroicsModule.ToString(),
          (session.Instrument.InstrumentModules.FirstOrDefault(x => x.InstrumentModuleType == InstrumentModuleType.DualScanDichroicsModule) != null ? "Yes" : "No"), extraTab, 0, "");
      }

      // This restores the module indent from before the module loop.
      extraTab--;

      // Substract 1 from the tab to show the details in the instrument section area.
      _tab--;

      // Return the created list
      return _generalInfo;
    }

    private static void WriteFilters(int extraTab, InstrumentModule module)
    {
      // Filter is stored in FilterPair
      if (module.FilterPairContainers.Count > 0)
      {
        // Excitation and emission pairs come first, ordered by excitation position and then
        // emission position. Pairs with excitation 0 (luminometric) follow in a second pass.
        foreach (FilterPair pair in module.FilterPairContainers.First().FilterPairs.Where(x => x.ExcitationPosition != 0).OrderBy(x => x.ExcitationPosition).ThenBy(x => x.EmissionPosition))
        {
          WriteFilterPair(extraTab, pair);
        }

        foreach (FilterPair pair in module.FilterPairContainers.First().FilterPairs.Where(x => x.ExcitationPosition == 0).OrderBy(x => x.ExcitationPosition).ThenBy(x => x.EmissionPosition))
        {
          WriteFilterPair(extraTab, pair);
        }
      }
      else if (module.FilterContainers.Count > 0)
      {
        // Only the first filter container is listed, ordered by position.
        WriteFilter(extraTab, module.FilterContainers.First().Filters.OrderBy(x => x.Position).ToList());
      }
    }

    private static void WriteFilter(int extraTab, List<Filter> filters)
    {
      foreach (Filter filter in filters)
      {
        // Add the filter name, position, wavelength and installation date to the list
        AddData("Filter", "", 0, 0, "");
        AddData("Name", filter.Name, extraTab, 0, "");
        AddData("Position", filter.Position.ToString(), extraTab, 0, "");
	      AddData("Wavelength", filter.Wavelength.ToString(), extraTab, 0, "");
	      AddData("Bandwidth", filter.Bandwidth.ToString(), extraTab, 0, "");
        AddData("InstallationDate", filter.InstallationDate.ToString("G"), extraTab, 0, "");

        // Add new line
        AddData(String.Empty, "", 0, 0, "");
      }
    }

    private static void WriteFilterPair(int extraTab, FilterPair pair)
    {
      // Excitation 0 marks a luminometric filter. It shows its emission values under the plain
      // Position and Wavelength keys.
      if (pair.ExcitationPosition != 0)
      {
        AddData("FilterPair", "", 0, 0, "");
        AddData("ExcitationPosition", pair.ExcitationPosition.ToString(), extraTab, 0, "");
        AddData("ExcitationWavelength", pair.ExcitationWavelength.ToString(), extraTab, 0, "");
        AddData("EmissionPosition", pair.EmissionPosition.ToString(), extraTab, 0, "");
        AddData("EmissionWavelength", pair.EmissionWavelength.ToString(), extraTab, 0, "");
      }
      else
      {
        AddData("LuminometricFilter", "", 0, 0, "");
        AddData("Position", pair.EmissionPosition.ToString(), extraTab, 0, "");
        AddData("Wavelength", pair.EmissionWavelength.ToString(), extraTab, 0, "");
      }

      // The same check again picks the trailing rows: two scaling factors and a validation date
      // for pairs, and one factor and an installation date otherwise.
      if (pair.ExcitationPosition != 0)
      {
        AddData("ScalingFactorNormal", pair.ScalingFactorNormal.ToString(), extraTab, 0, "");
        AddData("ScalingFactorSmall", pair.ScalingFactorSmall.ToString(), extraTab, 0, "");
        AddData("ValidationDateTime", pair.InstallationDate.ToString("G"), extraTab, 0, "");
      }
      else
      {
        AddData("ScalingFactor", pair.ScalingFactorNormal.ToString(), extraTab, 0, "");
        AddData("InstallationDate", pair.InstallationDate.ToString("G"), extraTab, 0, "");
      }

      // Add new line
      AddData(String.Empty, "", 0, 0, "");
    }

    /// <summary>
    /// A class defines method to add data into the list.
    /// </summary>
    /// <param name="value1">A String type values from the list.</param>
    /// <param name="value2">A Boolean type values from the list.</param>
    private static void AddData(string value1, string value2 = "",
                                int value1TabAdds = 0, int value2TabAdds = 0, string anotherTranslation = "")
    {
      Tuple<string, string> values;

      String v1 = value1;
      String v2 = value2;

      // Determinate the values by using resource file.
      if (_translations && String.IsNullOrEmpty(anotherTranslation) && !String.IsNullOrEmpty(value1))
      {
        try
        {
          // A key with no resource entry makes GetObject return null. The ToString call then
          // throws, the catch swallows it, and the raw key is kept as the label.
          v1 = Reporting.ResourceManager.GetObject(value1).ToString();
        }
        catch { /* Fake key, try to use real key. */ }
      }
      else if (_translations && !String.IsNullOrEmpty(anotherTranslation) && !String.IsNullOrEmpty(value1))
      {
        v1 = anotherTranslation;
      }
      else
      {
        v1 = value1;
      }

      // Only exact "Yes" and "No" values are translated to the resource true and false texts. Any
      // other value is shown as given.
      if (!String.IsNullOrEmpty(value2) && _translations)
      {
        if (value2.CompareTo("Yes") == 0)
        {
          v2 = Reporting.True;
        }
        else if (value2.CompareTo("No") == 0)
        {
          v2 = Reporting.False;
        }
      }

      values = new Tuple<String, String>(v1, v2);

      // Determinate the tabs for row
      Tuple<int, int> tabs = new Tuple<int, int>(_tab + value1TabAdds, _tab + _valueTab + value2TabAdds);

      // Set into the dictionary.
      _generalInfo[Convert.ToUInt16(_generalInfo.Count)] = new Tuple<Tuple<String, String>, Tuple<int, int>>(values, tabs);
    }

    /// <summary>
    /// True if any one of the three top-reading flags is set in the combined method value. An empty
    /// value returns false.
    /// </summary>
    private static Boolean IsTopOpticsModuleMeasurement(MeasurementMethods method)
    {
      bool isEnzymeLabel = method.HasFlag(MeasurementMethods.FluorescenceIntensityTop);
      bool isAbsoLabel = method.HasFlag(MeasurementMethods.ABSTop);
      bool isAlphaLabel = method.HasFlag(MeasurementMethods.AlphaTop);

      if (isEnzymeLabel || isAbsoLabel || isAlphaLabel)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    private static Boolean IsBottomOpticsModuleMeasurement(MeasurementMethods method)
    {
      bool isEnzymeLabel = method.HasFlag(MeasurementMethods.FluorescenceIntensityBottom);
      bool isAbsoLabel = method.HasFlag(MeasurementMethods.ABSUltraBottom);
      bool isAlphaLabel = method.HasFlag(MeasurementMethods.AlphaBottom);

      if (isEnzymeLabel || isAbsoLabel || isAlphaLabel)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    #endregion
    #endregion Private
    #region Variables
    /// <summary>
    /// Instrument information list.
    /// </summary>
    private static Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> _generalInfo =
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
    #endregion Variables
  }
  #endregion

  /// <summary>
  /// This class defines the methods for exporting Instruments Information.
  /// </summary>
  internal static class ExportInstrumentInfo
  {
    #region Methods
    public static void CreateSessionExport(Session session, XLSheet sheet, int row = 0)
    {
      // Process the Instrument Information
      BaseInstrumentInfo.Initialize(session, true);
      // Translations are on for Excel. The tab size defaults to 3, so values are indented three
      // levels past their key.
      Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> generalInfo = BaseInstrumentInfo.ProcessInstrumentInfo(session);

      // Call to General Excel Export
      ExportHelper.GeneralExcelExport(sheet, ref row, generalInfo, false);

      // Autosize to fit the text
      ExportHelper.AutoSizeColumns(sheet, null);
    }

    public static void CreateInstrumentExport(Session session, C1PrintDocument doc)
    {
      // Process the Instrument Information.
      BaseInstrumentInfo.Initialize(session, true);
      Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> generalInfo = BaseInstrumentInfo.ProcessInstrumentInfo(session);

      // Call to General PDF Export
      ExportHelper.GeneralPdfExport(doc, 1, generalInfo, false, true);
    }

    public static void CreateSessionExport(Session session, XmlWriter writer)
    {
      // Process the Instrument Information.
      BaseInstrumentInfo.Initialize(session, false);
      Dictionary<int, Tuple<Tuple<String, String>, Tuple<int, int>>> generalInfo = BaseInstrumentInfo.ProcessInstrumentInfo(session);

      // Call to General XML Export
      ExportHelper.GeneralXmlExport(writer, 0, generalInfo);
    }

    #endregion Methods
  }
}
