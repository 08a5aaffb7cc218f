using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation;
using Dortatro.Scope.Common.Library;


namespace Dortatro.Scope.Presentation.Graph
{
  /// <summary>
  /// RPM user control
  /// </summary>
  public class RpmControl : UserControl
  {
    # region Fields

    /// <summary>
    /// Display RPM Value Label
    /// </summary>
    private string rpmLabel = "";

    /// <summary>
    /// Reference of the IScopePresentationPlaybackCommands
    /// </summary>
    private IScopePresentationPlaybackCommands playbackCommands;

    /// <summary>
    /// Rectangle for displaying the RPM String.
    /// </summary>
    private Rectangle rectRpmString = new Rectangle(10, 10, 140, 140);

    /// <summary>
    /// The RPM data to display.
    /// </summary>
    private RpmValueList rpmData;

    /// <summary>
    /// Font for displaying the RPM.
    /// </summary>
    private Font fontRpmString = new Font("Arial", 24, FontStyle.Bold, GraphicsUnit.Pixel);

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Anything less than this and it would be odd to move it.
    /// </summary>
    private const int MinRpmStringWidth = 140;

    /// <summary>
    /// What we display when no rpm value is available.
    /// </summary>
    private const string RpmDefaultValueStr = "-----";

    # endregion

    /// <summary>
    /// Public constructor for RpmControl. Zero Args
    /// </summary>
    public RpmControl()
    {
      // InitializeComponent wires Paint and SizeChanged, so it runs before rpmLabel is set; a
      // resize fired during it measures an empty label.
      this.InitializeComponent();
      rpmLabel = Dortatro.Scope.Presentation.Graph.Properties.TranslatedStrings.RPM + ": ";
    }    

    #region Event Handlers

    /// <summary>
    /// Calculate the rpm rectangle when the size of 
    /// the rpmControlobject changes.
    /// </summary>
    private void OnSizeChanged(object sender, EventArgs e)
    {
      CalculateRpmRectangle();
    }

    /// <summary>
    /// Method that handles the RpmControl Paint
    /// </summary>
    private void OnPaint(object sender, PaintEventArgs e)
    {
      using (SolidBrush br = new SolidBrush(Color.White))
      {
        using (StringFormat format = new StringFormat())
        {
          format.Alignment = StringAlignment.Center;

          string displayValue = RpmDefaultValueStr;

          // A null or empty list shows the dashes; otherwise only the first entry is drawn.
          if (rpmData != null && rpmData.Count > 0)
          {
            displayValue = rpmData[0].Value.ToString();
          }

          string displayWidth = rpmLabel + displayValue;

          e.Graphics.DrawString(displayWidth, fontRpmString, br, rectRpmString, format);

          if (playbackCommands != null)
          {
            // Each paint asks for a fresh value; when it arrives, RpmDataUpdate invalidates, which
            // paints again and asks again, so the display keeps polling for as long as a command
            // target is set.
            playbackCommands.RequestRpmUpdate();
          }
        }
      }
    }

    # endregion

    /// <summary>
    /// Create a rectangle that is large enough for the digits that it is asked to hold.
    /// </summary>
    private void CalculateRpmRectangle()
    {
      using (Graphics gr = this.CreateGraphics())
      {
        int measuredWidth;
        int measuredHeight;

        // Measure the label together with the default value string.
        SizeF textSize = gr.MeasureString(rpmLabel + RpmDefaultValueStr, fontRpmString);
        // The width is measured with the dashes, not the live value, so a value wider than the
        // five dashes can be clipped by the rectangle.
        measuredWidth = (int)textSize.Width;

        // The height comes from the label alone, giving one line of text whatever the value.
        measuredHeight = (int)gr.MeasureString(rpmLabel, fontRpmString).Height;

        // Don't go smaller than our predetermined values.
        rectRpmString.Width = Math.Max(measuredWidth, MinRpmStringWidth);
        rectRpmString.Height = measuredHeight;            

        // Centers the box in the control; if the control is narrower than the box, X goes negative
        // and the text runs off both edges.
        rectRpmString.X = (this.Width - rectRpmString.Width) / 2;
        rectRpmString.Y = (this.Height - rectRpmString.Height) / 2;
      }
    }

    #region Properties

    /// <summary>
    /// Provide access to this control.
    /// </summary>
    public System.Windows.Forms.Control Control
    {
      get
      {
        return this;
      }
    }

    /// <summary>
    /// Interface to allow this control to make callbacks.
    /// </summary>
    public IScopePresentationPlaybackCommands PlaybackCommands
    {
      set
      {
        playbackCommands = value;
      }
    }

    /// <summary>
    /// Data source for rpm updates
    /// </summary>
    public RpmValueList RpmDataUpdate
    {
      set
      {
        this.rpmData = value;
        this.Invalidate();
      }
    }

    # endregion

    /// <summary>
    /// Dispose of GDI resources that we are holding.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }

        if (fontRpmString != null)
        {
          // Set to null after disposal so a second Dispose call skips the font.
          fontRpmString.Dispose();
          fontRpmString = null;
        }
      }

      base.Dispose(disposing);
    }    

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // RpmControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Name = "RpmControl";
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
      this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
