namespace Dortatro.Scope.Presentation
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using Dortatro.Scope.Business.Interfaces;
    using Dortatro.Scope.Common.Library;
    using static Dortatro.Scope.Common.Library.Ignition;

    /// <summary>
    /// Selecting the firing order, used when the Cylinder Macro is selected
    /// </summary>
    public class FiringOrderForm : Form
    {
        #region Class Level Constants

        /// <summary>
        /// Max number of buttons per column
        /// </summary>
        private const int MaxButtonsPerColumn = 8;
    
        /// <summary>
        /// Button spacing on the vertical access
        /// </summary>
        private const int ButtonVerticalSpacing = 29;
    
        /// <summary>
        /// Button spacing on the horizontal access
        /// </summary>
        private const int ButtonHorizontalSpacing = 15;
    
        /// <summary>
        /// X cordinate for the button start
        /// </summary>
        private const int ButtonStartLocationX = 10;
    
        /// <summary>
        /// Y cordinate for the button start
        /// </summary>
        private const int ButtonStartLocationY = 19;
    
        /// <summary>
        /// Offset in pixels that we will allow for the mouse to move after the user had pressed the mouse button without it being considered a drag
        /// </summary>
        private const int AllowedPointOffset = 3;
    
        /// <summary>
        /// Starting Tax Index for our buttons
        /// </summary>
        private const int StartingTaxIndex = 2;

        #endregion Class Level Constants

        #region Class Level Variables

        /// <summary>
        /// Flag to indicate if the form is been closing
        /// </summary>
        private bool formClosing = false;    
    
        /// <summary>
        /// The currently selected firing order
        /// </summary>
        private string selected = string.Empty;
    
        /// <summary>
        /// The Scope scopeSettings 
        /// </summary>
        private ScopeSettings scopeSettings;

        /// <summary>
        /// Flag indicating if the form has been disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Gets or sets the business settings commands.
        /// </summary>
        /// <value>
        /// The settings commands.
        /// </value>
        private IScopeBusinessSettingsCommands settingsCommands;

        /// <summary>
        /// Flag to indicate if draggin is enable
        /// </summary>
        private bool dragging = false;

        /// <summary>
        /// Last clicked point 
        /// </summary>
        private Point pointClicked;

        /// <summary>
        /// Flag indicating if we should display exit with back
        /// </summary>
        private bool showExit;

        /// <summary>
        /// Flag indicating if the form is already loaded
        /// </summary>
        private bool formLoaded = false;

        /// <summary>
        /// RPM Factor for for Form Title Text
        /// </summary>
        private string rpmFactorFormTitle = string.Empty;

        /// <summary>
        /// Firing Order for for Form Title Text
        /// </summary>
        private string firingOrderFormTitle = string.Empty;

        /// <summary>
        /// Components container
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Group holding the firing order buttons
        /// </summary>
        private System.Windows.Forms.GroupBox firingGroup;

        /// <summary>
        /// Back button
        /// </summary>
        private System.Windows.Forms.Button backButton;

        /// <summary>
        /// Tool tip for the buttons
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip;

        /// <summary>
        /// Exit button
        /// </summary>
        private System.Windows.Forms.Button exitButton;

        #endregion Class Level Variables

        #region Constuctor, Loading and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="FiringOrderForm"/> class.
        /// </summary>
        /// <param name="showExit"> Flag that indicates if we should display an back or a back and a exit buttons.</param>
        public FiringOrderForm(bool showExit)
        {
            // Set the showExit, in orther for us to know where to locate the buttons
            this.showExit = showExit;
         
            // Show the wait cursor
            this.Cursor = Cursors.WaitCursor;

            // InitializeComponent
            this.InitializeComponent();

            // Set Localized Text
            SetLocalizedText();

            ////// Set the form icon
            this.Icon = Dortatro.Scope.Presentation.Properties.Resources.TitleBar_ChannelSetupIcon;

            // Attach to the form event handler
            this.Load += new System.EventHandler(this.OnFormLoad);

            // Attach to the form event handler
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnFormMouseDown);

            // Attach to the form event handler
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnFormMouseUp);

            // Attach to the form event handler
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnFormMouseMove);

            // Attach to the form event handler
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);

            // Attach to the form event handler
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnFormLayout);

            // Indicate you want to recieve the back click event
            backButton.Click += new System.EventHandler(ButtonClickHandler);

            // Indicate you want to recieve the exit click event
            exitButton.Click += new System.EventHandler(ButtonClickHandler);
        }

        #endregion Constuctor, Loading and Initialization

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="FiringOrderForm"/> is disposed.
        /// </summary>
        /// <value>   <c>true</c> if disposed; otherwise, <c>false</c>. </value>
        public bool Disposed
        {
            // This becomes true only after Dispose has run, whether or not disposing was true.
            get { return this.disposed; }
        }

        /// <summary>
        /// Gets or sets the business settings commands.
        /// </summary>
        /// <value>
        /// The settings commands.
        /// </value>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            // SettingsCommands must be assigned before the user clicks an order button, because
            // the click handler calls it without a null check.
            private get { return this.settingsCommands; }
            // This can be replaced at any time. Only the clicks that follow use the new value.
            set { this.settingsCommands = value; }
        }            

        /// <summary>
        /// Sets the scopeSettings.
        /// </summary>
        /// <value>The scopeSettings.</value>
        /// <remarks>Settings of the Diag we are presently working on.</remarks>
        public ScopeSettings ScopeSettings
        {
            // The property has only a setter. The stored reference is then read by the click
            // handler for RPM factor conversions.
            set
            {
                // The reference is stored even when it is null. In that case the grid is not
                // built.
                scopeSettings = value;

                // The button grid is built only once. After formLoaded is set, later assignments
                // just store the settings and skip both the rebuild and the reselection. This
                // means ColorSettings has to be assigned before the first non-null ScopeSettings,
                // or the buttons and the form keep their default colors.
                if (scopeSettings != null && !formLoaded)
                {
                    // Initialize the local value for the name of the frame and for the string array that will provide the text for the buttons.
                    string name = null;
                    // For the "Other" ignition type the texts come from the RPM factor list, and
                    // for every other type from the firing order list. The matching name prefix
                    // decides which settings command a click calls.
                    string[] ignitionTypes = null;

                    // Based on the type of ignition in scopeSettings.Ignition we will are going to used the appropriete test for the buttons
                    if (scopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.Other)
                    {
                        // Set the name
                        name = "factor";

                        // Get the ignition types acording to the ignition type
                        ignitionTypes = scopeSettings.Ignition.GetRPMFactorTexts();
                    }
                    else
                    {
                        // Set the name
                        name = "firing";

                        // Get the ignition types acording to the ignition type
                        ignitionTypes = scopeSettings.Ignition.GetFiringOrderTexts();
                    }

                    // If the form is not loaded
                    if (!formLoaded)
                    {
                        // Setup the form
                        this.SetupForm(ignitionTypes, name);

                        // Setting form colors
                        SetFormColors();

                        // This is set only after SetupForm has run, so assigning the settings a
                        // second time cannot add a second set of buttons to firingGroup.
                        formLoaded = true;
                    }

                    // If the ignition type is other
                    if (scopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.Other)
                    {
                        // Get the rpm factor text
                        string rpmFactorString = scopeSettings.Ignition.GetRPMFactorText(scopeSettings.Ignition.RPMFactor);

                        // Go through all the text in the rpm factor
                        foreach (string ignitionType in ignitionTypes)
                        {
                            // If the ignition type is the same as the rpmfactor text
                            if (ignitionType == rpmFactorString)
                            {
                                // Display the selected order
                                this.DisplaySelectedOrder(ignitionType);

                                // Exit the method
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Go through all ignition types in ignition configuration
                        foreach (string ignitionType in ignitionTypes)
                        {
                            // If the ignition type is the same as the  scopeSettings.Ignition.FiringOrder
                            if (ignitionType == scopeSettings.Ignition.FiringOrder)
                            {
                                // Display the selected order
                                this.DisplaySelectedOrder(ignitionType);

                                // Exit the method
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color settings.
        /// </summary>
        /// <value>The color settings.</value>
        public ColorSettings ColorSettings { get; set; }

        #endregion Class Override Properties

        #region Public and Protected Methodes

        /// <summary>
        /// Displays the selected order.
        /// </summary>
        /// <param name="selectedOrder">The selected order.</param>
        protected void DisplaySelectedOrder(string selectedOrder)
        {
            // Go though all of the controlls in the firingGroup control
            foreach (Control ctrl in firingGroup.Controls)
            {
                // If the control is a SelcetedButton, it is not null and its tag is equal to the selectedOrder
                if (ctrl is SelectedButton && ((SelectedButton)ctrl).Tag != null && ((SelectedButton)ctrl).Tag.ToString() == selectedOrder)
                {
                    // Mark the control as selected
                    this.ResetSelectedButtons();
                    ((SelectedButton)ctrl).Selected = true;

                    // Set the selecte to the selected order
                    this.selected = ((SelectedButton)ctrl).Text;

                    //// Exit the methode
                    break;
                }
            }
        }
        /// <summary>
        /// Reset all selected buttons state to non selected 
        /// </summary>
        private void ResetSelectedButtons()
        {
            // Go though all of the controlls in the firingGroup control
            foreach (Control ctrl in firingGroup.Controls)
            {
                // If the control is a SelcetedButton
                if (ctrl is SelectedButton)
                {
                    // Mark the control as not selected
                    ((SelectedButton)ctrl).Selected = false;
                }
            }
        }

        /// <summary>
        /// Sets the localized text.
        /// </summary>
        private void SetLocalizedText()
        {
            // Local text for Form Title
            this.rpmFactorFormTitle = Dortatro.Scope.Presentation.Properties.Resources.SetupForm_RpmFactorGroupText;
            // This runs after InitializeComponent and overrides the designer titles with the
            // localized ones. SetupForm later picks one of them by name.
            this.firingOrderFormTitle = Dortatro.Scope.Presentation.Properties.Resources.SetupForm_FiringOrderGroupText;

            // Localized Text for buttons
            this.backButton.Text = Dortatro.Scope.Presentation.Properties.Resources.FiringOrderForm_BackButtonText;
            // The localized captions replace the designer defaults "Back" and "Exit".
            this.exitButton.Text = Dortatro.Scope.Presentation.Properties.Resources.FiringOrderForm_ExitButtonText;
        
            // Localized Text for buttons ToolTip
            this.toolTip.SetToolTip(this.backButton, Dortatro.Scope.Presentation.Properties.Resources.FiringOrderForm_BackButtonToolTip);
            // The tooltips are replaced the same way, after the designer has set its defaults.
            this.toolTip.SetToolTip(this.exitButton, Dortatro.Scope.Presentation.Properties.Resources.FiringOrderForm_ExitButtonToolTip);
        }

        /// <summary>
        /// Setups the form.
        /// </summary>
        /// <param name="firingOrders">The firing orders.</param>
        /// <param name="name">The name.</param>
        protected void SetupForm(string[] firingOrders, string name)
        {
            // Set the form text.
            this.Text = name == "firing" ? this.firingOrderFormTitle : this.rpmFactorFormTitle;

            // The button we are going to use to create the buttons dinamically
            SelectedButton button = null;

            // First X Cordenate to start creating the buttons
            int firstXCordenate = ButtonStartLocationX;

            // First Y Cordenate to start creating the buttons
            int firstYCordenate = ButtonStartLocationY;

            // Local variable to set the amount of buttons in a column
            int buttonsInAColumn = 0;

            // The number of colomn
            int columnCount = 1;

            // Tax index of the buttons
            int taxIndexTax = StartingTaxIndex;

            // One font instance is shared by all the generated buttons.
            Font defaultFont = CommonFont.GetDefaultFont();

            // Go through all firingOrders
            for (int index = 0; index < firingOrders.Length; index++)
            {
                // Instantiate a SelectedButton
                button = new SelectedButton();

                // AutoSize the button
                button.AutoSize = true;

                // Set the default font
                button.Font = defaultFont;

                // Set the location of the button
                button.Location = new Point(firstXCordenate, firstYCordenate);

                // Set the button tab stop
                button.TabStop = true;

                // Set the tab index
                button.TabIndex = taxIndexTax++;

                // Set the button name
                button.Name = name + firingOrders[index];

                // Set the text
                button.Text = firingOrders[index];

                // Set Tag with the firingOrders[index] in order to use it to be compared to IgnitionConfiguration FiringOrder property.
                button.Tag = firingOrders[index];

                // Set the selected back color
                if (ColorSettings != null)
                {
                    // The colors are copied onto each button only when ColorSettings was provided
                    // before the grid was built.
                    button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                    button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                    button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;
                    button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                    button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                    button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                    // Buttons start unselected. The matching button is marked by
                    // DisplaySelectedOrder after the build.
                    button.Selected = false;
                }
            
                // Add the button to the control
                this.firingGroup.Controls.Add(button);

                // Get the buttons click event
                button.Click += new System.EventHandler(ButtonClickHandler);

                // Increment by one
                buttonsInAColumn++;

                // Check if we have to collon
                if (buttonsInAColumn == MaxButtonsPerColumn)
                {
                    // Once a column holds MaxButtonsPerColumn buttons, the next button starts
                    // again at the top. With 12 orders, buttons 1 to 8 form column one and buttons
                    // 9 to 12 form column two, so columnCount ends at 2.
                    firstYCordenate = ButtonStartLocationY;

                    // The next column starts only ButtonHorizontalSpacing to the right. Buttons
                    // are still autosizing at this point, so the final columns are spread out
                    // further down, once the common width is known.
                    firstXCordenate += ButtonHorizontalSpacing;

                    // The counter restarts for the new column.
                    buttonsInAColumn = 0;

                    // This counts a column that may end up empty. The check after the loop
                    // corrects that.
                    ++columnCount;
                }
                else
                {
                    // A button in the same column sits ButtonVerticalSpacing pixels below the
                    // previous one.
                    firstYCordenate += ButtonVerticalSpacing;
                }
            }

            // When the count is an exact multiple of eight, the last wrap opened a column with no
            // buttons. With 8 orders, columnCount reaches 2 here and drops back to 1.
            if (buttonsInAColumn == 0)
            {
                --columnCount;
            }

            // Go through all controls
            int controlWidth = 0;
            // The widest autosized button is measured before AutoSize is switched off, so every
            // button can then be given that same width.
            foreach (Control control in this.firingGroup.Controls)
            {
                // Get biggers width
                if (control.Width > controlWidth)
                {
                    // This ends up as the width of the widest button, for example 60 if the
                    // buttons measured 48, 60 and 52.
                    controlWidth = control.Width;
                }

                // Make all the controls autosize to false
                control.AutoSize = false;
            }

            // Get the potential forms width
            int potentialWidth = (2 * (this.firingGroup.Left + ButtonStartLocationX)) + (columnCount * controlWidth) + ((columnCount - 1) * ButtonHorizontalSpacing);

            // Check if we have to add ButtonStartLocationX
            if ((columnCount % 2) != 0)
            {
                // When the number of columns is odd, one more start margin is added to the width.
                potentialWidth += ButtonStartLocationX;
            }
            
            // Get the back/exit button width
            int backExitWidth;

            // Check if we have to shwo the exit
            if (showExit)
            {
                // With two buttons there are three gaps of firingGroup.Left: one on each side and
                // one between the buttons.
                backExitWidth = (3 * this.firingGroup.Left) + this.backButton.Width + this.exitButton.Width;
            }
            else
            {
                // The form is later sized to the wider of the grid and this button row, so the
                // bottom buttons always fit. The next steps read Controls[0], so firingOrders must
                // not be empty.
                backExitWidth = (2 * this.firingGroup.Left) + this.backButton.Width;
            }            

            // Get the control we are work with
            int controlHeight = this.firingGroup.Controls[0].Height;

            // We are going to use 8 or less than 8 to calculate the height of the base form
            int maxButtonInColumn = Math.Min(MaxButtonsPerColumn, this.firingGroup.Controls.Count);

            // Get the potential form height
            int potentialHeight = this.firingGroup.Top + ButtonStartLocationY + (maxButtonInColumn * ButtonVerticalSpacing) + (this.Height - this.firingGroup.Bottom);

            // Set the size of the form
            this.Size = new Size(Math.Max(potentialWidth, backExitWidth), potentialHeight);

            // Go though all of the controlls in the firingGroup control
            foreach (Control ctrl in this.firingGroup.Controls)
            {
                // set the width of the control
                ctrl.Width = controlWidth;

                // Check if we have only one column
                if (columnCount == 1)
                {
                    // A single column is centred inside the group box, based on the common button
                    // width.
                    ctrl.Left = this.firingGroup.Width / 2 - ctrl.Width / 2;
                }
                else
                {
                    // If the controls location x cordenate is greater than the firstXCordenate
                    if (ctrl.Location.X > ButtonStartLocationX)
                    {
                        // Buttons not in the first column are moved one button width plus the
                        // spacing to the right of the group's inner start.
                        ctrl.Left = ctrl.Width + ButtonHorizontalSpacing;
                    }
                }
            }

            // Check if showing back and exit
            if (this.showExit)
            {
                // Set the back button left to the zero
                this.backButton.Left = (this.Width / 2) - 7 - this.backButton.Width;

                // Set the exit left
                this.exitButton.Left = (this.Width / 2) + 7;
            }
            else
            {
                // Set the back button left
                this.backButton.Left = (this.Width / 2) - (this.backButton.Width / 2);

                // Make the exit button not visible
                this.exitButton.Visible = false;
            }

            // No item selected 
            this.selected = string.Empty;
        }
        #endregion Public and Protected Methodes

        #region Class Methodes

        /// <summary>
        /// Set the form colors for controlls
        /// </summary>
        private void SetFormColors()
        {
            // Check if the colors settings is defined
            if (ColorSettings != null)
            {
                // Set the forms back color
                this.BackColor = ColorSettings.FormBackColor;

                // Set the forms fore color
                this.ForeColor = ColorSettings.FormForeColor;

                // Set the forms button back color
                this.backButton.BackColor = ColorSettings.FormButtonBackColor;

                // Set the forms button fore color
                this.backButton.ForeColor = ColorSettings.FormButtonForeColor;

                // The back button takes its visual style flag from the not-selected button
                // settings.
                this.backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                // Set the forms button back color
                this.exitButton.BackColor = ColorSettings.FormButtonBackColor;

                // Set the forms button fore color
                this.exitButton.ForeColor = ColorSettings.FormButtonForeColor;

                // The exit button uses the same not-selected visual style flag, so both bottom
                // buttons look alike.
                this.exitButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                // Set the tool tip back color
                this.toolTip.BackColor = ColorSettings.FormBackColor;

                // Set the tool tip fore color
                this.toolTip.ForeColor = ColorSettings.FormForeColor;
            }
        }

        /// <summary>
        /// Releases resources.  If disposing is true, managed resources are also released as well as unmanaged resources.
        /// </summary>
        /// <param name="disposing">   True to release managed resources, false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            // Check if we are really going to dispose 
            if (disposing && (this.components != null))
            {
                // Dispose of all components
                this.components.Dispose();

                // Unnotify form load event
                this.Load -= new EventHandler(this.OnFormLoad);

                // Unnotify form closing event
                this.FormClosing -= new FormClosingEventHandler(this.OnFormClosing);

                // Unnotify form layout event
                this.Layout -= new LayoutEventHandler(this.OnFormLayout);

                // Unnotify mouse down event
                this.MouseDown -= new MouseEventHandler(this.OnFormMouseDown);

                // Unnotify mouse up event
                this.MouseUp -= new MouseEventHandler(this.OnFormMouseUp);

                // Unnotify mouse move event
                this.MouseMove -= new MouseEventHandler(this.OnFormMouseMove);

                // Unnotify back button click event
                this.backButton.Click -= new EventHandler(this.ButtonClickHandler);

                // Unnotify exit button click event
                this.exitButton.Click -= new System.EventHandler(this.ButtonClickHandler);

                // Do the buttons
                foreach (Control ctrl in this.firingGroup.Controls)
                {
                    // If the control is a SelcetedButton
                    if (ctrl is SelectedButton)
                    {
                        // Unnotify button click event
                        ((SelectedButton)ctrl).Click -= new System.EventHandler(this.ButtonClickHandler);
                    }
                }
            }

            // Let base to do its work
            base.Dispose(disposing);

            // Set the flag so we know the form has been disposed
            this.disposed = true;
        }

        /// <summary>
        /// Initialize the component
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.firingGroup = new System.Windows.Forms.GroupBox();
            this.backButton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.exitButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // firingGroup
            this.firingGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.firingGroup.Location = new System.Drawing.Point(12, 6);
            this.firingGroup.Name = "firingGroup";
            this.firingGroup.Size = new System.Drawing.Size(170, 259);
            this.firingGroup.TabIndex = 1;
            this.firingGroup.TabStop = false;

            // backButton
            this.backButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(12, 282);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 25);
            this.backButton.TabIndex = 0;
            this.backButton.Text = "Back";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.backButton, "Closes the window");

            // exitButton
            this.exitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.exitButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.exitButton.Location = new System.Drawing.Point(93, 282);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(75, 25);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.exitButton, "Closes the window");

            // FiringOrderForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(194, 319);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.firingGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "FiringOrderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Firing Order";
            this.ResumeLayout(false);
        }

        #endregion Methodes

        #region Events handlers

        /// <summary>
        /// Buttons click event handler, back, exit and the firing order buttons
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void ButtonClickHandler(object sender, System.EventArgs e)
        {
            // Show the wait cursor
            this.Cursor = Cursors.WaitCursor;

            // Get the name of the clicked control to determine what should we do
            string buttonName = ((Button)sender).Name.Substring(0, 6);

            // The first six characters of the control name pick the action. "backButton" gives
            // "backBu", "exitButton" gives "exitBu", and the generated buttons are named "firing"
            // or "factor" plus their text, so they give "firing" or "factor". Every sender name
            // must be at least six characters long, or Substring throws before the switch runs.
            switch (buttonName)
            {
                // Back
                case "backBu":
                    // Set the dialog result
                    this.DialogResult = DialogResult.OK;

                    // Check if we are closing the form
                    if (!this.formClosing)
                    {
                        // Close the form
                        this.Close();
                    }
                    // Back closes with OK. The close is skipped when OnFormClosing is already
                    // running, so Close is not called again from inside the closing event.
                    break;

                // Exit
                case "exitBu":
                    // Set the dialog result
                    this.DialogResult = DialogResult.Cancel;

                    // Check if we are closing the form
                    if (!this.formClosing)
                    {
                        // Close the form
                        this.Close();
                    }

                    // Exit closes with Cancel and uses the same guard against closing twice.
                    break;

                // Firing order and RPM factor buttons share one branch. buttonName then decides
                // which settings command receives the choice.
                case "firing":
                case "factor":
                    // If the tag of the last selected is diferent than the one that was click
                    if (this.selected != ((SelectedButton)sender).Tag.ToString())
                    {
                        // Reset the selected buttons
                        this.ResetSelectedButtons();

                        // Grab the text of the selected button, the tag is equal to the one in IgnitionConfiguration FiringOrder 
                        this.selected = ((SelectedButton)sender).Text;
                        
                        // selected holds the button Text, while DisplaySelectedOrder matches on
                        // Tag. Both were set from the same string in SetupForm, so the clicked
                        // button is the one found and marked.
                        this.DisplaySelectedOrder(this.selected);                      
                       
                        // Check if the name of the button is firing
                        if (buttonName == "firing")
                        {
                            // Set the firing order
                            this.SettingsCommands.SetIgnitionFiringOrder(this.selected);
                        }
                        else
                        {
                            // Set the rpm factor
                            this.SettingsCommands.SetIgnitionRPMFactor(this.scopeSettings.Ignition.GetRPMFactor(this.selected));
                        }
                    }

                    // Clicking the button that is already selected changes nothing and sends no
                    // settings command.
                    break;

                // Any sender whose name prefix is not handled above throws. The cursor is restored
                // first so it does not stay as the wait cursor.
                default:
                    // Return the cursor to its previous state
                    this.Cursor = Cursors.Default;

                    // Throw exception
                    throw new Exception("Invalid Button Name");
            }

            // Return the cursor to its previous state
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called for loading. 
        /// Sets the font to be used on the screen.
        /// </summary>
        /// <param name="sender"> Sender object.</param>
        /// <param name="e"> Event args.</param>
        private void OnFormLoad(object sender, System.EventArgs e)
        {
            // Set the defaut font
            this.Font = CommonFont.GetDefaultFont();

            // Center the form on the screen
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

            // Return the cursor to its previous state
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Form is closing  
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Check if the dialog result is not OK or Cancel
            if (this.DialogResult != System.Windows.Forms.DialogResult.OK && this.DialogResult != System.Windows.Forms.DialogResult.Cancel)
            {
                // Set the form closing indicator
                this.formClosing = true;

                // Need to ensure that the dialog result is "OK"
                this.ButtonClickHandler(this.backButton, null);
            }

            // Get the form cneter location percentage relative to the screen bounds
            double formCenterLocationXPercent;
            // Both values are rounded to four decimals before they are stored.
            double formCenterLocationYPercent;

            // Calculate the center point
            Point centerPoint = this.Location;

            // The centre is stored as a percentage of the screen size so it can be restored on a
            // screen of another size. For example, X=800 and width 200 on a 1920 wide screen gives
            // (800+100)*100/1920 = 46.875.
            formCenterLocationXPercent = Math.Round((((centerPoint.X + (this.Width / 2f)) * 100f) / Screen.GetBounds(this).Width), 4);

            formCenterLocationYPercent = Math.Round((((this.Location.Y + (this.Height / 2f)) * 100f) / Screen.GetBounds(this).Height), 4);

            // The key "FiringOrderForm" must match the key read in OnFormLayout, or the saved
            // position is never restored.
            ScopeConfiguration.Instance.SetFormCenterLocationPercent("FiringOrderForm", formCenterLocationXPercent, formCenterLocationYPercent);
        }

        /// <summary>
        /// Form layout changed event handler.
        /// </summary>
        /// <param name="sender">Sender oject.</param>
        /// <param name="e">Event object.</param>
        private void OnFormLayout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            // New left and top values for us to change the location of the form
            int newLeft;
            // These default to the screen centre. They are replaced only when a saved centre
            // exists.
            int newTop;

            // Get the form user center location percentage relative to the screen bounds
            double formCenterLocationXPercent;
            // A negative value returned for either percentage means there is no stored position,
            // and the form stays centred.
            double formCenterLocationYPercent;

            // Screen bounds
            Rectangle screenBounds = Screen.GetBounds(this);

            // Set the newLeft and newRight
            newLeft = (screenBounds.Width / 2) - (this.Width / 2);
            // On a 1080 high screen with a 300 high form, newTop is 540 - 150 = 390. A saved Y of
            // 50 percent gives the same 390.
            newTop = (screenBounds.Height / 2) - (this.Height / 2);

            // Get the last form center point relative to the % of the screen bounds
            ScopeConfiguration.Instance.GetFormCenterLocationPercent("FiringOrderForm", out formCenterLocationXPercent, out formCenterLocationYPercent);

            // If there was a value for the last form user center point
            if ((formCenterLocationXPercent >= 0) && (formCenterLocationYPercent >= 0))
            {
                // Set the newLeft
                newLeft = (int)((formCenterLocationXPercent * Screen.GetBounds(this).Width / 100) - (this.Width / 2));

                // Set the newTop
                newTop = (int)((formCenterLocationYPercent * Screen.GetBounds(this).Height / 100) - (this.Height / 2));
            }

            // Render the form in the last user term location
            this.SetBounds(newLeft, newTop, this.Width, this.Height, System.Windows.Forms.BoundsSpecified.Location);
        }


        /// <summary>
        /// On form mouse down event
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event objecg</param>
        private void OnFormMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Set the cursor to a move 
            this.Cursor = Cursors.NoMove2D; 

            // Set the flag so we known we should drag with the mouse up/down
            this.dragging = true;

            // Set the point we clicked
            this.pointClicked = new Point(e.X, e.Y);
        }

        /// <summary>
        /// On form mouse up event
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event objecg</param>
        private void OnFormMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Set the flag so we known we should drag with the mouse up/down
            this.dragging = false;

            // Go back to a normal cursor
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// On form mouse move event
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event objecg</param>
        private void OnFormMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // If the drag was more than dX or dY and we are dragggin...
            if (((Math.Abs(e.X - this.pointClicked.X) >= FiringOrderForm.AllowedPointOffset) || (Math.Abs(e.Y - this.pointClicked.Y) >= FiringOrderForm.AllowedPointOffset)) && this.dragging)
            {
                // Get the point where the mouse was
                Point point = new Point(e.X, e.Y);

                // Bring the point to screen coordinates.
                point = this.PointToScreen(point);

                // Offset the point accordingly    
                point.Offset(-this.pointClicked.X, -this.pointClicked.Y);

                // Set the form location to where the user wants it
                this.Location = point;
            }
        }

        #endregion Events handlers
    }
 }
