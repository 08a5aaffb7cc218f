/*
 * Draws one trace's reading as large digits with units and the probe name beneath. An up or down
 * arrow image replaces the digits when the value passes a limit or the trace's full scale. A
 * centered status message replaces everything but the border when the hardware is missing, the
 * viewer is restricted or the link is disconnected. The ScopeSettings and ColorSettings setters
 * supply the trace's probe name, units, scale and colors, and the DigitalUpdate setter supplies
 * each reading. Each paint picks a font tier from the height, lays out the rectangles the draw
 * methods read, draws, then calls PerformAutoScale and RequestDigitalUpdate. The layout must run
 * before drawing, because the draw methods only read the rectangles and the formatted text it
 * leaves in fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Graph.Properties;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Presentation.Graph
{
	/// <summary>
	/// IDigitalControl is met by handing out this instance through Control, so callers host and
	/// size it as an ordinary WinForms control.
	/// </summary>
	public class DigitalControl : UserControl, IDigitalControl
	{
		private const int MediumVerticalMargin = 6;
		private const int LargeVerticalMargin = 10;
		private const int FontMinMaxLarge = 16;
		/// <summary>
		/// Pixel sizes for the three tiers chosen by SelectProperFontSize, in Small, Medium and
		/// Large order per element. For example, a height of 340 or more selects Large, so the
		/// value is drawn at 90 px and the units at 60 px.
		/// </summary>
		private const int FontProbeDescSmall = 16;
		private const int FontProbeDescMedium = 30;
		private const int FontProbeDescLarge = 38;
		private const int FontDigitalValueSmall = 30;
		private const int FontDigitalValueMedium = 72;
		private const int FontDigitalValueLarge = 90;
		private const int FontProbeUnitsSmall = 16;
		private const int FontProbeUnitsMedium = 48;
		private const int FontProbeUnitsLarge = 60;
		private const int FontHardwareAvailable = 16;
		private const string FontNameDigitalView = "Arial";
		private const int ButtonPadding = 5;
		/// <summary>
		/// The arrow bitmaps are painted in this key color; SetTextAndImageColor maps it to the
		/// trace color, so the arrows match the text.
		/// </summary>
		private const int GenericImageR = 255;//GenericImage color is "Magenta"
		private const int GenericImageG = 0;
		private const int GenericImageB = 255;

		private const int SmallCaliImageVertSpace = 16;
		private const int LargeCaliImageVertSpace = 40;

		/// <summary>
		/// Measured in the value font and added to the value rectangle's width, giving a gap
		/// between the digits and the right-aligned units.
		/// </summary>
		private const string DigitalValueStringSpace = "_";
		/// <summary>
		/// Static, so a PeripheralCommState call on any instance changes what every DigitalControl
		/// paints; it starts as Connected.
		/// </summary>
		private static DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState peripheralCommState = DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Connected;
		private IScopeBusinessSettingsCommands settingsCommands;
		private IScopePresentationPlaybackCommands playbackCommands;
		private ScopeSettings scopeSettings;
		private ColorSettings colorSettings;
		/// <summary>
		/// Latest reading; OnPaint falls back to defaultValue when this is null, so the draw
		/// methods can dereference it.
		/// </summary>
		private DigitalValue dataUpdate;
		/// <summary>
		/// Built once in the constructor with NaN readings, and restored by Clear.
		/// </summary>
		private DigitalValue defaultValue;
		private bool invertColors;
		private bool graphicsLoaded;
		/// <summary>
		/// Set only around the PerformAutoScale call, so an OnPaint that runs while that call is in
		/// progress skips it rather than calling it again.
		/// </summary>
		private bool duringPerformAutoScale;
		/// <summary>
		/// Comes from the HardwareType setter, or from ScopeSettings while it is still Unknown;
		/// IsOhmsDiodeDmmProbe tests it.
		/// </summary>
		private ScopeHardwareType hardwareType;
		private bool isViewerRestricted;
		private Trace trace;
		/// <summary>
		/// True while the value area holds an arrow image; CalculateProbeDescriptionArea then
		/// places the description under the units row instead of under the value.
		/// </summary>
		private bool isDigitalVlaueImage;
		private System.ComponentModel.IContainer components;
		private DigitalGraphicSize graphicSize = DigitalGraphicSize.Large;
		private bool isHardwareFound = true;
		/// <summary>
		/// Right is not in the default set, so no right-edge line is drawn until DigitalBorder is
		/// assigned.
		/// </summary>
		private DigitalBorder digitalBorder = DigitalBorder.Bottom | DigitalBorder.Top | DigitalBorder.Left;
		/// <summary>
		/// Trace id 1 is the only trace shown; its color index is Value - 1 = 0.
		/// </summary>
		private TraceId displayOnlyTraceId = new TraceId(1);
		private TraceProbe.TraceProbeType probeType = TraceProbe.TraceProbeType.PROBE_USER_DEFINED;

		/// <summary>
		/// Both start as the dashes text, so an empty control shows dashes until ScopeSettings and
		/// a formatted reading replace them.
		/// </summary>
		private string probeDescription = Dortatro.Scope.Presentation.Graph.Properties.TranslatedStrings.ValueUnknownDashes;
		private string digitalValue = Dortatro.Scope.Presentation.Graph.Properties.TranslatedStrings.ValueUnknownDashes;
		private string unitsString = string.Empty;

		private Brush brushDigitalText = new SolidBrush(Color.White);
		private Font fontDigitalValue = new Font(FontNameDigitalView, FontDigitalValueSmall, FontStyle.Bold, GraphicsUnit.Pixel);
		private Font fontProbeDescription = new Font(FontNameDigitalView, FontProbeDescSmall, FontStyle.Bold, GraphicsUnit.Pixel);
		private Font fontProbeUnits = new Font(FontNameDigitalView, FontProbeUnitsSmall, FontStyle.Bold, GraphicsUnit.Pixel);

		private Image imageUpArrowFive = Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_UP_86x20;
		private Image imageDownArrowFive = Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_down_86x20;
		/// <summary>
		/// Holds the key-to-trace-color remap built by SetTextAndImageColor and applied to every
		/// arrow DrawImage call.
		/// </summary>
		private ImageAttributes imageAttributes = new ImageAttributes();
		private ColorMap colorMap = new ColorMap();

		/// <summary>
		/// These formats are reset on every CalculateAreas call and disposed only in Dispose.
		/// </summary>
		private StringFormat drawFormatDigital = new StringFormat();
		private StringFormat drawFormatDigitalCenter = new StringFormat();
		private StringFormat drawFormatProbeDescription = new StringFormat();
		private StringFormat drawFormatProbeUnits = new StringFormat();

		/// <summary>
		/// Written by the Calculate methods and read by the draw methods, so they always reflect
		/// the last layout pass.
		/// </summary>
		private Rectangle rectDigitalValue = new Rectangle(0, 0, 0, 0);
		private Rectangle rectProbeDescription = new Rectangle(0, 0, 0, 0);
		private Rectangle rectProbeUnits = new Rectangle(0, 0, 0, 0);

		private Font fontIsHardwareAvailable = new Font(FontNameDigitalView, FontHardwareAvailable, FontStyle.Bold, GraphicsUnit.Pixel);
		private SolidBrush brushIsHardwareAvailable = new SolidBrush(Color.White);

		/// <summary>
		/// invertColors makes the status message draw in red instead of white.
		/// </summary>
		public DigitalControl(bool invertColors)
		{
			InitializeComponent();
			this.defaultValue = new DigitalValue(this.displayOnlyTraceId, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, 0);
			this.invertColors = invertColors;
			// UserPaint with AllPaintingInWmPaint and DoubleBuffer routes all drawing through
			// OnPaint into a back buffer, and ResizeRedraw repaints the whole control on every
			// resize.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			// LoadGraphics sets graphicsLoaded, and OnSizeChanged and OnPaint return early until
			// then. It loads the Large fonts and arrows here because graphicSize starts at Large.
			LoadGraphics();
			this.duringPerformAutoScale = false;
		}

		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			if (!graphicsLoaded)
			{
				return;
			}
			// Forcing Large before LoadGraphics loads the large arrows and fonts;
			// ReCalculateDrawingRectangles then picks the tier that fits the new height and
			// reloads.
			graphicSize = DigitalGraphicSize.Large;
			LoadGraphics();
			ReCalculateDrawingRectangles();
		}

		private void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (!graphicsLoaded)
			{
				return;
			}
			if (this.dataUpdate == null)
			{
				this.dataUpdate = this.defaultValue;
			}
			if (this.dataUpdate == null)
			{
				return;
			}

			//draw border <==> line segments
			DrawSeparatorLines(e.Graphics);

			// Any of the three states replaces the reading with a message. A missing device wins,
			// then a restricted viewer while Connected, then Disconnected. A restricted viewer
			// with a link state other than Connected or Disconnected gets no message, only the
			// border.
			if (this.isViewerRestricted || !this.isHardwareFound || DigitalControl.peripheralCommState == DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Disconnected)
			{
				// The red color is set only for this paint and reset to white after the message,
				// so the shared brush stays white between paints.
				if (invertColors)
				{
					this.brushIsHardwareAvailable.Color = System.Drawing.Color.Red; 
				}

				using (StringFormat stringFormat = new StringFormat())
				{
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Center;
					// The message is centered in the whole client area, ignoring the value layout.
					RectangleF rectangleF = new RectangleF(0, 0, this.Width, this.Height);
					string isHardwreAvailalblePluggedInMessage = TranslatedStrings.GraphPlot_IsHardwareAvailableMessage_DisplayText;
					string isHardwareFoundMessage = TranslatedStrings.GraphPlot_IsHardwareFoundMessage_DisplayText;
					string commsLostMessage = TranslatedStrings.GraphPlot_CommLostMessage_DisplayText;
					
					if (!this.isHardwareFound)
					{
						// Draw Hardware not found message
						e.Graphics.DrawString(isHardwareFoundMessage, fontIsHardwareAvailable, this.brushIsHardwareAvailable, rectangleF, stringFormat);

					}
					else if (this.isViewerRestricted && DigitalControl.peripheralCommState == DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Connected)
					{
						// Draw Hardware not available license expired message
						e.Graphics.DrawString(isHardwreAvailalblePluggedInMessage, fontIsHardwareAvailable, this.brushIsHardwareAvailable, rectangleF, stringFormat);
					}
					
					else if (DigitalControl.peripheralCommState == DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Disconnected)
					{
						// Draw Comms Lost With PC Message
						e.Graphics.DrawString(commsLostMessage, fontIsHardwareAvailable, this.brushIsHardwareAvailable, rectangleF, stringFormat);
					} 
				}

				if (invertColors)
				{
					this.brushIsHardwareAvailable.Color = System.Drawing.Color.White;
				}
				return;
			}
			// Layout reruns on every paint, because the font tier follows the current height and
			// the arrow or text choice follows the current reading.
			ReCalculateDrawingRectangles();
			DrawDigitalValue(e.Graphics);
			DrawProbeDescription(e.Graphics);
			// Runs only after a reading has been drawn; the status message path returns before
			// here, so no auto-scale or update request happens while a message shows.
			if (!this.duringPerformAutoScale)
			{
				this.duringPerformAutoScale = true;
				if (this.settingsCommands != null)
				{
					this.settingsCommands.PerformAutoScale(this.displayOnlyTraceId, this.dataUpdate);
				}
				this.duringPerformAutoScale = false;
			}
			if (this.playbackCommands != null)
			{
				// Each paint of a reading ends with a request for another.
				this.playbackCommands.RequestDigitalUpdate();
			}
		}

		/// <summary>
		/// Only the flag is stored, and nothing is invalidated here; the change shows at the next
		/// paint.
		/// </summary>
		public void IsViewerRestricted(ScopeInstanceType instanceType, bool isViewerRestricted)
		{
			this.isViewerRestricted = isViewerRestricted;
		}

		public void IsHardwareFound(bool isHardwareFound)
		{
			this.isHardwareFound = isHardwareFound;
		}

		/// <summary>
		/// Writes the static state, so it affects every instance, and, like the flag setters, it
		/// shows only at the next paint.
		/// </summary>
		public void PeripheralCommState(DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState commState)
		{
			DigitalControl.peripheralCommState = commState;
		}

		/// <summary>
		/// Restores the NaN default so the value area shows dashes, and repaints.
		/// </summary>
		public void Clear()
		{
			this.dataUpdate = this.defaultValue;
			this.Invalidate();
		}

		public IScopeBusinessSettingsCommands SettingsCommands
		{
			set
			{
				this.settingsCommands = value;
			}
		}

		public IScopePresentationPlaybackCommands PlaybackCommands
		{
			set
			{
				this.playbackCommands = value;
			}
		}

		/// <summary>
		/// The background comes from BackgroundPlot. The text brush takes trace color 0 except for
		/// an ohms or diode probe, where the override color set by SetTextAndImageColor stays in
		/// place.
		/// </summary>
		public ColorSettings ColorSettings
		{
			set
			{
				this.colorSettings = value;
				this.BackColor = this.colorSettings.BackgroundPlot;
				if (!IsOhmsDiodeDmmProbe())
				{
					this.brushDigitalText = new System.Drawing.SolidBrush(this.colorSettings.Traces[0]);
				}
				this.colorSettings = value;
			}
		}

		/// <summary>
		/// A change of ScopeType clears the old reading first. Then the settings supply the probe
		/// name, units, probe type and trace, and the text and arrows are recolored. Null settings
		/// or a null trace list blank the description and units.
		/// </summary>
		public ScopeSettings ScopeSettings
		{
			set
			{
				if (((this.scopeSettings != null) && (value.ScopeType != this.scopeSettings.ScopeType)))
				{
					Clear();
				}
				this.scopeSettings = value;
				if (((scopeSettings != null) && (scopeSettings.Traces != null)))
				{
					// Taken from the settings only while still Unknown, so a value set earlier
					// through HardwareType is kept.
					if ((this.hardwareType == ScopeHardwareType.ScopeHardwareType_Unknown))
					{
						this.hardwareType = this.scopeSettings.ScopeHardwareType;
					}
					// IndexOf returns -1 when trace 1 is absent; trace, probe name and units then
					// keep their previous values.
					if ((-1 != scopeSettings.Traces.IndexOf(displayOnlyTraceId)))
					{
						this.trace = this.scopeSettings.Traces[this.displayOnlyTraceId];
						this.probeDescription = this.trace.Probe.Name;
						this.unitsString = this.trace.Scale.UnitString;
						this.probeType = this.trace.Probe.Type;
						ReCalculateDrawingRectangles();
					}
					if (((this.displayOnlyTraceId != null) && (this.colorSettings != null)))
					{
						// Trace id 1 gives index 0; OverrideTraceColorOhmsDiodeDmm swaps in trace
						// color 3 for an ohms or diode probe.
						int index = (this.displayOnlyTraceId.Value - 1);
						SetTextAndImageColor(OverrideTraceColorOhmsDiodeDmm(this.colorSettings.Traces[index]));
					}
				}
				else
				{
					this.probeDescription = string.Empty;
					this.unitsString = string.Empty;
				}
				this.Invalidate();
			}
		}

		public bool InvertColors
		{
			set
			{
				this.invertColors = value;
			}
			get
			{
				return this.invertColors;
			}
		}

		public ScopeHardwareType HardwareType
		{
			set
			{
				this.hardwareType = value;
			}
		}

		/// <summary>
		/// The layout runs at once, so digitalValue holds the newly formatted text before the
		/// repaint; OnPaint lays out again anyway.
		/// </summary>
		public DigitalValue DigitalUpdate
		{
			set
			{
				this.dataUpdate = value;
				this.CalculateAreas(this.Size.Width, this.Size.Height);
				Invalidate();
			}
		}

		/// <summary>
		/// No Invalidate here; the new border set is drawn at the next paint.
		/// </summary>
		public DigitalBorder DigitalBorder
		{
			set
			{
				digitalBorder = value;
			}
		}

		#region IDigitalControl Members

		public Control Control
		{
			get
			{
				return this;
			}
		}
		#endregion

		/// <summary>
		/// The font tier must be chosen first, because every measurement in CalculateAreas uses the
		/// current fonts.
		/// </summary>
		private void ReCalculateDrawingRectangles()
		{
			SelectProperFontSize(Size.Height);
			CalculateAreas(Size.Width, Size.Height);
		}

		/// <summary>
		/// The checks test the arguments, but the layout itself reads this.Width and this.Height.
		/// The value area is computed first because the description's Y comes from the value or
		/// units rectangle.
		/// </summary>
		private void CalculateAreas(int width, int height)
		{
			if (width < 0)
			{
				throw new System.ArgumentOutOfRangeException("width", "Area width must be greater than 0");
			}
			if (height < 0)
			{
				throw new System.ArgumentOutOfRangeException("height", "Area height must be greater than 0");
			}
			CalculateDigitalValueArea();
			CalculateProbeDescriptionArea();
			// Units use Far/Far, so in the text case they sit in the bottom-right corner of the
			// same rectangle whose top-left holds the digits. The description is centered both
			// ways.
			SetStringFormat(drawFormatDigital, StringAlignment.Near, StringAlignment.Near, StringFormatFlags.NoWrap);
			SetStringFormat(drawFormatDigitalCenter, StringAlignment.Near, StringAlignment.Near, StringFormatFlags.NoWrap);
			SetStringFormat(drawFormatProbeDescription, StringAlignment.Center, StringAlignment.Center, StringFormatFlags.NoWrap);
			SetStringFormat(drawFormatProbeUnits, StringAlignment.Far, StringAlignment.Far, StringFormatFlags.NoWrap);
		}

		private void SetStringFormat(StringFormat format, StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags flags)
		{
			format.Alignment = alignment;
			format.LineAlignment = lineAlignment;
			format.FormatFlags = flags;
		}

		/// <summary>
		/// Each call replaces all three fonts for the current tier; for example, Medium gives 30 px
		/// description, 72 px value and 48 px units. Then it sets graphicsLoaded.
		/// </summary>
		private void LoadGraphics()
		{
			LoadArrowGraphics();
			if ((graphicSize == DigitalGraphicSize.Small))
			{
				//assigned with small size digital view graphic
				Utility.DisposeAndSet(ref fontProbeDescription, new Font(FontNameDigitalView, FontProbeDescSmall, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontDigitalValue, new Font(FontNameDigitalView, FontDigitalValueSmall, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontProbeUnits, new Font(FontNameDigitalView, FontProbeUnitsSmall, FontStyle.Bold, GraphicsUnit.Pixel));
			}
			else if ((graphicSize == DigitalGraphicSize.Medium))
			{
				//assigned with medium size digital view graphic
				Utility.DisposeAndSet(ref fontProbeDescription, new Font(FontNameDigitalView, FontProbeDescMedium, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontDigitalValue, new Font(FontNameDigitalView, FontDigitalValueMedium, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontProbeUnits, new Font(FontNameDigitalView, FontProbeUnitsMedium, FontStyle.Bold, GraphicsUnit.Pixel));
			}
			else
			{
				//assigned with large size digital view graphic
				Utility.DisposeAndSet(ref fontProbeDescription, new Font(FontNameDigitalView, FontProbeDescLarge, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontDigitalValue, new Font(FontNameDigitalView, FontDigitalValueLarge, FontStyle.Bold, GraphicsUnit.Pixel));
				Utility.DisposeAndSet(ref fontProbeUnits, new Font(FontNameDigitalView, FontProbeUnitsLarge, FontStyle.Bold, GraphicsUnit.Pixel));
			}
			this.graphicsLoaded = true;
		}

		/// <summary>
		/// The Small tier loads the _86x20 resources; Medium and Large both load the _30x160 ones.
		/// </summary>
		private void LoadArrowGraphics()
		{
			if (graphicSize == DigitalGraphicSize.Small)
			{
				//assigned with small size margin arrow graphics
				Utility.DisposeAndSet(ref imageUpArrowFive, Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_UP_86x20);
				Utility.DisposeAndSet(ref imageDownArrowFive, Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_down_86x20);
			}
			else
			{
				//assigned with large size margin arrow graphics
				Utility.DisposeAndSet(ref imageUpArrowFive, Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_up_30x160);
				Utility.DisposeAndSet(ref imageDownArrowFive, Dortatro.Scope.Presentation.Graph.Properties.DigitalGraphics.Scope_Ch_limits_5arrow_down_30x160);
			}
		}

		/// <summary>
		/// A height of 340 or more gives Large, 286 to 339 gives Medium, and less than 286 gives
		/// Small. For example, 300 gives Medium, and 285 gives Small. The fonts and arrows are
		/// reloaded on every call.
		/// </summary>
		private void SelectProperFontSize(int height)
		{
			const int verySmallHeight = 286;    //26 * 11 = 286
			const int smallHeight = 340;        //20 * 17 = 340

			//assigned with suitable size digital view graphic
			if (height >= smallHeight)
			{
				graphicSize = DigitalGraphicSize.Large;
			}
			else if (height >= verySmallHeight)
			{
				graphicSize = DigitalGraphicSize.Medium;
			}
			else
			{
				graphicSize = DigitalGraphicSize.Small;
			}
			LoadGraphics();
		}

		/// <summary>
		/// For an ohms or diode probe this returns trace color 3 instead of the given color;
		/// otherwise it returns the given color unchanged.
		/// </summary>
		private Color OverrideTraceColorOhmsDiodeDmm(Color originalTraceColor)
		{
			Color selectedColor = originalTraceColor;
			if (IsOhmsDiodeDmmProbe())
			{
				selectedColor = colorSettings.Traces[3];
			}
			return selectedColor;
		}
		/// <summary>
		/// True only when both settings are set, the hardware is LSPI, M4 or M5, the scope is a
		/// digital meter with exactly one trace, and trace 1's probe is OHMS or DIODE.
		/// </summary>
		protected bool IsOhmsDiodeDmmProbe()
		{
			bool isFound = false;
			if ((scopeSettings != null) && (colorSettings != null))
			{
				if ((hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) ||
					(hardwareType == ScopeHardwareType.ScopeHardwareType_M4) ||
					(hardwareType == ScopeHardwareType.ScopeHardwareType_M5))
				{
					if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
					{
						if (scopeSettings.Traces.Count == 1)
						{//because Ohms/Diode/DMM always occurs as a single trace
							if (scopeSettings.Traces[this.displayOnlyTraceId].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS || scopeSettings.Traces[this.displayOnlyTraceId].Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
							{
								isFound = true;
							}
						}
					}
				}
			}
			return isFound;
		}

		/// <summary>
		/// Replaces the text brush and remaps the arrow key color to the new color. Only R, G and B
		/// are copied, so the arrows come out opaque even if the trace color has alpha.
		/// </summary>
		private void SetTextAndImageColor(Color newColor)
		{
			Utility.DisposeAndSet(ref brushDigitalText, new SolidBrush(newColor));
			colorMap.OldColor = Color.FromArgb(GenericImageR, GenericImageG, GenericImageB);
			colorMap.NewColor = Color.FromArgb(newColor.R, newColor.G, newColor.B);
			imageAttributes.SetRemapTable(new ColorMap[] { colorMap });
		}

		/// <summary>
		/// Invalid values lay out the dashes. Passing a high limit or the full scale lays out the
		/// up arrow, and passing a low limit lays out the down arrow; otherwise the value is
		/// formatted with its precision. For example, with full scale 10, a value of 12 gives the
		/// up arrow and -12 the down arrow. Without a trace, the last formatted text is reused.
		/// </summary>
		private void CalculateDigitalValueArea()
		{
			if (this.dataUpdate != null)
			{
				if (!(this.dataUpdate.IsValidValue(this.dataUpdate.Value)))
				{
					isDigitalVlaueImage = false;
					CalculateFullDigitalValueArea(Dortatro.Scope.Presentation.Graph.Properties.TranslatedStrings.ValueUnknownDashes);
					return;
				}
				// The full-scale checks read trace.Scale, so they apply only once trace has been
				// set from ScopeSettings. Exceeding either the average limit or plus or minus full
				// scale shows an arrow instead of digits.
				if (this.dataUpdate.IsAverageHighLimitExceeded(this.dataUpdate.Value) || (this.trace != null && this.dataUpdate.Value > this.trace.Scale.FullScaleValue))
				{
					isDigitalVlaueImage = true;
					CalculateFullDigitalValueArea(imageUpArrowFive);
					return;
				}
				else if (this.dataUpdate.IsAverageLowLimitExceeded(this.dataUpdate.Value) || (this.trace != null && this.dataUpdate.Value < -this.trace.Scale.FullScaleValue))
				{
					isDigitalVlaueImage = true;
					CalculateFullDigitalValueArea(imageDownArrowFive);
					return;
				}

				if ((this.trace != null))
				{
					isDigitalVlaueImage = false;
					this.digitalValue = this.trace.Scale.FormatValue(this.dataUpdate.Value, this.dataUpdate.Precision);
				}
				CalculateFullDigitalValueArea(this.digitalValue);
			}
		}

		/// <summary>
		/// The description is centered across the control; for example, a width of 400 with a
		/// measured width of 120 gives X = 140. It sits under the units row plus padding when an
		/// arrow shows, and directly under the value otherwise.
		/// </summary>
		private void CalculateProbeDescriptionArea()
		{
			if (this.dataUpdate != null)
			{
				this.rectProbeDescription = CalculateMeasureStringRectangular(this.fontProbeDescription, this.probeDescription);
				this.rectProbeDescription.X = ((this.Width - this.rectProbeDescription.Width) / 2);
				if (isDigitalVlaueImage)
				{
					this.rectProbeDescription.Y = (this.rectProbeUnits.Y + this.rectProbeUnits.Height + ButtonPadding);
					return;
				}
				this.rectProbeDescription.Y = (this.rectDigitalValue.Y + this.rectDigitalValue.Height);
			}
		}

		/// <summary>
		/// The width is digits plus gap plus units, centered, and 15 px above the vertical center.
		/// For example, width 400 with parts of 200, 20 and 60 gives 280 and X = 60. Height 300
		/// with a font height of 103 gives Y = 197 / 2 - 15 = 83.
		/// </summary>
		private void CalculateFullDigitalValueArea(string digitalValue)
		{
			this.rectProbeUnits = new Rectangle(0, 0, 0, 0);
			Rectangle rectTempUnderline = CalculateTextPathRectangular(this.fontDigitalValue, DigitalValueStringSpace);
			this.rectDigitalValue = CalculateTextPathRectangular(this.fontDigitalValue, digitalValue);
			this.rectProbeUnits = CalculateTextPathRectangular(this.fontProbeUnits, unitsString);
			this.rectDigitalValue.Width = (this.rectDigitalValue.Width + rectTempUnderline.Width + this.rectProbeUnits.Width);
			this.rectDigitalValue.X = ((this.Width - this.rectDigitalValue.Width) / 2);
			this.rectDigitalValue.Y = ((this.Height - this.rectDigitalValue.Height) / 2 - 15);
		}

		/// <summary>
		/// The arrow keeps its native pixel size, and the arrow and units are centered as a pair.
		/// For example, width 400, arrow 30 and units 50 give X = 160, and the units start at X =
		/// 190 on the same row.
		/// </summary>
		private void CalculateFullDigitalValueArea(Image image)
		{
			this.rectDigitalValue = new Rectangle(0, 0, image.Width, image.Height);
			this.rectProbeUnits = CalculateMeasureStringRectangular(this.fontProbeUnits, unitsString);
			this.rectDigitalValue.X = ((this.Width - this.rectDigitalValue.Width - this.rectProbeUnits.Width) / 2);
			this.rectDigitalValue.Y = ((this.Height - this.rectDigitalValue.Height) / 2 - 15);
			this.rectProbeUnits.X = this.rectDigitalValue.X + this.rectDigitalValue.Width;
			this.rectProbeUnits.Y = this.rectDigitalValue.Y;
		}

		/// <summary>
		/// The width is the ink bounds of the glyph outline laid out with GenericTypographic, with
		/// no extra padding. The height is always the font's line height, and null text gives width
		/// 0.
		/// </summary>
		private Rectangle CalculateTextPathRectangular(Font areaFont, string areaText = null)
		{
			int x = 0;
			int y = 0;
			int width = 0;
			int height = areaFont.Height;

			if (areaText != null)
			{
				using (GraphicsPath path = new GraphicsPath())
				{
					RectangleF rect = new RectangleF();
					path.AddString(areaText, areaFont.FontFamily, (int)areaFont.Style, areaFont.Size, new PointF(0f, 0f), StringFormat.GenericTypographic);
					rect = path.GetBounds();
					width = Convert.ToInt32(Math.Ceiling(rect.Width));
				}
			}
			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// MeasureString includes GDI+ layout padding, so its width runs wider than the path
		/// variant's width for the same text. A Graphics is created and released on each call.
		/// </summary>
		private Rectangle CalculateMeasureStringRectangular(Font areaFont, string areaText = null)
		{
			int x = 0;
			int y = 0;
			int width = 0;
			int height = areaFont.Height;
			if (areaText != null)
			{
				using (Graphics g = this.CreateGraphics())
				{
					width = Convert.ToInt32(Math.Ceiling(g.MeasureString(areaText, areaFont).Width));
				}
			}
			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// The value classification here must match the one in CalculateDigitalValueArea, because
		/// the rectangles were sized for the text or arrow chosen there. In the text and dashes
		/// cases, the units go into the value rectangle's bottom-right corner.
		/// </summary>
		private void DrawDigitalValue(Graphics g)
		{
			if (!(this.dataUpdate.IsValidValue(this.dataUpdate.Value)))
			{
				// drawFormatDigitalCenter is set to Near/Near in CalculateAreas, so the dashes
				// start at the rectangle's left edge like the digits.
				g.DrawString(TranslatedStrings.ValueUnknownDashes, fontDigitalValue, brushDigitalText, this.rectDigitalValue, drawFormatDigitalCenter);
				g.DrawString(unitsString, fontProbeUnits, brushDigitalText, this.rectDigitalValue, drawFormatProbeUnits);
				return;
			}
			if (this.dataUpdate.IsAverageHighLimitExceeded(this.dataUpdate.Value) || (this.trace != null && this.dataUpdate.Value > this.trace.Scale.FullScaleValue))
			{
				// The source rectangle covers the whole image, since the image variant of
				// CalculateFullDigitalValueArea sizes rectDigitalValue to it; imageAttributes
				// recolors the key color.
				g.DrawImage(imageUpArrowFive, rectDigitalValue, 0, 0, rectDigitalValue.Width, rectDigitalValue.Height, GraphicsUnit.Pixel, imageAttributes);
				g.DrawString(unitsString, fontProbeUnits, brushDigitalText, rectProbeUnits, drawFormatProbeUnits);
			}
			else if (this.dataUpdate.IsAverageLowLimitExceeded(this.dataUpdate.Value) || (this.trace != null && this.dataUpdate.Value < -this.trace.Scale.FullScaleValue))
			{
				g.DrawImage(imageDownArrowFive, rectDigitalValue, 0, 0, rectDigitalValue.Width, rectDigitalValue.Height, GraphicsUnit.Pixel, imageAttributes);
				g.DrawString(unitsString, fontProbeUnits, brushDigitalText, rectProbeUnits, drawFormatProbeUnits);
			}
			else
			{
				g.DrawString(this.digitalValue, this.fontDigitalValue, this.brushDigitalText, this.rectDigitalValue, this.drawFormatDigital);
				g.DrawString(this.unitsString, this.fontProbeUnits, this.brushDigitalText, this.rectDigitalValue, this.drawFormatProbeUnits);
			}
		}

		private void DrawProbeDescription(Graphics g)
		{
			g.DrawString(this.probeDescription, this.fontProbeDescription, this.brushDigitalText, this.rectProbeDescription, this.drawFormatProbeDescription);
		}

		/// <summary>
		/// colorSettings must be set before a paint reaches here, because its Border color is read
		/// without a null check. Width - 1 and Height - 1 keep the edge lines inside the client
		/// area; the bottom line is drawn 5 px above the bottom edge.
		/// </summary>
		private void DrawSeparatorLines(Graphics g)
		{
			using (Brush brush = new SolidBrush(colorSettings.Border))
			{
				using (Pen pen = new Pen(brush, 1))
				{
					if ((digitalBorder & DigitalBorder.Left) != 0)
					{
						g.DrawLine(pen, 0, 0, 0, this.Height - 1 );
					}
					if ((digitalBorder & DigitalBorder.Top) != 0)
					{
						g.DrawLine(pen, 0, 0, this.Width - 1, 0);
					}
					if ((digitalBorder & DigitalBorder.Right) != 0)
					{
						g.DrawLine(pen, this.Width - 1, 0, this.Width - 1, this.Height - 1);
					}
					if ((digitalBorder & DigitalBorder.Bottom) != 0)
					{
						g.DrawLine(pen, 0, this.Height - 5, this.Width - 1, (this.Height - 5));
					}
				}
			}
		}

		/// <summary>
		/// Releases the GDI objects held in fields, including the arrow images, and nulls each one
		/// so a repeated call skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (this.drawFormatDigital != null)
			{
				this.drawFormatDigital.Dispose();
				this.drawFormatDigital = null;
			}
			if (this.drawFormatDigitalCenter != null)
			{
				this.drawFormatDigitalCenter.Dispose();
				this.drawFormatDigitalCenter = null;
			}
			if (this.drawFormatProbeDescription != null)
			{
				this.drawFormatProbeDescription.Dispose();
				this.drawFormatProbeDescription = null;
			}
			if (this.drawFormatProbeUnits != null)
			{
				this.drawFormatProbeUnits.Dispose();
				this.drawFormatProbeUnits = null;
			}

			if (this.imageAttributes != null)
			{
				this.imageAttributes.Dispose();
				this.imageAttributes = null;
			}

			if (this.brushDigitalText != null)
			{
				this.brushDigitalText.Dispose();
				this.brushDigitalText = null;
			}
			if (this.fontDigitalValue != null)
			{
				this.fontDigitalValue.Dispose();
				this.fontDigitalValue = null;
			}
			if (this.fontProbeDescription != null)
			{
				this.fontProbeDescription.Dispose();
				this.fontProbeDescription = null;
			}
			if (this.fontProbeUnits != null)
			{
				this.fontProbeUnits.Dispose();
				this.fontProbeUnits = null;
			}

			if (this.fontIsHardwareAvailable != null)
			{
				this.fontIsHardwareAvailable.Dispose();
				this.fontIsHardwareAvailable = null;
			}
			if (this.brushIsHardwareAvailable != null)
			{
				this.brushIsHardwareAvailable.Dispose();
				this.brushIsHardwareAvailable = null;
			}

			if (this.imageUpArrowFive != null)
			{
				this.imageUpArrowFive.Dispose();
				this.imageUpArrowFive = null;
			}
			if (this.imageDownArrowFive != null)
			{
				this.imageDownArrowFive.Dispose();
				this.imageDownArrowFive = null;
			}


			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires Paint and SizeChanged to the private handlers; font auto-scaling is based on a 6
		/// by 13 font cell.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "GraphDigitalControl";
			this.Paint += new PaintEventHandler(this.OnPaint);
			this.SizeChanged += new System.EventHandler(this.OnSizeChanged);

			this.ResumeLayout(false);
		}
	}
}
