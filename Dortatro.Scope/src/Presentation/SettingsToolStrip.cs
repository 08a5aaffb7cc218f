using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Tool strip with the Traces, Sweep, Trigger, Cursors and Data Display buttons. It owns the
    /// modeless cursor form and keeps it up to date with the settings, waveforms and graph size.
    /// </summary>
    public class SettingsToolStrip : ScopeToolStrip
    {
        private readonly ToolStripButton cursorsButton;
        private readonly ToolStripButton dataDisplayButton;
        private CursorForm cursorForm;
        private bool isActivated = true;
        private WaveformList waveforms;
        private bool displayCursorData = true;
        private Size graphSize;
        private ColorSettings colorSettings;

        /// <summary>
        /// Creates the strip.
        /// </summary>
        public SettingsToolStrip()
        {
            AddButton(Resources.SettingsToolStrip_TracesButton, Resources.tripoli_button_channels_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowTracesForm(0, false);
                }
            });
            AddButton(Resources.SettingsToolStrip_SweepButton, Resources.tripoli_button_sweep_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowSweepForm(false);
                }
            });
            AddButton(Resources.SettingsToolStrip_TriggerButton, Resources.tripoli_button_trigger_16x16, null, delegate
            {
                if (ScopePresentationCommands != null)
                {
                    ScopePresentationCommands.ShowTriggerForm(false);
                }
            });
            cursorsButton = AddButton(Resources.SettingsToolStrip_CursorsButton, Resources.tripoli_button_cursor_16x16,
                                      Resources.SettingsToolStrip_CursorsButtonToolTip, delegate { ShowModelessCursorForm(); });
            dataDisplayButton = AddButton(Resources.SettingsToolStrip_DataDisplayButton, null, null, delegate { StepDataDisplay(); });
        }

        /// <summary>Used by the cursor form and the Data Display button.</summary>
        public IScopePresentationPlaybackCommands PlaybackCommands { private get; set; }

        /// <summary>How trace scales are given in the trace setup.</summary>
        public ShowUnits ShowTraceScaleSetupAs { private get; set; }

        /// <summary>The number of vertical divisions of the graphs.</summary>
        public int NumberOfVerticalDivisions { private get; set; }

        /// <summary>
        /// The colours of the cursor form.
        /// </summary>
        public ColorSettings ColorSettings
        {
            set
            {
                colorSettings = value;
                if (IsCursorFormOpen())
                {
                    cursorForm.ColorSettings = value;
                }
            }
        }

        /// <summary>
        /// The current settings, passed on to the open cursor form. The digital meter has no
        /// cursors and no data display.
        /// </summary>
        public override ScopeSettings ScopeSettings
        {
            set
            {
                base.ScopeSettings = value;
                if (value != null)
                {
                    cursorsButton.Visible = value.ScopeType != ScopeType.ScopeType_DigitalMeter;
                    dataDisplayButton.Visible = cursorsButton.Visible;
                    if (IsCursorFormOpen())
                    {
                        cursorForm.ScopeSettings = value;
                    }
                }
            }
        }

        /// <summary>
        /// The waveforms shown, passed on to the open cursor form.
        /// </summary>
        public WaveformList Waveforms
        {
            set
            {
                waveforms = value;
                if (IsCursorFormOpen())
                {
                    cursorForm.Waveforms = value;
                }
            }
        }

        /// <summary>
        /// Whether cursor values are shown; false while recording or playing.
        /// </summary>
        public bool DisplayCursorData
        {
            set
            {
                displayCursorData = value;
                if (IsCursorFormOpen())
                {
                    cursorForm.DisplayData = value;
                }
            }
        }

        /// <summary>
        /// The size of the graph the cursors move over.
        /// </summary>
        public Size GraphSize
        {
            set
            {
                graphSize = value;
                if (IsCursorFormOpen() && !value.IsEmpty)
                {
                    cursorForm.GraphSize = value;
                }
            }
        }

        /// <summary>
        /// Hides the cursor form while the module is not active and shows it again when it is.
        /// </summary>
        public void ActivationStatusChange(bool isActivated)
        {
            this.isActivated = isActivated;
            if (IsCursorFormOpen())
            {
                cursorForm.Visible = isActivated;
            }
        }

        /// <summary>
        /// Opens the modeless cursor form, or brings it to the front when it is open.
        /// </summary>
        public void ShowModelessCursorForm()
        {
            if (IsCursorFormOpen())
            {
                cursorForm.Visible = true;
                cursorForm.BringToFront();
            }
            else if (ScopeSettings != null)
            {
                cursorForm = new CursorForm();
                cursorForm.SettingsCommands = SettingsCommands;
                cursorForm.PlaybackCommands = PlaybackCommands;
                cursorForm.ColorSettings = colorSettings;
                if (!graphSize.IsEmpty)
                {
                    cursorForm.GraphSize = graphSize;
                }
                cursorForm.Waveforms = waveforms;
                cursorForm.DisplayData = displayCursorData;
                // The settings go last: the form needs the cursors and the graph size to set up.
                cursorForm.ScopeSettings = ScopeSettings;
                if (isActivated)
                {
                    cursorForm.Show(this);
                }
                else
                {
                    cursorForm.Show();
                }
            }
        }

        /// <summary>
        /// Closes the cursor form, if open.
        /// </summary>
        public void RemoveModelessCursorForm()
        {
            if (IsCursorFormOpen())
            {
                cursorForm.Close();
            }
            cursorForm = null;
        }

        /// <summary>
        /// Passes the signal range of a manual threshold to the scope page, which shows it in the
        /// manual threshold form.
        /// </summary>
        public void DisplayManualThresholdData(ManualThresholdEventArgs eventArgs)
        {
            if (ScopePresentationCommands != null)
            {
                ScopePresentationCommands.DisplayManualThresholdData(eventArgs);
            }
        }

        private bool IsCursorFormOpen()
        {
            return cursorForm != null && !cursorForm.Disposed;
        }

        /// <summary>
        /// Each press steps the detail view: shown, then enlarged, then hidden.
        /// </summary>
        private void StepDataDisplay()
        {
            if (PlaybackCommands != null && ScopePresentationCommands != null)
            {
                if (!ScopePresentationCommands.DetailVisible)
                {
                    PlaybackCommands.EnlargeDetailControl(false);
                    ScopePresentationCommands.DetailVisible = true;
                }
                else if (!PlaybackCommands.IsDetailControlEnlarged())
                {
                    PlaybackCommands.EnlargeDetailControl(true);
                }
                else
                {
                    ScopePresentationCommands.DetailVisible = false;
                    PlaybackCommands.EnlargeDetailControl(false);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveModelessCursorForm();
            }
            base.Dispose(disposing);
        }
    }
}
