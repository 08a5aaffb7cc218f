namespace Dortatro.Scope.Common.Library.Interfaces
{
    /// <summary>
    /// On/off display options stored in the "display" table of Scope.config.
    /// </summary>
    public enum DisplaySetting
    {
        DisplaySetting_RPM,
        DisplaySetting_Grid,
        DisplaySetting_InvertColors,
        DisplaySetting_Details
    }

    /// <summary>
    /// The two ShowUnits choices stored in the "displayunits" table: trace setup and display.
    /// </summary>
    public enum DisplayUnitsSettings
    {
        DisplayUnitsSettings_Setup,
        DisplayUnitsSettings_Display
    }

    /// <summary>
    /// Raised after the configuration file has been read and validated.
    /// </summary>
    public delegate void LoadScopeConfigurationComplete();

    /// <summary>
    /// Raised after the configuration file has been written.
    /// </summary>
    public delegate void SaveScopeConfigurationComplete();

    /// <summary>
    /// The user's scope configuration (Scope.config). Every setter saves the file when the value
    /// changes.
    /// </summary>
    public interface IScopeConfiguration
    {
        event LoadScopeConfigurationComplete OnLoadScopeConfigurationComplete;
        event SaveScopeConfigurationComplete OnSaveScopeConfigurationComplete;
        string GetSaveDirectory();
        string GetSaveDirectory(ScopeInstanceType instanceType);
        void SetSaveDirectory(ScopeInstanceType instanceType, string newDirectory);
        bool GetDisplaySetting(DisplaySetting displaySetting);
        void SetDisplaySetting(DisplaySetting displaySetting, bool setting);
        void GetLayoutSettings(out bool allInOne, out int rows, out int cols);
        void SetLayoutSettings(bool allInOne, int rows, int cols);
        int GetDisplayUnitsSetting(DisplayUnitsSettings displayUnitsSetting);
        void SetDisplayUnitsSetting(DisplayUnitsSettings displayUnitsSetting, int setting);
        VacuumUnits GetVacuumUnitsSettings();
        PressureUnits GetPressureUnitsSettings();
        TemperatureUnits GetTemperatureUnitsSettings();
        void SetVacuumUnitsSetting(VacuumUnits vacuumUnits);
        void SetPressureUnitsSetting(PressureUnits pressureUnits);
        void SetTemperatureUnitsSetting(TemperatureUnits temperatureUnits);
        SnapshotPercentAfter GetSnapshotSetting();
        void SetSnapshotSetting(SnapshotPercentAfter setting);
        void GetRpmStringLocation(out double xPercent, out double yPercent);
        void SetRpmStringLocation(double xPercent, double yPercent);
        void GetFormCenterLocationPercent(string formName, out double xPercent, out double yPercent);
        void SetFormCenterLocationPercent(string formName, double xPercent, double yPercent);
        Ignition GetIgnitionSettings();
        void SetIgnitionSettings(Ignition ignition);
        float GetLSPIProbeOffset(int channel, TraceProbe.TraceProbeType probeType);
        void SetLSPIProbeOffset(int channel, TraceProbe.TraceProbeType probeType, float offset);
        float GetLSPIProbeGain(int channel, TraceProbe.TraceProbeType probeType);
        void SetLSPIProbeGain(int channel, TraceProbe.TraceProbeType probeType, float gain);
        int GetLSPILeadResistance();
        void SetLSPILeadResistance(int leadResistance);
        float[] GetDAQM2ProbeOffsets(int channel, TraceProbe.TraceProbeType probeType);
        void SetDAQM2ProbeOffsets(int channel, TraceProbe.TraceProbeType probeType, float[] offsets);
        float[] GetDAQM2OhmsResistance();
        void SetDAQM2OhmsResistance(float[] resistances);
    }
}
