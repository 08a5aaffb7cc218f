/*
 * Fills the trace setup controls of TraceForm from scopeSettings and turns user edits back into
 * calls on settingsCommands. DisplaySettings walks the traces by id (1 to 4), rebuilds each probe
 * button, sets scale text and check states, and enables or grays controls from each trace's
 * modifiability flags. It then passes the widths it collected to ResizeForm, which can only grow
 * the groups and the form. ConfigurePeakDetectAndFilter skips boxes that are still null, so
 * AddDynamicControls has to create the peak detect and filter boxes before DisplaySettings can
 * fill them in. The remaining methods take a list position, look up that trace's Id, and send a
 * new or toggled value through settingsCommands; they send nothing while settingsCommands is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;

// ReSharper restore RedundantUsingDirective
namespace Dortatro.Scope.Presentation
{
	public partial class TraceForm : Form
	{
		#region Type enum

		/// <summary>
		/// Names the five per-trace settings that SaveSettings can toggle. Inside TraceForm this
		/// nested Type hides System.Type, so any code here that needs the reflection type must
		/// write it out in full.
		/// </summary>
		private enum Type
		{
			Enabled,
			Inverted,
			Coupling,
			PeakDetected,
			Filter
		}

		#endregion

        /// <summary>
        /// Displays all of the controls with their current values on the "Traces Setup" screen
        /// </summary>
        private void DisplaySettings()
        {
            // One slot per trace id 1 to 4, each filled with how far that trace's probe button
            // grew past buttonStartWidth. A slot whose id is absent from Traces stays 0.
            int[] widths = new int[4];
            // The Graphics object is only used for the MeasureString calls below and is disposed
            // after the loop.
            Graphics graphics = CreateGraphics();
            // manualResize stays true for the whole rebuild, including the form resize done in
            // ResizeForm, and is set back to false at the end.
            manualResize = true;
            // Probes must hold at least one entry, or indexing [0] throws before any control is
            // touched.
            string trackBeforeName = scopeSettings.Probes[0].Name;

            // Finds the longest name among all available probes, not only the ones in use. Every
            // probe button is then sized for the widest name it could show, whatever probe is
            // selected now.
            foreach (TraceProbe item in scopeSettings.Probes)
            {
                // The comparison is strict, so when several names are equally long the first one
                // found is kept.
                if (trackBeforeName.Length < item.Name.Length)
                {
                    trackBeforeName = item.Name;
                }
            }

            // When a trace 1 button exists, its location and size are reused for all four new
            // buttons, each placed at the same point inside its own setup group. When it is null,
            // the values already held in probeButtonLocation and probeButtonSize are used.
            if (trace1ProbeButton != null)
            {
                probeButtonLocation = trace1ProbeButton.Location;
                probeButtonSize = trace1ProbeButton.Size;
            }

            foreach (Trace trace in scopeSettings.Traces)
            {
                // The trace's id, not its position in the list, picks which set of controls is
                // filled. Every case runs the same steps on its own trace's controls.
                switch (trace.Id.Value)
                {
                    case 1:
                        // The old button is unhooked before Dispose so its handlers go away with
                        // it. Disposing a WinForms control also removes it from its parent's
                        // Controls, so the setup group does not collect stale buttons across
                        // repeated calls.
                        if (trace1ProbeButton != null)
                        {
                            trace1ProbeButton.Click -= ButtonClickHandler;
                            trace1ProbeButton.Resize -= ButtonResizeHandler;
                            trace1ProbeButton.Dispose();
                            trace1ProbeButton = null;
                        }

                        // A fresh button is built on every call, so its image and text always
                        // match the trace's current probe.
                        trace1ProbeButton = new Button();
                        trace1ProbeButton.Image = TraceProbeForm.GetProbeGraphic(trace.Probe.Type);
                        trace1ProbeButton.ImageAlign = ContentAlignment.MiddleLeft;

                        // If the captured location is still (0,0), a fixed fallback point is used;
                        // otherwise the captured point is copied.
                        trace1ProbeButton.Location = probeButtonLocation.X == 0 && probeButtonLocation.Y == 0 ? new System.Drawing.Point(113, 16) : new System.Drawing.Point(probeButtonLocation.X, probeButtonLocation.Y);
                        trace1ProbeButton.TabIndex = 2;
                        trace1ProbeButton.Name = "trace1ProbeButton";
                        // Tag holds the trace number as text, the same convention used for the
                        // check boxes built in AddDynamicControls.
                        trace1ProbeButton.Tag = "1";
                        trace1ProbeButton.Text = trace.Probe.Name;
                        trace1SetupGroup.Controls.Add(trace1ProbeButton);

                        // The handlers are attached before the size is set below, so a size change
                        // on the new button can already raise ButtonResizeHandler.
                        trace1ProbeButton.Click += ButtonClickHandler;
                        trace1ProbeButton.Resize += ButtonResizeHandler;

                        // A stored width of 0 means there is no earlier size: the width becomes
                        // the measured longest name plus 40, and the height stays the new button's
                        // default. Otherwise the earlier width is a minimum. For example, a name
                        // measuring 85.7 gives 85 + 40 = 125, below a stored 140, so the button
                        // stays 140 wide; a name measuring 120 gives 160 and widens it.
                        if (probeButtonSize.Width == 0)
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            trace1ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, trace1ProbeButton.Size.Height);
                        }
                        else
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            if ((int)sizeOfProbeSelected.Width + 40 >= probeButtonSize.Width)
                            {
                                trace1ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, probeButtonSize.Height);
                            }
                            else
                            {
                                trace1ProbeButton.Size = new System.Drawing.Size(probeButtonSize.Width, probeButtonSize.Height);
                            }
                        }

                        // The scale button takes exactly the probe button's size so the two stay
                        // lined up in the group.
                        trace1ScaleButton.Size = trace1ProbeButton.Size;

                        // Records how far this button grew past buttonStartWidth; ResizeForm uses
                        // the largest of the four values.
                        widths[0] = trace1ProbeButton.Width - buttonStartWidth;
                        // Auto-scale shows the AutoScale text followed by the scale's string form.
                        // Percent-of-graph-height units, or in this case a digital meter scope,
                        // show the plain scale name. Anything else shows the name per division
                        // over numberOfVerticalDivisions.
                        if (trace.Probe.Scales.IsAutoScaleSelected)
                        {
                            trace1ScaleButton.Text = Resources.AutoScale + " " + trace.Scale.ToString();
                        }
                        else if (showTraceScaleSetupAs == ShowUnits.PercentPerGraphHeight || scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                        {
                            trace1ScaleButton.Text = trace.Scale.Name;
                        }
                        else
                        {
                            trace1ScaleButton.Text = trace.Scale.NamePerDivision(numberOfVerticalDivisions);
                        }

                        // The check boxes mirror the trace. Coupling is checked only for AC; any
                        // other coupling value leaves it unchecked.
                        trace1Enabled.Checked = trace.Enabled.Value;
                        trace1Inverted.Checked = trace.Inverted.Value;
                        trace1CouplingAC.Checked = trace.Coupling.Value == TraceCouplingType.AC;

                        // The peak/filter group follows the enabled flag. The boxes inside get
                        // their own visibility, state and enabled flags from
                        // ConfigurePeakDetectAndFilter.
                        trace1PeakFilterGroup.Enabled = trace.Enabled.Value;
                        ConfigurePeakDetectAndFilter(trace, trace1PeakDetect, trace1Filter);
                        // The enable box depends only on IsModifiableEnabled, not on whether the
                        // trace is on, so a trace that is off can be switched back on when that is
                        // allowed.
                        trace1Enabled.Enabled = trace.IsModifiableEnabled;

                        // Gray out anything not modifiable when trace is enabled.
                        if (trace.Enabled.Value)
                        {
                            trace1Inverted.Enabled = trace.IsModifiableInverted;
                            trace1CouplingAC.Enabled = trace.IsModifiableCoupling;

                            trace1ProbeButton.Enabled = trace.IsModifiableProbe;
                            trace1ScaleButton.Enabled = trace.IsModifiableScale;

                            trace1ZeroLineGroup.Enabled = trace.IsModifiablePosition;
                            trace1ManualThreshold.Enabled = trace.IsModifiableManualThreshold;
                            trace1AutoThreshold.Enabled = trace.IsModifiableAutoThreshold;

                            // Auto find changes both scale and position, so it is offered only
                            // when both are modifiable.
                            trace1AutoFindButton.Enabled = trace.IsModifiableScale && trace.IsModifiablePosition;

                            trace1Calibration.Enabled = trace.IsModifiableCalibrate;

                            // Raster spacing follows the form-wide rasterSpacingGroupVisible flag
                            // instead of a per-trace modifiability flag.
                            trace1RasterSpacingGroup.Enabled = rasterSpacingGroupVisible;
                        }
                        else // It's disabled.
                        {
                            // A trace that is off grays every editing control, whatever its
                            // IsModifiable flags say.
                            trace1Inverted.Enabled = false;
                            trace1CouplingAC.Enabled = false;

                            trace1ProbeButton.Enabled = false;
                            trace1ScaleButton.Enabled = false;

                            trace1ZeroLineGroup.Enabled = false;
                            trace1ManualThreshold.Enabled = false;
                            trace1AutoThreshold.Enabled = false;

                            trace1AutoFindButton.Enabled = false;

                            trace1Calibration.Enabled = false;

                            trace1RasterSpacingGroup.Enabled = false;
                        }

                        // Auto find is hidden for an ignition sweep or a graphing meter. This
                        // method only ever hides it and never sets Visible back to true.
                        if (scopeSettings.Sweep.IsIgnitionSweep() || scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
                        {
                            trace1AutoFindButton.Visible = false;
                        }

                        break;

                    // Trace 2 repeats the trace 1 steps with its own controls, writing to slot 1
                    // of widths.
                    case 2:
                        if (trace2ProbeButton != null)
                        {
                            trace2ProbeButton.Click -= ButtonClickHandler;
                            trace2ProbeButton.Resize -= ButtonResizeHandler;
                            trace2ProbeButton.Dispose();
                            trace2ProbeButton = null;
                        }

                        trace2ProbeButton = new Button();
                        trace2ProbeButton.Image = TraceProbeForm.GetProbeGraphic(trace.Probe.Type);
                        trace2ProbeButton.ImageAlign = ContentAlignment.MiddleLeft;

                        trace2ProbeButton.Location = probeButtonLocation.X == 0 && probeButtonLocation.Y == 0 ? new System.Drawing.Point(113, 16) : new System.Drawing.Point(probeButtonLocation.X, probeButtonLocation.Y);
                        trace2ProbeButton.TabIndex = 2;
                        trace2ProbeButton.Name = "trace2ProbeButton";
                        trace2ProbeButton.Tag = "2";
                        trace2ProbeButton.Text = trace.Probe.Name;
                        trace2SetupGroup.Controls.Add(trace2ProbeButton);

                        trace2ProbeButton.Click += ButtonClickHandler;
                        trace2ProbeButton.Resize += ButtonResizeHandler;

                        if (probeButtonSize.Width == 0)
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            trace2ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, trace2ProbeButton.Size.Height);
                        }
                        else
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            if ((int)sizeOfProbeSelected.Width + 40 >= probeButtonSize.Width)
                            {
                                trace2ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, probeButtonSize.Height);
                            }
                            else
                            {
                                trace2ProbeButton.Size = new System.Drawing.Size(probeButtonSize.Width, probeButtonSize.Height);
                            }
                        }

                        trace2ScaleButton.Size = trace2ProbeButton.Size;

                        widths[1] = trace2ProbeButton.Width - buttonStartWidth;
                        if (trace.Probe.Scales.IsAutoScaleSelected)
                        {
                            trace2ScaleButton.Text = Resources.AutoScale + " " + trace.Scale.ToString();
                        }
                        else if (showTraceScaleSetupAs == ShowUnits.PercentPerGraphHeight)
                        {
                            trace2ScaleButton.Text = trace.Scale.Name;
                        }
                        else
                        {
                            trace2ScaleButton.Text = trace.Scale.NamePerDivision(numberOfVerticalDivisions);
                        }

                        trace2Enabled.Checked = trace.Enabled.Value;
                        trace2Inverted.Checked = trace.Inverted.Value;
                        trace2CouplingAC.Checked = trace.Coupling.Value == TraceCouplingType.AC;

                        trace2PeakFilterGroup.Enabled = trace.Enabled.Value;
                        ConfigurePeakDetectAndFilter(trace, trace2PeakDetect, trace2Filter);
                        trace2Enabled.Enabled = trace.IsModifiableEnabled;

                        // Gray out anything not modifiable when trace is enabled.
                        if (trace.Enabled.Value)
                        {
                            trace2Inverted.Enabled = trace.IsModifiableInverted;
                            trace2CouplingAC.Enabled = trace.IsModifiableCoupling;

                            trace2ProbeButton.Enabled = trace.IsModifiableProbe;
                            trace2ScaleButton.Enabled = trace.IsModifiableScale;

                            trace2ZeroLineGroup.Enabled = trace.IsModifiablePosition;
                            trace2ManualThreshold.Enabled = trace.IsModifiableManualThreshold;
                            trace2AutoThreshold.Enabled = trace.IsModifiableAutoThreshold;

                            trace2AutoFindButton.Enabled = trace.IsModifiableScale && trace.IsModifiablePosition;                            

                            trace2Calibration.Enabled = trace.IsModifiableCalibrate;

                            trace2RasterSpacingGroup.Enabled = rasterSpacingGroupVisible;
                        }
                        else
                        {
                            trace2Inverted.Enabled = false;
                            trace2CouplingAC.Enabled = false;

                            trace2ProbeButton.Enabled = false;
                            trace2ScaleButton.Enabled = false;

                            trace2ZeroLineGroup.Enabled = false;
                            trace2ManualThreshold.Enabled = false;
                            trace2AutoThreshold.Enabled = false;

                            trace2AutoFindButton.Enabled = false;

                            trace2Calibration.Enabled = false;

                            trace2RasterSpacingGroup.Enabled = false;
                        }

                        if (scopeSettings.Sweep.IsIgnitionSweep() || scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
                        {
                            trace2AutoFindButton.Visible = false;
                        }

                        break;

                    // Trace 3 follows the same steps, filling slot 2 of widths and adding its new
                    // button to trace3SetupGroup.
                    case 3:
                        if (trace3ProbeButton != null)
                        {
                            trace3ProbeButton.Click -= ButtonClickHandler;
                            trace3ProbeButton.Resize -= ButtonResizeHandler;
                            trace3ProbeButton.Dispose();
                            trace3ProbeButton = null;
                        }

                        trace3ProbeButton = new Button();
                        trace3ProbeButton.Image = TraceProbeForm.GetProbeGraphic(trace.Probe.Type);
                        trace3ProbeButton.ImageAlign = ContentAlignment.MiddleLeft;

                        trace3ProbeButton.Location = probeButtonLocation.X == 0 && probeButtonLocation.Y == 0 ? new System.Drawing.Point(113, 16) : new System.Drawing.Point(probeButtonLocation.X, probeButtonLocation.Y);
                        trace3ProbeButton.TabIndex = 2;
                        trace3ProbeButton.Name = "trace3ProbeButton";
                        trace3ProbeButton.Tag = "3";
                        trace3ProbeButton.Text = trace.Probe.Name;
                        trace3SetupGroup.Controls.Add(trace3ProbeButton);

                        trace3ProbeButton.Click += ButtonClickHandler;
                        trace3ProbeButton.Resize += ButtonResizeHandler;

                        if (probeButtonSize.Width == 0)
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            trace3ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, trace3ProbeButton.Size.Height);
                        }
                        else
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            if ((int)sizeOfProbeSelected.Width + 40 >= probeButtonSize.Width)
                            {
                                trace3ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, probeButtonSize.Height);
                            }
                            else
                            {
                                trace3ProbeButton.Size = new System.Drawing.Size(probeButtonSize.Width, probeButtonSize.Height);
                            }
                        }

                        trace3ScaleButton.Size = trace3ProbeButton.Size;

                        widths[2] = trace3ProbeButton.Width - buttonStartWidth;
                        if (trace.Probe.Scales.IsAutoScaleSelected)
                        {
                            trace3ScaleButton.Text = Resources.AutoScale + " " + trace.Scale.ToString();
                        }
                        else if (showTraceScaleSetupAs == ShowUnits.PercentPerGraphHeight)
                        {
                            trace3ScaleButton.Text = trace.Scale.Name;
                        }
                        else
                        {
                            trace3ScaleButton.Text = trace.Scale.NamePerDivision(numberOfVerticalDivisions);
                        }

                        trace3Enabled.Checked = trace.Enabled.Value;
                        trace3Inverted.Checked = trace.Inverted.Value;
                        trace3CouplingAC.Checked = trace.Coupling.Value == TraceCouplingType.AC;

                        trace3PeakFilterGroup.Enabled = trace.Enabled.Value;
                        ConfigurePeakDetectAndFilter(trace, trace3PeakDetect, trace3Filter);
                        trace3Enabled.Enabled = trace.IsModifiableEnabled;

                        // Gray out anything not modifiable when trace is enabled.
                        if (trace.Enabled.Value)
                        {
                            trace3Inverted.Enabled = trace.IsModifiableInverted;
                            trace3CouplingAC.Enabled = trace.IsModifiableCoupling;

                            trace3ProbeButton.Enabled = trace.IsModifiableProbe;
                            trace3ScaleButton.Enabled = trace.IsModifiableScale;

                            trace3ZeroLineGroup.Enabled = trace.IsModifiablePosition;
                            trace3ManualThreshold.Enabled = trace.IsModifiableManualThreshold;
                            trace3AutoThreshold.Enabled = trace.IsModifiableAutoThreshold;

                            trace3AutoFindButton.Enabled = trace.IsModifiableScale && trace.IsModifiablePosition;

                            trace3Calibration.Enabled = trace.IsModifiableCalibrate;

                            trace3RasterSpacingGroup.Enabled = rasterSpacingGroupVisible;
                        }
                        else
                        {
                            trace3Inverted.Enabled = false;
                            trace3CouplingAC.Enabled = false;

                            trace3ProbeButton.Enabled = false;
                            trace3ScaleButton.Enabled = false;

                            trace3ZeroLineGroup.Enabled = false;
                            trace3ManualThreshold.Enabled = false;
                            trace3AutoThreshold.Enabled = false;

                            trace3AutoFindButton.Enabled = false;
                                
                            trace3Calibration.Enabled = false;

                            trace3RasterSpacingGroup.Enabled = false;
                        }

                        if (scopeSettings.Sweep.IsIgnitionSweep() || scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
                        {
                            trace3AutoFindButton.Visible = false;
                        }

                        break;

                    // Trace 4 follows the same steps, filling slot 3 of widths; its disabled
                    // branch sets the same controls in a different order, which has no effect on
                    // the result.
                    case 4:
                        if (trace4ProbeButton != null)
                        {
                            trace4ProbeButton.Click -= ButtonClickHandler;
                            trace4ProbeButton.Resize -= ButtonResizeHandler;
                            trace4ProbeButton.Dispose();
                            trace4ProbeButton = null;
                        }

                        trace4ProbeButton = new Button();
                        trace4ProbeButton.Image = TraceProbeForm.GetProbeGraphic(trace.Probe.Type);
                        trace4ProbeButton.ImageAlign = ContentAlignment.MiddleLeft;

                        trace4ProbeButton.Location = probeButtonLocation.X == 0 && probeButtonLocation.Y == 0 ? new System.Drawing.Point(113, 16) : new System.Drawing.Point(probeButtonLocation.X, probeButtonLocation.Y);
                        trace4ProbeButton.TabIndex = 2;
                        trace4ProbeButton.Name = "trace4ProbeButton";
                        trace4ProbeButton.Tag = "4";
                        trace4ProbeButton.Text = trace.Probe.Name;
                        trace4SetupGroup.Controls.Add(trace4ProbeButton);

                        trace4ProbeButton.Click += ButtonClickHandler;
                        trace4ProbeButton.Resize += ButtonResizeHandler;

                        if (probeButtonSize.Width == 0)
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            trace4ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, trace4ProbeButton.Size.Height);
                        }
                        else
                        {
                            SizeF sizeOfProbeSelected = graphics.MeasureString(trackBeforeName, Font);
                            if ((int)sizeOfProbeSelected.Width + 40 >= probeButtonSize.Width)
                            {
                                trace4ProbeButton.Size = new System.Drawing.Size((int)sizeOfProbeSelected.Width + 40, probeButtonSize.Height);
                            }
                            else
                            {
                                trace4ProbeButton.Size = new System.Drawing.Size(probeButtonSize.Width, probeButtonSize.Height);
                            }
                        }

                        trace4ScaleButton.Size = trace4ProbeButton.Size;

                        widths[3] = trace4ProbeButton.Width - buttonStartWidth;
                        if (trace.Probe.Scales.IsAutoScaleSelected)
                        {
                            trace4ScaleButton.Text = Resources.AutoScale + " " + trace.Scale.ToString();
                        }
                        else if (showTraceScaleSetupAs == ShowUnits.PercentPerGraphHeight)
                        {
                            trace4ScaleButton.Text = trace.Scale.Name;
                        }
                        else
                        {
                            trace4ScaleButton.Text = trace.Scale.NamePerDivision(numberOfVerticalDivisions);
                        }

                        trace4Enabled.Checked = trace.Enabled.Value;
                        trace4Inverted.Checked = trace.Inverted.Value;
                        trace4CouplingAC.Checked = trace.Coupling.Value == TraceCouplingType.AC;

                        trace4PeakFilterGroup.Enabled = trace.Enabled.Value;
                        ConfigurePeakDetectAndFilter(trace, trace4PeakDetect, trace4Filter);
                        trace4Enabled.Enabled = trace.IsModifiableEnabled;

                        // Gray out anything not modifiable when trace is enabled.
                        if (trace.Enabled.Value)
                        {
                            trace4Inverted.Enabled = trace.IsModifiableInverted;
                            trace4CouplingAC.Enabled = trace.IsModifiableCoupling;

                            trace4ProbeButton.Enabled = trace.IsModifiableProbe;
                            trace4ScaleButton.Enabled = trace.IsModifiableScale;

                            trace4ZeroLineGroup.Enabled = trace.IsModifiablePosition;
                            trace4ManualThreshold.Enabled = trace.IsModifiableManualThreshold;
                            trace4AutoThreshold.Enabled = trace.IsModifiableAutoThreshold;

                            trace4AutoFindButton.Enabled = trace.IsModifiableScale && trace.IsModifiablePosition;

                            trace4Calibration.Enabled = trace.IsModifiableCalibrate;

                            trace4RasterSpacingGroup.Enabled = rasterSpacingGroupVisible;
                        }
                        else
                        {
                            trace4Inverted.Enabled = false;
                            trace4CouplingAC.Enabled = false;

                            trace4ProbeButton.Enabled = false;
                            trace4ScaleButton.Enabled = false;

                            trace4ZeroLineGroup.Enabled = false;
                            trace4ManualThreshold.Enabled = false;
                            trace4AutoThreshold.Enabled = false;

                            trace4AutoFindButton.Enabled = false;

                            trace4RasterSpacingGroup.Enabled = false;

                            trace4Calibration.Enabled = false;
                        }

                        if (scopeSettings.Sweep.IsIgnitionSweep() || scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
                        {
                            trace4AutoFindButton.Visible = false;
                        }

                        break;

                    default:
                        // Any id outside 1 to 4 stops the rebuild with an exception.
                        throw new Exception("Invalid Trace ID");
                }
            }
            // Resizing happens once, after every trace has filled its slot, so the form is grown
            // to fit the widest button.
            graphics.Dispose();
            ResizeForm(widths);
            manualResize = false;
        }

        /// <summary>
        /// Handles the automatic thresholding button.
        /// </summary>
        /// <param name="index">The trace to apply the automatic thresholding to.</param>
        private void HandleAutomaticThreshold(int index)
        {
            // index is a position in Traces, not a trace id. The guard skips the call when
            // settingsCommands, scopeSettings or Traces is missing, or when index is past the end;
            // the command receives that trace's Id.
            if (settingsCommands != null && scopeSettings != null && scopeSettings.Traces != null && scopeSettings.Traces.Count > index)
            {
                settingsCommands.PerformAutoThreshold(scopeSettings.Traces[index].Id);
            }
        }

        /// <summary>
        /// Calibrates the probe of the trace at list position index.
        /// </summary>
        private void CalibrateTraceProbe(int index)
        {
            // Uses the same guard as HandleAutomaticThreshold and sends the Id of the trace at
            // list position index to PerformTraceCalibration.
            if (settingsCommands != null && scopeSettings != null && scopeSettings.Traces != null && scopeSettings.Traces.Count > index)
            {
                settingsCommands.PerformTraceCalibration(scopeSettings.Traces[index].Id);
            }
        }

        /// <summary>
        /// Creates the peak detect and filter check boxes inside each trace's peak/filter group.
        /// Runs once; later calls (SetupForm again after the probe dialog) keep the existing boxes.
        /// </summary>
        private void AddDynamicControls()
        {
            // All eight boxes are assigned together at the end, so a non-null trace1PeakDetect
            // means the rest exist as well, and they are not created a second time.
            if (trace1PeakDetect != null)
            {
                return;
            }
            // The groups are listed in trace order, so groups[trace - 1] is the group for that
            // trace number.
            GroupBox[] groups = { trace1PeakFilterGroup, trace2PeakFilterGroup, trace3PeakFilterGroup, trace4PeakFilterGroup };
            CheckBox[] boxes = new CheckBox[8];
            // Even i gives a peak detect box and odd i a filter box, for trace i / 2 + 1. For
            // example, i = 5 gives trace 3: a filter box named trace3Filter at y 34 in
            // trace3PeakFilterGroup.
            for (int i = 0; i < 8; i++)
            {
                int trace = i / 2 + 1;
                bool peak = (i % 2) == 0;
                boxes[i] = new CheckBox();
                boxes[i].Name = "trace" + trace + (peak ? "PeakDetect" : "Filter");
                // Tag carries only the trace number, the same for both boxes of a trace; the two
                // are told apart by their Name.
                boxes[i].Tag = trace.ToString();
                boxes[i].Text = peak ? Resources.TraceForm_PeakDetectText : Resources.TraceForm_FilterText;
                boxes[i].Location = new Point(6, peak ? 14 : 34);
                boxes[i].Size = new Size(100, 18);
                boxes[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                // All eight boxes share CheckBoxClickHandler.
                boxes[i].Click += new EventHandler(this.CheckBoxClickHandler);
                groups[trace - 1].Controls.Add(boxes[i]);
            }
            // The fields are filled in the same even/odd order the boxes were built, so boxes[2 *
            // (n - 1)] is the peak detect box of trace n.
            trace1PeakDetect = boxes[0];
            trace1Filter = boxes[1];
            trace2PeakDetect = boxes[2];
            trace2Filter = boxes[3];
            trace3PeakDetect = boxes[4];
            trace3Filter = boxes[5];
            trace4PeakDetect = boxes[6];
            trace4Filter = boxes[7];
        }

        /// <summary>
        /// Shows a trace's peak detect and filter state: checked when on, indeterminate when on
        /// but not active at this sweep (Disabled; a click switches it Off), hidden when unsupported.
        /// </summary>
        private void ConfigurePeakDetectAndFilter(Trace trace, object peakDetect, object filter)
        {
            // The parameters are typed object and cast with as. A null or non-CheckBox argument
            // leaves that part untouched, which is the case before AddDynamicControls has run.
            CheckBox peakBox = peakDetect as CheckBox;
            CheckBox filterBox = filter as CheckBox;
            if (peakBox != null)
            {
                peakBox.Visible = trace.IsSupportedPeakDetect;
                // Peak detect: Off unchecks, Disabled shows indeterminate, and any other status
                // checks.
                peakBox.CheckState = trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Off ? CheckState.Unchecked :
                    (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled ? CheckState.Indeterminate : CheckState.Checked);
                // Enabled comes only from IsModifiablePeakDetect. The group's Enabled, set in
                // DisplaySettings, still grays the box while the trace is off, because a disabled
                // parent disables its children in WinForms.
                peakBox.Enabled = trace.IsModifiablePeakDetect;
            }
            if (filterBox != null)
            {
                filterBox.Visible = trace.IsSupportedFilter;
                // The filter test runs the other way round: On checks, Disabled shows
                // indeterminate, and any other status unchecks.
                filterBox.CheckState = trace.Filter.Value == TraceFilter.FilterStatus.On ? CheckState.Checked :
                    (trace.Filter.Value == TraceFilter.FilterStatus.Disabled ? CheckState.Indeterminate : CheckState.Unchecked);
                filterBox.Enabled = trace.IsModifiableFilter;
            }
        }

        /// <summary>
        /// Handles any zero-line change.
        /// </summary>
        /// <param name="value">The new value for the zero-line.</param>
        /// <param name="index">The trace to assign the zero-line value to.</param>
        private void LevelChange(double value, int index)
        {
            // Negative values are dropped without sending anything. Zero and above are wrapped in
            // a TracePosition and sent for the trace at list position index.
            if (settingsCommands != null && value >= 0)
            {
                TracePosition position = new TracePosition(value);
                settingsCommands.SetTracePosition(scopeSettings.Traces[index].Id, position);
            }
        }

        /// <summary>
        /// Works like LevelChange for raster spacing: a negative value is ignored, and otherwise
        /// the value is wrapped in a TraceRasterSpacing and sent for the trace at list position
        /// index.
        /// </summary>
        private void RasterSpacingChange(double value, int index)
        {
            if (settingsCommands != null && value >= 0)
            {
                TraceRasterSpacing rasterSpacing = new TraceRasterSpacing( value );
                settingsCommands.SetTraceRasterSpacing(scopeSettings.Traces[index].Id, rasterSpacing);
            }
        }

        /// <summary>
        /// Resizes the form to fit around the probe and scale button names after the initial load.
        /// </summary>
        /// <param name="widths">An array containing the 4 trace width values.</param>
        private void ResizeForm(int[] widths)
        {
            // Takes the largest growth among the four slots; if no slot is positive, maxW stays 0.
            int maxW = 0;

            foreach (int width in widths)
            {
                if (width > maxW)
                {
                    maxW = width;
                }
            }

            // newWidth is the extra width added to the start widths. For example, widths {30, 45,
            // 0, 0} with an AdditionalSpace of 10 give 45 - 10 = 35. A negative result cannot pass
            // the tests below while the groups and the form are at least their start widths.
            int newWidth = maxW - AdditionalSpace;

            // Only traces present in Traces are widened, each by id. A trace's setup and display
            // groups get the same width so they stay aligned, and they only grow when the new
            // width is larger than the current one.
            foreach (Trace trace in scopeSettings.Traces)
            {
                switch (trace.Id.Value)
                {
                    case 1:
                        if (groupStartWidth + newWidth > trace1SetupGroup.Size.Width)
                        {
                            trace1SetupGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace1SetupGroup.Height);
                            trace1DisplayGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace1DisplayGroup.Height);
                        }

                        break;
                    case 2:
                        if (groupStartWidth + newWidth > trace2SetupGroup.Size.Width)
                        {
                            trace2SetupGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace2SetupGroup.Height);
                            trace2DisplayGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace2DisplayGroup.Height);
                        }

                        break;
                    case 3:
                        if (groupStartWidth + newWidth > trace3SetupGroup.Size.Width)
                        {
                            trace3SetupGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace3SetupGroup.Height);
                            trace3DisplayGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace3DisplayGroup.Height);
                        }

                        break;
                    case 4:
                        if (groupStartWidth + newWidth > trace4SetupGroup.Size.Width)
                        {
                            trace4SetupGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace4SetupGroup.Height);
                            trace4DisplayGroup.Size = new System.Drawing.Size(groupStartWidth + newWidth, trace4DisplayGroup.Height);
                        }

                        break;
                    default:
                        // An id outside 1 to 4 throws here just as it does in DisplaySettings.
                        throw new Exception("Invalid Trace ID");
                }
            }

            // The form grows only when the new width beats its current width, and updatedWidth
            // records the added amount only in that case.
            if (formStartWidth + newWidth > Width)
            {
                Width = formStartWidth + newWidth;
                updatedWidth = newWidth;
            }
        }
        
        /// <summary>
        /// Saves the trace setting based on setting type.
        /// </summary>
        /// <param name="index">The specific trace to save the settings for.</param>
        /// <param name="type">The specific setting to save.</param>
		private void SaveSettings(int index, Type type)
		{
            // Each case copies the trace's current value into a new setting object, flips it with
            // Switch, and sends the copy. The trace in scopeSettings is not changed here. When
            // settingsCommands is null the copy is still built but never sent.
            switch (type)
            {
                case Type.Enabled:
                    TraceEnabled enabled = new TraceEnabled(scopeSettings.Traces[index].Enabled.Value);
                    enabled.Switch();
                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTraceEnabled(scopeSettings.Traces[index].Id, enabled);
                    }

                    break;
                case Type.Inverted:
                    TraceInverted inverted = new TraceInverted(scopeSettings.Traces[index].Inverted.Value);
                    inverted.Switch();
                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTraceInverted(scopeSettings.Traces[index].Id, inverted);
                    }

                    break;
                case Type.Coupling:
                    TraceCoupling coupling = new TraceCoupling(scopeSettings.Traces[index].Coupling.Value);
                    coupling.Switch();
                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTraceCoupling(scopeSettings.Traces[index].Id, coupling);
                    }

                    break;
                // Peak detect and filter are flipped by their own Switch methods, which decide the
                // next status, including from Disabled.
                case Type.PeakDetected:
                    TracePeakDetect peakDetect = new TracePeakDetect(scopeSettings.Traces[index].PeakDetect.Value);
                    peakDetect.Switch();
                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTracePeakDetect(scopeSettings.Traces[index].Id, peakDetect);
                    }

                    break;
                case Type.Filter:
                    TraceFilter filter = new TraceFilter(scopeSettings.Traces[index].Filter.Value);
                    filter.Switch();
                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTraceFilter(scopeSettings.Traces[index].Id, filter);
                    }

                    break;
                default:
                    // Any value other than the five Type members throws.
                    throw new Exception("Invalid Trace Setting Type");
            }
		}
    }
}
