using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Tool strip with the Configuration button, which opens the preference menu of the scope page.
    /// </summary>
    public class Preferences : ScopeToolStrip
    {
        /// <summary>
        /// Creates the strip.
        /// </summary>
        public Preferences()
        {
            AddButton(Resources.SettingsToolStrip_ConfigurationButton, Resources.tripoli_button_setup_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowPreferenceForm();
                }
            });
        }
    }
}
