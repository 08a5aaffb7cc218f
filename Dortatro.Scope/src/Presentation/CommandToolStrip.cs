using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Tool strip with the File, Print, Print Preview, Setup and Power Off buttons.
    /// </summary>
    public class CommandToolStrip : ScopeToolStrip
    {
        private readonly ToolStripButton fileButton;
        private readonly ToolStripButton printPreviewButton;
        private readonly ToolStripButton powerOffButton;

        /// <summary>
        /// Raised by Print Preview with the ink-saving colour scheme, and with the standard one
        /// when the preview is turned off.
        /// </summary>
        public event ColorSchemeChangeEvent OnColorSchemeChangeEvent;

        /// <summary>
        /// Creates the strip.
        /// </summary>
        public CommandToolStrip()
        {
            fileButton = AddButton(Resources.CommandToolStrip_FileButtonText, Resources.tripoli_button_save_16x16,
                                   Resources.CommandToolStrip_FileButtonToolTip, delegate { ShowFileWindow(); });
            AddButton(Resources.CommandToolStrip_PrintButtonText, Resources.tripoli_button_print_16x16, Resources.CommandToolStrip_PrintButtonToolTip, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.Print();
                }
            });
            printPreviewButton = AddButton(Resources.CommandToolStrip_PrintPreviewButtonText, null, Resources.CommandToolStrip_PrintPreviewButtonToolTip, delegate
            {
                if (OnColorSchemeChangeEvent != null)
                {
                    OnColorSchemeChangeEvent(this, printPreviewButton.Checked ? ColorScheme.DefaultInverse : ColorScheme.DefaultStandard);
                }
            });
            printPreviewButton.CheckOnClick = true;
            AddButton(Resources.CommandToolStrip_SetupButtonText, Resources.tripoli_button_properties_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowSetupForm(0);
                }
            });
            powerOffButton = AddButton(Resources.CommandToolStrip_PowerOffButtonText, null, null, delegate
            {
                IScopeBusiness business = SettingsCommands as IScopeBusiness;
                if (business != null)
                {
                    business.PowerOff();
                }
            });
        }

        /// <summary>The playback commands of the scope page.</summary>
        public IScopePresentationPlaybackCommands PlaybackCommands { private get; set; }

        /// <summary>The scope page, which saves the files.</summary>
        public IScopePresentation PresentationCommands { private get; set; }

        /// <summary>The colours of the file dialog.</summary>
        public ColorSettings ColorSettings { private get; set; }

        /// <summary>
        /// The current settings: the digital meter saves no files, and only the LSPI, M4 and M5
        /// scopes can be powered off.
        /// </summary>
        public override ScopeSettings ScopeSettings
        {
            set
            {
                base.ScopeSettings = value;
                if (value != null)
                {
                    fileButton.Visible = value.ScopeType != ScopeType.ScopeType_DigitalMeter;
                    powerOffButton.Visible = value.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                                             value.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                                             value.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5;
                }
            }
        }

        /// <summary>
        /// Opens the file dialog and runs the save chosen there.
        /// </summary>
        public void ShowFileWindow()
        {
            if (PresentationCommands != null)
            {
                using (FileForm fileForm = new FileForm(PresentationCommands))
                {
                    fileForm.ColorSettings = ColorSettings;
                    fileForm.ShowDialog(this);
                    if (fileForm.SelectedSave != null)
                    {
                        fileForm.SelectedSave();
                    }
                }
            }
        }
    }
}
