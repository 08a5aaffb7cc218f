/*
 * Builds a page holding a tab control with three child pages for units, ignition system and
 * colors. Layout is suspended on every control before any property is set and resumed only after
 * the tab control is placed on this page, so the settings apply in one layout pass rather than one
 * per property.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// The setup page that holds the units, ignition system and colors pages.
    /// </summary>
    internal class SetupTab : TabPage
    {
        private TabControl m_tabControl;
        private SetupUnitsTab m_tabUnits;
        private SetupIgnitionSystemTab m_tabIgnitionSystem;
        private SetupColorsTab m_tabColors;

        public SetupTab()
        {
            m_tabControl = new TabControl();
            m_tabUnits = new SetupUnitsTab();
            m_tabIgnitionSystem = new SetupIgnitionSystemTab();
            m_tabColors = new SetupColorsTab();

            m_tabControl.SuspendLayout();
            m_tabUnits.SuspendLayout();
            m_tabIgnitionSystem.SuspendLayout();
            m_tabColors.SuspendLayout();
            SuspendLayout();

            // 
            // m_tabControl
            // 
            m_tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // Tabs appear in the order they are added, so Units is index 0 and is the page that
            // SelectedIndex = 0 shows first.
            m_tabControl.Controls.Add(m_tabUnits);
            m_tabControl.Controls.Add(m_tabIgnitionSystem);
            m_tabControl.Controls.Add(m_tabColors);
            m_tabControl.Location = new Point(0, 0);
            m_tabControl.Name = "m_tabControl";
            m_tabControl.SelectedIndex = 0;
            // The tab control is anchored top-left with a fixed 799 by 464 size and no docking, so
            // it does not grow or shrink with this page.
            m_tabControl.Size = new Size(799, 464);
            m_tabControl.TabIndex = 0;

            // 
            // m_tabUnits
            // 
            m_tabUnits.Location = new Point(4, 22);
            m_tabUnits.Name = "m_tabUnits";
            m_tabUnits.Padding = new Padding(3);
            // Each child page sits at (4, 22) with size 791 by 438, which leaves 799 - 791 = 8
            // pixels for two 4-pixel side margins and 464 - 438 = 26 pixels for 22 pixels of tab
            // headers above plus a 4-pixel margin below.
            m_tabUnits.Size = new Size(791, 438);
            m_tabUnits.TabIndex = 1;
            m_tabUnits.Text = "Units";
            m_tabUnits.UseVisualStyleBackColor = true;

            // 
            // m_tabIgnitionSystem
            // 
            m_tabIgnitionSystem.Location = new Point(4, 22);
            m_tabIgnitionSystem.Name = "m_tabIgnitionSystem";
            m_tabIgnitionSystem.Padding = new Padding(3);
            m_tabIgnitionSystem.Size = new Size(791, 438);
            m_tabIgnitionSystem.TabIndex = 1;
            m_tabIgnitionSystem.Text = "Ignition System";
            m_tabIgnitionSystem.UseVisualStyleBackColor = true;

            // 
            // m_tabColors
            // 
            m_tabColors.Location = new Point(4, 22);
            m_tabColors.Name = "m_tabColors";
            m_tabColors.Padding = new Padding(3);
            m_tabColors.Size = new Size(791, 438);
            m_tabColors.TabIndex = 1;
            m_tabColors.Text = "Colors";
            m_tabColors.UseVisualStyleBackColor = true;

            // 
            // SetupTab
            // 
            Controls.Add(m_tabControl);

            m_tabControl.ResumeLayout();
            m_tabUnits.ResumeLayout();
            m_tabIgnitionSystem.ResumeLayout();
            m_tabColors.ResumeLayout();
            ResumeLayout();
        }
    }
}
