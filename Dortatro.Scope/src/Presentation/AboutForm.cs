using System;
using System.Windows.Forms;
using Dortatro.Scope.Presentation.Properties;
using Dortatro.Scope.Common.Library;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Dortatro.Scope.Presentation
{
  /// <summary>
  /// Dialog that lists the names and versions of the components.
  /// </summary>
  public class AboutForm : Form
  {
    #region Fields

    /// <summary>
    /// Set when the form is closing without the ok button.
    /// </summary>
    private bool formClosing;

    /// <summary>
    /// Set once the form has been disposed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// The version data to display.
    /// </summary>
    private List<AboutBoxEventArgs.Versions> data;

    /// <summary>
    /// Color settings for the form.
    /// </summary>
    private ColorSettings m_ColorSettings;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.ListView versionList;

    #endregion

    public AboutForm():base()
    {
      // Open the wait cursor.
      this.Cursor = Cursors.WaitCursor;     

      InitializeComponent();

      SetLocalizedText();

      // Wire up message handling for the form.
      this.Load += OnFormLoad;
      this.FormClosing += OnFormClosing;
      
      // Wire up the button handling for the form.
      okButton.Click += ButtonClickHandler;
      
    }

    /// <summary>
    /// Handles all button clicks.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonClickHandler(object sender, EventArgs e)
    {
      // Display the wait cursor.
      this.Cursor = Cursors.WaitCursor;

      // Determine which button was pressed.
      Button buttonClicked = sender as Button;
      // The handler assumes sender is a Button; a null sender or one of another type throws a
      // NullReferenceException here, and a name other than okButton throws below.
      string buttonName = buttonClicked.Name;

      // Perform the button operations.
      switch (buttonName)
      {
        case "okButton":
          this.DialogResult = DialogResult.OK;
          // Close is skipped when the handler runs from OnFormClosing; calling it there would
          // re-enter the closing sequence.
          if (!formClosing)
          {
            this.Close();
          }
          break;  

        default:
          // Unknown button name.
          throw new System.Exception("Invalid Button Name");
      }

      // Close the wait cursor.
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Called when form loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFormLoad(object sender, EventArgs e)
    {
      // Set the form size, position, etc.
      SetupForm();

      // Fill user controls with stored settings.
      DisplaySettings();

      SetFormColors();

      // Close the wait cursor.
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Check for closing without ok button press
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      // Trap all unintended closing events.
      if (DialogResult != DialogResult.OK)
      {        
        formClosing = true;
        
        // Any close not started by OK is routed through the OK path so the dialog always ends with
        // DialogResult.OK. The flag set just above stops that path from calling Close again while
        // a close is already under way.
        this.ButtonClickHandler(okButton, null);
      }
    }

    #region Properties

    /// <summary>
    /// A form accessor.
    /// </summary>
    public bool Disposed
    {
      get
      {
        return disposed;
      }
    }

    /// <summary>
    /// Sets the version data
    /// </summary>
    public List<AboutBoxEventArgs.Versions> Data
    {
      set { data = value; }
    }

    /// <summary>
    /// Gets/Sets Color Settings property which is used to set up the color settings for each user control and form
    /// </summary>
    public ColorSettings ColorSettings
    {
      get { return m_ColorSettings; }
      set { m_ColorSettings = value; }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Set up the dialog.
    /// </summary>
    private void DisplaySettings()
    {
      // Now the header
      ListViewItem li;
      // Data must be set before the form loads; a null list throws here during Load, and the wait
      // cursor set in the constructor is not reset.
      foreach (var listItem in data)
      {
        // The list sorts ascending, so rows appear ordered by name, not in the order given.
        li = new ListViewItem(new string[] { listItem.m_name, listItem.m_version });
        versionList.Items.Add(li);
      }
     
    }

    /// <summary>
    /// Perform setup form for this dialog.
    /// </summary>
    private void SetupForm()
    {
      // Columns are added on every Load, so loading the same instance twice would add a second
      // pair.
      versionList.Columns.Add("Name", 200, HorizontalAlignment.Left);
      versionList.Columns.Add("Version", 100, HorizontalAlignment.Left);
    }

    #endregion

    /// <summary>
    /// Sets the text on the dialog.
    /// </summary>
    private void SetLocalizedText()
    {    
      this.Text              = Resources.AboutForm_AboutFormText;      
      okButton.Text         = Resources.AboutForm_OkButtonText;
      
      toolTip.SetToolTip(this.okButton, Resources.AboutForm_OkButtonToolTip);
      
    }

    /// <summary>
    /// Sets the colors for each control/form.
    /// </summary>
    private void SetFormColors()
    {
      if (this.ColorSettings != null)
      {
        this.BackColor = this.ColorSettings.FormBackColor;
        this.ForeColor = this.ColorSettings.FormForeColor;

        // Buttons
        okButton.BackColor = this.ColorSettings.FormButtonBackColor;
        okButton.ForeColor = this.ColorSettings.FormButtonForeColor;
        okButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

        // ToolTip 
        this.toolTip.BackColor = this.ColorSettings.FormBackColor;
        this.toolTip.ForeColor = this.ColorSettings.FormForeColor;
      }
    }

    /// <summary>
    /// Handle dispose of this control
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
          
          // Handlers are unhooked only when components exists, which InitializeComponent always
          // creates.
          this.Load -= OnFormLoad;
          this.FormClosing -= OnFormClosing;

          // Un-wire up the button handling for the form.
          this.okButton.Click -= ButtonClickHandler;
        }
      }

      base.Dispose(disposing);

      // Set after the base dispose so Disposed turns true only once the form has been torn down.
      this.disposed = true;
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.okButton = new System.Windows.Forms.Button();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.versionList = new System.Windows.Forms.ListView();
      this.SuspendLayout();
      // 
      // okButton
      // 
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.okButton.Location = new System.Drawing.Point(135, 159);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 25);
      this.okButton.TabIndex = 2;
      this.okButton.Text = "&OK";
      this.okButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.toolTip.SetToolTip(this.okButton, "Closes the  window");
      this.okButton.UseVisualStyleBackColor = true;
      // 
      // versionList
      // 
      this.versionList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                  | System.Windows.Forms.AnchorStyles.Left) 
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.versionList.Location = new System.Drawing.Point(12, 12);
      this.versionList.Name = "versionList";
      this.versionList.Size = new System.Drawing.Size(330, 134);
      this.versionList.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.versionList.TabIndex = 3;
      this.versionList.UseCompatibleStateImageBehavior = false;
      this.versionList.View = System.Windows.Forms.View.Details;
      // 
      // AboutForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(354, 196);
      this.Controls.Add(this.versionList);
      this.Controls.Add(this.okButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.ShowIcon = false;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ControlBox = true;
      this.Name = "AboutForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "About Scope";
      this.ResumeLayout(false);
    }

    #endregion

  }
}
