// Stand-in for the host's smaller interface assemblies (not part of this project):
// DortaTro.Interfaces.DaqDisplay, CommonControls, Configuration, SystemSettings,
// VehicleIdentification and AtlasResource. Written from the plug-in's callers only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DortaTro.Interfaces.DaqDisplay
{
    /// <summary>Creates the component-test scope viewer.</summary>
    public interface IScopeViewerService2
    {
        IScopeViewerForm2 CreateScopeViewerForm(Control parent, bool withHardware);
    }

    /// <summary>The component-test scope viewer form.</summary>
    public interface IScopeViewerForm2
    {
        Form Form { get; }
        void LoadSettings(Dictionary<string, string> settings);
        void ActiveModuleChanged(bool activate);
        void MeterStateChanged(MeterState meterState);
    }

    public enum MeterState { MeterState_Stopped, MeterState_Started }
}

namespace DortaTro.Interfaces.CommonControls
{
    /// <summary>Creates the host's list controls.</summary>
    public interface ICommonControlFactory
    {
        ISingleItemCommand2 CreateSingleItemCommand(Panel container);
    }

    public interface ICommonControl2
    {
        Control Control { get; }
    }

    /// <summary>A list of items of which the user picks one.</summary>
    public interface ISingleItemCommand2
    {
        void SetItems(IEnumerable<SelectionItem> items);
        event EventHandler<SelectionMadeEventArgs> SelectionMade;
    }

    public class SelectionItem
    {
        public SelectionItem(string displayValue, object value)
        {
            DisplayValue = displayValue;
            Value = value;
        }

        public string DisplayValue { get; private set; }
        public object Value { get; private set; }
        public bool Selected { get; set; }
    }

    public class SelectionMadeEventArgs : EventArgs
    {
        public SelectionMadeEventArgs(SelectionItem item)
        {
            SelectionItem = item;
        }

        public SelectionItem SelectionItem { get; private set; }
    }
}

namespace DortaTro.Interfaces.Configuration
{
    public interface IConfigurationService4
    {
        PresentationStyle PresentationStyle { get; }
    }

    public enum PresentationStyle { Style2010, Style2017, SX300 }
}

namespace DortaTro.Interfaces.SystemSettings
{
    public interface IBackupRestore
    {
        event EventHandler RestoreComplete;
    }
}

namespace DortaTro.Interfaces.VehicleIdentification
{
    public interface IVehicleAttributeSelector6
    {
        VehicleAttribute GetAttribute(string diagType, string attributeName);
    }

    public class VehicleAttribute
    {
        public string Value { get; set; }
    }
}

namespace DortaTro.Interfaces.AtlasResource
{
    public interface IAtlasResource
    {
        Color FormBackgroundColor { get; }
        Color FormForegroundColor { get; }
    }
}
