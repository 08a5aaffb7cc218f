/*
 * Keeps the scope's user settings in an XML-backed DataSet that is loaded once per process through
 * the lazily created Instance singleton and written back in full after each accepted change.
 * Loading reads a schema and the per-user file from the application data folder, copies the file
 * from the installed one beside the assembly when it is missing or unreadable, then checks table,
 * row and item counts against two fixed arrays. Each getter finds a table by name, a row (row 0,
 * or a row matched by channel and probe) and a column by caption, then parses the cell through
 * typed GetValue overloads that keep the caller's preset default on empty or unparseable text.
 * Each setter reads the current value first and, only when it differs, writes through SetValue and
 * saves the whole file, raising the save event.
 */
namespace Dortatro.Scope.Common.Library
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Data;
    using System.Windows.Forms;
    using Dortatro.Scope.Common.Library.Interfaces;


    // A singleton class
    // Configuration includes:
    //      configurable unit settings like voltage (volts per division)
    //      configurable display settings like how many units to display per any given view (the grid)
    //      measurements may be added as time goes on...
    //
    //      user's last location of cursor Y window (location not visible on screen)
    //      user's last location of engine Cylinders window (location not visible on screen)
    //      user's last location of viewing and gathering settings window (location not visible on screen)
    public class ScopeConfiguration : IScopeConfiguration
    {
        #region Constant
        #region Module config file
        /// <summary>
        /// File name shared by the per-user working copy under the application data folder and the
        /// installed copy beside the assembly; the same name with an .xsd extension beside the
        /// assembly supplies the schema.
        /// </summary>
        private const string MODULE_CONFIG_FILE = "Scope.config";
        #endregion
        #region number of channel on LSPI unit
        const int CHANNEL_COUNT = 4;
        #endregion
        #region number of trace probe on DAQM2 unit
        const int TRACE_PROBE_COUNT = 4;
        #endregion
        #region Config File Version
        //It's a pain in the backend to do automatic code generation (xsd.exe) with this file because 
        //most of it's members are const (can't be changed) without some heavy manual editing 
        //of of the auto-generated code. 
        //
        //We are manually versioning this file so that actual versions can be compared to a code 
        //value.
        //
        //NOTE:  Changes to XML file involving data or Column additions must be communicated and coordinated 
        //with design and/or software team members.  A review meeting might not be a bad idea.
        //
        //NOTE:  Since our config file is a 'Data' version of the scope, our schema assumes one
        //       file with 2+ un-named tables and items with columns.  If we could alter our code
        //       generation then each member would have an opertunity for a friendly Name value.
        private const string CONFIG_VERSION = "1.1";
        #endregion
        #region Save Directory
        /// <summary>
        /// Placeholder prefix a stored save directory may begin with; GetSaveDirectory replaces
        /// everything up to its last '@' with the user's Personal (documents) folder.
        /// </summary>
        private const string MY_DOCUMENTS = "@My Documents@";
        #endregion
        #region Vacuum Units
        private const string VACUUM_INHG = "inHg";
        private const string VACUUM_KPA = "kPa";
        private const string VACUUM_MMHG = "mmHg";
        #endregion
        #region Pressure Units
        private const string PRESSURE_BAR = "bar";
        private const string PRESSURE_KGCM2 = "kgcm2";
        private const string PRESSURE_KPA = "kPa";
        private const string PRESSURE_PSI = "psi";
        #endregion
        #region Temperature Units
        private const string TEMPERATURE_DEGC = "degC";
        private const string TEMPERATURE_DEGF = "degF";
        #endregion
        #region Tables
        #region Save Directory
        private const string TABLE_SAVEDIRECTORY = "savedirectory";
        #endregion
        #region Display
        private const string TABLE_DISPLAY = "display";
        #endregion
        #region Layout
        private const string TABLE_LAYOUT = "layout";
        #endregion
        #region Display Units
        private const string TABLE_DISPLAYUNITS = "displayunits";
        #endregion
        #region Units
        private const string TABLE_UNITS = "units";
        #endregion
        #region Snapshot
        private const string TABLE_SNAPSHOT = "snapshot";
        #endregion
        #region RPM String Location
        private const string TABLE_RPMSTRINGLOCATION = "rpmStringLocation";
        #endregion
        #region User manual
        private const string TABLE_USERMANUAL = "usermanual";
        #endregion
        #region Help File
        private const string TABLE_HELPFILE = "helpfile";
        #endregion
        #region User manaual named destination
        private const string TABLE_USERMANUALNAMEDDESTINATION = "usermanualnameddestination";
        #endregion
        #region Cursor Form
        /// <summary>
        /// Table names are compared case-sensitively, so these mixed-case form table names must
        /// match the names in the schema exactly.
        /// </summary>
        private const string TABLE_CURSORFORM = "CursorForm";
        #endregion
        #region Cylinder Form
        private const string TABLE_CYLINDERFORM = "CylinderForm";
        #endregion
        #region Description Form
        private const string TABLE_DESCRIPTIONFORM = "DescriptionForm";
        #endregion
        #region File Form
        private const string TABLE_FILEFORM = "FileForm";
        #endregion
        #region FiringOrder Form
        private const string TABLE_FIRINGORDEFORM = "FiringOrderForm";
        #endregion
        #region Preference Form
        private const string TABLE_PREFERENCEFORM = "PreferenceForm";
        #endregion
        #region Setup Form
        private const string TABLE_SETUPFORM = "SetupForm";
        #endregion
        #region Sweepform
        private const string TABLE_SWEEPFORM = "SweepForm";
        #endregion
        #region ManualThreshold Form
        private const string TABLE_MANUALTHRESHOLDFORM = "ManualThresholdForm";
        #endregion
        #region Trace Form
        private const string TABLE_TRACEFORM = "TraceForm";
        #endregion
        #region Trace Probe Form
        private const string TABLE_TRACEPROBEFORM = "TraceProbeForm";
        #endregion
        #region Trace Scale Form
        private const string TABLE_TRACESCALEFORM = "TraceScaleForm";
        #endregion
        #region TriggerForm - Ignition Secondary (IS)
        private const string TABLE_TRIGGERFORMIS = "TriggerFormIS";
        #endregion
        #region Ignition Form
        private const string TABLE_IGNITION = "Ignition";
        #endregion
        #region TriggerForm - Lab Scope (LS)
        private const string TABLE_TRIGGERFORMLS = "TriggerFormLS";
        #endregion
        #region ViewForm
        private const string TABLE_VIEWFORM = "ViewForm";
        #endregion
        #region Channel Form
        private const string TABLE_CHANNEL = "channel";
        #endregion
        #region Ohm Form
        private const string TABLE_OHM = "ohm";
        #endregion
        #region Channel Probe Form
        /// <summary>
        /// Rows of this table are found by their channel and probe items rather than by position,
        /// so several rows share the table.
        /// </summary>
        private const string TABLE_DAQM2_CHANNEL_PROBE = "daqm2_channel_probe";
        #endregion
        #region Ohm Form
        private const string TABLE_DAQM2_OHM = "daqm2_ohm";
        #endregion
        #endregion
        #region Items
        #region Save Directory
        private const string TABLE_SAVEDIRECTORY_SCOPE_VALUE = "value";
        /// <summary>
        /// The ctScope column sits beside value in the same one-row table, so the two instance
        /// kinds keep separate save folders.
        /// </summary>
        private const string TABLE_SAVEDIRECTORY_CTSCOPE = "ctScope";
        #endregion
        #region Display
        private const string TABLE_DISPLAY_ITEM_RPM = "rpm";
        private const string TABLE_DISPLAY_ITEM_GRID = "grid";
        private const string TABLE_DISPLAY_ITEM_INVERTCOLORS = "invertcolors";
        private const string TABLE_DISPLAY_ITEM_DETAILS = "details";
        #endregion
        #region Layout
        private const string TABLE_LAYOUT_ITEM_ALLINONE = "allInOne";
        private const string TABLE_LAYOUT_ITEM_ROW = "row";
        private const string TABLE_LAYOUT_ITEM_COLS = "cols";
        #endregion
        #region Display Units
        private const string TABLE_DISPLAYUNITS_ITEM_SETUP = "setup";
        private const string TABLE_DISPLAYUNITS_ITEM_DISLAY = "display";
        #endregion
        #region Units
        private const string TABLE_UNITS_ITEM_VACUUM = "vacuum";
        private const string TABLE_UNITS_ITEM_PRESSURE = "pressure";
        private const string TABLE_UNITS_ITEM_TEMPERATURE = "temperature";
        #endregion
        #region Snapshot
        private const string TABLE_SNAPSHOT_ITEM_PERCENT_AFTER = "percentafter";
        #endregion
        #region User Manual
        private const string TABLE_USERMANUAL_ITEM_VALUE = "value";
        #endregion
        #region Help File
        private const string TABLE_HELPFILE_ITEM_VALUE = "value";
        #endregion
        #region User maual named destination
        private const string TABLE_USERMANUALNAMEDDESTINATION_ITEM_VALUE = "value";
        #endregion
        #region RPMStringLocation
        private const string TABLE_RPMSTRINGLOCATION_ITEM_XPERCENT = "xPercent";
        private const string TABLE_RPMSTRINGLOCATION_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Cursor Form
        private const string TABLE_CURSORFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_CURSORFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Cylinder Form
        private const string TABLE_CYLINDERFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_CYLINDERFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Description Form
        private const string TABLE_DESCRIPTIONFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_DESCRIPTIONFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region File Form
        private const string TABLE_FILEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_FILEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region FiringOrder Form
        private const string TABLE_FIRINGORDEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_FIRINGORDEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Preference Form
        private const string TABLE_PREFERENCEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_PREFERENCEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Setup Form
        private const string TABLE_SETUPFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_SETUPFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Sweep Form
        private const string TABLE_SWEEPFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_SWEEPFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region ManualThreshold Form
        private const string TABLE_MANUALTHRESHOLDFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_MANUALTHRESHOLDFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Trace Form
        private const string TABLE_TRACEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_TRACEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Trace Probe Form
        private const string TABLE_TRACEPROBEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_TRACEPROBEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Trace Scale Form
        private const string TABLE_TRACESCALEFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_TRACESCALEFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region TriggerFormIS
        private const string TABLE_TRIGGERFORMIS_ITEM_XPERCENT = "xPercent";
        private const string TABLE_TRIGGERFORMIS_ITEM_YPERCENT = "yPercent";
        #endregion
        #region TriggerFormLS
        private const string TABLE_TRIGGERFORMLS_ITEM_XPERCENT = "xPercent";
        private const string TABLE_TRIGGERFORMLS_ITEM_YPERCENT = "yPercent";
        #endregion
        #region ViewForm
        private const string TABLE_VIEWFORM_ITEM_XPERCENT = "xPercent";
        private const string TABLE_VIEWFORM_ITEM_YPERCENT = "yPercent";
        #endregion
        #region Ignition
        private const string TABLE_IGNITION_ITEM_TYPE = "Type";
        private const string TABLE_IGNITION_ITEM_NUMBEROFCYLINDERS = "NumberOfCylinders";
        private const string TABLE_IGNITION_ITEM_FIRINGORDER = "FiringOrder";
        private const string TABLE_IGNITION_ITEM_NUMBERONETRIGGER = "NumberOneTrigger";
        private const string TABLE_IGNITION_ITEM_POLARITY = "Polarity";
        private const string TABLE_IGNITION_ITEM_RPMFACTOR = "RpmFactor";
        private const string TABLE_IGNITION_ITEM_ENGINESTROKE = "EngineStroke";
        #endregion
        #region Channel Form
        private const string TABLE_CHANNEL_ITEM_ID = "id";
        private const string TABLE_CHANNEL_ITEM_VACUUM100_OFFSET = "vac100_offset";
        private const string TABLE_CHANNEL_ITEM_VACUUM100_GAIN = "vac100_gain";
        private const string TABLE_CHANNEL_ITEM_PRESSURE100_OFFSET = "press100_offset";
        private const string TABLE_CHANNEL_ITEM_PRESSURE100_GAIN = "press100_gain";
        private const string TABLE_CHANNEL_ITEM_PRESSURE500_OFFSET = "press500_offset";
        private const string TABLE_CHANNEL_ITEM_PRESSURE500_GAIN = "press500_gain";
        private const string TABLE_CHANNEL_ITEM_PRESSURE5000_OFFSET = "press5000_offset";
        private const string TABLE_CHANNEL_ITEM_PRESSURE5000_GAIN = "press5000_gain";
        #endregion
        #region Ohm Form
        private const string TABLE_OHM_ITEM_LEAD_RESISTANCE = "lead_resistance";
        #endregion
        #region Channel Probe Form
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_CHANNEL = "channel";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_PROBE = "probe";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE1 = "scale1";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE2 = "scale2";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE3 = "scale3";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE4 = "scale4";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE5 = "scale5";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE6 = "scale6";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE7 = "scale7";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE8 = "scale8";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE9 = "scale9";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE10 = "scale10";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE11 = "scale11";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE12 = "scale12";
        private const string TABLE_DAQM2_CHANNEL_PROBE_ITEM_SCALE13 = "scale13";
        #endregion
        #region Ohm Form
        private const string TABLE_DAQM2_OHM_ITEM_SCALE1 = "scale1";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE2 = "scale2";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE3 = "scale3";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE4 = "scale4";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE5 = "scale5";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE6 = "scale6";
        private const string TABLE_DAQM2_OHM_ITEM_SCALE7 = "scale7";
        #endregion
        #endregion
        #endregion

        #region Member Variables
        // NOTE:  This should be a DataSet object derived class dereferenced as a filestream from the
        //        user's disks.
        protected DataSet m_configData = null;

        /// <summary>
        /// Filled from the first cell of the first table after each successful read;
        /// SaveConfigurationData overwrites that same cell with CONFIG_VERSION on every save.
        /// </summary>
        private string m_version = string.Empty;

        // This array is used to test the 'version' of our config file with respect to number of 
        // tables
        // We will not create tables with partial table elements; if we create a new element
        // we will create the entire table as a new element
        private int[] m_rowCounts = new int[]
		    {
			    1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
			    1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
			    1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
			    1, 4, 1, 1, 1, 8, 1
		    };
        /// <summary>
        /// Both arrays are indexed by a table's position in the loaded DataSet, not by its name, so
        /// they must follow the table order the schema produces. Each holds 37 entries, one per
        /// table. m_rowCounts is the exact row count ValidateConfig demands; m_itemCounts is the
        /// minimum row width it demands and also the exclusive upper column bound that GetValue and
        /// SetValue accept. A zero item count lets any width pass validation but makes every column
        /// of that table unreachable through GetValue and SetValue.
        /// </summary>
        private int[] m_itemCounts = new int[]
		    {   
			    1, 0, 0, 2, 4, 3, 2, 3, 1, 1,
			    1, 1, 2, 2, 2, 2, 2, 2, 2, 2,
			    2, 2, 2, 2, 2, 2, 2, 2, 7, 0,
			    0, 9, 1, 1, 1, 15, 7
		    };
        #endregion

        #region Constructor and Destructor
        // This constructor is private because the Configuration class is a singleton
        private ScopeConfiguration()
        {
            // The DataSet exists before loading starts, so the field is non-null while the object
            // lives; ReadConfigFileAndVersion replaces it with a fresh one on each read.
            m_configData = new DataSet();
            try
            {
                // Loading runs inside the constructor, so an unreadable file that recovery cannot
                // repair surfaces as an exception from the first Instance access.
                LoadConfigurationData();
            }
            catch
            {
                // Suppressing finalization means the finalizer, which saves and disposes the data
                // set, never runs for an instance whose load failed; the exception then leaves the
                // Instance getter with m_instance still null, so a later access attempts the whole
                // load again.
                GC.SuppressFinalize(this);
                throw;
            }
        }

        /// <summary>
        /// Runs when the collector finalizes the object: it writes the current data to the file
        /// once more, releases the data set and clears the singleton slot so that a later Instance
        /// call builds and loads a new object.
        /// </summary>
        ~ScopeConfiguration()
        {
            // Saves whether or not any setter changed something, so the file is rewritten and its
            // version cell restamped.
            SaveConfigurationData();
            if (m_configData != null)
            {
                m_configData.Dispose();
                m_configData = null;
            }
            m_instance = null;
        }
        #endregion

        #region Interface Event implementions
        #region LoadScopeConfiguration event
        /// <summary>
        /// Raised by ReadConfigFileAndVersion after a read passes validation; an exception thrown
        /// by a handler is wrapped like any read error.
        /// </summary>
        public event LoadScopeConfigurationComplete OnLoadScopeConfigurationComplete;
        #endregion
        #region SaveScopeConfiguration event
        /// <summary>
        /// Raised by SaveConfigurationData after WriteXml returns, once per save, whichever setter
        /// caused it.
        /// </summary>
        public event SaveScopeConfigurationComplete OnSaveScopeConfigurationComplete;
        #endregion
        #endregion

        #region Interface implementations
        public string GetSaveDirectory()
        {
            // Without an instance type the ordinary scope column and its default folder are used,
            // the same as for any type other than the component test scope.
            return GetSaveDirectory( ScopeInstanceType.ScopeInstanceType_Unknown );
        }

        public string GetSaveDirectory( ScopeInstanceType instanceType )
        {
            int tableIndex = GetTableIndex(TABLE_SAVEDIRECTORY);
            int rowIndex = 0;
            int columnIndex = -1;
            string defaultDirectory = null;
            // Only the component test scope reads the ctScope column; every other instance type,
            // Unknown included, shares the value column.
            if( instanceType == ScopeInstanceType.ScopeInstanceType_ComponentTestScope )
            {
                columnIndex = GetColumnIndex( tableIndex, TABLE_SAVEDIRECTORY_CTSCOPE );
                defaultDirectory = "ShopStream\\CTM Data Folder";
            }
            else
            {
                columnIndex = GetColumnIndex( tableIndex, TABLE_SAVEDIRECTORY_SCOPE_VALUE );
                defaultDirectory = "ShopStream\\Scope Multimeter Data Folder";
            }
            // The built-in default is a subfolder of the Personal folder joined with Path.Combine;
            // GetValue replaces it only when the stored cell holds text.
            string directory = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), defaultDirectory );
            GetValue(tableIndex, rowIndex, columnIndex, ref directory); //use default if stored value is empty string
            // A stored value beginning with the placeholder is made absolute by appending whatever
            // follows the last '@' to the Personal folder path. Example: "@My Documents@\Data" has
            // its last '@' at index 13, so the text from index 14, "\Data", is appended directly;
            // no separator is inserted, so the stored remainder must begin with one.
            if (directory.StartsWith(MY_DOCUMENTS))
            {
                int index = directory.LastIndexOf('@');
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + directory.Substring(index + 1, directory.Length - (index + 1));
            }
            return directory;
        }

        public void SetSaveDirectory( ScopeInstanceType instanceType, string newDirectory )
        {
            // The comparison is against the resolved path, after default and placeholder
            // expansion, so passing back the string GetSaveDirectory returned writes nothing. The
            // new value is stored verbatim, so a full path is not turned back into the placeholder
            // form.
            if ( !GetSaveDirectory( instanceType ).Equals( newDirectory ) )
            {
                int tableIndex = GetTableIndex(TABLE_SAVEDIRECTORY);
                int rowIndex = 0;
                int columnIndex = instanceType == ScopeInstanceType.ScopeInstanceType_ComponentTestScope ? GetColumnIndex(tableIndex, TABLE_SAVEDIRECTORY_CTSCOPE) : GetColumnIndex(tableIndex, TABLE_SAVEDIRECTORY_SCOPE_VALUE);

                // SetValue returns true whenever the cell is in range, so a save follows any
                // accepted write; a missing row or column bound leaves the file untouched.
                if (SetValue(tableIndex, rowIndex, columnIndex, newDirectory))
                {
                    SaveConfigurationData();
                }
            }
        }

        public Boolean GetDisplaySetting(DisplaySetting displaySetting)
        {
            // A missing or unparseable cell yields false; a missing column throws from
            // GetColumnIndex instead of falling back.
            int tableIndex = GetTableIndex(TABLE_DISPLAY);
            int rowIndex = 0;
            int columnIndex = DisplaySettingsToColumnIndex(tableIndex, displaySetting);
            bool setting = false;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            return setting;
        }

        public void SetDisplaySetting(DisplaySetting displaySetting, bool setting)
        {
            // Reading first keeps an unchanged value from causing a file write; the same read,
            // compare, write, save pattern is used by every setter below.
            if (GetDisplaySetting(displaySetting) != setting)
            {
                int tableIndex = GetTableIndex(TABLE_DISPLAY);
                int rowIndex = 0;
                int columnIndex = DisplaySettingsToColumnIndex(tableIndex, displaySetting);

                if (SetValue(tableIndex, rowIndex, columnIndex, setting))
                {
                    SaveConfigurationData();
                }
            }
        }

        public void GetLayoutSettings(out bool allInOne, out int rows, out int cols)
        {
            int tableIndex = GetTableIndex(TABLE_LAYOUT);
            int rowIndex = 0;
            int columnIndex = 0;

            columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_ALLINONE);
            // Each out value is preset to its default (all-in-one on, one row, one column) because
            // GetValue overwrites it only when the cell parses.
            allInOne = true;
            GetValue(tableIndex, rowIndex, columnIndex, ref allInOne);

            columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_ROW);
            rows = 1;
            GetValue(tableIndex, rowIndex, columnIndex, ref rows);

            columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_COLS);
            cols = 1;
            GetValue(tableIndex, rowIndex, columnIndex, ref cols);
        }

        public void SetLayoutSettings(bool allInOne, int rows, int cols)
        {
            bool allInOneSetting;
            int rowSetting;
            int colSetting;

            GetLayoutSettings(out allInOneSetting, out rowSetting, out colSetting);

            // All three items are rewritten together when any one differs, and a single save
            // covers them.
            if (allInOneSetting != allInOne || rowSetting != rows || colSetting != cols)
            {
                int tableIndex = GetTableIndex(TABLE_LAYOUT);
                int rowIndex = 0;
                int columnIndex = 0;
                bool modified = false;

                columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_ALLINONE);
                // SetValue is placed before the '||' so every write happens; with modified first,
                // short-circuit evaluation would skip the later writes once it was true.
                modified = SetValue(tableIndex, rowIndex, columnIndex, allInOne) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_ROW);
                modified = SetValue(tableIndex, rowIndex, columnIndex, rows) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_LAYOUT_ITEM_COLS);
                modified = SetValue(tableIndex, rowIndex, columnIndex, cols) || modified;

                if (modified)
                {
                    SaveConfigurationData();
                }
            }
        }

        /// <summary>
        /// Returns 0 when the cell is empty or not an integer.
        /// </summary>
        public int GetDisplayUnitsSetting(DisplayUnitsSettings displayUnitsSetting)
        {
            int tableIndex = GetTableIndex(TABLE_DISPLAYUNITS);
            int rowIndex = 0;
            int columnIndex = DisplayUnitSettingsToColumnIndex(tableIndex, displayUnitsSetting);
            int setting = 0;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            return setting;
        }

        public void SetDisplayUnitsSetting(DisplayUnitsSettings displayUnitsSetting, int setting)
        {
            if (GetDisplayUnitsSetting(displayUnitsSetting) != setting)
            {
                int tableIndex = GetTableIndex(TABLE_DISPLAYUNITS);
                int rowIndex = 0;
                int columnIndex = DisplayUnitSettingsToColumnIndex(tableIndex, displayUnitsSetting);

                if (SetValue(tableIndex, rowIndex, columnIndex, setting))
                {
                    SaveConfigurationData();
                }
            }
        }

        // Hardware Units
        public VacuumUnits GetVacuumUnitsSettings()
        {
            // The hardware units share row 0 of the units table, one column per quantity, each
            // stored as a short text token rather than an enum number.
            int tableIndex = GetTableIndex(TABLE_UNITS);
            int rowIndex = 0;
            int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_VACUUM);
            string setting = VACUUM_INHG;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            // Any token not matched, including an empty cell, falls into the default and reads as
            // inHg; the kPa token has the same text as the pressure one, but the columns are
            // separate so they never collide.
            switch (setting)
            {
                case VACUUM_KPA:
                    return VacuumUnits.kPa;
                case VACUUM_MMHG:
                    return VacuumUnits.mmHg;
                case VACUUM_INHG:
                default:
                    return VacuumUnits.inHg;
            }
        }

        /// <summary>
        /// Unrecognised or empty pressure tokens read as psi.
        /// </summary>
        public PressureUnits GetPressureUnitsSettings()
        {
            int tableIndex = GetTableIndex(TABLE_UNITS);
            int rowIndex = 0;
            int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_PRESSURE);
            string setting = PRESSURE_PSI;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            switch (setting)
            {
                case PRESSURE_BAR:
                    return PressureUnits.bar;
                case PRESSURE_KGCM2:
                    return PressureUnits.kgcm2;
                case PRESSURE_KPA:
                    return PressureUnits.kPa;
                case PRESSURE_PSI:
                default:
                    return PressureUnits.psi;
            }
        }

        /// <summary>
        /// Only degC selects Celsius; any other token, and an empty cell, reads as Fahrenheit.
        /// </summary>
        public TemperatureUnits GetTemperatureUnitsSettings()
        {
            int tableIndex = GetTableIndex(TABLE_UNITS);
            int rowIndex = 0;
            int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_TEMPERATURE);
            string setting = TEMPERATURE_DEGF;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            switch (setting)
            {
                case TEMPERATURE_DEGC:
                    return TemperatureUnits.degC;
                case TEMPERATURE_DEGF:
                default:
                    return TemperatureUnits.degF;
            }
        }


        // Display Units
        public void SetVacuumUnitsSetting(VacuumUnits vacuumUnits)
        {
            // Compares enum values after mapping, so a stored unrecognised token, which reads back
            // as inHg, counts as equal when inHg is set and stays in the file unchanged.
            if (GetVacuumUnitsSettings() != vacuumUnits)
            {
                int tableIndex = GetTableIndex(TABLE_UNITS);
                int rowIndex = 0;
                int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_VACUUM);
                string setting;

                switch (vacuumUnits)
                {
                    case VacuumUnits.kPa:
                        setting = VACUUM_KPA;
                        break;
                    case VacuumUnits.mmHg:
                        setting = VACUUM_MMHG;
                        break;
                    case VacuumUnits.inHg:
                    default:
                        setting = VACUUM_INHG;
                        break;
                }

                if (SetValue(tableIndex, rowIndex, columnIndex, setting))
                {
                    SaveConfigurationData();
                }
            }
        }

        public void SetPressureUnitsSetting(PressureUnits pressureUnits)
        {
            // Same read-compare pattern; an enum value outside the switch is written as the psi
            // token.
            if (GetPressureUnitsSettings() != pressureUnits)
            {
                int tableIndex = GetTableIndex(TABLE_UNITS);
                int rowIndex = 0;
                int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_PRESSURE);
                string setting;

                switch (pressureUnits)
                {
                    case PressureUnits.bar:
                        setting = PRESSURE_BAR;
                        break;
                    case PressureUnits.kgcm2:
                        setting = PRESSURE_KGCM2;
                        break;
                    case PressureUnits.kPa:
                        setting = PRESSURE_KPA;
                        break;
                    case PressureUnits.psi:
                    default:
                        setting = PRESSURE_PSI;
                        break;
                }

                if (SetValue(tableIndex, rowIndex, columnIndex, setting))
                {
                    SaveConfigurationData();
                }
            }
        }

        public void SetTemperatureUnitsSetting(TemperatureUnits temperatureUnits)
        {
            // An enum value outside the switch is stored as degF.
            if (GetTemperatureUnitsSettings() != temperatureUnits)
            {
                int tableIndex = GetTableIndex(TABLE_UNITS);
                int rowIndex = 0;
                int columnIndex = GetColumnIndex(tableIndex, TABLE_UNITS_ITEM_TEMPERATURE);
                string setting;

                switch (temperatureUnits)
                {
                    case TemperatureUnits.degC:
                        setting = TEMPERATURE_DEGC;
                        break;
                    case TemperatureUnits.degF:
                    default:
                        setting = TEMPERATURE_DEGF;
                        break;
                }

                if (SetValue(tableIndex, rowIndex, columnIndex, setting))
                {
                    SaveConfigurationData();
                }
            }
        }

      
        // Snapshot
        public SnapshotPercentAfter GetSnapshotSetting()
        {
            // defaultSetting is returned unless the integer read, or the preset 50 when the cell
            // is empty or unparseable, is a defined member of SnapshotPercentAfter.
            SnapshotPercentAfter defaultSetting = SnapshotPercentAfter.Percent_50;

            int tableIndex = GetTableIndex(TABLE_SNAPSHOT);
            int rowIndex = 0;
            int columnIndex = GetColumnIndex(tableIndex, TABLE_SNAPSHOT_ITEM_PERCENT_AFTER);
            int setting = 50;

            GetValue(tableIndex, rowIndex, columnIndex, ref setting);

            if (Enum.IsDefined(typeof(SnapshotPercentAfter), setting))
            {
                defaultSetting = (SnapshotPercentAfter)setting;
            }

            return defaultSetting;
        }

        public void SetSnapshotSetting(SnapshotPercentAfter setting)
        {
            // The enum's underlying integer is what gets stored, which is the form the IsDefined
            // check in the getter expects.
            if (GetSnapshotSetting() != setting)
            {
                int tableIndex = GetTableIndex(TABLE_SNAPSHOT);
                int rowIndex = 0;
                int columnIndex = GetColumnIndex(tableIndex, TABLE_SNAPSHOT_ITEM_PERCENT_AFTER);
                int percentAfter = (int)setting;

                if (SetValue(tableIndex, rowIndex, columnIndex, percentAfter))
                {
                    SaveConfigurationData();
                }
            }
        }

        // Form location
        public void GetRpmStringLocation(out double xPercent, out double yPercent)
        {
            // The RPM text position is kept in its own table with the same xPercent and yPercent
            // items as the form tables, so the generic form helpers serve it by table name.
            GetFormCenterLocationPercent(TABLE_RPMSTRINGLOCATION, out xPercent, out yPercent);
        }

        public void SetRpmStringLocation(double xPercent, double yPercent)
        {
            SetFormCenterLocationPercent(TABLE_RPMSTRINGLOCATION, xPercent, yPercent);
        }

        // Generic form location
        public void GetFormCenterLocationPercent(string formName, out double xPercent, out double yPercent)
        {
            // formName is used directly as a table name, so it must be one of the table names such
            // as CursorForm; an unknown name gives table index -1 and the column lookup that
            // follows throws.
            int tableIndex = GetTableIndex(formName);
            int rowIndex = 0;
            int columnIndex = 0;

            // The RPM table's item constants are reused because every location table names its
            // items xPercent and yPercent.
            columnIndex = GetColumnIndex(tableIndex, TABLE_RPMSTRINGLOCATION_ITEM_XPERCENT);
            // Preset to 50 so that a missing or unparseable value yields 50 percent on that axis.
            xPercent = 50;
            GetValue(tableIndex, rowIndex, columnIndex, ref xPercent);

            columnIndex = GetColumnIndex(tableIndex, TABLE_RPMSTRINGLOCATION_ITEM_YPERCENT);
            yPercent = 50;
            GetValue(tableIndex, rowIndex, columnIndex, ref yPercent);
        }

        public void SetFormCenterLocationPercent(string formName, double xPercent, double yPercent)
        {
            double xPercentSetting;
            double yPercentSetting;

            GetFormCenterLocationPercent(formName, out xPercentSetting, out yPercentSetting);

            // Exact double comparison: any difference, however small, rewrites both items and
            // saves.
            if (xPercentSetting != xPercent || yPercentSetting != yPercent)
            {
                int tableIndex = GetTableIndex(formName);
                int rowIndex = 0;
                int columnIndex = 0;
                bool modified = false;

                columnIndex = GetColumnIndex(tableIndex, TABLE_RPMSTRINGLOCATION_ITEM_XPERCENT);
                modified = SetValue(tableIndex, rowIndex, columnIndex, xPercent) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_RPMSTRINGLOCATION_ITEM_YPERCENT);
                modified = SetValue(tableIndex, rowIndex, columnIndex, yPercent) || modified;

                if (modified)
                {
                    SaveConfigurationData();
                }
            }
        }


        // Ignition
        public Ignition GetIgnitionSettings()
        {
            // Starts from a freshly constructed Ignition so every field holds that type's
            // defaults, then overlays each stored item that parses.
            Ignition ignitionSettings = new Ignition();
            int tableIndex = GetTableIndex(TABLE_IGNITION);
            int rowIndex = 0;
            int columnIndex = 0;

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_TYPE);
            int type = (int)ignitionSettings.IgnitionType;
            GetValue(tableIndex, rowIndex, columnIndex, ref type);
            // Enum items are read as integers and accepted only if the number names a defined
            // member; otherwise the constructed default remains. The same check guards
            // NumberOneTrigger, RPMFactor and EngineStroke.
            if (Enum.IsDefined(typeof(Ignition.Type), type))
            {
                ignitionSettings.IgnitionType = (Ignition.Type)type;
            }

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_NUMBEROFCYLINDERS);
            // NumberOfCylinders must parse as an unsigned integer; a negative or non-numeric cell
            // leaves the default.
            uint numberOfCylinders = ignitionSettings.NumberOfCylinders;
            GetValue(tableIndex, rowIndex, columnIndex, ref numberOfCylinders);
            ignitionSettings.NumberOfCylinders = numberOfCylinders;

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_FIRINGORDER);
            // String items go through the string GetValue, so its empty-cell rule decides whether
            // the constructed default survives.
            string firingOrder = ignitionSettings.FiringOrder;
            GetValue(tableIndex, rowIndex, columnIndex, ref firingOrder);
            ignitionSettings.FiringOrder = firingOrder;

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_NUMBERONETRIGGER);
            type = (int)ignitionSettings.NumberOneTrigger;
            GetValue(tableIndex, rowIndex, columnIndex, ref type);
            if (Enum.IsDefined(typeof(Ignition.Number1Trigger), type))
            {
                ignitionSettings.NumberOneTrigger = (Ignition.Number1Trigger)type;
            }

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_POLARITY);
            string polarity = ignitionSettings.Polarity;
            GetValue(tableIndex, rowIndex, columnIndex, ref polarity);
            ignitionSettings.Polarity = polarity;

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_RPMFACTOR);
            type = (int)ignitionSettings.RPMFactor;
            GetValue(tableIndex, rowIndex, columnIndex, ref type);
            if (Enum.IsDefined(typeof(Ignition.RPM_Factor), type))
            {
                ignitionSettings.RPMFactor = (Ignition.RPM_Factor)type;
            }

            columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_ENGINESTROKE);
            type = (int)ignitionSettings.EngineStroke;
            GetValue(tableIndex, rowIndex, columnIndex, ref type);
            if (Enum.IsDefined(typeof(Ignition.Engine_Stroke), type))
            {
                ignitionSettings.EngineStroke = (Ignition.Engine_Stroke)type;
            }

            return ignitionSettings;
        }

        public void SetIgnitionSettings(Ignition ignition)
        {
            Ignition ignitionSetting = GetIgnitionSettings();

            // IsDataSame compares the stored settings with the argument; on a match nothing is
            // written, otherwise all seven items are written and the file is saved once.
            if (!ignitionSetting.IsDataSame(ignition))
            {
                int tableIndex = GetTableIndex(TABLE_IGNITION);
                int rowIndex = 0;
                int columnIndex = 0;
                bool modified = false;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_TYPE);
                // Enum members are stored as their integer values, the form GetIgnitionSettings
                // reads back and checks with IsDefined.
                int type = (int)ignition.IgnitionType;
                modified = SetValue(tableIndex, rowIndex, columnIndex, type) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_NUMBEROFCYLINDERS);
                uint numberOfCylinders = ignition.NumberOfCylinders;
                modified = SetValue(tableIndex, rowIndex, columnIndex, numberOfCylinders) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_FIRINGORDER);
                modified = SetValue(tableIndex, rowIndex, columnIndex, ignition.FiringOrder) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_NUMBERONETRIGGER);
                type = (int)ignition.NumberOneTrigger;
                modified = SetValue(tableIndex, rowIndex, columnIndex, type) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_POLARITY);
                modified = SetValue(tableIndex, rowIndex, columnIndex, ignition.Polarity) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_RPMFACTOR);
                type = (int)ignition.RPMFactor;
                modified = SetValue(tableIndex, rowIndex, columnIndex, type) || modified;

                columnIndex = GetColumnIndex(tableIndex, TABLE_IGNITION_ITEM_ENGINESTROKE);
                type = (int)ignition.EngineStroke;
                modified = SetValue(tableIndex, rowIndex, columnIndex, type) || modified;

                if (modified)
                {
                    SaveConfigurationData();
                }
            }
        }

        #region ScopeConfigurationLSPI IScopeConfigurationLSPI
        // LSPI Scope Configuration
        public float GetLSPIProbeOffset(Int32 channel, TraceProbe.TraceProbeType probeType)
        {
            // The LSPI table is looked up by its literal name and the row by an id item equal to
            // channel; an absent channel gives row -1, GetValue then fails and the preset offset
            // is returned.
            Int32 tableIndex = GetTableIndex("channel");
            Int32 rowIndex = GetRowIndex(tableIndex, channel);
            // Probe types other than the four vacuum and pressure probes make ProbeToColumnIndex
            // throw, so this getter throws for them rather than returning the preset.
            Int32 columnIndex = ProbeToColumnIndex(tableIndex, probeType, true);
            // This preset is what a missing row, or an empty or non-float cell, returns.
            float offset = 2248.0f;

            GetValue(tableIndex, rowIndex, columnIndex, ref offset);

            return offset;
        }

        public void SetLSPIProbeOffset(Int32 channel, TraceProbe.TraceProbeType probeType, float offset)
        {
            // Exact float comparison decides whether anything is written.
            if (GetLSPIProbeOffset(channel, probeType) != offset)
            {
                Int32 tableIndex = GetTableIndex("channel");
                Int32 rowIndex = GetRowIndex(tableIndex, channel);
                Int32 columnIndex = ProbeToColumnIndex(tableIndex, probeType, true);

                if (SetValue(tableIndex, rowIndex, columnIndex, offset))
                {
                    SaveConfigurationData();
                }
            }
        }

        public float GetLSPIProbeGain(Int32 channel, TraceProbe.TraceProbeType probeType)
        {
            Int32 tableIndex = GetTableIndex("channel");
            Int32 rowIndex = GetRowIndex(tableIndex, channel);
            Int32 columnIndex = ProbeToColumnIndex(tableIndex, probeType, false);
            // A missing row or unreadable cell yields a gain of 1.0.
            float gain = 1.0f;

            GetValue(tableIndex, rowIndex, columnIndex, ref gain);

            return gain;
        }

        public void SetLSPIProbeGain(Int32 channel, TraceProbe.TraceProbeType probeType, float gain)
        {
            if (GetLSPIProbeGain(channel, probeType) != gain)
            {
                Int32 tableIndex = GetTableIndex("channel");
                Int32 rowIndex = GetRowIndex(tableIndex, channel);
                Int32 columnIndex = ProbeToColumnIndex(tableIndex, probeType, false);

                if (SetValue(tableIndex, rowIndex, columnIndex, gain))
                {
                    SaveConfigurationData();
                }
            }
        }

        public Int32 GetLSPILeadResistance()
        {
            Int32 tableIndex = GetTableIndex(TABLE_OHM);
            Int32 rowIndex = 0;
            Int32 columnIndex = GetColumnIndex(tableIndex, TABLE_OHM_ITEM_LEAD_RESISTANCE);
            // Returns 0 when the lead resistance cell is empty or not an integer.
            Int32 leadResistance = 0;

            GetValue(tableIndex, rowIndex, columnIndex, ref leadResistance);

            return leadResistance;
        }

        public void SetLSPILeadResistance(Int32 leadResistance)
        {
            if (GetLSPILeadResistance() != leadResistance)
            {
                Int32 tableIndex = GetTableIndex(TABLE_OHM);
                Int32 rowIndex = 0;
                Int32 columnIndex = GetColumnIndex(tableIndex, TABLE_OHM_ITEM_LEAD_RESISTANCE);

                if (SetValue(tableIndex, rowIndex, columnIndex, leadResistance))
                {
                    SaveConfigurationData();
                }
            }
        }
        #endregion

        // DAQM2 Scope Configuration
        public float[] GetDAQM2ProbeOffsets(Int32 channel, TraceProbe.TraceProbeType probeType)
        {
            // Returns null when either the table or the matching channel and probe row is missing,
            // so callers must test for null before indexing.
            float[] offsets = null;
            Int32 tableIndex = GetTableIndex(TABLE_DAQM2_CHANNEL_PROBE);
            Int32 rowIndex = GetRowIndex(tableIndex, channel, probeType);
            // Columns 0 and 1 of each row hold the channel and probe keys, so values start at
            // column 2.
            Int32 colIndex = 2;

            if ((tableIndex != -1) && (rowIndex != -1))
            {
                // One value per remaining item: with an item count of 15 this gives 13 values,
                // read from columns 2 through 14.
                Int32 count = m_itemCounts[tableIndex] - 2;
                offsets = new float[count];
                Int32 offsetIndex = 0;

                // The loop stops at whichever runs out first, the table's columns or the array, so
                // slots past the last column stay 0; a cell that fails to parse is also stored as
                // 0.
                while ((colIndex < m_configData.Tables[tableIndex].Columns.Count) && (offsetIndex < count))
                {
                    float offset = 0.0f;

                    GetValue(tableIndex, rowIndex, colIndex++, ref offset);

                    offsets[offsetIndex++] = offset;
                }
            }

            return offsets;
        }

        /// <summary>
        /// Writes into the same columns GetDAQM2ProbeOffsets reads; offsets needs at least item
        /// count minus 2 entries or indexing it throws. When the table or row is not found nothing
        /// is written or saved and no error is raised.
        /// </summary>
        public void SetDAQM2ProbeOffsets(Int32 channel, TraceProbe.TraceProbeType probeType, float[] offsets)
        {
            Int32 tableIndex = GetTableIndex(TABLE_DAQM2_CHANNEL_PROBE);
            Int32 rowIndex = GetRowIndex(tableIndex, channel, probeType);
            Int32 colIndex = 2;

            if ((tableIndex != -1) && (rowIndex != -1))
            {
                bool modified = false;
                Int32 count = m_itemCounts[tableIndex] - 2;
                Int32 offsetIndex = 0;

                while ((colIndex < m_configData.Tables[tableIndex].Columns.Count) && (offsetIndex < count))
                {
                    // SetValue stays on the left of '||' so every element is written even after
                    // the first success.
                    modified = SetValue(tableIndex, rowIndex, colIndex++, offsets[offsetIndex++]) || modified;
                }

                if (modified)
                {
                    SaveConfigurationData();
                }
            }
        }

        /// <summary>
        /// The ohm table has a single row and no key columns, so every item from column 0 onward is
        /// a resistance; the row index is fixed at 0, so only the table check can fail.
        /// </summary>
        public float[] GetDAQM2OhmsResistance()
        {
            float[] resistances = null;
            Int32 tableIndex = GetTableIndex(TABLE_DAQM2_OHM);
            Int32 rowIndex = 0;
            Int32 colIndex = 0;

            if ((tableIndex != -1) && (rowIndex != -1))
            {
                // All items are values here: with an item count of 7, columns 0 to 6 fill the
                // returned array.
                Int32 count = m_itemCounts[tableIndex];
                resistances = new float[count];
                Int32 resistanceIndex = 0;

                while ((colIndex < m_configData.Tables[tableIndex].Columns.Count) && (resistanceIndex < count))
                {
                    float resistance = 0.0f;

                    GetValue(tableIndex, rowIndex, colIndex++, ref resistance);

                    resistances[resistanceIndex++] = resistance;
                }
            }

            return resistances;
        }

        /// <summary>
        /// resistances must hold at least the table's item count of entries; the whole file is
        /// saved once if any cell was written.
        /// </summary>
        public void SetDAQM2OhmsResistance(float[] resistances)
        {
            Int32 tableIndex = GetTableIndex(TABLE_DAQM2_OHM);
            Int32 rowIndex = 0;
            Int32 colIndex = 0;

            if ((tableIndex != -1) && (rowIndex != -1))
            {
                bool modified = false;
                Int32 count = m_itemCounts[tableIndex];
                Int32 offsetIndex = 0;

                while ((colIndex < m_configData.Tables[tableIndex].Columns.Count) && (offsetIndex < count))
                {
                    modified = SetValue(tableIndex, rowIndex, colIndex++, resistances[offsetIndex++]) || modified;
                }

                if (modified)
                {
                    SaveConfigurationData();
                }
            }
        } 
       #endregion

        #region Properties
        /// <summary>
        /// Double-checked locking: the first null test avoids taking the lock once the instance
        /// exists, and m_instance is volatile so a thread that sees it non-null also sees it fully
        /// constructed.
        /// </summary>
        public static IScopeConfiguration Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (syncRoot)
                    {
                        // Tested again inside the lock because another thread may have created the
                        // instance while this one waited.
                        if (m_instance == null)
                        {
                            // If construction throws, the exception reaches the caller and
                            // m_instance stays null.
                            m_instance = new ScopeConfiguration();
                        }
                    }
                }

                return m_instance;
            }
        }
        #endregion

		#region Configuration

        #region File Paths
        // Only really visible from this class
        // These two methods are broken out to separate the working copy from the installed original
        private string GetModuleConfigFilePath()
        {
            // Since this version, we need to ensure that we use the application data folder
            // because the config file may not be writable, especially if the application is built with clic once.
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Diagnostics\\DaqDisplay");
            // The folder is created on demand so the first save can write the file;
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            string fullFilePath = Path.Combine(filePath, MODULE_CONFIG_FILE);
            return fullFilePath;
        }

        /// <summary>
        /// The installed copy sits in the directory of the executing assembly; this class only
        /// reads or copies from it, never writes to it.
        /// </summary>
        private string GetModuleConfigFilePathBackup()
        {
            string fullFilePath;
            // CodeBase is a URI string, so it goes through Uri.LocalPath to become a file system
            // path before the directory is taken.
            Uri locUri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            string localDir = Path.GetDirectoryName(locUri.LocalPath);
            fullFilePath = Path.Combine(localDir, MODULE_CONFIG_FILE);
            return fullFilePath;
        }
        #endregion

        //	The configuration file is an XML file stored in the user's application data folder.
        //	If it is missing or cannot be read, it is recovered from the copy installed beside the assembly.
        private void LoadConfigurationData()
        {
            // A missing working file is copied from the installed one before reading; a file that
            // exists but fails to read gets one recovery attempt, overwriting it from the
            // installed copy and reading again. Any failure after recovery is logged and rethrown
            // to the constructor.
            string fullFilePath = GetModuleConfigFilePath();
            bool fileExists = File.Exists(fullFilePath);
            bool useBackupFile = false;

            try
            {
                // If the config file doesn't exist, then try recovering it from our backup source.
                if (!fileExists)
                {
                    // Records that the working file is about to be a fresh copy of the installed
                    // one, which the catch block uses to decide whether another recovery is worth
                    // trying.
                    useBackupFile = true;
                    string msg = string.Format( "LoadConfigurationData: File \"{0}\" not found.  Attempting recovery.", fullFilePath );
                    Logging.Information( msg );
                    RecoverConfigFileFromOriginal();
                    fileExists = true;
                }

                ReadConfigFileAndVersion( fullFilePath );
            }
            catch( Exception e )
            {
                Logging.Error( "Error Message: ", e );

                // A failure on a freshly copied file would repeat with another copy of the same
                // content, so the error is rethrown at once.
                if( useBackupFile )
                {
                    Logging.Error( "LoadConfigurationData: FAILED to load configuration." );
                    throw;
                }
                else
                {
                    try
                    {
                        string msg = string.Format("LoadConfigurationData: File \"{0}\" may be corrupted.  Attempting recovery.", fullFilePath);
                        Logging.Information( msg );
                        // Make sure the read-only flags are cleared from this file
                        Utility.ClearReadOnlyAttribute(fullFilePath);
                        // Overwrites the user's working file, discarding its settings, before the
                        // second read; the read-only attribute is cleared first so the copy can
                        // replace it.
                        RecoverConfigFileFromOriginal();
                        ReadConfigFileAndVersion(fullFilePath);
                    }
                    catch (Exception ex)
                    {
                        Logging.Error("Error Message: ", ex);
                        Logging.Error( "LoadConfigurationData: FAILED to load configuration." );
                        throw;
                    }
                }
            }
        }

        // Puts the send back to where it was before the last user messed it up
        private void RecoverConfigFileFromOriginal()
        {
            // Both paths are rebuilt here rather than passed in, so recovery always targets the
            // working file in the application data folder.
            string fullFilePath = GetModuleConfigFilePath();
            string recoverFromPath = GetModuleConfigFilePathBackup();
            Logging.Information(string.Format("RecoverConfigFileFromOriginal: Begin recovering \"{0}\" from \"{1}\".", fullFilePath, recoverFromPath ));

            // A missing installed copy ends loading with an ApplicationException whose message is
            // a resource string followed by the file name.
            if( !File.Exists( recoverFromPath ) )
            {
                string errMsg = string.Format( "RecoverConfigFileFromOriginal: Recovery file \"{0}\" does not exist.", recoverFromPath );
                Logging.Error( errMsg );
                string msg = Properties.Resources.RecoveryFileDoesNotExistErrorMsg + Path.GetFileName( recoverFromPath );
                throw new ApplicationException( msg );
            }

            try
            {
                // Overwrite is true, so an existing working file is replaced; a copy failure is
                // wrapped with the original exception as its inner exception.
                File.Copy( recoverFromPath, fullFilePath, true );
            }
            catch( Exception e )
            {
                string errMsg = string.Format( "RecoverConfigFileFromOriginal: Failed to recover \"{0}\" from \"{1}\".", fullFilePath, recoverFromPath );
                Logging.Error( errMsg );
                string msg = Properties.Resources.FailedToRecoverErrorMsg + Path.GetFileName( fullFilePath );
                throw new ApplicationException( msg, e );
            }

            Logging.Information(string.Format("RecoverConfigFileFromOriginal: End recovering \"{0}\" from \"{1}\".", fullFilePath, recoverFromPath));
        }

        /// <summary>
        /// Builds a fresh DataSet, applies the schema, reads the file, records the version,
        /// validates, then raises the load event; any exception along the way is rethrown as an
        /// ApplicationException naming the file, with the cause as inner exception.
        /// </summary>
        private void ReadConfigFileAndVersion( string filePath )
        {
            try
            {
                // The schema file is the installed config path with its extension changed to .xsd,
                // so it must sit beside the assembly.
                string recoverFromPath = GetModuleConfigFilePathBackup();
                // Use .xsd file since we can't seem to drill down into DataSets
                recoverFromPath = Path.ChangeExtension( recoverFromPath, ".xsd" );

                m_configData = new DataSet();
                m_configData.Clear();
                m_configData.Namespace = null; // If this is not null (empty) it will not load the config.
                // The schema is loaded before the data so tables and columns take their names and
                // types from it rather than being inferred from the file; ReadXml then fills the
                // rows.
                m_configData.ReadXmlSchema( recoverFromPath);
                m_configData.ReadXml( filePath );           
                // The version is the first cell of the first table; a file with no row there
                // throws and is handled as an unreadable file.
                m_version = m_configData.Tables[0].Rows[0][0].ToString();

                // m_configData already points at the new data when validation runs, so a file that
                // fails validation stays loaded until the caller recovers and reads again.
                ValidateConfig(filePath, m_configData);

                if (OnLoadScopeConfigurationComplete != null)
                {
                    OnLoadScopeConfigurationComplete();
                }
            }
            catch (Exception e )
            {
                string errMsg = string.Format("ReadConfigFileAndVersion: Error reading config file \"{0}\".", filePath );
                Logging.Error( errMsg );
                string msg = Properties.Resources.ErrorReadingConfigFileErrorMsg + Path.GetFileName( filePath );
                throw new ApplicationException( msg, e );
            }
        }

        /// <summary>
        /// Writes the whole data set, not just the changed cell, so one save covers every SetValue
        /// call made before it.
        /// </summary>
        private void SaveConfigurationData()
        {
            if (m_configData != null)
            {
                // Each save stamps the current CONFIG_VERSION into the first cell of the first
                // table, whatever version was read.
                m_configData.Tables[0].Rows[0][0] = CONFIG_VERSION;

                string filePath = GetModuleConfigFilePath();

                // If the config file already exists and is read-only, we won't be able to save to it.
                // Therefore, we need to check for a read-only file and fix this, if necessary.
                if( System.IO.File.Exists( filePath ) )
                {
                    // The old file is removed before writing. If clearing the read-only flag or
                    // deleting fails, the error is logged and an exclamation message box is shown,
                    // and the write below is still attempted; an exception from WriteXml is not
                    // caught here.
                    try
                    {
                        Utility.ClearReadOnlyAttribute(filePath);  // maybe not necessary for modern OS permission issues
                        System.IO.File.Delete(filePath);
                    }
                    catch( Exception e )
                    { 
                        Logging.Error( "Error Message: ", e );
                        MessageBoxProvider provider = new MessageBoxProvider();
                        provider.ShowMessageBox( "Save Config File Error", "",
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
                    }
                }

                // Now, write the config file.
                m_configData.WriteXml( filePath );

                if (OnSaveScopeConfigurationComplete != null)
                {
                    OnSaveScopeConfigurationComplete();
                }
            }
        }
        #endregion

		#region Accessors
		#region public int GetValue   for all supported data types
        /// <summary>
        /// Base reader that every typed GetValue builds on. It sets value and returns true only
        /// when the indices are in range and the cell's text is non-empty; the column must also be
        /// below the table's m_itemCounts entry, not just its real column count. On any miss value
        /// keeps what the caller preset, which is how defaults work throughout the class.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref string value)
        {
            bool bRet = false;
            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                string inValue = m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex].ToString();

                // An empty or DBNull cell, whose ToString is empty, normally keeps the caller's
                // value and returns false; only a caller value containing "+ -" or "- +" is
                // replaced with the empty string and reported as found.
                if (string.IsNullOrEmpty(inValue))
                {
                    if (value.Contains("+ -") || value.Contains("- +"))
                    {
                        value = inValue;
                        bRet = true;
                    }
                    return bRet;
                }

                value = inValue;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Parses the text with int.TryParse; text that fails leaves value unchanged and returns
        /// false. Example: "12" sets 12, while "12.5" leaves the preset.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref int value)
        {
            bool bRet = false;
            string sValue = string.Empty;

            bRet = GetValue(tableIndex, rowIndex, columnIndex, ref sValue);

            if (bRet == true)
            {
                int newValue;

                if (int.TryParse(sValue, out newValue))
                {
                    value = newValue;
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Same as the int reader but with uint, so "-1" fails to parse and the preset stays.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref uint value)
        {
            bool bRet = false;
            string sValue = string.Empty;

            bRet = GetValue(tableIndex, rowIndex, columnIndex, ref sValue);

            if (bRet == true)
            {
                uint newValue;

                if (uint.TryParse(sValue, out newValue))
                {
                    value = newValue;
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Booleans are stored as integers: the preset becomes 1 or 0, the int reader overwrites it
        /// only on a successful parse, and any non-zero result means true. Example: a stored "2"
        /// gives true, while "abc" keeps the preset.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref bool value)
        {
            bool bRet = false;

            // Default the return value to the current value in cases where we can't get it
            // from the database.  In this case not only will we notify through 'bRet' but we
            // will leave the current default value in tact for it's return of place
            int intValue = value ? 1 : 0;

            GetValue(tableIndex, rowIndex, columnIndex, ref intValue);
            value = (intValue == 0) ? false : true;

            return bRet;
        }


        /// <summary>
        /// float.TryParse uses the current culture, so the running machine's number format decides
        /// how text such as "1.5" is read.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref float value)
        {
            bool bRet = false;
            string sValue = string.Empty;

            bRet = GetValue(tableIndex, rowIndex, columnIndex, ref sValue);

            if (bRet == true)
            {
                float newValue;

                if (float.TryParse(sValue, out newValue))
                {
                    value = newValue;
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }


        /// <summary>
        /// The double reader behind the form location getters; it follows the same rules as the
        /// float one.
        /// </summary>
        protected bool GetValue(int tableIndex, int rowIndex, int columnIndex, ref double value)
        {
            bool bRet = false;
            string sValue = string.Empty;

            bRet = GetValue(tableIndex, rowIndex, columnIndex, ref sValue);

            if (bRet == true)
            {
                double newValue;

                if (double.TryParse(sValue, out newValue))
                {
                    value = newValue;
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }
		#endregion
		#region public int SetValue	for all supported data types
        // only really used by consumer;
        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, string value)
        {
            bool bRet = false;

            // Writes are accepted under the same bounds as reads, including the m_itemCounts
            // column limit; the return value says the cell was in range, not that its content
            // changed. The value is assigned as an object, so the column type from the schema
            // governs how it is stored, and a value the column cannot take throws.
            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex] = value;
                bRet = true;
            }

            return bRet;
        }

        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, int value)
        {
            bool bRet = false;

            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex] = value;
                bRet = true;
            }

            return bRet;
        }

        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, uint value)
        {
            bool bRet = false;

            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex] = value;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Booleans go through the int writer as 1 or 0, matching the bool reader.
        /// </summary>
        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, bool value)
        {
            int intValue = value ? 1 : 0;

            return SetValue(tableIndex, rowIndex, columnIndex, intValue);
        }


        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, float value)
        {
            bool bRet = false;

            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex] = value;
                bRet = true;
            }

            return bRet;
        }


        protected bool SetValue(int tableIndex, int rowIndex, int columnIndex, double value)
        {
            bool bRet = false;

            if ((m_configData != null) &&
                (tableIndex >= 0) && (tableIndex < m_configData.Tables.Count) &&
                (rowIndex >= 0) && (rowIndex < m_configData.Tables[tableIndex].Rows.Count) &&
                (columnIndex >= 0) && (columnIndex < m_itemCounts[tableIndex]))
            {
                m_configData.Tables[tableIndex].Rows[rowIndex][columnIndex] = value;
                bRet = true;
            }

            return bRet;
        }
		#endregion

		#region GetTableIndex
        /// <summary>
        /// Linear search by exact, case-sensitive table name; returns -1 when the name is absent,
        /// which the range checks in GetValue and SetValue reject, though most callers first pass
        /// it to GetColumnIndex, which throws.
        /// </summary>
        protected int GetTableIndex(string tableName)
        {
            int tableIndex = -1;

            if (m_configData != null)
            {
                for (int i = 0; i < m_configData.Tables.Count; ++i)
                {
                    if (tableName.Equals(m_configData.Tables[i].TableName))
                    {
                        tableIndex = i;
                        break;
                    }
                }
            }

            return tableIndex;
        }
        #endregion

		#region GetRowIndex
        /// <summary>
        /// Finds the first row of the channel table whose id item equals channel. The table name is
        /// checked too, so a lookup against any other table returns -1, as does a channel of -1.
        /// </summary>
        protected int GetRowIndex(int tableIndex, int channel)
        {
            int rowIndex = -1;
            // Resolved before the checks below, so a table without an id item throws here rather
            // than returning -1.
            int chColumnIndex = GetColumnIndex(tableIndex, TABLE_CHANNEL_ITEM_ID);

            if (m_configData != null && tableIndex >= 0 && tableIndex < m_configData.Tables.Count &&
                m_configData.Tables[tableIndex].TableName.Equals("channel") &&
                chColumnIndex != -1 && channel != -1)
            {
                for (int j = 0; j < m_configData.Tables[tableIndex].Rows.Count; ++j)
                {
                    int ch = -1;
                    // Each row's id is read as an integer with -1 preset, so a blank or
                    // non-numeric id never matches a real channel.
                    GetValue(tableIndex, j, chColumnIndex, ref ch);
                    if (ch == channel)
                    {
                        rowIndex = j;
                        break;
                    }
                }
            }

            return rowIndex;
        }

        /// <summary>
        /// Finds the first row of daqm2_channel_probe whose channel and probe items both match; the
        /// probe type is first turned into the text stored in the probe column.
        /// </summary>
        protected int GetRowIndex(int tableIndex, int channel, TraceProbe.TraceProbeType probeType)
        {
            int rowIndex = -1;
            int chColumnIndex = GetColumnIndex(tableIndex, "channel");
            int probeColumnIndex = GetColumnIndex(tableIndex, TABLE_DAQM2_CHANNEL_PROBE_ITEM_PROBE);
            string probeText = null;
            
            // Only four probe types have stored text: the 100 vacuum probe is stored as "vacuum"
            // and the pressure probes by range, e.g. PROBE_PRESSURE_500 as "pressure500". Any
            // other type leaves probeText null and the lookup returns -1.
            switch ( probeType )
            {
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                    probeText = TABLE_UNITS_ITEM_VACUUM;
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                    probeText = "pressure100";
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                    probeText = "pressure500";
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    probeText = "pressure5000";
                    break;
                default:
                    break;
            }

            if (m_configData != null && tableIndex >= 0 && tableIndex < m_configData.Tables.Count &&
                m_configData.Tables[tableIndex].TableName.Equals(TABLE_DAQM2_CHANNEL_PROBE) &&
                chColumnIndex != -1 && probeColumnIndex != -1 && channel != -1 && !string.IsNullOrEmpty(probeText))
            {
                for (int j = 0; j < m_configData.Tables[tableIndex].Rows.Count; ++j)
                {
                    int ch = -1;
                    string probe = string.Empty;
                    GetValue(tableIndex, j, chColumnIndex, ref ch);
                    GetValue(tableIndex, j, probeColumnIndex, ref probe);
                    // The string comparison is exact and case-sensitive, so the probe text in the
                    // file must match these tokens letter for letter.
                    if ((ch == channel) && (probe.Equals(probeText)))
                    {
                        rowIndex = j;
                        break;
                    }
                }
            }

            return rowIndex;
        }

        #endregion

		#region GetColumnIndex
        /// <summary>
        /// Matches the item name against each column's Caption, which in ADO.NET falls back to the
        /// column name when no caption is set. Unlike the table and row lookups, a miss does not
        /// return -1 but throws an Exception naming the table and item, so a file lacking an
        /// expected item makes the calling getter or setter throw.
        /// </summary>
        protected int GetColumnIndex(int tableIndex, string itemName)
        {
            int columnIndex = -1;

            if (m_configData != null &&
                tableIndex >= 0 && tableIndex < m_configData.Tables.Count)
            {
                for (int i = 0; i < m_configData.Tables[tableIndex].Columns.Count; ++i)
                {
                    if (itemName.Equals(m_configData.Tables[tableIndex].Columns[i].Caption))
                    {
                        columnIndex = i;
                        break;
                    }
                }
            }

			if (columnIndex == -1)
			{
				throw new Exception(m_configData.Tables[tableIndex].TableName + " table does not contain item " + itemName);
			}

            return columnIndex;
        }
        #endregion

        /// <summary>
        /// Picks the offset or gain column for one of the four supported probes in the channel
        /// table; any other probe type throws "Invalid Probe Type".
        /// </summary>
        protected Int32 ProbeToColumnIndex(Int32 tableIndex, TraceProbe.TraceProbeType probeType, bool offset)
        {
            Int32 columnIndex = 0;

            switch (probeType)
            {
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                    columnIndex = GetColumnIndex(tableIndex, offset ? TABLE_CHANNEL_ITEM_VACUUM100_OFFSET : TABLE_CHANNEL_ITEM_VACUUM100_GAIN);
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                    columnIndex = GetColumnIndex(tableIndex, offset ? TABLE_CHANNEL_ITEM_PRESSURE100_OFFSET : TABLE_CHANNEL_ITEM_PRESSURE100_GAIN);
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                    columnIndex = GetColumnIndex(tableIndex, offset ? TABLE_CHANNEL_ITEM_PRESSURE500_OFFSET : TABLE_CHANNEL_ITEM_PRESSURE500_GAIN);
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    columnIndex = GetColumnIndex(tableIndex, offset ? TABLE_CHANNEL_ITEM_PRESSURE5000_OFFSET : TABLE_CHANNEL_ITEM_PRESSURE5000_GAIN);
                    break;
                default:
                    throw new Exception("Invalid Probe Type");
            }

            return columnIndex;
        }

		#region DisplaySettingsToColumnIndex
        /// <summary>
        /// Maps each DisplaySetting member to its item in the display table; an unlisted member
        /// throws, and the name lookup throws if the item is absent.
        /// </summary>
        protected int DisplaySettingsToColumnIndex(int tableIndex, DisplaySetting displaySettings)
        {
            string columnText;

            switch (displaySettings)
            {
                case DisplaySetting.DisplaySetting_Details:
                    columnText = TABLE_DISPLAY_ITEM_DETAILS;
                    break;
                case DisplaySetting.DisplaySetting_Grid:
                    columnText = TABLE_DISPLAY_ITEM_GRID;
                    break;
                case DisplaySetting.DisplaySetting_InvertColors:
                    columnText = TABLE_DISPLAY_ITEM_INVERTCOLORS;
                    break;
                case DisplaySetting.DisplaySetting_RPM:
                    columnText = TABLE_DISPLAY_ITEM_RPM;
                    break;
                default:
                    throw new Exception("Invalid display settings");
            }

            return GetColumnIndex(tableIndex, columnText);
        }

		#endregion

		#region DisplayUnitsSettingsToColumnIndex		for now, only 2 items per display unit, but there may be more in the future
        /// <summary>
        /// Only Display and Setup map to items; any other member throws.
        /// </summary>
        protected int DisplayUnitSettingsToColumnIndex(int tableIndex, DisplayUnitsSettings displayUnitSettings)
        {
            string columnText;

            switch (displayUnitSettings)
            {
                case DisplayUnitsSettings.DisplayUnitsSettings_Display:
                    columnText = TABLE_DISPLAYUNITS_ITEM_DISLAY;
                    break;
                case DisplayUnitsSettings.DisplayUnitsSettings_Setup:
                    columnText = TABLE_DISPLAYUNITS_ITEM_SETUP;
                    break;
                default:
                    throw new Exception("Invalid display unit settings");
            }

            return GetColumnIndex(tableIndex, columnText);
        }

		#endregion

        #region ValidateConfig					  validates number of rows and columns for the configuration data
        /// <summary>
        /// Structural check run after every read: exactly as many tables as m_rowCounts has
        /// entries, each with exactly its m_rowCounts rows, and each row at least its m_itemCounts
        /// items. Extra columns are accepted; a shortfall or a wrong row count throws with the
        /// table name, which ReadConfigFileAndVersion wraps and LoadConfigurationData treats as an
        /// unreadable file.
        /// </summary>
        protected void ValidateConfig(string filePath, DataSet config)
        {
            // we're done if null
            if (config == null)
            {
                throw new Exception(filePath + " is invalid. Invalid config reference.");
            }

            // compare number of tables from dataset to our member var
            if (config.Tables.Count != m_rowCounts.Length)
            {
                throw new Exception(filePath + " is invalid. Invalid number of tables.");
            }

            // now compare each table's row and columns
            for (int i = 0; i < config.Tables.Count; ++i)
            {
                // Tables are matched to the arrays by position, so a schema whose tables come in a
                // different order can fail here even with the right contents.
                if (config.Tables[i].Rows.Count == m_rowCounts[i])
                {
                    for (int j = 0; j < config.Tables[i].Rows.Count; ++j)
                    {
                        // ItemArray length is the table's column count, the same for every row, so
                        // in effect this checks the table's width once per row.
                        if (config.Tables[i].Rows[j].ItemArray.Length < m_itemCounts[i])
                        {
                            throw new Exception(filePath + " is invalid. Table " + config.Tables[i].TableName + " row " + j + " has invalid item count.");
                        }
                    }
                }
                else
                {
                    throw new Exception(filePath + " is invalid. Table " + config.Tables[i].TableName + " has invalid row count.");
                }
            }
        }
        #endregion

		#endregion
	
		#region member variable declaration

        /// <summary>
        /// Holds the single instance; volatile so the unlocked read in Instance sees a fully
        /// published object. The finalizer sets it back to null.
        /// </summary>
        private static volatile IScopeConfiguration m_instance = null;

		/// <summary>
		/// Lock object used only by Instance to serialise creation.
		/// </summary>
		private static Object syncRoot = new Object();
		
		#endregion	// member variable declaration

	}	// class ScopeConfiguration

}
