/*
 * Lets the user set up each of four scope traces on its own tab, and saves each change as it is
 * made. Every button, check box and scroll bar feeds one of a few shared handlers: the control's
 * Name picks the action and its numeric Tag picks the trace. The owner hands in settings, colors
 * and commands through write-only properties. Assigning ScopeSettings builds the form once and
 * then refreshes the scroll bars, the shown values and the colors each time. The form also places
 * itself on screen, using a center point stored as a percentage of the screen under the key
 * "TraceForm", and stores that point again when it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Presentation
{
  /// <summary>
  /// The Trace Form in the Scope of Viewer 
  /// </summary>
  public partial class TraceForm : Form
  {
    #region Private Fields

    /// <summary>
    /// Designer container; Dispose frees it, and Dispose detaches the form's own event handlers
    /// only when this is non-null.
    /// </summary>
    private IContainer components;

    private const int AdditionalSpace = 38;
    private const int AllowedPointOffset = 3;
    private const int ButtonGraphicWidth = 20;
    private const int ButtonHorizontalSpacing = 15;
    /// <summary>
    /// Defaults to 10 until the owner assigns NumberOfVerticalDivisions.
    /// </summary>
    private int numberOfVerticalDivisions = 10;
    private Button backButton;
    private ToolTip toolTip;

    /// <summary>
    /// Set by OnFormClosing before it runs the Back path, so ButtonClickHandler skips calling
    /// Close() while a close is already under way.
    /// </summary>
    private bool formClosing;
    private bool disposed;
    /// <summary>
    /// While true, PercentageVScrollBarHandler ignores Scroll events entirely, so they neither
    /// change a level nor save anything.
    /// </summary>
    private bool settingScrollBarValue;
    /// <summary>
    /// Makes the ScopeSettings setter call SetupForm only on its first assignment.
    /// </summary>
    private bool formLoaded;
    /// <summary>
    /// While true, OnFormResize, Group_Resize and ButtonResizeHandler leave the stored start widths
    /// unchanged.
    /// </summary>
    private bool manualResize;
    private bool showExit;
    private ScopeHardwareType hardwareType;
    private IScopeBusinessSettingsCommands settingsCommands;
    private ScopeSettings scopeSettings;
    private Size graphSize;
    private ColorSettings colorSettings;
    private ShowUnits showTraceScaleSetupAs;
    private IScopePresentationCommands scopePresentationCommands;
    private TabControl tabMain;
    private TabPage tabTrace1;
    private TabPage tabTrace2;
    private TabPage tabTrace3;
    private TabPage tabTrace4;
    private GroupBox trace1DisplayGroup;
    private GroupBox trace1SetupGroup;
    private GradientPictureBox trace1SetupPicture;
    private CheckBox trace1CouplingAC;
    private CheckBox trace1Inverted;
    private CheckBox trace1Enabled;
    private Button trace1ScaleButton;
    private GroupBox trace2DisplayGroup;
    private GroupBox trace2PeakFilterGroup;
    private CheckBox trace2CouplingAC;
    private CheckBox trace2Inverted;
    private CheckBox trace2Enabled;
    private GroupBox trace2SetupGroup;
    private Button trace2ScaleButton;
    private GradientPictureBox trace2SetupPicture;
    private GroupBox trace3DisplayGroup;
    private GroupBox trace3PeakFilterGroup;
    private CheckBox trace3CouplingAC;
    private CheckBox trace3Inverted;
    private CheckBox trace3Enabled;
    private GroupBox trace3SetupGroup;
    private Button trace3ScaleButton;
    private GradientPictureBox trace3SetupPicture;
    private GroupBox trace4DisplayGroup;
    private GroupBox trace4PeakFilterGroup;
    private CheckBox trace4CouplingAC;
    private CheckBox trace4Inverted;
    private CheckBox trace4Enabled;
    private GroupBox trace4SetupGroup;
    private Button trace4ScaleButton;
    private GradientPictureBox trace4SetupPicture;
    private object trace1PeakDetect;
    private object trace1Filter;
    private object trace2PeakDetect;
    private object trace2Filter;
    private object trace3PeakDetect;
    private object trace3Filter;
    private object trace4PeakDetect;
    private object trace4Filter;
    private Button trace1ProbeButton;
    private Button trace1AutoFindButton;
    private Button trace2ProbeButton;
    private Button trace2AutoFindButton;
    private Button trace3ProbeButton;
    private Button trace3AutoFindButton;
    private Button trace4ProbeButton;
    private Button trace4AutoFindButton;
    private GroupBox trace1ZeroLineGroup;
    private PercentageScrollBar trace1ZeroLineScrollBar;
    private Label trace1ZeroLineValueDisplay;
    private GroupBox trace2ZeroLineGroup;
    private PercentageScrollBar trace2ZeroLineScrollBar;
    private Label trace2ZeroLineValueDisplay;
    private GroupBox trace3ZeroLineGroup;
    private PercentageScrollBar trace3ZeroLineScrollBar;
    private Label trace3ZeroLineValueDisplay;
    private GroupBox trace4ZeroLineGroup;
    private PercentageScrollBar trace4ZeroLineScrollBar;
    private Label trace4ZeroLineValueDisplay;
    private Button trace1ManualThreshold;
    private Button trace1AutoThreshold;
    private Button trace2ManualThreshold;
    private Button trace2AutoThreshold;
    private Button trace3ManualThreshold;
    private Button trace3AutoThreshold;
    private Button trace4ManualThreshold;
    private Button trace4AutoThreshold;
    private GroupBox trace1PeakFilterGroup;
    private Button trace1Calibration;
    private Button trace2Calibration;
    private Button trace3Calibration;
    private Button trace4Calibration;
    private GroupBox trace1RasterSpacingGroup;
    private GroupBox trace2RasterSpacingGroup;
    private GroupBox trace3RasterSpacingGroup;
    private GroupBox trace4RasterSpacingGroup;
    private PercentageScrollBar trace1RasterSpacingScrollBar;
    private Label trace1RasterDeltaValueDisplay;
    private PercentageScrollBar trace2RasterSpacingScrollBar;
    private PercentageScrollBar trace3RasterSpacingScrollBar;
    private PercentageScrollBar trace4RasterSpacingScrollBar;
    private Label trace2RasterDeltaValueDisplay;
    private Label trace3RasterDeltaValueDisplay;
    private Label trace4RasterDeltaValueDisplay;
    private Button exitButton;
    /// <summary>
    /// Base widths for dynamic resizing, first taken in the constructor; the resize handlers later
    /// subtract updatedWidth from them.
    /// </summary>
    private int formStartWidth;
    private int groupStartWidth;
    private int buttonStartWidth;
    private int updatedWidth;
    private Point probeButtonLocation;
    private Size probeButtonSize;
    /// <summary>
    /// Drag state: dragging is true between mouse down and mouse up, and pointClicked is the
    /// client-area point where the press happened.
    /// </summary>
    private bool dragging;
    private Point pointClicked;
    private bool rasterSpacingGroupVisible;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the TraceForm
    /// </summary>
    /// <param name="showExit">Flag to set the Exit button visibility</param>
    public TraceForm(bool showExit, ScopeHardwareType hardwareType)
    {
      this.showExit = showExit;
      this.hardwareType = hardwareType;

      // The wait cursor set here stays until OnFormLoad sets it back to Default.
      Cursor = Cursors.WaitCursor;
      // Must run before the handlers below are attached and before the widths are captured,
      // because it creates the controls they use.
      InitializeComponent();
      SetLocalizedText();

      Icon = Properties.Resources.TitleBar_ChannelSetupIcon;

      //Attach the event handlers for the form
      Load += new EventHandler(OnFormLoad);
      FormClosing += new FormClosingEventHandler(OnFormClosing);
      Resize += new EventHandler(OnFormResize);
      Layout += new LayoutEventHandler(OnFormLayout);
      MouseDown += new MouseEventHandler(OnFormMouseDown);
      MouseUp += new MouseEventHandler(OnFormMouseUp);
      MouseMove += new MouseEventHandler(OnFormMouseMove);

      //Attach the event handlers for the buttons
      backButton.Click += new EventHandler(this.ButtonClickHandler);
      exitButton.Click += new EventHandler(this.ButtonClickHandler);
      trace1ScaleButton.Click += new EventHandler(this.ButtonClickHandler);
      trace1AutoFindButton.Click += new EventHandler(this.ButtonClickHandler);
      trace1AutoThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace1ManualThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace1Calibration.Click += new EventHandler(this.ButtonClickHandler);
      trace2ScaleButton.Click += new EventHandler(this.ButtonClickHandler);
      trace2AutoFindButton.Click += new EventHandler(this.ButtonClickHandler);
      trace2AutoThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace2ManualThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace2Calibration.Click += new EventHandler(this.ButtonClickHandler);
      trace3ScaleButton.Click += new EventHandler(this.ButtonClickHandler);
      trace3AutoFindButton.Click += new EventHandler(this.ButtonClickHandler);
      trace3AutoThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace3ManualThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace3Calibration.Click += new EventHandler(this.ButtonClickHandler);
      trace4ScaleButton.Click += new EventHandler(this.ButtonClickHandler);
      trace4AutoFindButton.Click += new EventHandler(this.ButtonClickHandler);
      trace4AutoThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace4ManualThreshold.Click += new EventHandler(this.ButtonClickHandler);
      trace4Calibration.Click += new EventHandler(this.ButtonClickHandler);
      // Check boxes
      trace1Enabled.Click += new EventHandler(this.CheckBoxClickHandler);
      trace1Inverted.Click += new EventHandler(this.CheckBoxClickHandler);
      trace1CouplingAC.Click += new EventHandler(this.CheckBoxClickHandler);
      trace2Enabled.Click += new EventHandler(this.CheckBoxClickHandler);
      trace2Inverted.Click += new EventHandler(this.CheckBoxClickHandler);
      trace2CouplingAC.Click += new EventHandler(this.CheckBoxClickHandler);
      trace3Enabled.Click += new EventHandler(this.CheckBoxClickHandler);
      trace3Inverted.Click += new EventHandler(this.CheckBoxClickHandler);
      trace3CouplingAC.Click += new EventHandler(this.CheckBoxClickHandler);
      trace4Enabled.Click += new EventHandler(this.CheckBoxClickHandler);
      trace4Inverted.Click += new EventHandler(this.CheckBoxClickHandler);
      trace4CouplingAC.Click += new EventHandler(this.CheckBoxClickHandler);

      // Scroll bars
      trace1ZeroLineScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace2ZeroLineScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace3ZeroLineScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace4ZeroLineScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace1RasterSpacingScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace2RasterSpacingScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace3RasterSpacingScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);
      trace4RasterSpacingScrollBar.Scroll += new ScrollEventHandler(this.PercentageVScrollBarHandler);

      // Group Resize
      trace1SetupGroup.Resize += new EventHandler(Group_Resize);
      trace2SetupGroup.Resize += new EventHandler(Group_Resize);
      trace3SetupGroup.Resize += new EventHandler(Group_Resize);
      trace4SetupGroup.Resize += new EventHandler(Group_Resize);

      //Set initial form and button sizes for dynamic resizing of form controls.
      formStartWidth = Width;
      groupStartWidth = trace1SetupGroup.Width;
      buttonStartWidth = trace2ScaleButton.Width;
    }
    #endregion Public Constructors

    #region Private Methods
    /// <summary>
    /// Routes a button click by Name. The Tag holds the 1-based trace number. TraceId receives it
    /// unchanged, while the index-based methods get Tag minus 1. For example, Tag "3" gives
    /// TraceId(3) but index 2.
    /// </summary>
    private void ButtonClickHandler(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      switch ( ((Button)sender).Name )
      {
        // Back ends the dialog with OK. When OnFormClosing triggered this path, the close is
        // already in progress, so Close() is skipped.
        case "backButton":
          this.DialogResult = DialogResult.OK;
          if ( !formClosing )
          {
            Close();
          }
          break;

        // Exit ends the dialog with Cancel, using the same guard against closing twice.
        case "exitButton":
          this.DialogResult = DialogResult.Cancel;
          if (!formClosing)
          {
            Close();
          }
          break;

        case "trace1ProbeButton":
        case "trace2ProbeButton":
        case "trace3ProbeButton":
        case "trace4ProbeButton":
          ShowTraceProbeForm(new TraceId(int.Parse(((Button)sender).Tag.ToString())));
          break;

        case "trace1ScaleButton":
        case "trace2ScaleButton":
        case "trace3ScaleButton":
        case "trace4ScaleButton":
          ShowTraceScaleForm(new TraceId(int.Parse(((Button)sender).Tag.ToString())));
          break;

        case "trace1AutoFindButton":
        case "trace2AutoFindButton":
        case "trace3AutoFindButton":
        case "trace4AutoFindButton":
          TraceAutoFind(int.Parse(((Button)sender).Tag.ToString()) - 1);
          break;

        case "trace1AutoThreshold":
        case "trace2AutoThreshold":
        case "trace3AutoThreshold":
        case "trace4AutoThreshold":
          HandleAutomaticThreshold(int.Parse(((Button)sender).Tag.ToString()) - 1);
          break;

        case "trace1ManualThreshold":
        case "trace2ManualThreshold":
        case "trace3ManualThreshold":
        case "trace4ManualThreshold":
          ShowTraceManualThresholdForm(new TraceId(int.Parse(((Button)sender).Tag.ToString())));
          break;

        case "trace1Calibration":
        case "trace2Calibration":
        case "trace3Calibration":
        case "trace4Calibration":
          CalibrateTraceProbe(int.Parse(((Button)sender).Tag.ToString()) - 1);
          break;

        default:
          // Any name not listed throws here, before the cursor is reset, so the wait cursor stays
          // in place.
          throw new Exception("Invalid Button Name");
      }
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Unless a manual resize is in progress, sets buttonStartWidth to the trace 1 probe button's
    /// width minus 40; it does nothing if that button is null.
    /// </summary>
    private void ButtonResizeHandler(object sender, EventArgs e)
    {
      if (!manualResize && trace1ProbeButton != null)
      {
        buttonStartWidth = trace1ProbeButton.Width - 40;
      }
    }
    
    /// <summary>
    /// Maps a check box to the setting it controls and saves it for the zero-based trace index
    /// taken from Tag minus 1.
    /// </summary>
    private void CheckBoxClickHandler(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      switch ( ((CheckBox)sender).Name )
      {
        case "trace1Enabled":
        case "trace2Enabled":
        case "trace3Enabled":
        case "trace4Enabled":
          SaveSettings(int.Parse(((CheckBox)sender).Tag.ToString()) - 1, Type.Enabled);
          break;

        case "trace1Inverted":
        case "trace2Inverted":
        case "trace3Inverted":
        case "trace4Inverted":
          SaveSettings(int.Parse(((CheckBox)sender).Tag.ToString()) - 1,Type.Inverted);
          break;

        case "trace1CouplingAC":
        case "trace2CouplingAC":
        case "trace3CouplingAC":
        case "trace4CouplingAC":
          SaveSettings(int.Parse(((CheckBox)sender).Tag.ToString()) - 1,Type.Coupling);
          break;

        case "trace1PeakDetect":
        case "trace2PeakDetect":
        case "trace3PeakDetect":
        case "trace4PeakDetect":
          SaveSettings(int.Parse(((CheckBox)sender).Tag.ToString()) - 1,Type.PeakDetected);
          break;

        case "trace1Filter":
        case "trace2Filter":
        case "trace3Filter":
        case "trace4Filter":
          SaveSettings(int.Parse(((CheckBox)sender).Tag.ToString()) - 1,Type.Filter);
          break;

        default:
          throw new Exception("Invalid CheckBox Name");
      }
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Keeps groupStartWidth free of any width added by dynamic resizing. For example, a group 300
    /// wide with updatedWidth 40 stores 260.
    /// </summary>
    private void Group_Resize(object sender, EventArgs e)
    {
      if (!manualResize)
      {
        groupStartWidth = trace1SetupGroup.Width - updatedWidth;
      }
    }

    /// <summary>
    /// Passes the bar's CurrentValue to LevelChange for a zero-line bar or to RasterSpacingChange
    /// for a raster-spacing bar, with Tag minus 1 as the trace index.
    /// </summary>
    private void PercentageVScrollBarHandler(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      if (!settingScrollBarValue)
      {
        double currentValue = 0.0;
        switch ( ((PercentageScrollBar)sender).Name )
        {
          case "trace1ZeroLineScrollBar":
          case "trace2ZeroLineScrollBar":
          case "trace3ZeroLineScrollBar":
          case "trace4ZeroLineScrollBar":
            currentValue = ((PercentageScrollBar)sender).CurrentValue;
            LevelChange(currentValue, int.Parse(((PercentageScrollBar)sender).Tag.ToString()) - 1);
            break;

          case "trace1RasterSpacingScrollBar":
          case "trace2RasterSpacingScrollBar":
          case "trace3RasterSpacingScrollBar":
          case "trace4RasterSpacingScrollBar":
            currentValue = ((PercentageScrollBar)sender).CurrentValue;
            RasterSpacingChange(currentValue, int.Parse(((PercentageScrollBar)sender).Tag.ToString()) - 1);
            break;

          default:
            throw new Exception("Invalid PercentageVScrollBar Name");
        }
        // Each handled scroll event then blocks the UI thread for 10 ms before the cursor is
        // reset.
        System.Threading.Thread.Sleep(10);
      }
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Radio button version of the peak-detect/filter routing: it saves the matching setting for
    /// trace index Tag minus 1 and throws on any other name.
    /// </summary>
    private void RadioButtonClickHandler(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      switch ( ((RadioButton)sender).Name )
      {
        case "trace1PeakDetect":
        case "trace2PeakDetect":
        case "trace3PeakDetect":
        case "trace4PeakDetect":
          SaveSettings(int.Parse(((RadioButton)sender).Tag.ToString()) - 1,Type.PeakDetected);
          break;

        case "trace1Filter":
        case "trace2Filter":
        case "trace3Filter":
        case "trace4Filter":
          SaveSettings(int.Parse(((RadioButton)sender).Tag.ToString()) - 1,Type.Filter);
          break;
        
        default:
          throw new Exception("Invalid RadioButton Name");
      }
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Applies the shared default font and ends the wait cursor started in the constructor.
    /// </summary>
    private void OnFormLoad(object sender, EventArgs e)
    {
      Font = CommonFont.GetDefaultFont();
      Cursor = Cursors.Default;
    }

    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      //If the user closed the form manually, act as theu clicked the Back button
      if ( ( DialogResult != DialogResult.OK ) && ( DialogResult != DialogResult.Cancel ) )
      {
        // Flagged first so the Back path does not call Close() again from inside this event; that
        // path then sets DialogResult to OK.
        formClosing = true;
        ButtonClickHandler(backButton, null);
      }

      // Save dialog boz center location in viewer configuration file (viewer.config)
      double X, Y;
      // Stores the center as a percentage of the screen, rounded to 4 places. For example, X 400
      // and width 600 on a 1920-wide screen give (400 + 300) * 100 / 1920 = 36.4583.
      X = Math.Round((double)((Location.X + Width / 2f) * 100f / Screen.GetBounds(this).Width), 4);
      Y = Math.Round((double)((Location.Y + Height / 2f) * 100f / Screen.GetBounds(this).Height), 4);
      ScopeConfiguration.Instance.SetFormCenterLocationPercent("TraceForm", X, Y);
    }

    /// <summary>
    /// The first time the base width is updated is on resize; subtracting updatedWidth keeps
    /// formStartWidth as the width without any added space.
    /// </summary>
    private void OnFormResize(object sender, EventArgs e)
    {
      if ( !manualResize )
      {
        //Save dimensions of the form's width for dynamic resizing of form controls.
        formStartWidth = Width - updatedWidth;
      }
    }

    /// <summary>
    /// Runs on every Layout event, so the position is reapplied each time the form lays itself out.
    /// </summary>
    private void OnFormLayout(object sender, LayoutEventArgs e)
    {
      // Set initial dialog box center position based on screen resolution
      int X = Screen.GetBounds(this).Width / 2 - Width / 2;
      int Y = Screen.GetBounds(this).Height / 2 - Height / 2;

      // If available, get dialog box center screen position from viewer configuration file (viewer.config)
      // Only Show Form position logic in Presentation Layer
      double X_percent, Y_percent;
      ScopeConfiguration.Instance.GetFormCenterLocationPercent("TraceForm", out X_percent, out Y_percent);
      // Stored percentages replace the centered default only when both are non-negative.
      if ((X_percent >= 0 && Y_percent >= 0))
      {
        // Reverses the saved value. For example, 36.4583% of 1920 is 700, and subtracting half of
        // a 600 width gives X = 400 again.
        X = (int)(X_percent * Screen.GetBounds(this).Width / 100.0 - Width / 2);
        Y = (int)(Y_percent * Screen.GetBounds(this).Height / 100.0 - Height / 2);
      }

      // Set dialog box center screen position based on various option settings  
      SetBounds(X, Y, Width, Height, BoundsSpecified.Location);
    }

    /// <summary>
    /// Holding the mouse anywhere on the form's client area starts a drag; the press point is kept
    /// in client coordinates.
    /// </summary>
    private void OnFormMouseDown(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.NoMove2D;
      dragging = true;
      pointClicked = new Point(e.X, e.Y);
    }

    private void OnFormMouseUp(object sender, MouseEventArgs e)
    {
      dragging = false;
      Cursor = Cursors.Default;
    }

    private void OnFormMouseMove(object sender, MouseEventArgs e)
    {
      // Dragging starts only after the pointer has moved at least AllowedPointOffset (3) pixels on
      // either axis from the click point. Smaller jitter does not move the form.
      if ((Math.Abs(e.X - pointClicked.X) >= AllowedPointOffset) || (Math.Abs(e.Y - pointClicked.Y) >= AllowedPointOffset))
      {
        if (dragging)
        {
          // Subtracting the press offset keeps the grabbed point under the pointer. For example, a
          // press at (50, 20) with the pointer at screen (850, 420) moves the form to (800, 400).
          Point pointMoveTo = this.PointToScreen(new Point(e.X, e.Y));
          pointMoveTo.Offset(-pointClicked.X, -pointClicked.Y);
          Location = pointMoveTo;
        }
      }
    }

    /// <summary>
    /// Does nothing until ColorSettings has been assigned; otherwise it colors the form and then
    /// walks its controls.
    /// </summary>
    private void SetFormColors()
    {
      if (colorSettings != null)
      {
        BackColor = colorSettings.FormBackColor;
        ForeColor = colorSettings.FormForeColor;
        SetControlColors(this);
      }
    }

    /// <summary>
    /// Gives the tab pages the tab colors and every button (back, exit, probe, scale, threshold...)
    /// the button colors, walking the whole control tree.
    /// </summary>
    private void SetControlColors(Control parent)
    {
      foreach (Control control in parent.Controls)
      {
        if (control is TabPage)
        {
          control.BackColor = colorSettings.FormTabBackColor;
          control.ForeColor = colorSettings.FormTabForeColor;
        }
        else if (control is Button)
        {
          control.BackColor = colorSettings.FormButtonBackColor;
          control.ForeColor = colorSettings.FormButtonForeColor;
          ((Button)control).UseVisualStyleBackColor = colorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
        }
        // Recurses into every child, including tab pages and buttons, so controls nested at any
        // depth are reached.
        SetControlColors(control);
      }
    }

    /// <summary>
    /// Clean up any resources being used; Disposed reads true afterwards.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
        // The form's own handlers are detached only on this branch, that is, when disposing with a
        // non-null components container.
        Load -= OnFormLoad;
        FormClosing -= OnFormClosing;
        Resize -= OnFormResize;
        Layout -= OnFormLayout;
        MouseDown -= OnFormMouseDown;
        MouseUp -= OnFormMouseUp;
        MouseMove -= OnFormMouseMove;
      }
      base.Dispose(disposing);
      // Set after base disposal on every call, whether or not disposing is true.
      disposed = true;
    }
    #endregion Private Methods

    #region Public Properties

    /// <summary>
    /// Get whether the form has been disposed or not
    /// </summary>
    public bool Disposed
    {
      get
      {
        return disposed;
      }
    }

    /// <summary>
    /// Set the settings commands for the upper level object
    /// </summary>
    public IScopeBusinessSettingsCommands SettingsCommands
    {
      // Write-only: the form keeps the reference for its own use and does not expose it again.
      set
      {
        settingsCommands = value;
      }
    }

    /// <summary>
    /// Set the presentation commands for the upper level object
    /// </summary>
    public IScopePresentationCommands ScopePresentationCommands
    {
      set
      {
        scopePresentationCommands = value;
      }
    }

    /// <summary>
    /// Set the Scope Settings Model for the upper level object
    /// </summary>
    public ScopeSettings ScopeSettings
    {
      set
      {
        // Every assignment refreshes the form in this order: one-time SetupForm, then scroll bar
        // setup, scroll values, shown settings and colors. It shows the wait cursor while it
        // works.
        Cursor = Cursors.WaitCursor;
        scopeSettings = value;
        if (!formLoaded)
        {
          SetupForm();
          formLoaded = true;
        }
        // This and the steps after it run on every assignment, not only the first.
        SetupScrollBars();
        UpdateScrollBarValues();
        DisplaySettings();
        SetFormColors();
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Set the graph size for the upper level object
    /// </summary>
    public Size GraphSize
    {
      set
      {
        graphSize = value;
      }
    }

    /// <summary>
    /// Get or set the color settings for the upper level
    /// Object
    /// </summary>
    public ColorSettings ColorSettings
    {
      get
      {
        return colorSettings;
      }
      set
      {
        // Changing colors here calls UpdateTraceColors. Form, tab and button colors are applied
        // only by SetFormColors, which the ScopeSettings setter runs.
        colorSettings = value;
        UpdateTraceColors();
      }
    }

    /// <summary>
    /// Set if trace scale is display in divisions or volts
    /// </summary>
    public ShowUnits ShowTraceScaleSetupAs
    {
      set
      {
        showTraceScaleSetupAs = value;
      }
    }

    /// <summary>
    /// Set the number of vertical divisions for the Upper level Object
    /// </summary>
    public int NumberOfVerticalDivisions
    {
      set
      {
        numberOfVerticalDivisions = value;
      }
    }

    /// <summary>
    /// Selects the specific tab for the form to display
    /// </summary>
    public int SelectedIndex
    {
      get
      {
        return tabMain.SelectedIndex;
      }
      set
      {
        // Values at or above TabCount are ignored and leave the current tab selected.
        if ( value < tabMain.TabCount )
        {
          tabMain.SelectedIndex = value;
        }
      }
    }
    #endregion Public Properties
  }
}
