using System;
using System.Windows.Forms;

namespace Dortatro.Scope.Presentation 
{
    using System.ComponentModel;
    using System.Drawing;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Business.Interfaces;
    using Dortatro.Scope.Presentation.Interfaces;

    /// <summary>
    /// This class represents the cursor form that allows the user to control the cursor.
    /// </summary>
    public class CursorForm : Form
    {
        #region Private Members

        /// <summary>
        /// Constant used to add space for the buttons
        /// </summary>
        private const int LargeControlSpace = 26;

        /// <summary>
        /// Constant used to keep track of the cursor group height
        /// </summary>
        private const int CursorGroupHeight = 81;

        /// <summary>
        /// Constant used to keep track of the cursor group X position
        /// </summary>
        private const int CursorGroupX = 10;

        /// <summary>
        /// Constant used to keep track of the cursor group Y position
        /// </summary>
        private const int CursorGroupY = 5;

        /// <summary>
        /// Constant used to keep track of the cursor group width
        /// </summary>
        private const int CursorGroupWidth = 335;

        /// <summary>
        /// Constant used to allow dragging 
        /// </summary>
        private const int AllowedPointOffset = 3;

        /// <summary>
        /// Boolean to determine if closing of the form has occurred
        /// </summary>
        private bool formClosing = false;

        /// <summary>
        /// Boolean to detect if a setting is being made to the scroll bar or not
        /// </summary>
        private bool settingScrollBarValue = false;

        /// <summary>
        /// Object representing the scope settings
        /// </summary>
        private ScopeSettings scopeSettings;

        /// <summary>
        /// Group boxes representing each cursor
        /// </summary>
        private GroupBox[] cursorGroups;

        /// <summary>
        /// Labels representing each cursor position value
        /// </summary>
        private Label[] cursorPositionValues;

        /// <summary>
        /// Cursor positions represent each cursor position
        /// </summary>
        private PercentageScrollBar[] cursorPositions;

        /// <summary>
        /// Boolean if the form is being dragged
        /// </summary>
        private bool dragging = false;

        /// <summary>
        /// Point clicked used for form movement
        /// </summary>
        private Point pointClicked;

        /// <summary>
        /// Container holding the form components
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Button used to close the form
        /// </summary>
        private Button backButton;

        /// <summary>
        /// Tool tip used by the form controls
        /// </summary>
        private ToolTip toolTip;

        /// <summary>
        /// Button used to show or hide the cursors
        /// </summary>
        private Button showButton;

        #endregion

        #region Constructor
        
        /// <summary>
        /// Constructor for the cursor form class.
        /// </summary>
        public CursorForm()
        {
            this.Cursor = Cursors.WaitCursor;

            GraphSize = new Size(632, 446);
            
            Waveforms = null;

            DisplayData = true;

            ShowButtonState = false;

            ShowButtonText = string.Empty;
            
            HideButtonText = string.Empty;
            
            Disposed = false;

            InitializeComponent();

            SetLocalizedText();
            
            Icon = Properties.Resources.TitleBar_CursorIcon;
            
            DoubleBuffered = true;

            //Register event handlers
            Load += OnFormLoad;
            FormClosing += OnFormClosing;
            Layout += OnFormLayout;
            
            MouseDown += OnFormMouseDown;
            MouseUp += OnFormMouseUp;
            MouseMove += OnFormMouseMove;

            backButton.Click += ButtonClickHandler;
            showButton.Click += ButtonClickHandler;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Method which deals with the back button being pressed.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="e">Arguments associated with the event.</param>
        private void ButtonClickHandler(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            switch (((Button)sender).Name)
            {
                case "backButton":
                    DialogResult = DialogResult.OK;

                    // When the close comes from OnFormClosing, calling Close again is skipped to
                    // avoid closing twice.
                    if (!formClosing)
                    {
                        Close();
                    }
                    break;
                case "showButton":
                    ShowButtonState = !ShowButtonState;
                    
                    if (ShowButtonState)
                    {
                        showButton.Text = HideButtonText;
                    }
                    else
                    {
                        showButton.Text = ShowButtonText;
                    }

                    // The cursor enable command is sent only when cursors exist. The button text
                    // toggles even when there are none.
                    if ((scopeSettings.Cursors != null) && (scopeSettings.Cursors.Count > 0) && (SettingsCommands != null))
                    {
                        CursorEnabled cursorEnabled = new CursorEnabled(ShowButtonState);
                        SettingsCommands.SetCursorEnabled(cursorEnabled);
                    
                        foreach(GroupBox groupBox in cursorGroups)
                        {
                            groupBox.Enabled = ShowButtonState;
                        }
                    }
                    break;
                default:
                    // Only backButton and showButton are wired here. Any other sender name is a
                    // setup error, and the handler leaves the wait cursor showing.
                    throw new Exception("Invalid Button Name");
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Method which deals with the scrollbars controlling the horizontal cursor positions.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="e">Arguments associated with the event.</param>
        private void PercentageHorizontalScrollBarHandler(object sender, EventArgs e)
        {
            PercentageScrollBar scrollBar = (PercentageScrollBar)sender;
        
            // This guard suppresses scroll events raised while UpdateScrollBarValues is writing
            // CurrentValue, so programmatic syncs are not sent back as cursor moves.
            if (!settingScrollBarValue)
            {
                if ((GraphSize.Width != 0) && (scopeSettings.Cursors != null))
                {
                    // The scroll bar names are built in SetupForm as "cursorPosition" plus a
                    // one-based number. Stripping the last character only works while there are at
                    // most 9 cursors.
                    switch (((PercentageScrollBar)sender).Name.Substring(0, (((PercentageScrollBar)sender).Name.Length - 1)))
                    {
                        case "cursorPosition":
                            // The one-based digit in the name becomes a zero-based index into
                            // cursorPositions and scopeSettings.Cursors.
                            int cursorNumber = int.Parse(((PercentageScrollBar)sender).Name.Substring(((PercentageScrollBar)sender).Name.Length - 1, 1)) - 1;
                            // This single read both returns the thumb's change in sweep units and
                            // updates ActionType, which the branches below depend on.
                            double differenceValue = cursorPositions[cursorNumber].CurrentValue;

                            // When the thumb sits at 0 and has not moved, the cursor is pinned
                            // explicitly to position 0.0 and the displayed text is refreshed.
                            if ((differenceValue == 0) && (cursorPositions[cursorNumber].Value == 0))
                            {
                                CursorPosition cursorPosition = new CursorPosition(0.0);
                                
                                if (SettingsCommands != null)
                                {
                                    SettingsCommands.SetCursorPosition(scopeSettings.Cursors[cursorNumber].Id, cursorPosition);
                                }

                                //This makes sure the current value gets updated.
                                UpdateCursorPosition();
                            }

                            if (scrollBar.ActionType == PercentageScrollBar.ChangeType.Decrement)
                            {
                                // ActionType None, which is a zero change, falls through without
                                // sending a move.
                                MoveCursorPosition(cursorNumber, -1.0 * differenceValue);
                            }
                            else if (scrollBar.ActionType == PercentageScrollBar.ChangeType.Increment)
                            {
                                MoveCursorPosition(cursorNumber, differenceValue);
                            }

                            System.Threading.Thread.Sleep(10);

                            break;
                        default:
                            throw new Exception("Invalid PercentageScrollBar Name");
                    }
                }
            }
        }

        /// <summary>
        /// Method which deals with the cursor form being loaded.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="e">Arguments associated with the event.</param>
        private void OnFormLoad(object sender, EventArgs e)
        {
            SetupForm();

            ShowCursorGroup();

            Font = CommonFont.GetDefaultFont();
            
            StartPosition = FormStartPosition.CenterScreen;

            SetFormColors();

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Method which deals with the closing of the form.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="e">Arguments associated with the event.</param>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by any route other than the back button is routed through the back-button
            // path, so DialogResult always ends as OK.
            if (DialogResult != DialogResult.OK)
            {
                formClosing = true;

                ButtonClickHandler(backButton, new EventArgs());
            }

            double centerLocationXPercent, centerLocationYPercent;

            // Save the form's center location as a percent of the screen width and height.
            Point centerLocation = this.Location;
            // The form centre is stored as a screen percentage rounded to 4 places. For example, X
            // 400 and width 360 on a 1920-pixel screen gives 580 * 100 / 1920 = 30.2083.
            centerLocationXPercent = Math.Round((centerLocation.X + this.Width / 2f) * 100.0f / Screen.GetBounds(this).Width, 4);
            centerLocationYPercent = Math.Round((this.Location.Y + this.Height / 2f) * 100.0f / Screen.GetBounds(this).Height, 4);

            ScopeConfiguration.Instance.SetFormCenterLocationPercent("CursorForm", centerLocationXPercent, centerLocationYPercent);
        }

        /// <summary>
        /// Method which deals with the onForm layout event.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="e">Arguments associated with the event.</param>
        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            int centerLocationX = Screen.GetBounds(this).Width / 2 - Width / 2;
            int centerLocationY = Screen.GetBounds(this).Height / 2 - Height / 2;
            double percentCenterLocationX, percentCenterLocationY;
            
            ScopeConfiguration.Instance.GetFormCenterLocationPercent("CursorForm", out percentCenterLocationX, out percentCenterLocationY);

            // If a saved center location percent exists, use it to update center location.
            if (percentCenterLocationX >= 0 && percentCenterLocationY >= 0)
            {
                // This reverses what OnFormClosing stores. For example, 30.2083% of 1920 minus
                // half of 360 gives 400.
                centerLocationX = (int)(percentCenterLocationX * Screen.GetBounds(this).Width / 100.0 - Width / 2);
                centerLocationY = (int)(percentCenterLocationY * Screen.GetBounds(this).Height / 100.0 - Height / 2);
            }

            // This runs on every layout pass, so the form is moved back to the saved centre each
            // time its layout runs.
            SetBounds(centerLocationX, centerLocationY, Width, Height, BoundsSpecified.Location);
        }

        /// <summary>
        /// Method which deals with the onFormMouseDown event.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="mouseEventArgs">Arguments which describe the event.</param>
        private void OnFormMouseDown(object sender, MouseEventArgs mouseEventArgs)
        {
            Cursor = Cursors.NoMove2D;

            dragging = true;
            pointClicked = new Point(mouseEventArgs.X, mouseEventArgs.Y);
        }
        
        /// <summary>
        /// Method which deals with the onFormMouseUp event.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="mouseEventArgs">Arguments which describe the event.</param>
        private void OnFormMouseUp(object sender, MouseEventArgs mouseEventArgs)
        {
            dragging = false;
            Cursor = Cursors.Default;
        }
        
        /// <summary>
        /// Method which deals with the onFormMouseMove event.
        /// </summary>
        /// <param name="sender">Object which sent the event.</param>
        /// <param name="mouseEventArgs">Arguments which describe the event.</param>
        private void OnFormMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // Either axis must move at least AllowedPointOffset pixels before any drag happens.
            if (((Math.Abs(mouseEventArgs.X - pointClicked.X) >= AllowedPointOffset) || (Math.Abs(mouseEventArgs.Y - pointClicked.Y) >= AllowedPointOffset)) && (dragging))
            {
                Point point = PointToScreen(new Point(mouseEventArgs.X, mouseEventArgs.Y));

                // Subtracting the grab point keeps the spot under the mouse fixed while the form
                // moves.
                point.Offset(-pointClicked.X, -pointClicked.Y);

                Location = point;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Property to allow setting of the business settings commands object.
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            private get;
            set;
        }

        /// <summary>
        /// Property to allow setting of the scope presentation playback commands object.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            private get;
            set;
        }

        /// <summary>
        /// Property to allow setting and retrieval of the scope settings.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                this.Cursor = Cursors.WaitCursor;

                scopeSettings = value;

                // This setter dereferences value.Cursors without a check, so a null value or a
                // null Cursors collection throws. With zero cursors the button state and text are
                // left unchanged.
                if (scopeSettings.Cursors.Count > 0)
                {
                    ShowButtonState = scopeSettings.Cursors.AllEnabled.Value;

                    if (ShowButtonState)
                    {
                        showButton.Text = HideButtonText;
                    }
                    else
                    {
                        showButton.Text = ShowButtonText;
                    }

                    if (scopeSettings.Sweep != null)
                    {
                        // The scroll bars are only synced once they exist, and GraphSize.Width is
                        // their maximum; a width of 0 would make the mapping meaningless.
                        if (GraphSize.Width != 0)
                        {
                            UpdateScrollBarValues();
                        }
                    }

                    SetCursorGroupsEnabledState();
                }
                
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Property to allow getting and setting of the color settings.
        /// </summary>
        public ColorSettings ColorSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Method to set cursor group enabled state
        /// </summary>
        private void SetCursorGroupsEnabledState()
        {
            if ((cursorGroups != null) && (scopeSettings != null))
            {
                for (int i = 0; i < cursorGroups.Length; i++)
                {
                    // A group is enabled only when every cursor is enabled and this particular
                    // cursor's position can be modified. This relies on cursorGroups matching the
                    // Cursors count.
                    cursorGroups[i].Enabled = (scopeSettings.Cursors.AllEnabled.Value) && (scopeSettings.Cursors[i].IsModifiablePosition);
                }
            }
        }

        /// <summary>
        /// Property to allow setting of the graph size object.
        /// </summary>
        public Size GraphSize
        {
            private get;
            set;
        }

        /// <summary>
        /// Property to allow setting of the waveforms.
        /// </summary>
        public WaveformList Waveforms
        {
            private get;
            set;
        }

        /// <summary>
        /// Property to allow retrieval of the disposed state of the form.
        /// </summary>
        public bool Disposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Property to allow setting and getting of the display data settings.
        /// </summary>
        public bool DisplayData
        {
            get;
            set;
        }

        /// <summary>
        /// Property to allow setting and getting of the show button state.
        /// </summary>
        public bool ShowButtonState
        {
            get;
            set;
        }

        /// <summary>
        /// Property to allow setting and getting of the show button text.
        /// </summary>
        public string ShowButtonText
        {
            get;
            set;
        }
        
        /// <summary>
        /// Property to allow setting and getting of the hide button text.
        /// </summary>
        public string HideButtonText
        {
            get;
            set;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Method to perform move on cursor bar and end point.
        /// </summary>
        /// <param name="index">Index of cursor</param>
        /// <param name="value">Value to adjust by</param>
        private void MoveCursorPosition(int index, double value)
        {
            if (scopeSettings.Cursors != null)
            {
                if (GraphSize.Width != 0)
                {
                    //Cursors are one based
                    CursorId cursorId = new CursorId(index + 1);

                    Cursor cursor = scopeSettings.Cursors[cursorId];

                    // The new position is relative to the cursor's stored position, not to the
                    // thumb, so repeated deltas accumulate on the settings side.
                    CursorPosition cursorPosition = new CursorPosition(cursor.Position.Value + value);

                    if (SettingsCommands != null)
                    {
                        SettingsCommands.SetCursorPosition(cursor.Id, cursorPosition);
                    }
                }
            }
        }
        
        /// <summary>
        /// Method to set localized text.
        /// </summary>
        private void SetLocalizedText()
        {
            showButton.Text = Properties.Resources.CursorForm_ShowButtonText;
            HideButtonText = Properties.Resources.CursorForm_HideButtonText;
            // ShowButtonText is copied from the button after the localized text is assigned, so
            // both hold the resource value.
            ShowButtonText = showButton.Text;
            backButton.Text = Properties.Resources.CursorForm_BackButtonText;

            toolTip.SetToolTip(backButton, Properties.Resources.CursorForm_BackButtonToolTip);
            toolTip.SetToolTip(showButton, Properties.Resources.CursorForm_ShowButtonToolTip);
        }

        /// <summary>
        /// Method to set the title for this scope being used
        /// </summary>
        private void SetTitle()
        {
            switch (scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    Text = Properties.Resources.FormTitle_LabScope + " - " + Properties.Resources.CursorFormTitle;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    Text = Properties.Resources.FormTitle_IgnitionScope + " - " + Properties.Resources.CursorFormTitle;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    Text = Properties.Resources.FormTitle_DigitalMeter + " - " + Properties.Resources.CursorFormTitle;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    Text = Properties.Resources.FormTitle_GraphingMeter + " - " + Properties.Resources.CursorFormTitle;
                    break;
                default:
                    throw new Exception("Invalid Scope Type");
            }
        }

        /// <summary>
        /// Method to setup the form for use.
        /// </summary>
        private void SetupForm()
        {
            // All three arrays are sized from the cursor count when the form loads, so
            // ScopeSettings must be assigned before the form is shown.
            cursorGroups = new GroupBox[scopeSettings.Cursors.Count];
            cursorPositionValues = new Label[scopeSettings.Cursors.Count];
            cursorPositions = new PercentageScrollBar[scopeSettings.Cursors.Count];

            for (int i = 0; i < scopeSettings.Cursors.Count; i++)
            {
                cursorGroups[i] = new GroupBox();
                cursorPositionValues[i] = new Label();
                cursorPositions[i] = new PercentageScrollBar();

                cursorGroups[i].Controls.Add(cursorPositionValues[i]);
                cursorGroups[i].Controls.Add(cursorPositions[i]);

                Controls.Add(cursorGroups[i]);

                cursorGroups[i].Name = "cursorGroup" + (i + 1).ToString();
                // The resource text holds a "{0}" placeholder that is replaced with the one-based
                // cursor number.
                cursorGroups[i].Text = Properties.Resources.CursorForm_CursorGroupText.Replace("{0}", (i + 1).ToString());
                cursorGroups[i].Enabled = scopeSettings.Cursors[i].IsModifiablePosition;
                
                cursorPositionValues[i].Name = "cursorPositionValue" + (i + 1).ToString();
                cursorPositionValues[i].Text = "XXX.XX";

                cursorPositions[i].Name = "cursorPosition" + (i + 1).ToString();
                toolTip.SetToolTip(cursorPositions[i], Properties.Resources.CursorForm_ScrollBarToolTip);
                
                // Groups start hidden; ShowCursorGroup shows them and lays them out right after
                // SetupForm in OnFormLoad.
                cursorGroups[i].Hide();

                //Register event handlers for scroll bars
                cursorPositions[i].Scroll += PercentageHorizontalScrollBarHandler;
            }

            // SetTitle throws for any ScopeType not listed, so that throw comes out of form load.
            SetTitle();
        }

        /// <summary>
        /// Method to setup the scroll bars.
        /// </summary>
        private void SetupScrollBars()
        {
            if (scopeSettings.Sweep != null)
            {
                if ((GraphSize.Width != 0) && (cursorPositions != null))
                {
                    //All cursors are the same size
                    foreach (PercentageScrollBar cursorPosition in cursorPositions)
                    {
                        cursorPosition.UseSystemTheme = false;
                        cursorPosition.HorizontalScrollImage = Properties.Resources.scroll_bars_lower_scroll_40x1;
                        cursorPosition.LeftArrowClickImage = Properties.Resources.scroll_bars_left_arrow_40x40_sel;
                        cursorPosition.LeftArrowImage = Properties.Resources.scroll_bars_left_arrow_40x40;
                        cursorPosition.RightArrowClickImage = Properties.Resources.scroll_bars_right_arrow_40x40_sel;
                        cursorPosition.RightArrowImage = Properties.Resources.scroll_bars_right_arrow_40x40;
                        cursorPosition.ThumbIdle = Properties.Resources.uni_nav_bar_large_button_70x40_up;
                        cursorPosition.FullScaleValue = scopeSettings.Sweep.Seconds;
                        cursorPosition.Minimum = 0;
                        // ActualMaximum and Maximum are both the graph width, so one scroll unit
                        // is one graph pixel. LargeChange 50 moves the cursor 50 pixels' worth of
                        // sweep time.
                        cursorPosition.ActualMaximum = GraphSize.Width;
                        cursorPosition.LargeChange = 50;
                        cursorPosition.Maximum = GraphSize.Width;
                        cursorPosition.ArrowSizePercent = 0.165;
                        cursorPosition.ThumbSizeMinimum = 48;
                    }
                }
            }
        }

        /// <summary>
        /// Method to update cursor position text for all buffers
        /// </summary>
        private void UpdateCursorPosition()
        {
            if ((cursorPositionValues != null) && (PlaybackCommands != null))
            {
                for (int i = 0; i < cursorPositionValues.Length; i++)
                {
                    BufferPosition frameSize = PlaybackCommands.FrameSize;
                    BufferPosition bufferSize = PlaybackCommands.BufferSize;

                    // The zoom compression is recalculated for every label from the current
                    // playback frame and buffer sizes.
                    double zoomCompression = scopeSettings.ZoomFactor.Compression(frameSize, bufferSize);

                    cursorPositionValues[i].Text = scopeSettings.Sweep.FormatCursorPosition(scopeSettings.Cursors[i].Position.Value, zoomCompression) + " " + scopeSettings.Sweep.Units; 
                }
            }
        }

        /// <summary>
        /// Method to update the current scroll bar values to match those in the paused waveform.
        /// </summary>
        private void UpdateScrollBarValues()
        {
            if (cursorPositionValues != null)
            {
                // The flag stays set for the whole loop so that each CurrentValue assignment is
                // ignored by PercentageHorizontalScrollBarHandler. If an exception is thrown here,
                // the flag is left set.
                settingScrollBarValue = true;
                
                for (int i = 0; i < cursorPositionValues.Length; i++)
                {
                    // This uses the Cursors count through cursorPositionValues.Length, so all
                    // three arrays must have the length given in SetupForm.
                    cursorPositions[i].CurrentValue = scopeSettings.Cursors[i].Position.Value;
                }

                UpdateCursorPosition();
                
                settingScrollBarValue = false;
            }
        }
        
        /// <summary>
        /// Method to show the cursor group.
        /// </summary>
        private void ShowCursorGroup()
        {
            int yOffset = 0;

            for (int i = 0; i < scopeSettings.Cursors.Count; i++)
            {
                cursorGroups[i].Show();

                cursorGroups[i].Size = new Size(CursorGroupWidth, CursorGroupHeight);
                // Groups are stacked with 8 pixels between them. For example, with a height of 81
                // the second group sits at 5 + 89 = 94.
                cursorGroups[i].Location = new Point(CursorGroupX, CursorGroupY + (i * (cursorGroups[i].Height + 8)));
                
                cursorPositionValues[i].Location = new Point(6, 40);
                cursorPositionValues[i].AutoSize = true;
                // The scroll bar starts 10 pixels to the right of the value label. Its width
                // shrinks as the label gets wider, so the label has to be AutoSize before this
                // line.
                cursorPositions[i].Location = new Point(CursorGroupX + cursorPositionValues[i].Width + CursorGroupX, 27);
                cursorPositions[i].Size = new Size(CursorGroupWidth - cursorPositionValues[i].Width - 45, 42);
            }

            for (int i = 0; i < cursorGroups.Length; i++)
            {
                yOffset = yOffset + cursorGroups[i].Height;
            }

            // The form height only covers the group heights without the 8-pixel gaps. The 78 extra
            // pixels hold the buttons and chrome.
            Height = backButton.Height + yOffset + 78;
            
            showButton.Location = new Point(showButton.Location.X, yOffset + LargeControlSpace);
            backButton.Location = new Point(backButton.Location.X, yOffset + LargeControlSpace);

            // The scroll bar ranges must be set before the values are synced, otherwise
            // CurrentValue sees a FullScaleValue of 0 and ignores the write.
            SetupScrollBars();
            UpdateScrollBarValues();
            
            SetCursorGroupsEnabledState();
        }

        /// <summary>
        /// Method to set the form colors.
        /// </summary>
        private void SetFormColors()
        {      
            if (ColorSettings != null)
            {
                // Form Colors
                BackColor = ColorSettings.FormTabBackColor;
                ForeColor = ColorSettings.FormTabForeColor;

                // Form Button Colors
                backButton.BackColor = ColorSettings.FormButtonBackColor;
                backButton.ForeColor = ColorSettings.FormButtonForeColor;
                backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                showButton.BackColor = ColorSettings.FormButtonBackColor;
                showButton.ForeColor = ColorSettings.FormButtonForeColor;
                showButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                // Form Tool Tip Colors
                toolTip.BackColor = ColorSettings.FormBackColor;
                toolTip.ForeColor = ColorSettings.FormForeColor;    
            }
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// IDisposable
        /// </summary>
        /// <param name="disposing">True to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handlers are unhooked only when components exists, which InitializeComponent
                // always creates.
                if (components != null)
                {
                    components.Dispose();

                    //Unregister event handlers
                    Load -= OnFormLoad;
                    FormClosing -= OnFormClosing;
                    Layout -= OnFormLayout;

                    MouseDown -= OnFormMouseDown;
                    MouseUp -= OnFormMouseUp;
                    MouseMove -= OnFormMouseMove;

                    backButton.Click -= ButtonClickHandler;
                    showButton.Click -= ButtonClickHandler;

                    if (cursorPositions != null)
                    {
                        for (int i = 0; i < cursorPositions.Length; i++)
                        {
                            cursorPositions[i].Scroll -= PercentageHorizontalScrollBarHandler;
                        }
                    }
                }   
            }

            base.Dispose(disposing);
            // Disposed is set even when disposing is false.
            Disposed = true;
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            backButton = new Button();
            toolTip = new ToolTip(components);
            showButton = new Button();
            SuspendLayout();
            // 
            // backButton
            // 
            backButton.Anchor = AnchorStyles.Top;
            backButton.ImeMode = ImeMode.NoControl;
            backButton.Location = new Point(230, 67);
            backButton.Name = "backButton";
            backButton.Size = new Size(75, 25);
            backButton.TabIndex = 5;
            backButton.Text = "&OK";
            backButton.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // showButton
            // 
            showButton.Anchor = AnchorStyles.Top;
            showButton.ImeMode = ImeMode.NoControl;
            showButton.Location = new Point(50, 67);
            showButton.Name = "showButton";
            showButton.Size = new Size(75, 25);
            showButton.TabIndex = 6;
            showButton.Text = "&Show";
            showButton.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // CursorForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(359, 97);
            ControlBox = false;
            Controls.Add(showButton);
            Controls.Add(backButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = true;
            Name = "CursorForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Cursors";
            ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// This class is used to enable a picture box to have gradient colors
    /// </summary>
    class GradientPictureBox : PictureBox
    {
        /// <summary>
        /// Constructor the gradient picture box class.
        /// </summary>
        public GradientPictureBox() { }

        /// <summary>
        /// Property to allow setting and getting of the main color.
        /// </summary>
        public Color MainColor
        {
            get;
            set;
        }

        /// <summary>
        /// Property to allow setting and getting of the gradient color.
        /// </summary>
        public Color GradientColor
        {
            get;
            set;
        }

        /// <summary>
        /// This method forces the control to be painted properly
        /// </summary>
        /// <param name="pe">Arguments associated with the paint event.</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            Brush brush;

            // Equal colours use a solid fill. Otherwise the fill is a diagonal gradient over the
            // whole client area, drawn on top of the base paint.
            if (GradientColor == MainColor)
            {
                brush = new SolidBrush(MainColor);
            }
            else
            {
                System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(new Point(0, 0), new Size(Width, Height));

                brush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, MainColor, GradientColor, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            }

            pe.Graphics.FillRectangle(brush, new System.Drawing.Rectangle(new Point(0, 0), new Size(Width, Height)));
        }
    }

    /// <summary>
    /// This class is used to enable a horizontal scroll bar to be percentage based.
    /// </summary>
    class PercentageHScrollBar : HScrollBar
    {
        /// <summary>
        /// Enumeration used to hold the change type
        /// </summary>
        public enum Type
        {
            Increment = 0x00,
            Decrement = 0x01,
            None = 0x02
        }

        /// <summary>
        /// Double to keep track of the full scale value
        /// </summary>
        private double fullScaleValue = 0;

        /// <summary>
        /// Integer to keep track of the actual maximum value
        /// </summary>
        private int actualMaximum = 0;

        /// <summary>
        /// Integer to keep track of the previous value
        /// </summary>
        private int previousValue = 0;

        /// <summary>
        /// Change type type representing the type of change made to the scroll bar value
        /// </summary>
        private Type actionType;

        /// <summary>
        /// Constructor for the percentage scroll bar class.
        /// </summary>
        public PercentageHScrollBar() { }

        /// <summary>
        /// Property to allow setting and getting of the full scale value.
        /// </summary>
        public double FullScaleValue
        {
            set { fullScaleValue = value; }
            get { return fullScaleValue; }
        }

        /// <summary>
        /// Property to allow setting and getting of the current value.
        /// </summary>
        public double CurrentValue
        {
            set
            {
                if (fullScaleValue != 0)
                {
                    // This maps a full-scale value onto scroll units, truncating toward zero. For
                    // example, 1.0 of 2.0 with actualMaximum 632 gives 316. When fullScaleValue is
                    // 0 the setter does nothing at all.
                    int newValue = (int)(actualMaximum * (value / fullScaleValue));

                    if (newValue < Minimum)
                    {
                        Value = Minimum;
                    }
                    else if (newValue > Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = newValue;
                    }

                    // Setting previousValue here makes the next CurrentValue read return 0, so a
                    // programmatic set is never reported as movement.
                    previousValue = Value;
                }
            }
            get
            {
                double value = 0.0;
                
                // Reading this property is not side-effect free: it sets ActionType and resets
                // previousValue to the current Value, so a second read returns 0 with ActionType
                // None. Read it once per scroll event and read ActionType only after it.
                if (Value <= actualMaximum)
                {
                    if (previousValue > Value)
                    {
                        // The delta is converted from scroll units to full-scale units. For
                        // example, with FullScaleValue 2.0 seconds and actualMaximum 632, moving
                        // the thumb back 50 units gives 50 * 2.0 / 632 ≈ 0.158 seconds and sets
                        // ActionType to Decrement.
                        value = (previousValue - Value) * (fullScaleValue / actualMaximum);
                        actionType = Type.Decrement;
                    }
                    else if (previousValue < Value)
                    {
                        value = (Value - previousValue) * (fullScaleValue / actualMaximum);
                        actionType = Type.Increment;
                    }
                    else
                    {
                        actionType = Type.None;
                    }
                }
                else
                {
                    // A Value above actualMaximum is clamped back to actualMaximum and returns 0.
                    // ActionType keeps whatever value it had from the previous read.
                    Value = actualMaximum;
                }

                previousValue = Value;

                return value;
            }
        }

        /// <summary>
        /// Property to allow getting of the action type.
        /// </summary>
        public Type ActionType
        {
            get { return actionType; }
        }

        /// <summary>
        /// Property to allow setting and getting of the actual maximum value.
        /// </summary>
        public int ActualMaximum
        {
            set { actualMaximum = value; }
            get { return actualMaximum; }
        }

        /// <summary>
        /// Method to allow getting of the increment value.
        /// </summary>
        /// <returns>Double representing the increment value</returns>
        public double IncrementValue()
        {
            double incrementValue = 0.0;

            if (Maximum != 0)
            {
                // This is the full-scale amount per scroll unit and divides by Maximum, not
                // actualMaximum. A Maximum of 0 returns 0 instead of dividing by zero.
                incrementValue = fullScaleValue / Maximum;
            }

            return incrementValue;
        }
    }

    /// <summary>
    /// This class is used to enable a vertical scroll bar to be percentage based.
    /// </summary>
    class PercentageVScrollBar : VScrollBar
    {
        /// <summary>
        /// Enumeration used to hold the change type
        /// </summary>
        public enum Type
        {
            Increment = 0x00,
            Decrement = 0x01,
            None = 0x02
        }

        /// <summary>
        /// Double to keep track of the full scale value
        /// </summary>
        private double fullScaleValue = 0;

        /// <summary>
        /// Integer to keep track of the actual maximum value
        /// </summary>
        private int actualMaximum = 0;

        /// <summary>
        /// Integer to keep track of the previous value
        /// </summary>
        private int previousValue = 0;

        /// <summary>
        /// Change type type representing the type of change made to the scroll bar value
        /// </summary>
        private Type actionType;

        /// <summary>
        /// Constructor for the percentage scroll bar class.
        /// </summary>
        public PercentageVScrollBar() { }

        /// <summary>
        /// Property to allow setting and getting of the full scale value.
        /// </summary>
        public double FullScaleValue
        {
            set { fullScaleValue = value; }
            get { return fullScaleValue; }
        }

        /// <summary>
        /// Property to allow setting and getting of the current value.
        /// </summary>
        public double CurrentValue
        {
            set
            {
                if (fullScaleValue != 0)
                {
                    // The vertical bar is inverted, so the top of the bar is full scale. For
                    // example, 1.5 of 2.0 with actualMaximum 400 gives 400 - 300 = 100.
                    int newValue = actualMaximum - (int)(actualMaximum * (value / fullScaleValue));

                    if (newValue < Minimum)
                    {
                        Value = Minimum;
                    }
                    else if (newValue > Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = newValue;
                    }

                    previousValue = Value;
                }
            }
            get
            {
                double value = 0.0;

                if (Value <= actualMaximum)
                {
                    // Unlike the horizontal bar, this returns the absolute position rather than
                    // the change since the last read. Moving the thumb up (a lower Value) counts
                    // as Increment.
                    value = (actualMaximum - Value) * (fullScaleValue / actualMaximum);

                    if (previousValue > Value)
                    {
                        actionType = Type.Increment;
                    }
                    else if (previousValue < Value)
                    {
                        actionType = Type.Decrement;
                    }
                    else
                    {
                        actionType = Type.None;
                    }
                }
                else
                {
                    Value = actualMaximum;
                }

                previousValue = Value;

                return value;
            }
        }

        /// <summary>
        /// Property to allow getting of the action type
        /// </summary>
        public Type ActionType
        {
            get { return actionType; }
        }

        /// <summary>
        /// Property to allow setting and getting of the actual maximum value.
        /// </summary>
        public int ActualMaximum
        {
            set { actualMaximum = value; }
            get { return actualMaximum; }
        }

        /// <summary>
        /// Method to allow getting of the increment value.
        /// </summary>
        /// <returns>Double representing the increment value</returns>
        public double IncrementValue()
        {
            double incrementValue = 0.0;

            if (Maximum != 0)
            {
                // This is the full-scale amount per scroll unit. A Maximum of 0 returns 0 instead
                // of dividing by zero.
                incrementValue = fullScaleValue / Maximum;
            }

            return incrementValue;
        }
    }

    /// <summary>
    /// This class represents a selected button.
    /// </summary>
    public class SelectedButton : Button
    {
        /// <summary>
        /// Boolean to keep track of the button is selected or not
        /// </summary>
        private bool selected = false;

        /// <summary>
        /// Constructor for the Selected Button class.
        /// </summary>
        public SelectedButton()
        {
            UnselectedBackColor = SystemColors.Control;
            UnselectedForeColor = SystemColors.ControlText;
            SelectedBackColor = SystemColors.ControlText;
            SelectedForeColor = SystemColors.Control;

            UnselectedUseVisualStyleBackColor = false;
            SelectedUseVisualStyleBackColor = false;

            selected = false;

            SetColors();
        }

        /// <summary>
        /// Property to allow setting and getting of the selected state of the button.
        /// </summary>
        public bool Selected
        {
            set
            {
                selected = value;

                SetColors();
            }
        }

        /// <summary>
        /// Property to allow setting and getting of the modifiable state of the button.
        /// </summary>
        public bool Modifiable
        {
            set 
            { 
                Enabled = value;
 
                SetColors();
            }
        }

        /// <summary>
        /// Method to allow resetting of the button.
        /// </summary>
        public void Reset()
        {
            selected = false;

            SetColors();
        }

        public Color UnselectedBackColor
        {
            get;
            set;
        }

        public Color UnselectedForeColor
        {
            get;
            set;
        }    

        public bool UnselectedUseVisualStyleBackColor
        {
            get;
            set;
        }

        public Color SelectedBackColor
        {
            get;
            set;
        }

        public Color SelectedForeColor
        {
            get;
            set;
        }

        public bool SelectedUseVisualStyleBackColor
        {
            get;
            set;
        }

        /// <summary>
        /// Method to set the colors to their proper state.
        /// </summary>
        protected void SetColors()
        {
            if (Enabled)
            {
                if (selected)
                {
                    ForeColor = SelectedForeColor;
                    BackColor = SelectedBackColor;
                    UseVisualStyleBackColor = SelectedUseVisualStyleBackColor;
                }
                else
                {
                    ForeColor = UnselectedForeColor;
                    BackColor = UnselectedBackColor;
                    UseVisualStyleBackColor = UnselectedUseVisualStyleBackColor;
                }
            }
            else
            {
                // When disabled, the same colours are used as when enabled, so Modifiable changes
                // only Enabled, not the look.
                if (selected)
                {
                    ForeColor = SelectedForeColor;
                    BackColor = SelectedBackColor;
                    UseVisualStyleBackColor = SelectedUseVisualStyleBackColor;
                }
                else
                {
                    ForeColor = UnselectedForeColor;
                    BackColor = UnselectedBackColor;
                    UseVisualStyleBackColor = UnselectedUseVisualStyleBackColor;
                }
            }
        }
    }
}
