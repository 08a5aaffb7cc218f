/*
 * Fills the four-trace setup form from the shared scopeSettings: it sets the localized captions,
 * shows or hides the per-trace groups and buttons by scope type and by each trace's abilities,
 * builds one tab per trace, and sets the title, the scroll bars and the trace colors. Controls for
 * traces 1 to 4 are fixed fields, so a trace's position in Traces or its Id value chooses which
 * set of controls it drives. The Show...Form methods pass work to scopePresentationCommands and
 * close this form with Cancel when that call reports exit mode. SetupScrollBars sets each bar's
 * range, and UpdateScrollBarValues later writes the current values while the settingScrollBarValue
 * flag is raised.
 */
namespace Dortatro.Scope.Presentation
{
    using Dortatro.Scope.Business;
    using Dortatro.Scope.Business.Interfaces;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Presentation.Interfaces;
    using Dortatro.Scope.Presentation.Properties;
    using DortaTro.Interfaces.Configuration;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class TraceForm : Form
    {
        /// <summary>
        /// Puts resource text on every per-trace control. Setup and display group captions get the
        /// trace number by plain string replacement of the literal "{0}", not by string.Format, so
        /// every "{0}" in the resource is replaced and other braces are left alone. For example, a
        /// resource "X {0}" becomes "X 3" on the third group.
        /// </summary>
        private void SetLocalizedText()
        {
            trace1SetupGroup.Text = Resources.TraceForm_SetupGroupText.Replace("{0}", "1");
            trace2SetupGroup.Text = Resources.TraceForm_SetupGroupText.Replace("{0}", "2");
            trace3SetupGroup.Text = Resources.TraceForm_SetupGroupText.Replace("{0}", "3");
            trace4SetupGroup.Text = Resources.TraceForm_SetupGroupText.Replace("{0}", "4");

            // Zero-line groups share one caption with no trace number, and the four zero-line
            // scroll bars share one tool tip through the form's toolTip component.
            trace1ZeroLineGroup.Text = Resources.TraceForm_ZeroLineGroupText;
            trace2ZeroLineGroup.Text = Resources.TraceForm_ZeroLineGroupText;
            trace3ZeroLineGroup.Text = Resources.TraceForm_ZeroLineGroupText;
            trace4ZeroLineGroup.Text = Resources.TraceForm_ZeroLineGroupText;
            toolTip.SetToolTip(this.trace1ZeroLineScrollBar, Resources.TraceForm_ZeroLineScrollBarToolTip);
            toolTip.SetToolTip(this.trace2ZeroLineScrollBar, Resources.TraceForm_ZeroLineScrollBarToolTip);
            toolTip.SetToolTip(this.trace3ZeroLineScrollBar, Resources.TraceForm_ZeroLineScrollBarToolTip);
            toolTip.SetToolTip(this.trace4ZeroLineScrollBar, Resources.TraceForm_ZeroLineScrollBarToolTip);

            trace1DisplayGroup.Text = Resources.TraceForm_DisplayGroupText.Replace("{0}", "1");
            trace2DisplayGroup.Text = Resources.TraceForm_DisplayGroupText.Replace("{0}", "2");
            trace3DisplayGroup.Text = Resources.TraceForm_DisplayGroupText.Replace("{0}", "3");
            trace4DisplayGroup.Text = Resources.TraceForm_DisplayGroupText.Replace("{0}", "4");
            trace1Enabled.Text = Resources.TraceForm_EnabledText;
            trace2Enabled.Text = Resources.TraceForm_EnabledText;
            trace3Enabled.Text = Resources.TraceForm_EnabledText;
            trace4Enabled.Text = Resources.TraceForm_EnabledText;
            trace1Inverted.Text = Resources.TraceForm_InvertedText;
            trace2Inverted.Text = Resources.TraceForm_InvertedText;
            trace3Inverted.Text = Resources.TraceForm_InvertedText;
            trace4Inverted.Text = Resources.TraceForm_InvertedText;
            trace1CouplingAC.Text = Resources.TraceForm_CouplingACText;
            trace2CouplingAC.Text = Resources.TraceForm_CouplingACText;
            trace3CouplingAC.Text = Resources.TraceForm_CouplingACText;
            trace4CouplingAC.Text = Resources.TraceForm_CouplingACText;

            trace1AutoThreshold.Text = Resources.TraceForm_AutoThresholdButtonText;
            trace2AutoThreshold.Text = Resources.TraceForm_AutoThresholdButtonText;
            trace3AutoThreshold.Text = Resources.TraceForm_AutoThresholdButtonText;
            trace4AutoThreshold.Text = Resources.TraceForm_AutoThresholdButtonText;
            trace1ManualThreshold.Text = Resources.TraceForm_ManualThresholdButtonText;
            trace2ManualThreshold.Text = Resources.TraceForm_ManualThresholdButtonText;
            trace3ManualThreshold.Text = Resources.TraceForm_ManualThresholdButtonText;
            trace4ManualThreshold.Text = Resources.TraceForm_ManualThresholdButtonText;
            trace1AutoFindButton.Text = Resources.TraceForm_AutoFindButtonText;
            trace2AutoFindButton.Text = Resources.TraceForm_AutoFindButtonText;
            trace3AutoFindButton.Text = Resources.TraceForm_AutoFindButtonText;
            trace4AutoFindButton.Text = Resources.TraceForm_AutoFindButtonText;

            trace1Calibration.Text = Resources.TraceForm_CalibrationButtonText;
            trace2Calibration.Text = Resources.TraceForm_CalibrationButtonText;
            trace3Calibration.Text = Resources.TraceForm_CalibrationButtonText;
            trace4Calibration.Text = Resources.TraceForm_CalibrationButtonText;

            trace1RasterSpacingGroup.Text = Resources.TraceForm_RasterSpacingGroupText;
            trace2RasterSpacingGroup.Text = Resources.TraceForm_RasterSpacingGroupText;
            trace3RasterSpacingGroup.Text = Resources.TraceForm_RasterSpacingGroupText;
            trace4RasterSpacingGroup.Text = Resources.TraceForm_RasterSpacingGroupText;

            // Only the text and tool tips are set here; the positions and the visibility of the
            // exit button are decided in SetupForm.
            backButton.Text = Resources.TraceForm_BackButtonText;
            exitButton.Text = Resources.TraceForm_ExitButtonText;
            toolTip.SetToolTip(this.backButton, Resources.TraceForm_BackButtonToolTip);
            toolTip.SetToolTip(this.exitButton, Resources.TraceForm_ExitButtonToolTip);
        }

        /// <summary>
        /// The title is the scope-type prefix, then " - ", then the trace form title. Any ScopeType
        /// outside the four handled values throws, and scopeSettings must be non-null because it is
        /// read without a check.
        /// </summary>
        private void SetTitle()
        {
            switch (this.scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    this.Text = Resources.FormTitle_LabScope + " - " + Resources.TraceFormTitle;
                    break;

                case ScopeType.ScopeType_IgnitionScope:
                    this.Text = Resources.FormTitle_IgnitionScope + " - " + Resources.TraceFormTitle;
                    break;

                case ScopeType.ScopeType_DigitalMeter:
                    this.Text = Resources.FormTitle_DigitalMeter + " - " + Resources.TraceFormTitle;
                    break;

                case ScopeType.ScopeType_GraphingMeter:
                    this.Text = Resources.FormTitle_GraphingMeter + " - " + Resources.TraceFormTitle;
                    break;

                default:
                    throw new Exception("Invalid Scope Type");
            }
        }

        /// <summary>
        /// Builds the form from the current settings. With null settings only the buttons are set
        /// and the title is left as it is. It can run again after the probe dialog closes.
        /// </summary>
        private void SetupForm()
        {
            // Everything in this block reads scopeSettings, so a null settings object skips all
            // control and tab setup. AddDynamicControls runs on each call that has settings,
            // including the rebuild after the probe dialog.
            if (scopeSettings != null)
            {
                this.AddDynamicControls();

                // Lab scope, graphing meter and digital meter show the peak-filter groups and hide
                // raster spacing. The ignition scope does the reverse, and any other type throws
                // before traces or tabs are touched.
                switch (scopeSettings.ScopeType)
                {
                    case ScopeType.ScopeType_LabScope:
                    case ScopeType.ScopeType_GraphingMeter:
                    case ScopeType.ScopeType_DigitalMeter:
                        this.trace1PeakFilterGroup.Visible = true;
                        this.trace2PeakFilterGroup.Visible = true;
                        this.trace3PeakFilterGroup.Visible = true;
                        this.trace4PeakFilterGroup.Visible = true;
                        this.trace1RasterSpacingGroup.Visible = false;
                        this.trace2RasterSpacingGroup.Visible = false;
                        this.trace3RasterSpacingGroup.Visible = false;
                        this.trace4RasterSpacingGroup.Visible = false;
                        break;

                    case ScopeType.ScopeType_IgnitionScope:
                        this.trace1PeakFilterGroup.Visible = false;
                        this.trace2PeakFilterGroup.Visible = false;
                        this.trace3PeakFilterGroup.Visible = false;
                        this.trace4PeakFilterGroup.Visible = false;
                        // The result is kept in the rasterSpacingGroupVisible field as well as
                        // applied. It is true only for the 5 ms and 10 ms raster sweep types, so
                        // any other ignition sweep hides all four raster spacing groups.
                        this.rasterSpacingGroupVisible = (scopeSettings.Sweep.Type == Sweep.SweepType.Ignition_Raster_5ms) || (scopeSettings.Sweep.Type == Sweep.SweepType.Ignition_Raster_10ms);
                        this.trace1RasterSpacingGroup.Visible = this.rasterSpacingGroupVisible;
                        this.trace2RasterSpacingGroup.Visible = this.rasterSpacingGroupVisible;
                        this.trace3RasterSpacingGroup.Visible = this.rasterSpacingGroupVisible;
                        this.trace4RasterSpacingGroup.Visible = this.rasterSpacingGroupVisible;
                        break;

                    default:
                        throw new Exception("Invalid ScopeType");
                }

                // The two threshold buttons stay visible unless both the auto and the manual
                // threshold are non-modifiable. For example, auto modifiable with manual not
                // modifiable still shows both buttons. Calibration follows IsModifiableCalibrate
                // alone. An Id value outside 1 to 4 throws, which can leave earlier traces already
                // updated.
                foreach (Trace trace in this.scopeSettings.Traces)
                {
                    bool thresholdModifiable = true;
                    if ((!trace.IsModifiableAutoThreshold) && (!trace.IsModifiableManualThreshold))
                    {
                        thresholdModifiable = false;
                    }

                    switch (trace.Id.Value)
                    {
                        case 1:
                            this.trace1AutoThreshold.Visible = thresholdModifiable;
                            this.trace1ManualThreshold.Visible = thresholdModifiable;
                            this.trace1Calibration.Visible = trace.IsModifiableCalibrate;
                            break;

                        case 2:
                            this.trace2AutoThreshold.Visible = thresholdModifiable;
                            this.trace2ManualThreshold.Visible = thresholdModifiable;
                            this.trace2Calibration.Visible = trace.IsModifiableCalibrate;
                            break;

                        case 3:
                            this.trace3AutoThreshold.Visible = thresholdModifiable;
                            this.trace3ManualThreshold.Visible = thresholdModifiable;
                            this.trace3Calibration.Visible = trace.IsModifiableCalibrate;
                            break;

                        case 4:
                            this.trace4AutoThreshold.Visible = thresholdModifiable;
                            this.trace4ManualThreshold.Visible = thresholdModifiable;
                            this.trace4Calibration.Visible = trace.IsModifiableCalibrate;
                            break;

                        default:
                            throw new Exception("Invalid Trace id");
                    }
                }

                // Id values are 1-based and map to tab index Id minus 1. Ids above the current
                // page count are skipped, so Id 3 does nothing when only two pages remain. A
                // matched page gets the TraceId object as its Tag and a caption made by replacing
                // "{0}" with the Id value.
                foreach (Trace trace in this.scopeSettings.Traces)
                {
                    int index = trace.Id.Value;
                    if ((trace.Id.ToString() != string.Empty) && (index > 0) && (index <= this.tabMain.TabPages.Count))
                    {
                        this.tabMain.TabPages[index - 1].Tag = trace.Id;
                        this.tabMain.TabPages[index - 1].Text = Resources.TraceForm_TabText.Replace("{0}", trace.Id.Value.ToString());
                    }
                }

                // Pages whose Tag renders as an empty string are removed. The loop above replaces
                // Tag only on pages matched to a trace. Walking from the last page down keeps the
                // indices of pages not yet visited valid. For example, with four pages where
                // indices 1 and 2 render empty, index 2 goes first and then index 1, leaving the
                // original pages 0 and 3.
                for (int i = this.tabMain.TabCount - 1; i >= 0; i--)
                {
                    if (this.tabMain.TabPages[i].Tag.ToString() == string.Empty)
                    {
                        this.tabMain.TabPages.RemoveAt(i);
                    }
                }
            }

            // SetTitle dereferences scopeSettings and throws on an unknown type, so it only runs
            // when settings are present.
            if (scopeSettings != null)
            {
                SetTitle();
            }

            // With exit shown, the two buttons sit 14 pixels apart and centered on the form. For
            // example, with Width 400 and a back button 80 wide, back.Left = 200 - 7 - 80 = 113
            // and exit.Left = 207. Without exit, the back button is centered: 200 - 40 = 160.
            if (showExit)
            {
                this.backButton.Left = this.Width / 2 - 7 - this.backButton.Width;
                this.exitButton.Left = this.Width / 2 + 7;
            }
            else
            {
                this.backButton.Left = this.Width / 2 - this.backButton.Width / 2;
                this.exitButton.Visible = false;
            }
        }

        /// <summary>
        /// Pairs each trace with the scroll bars by its position in Traces, not by its Id. A trace
        /// whose FullScaleValue is 0 is skipped, so its bars keep whatever range they had. The
        /// range of each bar is 0 up to graphSize.Height, and both ActualMaximum and Maximum are
        /// set to that height. The raster spacing bars are set only for an ignition scope on a
        /// raster sweep. A fifth trace throws.
        /// </summary>
        private void SetupScrollBars()
        {
            if (this.scopeSettings.Traces != null)
            {
                for (int i = 0; i < this.scopeSettings.Traces.Count; i++)
                {
                    if (this.scopeSettings.Traces[i].Scale.FullScaleValue != 0)
                    {
                        switch (i)
                        {
                            case 0:
                                this.trace1ZeroLineScrollBar.FullScaleValue = this.scopeSettings.Traces[0].Scale.FullScaleValue;
                                this.trace1ZeroLineScrollBar.Minimum = 0;
                                this.trace1ZeroLineScrollBar.ActualMaximum = graphSize.Height;
                                this.trace1ZeroLineScrollBar.Maximum = graphSize.Height;

                                if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                                {
                                    this.trace1RasterSpacingScrollBar.FullScaleValue = this.scopeSettings.Traces[0].Scale.FullScaleValue;
                                    this.trace1RasterSpacingScrollBar.Minimum = 0;
                                    this.trace1RasterSpacingScrollBar.ActualMaximum = graphSize.Height;
                                    this.trace1RasterSpacingScrollBar.Maximum = graphSize.Height;
                                }

                                break;

                            case 1:
                                this.trace2ZeroLineScrollBar.FullScaleValue = this.scopeSettings.Traces[1].Scale.FullScaleValue;
                                this.trace2ZeroLineScrollBar.Minimum = 0;
                                this.trace2ZeroLineScrollBar.ActualMaximum = graphSize.Height;
                                this.trace2ZeroLineScrollBar.Maximum = graphSize.Height;

                                if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                                {
                                    this.trace2RasterSpacingScrollBar.FullScaleValue = this.scopeSettings.Traces[1].Scale.FullScaleValue;
                                    this.trace2RasterSpacingScrollBar.Minimum = 0;
                                    this.trace2RasterSpacingScrollBar.ActualMaximum = graphSize.Height;
                                    this.trace2RasterSpacingScrollBar.Maximum = graphSize.Height;
                                }

                                break;

                            case 2:
                                this.trace3ZeroLineScrollBar.FullScaleValue = this.scopeSettings.Traces[2].Scale.FullScaleValue;
                                this.trace3ZeroLineScrollBar.Minimum = 0;
                                this.trace3ZeroLineScrollBar.ActualMaximum = graphSize.Height;
                                this.trace3ZeroLineScrollBar.Maximum = graphSize.Height;

                                if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                                {
                                    this.trace3RasterSpacingScrollBar.FullScaleValue = this.scopeSettings.Traces[2].Scale.FullScaleValue;
                                    this.trace3RasterSpacingScrollBar.Minimum = 0;
                                    this.trace3RasterSpacingScrollBar.ActualMaximum = graphSize.Height;
                                    this.trace3RasterSpacingScrollBar.Maximum = graphSize.Height;
                                }

                                break;

                            case 3:
                                this.trace4ZeroLineScrollBar.FullScaleValue = this.scopeSettings.Traces[3].Scale.FullScaleValue;
                                this.trace4ZeroLineScrollBar.Minimum = 0;
                                this.trace4ZeroLineScrollBar.ActualMaximum = graphSize.Height;
                                this.trace4ZeroLineScrollBar.Maximum = graphSize.Height;

                                if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                                {
                                    this.trace4RasterSpacingScrollBar.FullScaleValue = this.scopeSettings.Traces[3].Scale.FullScaleValue;
                                    this.trace4RasterSpacingScrollBar.Minimum = 0;
                                    this.trace4RasterSpacingScrollBar.ActualMaximum = graphSize.Height;
                                    this.trace4RasterSpacingScrollBar.Maximum = graphSize.Height;
                                }

                                break;

                            default:
                                throw new Exception("Invalid Index");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the probe dialog for the given trace through scopePresentationCommands, passing
        /// true as the second argument. A true result closes this form with Cancel. Otherwise
        /// SetupForm runs again so the controls, tabs and title are rebuilt from the current
        /// settings. When no command object is present, nothing happens.
        /// </summary>
        public void ShowTraceProbeForm(TraceId id)
        {
            bool exitMode = false;

            if (this.scopePresentationCommands != null)
            {
                exitMode = this.scopePresentationCommands.ShowTraceProbeForm(id, true);

                if (exitMode)
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
                else
                {
                    this.SetupForm();
                }
            }
        }

        /// <summary>
        /// Uses the same exit handling as the probe dialog but does not rebuild the form after a
        /// normal return.
        /// </summary>
        public void ShowTraceScaleForm(TraceId id)
        {
            bool exitMode = false;

            if (this.scopePresentationCommands != null)
            {
                exitMode = this.scopePresentationCommands.ShowTraceScaleForm(id, true);

                if (exitMode)
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Uses the same exit handling as the scale dialog and also does not rebuild the form
        /// afterwards.
        /// </summary>
        public void ShowTraceManualThresholdForm(TraceId id)
        {
            bool exitMode = false;

            if (this.scopePresentationCommands != null)
            {
                exitMode = this.scopePresentationCommands.ShowTraceManualThresholdForm(id, true);

                if (exitMode)
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// The index is the zero-based position in Traces. Only that trace's Id is passed on to
        /// settingsCommands.
        /// </summary>
        private void TraceAutoFind(int index)
        {
            //trace Auto Find
            this.settingsCommands.PerformTraceAutoFind(scopeSettings.Traces[index].Id);
        }

        /// <summary>
        /// Returns the color for trace 1 and, as a side effect, sets the captions of the first tab.
        /// On LSPI, M4 or M5 hardware, a digital meter with exactly one trace whose probe is ohms
        /// or diode takes the fourth configured color. Trace 1's groups then take trace 4's
        /// captions, and the first tab is labeled with TraceId(4). In every other case with
        /// settings, the first tab is labeled with TraceId(1), which undoes an earlier override.
        /// With null settings the input color comes back unchanged and no tab is touched.
        /// </summary>
        private Color OverrideTraceColorOhmsDiodeDmm(Color originalTraceColor)
        {
            Color newColor = originalTraceColor;

            if (scopeSettings != null)
            {
                if (this.hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                    this.hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                    this.hardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                {
                    //DMM - if this is just ohms or diode, show it on a different trace (with a different color)
                    if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter && scopeSettings.Traces.Count == 1)
                    {
                        // The trace is looked up by TraceId(1) here, while the count check above
                        // uses the position-based Count.
                        if (scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                            scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                        {
                            newColor = colorSettings.Traces[3];

                            // This copies whatever trace 4's captions hold at this moment. They
                            // show the number 4 only if SetLocalizedText has already run.
                            this.trace1DisplayGroup.Text = this.trace4DisplayGroup.Text;
                            this.trace1SetupGroup.Text = this.trace4SetupGroup.Text;
                            this.tabMain.TabPages[0].Text = new TraceId(4).ToString();
                            return newColor;
                        }
                    }
                }

                // This label comes from TraceId.ToString() rather than the TraceForm_TabText
                // resource used in SetupForm.
                this.tabMain.TabPages[0].Text = new TraceId(1).ToString();
            }

            return newColor;
        }

        /// <summary>
        /// Applies the configured colors to the four setup pictures by position. Only the first
        /// color goes through the ohms/diode override. The gradient is black by default. Under the
        /// SX300 presentation style, the gradient equals the main color, which gives a flat fill. A
        /// fifth configured color throws.
        /// </summary>
        private void UpdateTraceColors()
        {
            int colorIndex = 0;
            Boolean useBlack = true;
            // The "as" cast gives null when the broker returns no service or one of another type,
            // and a null config keeps the black gradient.
            IConfigurationService4 config = ServiceBroker.GetService(typeof(IConfigurationService4)) as IConfigurationService4;

            //Some tools have a non-black background.
            if (config != null && config.PresentationStyle == PresentationStyle.SX300)
            {
                useBlack = false;
            }

            foreach (Color color in colorSettings.Traces)
            {
                switch (colorIndex)
                {
                    case 0:
                        this.trace1SetupPicture.MainColor = OverrideTraceColorOhmsDiodeDmm(color);
                        // use black instead of generated gradient because some devices may have a non-black background
                        this.trace1SetupPicture.GradientColor = useBlack ? Color.Black : this.trace1SetupPicture.MainColor;
                        break;

                    case 1:
                        this.trace2SetupPicture.MainColor = color;
                        this.trace2SetupPicture.GradientColor = useBlack ? Color.Black : this.trace2SetupPicture.MainColor;
                        break;

                    case 2:
                        this.trace3SetupPicture.MainColor = color;
                        this.trace3SetupPicture.GradientColor = useBlack ? Color.Black : this.trace3SetupPicture.MainColor;
                        break;

                    case 3:
                        this.trace4SetupPicture.MainColor = color;
                        this.trace4SetupPicture.GradientColor = useBlack ? Color.Black : this.trace4SetupPicture.MainColor;
                        break;

                    default:
                        throw new Exception("Invalid Index");
                }

                colorIndex++;
            }
        }

        /// <summary>
        /// Writes each trace's position and, on ignition raster sweeps, its raster spacing into the
        /// matching bars and value labels, pairing traces with bars by position in Traces.
        /// settingScrollBarValue is true for the whole write. The position label is FormatPosition
        /// with 2 as its second argument, then a space, then the unit string. Raster spacing uses
        /// "#,##0.00", so 1234.5 shows as 1,234.50 with the current culture's separators.
        /// </summary>
        private void UpdateScrollBarValues()
        {
            settingScrollBarValue = true;

            if (this.scopeSettings.Traces != null)
            {
                for (int i = 0; i < this.scopeSettings.Traces.Count; i++)
                {
                    Trace trace = this.scopeSettings.Traces[i];

                    switch (i)
                    {
                        case 0:
                            this.trace1ZeroLineScrollBar.CurrentValue = trace.Position.Value;
                            this.trace1ZeroLineValueDisplay.Text = trace.Scale.FormatPosition(trace.Position.Value, 2) + " " + trace.Scale.UnitString;

                            if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                            {
                                this.trace1RasterSpacingScrollBar.CurrentValue = this.scopeSettings.Traces[i].RasterSpacing.Value;
                                this.trace1RasterDeltaValueDisplay.Text = this.scopeSettings.Traces[i].RasterSpacing.Value.ToString("#,##0.00");
                            }

                            break;

                        case 1:
                            this.trace2ZeroLineScrollBar.CurrentValue = trace.Position.Value;
                            this.trace2ZeroLineValueDisplay.Text = trace.Scale.FormatPosition(trace.Position.Value, 2) + " " + trace.Scale.UnitString;

                            if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                            {
                                this.trace2RasterSpacingScrollBar.CurrentValue = this.scopeSettings.Traces[i].RasterSpacing.Value;
                                this.trace2RasterDeltaValueDisplay.Text = this.scopeSettings.Traces[i].RasterSpacing.Value.ToString("#,##0.00");
                            }

                            break;

                        case 2:
                            this.trace3ZeroLineScrollBar.CurrentValue = trace.Position.Value;
                            this.trace3ZeroLineValueDisplay.Text = trace.Scale.FormatPosition(trace.Position.Value, 2) + " " + trace.Scale.UnitString;

                            if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                            {
                                this.trace3RasterSpacingScrollBar.CurrentValue = this.scopeSettings.Traces[i].RasterSpacing.Value;
                                this.trace3RasterDeltaValueDisplay.Text = this.scopeSettings.Traces[i].RasterSpacing.Value.ToString("#,##0.00");
                            }

                            break;

                        case 3:
                            this.trace4ZeroLineScrollBar.CurrentValue = trace.Position.Value;
                            this.trace4ZeroLineValueDisplay.Text = trace.Scale.FormatPosition(trace.Position.Value, 2) + " " + trace.Scale.UnitString;

                            if ((scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (scopeSettings.Sweep.IsIgnitionRasterSweep()))
                            {
                                this.trace4RasterSpacingScrollBar.CurrentValue = this.scopeSettings.Traces[i].RasterSpacing.Value;
                                this.trace4RasterDeltaValueDisplay.Text = this.scopeSettings.Traces[i].RasterSpacing.Value.ToString("#,##0.00");
                            }

                            break;

                        default:
                            throw new Exception("Invalid Index");
                    }
                }
            }

            // Lowering the flag only after every bar is written means it stays raised across all
            // four traces, not just one.
            settingScrollBarValue = false;
        }
    }
}
