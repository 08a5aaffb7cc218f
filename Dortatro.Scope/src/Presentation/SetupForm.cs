/*
 * Setup dialog whose tabs, groups and buttons are all built in the constructor. Each choice is a
 * SelectedButton whose Tag holds the enum value it stands for. A click sends that value to
 * SettingsCommands, picked by the tag's type, and then DisplaySettings redraws every selection and
 * enabled state from scopeSettings and SettingsCommands. The cylinder and firing order buttons
 * open further dialogs through PresentationCommands, and an Exit from them closes this form as
 * well. DisplaySettings reads scopeSettings without a null check, so the ScopeSettings property
 * has to be assigned before any choice is clicked.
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
    /// Setup dialog with the Units, Snapshot and Ignition tabs. The Ignition tab is offered only for
    /// the LSPI, M4 and M5 scopes; its cylinder count, firing order and RPM factor are chosen in the
    /// CylinderForm and FiringOrderForm dialogs.
    /// </summary>
    public class SetupForm : ScopeDialogForm
    {
        /// <summary>
        /// With the 5 pixel gap used in AddChoices, four buttons fit in a row: the last one ends at
        /// 8 + 3 * 113 + 108 = 455, inside the 464 wide groups.
        /// </summary>
        private const int ButtonWidth = 108;

        /// <summary>
        /// Built as a field and added to tabMain only for some hardware types. Its controls are
        /// still filled in by DisplaySettings when it is not shown.
        /// </summary>
        private readonly TabPage ignitionTab = new TabPage();
        /// <summary>
        /// Each array is in the same order as the values passed to AddChoices. For triggerButtons,
        /// index 0 is Coil and index 1 is Plug, and DisplaySettings relies on that order.
        /// </summary>
        private SelectedButton[] pressureButtons;
        private SelectedButton[] vacuumButtons;
        private SelectedButton[] temperatureButtons;
        private SelectedButton[] snapshotButtons;
        private SelectedButton[] typeButtons;
        private SelectedButton[] triggerButtons;
        private readonly Label descriptionLabel = new Label();
        private readonly Button cylinderButton = new Button();
        private readonly Button firingOrderButton = new Button();
        private readonly Button rpmFactorButton = new Button();
        private readonly ComboBox polarityComboBox = new ComboBox();
        private readonly Label rpmLabel = new Label();
        private ScopeSettings scopeSettings;

        /// <summary>
        /// Creates the form; the hardware type decides whether the Ignition tab is offered.
        /// </summary>
        public SetupForm(ScopeHardwareType hardwareType)
            : base("SetupForm", true, Resources.SetupForm_BackButtonText, Resources.SetupForm_BackButtonToolTip,
                   Resources.SetupForm_ExitButtonText, Resources.SetupForm_ExitButtonToolTip)
        {
            // Layout stays suspended while controls are added. ResumeLayout(false) at the end then
            // does not force an immediate layout pass.
            SuspendLayout();
            Text = Resources.SetupFormText;
            Icon = Resources.TitleBar_SetupIcon;
            // SetContent sizes the form from this: the client area becomes 508 wide, and the Back
            // and Exit buttons sit at y = 6 + 270 + 10 = 286.
            tabMain.Size = new Size(484, 270);

            TabPage unitsTab = AddTab(Resources.SetupForm_UnitsTabText);
            pressureButtons = AddChoices(AddGroup(unitsTab, Resources.SetupForm_PressureGroupText, 6, 6, 464, 55),
                new object[] { PressureUnits.psi, PressureUnits.kPa, PressureUnits.bar, PressureUnits.kgcm2 },
                Resources.SetupForm_PsiPressureUnitText, Resources.SetupForm_KPaPressureUnitText,
                Resources.SetupForm_BarPressureUnitText, Resources.SetupForm_KgPerCm2PressureUnitText);
            vacuumButtons = AddChoices(AddGroup(unitsTab, Resources.SetupForm_VacuumGroupText, 6, 66, 464, 55),
                new object[] { VacuumUnits.inHg, VacuumUnits.mmHg, VacuumUnits.kPa },
                Resources.SetupForm_InHgVacuumUnitText, Resources.SetupForm_MmHgVacuumUnitText, Resources.SetupForm_KPaVacuumUnitText);
            // This group has an empty caption.
            temperatureButtons = AddChoices(AddGroup(unitsTab, string.Empty, 6, 126, 464, 55),
                new object[] { TemperatureUnits.degC, TemperatureUnits.degF },
                Resources.SetupForm_DegCTemperatureUnitText, Resources.SetupForm_DegFTemperatureUnitText);

            TabPage snapshotTab = AddTab(Resources.SetupForm_SnapshotTabText);
            // A button's text is the enum member's underlying integer followed by "%", so the
            // labels follow the enum's own values.
            Array percents = Enum.GetValues(typeof(SnapshotPercentAfter));
            object[] percentValues = new object[percents.Length];
            string[] percentTexts = new string[percents.Length];
            for (int i = 0; i < percents.Length; i++)
            {
                percentValues[i] = percents.GetValue(i);
                percentTexts[i] = Convert.ToInt32(percentValues[i]) + "%";
            }
            // The height leaves one 30 pixel row for every four buttons, rounded up. For 5 values,
            // (5 + 3) / 4 = 2 rows, so the height is 25 + 60 = 85.
            snapshotButtons = AddChoices(AddGroup(snapshotTab, Resources.SetupForm_PercentAfterTriggerGroupText, 6, 6, 464,
                25 + 30 * ((percents.Length + 3) / 4)), percentValues, percentTexts);

            ignitionTab.Text = Resources.SetupForm_IgnitionTabText;
            typeButtons = AddChoices(AddGroup(ignitionTab, Resources.SetupForm_TypeGroupText, 6, 6, 464, 55),
                new object[] { Ignition.Type.Conventional, Ignition.Type.Direct, Ignition.Type.Other, Ignition.Type.WasteSpark },
                Resources.SetupForm_StandarButtonText, Resources.SetupForm_DirectButtonText,
                Resources.SetupForm_OtherButtonText, Resources.SetupForm_WasteSparkButtonText);
            // The three dialog button groups, at x 6, 163 and 320 and each 150 wide, leave 7 pixel
            // gaps between them.
            AddDialogButton(AddGroup(ignitionTab, Resources.SetupForm_CylinderGroupText, 6, 66, 150, 55), cylinderButton);
            AddDialogButton(AddGroup(ignitionTab, Resources.SetupForm_FiringOrderGroupText, 163, 66, 150, 55), firingOrderButton);
            AddDialogButton(AddGroup(ignitionTab, Resources.SetupForm_RpmFactorGroupText, 320, 66, 150, 55), rpmFactorButton);
            triggerButtons = AddChoices(AddGroup(ignitionTab, Resources.SetupForm_Number1TriggerGroupText, 6, 126, 228, 55),
                new object[] { Ignition.Number1Trigger.Coil, Ignition.Number1Trigger.Plug },
                Resources.SetupForm_CoilButtonText, Resources.SetupForm_PlugButtonText);
            // With DropDownList the user can pick only the polarity texts that DisplaySettings
            // puts in the list.
            polarityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Its own text colour: the form's light text colour would vanish on the white box.
            polarityComboBox.ForeColor = SystemColors.WindowText;
            polarityComboBox.Bounds = new Rectangle(8, 20, 212, 25);
            // SelectionChangeCommitted fires only on a change made by the user. Setting
            // SelectedItem in DisplaySettings therefore does not send the polarity back to
            // SettingsCommands.
            polarityComboBox.SelectionChangeCommitted += PolarityChangeCommitted;
            AddGroup(ignitionTab, Resources.SetupForm_PolarityGroupText, 242, 126, 228, 55).Controls.Add(polarityComboBox);
            rpmLabel.Bounds = new Rectangle(8, 18, 200, 20);
            rpmLabel.Paint += RpmLabelPaint;
            // Placed at the right end of the 464 wide RPM group, beside rpmLabel.
            descriptionLabel.Bounds = new Rectangle(420, 18, 36, 20);
            GroupBox rpmGroup = AddGroup(ignitionTab, Resources.SetupForm_RpmGroupText, 6, 186, 464, 48);
            rpmGroup.Controls.Add(rpmLabel);
            rpmGroup.Controls.Add(descriptionLabel);
            // Fills the label with the unknown-value dashes until the first RPM values arrive.
            RpmDataUpdate = null;
            if (hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                hardwareType == ScopeHardwareType.ScopeHardwareType_M5)
            {
                // For other hardware the form has only the Units and Snapshot tabs. Setting
                // SelectedIndex to 2 is then ignored by the base class.
                tabMain.TabPages.Add(ignitionTab);
            }
            // Must come after all tabs are added, because it sizes the form and places the Back
            // and Exit buttons from tabMain's bounds.
            SetContent(tabMain);
            ResumeLayout(false);
        }

        /// <summary>The business commands the choices are sent to.</summary>
        public IScopeBusinessSettingsCommands SettingsCommands { private get; set; }

        /// <summary>Used to ask for RPM values when the form must poll them itself.</summary>
        public IScopePresentationPlaybackCommands PlaybackCommands { private get; set; }

        /// <summary>Opens the cylinder and firing order dialogs.</summary>
        public IScopePresentationCommands PresentationCommands { private get; set; }

        /// <summary>
        /// True when the RPM strip is hidden, so no RPM values arrive unless the form asks for them.
        /// </summary>
        public bool FormMustRequestRpmUpdates { private get; set; }

        /// <summary>
        /// The current settings; each assignment refreshes the choices shown.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                // A null value clears the stored settings but leaves the shown choices and title
                // as they were.
                scopeSettings = value;
                if (scopeSettings != null)
                {
                    SetTitle(scopeSettings, Resources.SetupFormText);
                    DisplaySettings();
                }
            }
        }

        /// <summary>
        /// The latest RPM values; the first one is shown on the Ignition tab.
        /// </summary>
        public RpmValueList RpmDataUpdate
        {
            set
            {
                // Only the first value of the list is shown. A null or empty list shows the dashes
                // instead, for example "---- RPM"-style text followed by the RPM unit.
                rpmLabel.Text = ((value != null && value.Count > 0) ? value[0].Value.ToString() : Graph.Properties.TranslatedStrings.ValueUnknownDashes)
                                + " " + Resources.SetupForm_RpmText;
                // Invalidate causes a repaint, which runs RpmLabelPaint and may ask for the next
                // value.
                rpmLabel.Invalidate();
            }
        }


        /// <summary>
        /// Texts are matched to values by index, so there must be at least as many texts as values.
        /// Button i goes to column i % 4 and row i / 4. For example, i = 5 lands at x = 8 + 113 =
        /// 121 and y = 50.
        /// </summary>
        private SelectedButton[] AddChoices(GroupBox group, object[] values, params string[] texts)
        {
            SelectedButton[] buttons = new SelectedButton[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                buttons[i] = AddSelectedButton(group, texts[i], values[i], new Point(8 + (i % 4) * (ButtonWidth + 5), 20 + (i / 4) * 30),
                                               ButtonWidth, ChoiceClick);
            }
            return buttons;
        }

        private void AddDialogButton(GroupBox group, Button button)
        {
            button.Bounds = new Rectangle(8, 20, 134, 25);
            button.Click += DialogButtonClick;
            group.Controls.Add(button);
        }

        /// <summary>
        /// The tag's runtime type decides which command receives the value. The final else covers
        /// Ignition.Number1Trigger, the only other tag type this form creates. Nothing is sent or
        /// redrawn while SettingsCommands is null.
        /// </summary>
        private void ChoiceClick(object sender, EventArgs e)
        {
            object choice = ((Control)sender).Tag;
            if (SettingsCommands != null)
            {
                if (choice is PressureUnits)
                {
                    SettingsCommands.SetPressureUnits((PressureUnits)choice);
                }
                else if (choice is VacuumUnits)
                {
                    SettingsCommands.SetVacuumUnits((VacuumUnits)choice);
                }
                else if (choice is TemperatureUnits)
                {
                    SettingsCommands.SetTemperatureUnits((TemperatureUnits)choice);
                }
                else if (choice is SnapshotPercentAfter)
                {
                    SettingsCommands.SnapshotPercentAfter = (SnapshotPercentAfter)choice;
                }
                else if (choice is Ignition.Type)
                {
                    SettingsCommands.SetIgnitionType((Ignition.Type)choice);
                }
                else
                {
                    SettingsCommands.SetIgnitionNumberOneTrigger((Ignition.Number1Trigger)choice);
                }
                // The selection is redrawn from the settings rather than from the clicked button,
                // so a value the business side did not take is not shown as selected.
                DisplaySettings();
            }
        }

        /// <summary>
        /// Either dialog returns true when the user left it with Exit. This form then closes with
        /// Cancel too, so the exit reaches its own caller.
        /// </summary>
        private void DialogButtonClick(object sender, EventArgs e)
        {
            if (PresentationCommands != null)
            {
                // The cylinder form sets the cylinder count; the firing order form sets the firing
                // order, or the RPM factor for the Other ignition type.
                bool exit = (sender == cylinderButton) ? PresentationCommands.ShowIgnitionCylinderForm(true)
                                                       : PresentationCommands.ShowFiringOrderForm(true);
                if (exit)
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        }

        private void PolarityChangeCommitted(object sender, EventArgs e)
        {
            // SelectedItem is null when no entry is selected, and then nothing is sent.
            if (SettingsCommands != null && polarityComboBox.SelectedItem != null)
            {
                SettingsCommands.SetIgnitionPolarity((string)polarityComboBox.SelectedItem);
            }
        }

        private void RpmLabelPaint(object sender, PaintEventArgs e)
        {
            // Each paint asks for a new value, and its arrival paints again, for as long as the
            // Ignition tab is shown.
            if (FormMustRequestRpmUpdates && PlaybackCommands != null)
            {
                PlaybackCommands.RequestRpmUpdate();
            }
        }

        /// <summary>
        /// Equals on the boxed enum compares both type and value, so a tag only matches a current
        /// value of its own enum type. A button is shown selected even when it cannot be changed.
        /// </summary>
        private static void ShowChoice(SelectedButton button, object current, bool modifiable)
        {
            button.Modifiable = modifiable;
            button.Selected = button.Tag.Equals(current);
        }

        private void DisplaySettings()
        {
            foreach (SelectedButton button in pressureButtons)
            {
                ShowChoice(button, scopeSettings.PressureUnits, scopeSettings.HasPressureUnits);
            }
            foreach (SelectedButton button in vacuumButtons)
            {
                ShowChoice(button, scopeSettings.VacuumUnits, scopeSettings.HasVacuumUnits);
            }
            foreach (SelectedButton button in temperatureButtons)
            {
                ShowChoice(button, scopeSettings.TemperatureUnits, scopeSettings.HasTemperatureUnits);
            }
            // The snapshot selection comes from SettingsCommands, so these buttons keep their
            // previous state while it is null.
            if (SettingsCommands != null)
            {
                foreach (SelectedButton button in snapshotButtons)
                {
                    ShowChoice(button, SettingsCommands.SnapshotPercentAfter, scopeSettings.IsModifiablePercentAfterTrigger);
                }
            }

            Ignition ignition = scopeSettings.Ignition;
            // Without ignition data, the Ignition tab's controls keep whatever they showed before.
            if (ignition != null)
            {
                foreach (SelectedButton button in typeButtons)
                {
                    ShowChoice(button, ignition.IgnitionType, ignition.IsModifiableType);
                }
                // A trigger choice can be changed only when it is both supported and modifiable.
                // Index 0 is the Coil button and index 1 the Plug button.
                ShowChoice(triggerButtons[0], ignition.NumberOneTrigger, ignition.IsSupportedNumberOneTriggerCoil && ignition.IsModifiableNumberOneTriggerCoil);
                ShowChoice(triggerButtons[1], ignition.NumberOneTrigger, ignition.IsSupportedNumberOneTriggerPlug && ignition.IsModifiableNumberOneTriggerPlug);
                cylinderButton.Text = ignition.NumberOfCylinders.ToString();
                cylinderButton.Enabled = ignition.IsSupportedNumberOfCylinders && ignition.IsModifiableNumberOfCylinders;
                firingOrderButton.Text = ignition.FiringOrder;
                firingOrderButton.Enabled = ignition.IsSupportedFiringOrder && ignition.IsModifiableFiringOrder;
                rpmFactorButton.Text = ignition.GetRPMFactorText(ignition.RPMFactor);
                rpmFactorButton.Enabled = ignition.IsSupportedRPMFactor && ignition.IsModifiableRPMFactor;
                // The list is rebuilt for the current cylinder count on every refresh.
                polarityComboBox.Items.Clear();
                polarityComboBox.Items.AddRange(ignition.GetPolarityOrderTexts(ignition.NumberOfCylinders));
                // A polarity set with the cylinder count (alternating signs) may not be in the list.
                if (ignition.Polarity != string.Empty && !polarityComboBox.Items.Contains(ignition.Polarity))
                {
                    // Adding the current polarity keeps it selectable and visible. An empty
                    // polarity is never added.
                    polarityComboBox.Items.Add(ignition.Polarity);
                }
                polarityComboBox.SelectedItem = ignition.Polarity;
                polarityComboBox.Enabled = ignition.IsSupportedPolarity && ignition.IsModifiablePolarity;

                // The Conventional type has two descriptions, chosen by the number one trigger.
                // Other, and any type not listed here, shows the Other description.
                switch (ignition.IgnitionType)
                {
                    case Ignition.Type.Conventional:
                        descriptionLabel.Text = (ignition.NumberOneTrigger == Ignition.Number1Trigger.Coil) ?
                            Resources.SetupForm_StandardCoilDescriptionText : Resources.SetupForm_StandardPlugDescriptionText;
                        break;
                    case Ignition.Type.WasteSpark:
                        descriptionLabel.Text = Resources.SetupForm_WasteSparkDescriptionText;
                        break;
                    case Ignition.Type.Direct:
                        descriptionLabel.Text = Resources.SetupForm_DirectDescriptionText;
                        break;
                    default:
                        descriptionLabel.Text = Resources.SetupForm_OtherDescriptionText;
                        break;
                }
            }
        }
    }
}
