/*
 * Builds a tabbed view dialog whose buttons mirror and change the scope page's view choices held
 * by the presentation commands. Every button is made through the same helper and shares one click
 * handler. The handler flips or sets the matching value on the commands and then rereads every
 * value into the buttons' selected state. Assigning the commands or new settings also triggers
 * that reread. Inverting colours additionally raises the colour scheme event so listeners get the
 * new scheme.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// View dialog with the Display (grid, RPM, digital + KV, inverted colours), Layout (number of
    /// trace windows) and Units (full scale or per division) tabs. Its choices act on the scope
    /// page through the presentation commands.
    /// </summary>
    public class ViewForm : ScopeDialogForm
    {
        private readonly SelectedButton gridButton;
        private readonly SelectedButton rpmButton;
        private readonly SelectedButton digitalButton;
        private readonly SelectedButton invertButton;
        /// <summary>
        /// Fixed at four layout choices; each button's Tag holds its window count, 1 to 4, which
        /// the click handler reads back.
        /// </summary>
        private readonly SelectedButton[] layoutButtons = new SelectedButton[4];
        /// <summary>
        /// Two buttons per group, each tagged with its ShowUnits value; the click handler tells the
        /// groups apart with Array.IndexOf on these arrays.
        /// </summary>
        private readonly SelectedButton[] setupUnitsButtons;
        private readonly SelectedButton[] displayUnitsButtons;
        /// <summary>
        /// Set once in the constructor from the hardware type: only LSPI, M4 and M5 count as
        /// ignition hardware.
        /// </summary>
        private readonly bool ignitionHardware;
        private IScopePresentationCommands scopePresentationCommands;

        /// <summary>
        /// Raised with the colour scheme to use after the colours were inverted or restored.
        /// </summary>
        public event ColorSchemeChangeEvent OnColorSchemeChangeEvent;

        /// <summary>
        /// Creates the form; layouts with more windows than traces are not offered, and the
        /// digital + KV view only on the scopes that have ignition sweeps.
        /// </summary>
        public ViewForm(int numberOfTraces, ScopeHardwareType hardwareType)
            : base("ViewForm", true, Resources.ViewForm_BackButtonText, Resources.ViewForm_BackButtonToolTip,
                   Resources.ViewForm_ExitButtonText, Resources.ViewForm_ExitButtonToolTip)
        {
            // Layout is suspended while the tabs and buttons are added; ResumeLayout(false) at the
            // end lifts the suspension without forcing an immediate layout pass.
            SuspendLayout();
            Text = Resources.ViewFormText;
            Icon = Resources.TitleBar_ViewIcon;
            ignitionHardware = hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                               hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                               hardwareType == ScopeHardwareType.ScopeHardwareType_M5;
            tabMain.Size = new Size(284, 200);

            GroupBox group = AddGroup(AddTab(Resources.ViewForm_DisplayTabText), Resources.ViewForm_DisplaySettingsGroupText, 6, 6, 264, 155);
            gridButton = AddToggle(group, Resources.ViewForm_ShowGridButtonText, 0);
            rpmButton = AddToggle(group, Resources.ViewForm_ShowRPMButtonText, 1);
            digitalButton = AddToggle(group, Resources.ViewForm_ShowDigitalKVButtonText, 2);
            invertButton = AddToggle(group, Resources.ViewForm_InvertColorsButtonText, 3);

            group = AddGroup(AddTab(Resources.ViewForm_LayoutTabText), Resources.ViewForm_TraceWindowsGroupText, 6, 6, 264, 155);
            string[] layoutTexts = { Resources.ViewForm_1WindowButtonText, Resources.ViewForm_2WindowsButtonText,
                                     Resources.ViewForm_3WindowsButtonText, Resources.ViewForm_4WindowsButtonText };
            Image[] layoutImages = { Resources.tripoli_button_window_1_16x16, Resources.tripoli_button_window_2x1_16x16,
                                     Resources.tripoli_button_window_3x1_16x16, Resources.tripoli_button_window_4x1_16x16 };
            for (int i = 0; i < layoutButtons.Length; i++)
            {
                // Single is all traces in one window; the others stack one window per trace.
                layoutButtons[i] = AddToggle(group, layoutTexts[i], i);
                layoutButtons[i].Tag = i + 1;
                layoutButtons[i].Image = layoutImages[i];
                layoutButtons[i].TextImageRelation = TextImageRelation.ImageBeforeText;
                // Layouts needing more windows than there are traces stay disabled: with 2 traces
                // only the 1- and 2-window buttons are enabled.
                layoutButtons[i].Enabled = (i + 1) <= numberOfTraces;
            }

            TabPage unitsTab = AddTab(Resources.ViewForm_UnitsTabText);
            setupUnitsButtons = AddUnits(AddGroup(unitsTab, Resources.ViewForm_TraceSetupGroupText, 6, 6, 264, 55));
            // Placed at y 66, just below the first units group (y 6, height 55), on the same tab.
            displayUnitsButtons = AddUnits(AddGroup(unitsTab, Resources.ViewForm_DisplaySettingsGroupText, 6, 66, 264, 55));
            SetContent(tabMain);
            ResumeLayout(false);
        }

        /// <summary>The business settings commands of the scope page.</summary>
        public IScopeBusinessSettingsCommands SettingsCommands { private get; set; }

        /// <summary>The scope page, which holds the view choices.</summary>
        public IScopePresentationCommands ScopePresentationCommands
        {
            private get { return scopePresentationCommands; }
            set
            {
                // The field is stored before the refresh, because DisplaySettings reads it and
                // does nothing while it is null.
                scopePresentationCommands = value;
                DisplaySettings();
            }
        }

        /// <summary>
        /// The current settings; each assignment refreshes the choices shown.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                // Recomputed on each assignment: null settings, non-ignition hardware or a
                // non-ignition scope type all make the digital + KV button unmodifiable.
                digitalButton.Modifiable = ignitionHardware && value != null && value.ScopeType == ScopeType.ScopeType_IgnitionScope;
                if (value != null)
                {
                    SetTitle(value, Resources.ViewFormText);
                }
                DisplaySettings();
            }
        }


        private SelectedButton AddToggle(GroupBox group, string text, int row)
        {
            // Rows are 32 pixels apart from y 20, so row 3 sits at y 116 inside the 155-high
            // group; toggles carry no tag.
            return AddSelectedButton(group, text, null, new Point(8, 20 + row * 32), 248, ButtonClickHandler);
        }

        private SelectedButton[] AddUnits(GroupBox group)
        {
            return new SelectedButton[]
            {
                AddSelectedButton(group, Resources.ViewForm_FullScaleText, ShowUnits.FullScale, new Point(8, 20), 120, ButtonClickHandler),
                AddSelectedButton(group, Resources.ViewForm_PerDivisionText, ShowUnits.PerDivision, new Point(136, 20), 120, ButtonClickHandler)
            };
        }

        private void ButtonClickHandler(object sender, EventArgs e)
        {
            // Without commands a click changes nothing and skips the refresh.
            IScopePresentationCommands commands = ScopePresentationCommands;
            if (commands == null)
            {
                return;
            }
            // Senders are matched by reference in this order; anything not matched above the final
            // else is taken to be a layout button with an int Tag.
            if (sender == gridButton)
            {
                commands.Grid = !commands.Grid;
            }
            else if (sender == rpmButton)
            {
                commands.RpmVisible = !commands.RpmVisible;
            }
            else if (sender == digitalButton)
            {
                commands.DigitalISVisible = !commands.DigitalISVisible;
            }
            else if (sender == invertButton)
            {
                // The page only rebuilds its own colour set; the scheme event hands the new colours
                // to the graphs and tool strips.
                commands.InvertColors = !commands.InvertColors;
                // The event is raised after the flip, so the scheme passed follows the new
                // InvertColors value.
                if (OnColorSchemeChangeEvent != null)
                {
                    OnColorSchemeChangeEvent(this, commands.InvertColors ? ColorScheme.Inverse : ColorScheme.Default);
                }
            }
            else if (Array.IndexOf(setupUnitsButtons, sender) >= 0)
            {
                commands.ShowTraceScaleSetupAs = (ShowUnits)((Control)sender).Tag;
            }
            else if (Array.IndexOf(displayUnitsButtons, sender) >= 0)
            {
                commands.ShowTraceScaleDisplayAs = (ShowUnits)((Control)sender).Tag;
            }
            else
            {
                int windows = (int)((Control)sender).Tag;
                // One window means all traces in one; otherwise one column of that many rows, e.g.
                // Tag 3 gives SetRowsColumns(false, 3, 1).
                commands.SetRowsColumns(windows == 1, windows, 1);
            }
            // Every button is refreshed, not just the sender, so the mutually exclusive layout and
            // units choices drop their old selection.
            DisplaySettings();
        }

        private void DisplaySettings()
        {
            IScopePresentationCommands commands = ScopePresentationCommands;
            if (commands != null)
            {
                gridButton.Selected = commands.Grid;
                rpmButton.Selected = commands.RpmVisible;
                digitalButton.Selected = commands.DigitalISVisible;
                invertButton.Selected = commands.InvertColors;
                for (int i = 0; i < layoutButtons.Length; i++)
                {
                    // All-in-one selects only the first button; otherwise the button whose count
                    // equals Rows times Columns, excluding the first, so a 3 by 1 grid selects the
                    // 3-window button and a 1 by 1 grid that is not all-in-one selects none.
                    layoutButtons[i].Selected = commands.AllInOne ? (i == 0) : (commands.Rows * commands.Columns == i + 1 && i > 0);
                }
                foreach (SelectedButton button in setupUnitsButtons)
                {
                    // Tag holds a boxed ShowUnits, so Equals compares enum values; a value
                    // matching neither tag leaves both buttons unselected.
                    button.Selected = button.Tag.Equals(commands.ShowTraceScaleSetupAs);
                }
                foreach (SelectedButton button in displayUnitsButtons)
                {
                    button.Selected = button.Tag.Equals(commands.ShowTraceScaleDisplayAs);
                }
            }
        }
    }
}
