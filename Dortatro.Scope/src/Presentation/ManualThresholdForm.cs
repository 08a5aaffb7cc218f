using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Dialog that moves a trace's threshold by steps and picks its slope, while the hardware
    /// streams the minimum and maximum of the signal so the threshold can be placed between them.
    /// </summary>
    public class ManualThresholdForm : ScopeDialogForm
    {
        /// <summary>Volts added or removed by one press of Increase or Decrease.</summary>
        private const float ThresholdStep = 0.1f;

        private readonly Label thresholdValueLabel;
        private readonly Label maxValueLabel;
        private readonly Label minValueLabel;
        private readonly Button increaseButton = new Button();
        private readonly Button decreaseButton = new Button();
        private readonly GroupBox slopeGroup;
        private readonly SelectedButton positiveButton;
        private readonly SelectedButton negativeButton;
        private ThresholdValue threshold = new ThresholdValue(0f);
        private bool started;

        /// <summary>
        /// Creates the form; showExit offers the Exit button besides Back.
        /// </summary>
        public ManualThresholdForm(bool showExit)
            : base("ManualThresholdForm", showExit, Resources.ManualThresholdForm_BackButtonText, Resources.ManualThresholdForm_BackButtonToolTip,
                   Resources.ManualThresholdForm_ExitButtonText, Resources.ManualThresholdForm_ExitButtonToolTip)
        {
            SuspendLayout();
            Text = Resources.ManualThresholdFormText;
            Icon = Resources.TitleBar_ChannelSetupIcon;
            Panel content = new Panel();
            content.Size = new Size(264, 186);

            GroupBox group = AddGroup(content, Resources.ManualThresholdForm_ThresholdGroupText, 0, 0, 264, 116);
            thresholdValueLabel = AddValue(group, Resources.ManualThresholdForm_ThresholdLabelText, 24, Resources.ManualThresholdForm_ThresholdValueToolTip);
            maxValueLabel = AddValue(group, Resources.ManualThresholdForm_MaxSignalLabelText, 56, Resources.ManualThresholdForm_MaxSignalValueToolTip);
            minValueLabel = AddValue(group, Resources.ManualThresholdForm_MinSignalLabelText, 84, Resources.ManualThresholdForm_MinSignalValueToolTip);
            increaseButton.Bounds = new Rectangle(188, 16, 30, 30);
            increaseButton.Image = Resources.Up;
            decreaseButton.Bounds = new Rectangle(224, 16, 30, 30);
            decreaseButton.Image = Resources.Down;
            toolTip.SetToolTip(increaseButton, Resources.ManualThresholdForm_IncreaseThresholdButtonToolTip);
            toolTip.SetToolTip(decreaseButton, Resources.ManualThresholdForm_DecreaseThresholdButtonToolTip);
            increaseButton.Click += ThresholdButtonClick;
            decreaseButton.Click += ThresholdButtonClick;
            group.Controls.Add(increaseButton);
            group.Controls.Add(decreaseButton);

            // The slope group stays disabled unless a slope is given: the injector pulse width probe has none.
            slopeGroup = AddGroup(content, Resources.ManualThresholdForm_SlopeGroupText, 0, 122, 264, 62);
            slopeGroup.Enabled = false;
            positiveButton = AddSlopeButton(ThresholdSlope.ThresholdSlopeType.Up, 8, Resources.SCOPE_ICON_CH_SLOPE_POSITIVE,
                                            Resources.ManualThresholdForm_PositiveSlopeButtonToolTip);
            negativeButton = AddSlopeButton(ThresholdSlope.ThresholdSlopeType.Down, 56, Resources.SCOPE_ICON_CH_SLOPE_NEGATIVE,
                                            Resources.ManualThresholdForm_NegativeSlopeButtonToolTip);
            SetContent(content);
            ResumeLayout(false);
        }

        /// <summary>The business commands that change the threshold and stream the signal range.</summary>
        public IScopeBusinessSettingsCommands SettingsCommands { private get; set; }

        /// <summary>The trace whose threshold is set.</summary>
        public TraceId TraceId { private get; set; }

        /// <summary>The threshold the trace has now.</summary>
        public ThresholdValue Threshold
        {
            set
            {
                threshold = new ThresholdValue(value);
                thresholdValueLabel.Text = threshold.Value.ToString("0.00");
            }
        }

        /// <summary>The slope the trace has now; giving one enables the slope choice.</summary>
        public ThresholdSlope Slope
        {
            set
            {
                slopeGroup.Enabled = true;
                positiveButton.Selected = positiveButton.Tag.Equals(value.Slope);
                negativeButton.Selected = negativeButton.Tag.Equals(value.Slope);
            }
        }

        /// <summary>The lowest value of the signal, shown by DisplayData.</summary>
        public ThresholdValue MinimumThreshold { private get; set; }

        /// <summary>The highest value of the signal, shown by DisplayData.</summary>
        public ThresholdValue MaximumThreshold { private get; set; }

        /// <summary>
        /// Shows the signal range last received.
        /// </summary>
        public void DisplayData()
        {
            minValueLabel.Text = (MinimumThreshold != null) ? MinimumThreshold.Value.ToString("0.00") : string.Empty;
            maxValueLabel.Text = (MaximumThreshold != null) ? MaximumThreshold.Value.ToString("0.00") : string.Empty;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The signal range is streamed while the form is open.
            if (SettingsCommands != null && TraceId != null)
            {
                SettingsCommands.StartManualThreshold(TraceId);
                started = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (started)
            {
                started = false;
                SettingsCommands.StopManualThreshold();
            }
        }

        private Label AddValue(GroupBox group, string caption, int y, string valueToolTip)
        {
            Label label = new Label();
            label.Text = caption;
            label.Bounds = new Rectangle(8, y, 100, 20);
            Label value = new Label();
            value.Bounds = new Rectangle(110, y, 70, 20);
            toolTip.SetToolTip(value, valueToolTip);
            group.Controls.Add(label);
            group.Controls.Add(value);
            return value;
        }

        private SelectedButton AddSlopeButton(ThresholdSlope.ThresholdSlopeType slope, int x, Image image, string buttonToolTip)
        {
            SelectedButton button = AddSelectedButton(slopeGroup, string.Empty, slope, new Point(x, 20), 40, SlopeButtonClick);
            button.Height = 32;
            button.Image = image;
            toolTip.SetToolTip(button, buttonToolTip);
            return button;
        }

        private void ThresholdButtonClick(object sender, EventArgs e)
        {
            Threshold = new ThresholdValue(threshold.Value + ((sender == increaseButton) ? ThresholdStep : -ThresholdStep));
            if (SettingsCommands != null)
            {
                SettingsCommands.SetTraceThresholdLevel(TraceId, threshold);
            }
        }

        private void SlopeButtonClick(object sender, EventArgs e)
        {
            ThresholdSlope slope = new ThresholdSlope((ThresholdSlope.ThresholdSlopeType)((Control)sender).Tag);
            Slope = slope;
            if (SettingsCommands != null)
            {
                SettingsCommands.SetTraceThresholdSlope(TraceId, slope);
            }
        }
    }
}
