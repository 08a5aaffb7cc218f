using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Graph.Properties;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// The "Digital + KV" ignition view: firing kV, spark kV and burn time with min and max, one
    /// column per cylinder and ignition trace (two for waste spark), in the order the hardware
    /// gives. Like DigitalControl, each paint asks playback for the next update.
    /// </summary>
    public class DigitalViewISControl : UserControl, IDigitalISControl
    {
        private const string FontNameDigitalView = "Arial";
        private IScopeBusinessSettingsCommands settingsCommands;
        private IScopePresentationPlaybackCommands playbackCommands;
        private ScopeSettings scopeSettings;
        private ColorSettings colorSettings;
        private IgnitionDigitalValueList dataUpdate;
        private DigitalBorderIS digitalBorder = DigitalBorderIS.Top;

        public DigitalViewISControl()
        {
            this.Name = "DigitalViewISControl";
            // ResizeRedraw repaints the whole control on resize, so the columns and rows are
            // recomputed from the new size. The other styles draw everything in OnPaint into a
            // back buffer, with no separate background erase.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        #region IDigitalISControl Members

        public Control Control
        {
            get { return this; }
        }

        public DigitalBorderIS DigitalBorder
        {
            // The value is a set of flags, and each set flag draws one edge. The default draws
            // only the top edge.
            set { this.digitalBorder = value; Invalidate(); }
        }

        public IScopeBusinessSettingsCommands SettingsCommands
        {
            set { this.settingsCommands = value; }
        }

        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            set { this.playbackCommands = value; }
        }

        public ScopeSettings ScopeSettings
        {
            set { this.scopeSettings = value; Invalidate(); }
        }

        public ColorSettings ColorSettings
        {
            set
            {
                this.colorSettings = value;
                // The parts of the control that no reading covers take the plot background colour.
                this.BackColor = value.BackgroundPlot;
                Invalidate();
            }
        }

        /// <summary>
        /// Replaces the shown values; null or an empty list shows dashes for trace 1.
        /// </summary>
        public IgnitionDigitalValueList IgnitionDigitalUpdateList
        {
            set { this.dataUpdate = value; Invalidate(); }
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Until colours arrive nothing is drawn and no update is requested, so the paint and
            // update cycle starts only after ColorSettings is assigned.
            if (this.colorSettings == null)
            {
                return;
            }
            using (Pen pen = new Pen(this.colorSettings.Border, 1))
            {
                if ((this.digitalBorder & DigitalBorderIS.Left) != 0) e.Graphics.DrawLine(pen, 0, 0, 0, Height - 1);
                if ((this.digitalBorder & DigitalBorderIS.Top) != 0) e.Graphics.DrawLine(pen, 0, 0, Width - 1, 0);
                if ((this.digitalBorder & DigitalBorderIS.Right) != 0) e.Graphics.DrawLine(pen, Width - 1, 0, Width - 1, Height - 1);
                if ((this.digitalBorder & DigitalBorderIS.Bottom) != 0) e.Graphics.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
            }
            IgnitionDigitalValueList values = this.dataUpdate;
            if ((values == null) || (values.Count == 0))
            {
                // This is a placeholder reading for trace 1. Every value is NaN, so each field
                // shows dashes.
                values = new IgnitionDigitalValueList();
                values.Add(new IgnitionDigitalValue(new TraceId(1), float.NaN, float.NaN, float.NaN, 0,
                    float.NaN, float.NaN, float.NaN, 0, float.NaN, float.NaN, float.NaN, 0));
            }
            else if ((this.scopeSettings != null) && (this.scopeSettings.Ignition.IgnitionType != Ignition.Type.WasteSpark))
            {
                // The hardware sends traces 1 and 2 for each cylinder in turn; trace 2 is used in waste spark only.
                values = new IgnitionDigitalValueList();
                // Entries without a trace id are kept along with trace 1.
                values.AddRange(this.dataUpdate.FindAll(v => (v.TraceId == null) || (v.TraceId.Value == 1)));
            }
            // Integer division leaves any remainder unused at the right. For example, 500 px over
            // 3 columns gives 166 px each and leaves 2 px.
            int columnWidth = Width / values.Count;
            // There are three rows: firing kV, spark kV and burn time.
            int rowHeight = Height / 3;
            string kv = Dortatro.Scope.Common.Library.Properties.Resources.TraceScaleKilovolts;
            for (int i = 0; i < values.Count; i++)
            {
                IgnitionDigitalValue v = values[i];
                // Trace ids start at 1 and colours start at 0, so trace 2 uses Traces[1]. A value
                // without an id falls back to its column index.
                int colorIndex = (v.TraceId == null) ? i : (v.TraceId.Value - 1);
                // The kV values are the channel's volts; an inverted trace (the ignition probe) shows them negated, as its graph does.
                Trace trace = ((this.scopeSettings == null) || (v.TraceId == null)) ? null : this.scopeSettings.Traces[v.TraceId];
                float sign = ((trace != null) && trace.Inverted.Value) ? -1f : 1f;
                using (Brush brush = new SolidBrush(this.colorSettings.Traces[colorIndex]))
                {
                    int x = i * columnWidth;
                    DrawReading(e.Graphics, brush, new Rectangle(x, 0, columnWidth, rowHeight), "DigitalIS_Firing", kv,
                        sign * v.FiringValue, sign * v.FiringMin, sign * v.FiringMax, v.FiringPrecision);
                    DrawReading(e.Graphics, brush, new Rectangle(x, rowHeight, columnWidth, rowHeight), "DigitalIS_Spark", kv,
                        sign * v.SparkValue, sign * v.SparkMin, sign * v.SparkMax, v.SparkPrecision);
                    // Burn time is a time, so it is never negated.
                    DrawReading(e.Graphics, brush, new Rectangle(x, 2 * rowHeight, columnWidth, rowHeight), "DigitalIS_BurnTime",
                        Dortatro.Scope.Common.Library.Properties.Resources.TraceScaleMillisecond,
                        v.BurnTimeValue, v.BurnTimeMin, v.BurnTimeMax, v.BurnTimePrecision);
                }
            }
            // The repaint rate drives the update rate, as in DigitalControl.
            if (this.playbackCommands != null)
            {
                // The update is requested after drawing. Its arrival sets
                // IgnitionDigitalUpdateList, which invalidates the control and so paints again.
                this.playbackCommands.RequestDigitalUpdate();
            }
        }

        /// <summary>
        /// One reading: caption at the top, the value with its units in the middle, min and max below.
        /// </summary>
        private void DrawReading(Graphics g, Brush brush, Rectangle rect, string captionKey, string units,
            float value, float min, float max, int precision)
        {
            // This leaves a 2 px margin on each side and 4 px at the top and bottom. A reading
            // shorter than 12 px after that is not drawn at all.
            rect.Inflate(-2, -4);
            if ((rect.Width <= 0) || (rect.Height < 12))
            {
                return;
            }
            // The font sizes are in pixels and scale with the row. For a 56 px high rect, the
            // small font is max(8, 7) = 8 and the value font is max(10, 18) = 18.
            using (Font smallFont = new Font(FontNameDigitalView, System.Math.Max(8, rect.Height / 8), FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font valueFont = new Font(FontNameDigitalView, System.Math.Max(10, rect.Height / 3), FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Near;
                g.DrawString(TranslatedStrings.ResourceManager.GetString(captionKey), smallFont, brush, rect, format);
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(FormatValue(value, precision) + " " + units, valueFont, brush, rect, format);
                format.LineAlignment = StringAlignment.Far;
                g.DrawString(TranslatedStrings.Detail_Min + " " + FormatValue(min, precision) + "   "
                    + TranslatedStrings.Detail_Max + " " + FormatValue(max, precision), smallFont, brush, rect, format);
            }
        }

        private static string FormatValue(float value, int precision)
        {
            // A negative precision is treated as 0. For 12.345 with precision 1 the text is
            // "12.3", and the decimal separator follows the current culture.
            return float.IsNaN(value) ? TranslatedStrings.ValueUnknownDashes : value.ToString("F" + System.Math.Max(0, precision));
        }
    }
}
