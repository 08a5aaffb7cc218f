/*
 * Paints a table of per-trace scope settings and readings in a Windows Forms control, and turns
 * clicks on that table into settings commands. The host pushes state in through the write-only
 * IDetailControl properties (ScopeSettings, ColorSettings, Waveforms, DigitalUpdate and the
 * command interfaces), and most setters just store the value and request a repaint. Every paint
 * recomputes the shared column origins in rectOriginX, shrinking the font or spreading spare width
 * as needed. It then draws a header, one row per trace and a sweep row, either across all nineteen
 * columns in the collapsed state or across the first settings group with double-height rows in the
 * enlarged state. While enlarged, clicks are hit-tested against the cell rectangles recorded by
 * the last enlarged paint. ColorSettings has to be set before any paint that follows setting
 * ScopeSettings, since only scopeSettings is checked for null there.
 */
namespace Dortatro.Scope.Presentation.Graph
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Xml.Serialization;
    using System.Text;
    using System.Windows.Forms;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Presentation.Interfaces;
    using Dortatro.Scope.Business.Interfaces;
    using Dortatro.Scope.Presentation.Graph.Properties;
    using Cursor = Dortatro.Scope.Common.Library.Cursor;

    

    /// <summary>
    /// Interface to IDetailControl
    /// Represents the control portion displaying the trace, sweep and cursor details, toggled between a collapsed and an enlarged state.
    /// </summary>

    public class DetailControl : UserControl, IDetailControl
    {
        #region Class Constants
        /// <summary>
        /// Height in pixels reserved for the line under the header. It is subtracted from the fixed
        /// control height before that height is split into rows, and it is added to the Y of the
        /// first collapsed trace row.
        /// </summary>
        private const int HeaderUnderlineHeight = 1;
        /// <summary>
        /// Multiplier for the enlarged height of a non-meter scope: EnlargedControlHeight gives 120
        /// * 2 - 1 = 239 pixels.
        /// </summary>
        private const int HeightEnlargementFactor = 2;
        /// <summary>
        /// Base gap in pixels added after every column width when origins are laid out; both
        /// layouts add an equal share of any spare width to it. The enlarged paint also uses it as
        /// the gap between the header line and the first trace row.
        /// </summary>
        private const int SeparatorBaseInterval = 5;
        /// <summary>
        /// Padding in pixels added to an icon's width when a column's width comes from an image.
        /// </summary>
        private const int ItemSpacer = 2;
        /// <summary>
        /// Left margin of the first column and right margin of the underline and separator lines.
        /// The layouts try to keep the last column edge inside the control width less this value.
        /// </summary>
        private const int EndSpacing = 10;
        /// <summary>
        /// Slack kept between the last column edge and the right margin: spare width is only spread
        /// when the gap exceeds the margin plus this value, and the spread amount leaves these
        /// pixels unused.
        /// </summary>
        private const int RoundingPixels = 4;
        /// <summary>
        /// Fixed height the row heights are derived from, whatever the control's actual height: for
        /// four traces each collapsed row is (120 - 1) / (4 + 2) = 19 pixels.
        /// </summary>
        private const int DetailControlHeight = 120;
        /// <summary>
        /// Single large dash drawn with fontTextDash in enlarged cells whose setting is off but can
        /// be changed, so the cell still has visible content to click.
        /// </summary>
        private const string Dash = "-";
        /// <summary>
        /// Placeholder drawn when a reading is NaN or missing, when no cursor value can be found,
        /// and for all sweep cursor strings on an ignition parade sweep.
        /// </summary>
        private const string Dashes = "-----";
        /// <summary>
        /// Drawn in place of a value at or above the applicable high limit.
        /// </summary>
        private const string UpArrows = "^^^^^";
        /// <summary>
        /// Drawn in place of a value at or below the applicable low limit.
        /// </summary>
        private const string DownArrows = "vvvvv";
        /// <summary>
        /// Five spaces drawn for the readings of a disabled trace and for cursor cells when cursor
        /// data is turned off, leaving those cells visually empty.
        /// </summary>
        private const string Spaces = "     ";
        #endregion

        #region Private Members

        /// <summary>
        /// Kinds of column in the detail table. The title array lists one kind per column index,
        /// and None marks the spacer columns that split the settings group, the min/live/max group
        /// and the cursor group.
        /// </summary>
        enum DetailTitle
            {
            /// <summary>
            /// Spacer column: in the collapsed layout it is three times the font size wide and gets
            /// no underline, and its first position in title sets numberItemsInFirstGroup.
            /// </summary>
            None,
            Profile,
            Channel,
            Probe,
            PeakDetect,
            Filter,
            Inverted,
            CouplingAC,
            Calibrated,
            Scale,
            Slope,
            Min,
            Live,
            Max,
            Cursor1,
            Cursor2,
            Delta,
            Frequency
            }

        /// <summary>
        /// Font steps the layouts walk through, Large to Medium to Small, when the columns do not
        /// fit the control's width.
        /// </summary>
        enum TextFontSize
            {
            Small,
            Medium,
            Large
            }

        //  membership 

        private DetailTitle[] title = new DetailTitle[] {DetailTitle.Profile, DetailTitle.Channel, 
                                                         DetailTitle.Probe, DetailTitle.PeakDetect,
                                                         DetailTitle.Filter, DetailTitle.Inverted, 
                                                         DetailTitle.CouplingAC, DetailTitle.Calibrated, 
                                                         DetailTitle.Scale, DetailTitle.Slope, 
                                                         DetailTitle.None, DetailTitle.Min, 
                                                         DetailTitle.Live, DetailTitle.Max, 
                                                         DetailTitle.None, DetailTitle.Cursor1, 
                                                         DetailTitle.Cursor2, DetailTitle.Delta, 
                                                         DetailTitle.Frequency, DetailTitle.None };

        /// <summary>
        /// Resource keys of the column headings, index for index with title: 0 Profile, 1 Channel,
        /// 2 Probe, 3 PeakDetect, 4 Filter, 5 Inverted, 6 CouplingAC, 7 Calibrated, 8 Scale, 9
        /// Slope, 10 spacer, 11 Min, 12 Live, 13 Max, 14 spacer, 15 Cursor1, 16 Cursor2, 17 Delta,
        /// 18 Frequency, 19 spacer. The drawing methods address cells by these same indexes.
        /// GetLocalizedTitles replaces entries 0 to 18 with translated text in the constructor.
        /// </summary>
        private string[] titleString = new string[] {"Detail_Profile", "Detail_Channel", "Detail_Probe", 
                                                     "Detail_PeakDetect", "Detail_Filter", "Detail_Inverted",
                                                     "Detail_CouplingAC", "Detail_Calibrated", 
                                                     "Detail_Scale", "Detail_Slope", string.Empty,
                                                     "Detail_Min", "Detail_Live", "Detail_Max", 
                                                     string.Empty, "Detail_Cursor1", "Detail_Cursor2",
                                                     "Detail_Delta", "Detail_Frequency", string.Empty };
        /// <summary>
        /// Left x of each column, shared by both layouts: column i spans rectOriginX[i] to
        /// rectOriginX[i + 1], so the 20 entries bound 19 drawn columns. The collapsed layout fills
        /// all of them; the enlarged layout refills only entries 0 to numberItemsInFirstGroup and
        /// leaves the rest as the last collapsed paint set them.
        /// </summary>
        private int[] rectOriginX = new int[20];
        /// <summary>
        /// Running minimum width of the Min and Max columns. DrawTraceDetails raises it whenever a
        /// drawn value measures wider and nothing lowers it, so one wide reading widens the column
        /// from the next layout on.
        /// </summary>
        private int lengthMinMaxString = 50;
        /// <summary>
        /// Running minimum width of the Live column, raised by values measured with the larger live
        /// font.
        /// </summary>
        private int lengthLiveString = 60;
        /// <summary>
        /// Running minimum width of the two cursor value columns, raised by both the trace rows and
        /// the sweep row.
        /// </summary>
        private int lengthCursorsString = 60;
        /// <summary>
        /// Running minimum width of the cursor delta column, raised by the trace rows.
        /// </summary>
        private int lengthCursorDeltaString = 60;
        /// <summary>
        /// Centered both ways and non-wrapping, configured in the constructor; every DrawString
        /// call in the control passes it.
        /// </summary>
        private StringFormat drawFormatCenterCenter = new StringFormat();
        /// <summary>
        /// Current font step of the collapsed layout. OnSizeChanged resets it to Large,
        /// CalculateHeaderWidth steps it down on overflow, and GetTextFontsBasedOnSize reads it at
        /// the start of each collapsed paint.
        /// </summary>
        private TextFontSize textFontSize = TextFontSize.Large;
        /// <summary>
        /// Large dash font used only by the enlarged layout for settings that are off.
        /// </summary>
        private Font fontTextDash = new Font("arial", 24, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// Collapsed fonts come in pairs per step, a text font and a larger one for the Live
        /// reading: 12 and 16, 11 and 14, 10 and 12 pixels.
        /// </summary>
        private Font fontTextLarge = new Font("arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontTextLiveLarge = new Font("arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontTextMedium = new Font("arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontTextLiveMedium = new Font("arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontTextSmall = new Font("arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontTextLiveSmall = new Font("arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// Set by a left press and required by the release, so a release with no matching press on
        /// this control, or one after lost mouse capture, does not toggle the enlarged state.
        /// </summary>
        private bool isLeftMouseButtonDown = false;

        // view model

        private ScopeSettings scopeSettings;
        /// <summary>
        /// Colors for borders, traces and background. Traces[i] is read for each drawn trace, and
        /// Traces[3] is used for every row in the ohms/diode meter case.
        /// </summary>
        private ColorSettings colorSettings;
        /// <summary>
        /// Waveform data used only by UpdateCursorGrid to find values under the cursors; while
        /// null, cursor cells show dashes.
        /// </summary>
        private WaveformList waveforms;
        /// <summary>
        /// Latest reading per trace slot, indexed by TraceId value minus one, so only ids 1 to 4
        /// fit. DigitalUpdate fills one slot or clears all, and OnPaint fills empty slots with
        /// defaultValue.
        /// </summary>
        private DigitalValue[] dataUpdate = new DigitalValue[4];     // save last update for "grayout" effect
        /// <summary>
        /// Rebuilt only when the trace count changes; its length also caps the trace loops used for
        /// painting and for measuring scale text.
        /// </summary>
        private Rectangle[] rectTraces;                              // Grouping of D1, D2, D3, D4

        // images

        private string cursor1String = string.Empty;
        /// <summary>
        /// Sweep-row cursor strings rebuilt by GetDeltaFrequencyStrings at the start of each
        /// collapsed layout: the formatted cursor positions, their difference with the sweep units,
        /// and that difference as a frequency.
        /// </summary>
        private string cursor2String = string.Empty;
        private string deltaString = string.Empty;
        private string frequencyString = string.Empty;
        /// <summary>
        /// Holds a resource key until GetLocalizedTitles replaces it with the translated label of
        /// the sweep row.
        /// </summary>
        private string titleSweep = "Detail_Sweep";
        /// <summary>
        /// Resource key, later the translated prefix of each trace's channel label, which is
        /// followed by a space and the channel number.
        /// </summary>
        private string titleChannel = "Detail_Ch";
        /// <summary>
        /// Small probe icon per trace slot, replaced by the ScopeSettings setter and cleared for
        /// slots beyond the trace count.
        /// </summary>
        private Image[] imageProbes = new Image[4];
        /// <summary>
        /// Header and sweep row bounds set by CalculateAreaRectangles; for a digital meter
        /// rectSweep is zero-sized because no sweep row is drawn.
        /// </summary>
        private Rectangle rectHeader;
        private Rectangle rectSweep;
        /// <summary>
        /// When false, enabled trace rows show blank cursor cells instead of computed values; set
        /// by the host through DisplayCursorData.
        /// </summary>
        private bool displayCursorData = true;
        /// <summary>
        /// Remaps magenta pixels in the icons to the color set by SetTextAndImageColor, so one icon
        /// can be drawn in any trace color; its remap table is rebuilt for every row.
        /// </summary>
        private ImageAttributes imageAttributes = new ImageAttributes();
        /// <summary>
        /// Remaps the same magenta pixels to a fixed gray of 175, 175, 175; icons of settings that
        /// cannot be modified are drawn with it.
        /// </summary>
        private ImageAttributes grayOutImageAttributes = new ImageAttributes();
        private ColorMap colorMap = new ColorMap();
        private ColorMap grayOutColorMap = new ColorMap();
        /// <summary>
        /// Values under cursor 1 and cursor 2 for the row being drawn. They are overwritten per
        /// row, so a row that skips the update draws whatever the previous row or paint left.
        /// </summary>
        private string[] cursors = new string[] { string.Empty, string.Empty };
        private string cursorDelta = string.Empty;
        /// <summary>
        /// Collapsed row height, set by CalculateAreaRectangles from the fixed control height and
        /// the trace count.
        /// </summary>
        private int rowHeight;
        /// <summary>
        /// Widest small probe icon loaded so far; LoadProbeGraphic only ever raises it, and the
        /// collapsed Probe column width is based on it.
        /// </summary>
        private int imageProbeMaxWidth;
        /// <summary>
        /// Current text brush, replaced through SetTextAndImageColor; every DrawString uses
        /// whichever color was set last.
        /// </summary>
        private Brush brush;
        /// <summary>
        /// Reading with NaN in every value, built once in the constructor and placed in empty
        /// dataUpdate slots so rows can be drawn before any update arrives.
        /// </summary>
        private DigitalValue defaultValue;
        /// <summary>
        /// Chooses between full-scale text and per-division text in GetScale.
        /// </summary>
        private ShowUnits showUnits;
        /// <summary>
        /// Index of the first spacer in title, found in the constructor. With the shown table it is
        /// 10, so the enlarged layout has columns 0 to 9.
        /// </summary>
        private int numberItemsInFirstGroup;         // used for right click call up

        /// <summary>
        /// Icons of the collapsed layout, assigned in LoadGraphics; the matching fields ending in
        /// Large hold the icons of the enlarged layout.
        /// </summary>
        private Image imageProfileShow;
        private Image imageProfileHide;
        private Image imagePeakDetectOn;
        private Image imagePeakDetectDisabled;
        private Image imageFilterOn;
        private Image imageFilterDisabled;
        private Image imageInverted;
        private Image imageCouplingAC;
        private Image imageCalibrated;
        private Image imageNotCalibrated;
        private Image imageTriggerSlopeDown;
        private Image imageTriggerSlopeUp;
        private Image imageTriggerCylinder;

        /// <summary>
        /// Columns shown only when at least one trace supports the feature. They start hidden and
        /// the ScopeSettings setter clears a flag when a trace supports it; a hidden column's icons
        /// are drawn in neither layout, and the enlarged layout gives it zero width.
        /// </summary>
        private bool hidePeakDetectColumn = true;
        private bool hideFilterColumn = true;
        private bool hideCalibrateColumn = true;

        /// <summary>
        /// True while the enlarged layout is shown; flipped by a left click in
        /// OnDetailControlMouseUp or set through Enlarged.
        /// </summary>
        private bool isZoomedIn = false;
        /// <summary>
        /// Command interfaces supplied by the host: settingsCommands changes trace and trigger
        /// settings, playbackCommands supplies frame sizes and digital updates,
        /// scopePresentationCommands opens forms.
        /// </summary>
        IScopeBusinessSettingsCommands settingsCommands = null;
        IScopePresentationPlaybackCommands playbackCommands = null;
        IScopePresentationCommands scopePresentationCommands = null;
        /// <summary>
        /// While subscriberCursorDragging is true, GetDeltaFrequencyStrings takes the cursor
        /// spacing from subscriberSecondsBetweenCursors instead of from the two cursor positions.
        /// </summary>
        private bool subscriberCursorDragging = false;
        private double subscriberSecondsBetweenCursors = 0.0;
        /// <summary>
        /// Set at the end of LoadGraphics; the paint and size handlers return early until then,
        /// because they measure and draw the icon fields.
        /// </summary>
        private bool graphicsLoaded = false;


        /// <summary>
        /// Per-trace hit rectangles for each clickable enlarged cell, written by
        /// DrawHotTraceDetails during an enlarged paint and read by IsAnyHotButtonClicked. They
        /// keep their values between paints, so a click is tested against what was last drawn.
        /// </summary>
        private Rectangle[] hotButtonProfile = new Rectangle[4];
        private Rectangle[] hotButtonChannel = new Rectangle[4];
        private Rectangle[] hotButtonProbe = new Rectangle[4];
        private Rectangle[] hotButtonPeakDetect = new Rectangle[4];
        private Rectangle[] hotButtonFilter = new Rectangle[4];
        private Rectangle[] hotButtonInverted = new Rectangle[4];
        private Rectangle[] hotButtonCouplingAC = new Rectangle[4];
        private Rectangle[] hotButtonCalibrated = new Rectangle[4];
        private Rectangle[] hotButtonScale = new Rectangle[4];
        private Rectangle[] hotButtonSlope = new Rectangle[4];
        /// <summary>
        /// Hit rectangles of the sweep name cell and of the trigger cell in the enlarged sweep row,
        /// written by DrawHotSweepDetails.
        /// </summary>
        private Rectangle hotButtonSweepScale;
        private Rectangle hotButtonTriggerCylinderSlope;
        /// <summary>
        /// Header row of the enlarged layout; a click inside it is not treated as a hot cell, which
        /// makes the click collapse the control.
        /// </summary>
        private Rectangle hotHeaderRect = Rectangle.Empty;

        /// <summary>
        /// Enlarged row height, twice the collapsed rowHeight: 38 pixels for four traces.
        /// </summary>
        private int rowHeightEnlarged;
        /// <summary>
        /// Widest large probe icon loaded so far; only ever raised by LoadLargeProbeGraphic.
        /// </summary>
        private int imageProbeMaxWidthLarge;
        /// <summary>
        /// Font step of the enlarged layout, stepped down by CalculateHotHeaderWidth and reset to
        /// Large on resize.
        /// </summary>
        private TextFontSize hotTextFontSize = TextFontSize.Large;
        /// <summary>
        /// Enlarged fonts of 18, 16 and 14 pixels for the three steps.
        /// </summary>
        private Font fontHotTextLarge = new Font("arial", 18, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontHotTextMedium = new Font("arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontHotTextSmall = new Font("arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);

        /// <summary>
        /// Large probe icon per trace slot, managed alongside imageProbes by the ScopeSettings
        /// setter.
        /// </summary>
        private Image[] imageProbesLarge = new Image[4];
        private Image imageProfileShowLarge;
        private Image imageProfileHideLarge;
        private Image imagePeakDetectOnLarge;
        private Image imagePeakDetectDisabledLarge;
        private Image imageFilterOnLarge;
        private Image imageFilterDisabledLarge;
        private Image imageInvertedLarge;
        private Image imageCouplingACLarge;
        private Image imageCalibratedLarge;
        private Image imageNotCalibratedLarge;
        private Image imageTriggerSlopeDownLarge;
        private Image imageTriggerSlopeUpLarge;
        private Image imageTriggerCylinderLarge; 
        /// <summary>
        /// Designer container, disposed in Dispose when present.
        /// </summary>
        private IContainer components;



        #endregion
        #region Constructors

        /// <summary>
        /// This instantiates the control with the default being the collapsed state.
        /// </summary>
        public DetailControl()
        {
            // Wires the Paint and SizeChanged handlers; both return early until LoadGraphics has
            // run a few lines below.
            InitializeComponent();
            // Repaints the whole control on every resize instead of only newly exposed areas,
            // since every column position depends on the width.
            SetStyle(ControlStyles.ResizeRedraw, true);

            // Configures the one centered, non-wrapping format shared by all text drawing.
            SetStringFormat(drawFormatCenterCenter, StringAlignment.Center, StringAlignment.Center,
                    StringFormatFlags.NoWrap);
            // Assigns all fixed icon fields and sets graphicsLoaded, which lets the paint and size
            // handlers proceed.
            LoadGraphics();
            // User painting, painting only during WM_PAINT and double buffering together let
            // OnPaint compose the whole table off-screen and show it in one step.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Must run exactly once: it overwrites resource keys with translated text, so a second
            // call would look up the translations as keys.
            GetLocalizedTitles();

            // These handlers drive the collapse and enlarge toggle and the hot-cell clicks;
            // Dispose removes them again.
            MouseDown += new MouseEventHandler(OnDetailControlMouseDown);
            MouseUp += new MouseEventHandler(OnDetailControlMouseUp);
            MouseCaptureChanged += new EventHandler(OnDetailControlMouseCaptureChanged);

            // Scans title for the first spacer; with the shown table the loop stops at index 10.
            // If no spacer appeared in the first 19 entries the count would stay 0.
            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                if (title[i] == DetailTitle.None)
                {
                    numberItemsInFirstGroup = i;
                    break;
                }
            }
            // NaN in every reading makes each value cell of a row render as dashes until a real
            // update arrives; OnPaint sets its TraceId when it places the object into a slot.
            defaultValue = new DigitalValue(new TraceId(1), float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, 0);
            // The gray remap is fixed and set once here, unlike the trace-colored map that is
            // rebuilt per row.
            grayOutColorMap.OldColor = Color.FromArgb(255, 0, 255);
            grayOutColorMap.NewColor = Color.FromArgb(175, 175, 175);
            grayOutImageAttributes.SetRemapTable(new ColorMap[] { grayOutColorMap });
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// After a resize, both font steps go back to Large so the next paint can grow the text
        /// again after an earlier overflow shrank it, and the row rectangles are rebuilt for the
        /// new width.
        /// </summary>
        protected void OnSizeChanged(object sender, System.EventArgs e)
        {
            if (!graphicsLoaded)
            {
                return;
            }
            
            // Without settings there is no trace count to split the height by, so nothing is
            // recalculated.
            if (scopeSettings != null)
            {
                textFontSize = TextFontSize.Large;
                hotTextFontSize = TextFontSize.Large;
                CalculateAreaRectangles(Size.Width, Size.Height);
            }
        }

        /// <summary>
        /// Only the left button arms the toggle; other buttons leave it unchanged.
        /// </summary>
        protected void OnDetailControlMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isLeftMouseButtonDown = true;
            }
        }

        /// <summary>
        /// Completes a left click. Collapsed: a click anywhere enlarges. Enlarged:
        /// IsAnyHotButtonClicked returns false only for a point inside the header row, so clicking
        /// the header collapses, while clicking anywhere else keeps the enlarged view and runs a
        /// command if a hot cell was hit.
        /// </summary>
        protected void OnDetailControlMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && isLeftMouseButtonDown)
            {
                // Cleared first so a later release without a new press is ignored.
                isLeftMouseButtonDown = false;
                bool resize = false;
                if (!isZoomedIn)
                {
                    isZoomedIn = true;
                    resize = true;
                }
                else
                {
                    Point pt = new Point(e.X, e.Y);
                    // A click on a hot cell is handled inside this call before the result decides
                    // whether to collapse.
                    if (!IsAnyHotButtonClicked(pt))
                    {
                        isZoomedIn = false;
                        resize = true;
                    }
                }

                if (resize )
                {
                    // Nudges the parent's size so its layout runs again with this control's new
                    // state; the repaint below happens in every case.
                    ForceToResizeParentControl();
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Losing mouse capture between press and release cancels the pending click.
        /// </summary>
        protected void OnDetailControlMouseCaptureChanged(object sender, EventArgs e)
        {
            isLeftMouseButtonDown = false;
        }

        /// <summary>
        /// Whenever the control needs to draw itself, this method is invoked.
        /// Implementation must be <see cref="BackColor">thread safe</see>.
        /// </summary>
        protected void OnPaint(object sender, PaintEventArgs e)
        {
            // Nothing can be measured or drawn before the icons are assigned.
            if (!graphicsLoaded)
            {
                return;
            }

            if (scopeSettings == null)
            {
                return;
            }

            // Empty reading slots receive the shared defaultValue so the row drawing always finds
            // an object; the TraceId assignment is made on that one shared object for each slot it
            // fills.
            for (int i = 0; i < scopeSettings.Traces.Count && i < rectTraces.Length; i++)
            {
                if (dataUpdate[i] == null)
                {
                    dataUpdate[i] = defaultValue;
                    dataUpdate[i].TraceId = new TraceId(scopeSettings.Traces[i].Id);
                }
            }

            // Asks playback for fresh digital values on every paint; without the interface the
            // readings already stored are drawn.
            if (playbackCommands != null)
            {
                playbackCommands.RequestDigitalUpdate();
            }

            // Collapsed layout: all 19 columns at rowHeight.
            if (isZoomedIn == false)
            {
                if (scopeSettings != null)
                {
                    Font fontText = null;
                    Font fontTextLive = null;

                    // Fonts come from the current step; a step change made by the layout call
                    // below is picked up by the next paint.
                    GetTextFontsBasedOnSize(out fontText, out fontTextLive);
                    // The layout is redone on every paint because cursor strings, scale text and
                    // the running minimum widths of the value columns can change between paints.
                    CalculateHeaderWidth(e.Graphics, 0, fontText, fontTextLive);
                    DrawHeaderDetails(e.Graphics, fontText);
                    DrawHeaderUnderline(e.Graphics, Size.Width, Size.Height);

                    // The first trace row starts just below the header underline.
                    int originY = rowHeight + HeaderUnderlineHeight;
                    for (int i = 0; i < scopeSettings.Traces.Count && i < rectTraces.Length; i++)
                    {
                        // Each row sets its own brush and icon remap before drawing because both
                        // are shared fields.
                        SetTextAndImageColor(OverrideTraceColorOhmsDiodeDmm(colorSettings.Traces[i]));
                        DrawTraceDetails(e.Graphics, i, originY, fontText, fontTextLive);
                        originY += rowHeight;
                    }

                    // A digital meter has no sweep row.
                    if (scopeSettings.ScopeType != ScopeType.ScopeType_DigitalMeter)
                    {
                        DrawSweepDetails(e.Graphics, originY, fontText);
                    }
                }
            }
            else
            {
                // Enlarged layout: only the first group of columns, at double row height, with
                // clickable cells.
                if (scopeSettings != null)
                {
                    Font fontHotText = null;
                    

                    fontHotText = GetHotTextFontBasedOnSize();
                    CalculateHotHeaderWidth(e.Graphics, 0, fontHotText);
                    DrawHotHeaderDetails(e.Graphics, fontHotText);

                    // One separator line under the header between the margins replaces the
                    // per-column underlines of the collapsed layout.
                    using (Brush br = new SolidBrush(colorSettings.Border))
                    {
                        using (Pen pen = new Pen(br, 1f))
                        {
                            e.Graphics.DrawLine(pen, EndSpacing, rowHeight, Size.Width - EndSpacing, rowHeight);
                        }
                    }
                    // Trace rows start one separator interval below the header line, at y 24 when
                    // rowHeight is 19.
                    int originY = rowHeight + SeparatorBaseInterval;
            
                    for (int i = 0; i < scopeSettings.Traces.Count && i < rectTraces.Length; i++)
                    {
                        SetTextAndImageColor(OverrideTraceColorOhmsDiodeDmm(colorSettings.Traces[i]));
                        DrawHotTraceDetails(e.Graphics, i, originY, fontHotText);
                        // Rows advance by the enlarged height, so four traces occupy 4 * 38 = 152
                        // pixels.
                        originY += rowHeightEnlarged;
                    }

                    if (scopeSettings.ScopeType != ScopeType.ScopeType_DigitalMeter)
                    {
                        DrawHotSweepDetails(e.Graphics, originY, fontHotText);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces resource keys with translated text for entries 0 to 18 of titleString and for
        /// the channel and sweep labels; entry 19 is never drawn as a heading.
        /// </summary>
        protected void GetLocalizedTitles()
        {
            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                titleString[i] = TranslatedStrings.ResourceManager.GetString(titleString[i]);
            }
            titleChannel = TranslatedStrings.ResourceManager.GetString(titleChannel);
            titleSweep = TranslatedStrings.ResourceManager.GetString(titleSweep);
        }
        #endregion

        #region Drawing Utility Methods

        
        /// <summary>
        /// Builds the header, trace and sweep row rectangles and both row heights. Heights come
        /// from the fixed DetailControlHeight, not from the height argument, with two extra rows
        /// for header and sweep: one trace gives (120 - 1) / 3 = 39 pixels, four give 119 / 6 = 19,
        /// and enlarged rows are twice that. scopeSettings has to be set.
        /// </summary>
        protected void CalculateAreaRectangles(int width, int height)
        {
            // The rectangle array is reused while the trace count stays the same and rebuilt
            // otherwise.
            if (rectTraces == null || rectTraces.Length != scopeSettings.Traces.Count)
            {
                rectTraces = new Rectangle[scopeSettings.Traces.Count];
            }

            int originY = 0;
            rowHeight = (DetailControlHeight - HeaderUnderlineHeight) / (scopeSettings.Traces.Count + 2);
            rowHeightEnlarged = rowHeight * 2;
            rectHeader = new Rectangle(new Point(0, originY), new Size(width, rowHeight));

            // Trace rows begin one pixel below the header, leaving room for the underline.
            originY += rowHeight + 1;
            for (int i = 0; i < scopeSettings.Traces.Count; i++)
            {
                rectTraces[i] = new Rectangle(new Point(0, originY), new Size(width, rowHeight));
                originY += rowHeight;
            }

            // Digital meters get a zero-sized sweep rectangle since they draw no sweep row.
            if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
            {
                rectSweep = new Rectangle(0, 0, 0, 0);
            }
            else
            {
                rectSweep = new Rectangle(new Point(0, originY), new Size(width, rowHeight));
            }
            // Spans the control's current width rather than the width argument, and only the
            // header row's height.
            hotHeaderRect = new Rectangle(new Point(0, 0), new Size(this.Width, rowHeight));
    }

        /// <summary>
        /// Returns the text font and Live font of the current collapsed step, defaulting to the
        /// Large pair.
        /// </summary>
        protected void GetTextFontsBasedOnSize(out Font fontText, out Font fontTextLive)
        {
            fontText = fontTextLarge;
            fontTextLive = fontTextLiveLarge;
            if (textFontSize == TextFontSize.Medium)
            {
                fontText = fontTextMedium;
                fontTextLive = fontTextLiveMedium;
            }
            else if (textFontSize == TextFontSize.Small)
            {
                fontText = fontTextSmall;
                fontTextLive = fontTextLiveSmall;
            }
        }

        /// <summary>
        /// Returns the enlarged font of the current step, defaulting to Large.
        /// </summary>
        protected Font GetHotTextFontBasedOnSize()
        {
            Font fontHotText = fontHotTextLarge;

            if (hotTextFontSize == TextFontSize.Medium)
            {
                fontHotText = fontHotTextMedium;
            }
            else if (hotTextFontSize == TextFontSize.Small)
            {
                fontHotText = fontHotTextSmall;
            }

            return fontHotText;
        }

        /// <summary>
        /// Lays out the 19 collapsed columns into rectOriginX. Each column gets a width from its
        /// kind, the widest of a 20-pixel floor, its heading, its icons or its current strings,
        /// plus a 5-pixel separator and an equal share of extraSpacing. A first pass with
        /// extraSpacing 0 then either steps the font down and lays out again when the last edge
        /// passes the control width, or lays out again with spare width spread over the gaps. A
        /// call with nonzero extraSpacing never recurses.
        /// </summary>
        protected void CalculateHeaderWidth(Graphics g, int extraSpacing, Font fontText, Font fontTextLive)
        {
            // Spare width is split evenly over the 19 gaps with integer division: 86 spare pixels
            // give 86 / 19 = 4 each, 76 pixels in all.
            int addedSpacer = extraSpacing / (rectOriginX.Length - 1);

            int separator = SeparatorBaseInterval + addedSpacer;

            // Refreshed first so the Delta and Frequency widths below measure the same strings the
            // sweep row will draw.
            GetDeltaFrequencyStrings();

            rectOriginX[0] = EndSpacing;
            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                int width = 20;

                if (title[i] == DetailTitle.None)
                {
                    // Spacer width scales with the font: 36 pixels at the 12-pixel Large font.
                    width = (int)(fontText.Size * 3);
                }
                else if (title[i] == DetailTitle.Profile)
                {
                    // A profile cell holds either the show or the hide icon, so the column fits
                    // the wider of both and the heading.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    width = width > temp ? width : temp;

                    temp = imageProfileShow.Width + ItemSpacer;
                    width = width > temp ? width : temp;

                    temp = imageProfileHide.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Channel)
                {
                    // Only the heading is measured; the channel labels drawn in the rows are not.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    width = temp > width ? temp : width;
                }
                else if (title[i] == DetailTitle.Probe)
                {
                    // Uses the widest probe icon loaded so far rather than each trace's current
                    // icon.
                    int temp = imageProbeMaxWidth + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.PeakDetect)
                {
                    // Settings columns are sized by their icon plus padding with the 20-pixel
                    // floor: a 16-pixel-wide icon gives 18, so the floor wins.
                    int temp = imagePeakDetectOn.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Filter)
                {
                    int temp = imageFilterOn.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Inverted)
                {
                    int temp = imageInverted.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.CouplingAC)
                {
                    int temp = imageCouplingAC.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Calibrated)
                {
                    int temp = imageCalibrated.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Scale)
                {
                    for (int j = 0; j < scopeSettings.Traces.Count && j < rectTraces.Length; j++)
                    {
                        // Fits the widest scale text across all traces.
                        int temp = (int)(g.MeasureString(GetScale(j), fontText).Width);

                        width = width > temp ? width : temp;
                    }

                    // The sweep name is included because the sweep row draws it in this same
                    // column.
                    int length = (int)(g.MeasureString(scopeSettings.Sweep.Name, fontText).Width);

                    width = width > length ? width : length;
                }
                else if (title[i] == DetailTitle.Slope)
                {
                    int temp = imageTriggerSlopeUp.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Min || title[i] == DetailTitle.Max)
                {
                    // Min and Max take the wider of their heading and the running minimum, without
                    // the 20-pixel floor.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    temp = temp > lengthMinMaxString ? temp : lengthMinMaxString;
                    width = temp;
                }
                else if (title[i] == DetailTitle.Live)
                {
                    // The heading is measured with the text font; the running minimum already
                    // carries the widths of values drawn in the larger live font.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    temp = temp > lengthLiveString ? temp : lengthLiveString;
                    width = temp;
                }
                else if (title[i] == DetailTitle.Cursor1 || title[i] == DetailTitle.Cursor2)
                {
                    // Both cursor columns share one running minimum, so they end up the same width
                    // whenever it is wider than their headings.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    temp = temp > lengthCursorsString ? temp : lengthCursorsString;
                    width = temp;
                }
                else if (title[i] == DetailTitle.Delta)
                {
                    // Delta fits its heading, its running minimum and the sweep row's delta
                    // string.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    temp = temp > lengthCursorDeltaString ? temp : lengthCursorDeltaString;
                    width = temp;

                    temp = (int)(g.MeasureString(deltaString, fontText).Width);
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Frequency)
                {
                    // Frequency has no running minimum; it fits the heading and the sweep row's
                    // frequency string only.
                    int temp = (int)(g.MeasureString(titleString[i], fontText).Width);

                    width = temp;
                    temp = (int)(g.MeasureString(frequencyString, fontText).Width);
                    width = width > temp ? width : temp;
                }
                // Next origin is this column's width plus the gap: origin 10, width 36 and
                // separator 5 give 51.
                rectOriginX[i + 1] = rectOriginX[i] + width + separator;
            }

            // Only a first pass adjusts the result; passes given spare width just place the
            // columns.
            if (extraSpacing == 0)
            {
                // Overflow steps the font down one level and lays out again. The recursive pass
                // still measures with the fonts passed in, so the smaller fonts take effect when
                // the next paint reads the new step. Once at Small nothing more is done and the
                // columns run past the edge.
                if (rectOriginX[rectOriginX.Length - 1] > Size.Width)
                {
                    if (textFontSize == TextFontSize.Large)
                    {
                        textFontSize = TextFontSize.Medium;
                        // refine the layout
                        CalculateHeaderWidth(g, 0, fontText, fontTextLive);
                    }
                    else if (textFontSize == TextFontSize.Medium)
                    {
                        textFontSize = TextFontSize.Small;
                        // refine the layout
                        CalculateHeaderWidth(g, 0, fontText, fontTextLive);
                    }
                }
                else if (rectOriginX[rectOriginX.Length - 1] < Size.Width - EndSpacing - RoundingPixels)
                {
                    // Spare width is what lies between the last edge and the right margin, less
                    // RoundingPixels: width 800 and last edge 700 give 800 - 700 - 10 - 4 = 86
                    // pixels to spread.
                    CalculateHeaderWidth(g, Size.Width - rectOriginX[rectOriginX.Length - 1] - EndSpacing - RoundingPixels, fontText, fontTextLive);
                }
            }
        }

        /// <summary>
        /// Draws collapsed headings in the border color. Only column 0 and the columns after
        /// numberItemsInFirstGroup, 11 to 18, get text, so headings 1 to 10 stay blank in this
        /// layout.
        /// </summary>
        protected void DrawHeaderDetails(Graphics g, Font fontText)
        {
            // Header text uses the border color; the next row resets the color for itself.
            SetTextAndImageColor(colorSettings.Border);

            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                if (i == 0 || i > numberItemsInFirstGroup)     // bypass the second loop of "none" in title array
                {
                    Rectangle DetailRect = new Rectangle(new Point(rectOriginX[i], 0), new Size(rectOriginX[i + 1] - rectOriginX[i], rowHeight));

                    g.DrawString(titleString[i], fontText, brush, DetailRect, drawFormatCenterCenter);
                }
            }
        }

        /// <summary>
        /// Underlines each non-spacer heading at the bottom of the header row, leaving gaps under
        /// the spacer columns, then extends the line from the last column edge to the right margin
        /// when there is room.
        /// </summary>
        protected void DrawHeaderUnderline(Graphics g, int width, int height)
        {
            // Computed from the height argument, the control's actual height, rather than read
            // from the field; the two agree when the control is 120 pixels high, 19 for four
            // traces.
            int rowHeight = (height - HeaderUnderlineHeight) / (scopeSettings.Traces.Count + 2);
            using (Brush br = new SolidBrush(colorSettings.Border))
            {
                using (Pen pen = new Pen(br, 1f))
                {
                    for (int i = 0; i < rectOriginX.Length - 1; i++)
                    {
                        // Spacer columns are skipped, which breaks the line into three segments.
                        if (title[i] != DetailTitle.None)
                        {
                            g.DrawLine(pen, rectOriginX[i], rowHeight, rectOriginX[i + 1], rowHeight);
                        }
                    }
                    // When the last edge is left of the margin, the line continues to width - 10.
                    if (rectOriginX[rectOriginX.Length - 1] < width - EndSpacing)
                    {
                        g.DrawLine(pen, rectOriginX[rectOriginX.Length - 1], rowHeight, width - EndSpacing, rowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one collapsed trace row: the profile icon, and for enabled traces the channel
        /// label, probe icon and setting icons, then the scale text, the slope icon, the min, live
        /// and max readings and the cursor values. Icons of changeable settings are drawn in the
        /// trace color and the others in gray. Measured widths of the readings and cursor values
        /// raise the running minimums that the next layout uses.
        /// </summary>
        protected void DrawTraceDetails(Graphics g, int traceIndex, int originY, Font fontText, Font fontTextLive)
        {
            Trace trace = scopeSettings.Traces[traceIndex];

            // One rectangle per column at this row's Y, indexed like title.
            Rectangle[] DetailRect = new Rectangle[rectOriginX.Length - 1];

            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                DetailRect[i] = new Rectangle(new Point(rectOriginX[i], originY), new Size(rectOriginX[i + 1] - rectOriginX[i], rowHeight));
            }

            Rectangle rect;

            // The profile icon is drawn for disabled traces too, showing whether the trace is
            // shown or hidden.
            if (trace.Enabled.Value)
            {
                rect = CalculateCenteredImageRect(imageProfileShow.Width, imageProfileShow.Height, DetailRect[0]);
                g.DrawImage(imageProfileShow, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            else
            {
                rect = CalculateCenteredImageRect(imageProfileHide.Width, imageProfileHide.Height, DetailRect[0]);
                g.DrawImage(imageProfileHide, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
            }

            // Channel label and setting icons appear only for enabled traces.
            if (trace.Enabled.Value)
            {
                string titleTrace;
                // In the ohms/diode meter case the single trace is labeled channel 4 (index 0 plus
                // 4), matching the fourth trace color from OverrideTraceColorOhmsDiodeDmm.
                if (!IsOhmsDiodeDmmProbe())
                {
                    titleTrace = titleChannel + " " + (traceIndex + 1);
                }
                else
                {
                    titleTrace = titleChannel + " " + (traceIndex + 4);
                }
                g.DrawString(titleTrace, fontText, brush, DetailRect[1], drawFormatCenterCenter);

                rect = CalculateCenteredImageRect(imageProbes[traceIndex].Width, imageProbes[traceIndex].Height, DetailRect[2]);
                g.DrawImage(imageProbes[traceIndex], rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);

                // Peak detect is drawn only when its column is shown and this trace supports it.
                if (!hidePeakDetectColumn && trace.IsSupportedPeakDetect)
                {
                    // On and Disabled each draw their icon, in the trace color when modifiable and
                    // in gray otherwise; an Off status draws nothing.
                    if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On && trace.IsModifiablePeakDetect)
                    {
                        rect = CalculateCenteredImageRect(imagePeakDetectOn.Width, imagePeakDetectOn.Height, DetailRect[3]);
                        g.DrawImage(imagePeakDetectOn, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.On && !trace.IsModifiablePeakDetect)
                    {
                        rect = CalculateCenteredImageRect(imagePeakDetectOn.Width, imagePeakDetectOn.Height, DetailRect[3]);
                        g.DrawImage(imagePeakDetectOn, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                    else if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled && trace.IsModifiablePeakDetect)
                    {
                        rect = CalculateCenteredImageRect(imagePeakDetectDisabled.Width, imagePeakDetectDisabled.Height, DetailRect[3]);
                        g.DrawImage(imagePeakDetectDisabled, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectStatus.Disabled && !trace.IsModifiablePeakDetect)
                    {
                        rect = CalculateCenteredImageRect(imagePeakDetectDisabled.Width, imagePeakDetectDisabled.Height, DetailRect[3]);
                        g.DrawImage(imagePeakDetectDisabled, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                }

                // Filter follows the same four cases in column 4.
                if (!hideFilterColumn && trace.IsSupportedFilter)
                {
                    if (trace.Filter.Value == TraceFilter.FilterStatus.On && trace.IsModifiableFilter)
                    {
                        rect = CalculateCenteredImageRect(imageFilterOn.Width, imageFilterOn.Height, DetailRect[4]);
                        g.DrawImage(imageFilterOn, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.Filter.Value == TraceFilter.FilterStatus.On && !trace.IsModifiableFilter)
                    {
                        rect = CalculateCenteredImageRect(imageFilterOn.Width, imageFilterOn.Height, DetailRect[4]);
                        g.DrawImage(imageFilterOn, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                    else if (trace.Filter.Value == TraceFilter.FilterStatus.Disabled && trace.IsModifiableFilter)
                    {
                        rect = CalculateCenteredImageRect(imageFilterDisabled.Width, imageFilterDisabled.Height, DetailRect[4]);
                        g.DrawImage(imageFilterDisabled, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.Filter.Value == TraceFilter.FilterStatus.Disabled && !trace.IsModifiableFilter)
                    {
                        rect = CalculateCenteredImageRect(imageFilterDisabled.Width, imageFilterDisabled.Height, DetailRect[4]);
                        g.DrawImage(imageFilterDisabled, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                }
                // Inverted and AC coupling show an icon only while active; the normal state leaves
                // the cell empty.
                if (trace.IsSupportedInverted)
                {
                    if (trace.Inverted.Value && trace.IsModifiableInverted)
                    {
                        rect = CalculateCenteredImageRect(imageInverted.Width, imageInverted.Height, DetailRect[5]);
                        g.DrawImage(imageInverted, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.Inverted.Value && !trace.IsModifiableInverted)
                    {
                        rect = CalculateCenteredImageRect(imageInverted.Width, imageInverted.Height, DetailRect[5]);
                        g.DrawImage(imageInverted, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                }

                if (trace.IsSupportedCoupling)
                {
                    if (trace.Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_AC && trace.IsModifiableCoupling)
                    {
                        rect = CalculateCenteredImageRect(imageCouplingAC.Width, imageCouplingAC.Height, DetailRect[6]);
                        g.DrawImage(imageCouplingAC, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else if (trace.Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_AC && !trace.IsModifiableCoupling)
                    {
                        rect = CalculateCenteredImageRect(imageCouplingAC.Width, imageCouplingAC.Height, DetailRect[6]);
                        g.DrawImage(imageCouplingAC, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                    }
                }
                // The calibrated or not-calibrated icon is drawn in the trace color whether or not
                // calibration can be changed.
                if (!hideCalibrateColumn && trace.IsSupportedCalibrate)
                {
                    if (trace.Calibrated)
                    {
                        rect = CalculateCenteredImageRect(imageCalibrated.Width, imageCalibrated.Height, DetailRect[7]);
                        g.DrawImage(imageCalibrated, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                    else
                    {
                        rect = CalculateCenteredImageRect(imageNotCalibrated.Width, imageNotCalibrated.Height, DetailRect[7]);
                        g.DrawImage(imageNotCalibrated, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                }
            }
            // Scale text is drawn for every trace; GetScale returns an empty string for disabled
            // ones.
            g.DrawString(GetScale(traceIndex), fontText, brush, DetailRect[8], drawFormatCenterCenter);

            // Only the trace the selected trigger is attached to gets a slope icon.
            Image imageSlope = GetSlopeImage(g, traceIndex);
            if (imageSlope != null)
            {
                rect = CalculateCenteredImageRect(imageSlope.Width, imageSlope.Height, DetailRect[9]);
                g.DrawImage(imageSlope, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
            }

            string min = Dashes;
            string occurrence = Dashes;
            string max = Dashes;
            // Index 12 is the Live column; the value is drawn in this copy so the vertical nudge
            // below does not alter the cell array.
            Rectangle occurrenceRectangle = DetailRect[12];     // default Live

            // Readings are used only when the slot holds an update for this very trace; otherwise
            // all three cells keep their dashes.
            if (dataUpdate[traceIndex] != null && dataUpdate[traceIndex].TraceId.Value == traceIndex + 1)
            {
                float minimum = dataUpdate[traceIndex].Min;
                float value = dataUpdate[traceIndex].Value;
                float maximum = dataUpdate[traceIndex].Max;
                // An inverted trace shows negated values and min and max swap: stored min -2 and
                // max 5 display as min -5 and max 2.
                if (trace.Inverted.Value)
                {
                    minimum = -dataUpdate[traceIndex].Max;
                    value = -dataUpdate[traceIndex].Value;
                    maximum = -dataUpdate[traceIndex].Min;
                }

                // Each value is formatted first and then overridden: NaN gives dashes, a value at
                // or past the low or high limit gives arrows, and a disabled trace gives blanks.
                min = trace.Scale.FormatValue(minimum, dataUpdate[traceIndex].Precision);
                if (trace.Enabled.Value)
                {
                    if (float.IsNaN(dataUpdate[traceIndex].Min))
                    {
                        min = Dashes;
                    }
                    else if (minimum <= dataUpdate[traceIndex].LowLimit)
                    {
                        min = DownArrows;
                    }
                    else if (minimum >= dataUpdate[traceIndex].HighLimit)
                    {
                        min = UpArrows;
                    }
                }
                else
                {
                    min = Spaces;
                }

                // The live value is checked against the average limits and also flagged when it
                // passes the full-scale value in either direction, so 12 against a full scale of
                // 10 shows up arrows.
                occurrence = trace.Scale.FormatValue(value, dataUpdate[traceIndex].Precision);
                if (trace.Enabled.Value)
                {
                    if (float.IsNaN(dataUpdate[traceIndex].Value))
                    {
                        occurrence = Dashes;
                    }
                    else if (value <= dataUpdate[traceIndex].AverageLowLimit || value < -trace.Scale.FullScaleValue)
                    {
                        occurrence = DownArrows;
                    }
                    else if (value >= dataUpdate[traceIndex].AverageHighLimit || value > trace.Scale.FullScaleValue)
                    {
                        occurrence = UpArrows;
                    }
                }
                else
                {
                    occurrence = Spaces;
                }

                // The Live cell moves down 1 pixel at Medium and 2 at Large; at Small it stays in
                // place.
                if (textFontSize == TextFontSize.Medium)
                {
                    occurrenceRectangle.Y += 1;
                }
                else if (textFontSize == TextFontSize.Large)
                {
                    occurrenceRectangle.Y += 2;
                }

                max = trace.Scale.FormatValue(maximum, dataUpdate[traceIndex].Precision);
                if (trace.Enabled.Value)
                {
                    if (float.IsNaN(dataUpdate[traceIndex].Max))
                    {
                        max = Dashes;
                    }
                    else if (maximum <= dataUpdate[traceIndex].LowLimit)
                    {
                        max = DownArrows;
                    }
                    else if (maximum >= dataUpdate[traceIndex].HighLimit)
                    {
                        max = UpArrows;
                    }
                }
                else
                {
                    max = Spaces;
                }
            }
            g.DrawString(min, fontText, brush, DetailRect[11], drawFormatCenterCenter);
            // Each drawn value's width feeds its running minimum, so a wider reading widens the
            // column from the next paint on; the columns never shrink back.
            SizeF sizef = g.MeasureString(min, fontText);
            int stringLength = (int)sizef.Width;
            lengthMinMaxString = lengthMinMaxString > stringLength ? lengthMinMaxString : stringLength;
            g.DrawString(occurrence, fontTextLive, brush, occurrenceRectangle, drawFormatCenterCenter);
            sizef = g.MeasureString(occurrence, fontTextLive);
            stringLength = (int)sizef.Width;
            lengthLiveString = lengthLiveString > stringLength ? lengthLiveString : stringLength;
            g.DrawString(max, fontText, brush, DetailRect[13], drawFormatCenterCenter);
            sizef = g.MeasureString(max, fontText);
            stringLength = (int)sizef.Width;
            lengthMinMaxString = lengthMinMaxString > stringLength ? lengthMinMaxString : stringLength;

            // With no cursors defined, the cursor strings are left as the previous row or paint
            // set them.
            if (scopeSettings.Cursors.Count > 0)
            {
                if (trace.Enabled.Value)
                {
                    // Values are computed only when cursor data is on and the first cursor is
                    // enabled; otherwise the cells are blank.
                    if (displayCursorData && scopeSettings.Cursors[0].Enabled.Value)
                    {
                        UpdateCursorGrid(traceIndex);

                        // Measured here so the cursor and delta columns grow to fit on the next
                        // layout.
                        sizef = g.MeasureString(cursors[0], fontText);
                        stringLength = (int)sizef.Width;
                        lengthCursorsString = lengthCursorsString > stringLength ? lengthCursorsString : stringLength;
                        sizef = g.MeasureString(cursors[1], fontText);
                        stringLength = (int)sizef.Width;
                        lengthCursorsString = lengthCursorsString > stringLength ? lengthCursorsString : stringLength;
                        int stringLengthDelta = (int)g.MeasureString(cursorDelta, fontText).Width;
                        lengthCursorDeltaString = lengthCursorDeltaString > stringLengthDelta ? lengthCursorDeltaString : stringLengthDelta;
                    }
                    else
                    {
                        cursors[0] = Spaces;
                        cursors[1] = Spaces;
                        cursorDelta = Spaces;
                    }   
                }
                else  // trace.Enabled.Value == false
                {
                    cursors[0] = Spaces;
                    cursors[1] = Spaces;
                    cursorDelta = Spaces;
                }
            }
            g.DrawString(cursors[0], fontText, brush, DetailRect[15], drawFormatCenterCenter);
            g.DrawString(cursors[1], fontText, brush, DetailRect[16], drawFormatCenterCenter);
            g.DrawString(cursorDelta, fontText, brush, DetailRect[17], drawFormatCenterCenter);
            // Drawing an empty string leaves the Frequency cell blank in trace rows.
            g.DrawString(string.Empty, fontText, brush, DetailRect[18], drawFormatCenterCenter);
        }

        /// <summary>
        /// Draws the collapsed sweep row in the border color: the sweep label, the cylinder text
        /// for cylinder sweeps, the sweep name under the Scale column, a cylinder icon when
        /// triggering by cylinder, and the cursor position, delta and frequency strings prepared by
        /// GetDeltaFrequencyStrings.
        /// </summary>
        protected void DrawSweepDetails(Graphics g, int originY, Font fontText)
        {
            SetTextAndImageColor(colorSettings.Border);

            Rectangle[] DetailRect = new Rectangle[rectOriginX.Length - 1];

            for (int i = 0; i < rectOriginX.Length - 1; i++)
            {
                DetailRect[i] = new Rectangle(new Point(rectOriginX[i], originY), new Size(rectOriginX[i + 1] - rectOriginX[i], rowHeight));
            }

            // Drawing empty strings leaves these cells blank.
            g.DrawString(string.Empty, fontText, brush, DetailRect[0], drawFormatCenterCenter);
            g.DrawString(titleSweep, fontText, brush, DetailRect[1], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontText, brush, DetailRect[2], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontText, brush, DetailRect[3], drawFormatCenterCenter);

            // Column 4 is widened to cover columns 4 to 7, giving the cylinder text the room of
            // the filter, inverted, coupling and calibrated cells together.
            DetailRect[4].Width = DetailRect[4].Width + DetailRect[5].Width
                + DetailRect[6].Width + DetailRect[7].Width;
            if (scopeSettings.Sweep.IsIgnitionCylinderSweep())
            {
                // Keeps only the first word of the sweep name and appends the selected cylinder
                // number: a name "A B" with cylinder 3 is drawn as "A 3".
                string[] sweepName = scopeSettings.Sweep.Name.Split(new char[] {' ' });
                sweepName[0] = sweepName[0] + " " + scopeSettings.SelectedTriggers.CylinderNumber;
                g.DrawString(sweepName[0], fontText, brush, DetailRect[4], drawFormatCenterCenter);
            }
            // The sweep name sits in the Scale column, whose width was already fitted to it.
            g.DrawString(scopeSettings.Sweep.Name, fontText, brush, DetailRect[8], drawFormatCenterCenter);
            // The cylinder icon goes in the Slope column whenever the selected trigger source is a
            // cylinder.
            if (scopeSettings.SelectedTriggers.Source.Type == TriggerSource.SourceType.Cylinder)
            {
                Rectangle rect = CalculateCenteredImageRect(imageTriggerCylinder.Width, imageTriggerCylinder.Height, DetailRect[9]);
                g.DrawImage(imageTriggerCylinder, rect, 0, 0, rect.Width, rect.Height,
                    GraphicsUnit.Pixel, imageAttributes);
            }
            g.DrawString(string.Empty, fontText, brush, DetailRect[11], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontText, brush, DetailRect[12], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontText, brush, DetailRect[13], drawFormatCenterCenter);

            // The cursor position strings raise the cursor column minimum, as the trace values do.
            SizeF sizef = g.MeasureString(cursor1String, fontText);
            int stringLength = (int)sizef.Width;
            lengthCursorsString = lengthCursorsString > stringLength ? lengthCursorsString : stringLength;
            stringLength = (int)g.MeasureString(cursor2String, fontText).Width;
            lengthCursorsString = lengthCursorsString > stringLength ? lengthCursorsString : stringLength;
            g.DrawString(cursor1String, fontText, brush, DetailRect[15], drawFormatCenterCenter);
            g.DrawString(cursor2String, fontText, brush, DetailRect[16], drawFormatCenterCenter);
            g.DrawString(deltaString, fontText, brush, DetailRect[17], drawFormatCenterCenter);
            g.DrawString(frequencyString, fontText, brush, DetailRect[18], drawFormatCenterCenter);
        }

        /// <summary>
        /// Assigns every fixed icon field from the DigitalGraphics resources, then sets
        /// graphicsLoaded. Probe icons are not assigned here; the ScopeSettings setter loads them
        /// per trace.
        /// </summary>
        protected void LoadGraphics()
        {
            imageProfileShow = DigitalGraphics.Scope_Profile_Show_16x16; 
            imageProfileHide = DigitalGraphics.Scope_Profile_Hide_16x16;
            imagePeakDetectOn = DigitalGraphics.SCOPE_ICON_CH_PEAK_DETECT;
            imagePeakDetectDisabled = DigitalGraphics.SCOPE_ICON_CH_PEAK_DETECT_disabled;
            imageFilterOn = DigitalGraphics.SCOPE_ICON_CH_FILTER;
            imageFilterDisabled = DigitalGraphics.SCOPE_ICON_CH_FILTER_lower_disabled;
            imageInverted = DigitalGraphics.SCOPE_ICON_CH_INVERTED;
            imageCouplingAC = DigitalGraphics.SCOPE_ICON_CH_COUPLING_AC;
            imageCalibrated = DigitalGraphics.SCOPE_ICON_CH_calibration;
            imageNotCalibrated = DigitalGraphics.SCOPE_ICON_CH_NO_Calibration;
            imageTriggerSlopeUp = DigitalGraphics.SCOPE_ICON_CH_SLOPE_POSITIVE;
            imageTriggerSlopeDown = DigitalGraphics.SCOPE_ICON_CH_SLOPE_NEGATIVE;
            imageTriggerCylinder = DigitalGraphics.Scope_Trigger_Cylinder;

            // Only the profile icons have distinct 24x24 resources; the other large fields take
            // the same resources as the small fields.
            imageProfileShowLarge = DigitalGraphics.Scope_Profile_Show_24x24;
            imageProfileHideLarge = DigitalGraphics.Scope_Profile_Hide_24x24;
            imagePeakDetectOnLarge = DigitalGraphics.SCOPE_ICON_CH_PEAK_DETECT;
            imagePeakDetectDisabledLarge = DigitalGraphics.SCOPE_ICON_CH_PEAK_DETECT_disabled;
            imageFilterOnLarge = DigitalGraphics.SCOPE_ICON_CH_FILTER;
            imageFilterDisabledLarge = DigitalGraphics.SCOPE_ICON_CH_FILTER_lower_disabled;
            imageInvertedLarge = DigitalGraphics.SCOPE_ICON_CH_INVERTED;
            imageCouplingACLarge = DigitalGraphics.SCOPE_ICON_CH_COUPLING_AC;
            imageCalibratedLarge = DigitalGraphics.SCOPE_ICON_CH_calibration;
            imageNotCalibratedLarge = DigitalGraphics.SCOPE_ICON_CH_NO_Calibration;
            imageTriggerSlopeUpLarge = DigitalGraphics.SCOPE_ICON_CH_SLOPE_POSITIVE;
            imageTriggerSlopeDownLarge = DigitalGraphics.SCOPE_ICON_CH_SLOPE_NEGATIVE;
            imageTriggerCylinderLarge = DigitalGraphics.Scope_Trigger_Cylinder;

            // Set last, once every icon the handlers use is assigned.
            graphicsLoaded = true;
        }
        /// <summary>
        /// Maps a probe type to its small icon. imageProbeMaxWidth is raised to the icon's width
        /// and never lowered, so it covers every probe loaded since construction.
        /// </summary>
        protected Image LoadProbeGraphic(TraceProbe.TraceProbeType probeType)
        {
            Image image;
            switch (probeType)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_32x16;
                        break;
            }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_mcdwell60_32x16;
                        break;
        }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_mcdwell90_32x16;
                        break;
            }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_injection_pulse_32x16;
                        break;
        }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_pulsewidth_32x16;
                        break;
    }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_dutycycle_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_hz_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_volts_ac_rms_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_volts_dc_avg_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_vac100_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press100_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press500_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press5000_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_20amps_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_40amps_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_60amps_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_IGNITION:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_ignition_probe_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_ohms_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_CAPACITANCE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_capacitor_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_DIODE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_diode_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_USER_DEFINED:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_32x16;
                        break;
            }
                case TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_EEDM506D_temp_32x16;
                        break;
        }
                case TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_MT5030_press_32x16;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_MT5030_vac_32x16;
                        break;
            }
                // Unlisted probe types fall back to the test lead icon, the same one user-defined
                // probes get.
                default:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_32x16;
                        break;
    }
}
            imageProbeMaxWidth = imageProbeMaxWidth > image.Width ? imageProbeMaxWidth : image.Width;
            return image;
        }

        /// <summary>
        /// Grows the parent by one pixel and sets it back, which runs the parent's resize handling
        /// twice without leaving a change; Parent has to be set.
        /// </summary>
        protected void ForceToResizeParentControl()
        {
            Size originSize;
            Size tempSize;
            Size restoreSize;

            originSize = this.Parent.Size;
            // Both sizes are taken from the parent's size before either assignment.
            tempSize = new Size(originSize.Width, Parent.Size.Height + 1);
            restoreSize = new Size(Parent.Size.Width, Parent.Size.Height);
            Parent.Size = tempSize;
            Parent.Size = restoreSize;
        }

        /// <summary>
        /// Includes the right and bottom edges, unlike Rectangle.Contains, so a point on the border
        /// between two adjacent cells matches both; IsAnyHotButtonClicked acts on the first it
        /// tests. Cells spanning x 10 to 50 and 50 to 90 both contain x = 50.
        /// </summary>
        protected bool PointInRectangle(Point pt, Rectangle rect)
        {
            bool result = false;

            if (pt.X >= rect.X && pt.X <= rect.X + rect.Width && pt.Y >= rect.Y && pt.Y <= rect.Y + rect.Height)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Draws the outline of rect grown by amount on every side; a negative amount draws inside,
        /// so -1 turns a 100 by 19 cell into a 98 by 17 outline one pixel in.
        /// </summary>
        protected void InflateAndDrawRect(Graphics g, Pen pen, Rectangle rect, int amount)
        {
            Rectangle temp = rect;

            temp = rect;
            temp.Inflate(amount, amount);
            g.DrawRectangle(pen, temp.X, temp.Y, temp.Width, temp.Height);
        }

        /// <summary>
        /// Outlines each trace row in its trace color and the sweep row in the border color, one
        /// pixel inside each rectangle.
        /// </summary>
        protected void DrawRectangleOutlines(Graphics g)
        {
            for (int i = 0; i < scopeSettings.Traces.Count && i < rectTraces.Length; i++)
            {
                using (Pen pen = new Pen(colorSettings.Traces[i]))
                {
                    InflateAndDrawRect(g, pen, rectTraces[i], -1);
                }
            }

            using (Pen pen = new Pen(colorSettings.Border))
            {
                InflateAndDrawRect(g, pen, rectSweep, -1);
            }
        }

        /// <summary>
        /// Switches the shared brush and the icon remap to one color; DisposeAndSet stores the new
        /// brush in place of the previous one.
        /// </summary>
        protected void SetTextAndImageColor(Color newColor)
        {
            Dortatro.Scope.Common.Library.Utility.DisposeAndSet<Brush>(ref brush, new SolidBrush(newColor));
            colorMap.OldColor = Color.FromArgb(255, 0, 255);
            // The remap target is rebuilt from red, green and blue only, so remapped icon pixels
            // come out fully opaque whatever the color's alpha.
            colorMap.NewColor = Color.FromArgb(newColor.R, newColor.G, newColor.B);
            imageAttributes.SetRemapTable(new ColorMap[] { colorMap });
        }

        /// <summary>
        /// Centers an image size inside a cell, clamping each dimension to the cell. Callers draw
        /// the source region starting at 0,0 with the returned size, so a clamped image is cropped
        /// rather than scaled. A 16 by 16 icon in a 40 by 19 cell at (100, 20) gives (112, 21, 16,
        /// 16).
        /// </summary>
        protected Rectangle CalculateCenteredImageRect(int imageWidth, int imageHeight, Rectangle boundingRect)
        {
            Rectangle newRect = new Rectangle();
            
            newRect.X = boundingRect.X;
            newRect.Y = boundingRect.Y;
            if (imageHeight >= boundingRect.Height)
            {
                newRect.Height = boundingRect.Height;
            }
            else
            {
                newRect.Height = imageHeight;
                newRect.Y = newRect.Y +(boundingRect.Height - imageHeight) / 2;
            }

            if (imageWidth >= boundingRect.Width)
            {
                newRect.Width = boundingRect.Width;
            }
            else
            {
                newRect.Width = imageWidth;
                newRect.X = newRect.X +(boundingRect.Width - imageWidth) / 2;
            }
            return newRect;
        }

        protected void SetStringFormat(StringFormat format, StringAlignment alignment, StringAlignment lineAlignment,
                StringFormatFlags flags)
        {
            format.Alignment = alignment;
            format.LineAlignment = lineAlignment;
            format.FormatFlags = flags;
        }

        /// <summary>
        /// Returns the fourth trace color in the ohms/diode meter case and the given color
        /// otherwise, so colorSettings needs four trace colors in that case.
        /// </summary>
        protected Color OverrideTraceColorOhmsDiodeDmm(Color originalTraceColor)
        {
            Color newTraceColor = originalTraceColor;

            if (IsOhmsDiodeDmmProbe())
            {
                newTraceColor = colorSettings.Traces[3];
            }
            return newTraceColor;
        }

        /// <summary>
        /// True only when the hardware type is one of the three listed, the scope is a digital
        /// meter with exactly one trace, and that trace's probe is ohms or diode; missing scope or
        /// color settings give false.
        /// </summary>
        protected bool IsOhmsDiodeDmmProbe()
        {
            bool result = false;
            if (scopeSettings != null && colorSettings != null)
            {
                if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI
                    || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4
                    || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                {
                    if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter
                        && scopeSettings.Traces.Count == 1)
                    {
                        // The trace is looked up by id 1 rather than by list index.
                        if (scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS
                            || scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a trace's scale text: empty when the trace is disabled, otherwise an optional
        /// auto-scale prefix and a space, then the full-scale text or the per-division text
        /// depending on showUnits.
        /// </summary>
        protected string GetScale(int traceIndex)
        {
            string scale = string.Empty;

            if (scopeSettings.Traces[traceIndex].Enabled.Value)
            {
                // The auto-scale prefix lengthens the text, which the Scale column width then
                // accounts for.
                if (scopeSettings.Traces[traceIndex].Probe.Scales.IsAutoScaleSelected)
                {
                    scale += Properties.TranslatedStrings.AutoScale;
                    scale += " ";
                }
                if (showUnits == ShowUnits.FullScale)
                {
                    scale += scopeSettings.Traces[traceIndex].Scale.ToString();
                }
                else
                {
                    // EndSpacing, 10, is passed as the argument to NamePerDivision.
                    int anyShift = EndSpacing;
                    scale += scopeSettings.Traces[traceIndex].Scale.NamePerDivision(anyShift);
                }
            }
            return scale;
        }

        /// <summary>
        /// Returns the slope arrow for the trace the selected trigger is attached to, and null for
        /// every other trace and for trigger sources other than a trace.
        /// </summary>
        protected Image GetSlopeImage(Graphics g, int traceIndex)
        {
            Image imageSlope = null;
            if (scopeSettings.Triggers.SelectedTrigger.Source.Type == TriggerSource.SourceType.Trace)
            { 
            // IndexOf gives the associated trace's position in the trace list, which is compared
            // with the row index.
            int selecedTraceIndex = scopeSettings.Traces.IndexOf(scopeSettings.Triggers.SelectedTrigger.AssociatedTrace);
            if (traceIndex == selecedTraceIndex && scopeSettings.Triggers.SelectedTrigger.Source.Type != TriggerSource.SourceType.None
                && scopeSettings.Sweep.IsIgnitionSweep() == false )       //eliminate the slope display for Ignition Sweep
            {
                imageSlope = scopeSettings.Triggers.SelectedTrigger.Slope.Value == TriggerSlope.TriggerSlopeType.Slope_Positive ?
                imageTriggerSlopeUp : imageTriggerSlopeDown;
            }
            }
            return imageSlope;
        }

        /// <summary>
        /// Builds the four sweep-row strings. For an ignition parade sweep all are dashes; with two
        /// or more enabled cursors they hold the formatted positions of cursors 0 and 1, their
        /// absolute difference with the sweep units, and that difference as a frequency; otherwise
        /// all four are empty.
        /// </summary>
        protected void GetDeltaFrequencyStrings()
        {
            int enabled = 0;
            foreach (Cursor cursor in scopeSettings.Cursors)
            {
                enabled += cursor.Enabled.Value ? 1 : 0;
            }
            // Checked after counting, so a parade sweep shows dashes even with no cursor enabled.
            if (scopeSettings.Sweep.IsIgnitionParadeSweep())
            {
                cursor1String = Dashes;
                cursor2String = Dashes;
                deltaString = Dashes;
                frequencyString = Dashes;
                return;
    }

            // The count only gates this branch; cursors 0 and 1 are formatted whichever cursors
            // are the enabled ones.
            if (enabled >= 2)
            {
                double delta = scopeSettings.Cursors[1].Position.Value - scopeSettings.Cursors[0].Position.Value;
                // During a drag the subscriber's reported spacing replaces the difference of the
                // stored positions.
                if (subscriberCursorDragging)
                {
                    delta = subscriberSecondsBetweenCursors;
                }
                // Cursor order does not matter: positions 0.004 and 0.001 give a delta of 0.003.
                delta = Math.Abs(delta);
                // The compression from the zoom factor and the playback frame and buffer sizes
                // scales both the formatted positions and the seconds handed to the frequency
                // conversion; playbackCommands has to be set on this path.
                double compression = scopeSettings.ZoomFactor.Compression(playbackCommands.FrameSize, playbackCommands.BufferSize);
                cursor1String = scopeSettings.Sweep.FormatCursorPosition(scopeSettings.Cursors[0].Position.Value, compression);
                cursor2String = scopeSettings.Sweep.FormatCursorPosition(scopeSettings.Cursors[1].Position.Value, compression);
                string deltaValues = scopeSettings.Sweep.FormatCursorPosition(delta, compression);
                string deltaValuesLabel;
                string deltaValuesUnits;
                // Label and units come back separately and are joined with a space into
                // frequencyString.
                scopeSettings.Cursors.FormatSecondsAsFrequency(delta * compression, out deltaValuesLabel, out deltaValuesUnits);
                deltaString = deltaValues + " " + scopeSettings.Sweep.Units;
                frequencyString = deltaValuesLabel + " " + deltaValuesUnits;
            }
            else
            {
            cursor1String = string.Empty;
            cursor2String = string.Empty;
            deltaString = string.Empty;
            frequencyString = string.Empty;
        }
        }

        /// <summary>
        /// Computes one trace's values under each cursor into cursors and their absolute difference
        /// into cursorDelta. Each position becomes a sample index; the sample there is averaged
        /// over a window when zoomed, checked against the waveform's validity and limits, and
        /// otherwise interpolated toward the next sample and formatted with the trace's scale.
        /// </summary>
        protected void UpdateCursorGrid(int traceIndex)
        {
            // Dashes remain whenever the waveform, the trace or a sample cannot be found.
            cursors[0] = Dashes;
            cursors[1] = Dashes;
            cursorDelta = Dashes;

            if (waveforms == null)
            {
                return;
            }

            int traceNumber = -1;
            // Finds the waveform whose TraceId minus one equals the row index; it can sit at any
            // position in the list.
            for (int i = 0; i < waveforms.Count; i++)
            {
                if (traceIndex == waveforms[i].TraceId.Value - 1)
                {
                    traceNumber = i;
                    break;
                }
            }
            if (traceNumber < 0)
            {
                return;
            }

            if (scopeSettings != null && waveforms != null)
            {
                int index = 0;
                double sampleIndex = 0;
                // Raw value per cursor, NaN when the sample index is past the data; used only to
                // form the delta.
                float[] cursorValue = new float[scopeSettings.Cursors.Count];
                foreach (Cursor cursor in scopeSettings.Cursors)
                {
                    if (scopeSettings.Sweep.IsIgnitionCylinderSweep())
                    {
                        // Cylinder sweeps divide by sweep seconds times cylinder count: position
                        // 0.01, 1000 zoomed samples, 0.02 s and 4 cylinders give 0.01 * 1000 /
                        // 0.08 = 125.
                        sampleIndex = cursor.Position.Value * playbackCommands.ZoomFrameSize.Value / (scopeSettings.Sweep.Seconds * (double)scopeSettings.Ignition.NumberOfCylinders);
                    }
                    else
                    {
                        // Seconds scaled to samples: position 0.002, 1000 samples per zoomed frame
                        // and a 0.01 s sweep give index 200.0.
                        sampleIndex = cursor.Position.Value * playbackCommands.ZoomFrameSize.Value / scopeSettings.Sweep.Seconds;
                    }

                    // The integer part picks the sample; the fraction stays in sampleIndex for
                    // interpolation.
                    int interpolate = (int)sampleIndex;

                    if (interpolate < waveforms[traceNumber].Points.Length)
                    {
                        float point = waveforms[traceNumber].Points[interpolate];

                        // handle compression for some data points past pixel width 
                        if (scopeSettings.ZoomFactor.Value != TimebaseZoomFactor.Zoom_X_1)
                        {
                            // Window size is the ratio of zoomed to plain frame size, for instance
                            // 4 samples.
                            double averageMultiple = playbackCommands.ZoomFrameSize.Value
                                / playbackCommands.FrameSize.Value;
                            double averageSum = 0;
                            int averageCount = 0;
                            int averageBuffer;
                            int averageStart;

                            averageBuffer = (int)averageMultiple;
                            // Centers the window: 200 - 4 / 2 = 198, so samples 198 to 201 are
                            // averaged. At sample 1 the start -1 is clipped to 0 and the window
                            // shrinks to 3 samples; near the end the window is cut at the last
                            // sample.
                            averageStart = interpolate - averageBuffer / 2;
                            if (averageStart < 0)
                            {
                                averageBuffer += averageStart;
                                averageStart = 0;
                            }
                            if (averageStart + averageBuffer > waveforms[traceNumber].Points.Length)
                            {
                                averageBuffer = waveforms[traceNumber].Points.Length
                                    - averageStart;
                            }
                            // NaN samples are skipped; when every sample in the window is NaN the
                            // unaveraged sample is kept.
                            for (int pt = averageStart; pt < averageStart + averageBuffer; pt++)
                            {
                                float averagingPoint = waveforms[traceNumber].Points[pt];
                                if (!float.IsNaN(averagingPoint))
                                {
                                    averageSum += averagingPoint;
                                    averageCount++;
                                }
                            }
                            if (averageCount != 0)
                            {
                                point = (float)(averageSum / averageCount);
                            }
                        }

                        cursorValue[index] = point;
                        // Invalid values show dashes and limit violations show arrows, while the
                        // raw value still goes into cursorValue for the delta.
                        if (waveforms[traceNumber].IsValidValue(point) == false)
                        {
                            cursors[index] = Dashes;
                        }
                        else if (waveforms[traceNumber].IsHighLimitExceeded(point))
                        {
                            cursors[index] = UpArrows;
                        }
                        else if (waveforms[traceNumber].IsLowLimitExceeded(point))
                        {
                            cursors[index] = DownArrows;
                        }
                        else
                        {
                            // Interpolates linearly toward the next sample only when it exists, is
                            // valid and is within limits: point 2, next 6 and fraction 0.25 give 2
                            // + 0.25 * 4 = 3.
                            if (interpolate + 1 < waveforms[traceNumber].Points.Length)
                            {
                                float nextPoint = waveforms[traceNumber].Points[interpolate + 1];
                                if (waveforms[traceNumber].IsValidValue(nextPoint)
                                && !waveforms[traceNumber].IsHighLimitExceeded(nextPoint)
                                && !waveforms[traceNumber].IsLowLimitExceeded(nextPoint))
                                {
                                    double diff = sampleIndex - interpolate;
                                    point += (float)(diff * (nextPoint - point));
                                    cursorValue[index] = point;
                                }
                            }
                            // Negation affects only the displayed text; cursorValue keeps the
                            // unnegated value, which leaves the absolute delta the same.
                            if (scopeSettings.Traces[traceIndex].Inverted.Value)
                            {
                                point = -point;
                            }
                            cursors[index] = scopeSettings.Traces[traceIndex].Scale.FormatValue(point,
                                waveforms[traceNumber].Precision);
                        }
                    }
                    else
                    {
                        // Past the data the value is NaN, so no delta is formed and the cell keeps
                        // its dashes.
                        cursorValue[index] = float.NaN;
                    }

                    // index follows the cursor list order, with entries 0 and 1 feeding cursors[0]
                    // and cursors[1].
                    index++;
                }
                // A delta is shown only with exactly two cursors whose values are both finite: 3.5
                // and 1.0 give 2.5.
                if (cursorValue.Length == 2 && !float.IsNaN(cursorValue[0]) && !float.IsNaN(cursorValue[1])
                    && !float.IsInfinity(cursorValue[0]) && !float.IsInfinity(cursorValue[1]))
                {
                    cursorDelta = scopeSettings.Traces[traceIndex].Scale.FormatValue(Math.Abs(cursorValue[1] - cursorValue[0]),
                        waveforms[traceNumber].Precision);
                }
            }
        }

        #endregion

        #region IDetailControl Members
        /// <summary>
        /// The <see cref="IScopeBusinessSettingsCommands"/> command interface required by the control for callbacks.
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            // Stored for later clicks; no repaint is requested.
            set { settingsCommands = value; }
        }

        /// <summary>
        /// The <see cref="IScopePresentationPlaybackCommands"/> command interface required by the control for callbacks.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            // Used by OnPaint to request digital updates and by the cursor code for frame and
            // buffer sizes; stored without a repaint.
            set { playbackCommands = value; }
        }

        /// <summary>
        /// The <see cref="IScopePresentationCommands"/> command interface required by the control for callbacks.
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands
        {
            // Used by the hot cells that open forms; stored without a repaint.
            set { scopePresentationCommands = value; }
        }

        /// <summary>
        /// Allow access to control from wrappers.
        /// </summary>
        public Control Control
        {
            // Returns the control itself for wrappers that host it.
            get { return this; }
        }

        /// <summary>
        /// Get and set the enlarged state via the Forms container.
        /// The parent is resized and the control invalidated.
        /// </summary>
        [Browsable(false)]
        public bool Enlarged
        {
            // Setting always resizes the parent and repaints, even when the value is unchanged.
            set
            {
                this.isZoomedIn = value;
                ForceToResizeParentControl();
                Invalidate();
            }
            get { return this.isZoomedIn; }
        }

        /// <summary>
        /// Expose the default control size.
        /// </summary>
        public int DefaultControlHeight
        {
            // Collapsed height: 0 before settings are set, 80 for a digital meter, otherwise
            // DetailControlHeight, 120.
            get
            {
                int defaultHeight = 0;

                if (scopeSettings != null)
                {
                    if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                    {
                        defaultHeight = 80;
                    }
                    else
                    {
                        defaultHeight = DetailControlHeight;
                    }
                }
                return defaultHeight;
            }
        }

        /// <summary>
        /// Expose the enlarged control size.
        /// </summary>
        public int EnlargedControlHeight
        {
            // Enlarged height: 0 before settings are set, 119 for a digital meter and 120 * 2 - 1
            // = 239 otherwise.
            get
            {
                int enlargedHeight = 0;

                if (scopeSettings != null)
                {
                    if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                    {
                        enlargedHeight = DetailControlHeight - HeaderUnderlineHeight;
                }
                else
                {
                        enlargedHeight = DetailControlHeight * HeightEnlargementFactor - HeaderUnderlineHeight;
                    }
                }
                return enlargedHeight;
            }
        }

        /// <summary>
        /// The <see cref="ScopeSettings"> view model for the settings to be drawn. </see>
        /// scope settings is write-only
        /// </summary>
        /// 
        public ScopeSettings ScopeSettings
        {
            // Takes new settings: resets the three hide flags, rebuilds the row rectangles, loads
            // both probe icons for each trace slot in use, clears the slots beyond the trace
            // count, un-hides a column when any trace supports it, and repaints.
            set
            {
                scopeSettings = value;
                // Columns stay hidden unless some trace below supports them.
                hidePeakDetectColumn = true;
                hideFilterColumn = true;
                hideCalibrateColumn = true;
                // Reads the trace count, so the value has to be non-null here.
                CalculateAreaRectangles(Size.Width, Size.Height);
                if (scopeSettings != null && scopeSettings.Traces != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < scopeSettings.Traces.Count)
                        {
                            Trace trace = scopeSettings.Traces[i];
                            // Each slot's icon is replaced through DisposeAndSet with the one for
                            // the trace's current probe.
                            Dortatro.Scope.Common.Library.Utility.DisposeAndSet<Image>(ref imageProbes[i], LoadProbeGraphic(trace.Probe.Type));
                            Dortatro.Scope.Common.Library.Utility.DisposeAndSet<Image>(ref imageProbesLarge[i], LoadLargeProbeGraphic(trace.Probe.Type));
                            if (trace.IsSupportedPeakDetect)
                            {
                                hidePeakDetectColumn = false;
                            }
                            if (trace.IsSupportedFilter)
                            {
                                hideFilterColumn = false;
                            }
                            if (trace.IsSupportedCalibrate)
                            {
                                hideCalibrateColumn = false;
                            }
                        }
                        else
                        {
                            // Slots without a trace are emptied through DisposeAndClear.
                            Dortatro.Scope.Common.Library.Utility.DisposeAndClear<Image>(ref imageProbes[i]);
                            Dortatro.Scope.Common.Library.Utility.DisposeAndClear<Image>(ref imageProbesLarge[i]);
                        }
                    }
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Allow the host to enable or disable displaying cursor data.
        /// </summary>
        public bool DisplayCursorData
        {
            // Takes effect on the next paint; no repaint is requested.
            set
            {
                this.displayCursorData = value;
            }
        }

        /// <summary>
        /// The <see cref="WaveformList"/> data for the details requested.
        /// </summary>
        public WaveformList Waveforms
        {
            // Repaints so the cursor values are recomputed from the new data.
            set
            {
                waveforms = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The <see cref="ColorSettings"/> or color tokens available for this control to subscribe to.
        /// </summary>
        public ColorSettings ColorSettings
        {
            // Also sets the control's background, so the value must be non-null.
            set
            {
                colorSettings = value;
                BackColor = colorSettings.BackgroundPlot;
            }
        }

        /// <summary>
        /// Force a refresh when we are triggered.
        /// </summary>
        public bool Triggered
        {
            // Only true requests a repaint; false is ignored.
            set
            {
                if (value)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Select how the trace scale is displayed.
        /// </summary>
        public ShowUnits ShowTraceScaleDisplayAs
        {
            // Repaints because the scale text, and with it the Scale column width, depends on this
            // choice.
            set
            {
                showUnits = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The <see cref="DigitalValue"> data to refresh the details with</see>.
        /// </summary>
        public DigitalValue DigitalUpdate
        {
            // A reading goes into the slot for its trace id minus one, so ids 1 to 4 fill slots 0
            // to 3; null clears every slot, after which OnPaint fills them with the NaN default.
            set
            {
                if (value != null)
                {
                    dataUpdate[value.TraceId.Value - 1] = value;
                }
                else
                {
                    for (int i = 0; i < dataUpdate.Length; i++)
                    {
                        dataUpdate[i] = null;
                    }
                }
                Invalidate();
            }
        }

        #endregion
        #region Drag Clicker Methods
        /// <summary>
        /// Handles a click in the enlarged view and returns whether the view stays enlarged. Any
        /// point outside the header row returns true, whether or not a cell was hit. Each trace's
        /// cells are tested in column order, and the first hit runs its command if the trace allows
        /// it and ends the trace loop; the sweep name and trigger cells are tested afterwards.
        /// </summary>
        protected bool IsAnyHotButtonClicked(Point pt)
        {
            bool blnRetVal = false;
            if (!PointInRectangle(pt, hotHeaderRect))
            {
                blnRetVal = true;

                try
                {
                    // The wait cursor shows while a command runs; the finally block restores the
                    // default even if a command throws.
                    this.Cursor = Cursors.WaitCursor;

                    for (int i = 0; i < scopeSettings.Traces.Count; i++)
                    {
                        Trace trace = scopeSettings.Traces[i];

                        
                        if (PointInRectangle(pt, hotButtonProfile[i]))
                        {
                            // Toggles by copying the current value, switching the copy and sending
                            // it; peak detect, filter, inverted and coupling follow the same
                            // pattern.
                            if (settingsCommands != null && trace.IsModifiableEnabled)
                            {
                                TraceEnabled enabled = new TraceEnabled(trace.Enabled.Value);
                                enabled.Switch();
                                settingsCommands.SetTraceEnabled(trace.Id, enabled);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonChannel[i]))
                        {
                            // Opens the traces form on the trace's zero-based index.
                            if (scopePresentationCommands != null && trace.Enabled.Value)
                            {
                                scopePresentationCommands.ShowTracesForm(trace.Id.Value - 1, false);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonProbe[i]))
                        {
                            // The probe form opens only for enabled traces whose probe can be
                            // changed.
                            if (scopePresentationCommands != null && trace.Enabled.Value && trace.IsModifiableProbe)
                            {
                                scopePresentationCommands.ShowTraceProbeForm(trace.Id, false);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonPeakDetect[i]))
                        {
                            if (settingsCommands != null && trace.Enabled.Value && trace.IsModifiablePeakDetect)
                            {
                                TracePeakDetect peakDetect = new TracePeakDetect(trace.PeakDetect.Value);
                                peakDetect.Switch();
                                settingsCommands.SetTracePeakDetect(trace.Id, peakDetect);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonFilter[i]))
                        {
                            if (settingsCommands != null && trace.Enabled.Value && trace.IsModifiableFilter)
                            {
                                TraceFilter filter = new TraceFilter(trace.Filter.Value);
                                filter.Switch();
                                settingsCommands.SetTraceFilter(trace.Id, filter);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonInverted[i]))
                        {
                            if (settingsCommands != null && trace.Enabled.Value && trace.IsModifiableInverted)
                            {
                                TraceInverted inverted = new TraceInverted(trace.Inverted.Value);
                                inverted.Switch();
                                settingsCommands.SetTraceInverted(trace.Id, inverted);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonCouplingAC[i]))
                        {
                            if (settingsCommands != null && trace.Enabled.Value && trace.IsModifiableCoupling)
                            {
                                TraceCoupling coupling = new TraceCoupling(trace.Coupling.Value);
                                coupling.Switch();
                                settingsCommands.SetTraceCoupling(trace.Id, coupling);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonCalibrated[i]))
                        {
                            if (settingsCommands != null && trace.Enabled.Value && trace.IsModifiableCalibrate)
                            {
                                settingsCommands.PerformTraceCalibration(trace.Id);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonScale[i]))
                        {
                            // Opens the scale form for enabled traces whose scale can be changed.
                            if (trace.Enabled.Value && trace.IsModifiableScale)
                            {
                                scopePresentationCommands.ShowTraceScaleForm(trace.Id, false);
                            }
                            break;
                        }

                        if (PointInRectangle(pt, hotButtonSlope[i]))
                        {
                            // The slope cell acts only when the trace has a trigger whose source
                            // can be changed; ToggleTriggerSlope then decides between selecting
                            // and flipping.
                            if (trace.Enabled.Value && scopeSettings.Triggers[trace.Id] != null
                                && scopeSettings.Triggers[trace.Id].IsModifiableSource)
                            {
                                ToggleTriggerSlope(trace.Id);
                            }
                            break;
                        }
                    }


                    // Sweep-row cells are tested after the trace loop, whether or not a trace cell
                    // was hit.
                    if (PointInRectangle(pt, hotButtonSweepScale))
                    {
                        if (scopeSettings.Sweep.IsModifiableSweep)
                        {
                            scopePresentationCommands.ShowSweepForm(false);
                    }
                    }
                    else if (PointInRectangle(pt, hotButtonTriggerCylinderSlope))
                    {
                        // scope type and cylinder triggering form will show for scope and ignition
                        if (scopeSettings.ScopeType == ScopeType.ScopeType_LabScope
                            || scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
                        {
                            scopePresentationCommands.ShowTriggerForm(false);
                        }
                    }
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }
            return blnRetVal;
        }

        /// <summary>
        /// If the trace's trigger is already the selected one its slope is flipped; otherwise the
        /// trace's trigger source is made the selected source, so a first click on a slope cell
        /// selects the trigger and a second click flips its slope.
        /// </summary>
        protected void ToggleTriggerSlope(TraceId id)
        {
            if (settingsCommands != null && scopeSettings.Triggers.SelectedTrigger != null)
            {
                TriggerSlope slope = new TriggerSlope(scopeSettings.Triggers.SelectedTrigger.Slope);
                // The comparison is by reference to the selected trigger object.
                if (scopeSettings.Triggers[id] == scopeSettings.Triggers.SelectedTrigger)
                {
                    slope.Switch();
                    settingsCommands.SetTriggerSlope(slope);
                }
                else
                {
                    settingsCommands.SetTriggerSource(scopeSettings.Triggers[id].Source);
                }
            }
        }

        #endregion
        #region Enlarge Methods
        /// <summary>
        /// Lays out the enlarged columns 0 to numberItemsInFirstGroup - 1 into rectOriginX with the
        /// same fit-then-adjust scheme as CalculateHeaderWidth, but with a 40-pixel floor, headings
        /// measured in every column, and zero width for hidden peak detect, filter and calibrate
        /// columns. Overflow and spare width are judged against the control width less EndSpacing.
        /// </summary>
        protected void CalculateHotHeaderWidth(Graphics g, int extraSpacing, Font fontHotText)
        {
            // Spare width is divided by the number of enlarged columns, 10 with the shown table,
            // which must be nonzero: 86 spare pixels give 8 each.
            int addedSpacer = extraSpacing / numberItemsInFirstGroup;
            int separator = SeparatorBaseInterval + addedSpacer;


            rectOriginX[0] = EndSpacing;
            for (int i = 0; i < numberItemsInFirstGroup; i++)         // Bypass the first loop of "none" in title array
            {
                // Every enlarged column starts from 40 pixels, twice the collapsed floor.
                int width = 40;

                if (title[i] == DetailTitle.Profile)
                {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);

                    width = width > temp ? width : temp;

                    temp = imageProfileShowLarge.Width + ItemSpacer;
                    width = width > temp ? width : temp;

                    temp = imageProfileHideLarge.Width + ItemSpacer;
                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Channel)
                {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);

                    width = temp > width ? temp : width;
                }
                else if (title[i] == DetailTitle.Probe)
                {
                    // Unlike the collapsed layout, the Probe column also fits its heading here.
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    temp = imageProbeMaxWidthLarge + ItemSpacer;

                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.PeakDetect)
                {
                    if (!hidePeakDetectColumn)
                    {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    temp = imagePeakDetectOnLarge.Width + ItemSpacer;

                    width = width > temp ? width : temp;
                }
                    else
                    {
                        // Zero width marks a hidden column; it then gets no separator either.
                        width = 0;
            }
                }
                else if (title[i] == DetailTitle.Filter)
                {
                    if (!hideFilterColumn)
                    {
                        int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                        width = width > temp ? width : temp;

                        temp = imageFilterOnLarge.Width + ItemSpacer;

                        width = width > temp ? width : temp;
                    }
                    else
                    {
                        width = 0;
                    }
                }
                else if (title[i] == DetailTitle.Inverted)
                {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    temp = imageInvertedLarge.Width + ItemSpacer;

                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.CouplingAC)
                {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    temp = imageCouplingACLarge.Width + ItemSpacer;

                    width = width > temp ? width : temp;
                }
                else if (title[i] == DetailTitle.Calibrated)
                {
                    if (!hideCalibrateColumn)
                    {
                        int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                        width = width > temp ? width : temp;

                        temp = imageCalibratedLarge.Width + ItemSpacer;

                        width = width > temp ? width : temp;
                    }
                    else
                    {
                        width = 0;
                    }
                }
                else if (title[i] == DetailTitle.Scale)
                {
                    // Scale fits its heading, every trace's scale text and the sweep name drawn
                    // below it in the sweep row.
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    for (int j = 0; j < scopeSettings.Traces.Count && j < rectTraces.Length; j++)
                    {
                        temp = (int)(g.MeasureString(GetScale(j), fontHotText).Width);

                        width = width > temp ? width : temp;
                    }

                    int length = (int)(g.MeasureString(scopeSettings.Sweep.Name, fontHotText).Width);

                    width = width > length ? width : length;
                }
                else if (title[i] == DetailTitle.Slope)
                {
                    int temp = (int)(g.MeasureString(titleString[i], fontHotText).Width);
                    width = width > temp ? width : temp;

                    temp = imageTriggerSlopeUpLarge.Width + ItemSpacer;

                    width = width > temp ? width : temp;
                }

                // A zero-width column takes no space, so its origin equals the next one and the
                // drawing code skips it.
                if (width == 0)
                {
                    rectOriginX[i + 1] = rectOriginX[i];
                }
                else
                {
                rectOriginX[i + 1] = rectOriginX[i] + width + separator;
                }
            }

            if (extraSpacing == 0)
            {
                // Right limit for the last edge: width 600 gives 590, and an edge at 500 leaves
                // 590 - 500 - 4 = 86 to spread.
                int maxAvailable = this.Size.Width - EndSpacing;
                if (rectOriginX[numberItemsInFirstGroup] > maxAvailable)
                {
                    // As in the collapsed layout, the recursive pass still measures with the font
                    // passed in; the smaller step is applied on the next paint.
                    if (hotTextFontSize == TextFontSize.Large)
                    {
                        hotTextFontSize = TextFontSize.Medium;
                        // refine the layout
                        CalculateHotHeaderWidth(g, 0, fontHotText);
                    }
                    else if (hotTextFontSize == TextFontSize.Medium)
                    {
                        hotTextFontSize = TextFontSize.Small;
                        // refine the layout
                        CalculateHotHeaderWidth(g, 0, fontHotText);
                    }
                }
                else if (rectOriginX[numberItemsInFirstGroup] < maxAvailable - RoundingPixels)
                {
                    CalculateHotHeaderWidth(g, maxAvailable - rectOriginX[numberItemsInFirstGroup] - RoundingPixels, fontHotText);
                }
            }
        }

        /// <summary>
        /// Draws headings for every visible enlarged column in the border color, including the
        /// settings headings that the collapsed header leaves blank.
        /// </summary>
        protected void DrawHotHeaderDetails(Graphics g, Font fontHotText)
        {
            SetTextAndImageColor(colorSettings.Border);
            for (int i = 0; i < numberItemsInFirstGroup; i++)
            {
                if (rectOriginX[i] != rectOriginX[i + 1])     // not zero width column
                {
                    Rectangle DetailRect = new Rectangle(new Point(rectOriginX[i], 0),
                        new Size(rectOriginX[i + 1] - rectOriginX[i], rowHeight));

                    g.DrawString(titleString[i], fontHotText, brush, DetailRect, drawFormatCenterCenter);
                }
            }
        }

        /// <summary>
        /// Draws one enlarged trace row and records the hit rectangle of each cell it draws. The
        /// profile cell is recorded for every trace, the others only while the trace is enabled; a
        /// disabled trace keeps rectangles from an earlier paint, which the click handler ignores
        /// since it checks Enabled. Settings that are off but modifiable show a large dash so the
        /// cell has visible content.
        /// </summary>
        protected void DrawHotTraceDetails(Graphics g, int traceIndex, int originY, Font fontHotText)
        {
            // Cells use the enlarged origins and the double row height.
            Rectangle[] hotDetailRect = new Rectangle[numberItemsInFirstGroup];
            
            
            for (int i = 0; i < numberItemsInFirstGroup; i++)
            {
                hotDetailRect[i] = new Rectangle(new Point(rectOriginX[i], originY), new Size(
                    rectOriginX[i + 1] - rectOriginX[i], rowHeightEnlarged));
            }

            Rectangle rect;
            if (scopeSettings.Traces[traceIndex].Enabled.Value)
            {
                rect = CalculateCenteredImageRect(imageProfileShowLarge.Width,
                    imageProfileShowLarge.Height, hotDetailRect[0]);
                g.DrawImage(imageProfileShowLarge, rect, 0, 0, rect.Width, rect.Height,
                    GraphicsUnit.Pixel, imageAttributes);
            }
            else
            {
                rect = CalculateCenteredImageRect(imageProfileHideLarge.Width,
                    imageProfileHideLarge.Height, hotDetailRect[0]);
                g.DrawImage(imageProfileHideLarge, rect, 0, 0, rect.Width, rect.Height,
                    GraphicsUnit.Pixel, imageAttributes);
            }
            // Recorded for disabled traces too, so a hidden trace can be shown again by clicking
            // its profile icon.
            hotButtonProfile[traceIndex] = hotDetailRect[0];

            Trace trace = scopeSettings.Traces[traceIndex];
            if (trace.Enabled.Value)
            {
                // The pen in the trace color is handed to DrawHotButton for each recorded cell.
                using (Pen pen = new Pen(colorSettings.Traces[traceIndex]))
                {
                    string titleTrace;
                    if (!IsOhmsDiodeDmmProbe())
                    {
                        titleTrace = titleChannel + " " + (traceIndex + 1);
                    }
                    else
                    {
                        titleTrace = titleChannel + " " + (traceIndex + 4);
                    }
                    g.DrawString(titleTrace, fontHotText, brush, hotDetailRect[1], drawFormatCenterCenter);
                    hotButtonChannel[traceIndex] = hotDetailRect[1];
                    DrawHotButton(g, pen, hotButtonChannel[traceIndex]);


                    rect = CalculateCenteredImageRect(imageProbesLarge[traceIndex].Width,
                        imageProbesLarge[traceIndex].Height, hotDetailRect[2]);
                    g.DrawImage(imageProbesLarge[traceIndex], rect, 0, 0, rect.Width, rect.Height,
                        GraphicsUnit.Pixel, imageAttributes);
                    hotButtonProbe[traceIndex] = hotDetailRect[2];
                    DrawHotButton(g, pen, hotButtonProbe[traceIndex]);


                    // The peak detect cell is recorded only when the column is shown and the trace
                    // supports it.
                    if (!hidePeakDetectColumn && trace.IsSupportedPeakDetect)
                    {
                        switch (trace.PeakDetect.Value)
                        {
                            case TracePeakDetect.PeakDetectStatus.On:
                                {
                                    rect = CalculateCenteredImageRect(imagePeakDetectOnLarge.Width,
                                        imagePeakDetectOnLarge.Height, hotDetailRect[3]);
                                    if (trace.IsModifiablePeakDetect)
                                    {
                                        g.DrawImage(imagePeakDetectOnLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, imageAttributes);
                                    }
                                    else
                                    {
                                        g.DrawImage(imagePeakDetectOnLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                                    }
                                    break;
                                }
                            case TracePeakDetect.PeakDetectStatus.Disabled:
                                {
                                    rect = CalculateCenteredImageRect(imagePeakDetectDisabledLarge.Width,
                                        imagePeakDetectDisabledLarge.Height, hotDetailRect[3]);
                                    if (trace.IsModifiablePeakDetect)
                                    {
                                        g.DrawImage(imagePeakDetectDisabledLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, imageAttributes);
                                    }
                                    else
                                    {
                                        g.DrawImage(imagePeakDetectDisabledLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                                    }
                                    break;
                                }
                            // Off shows a dash only when the setting can be changed; the cell is
                            // recorded either way.
                            case TracePeakDetect.PeakDetectStatus.Off:
                                {
                                    if (trace.IsModifiablePeakDetect)
                                    {
                                        g.DrawString(Dash, fontTextDash, brush, hotDetailRect[3], drawFormatCenterCenter);
                                    }
                                    break;
                                }
                        }
                        hotButtonPeakDetect[traceIndex] = hotDetailRect[3];
                        DrawHotButton(g, pen, hotButtonPeakDetect[traceIndex]);
                    }


                    if (!hideFilterColumn && trace.IsSupportedFilter)
                    {
                        switch (trace.Filter.Value)
                        {
                            case TraceFilter.FilterStatus.On:
                                {
                                    rect = CalculateCenteredImageRect(imageFilterOnLarge.Width,
                                        imageFilterOnLarge.Height, hotDetailRect[4]);
                                    if (trace.IsModifiableFilter)
                                    {
                                        g.DrawImage(imageFilterOnLarge, rect, 0, 0, rect.Width, rect.Height,
                                            GraphicsUnit.Pixel, imageAttributes);
                                    }
                                    else
                                    {
                                        g.DrawImage(imageFilterOnLarge, rect, 0, 0, rect.Width, rect.Height,
                                            GraphicsUnit.Pixel, grayOutImageAttributes);
                                    }
                                    break;
                                }
                            case TraceFilter.FilterStatus.Disabled:
                        {
                                    rect = CalculateCenteredImageRect(imageFilterDisabledLarge.Width,
                                        imageFilterDisabledLarge.Height, hotDetailRect[4]);
                                    if (trace.IsModifiableFilter)
                                    {                          
                                        g.DrawImage(imageFilterDisabledLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, imageAttributes);
                                    }
                                    else
                                    {
                                        g.DrawImage(imageFilterDisabledLarge, rect, 0, 0, rect.Width,
                                            rect.Height, GraphicsUnit.Pixel, grayOutImageAttributes);
                                    }
                                    break;
                        }
                            case TraceFilter.FilterStatus.Off:
                        {
                                    if (trace.IsModifiableFilter)
                                    {
                                        g.DrawString(Dash, fontTextDash, brush, hotDetailRect[4],
                                            drawFormatCenterCenter);
                                }
                                    break;
                                }
                        }
                        hotButtonFilter[traceIndex] = hotDetailRect[4];
                        DrawHotButton(g, pen, hotButtonFilter[traceIndex]);
                    }

                    
                    // Not inverted shows a dash when modifiable; inverted shows the icon in color
                    // or in gray.
                    if (trace.IsSupportedInverted)
                    {
                        if (trace.Inverted.Value == false)
                            {
                            if (trace.IsModifiableInverted)
                                {
                                g.DrawString(Dash, fontTextDash, brush, hotDetailRect[5],
                                    drawFormatCenterCenter);
                            }
                        }
                        else if (trace.Inverted.Value == true)
                        {
                            rect = CalculateCenteredImageRect(imageInvertedLarge.Width,
                                imageInvertedLarge.Height, hotDetailRect[5]);
                            if (trace.IsModifiableInverted)
                            {
                                g.DrawImage(imageInvertedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, imageAttributes);
                            }
                            else
                            {
                                g.DrawImage(imageInvertedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, grayOutImageAttributes);
                            }
                        }
                        hotButtonInverted[traceIndex] = hotDetailRect[5];
                        DrawHotButton(g, pen, hotButtonInverted[traceIndex]);
                    }
                    
                    if (trace.IsSupportedCoupling)
                    {
                        switch (trace.Coupling.Value)
                        {
                            case TraceCoupling.TraceCouplingType.Coupling_AC:
                                {
                                    rect = CalculateCenteredImageRect(imageCouplingACLarge.Width,
                                        imageCouplingACLarge.Height, hotDetailRect[6]);
                                    if (trace.IsModifiableCoupling)
                                    {
                                        g.DrawImage(imageCouplingACLarge, rect, 0, 0, rect.Width, rect.Height,
                                            GraphicsUnit.Pixel, imageAttributes);
                                    }
                                    else
                                    {
                                        g.DrawImage(imageCouplingACLarge, rect, 0, 0, rect.Width, rect.Height,
                                            GraphicsUnit.Pixel, grayOutImageAttributes);
                                    }
                                    break;
                                }
                            // DC coupling shows a dash when modifiable; other coupling types draw
                            // nothing, and the cell is recorded in every case.
                            case TraceCoupling.TraceCouplingType.Coupling_DC:
                                {
                                    if (trace.IsModifiableCoupling)
                                    {
                                        g.DrawString(Dash, fontTextDash, brush, hotDetailRect[6],
                                            drawFormatCenterCenter);
                                    }
                                    break;
                                }
                        }
                        hotButtonCouplingAC[traceIndex] = hotDetailRect[6];
                        DrawHotButton(g, pen, hotButtonCouplingAC[traceIndex]);
                    }
                    
                    if (!hideCalibrateColumn && trace.IsSupportedCalibrate)
                    {
                        if (trace.Calibrated == true)
                        {
                            rect = CalculateCenteredImageRect(imageCalibratedLarge.Width,
                                imageCalibratedLarge.Height, hotDetailRect[7]);
                            if (trace.IsModifiableCalibrate)
                            {
                                g.DrawImage(imageCalibratedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, imageAttributes);
                            }
                            else
                            {
                                g.DrawImage(imageCalibratedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, grayOutImageAttributes);
                            }
                        }
                        else
                        {
                            rect = CalculateCenteredImageRect(imageNotCalibratedLarge.Width,
                                imageNotCalibratedLarge.Height, hotDetailRect[7]);
                            if (trace.IsModifiableCalibrate)
                            {
                                g.DrawImage(imageNotCalibratedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, imageAttributes);
                            }
                            else
                            {
                                g.DrawImage(imageNotCalibratedLarge, rect, 0, 0, rect.Width, rect.Height,
                                    GraphicsUnit.Pixel, grayOutImageAttributes);
                            }
                        }
                    }
                    // Recorded even when the calibrate column is hidden or unsupported and may be
                    // zero-width; a click there only calibrates when the trace allows it.
                    hotButtonCalibrated[traceIndex] = hotDetailRect[7];

                    
                    g.DrawString(GetScale(traceIndex), fontHotText, brush, hotDetailRect[8],
                        drawFormatCenterCenter);
                    hotButtonScale[traceIndex] = hotDetailRect[8];
                    DrawHotButton(g, pen, hotButtonScale[traceIndex]);

                    
                    // Only the trace of the selected trigger gets a slope icon; another enabled
                    // trace whose trigger source can be changed gets a dash, which a click turns
                    // into the selected trigger.
                    Image imageSlope = GetSlopeLargeImage(g, traceIndex);
                           if (imageSlope != null)
                    {
                        rect = CalculateCenteredImageRect(imageSlope.Width, imageSlope.Height, hotDetailRect[9]);
                        g.DrawImage(imageSlope, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
                            }
                    else if (trace.Enabled.Value && scopeSettings.Triggers[trace.Id] != null
                        && scopeSettings.Triggers[trace.Id].IsModifiableSource)
                            {
                        g.DrawString(Dash, fontTextDash, brush, hotDetailRect[9], drawFormatCenterCenter);
                    }
                    hotButtonSlope[traceIndex] = hotDetailRect[9];
                     DrawHotButton(g, pen, hotButtonSlope[traceIndex]);
                    }
                }
            }

        /// <summary>
        /// Draws the enlarged sweep row in the border color and records the sweep name cell and the
        /// trigger cell as hit rectangles. The trigger cell shows the cylinder icon or a dash only
        /// for lab and ignition scopes, yet its rectangle is recorded for every scope type; the
        /// click handler repeats the scope type check.
        /// </summary>
        protected void DrawHotSweepDetails(Graphics g, int originY, Font fontHotText)
        {
            SetTextAndImageColor(colorSettings.Border);

            Rectangle[] hotDetailRect = new Rectangle[numberItemsInFirstGroup];

            for (int i = 0; i < numberItemsInFirstGroup; i++)
            {
                hotDetailRect[i] = new Rectangle(new Point(rectOriginX[i], originY), new Size(
                    rectOriginX[i + 1] - rectOriginX[i], rowHeightEnlarged));
            }

            // Drawing empty strings leaves these cells blank.
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[0], drawFormatCenterCenter);
            g.DrawString(titleSweep, fontHotText, brush, hotDetailRect[1], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[2], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[3], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[4], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[5], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[6], drawFormatCenterCenter);
            g.DrawString(string.Empty, fontHotText, brush, hotDetailRect[7], drawFormatCenterCenter);

            g.DrawString(scopeSettings.Sweep.Name, fontHotText, brush, hotDetailRect[8], drawFormatCenterCenter);
            // The sweep name cell, under the Scale column, is the hit area that opens the sweep
            // form.
            hotButtonSweepScale = hotDetailRect[8];
            using (Pen pen = new Pen(colorSettings.Border))
            {
                DrawHotButton(g, pen, hotButtonSweepScale);
                
                // Only lab and ignition scopes show trigger content in this cell.
                if (scopeSettings.ScopeType == ScopeType.ScopeType_LabScope
                    || scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
                {
                    if (scopeSettings.SelectedTriggers.Source.Type == TriggerSource.SourceType.Cylinder)
                    {
                        Rectangle rect = CalculateCenteredImageRect(imageTriggerCylinderLarge.Width,
                            imageTriggerCylinderLarge.Height, hotDetailRect[9]);
                        g.DrawImage(imageTriggerCylinderLarge, rect, 0, 0, rect.Width, rect.Height,
                            GraphicsUnit.Pixel, imageAttributes);
                    }
                    else
                    {
                        g.DrawString(Dash, fontTextDash, brush, hotDetailRect[9], drawFormatCenterCenter);
                    }
                }
                // Recorded whatever the scope type.
                hotButtonTriggerCylinderSlope = hotDetailRect[9];
                DrawHotButton(g, pen, hotButtonTriggerCylinderSlope);
            }
        }

        /// <summary>
        /// Large-icon counterpart of LoadProbeGraphic, with the same test lead fallback and the
        /// same only-growing maximum width, kept in imageProbeMaxWidthLarge.
        /// </summary>
        protected Image LoadLargeProbeGraphic(TraceProbe.TraceProbeType probeType)
        {
            Image image;

            switch (probeType)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_40x20;
            break;
        }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_mcdwell60_40x20;
                        break;
    }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_mcdwell90_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_injection_pulse_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_pulsewidth_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_dutycycle_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_hz_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_volts_ac_rms_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_volts_dc_avg_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_vac100_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press100_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press500_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_press5000_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_20amps_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_40amps_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_60amps_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_IGNITION:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_ignition_probe_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_ohms_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_CAPACITANCE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_capacitor_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_DIODE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_diode_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_USER_DEFINED:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_EEDM506D_temp_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_MT5030_press_40x20;
                        break;
}
                case TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_MT5030_vac_40x20;
                        break;
}
                default:
                    {
                        image = DigitalGraphics.SCOPE_ICON_CH_testlead_40x20;
                        break;
}
}
            imageProbeMaxWidthLarge = imageProbeMaxWidthLarge > image.Width ? imageProbeMaxWidthLarge : image.Width;
            return image;
        }

        /// <summary>
        /// Same selection as GetSlopeImage, returning the large slope arrows.
        /// </summary>
        protected Image GetSlopeLargeImage(Graphics g, int traceIndex)
        {
            Image imageSlope = null;
            if (scopeSettings.Triggers.SelectedTrigger.Source.Type == TriggerSource.SourceType.Trace)
            {
                int selecedTraceIndex = scopeSettings.Traces.IndexOf(scopeSettings.Triggers.SelectedTrigger.AssociatedTrace);
                if (traceIndex == selecedTraceIndex && scopeSettings.Triggers.SelectedTrigger.Source.Type != TriggerSource.SourceType.None
                    && scopeSettings.Sweep.IsIgnitionSweep() == false)       //eliminate the slope display for Ignition Sweep
                {
                    imageSlope = scopeSettings.Triggers.SelectedTrigger.Slope.Value == TriggerSlope.TriggerSlopeType.Slope_Positive ?
                    imageTriggerSlopeUpLarge : imageTriggerSlopeDownLarge;
                }
            }
            return imageSlope;
        }

        protected void DrawHotButton(Graphics g, Pen pen, Rectangle rectangle)
        {           
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Releases the designer components, the image attributes, every font, the string format,
        /// the brush and every icon field, small and large, setting each to null so a repeated call
        /// skips it, then unhooks the mouse handlers. The two color maps are not disposable and are
        /// left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (grayOutImageAttributes != null)
                {
                    grayOutImageAttributes.Dispose();
                    grayOutImageAttributes = null;
                }
                if (imageAttributes != null)
                {
                    imageAttributes.Dispose();
                    imageAttributes = null;
                }

                if (fontTextDash != null)
                {
                    fontTextDash.Dispose();
                    fontTextDash = null;
                }
                if (fontTextLarge != null)
                {
                    fontTextLarge.Dispose();
                    fontTextLarge = null;
                }
                if (fontTextLiveLarge != null)
                {
                    fontTextLiveLarge.Dispose();
                    fontTextLiveLarge = null;
                }
                if (fontTextMedium != null)
                {
                    fontTextMedium.Dispose();
                    fontTextMedium = null;
                }
                if (fontTextLiveMedium != null)
                {
                    fontTextLiveMedium.Dispose();
                    fontTextLiveMedium = null;
                }
                if (fontTextSmall != null)
                {
                    fontTextSmall.Dispose();
                    fontTextSmall = null;
                }
                if (fontTextLiveSmall != null)
                {
                    fontTextLiveSmall.Dispose();
                    fontTextLiveSmall = null;
                }
                if (fontHotTextLarge != null)
                {
                    fontHotTextLarge.Dispose();
                    fontHotTextLarge = null;
                }
                if (fontHotTextMedium != null)
                {
                    fontHotTextMedium.Dispose();
                    fontHotTextMedium = null;
                }
                if (fontHotTextSmall != null)
                {
                    fontHotTextSmall.Dispose();
                    fontHotTextSmall = null;
                }
                if (drawFormatCenterCenter != null)
                {
                    drawFormatCenterCenter.Dispose();
                    drawFormatCenterCenter = null;
                }
                if (brush != null)
                {
                    brush.Dispose();
                    brush = null;
                }
                // The per-slot probe icons are released here as well.
                for (int i = 0; i < imageProbes.Length; i++)
                {
                    if (imageProbes[i] != null)
                    {
                        imageProbes[i].Dispose();
                        imageProbes[i] = null;
                    }
                }
                if (imageProfileShow != null)
                {
                    imageProfileShow.Dispose();
                    imageProfileShow = null;
                }
                if (imageProfileHide != null)
                {
                    imageProfileHide.Dispose();
                    imageProfileHide = null;
                }
                if (imagePeakDetectOn != null)
                {
                    imagePeakDetectOn.Dispose();
                    imagePeakDetectOn = null;
                }
                if (imagePeakDetectDisabled != null)
                {
                    imagePeakDetectDisabled.Dispose();
                    imagePeakDetectDisabled = null;
                }
                if (imageFilterOn != null)
                {
                    imageFilterOn.Dispose();
                    imageFilterOn = null;
                }
                if (imageFilterDisabled != null)
                {
                    imageFilterDisabled.Dispose();
                    imageFilterDisabled = null;
                }
                if (imageInverted != null)
                {
                    imageInverted.Dispose();
                    imageInverted = null;
                }
                if (imageCouplingAC != null)
                {
                    imageCouplingAC.Dispose();
                    imageCouplingAC = null;
                }
                if (imageCalibrated != null)
                {
                    imageCalibrated.Dispose();
                    imageCalibrated = null;
                }
                if (imageNotCalibrated != null)
                {
                    imageNotCalibrated.Dispose();
                    imageNotCalibrated = null;
                }
                if (imageTriggerSlopeUp != null)
                {
                    imageTriggerSlopeUp.Dispose();
                    imageTriggerSlopeUp = null;
                }
                if (imageTriggerSlopeDown != null)
                {
                    imageTriggerSlopeDown.Dispose();
                    imageTriggerSlopeDown = null;
                }
                if (imageTriggerCylinder != null)
                {
                    imageTriggerCylinder.Dispose();
                    imageTriggerCylinder = null;
                }
                for (int i = 0; i < imageProbesLarge.Length; i++)
                {
                    if (imageProbesLarge[i] != null)
                    {
                        imageProbesLarge[i].Dispose();
                        imageProbesLarge[i] = null;
                    }
                }
                if (imageProfileShowLarge != null)
                {
                    imageProfileShowLarge.Dispose();
                    imageProfileShowLarge = null;
                }
                if (imageProfileHideLarge != null)
                {
                    imageProfileHideLarge.Dispose();
                    imageProfileHideLarge = null;
                }
                if (imagePeakDetectOnLarge != null)
                {
                    imagePeakDetectOnLarge.Dispose();
                    imagePeakDetectOnLarge = null;
                }
                if (imagePeakDetectDisabledLarge != null)
                {
                    imagePeakDetectDisabledLarge.Dispose();
                    imagePeakDetectDisabledLarge = null;
                }
                if (imageFilterOnLarge != null)
                {
                    imageFilterOnLarge.Dispose();
                    imageFilterOnLarge = null;
                }
                if (imageFilterDisabledLarge != null)
                {
                    imageFilterDisabledLarge.Dispose();
                    imageFilterDisabledLarge = null;
                }
                if (imageInvertedLarge != null)
                {
                    imageInvertedLarge.Dispose();
                    imageInvertedLarge = null;
                }
                if (imageCouplingACLarge != null)
                {
                    imageCouplingACLarge.Dispose();
                    imageCouplingACLarge = null;
                }
                if (imageCalibratedLarge != null)
                {
                    imageCalibratedLarge.Dispose();
                    imageCalibratedLarge = null;
                }
                if (imageNotCalibratedLarge != null)
                {
                    imageNotCalibratedLarge.Dispose();
                    imageNotCalibratedLarge = null;
                }
                if (imageTriggerSlopeUpLarge != null)
                {
                    imageTriggerSlopeUpLarge.Dispose();
                    imageTriggerSlopeUpLarge = null;
                }
                if (imageTriggerSlopeDownLarge != null)
                {
                    imageTriggerSlopeDownLarge.Dispose();
                    imageTriggerSlopeDownLarge = null;
                }
                if (imageTriggerCylinderLarge != null)
                {
                    imageTriggerCylinderLarge.Dispose();
                    imageTriggerCylinderLarge = null;
                }
                // Removes the three mouse handlers added in the constructor.
                this.MouseDown -= new MouseEventHandler(OnDetailControlMouseDown);
                this.MouseUp -= new MouseEventHandler(OnDetailControlMouseUp);
                this.MouseCaptureChanged -= new EventHandler(OnDetailControlMouseCaptureChanged);
            }
            // Base disposal runs whether or not managed resources were released above.
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DetailControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DetailControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
