using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Tool strip with the View button (view dialog) and the Refresh button (restarts the digital
    /// minimum and maximum values).
    /// </summary>
    public class ViewToolStrip : ScopeToolStrip
    {
        /// <summary>
        /// Creates the strip.
        /// </summary>
        public ViewToolStrip()
        {
            AddButton(Resources.ViewToolStrip_ViewButton, Resources.tripoli_button_view_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowViewForm(0);
                }
            });
            AddButton(Resources.ViewToolStrip_RefreshButton, Resources.tripoli_button_refresh_16x16, Resources.ViewToolStrip_RefreshButtonToolTip,
                      delegate { ResetDigitalMinMax(); });
        }

        /// <summary>
        /// Sets the scope back to its initial state: the digital minimum and maximum values start again.
        /// </summary>
        public void ResetDigitalMinMax()
        {
            if (SettingsCommands != null)
            {
                SettingsCommands.ResetDigitalMinMax();
            }
        }
    }
}
