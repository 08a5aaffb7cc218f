using System.Windows.Forms;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// The setup page for the units.
    /// </summary>
    internal class SetupUnitsTab : TabPage
    {
        /// <summary>
        /// The page holds no controls. SetupTab sets its caption.
        /// </summary>
        public SetupUnitsTab()
        {
        }
    }
}
