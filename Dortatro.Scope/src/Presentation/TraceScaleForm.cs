/*
 * Shows one toggle button for each supported scale of a trace's probe, plus an auto button when
 * the probe offers one, and sends the clicked choice to SettingsCommands. Id, ColorSettings,
 * ShowTraceScaleSetupAs and NumberOfVerticalDivisions should be set before the first ScopeSettings
 * assignment, because that assignment runs SetupForm once to build, label, colour and size the
 * buttons. Later assignments only re-highlight the button that matches the current settings. A
 * click stores the button's Text and Tag, and SetScale uses the Tag as the scale name to look up
 * the probe scale. The form's centre is saved as a percent of the screen on closing and restored
 * on every layout pass, and the form can be dragged by its background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;
using CommonFont = Dortatro.Scope.Common.Library.CommonFont;

namespace Dortatro.Scope.Presentation {
	/// <summary>
	/// This form allows the setting of trace scales from the list of available
	/// scales.  It also provides an AUTO scale button.
	/// </summary>
	public class TraceScaleForm : Form {
		/// <summary>
		/// Buttons wrap into a new column after eight, so ten supported scales plus the auto button
		/// give eleven buttons in two columns of eight and three.
		/// </summary>
		private const Int32 MaxButtonsPerColumn = 8;
		private const Int32 ButtonVerticalSpacing = 29;
		private const Int32 ButtonHorizontalSpacing = 15;
		private const Int32 ButtonStartLocationX = 6;
		private const Int32 ButtonStartLocationY = 19;
		private const Int32 StartingTabIndex = 3;  // start at 3 since 'exit' button is 2
		private const Int32 AllowedPointOffset = 3;

		private Int32 numberOfVerticalDivisions = 10;
		private Boolean formClosing = false;
		private Boolean disposed = false;
		private Boolean formLoaded = false;
		private Boolean showExit = false;
		/// <summary>
		/// Holds the Text of the highlighted button so that a repeat click on it is ignored, while
		/// selectedTag holds its Tag, the scale name that SetScale looks up.
		/// </summary>
		private String selected = String.Empty;
		private String selectedTag = String.Empty;
		private ScopeSettings scopeSettings = null;
		private ShowUnits showTraceScaleSetupAs = ShowUnits.Units_Scope;
		/// <summary>
		/// Key into scopeSettings.Traces and the number shown in the title; SetupForm reads
		/// id.Value, so it must be set before the first ScopeSettings assignment.
		/// </summary>
		private TraceId id;
		private Boolean dragging = false;
		/// <summary>
		/// Mouse-down position in client coordinates, used as the grab offset while dragging.
		/// </summary>
		private Point pointClicked;

		#region | Constructors |

		/// <summary>
		/// showExit decides whether exitButton is shown and how the bottom buttons are centred in
		/// SetupForm; the wait cursor stays until OnFormLoad.
		/// </summary>
		public TraceScaleForm(Boolean showExit) {
			this.showExit = showExit;
			Cursor = Cursors.WaitCursor;
			InitializeComponent();

			SetLocalizedText();

			Icon = global::Dortatro.Scope.Presentation.Properties.Resources.TitleBar_ChannelSetupIcon;

			Load += OnFormLoad;
			MouseDown += OnFormMouseDown;
			MouseUp += OnFormMouseUp;
			MouseMove += OnFormMouseMove;
			FormClosing += OnFormClosing;
			Layout += OnFormLayout;

			backButton.Click += ButtonClickHandler;
			exitButton.Click += ButtonClickHandler;
		}

		#endregion

		#region | Handlers |

		private void ButtonClickHandler(Object sender, EventArgs e) {
			Cursor = Cursors.WaitCursor;

			// The first five characters of the control name pick the action: "backButton" gives
			// "backB", "exitButton" gives "exitB", and generated buttons named "scale" plus a
			// scale name, or "scaleAuto", give "scale".
			switch (((Button)sender).Name.Substring(0, 5)) {
				case "backB":
					DialogResult = DialogResult.OK;
					// formClosing is set when OnFormClosing routes here, so Close is not called
					// again from inside the closing event.
					if (!formClosing) {
						Close();
					}
					break;
				case "exitB":
					DialogResult = DialogResult.Cancel;
					if (!formClosing) {
						Close();
					}
					break;
				case "scale":
					// The comparison uses the button Text, so clicking the already highlighted
					// button sends nothing.
					if (selected != ((SelectedButton)sender).Text) {
						ResetSelectedButtons();
						selected = ((SelectedButton)sender).Text;
						selectedTag = ((SelectedButton)sender).Tag.ToString();

						// Only the auto button carries the Tag "AutoScale"; every other scale
						// button's Tag is its scale name.
						if (((SelectedButton)sender).Tag != null && ((SelectedButton)sender).Tag.ToString() == "AutoScale") {
							SetScale(true);
						} else {
							SetScale(false);
						}
					}
					break;
				default:
					throw new Exception("Invalid Button Name");
			}

			Cursor = Cursors.Default;
		}

		private void OnFormLoad(Object sender, EventArgs e) {
			Font = CommonFont.GetDefaultFont();
			StartPosition = FormStartPosition.CenterScreen;
			Cursor = Cursors.Default;
		}

		private void OnFormClosing(Object sender, FormClosingEventArgs e) {
			// Closing through the title-bar control leaves DialogResult unset, so it is handled
			// the same as Back and ends with OK.
			if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Cancel) {
				formClosing = true;
				ButtonClickHandler(backButton, null);
			}

			// The form centre is stored as a percent of the screen, rounded to four places:
			// Location.X 300, Width 400 and screen width 1920 give (300 + 200) * 100 / 1920 =
			// 26.0417.
			Double x = Math.Round((Double)((Location.X + Width / 2f) * 100f / Screen.GetBounds(this).Width), 4);
			Double y = Math.Round((Double)((Location.Y + Height / 2f) * 100f / Screen.GetBounds(this).Height), 4);
			ScopeConfiguration.Instance.SetFormCenterLocationPercent("TraceScaleForm", x, y);
		}

		private void OnFormLayout(Object sender, LayoutEventArgs e) {
			// Defaults to the screen centre; a stored percent is used only when both values are
			// non-negative, and it is applied again on every layout event.
			Int32 newLeft = Screen.GetBounds(this).Width / 2 - Width / 2;
			Int32 newTop = Screen.GetBounds(this).Height / 2 - Height / 2;

			Double x;
			Double y;
			ScopeConfiguration.Instance.GetFormCenterLocationPercent("TraceScaleForm", out x, out y);
			if (x >= 0.0 && y >= 0.0) {
				// Reverses the saved percent: 26.0417 * 1920 / 100 = 500, and 500 - 400 / 2 = 300,
				// which restores Location.X.
				newLeft = (Int32)(x * Screen.GetBounds(this).Width / 100.0 - Width / 2);
				newTop = (Int32)(y * Screen.GetBounds(this).Height / 100.0 - Height / 2);
			}

			SetBounds(newLeft, newTop, Width, Height, BoundsSpecified.Location);
		}

		private void OnFormMouseDown(Object sender, MouseEventArgs e) {
			Cursor = Cursors.NoMove2D;
			dragging = true;
			pointClicked = new Point(e.X, e.Y);
		}

		private void OnFormMouseUp(Object sender, MouseEventArgs e) {
			dragging = false;
			Cursor = Cursors.Default;
		}

		private void OnFormMouseMove(Object sender, MouseEventArgs e) {
			// A move is applied only when the pointer has left the click point by at least
			// AllowedPointOffset pixels on either axis. Small jitter therefore does not shift the
			// form.
			if ((Math.Abs(e.X - pointClicked.X) >= AllowedPointOffset) || (Math.Abs(e.Y - pointClicked.Y) >= AllowedPointOffset)) {
				if (dragging) {
					// Converting the pointer to screen coordinates and subtracting the grab offset
					// keeps the grabbed point under the cursor: a grab at (50, 20) with the
					// pointer at screen (850, 420) moves the form to (800, 400).
					Point pointMoveTo = this.PointToScreen(new Point(e.X, e.Y));
					pointMoveTo.Offset(-pointClicked.X, -pointClicked.Y);
					Location = pointMoveTo;
				}
			}
		}
		#endregion
		public Boolean Disposed {
			get { return disposed; }
		}
		public IScopeBusinessSettingsCommands SettingsCommands { get; set; }

		public ScopeSettings ScopeSettings {
			set {
				Cursor = Cursors.WaitCursor;

				scopeSettings = value;

				// formLoaded makes sure the buttons are built only once, so later assignments do
				// not add duplicate buttons.
				if (!formLoaded) {
					SetupForm();
					SetFormColors();
					formLoaded = true;
				}

				DisplayScaleSetting();
				Cursor = Cursors.Default;
			}
		}
		public ColorSettings ColorSettings { get; set; }

		/// <summary>
		/// Warns only when the selected trigger has a source and belongs to this form's trace.
		/// Absolute values are compared, so a level of -6 against a full scale of 5 shows the
		/// message.
		/// </summary>
		private void CheckIfTriggerOutOfRange() {
			Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
			if (trigger == null || trigger.Source.IsNone()) {
				return;
			}

			Trace triggerTrace = scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;
			if (triggerTrace == null || triggerTrace.Id.Value != id.Value) {
				return;
			}

			if (Math.Abs(trigger.Level.Value) > Math.Abs(triggerTrace.Scale.FullScaleValue)) {
				var scopeMessageBox = new ScopeMessageBox(){
					StartPosition = FormStartPosition.CenterScreen
				};
			    scopeMessageBox.Show(this, Resources.TriggerLevelOutOfRangeMsg, Text,
				                     MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		public TraceId Id {
			set {
				this.id = value;
				// SetupForm later overwrites this title with TraceScaleFormTitle.
				Text = Dortatro.Scope.Presentation.Properties.Resources.TraceScaleFormText.Replace("{0}", id.Value.ToString());
			}
		}

		public ShowUnits ShowTraceScaleSetupAs {
			set {
				showTraceScaleSetupAs = value;
				// Relabels existing buttons; before SetupForm has run, scaleGroup has no children
				// and nothing changes.
				ReformatScaleButtonNames();
			}
		}

		public Int32 NumberOfVerticalDivisions {
			set {
				numberOfVerticalDivisions = value;
				ReformatScaleButtonNames();
			}
		}

		#region | Support |

		/// <summary>
		/// Highlights the auto button when auto scale is on, otherwise the button whose Tag equals
		/// the trace's Scale.ToString(). If nothing matches, all buttons stay unhighlighted and
		/// selected keeps its earlier value.
		/// </summary>
		private void DisplayScaleSetting() {
			if (scopeSettings != null && scopeSettings.Traces != null && id != null) {
				ResetSelectedButtons();
				if (scopeSettings.Traces[id].Probe.Scales.IsAutoScaleSelected) {
					foreach (Control control in scaleGroup.Controls) {
						if (control is SelectedButton &&
							((SelectedButton) control).Tag != null &&
							((SelectedButton) control).Tag.ToString() == "AutoScale") {

							((SelectedButton) control).Selected = true;
							selected = ((SelectedButton) control).Text;
							selectedTag = (((SelectedButton) control).Tag).ToString();
							break;
						}
					}
				} else {
					foreach (Control control in scaleGroup.Controls) {
						if (control is SelectedButton &&
							((SelectedButton) control).Tag != null &&
							((SelectedButton) control).Tag.ToString() == scopeSettings.Traces[id].Scale.ToString()) {

							((SelectedButton) control).Selected = true;
							selected = ((SelectedButton) control).Text;
							selectedTag = (((SelectedButton) control).Tag).ToString();
							break;
						}
					}
				}
			}
		}

		protected void ReformatScaleButtonNames() {
			// This walks scaleGroup.Controls, since the scale buttons are added to scaleGroup. The
			// auto button keeps its own text.
			foreach (Control control in scaleGroup.Controls) {
				if (control.Name.Contains("scale") &&
					(control is SelectedButton) &&
					!"AutoScale".Equals(control.Tag)) {

					// Units_Scope shows the raw scale name; other modes show the per-division name
					// for numberOfVerticalDivisions. The Tag stays unchanged, so scale lookups
					// still work.
					if (showTraceScaleSetupAs == ShowUnits.Units_Scope) {
						control.Text = control.Tag.ToString();
					} else {
						TraceScale scale = scopeSettings.Traces[id].Probe.Scales[control.Tag.ToString()];
						control.Text = scale.NamePerDivision(numberOfVerticalDivisions);
					}
				}
			}
		}

		/// <summary>
		/// Clears only the highlight on each button; selected and selectedTag are left as they are.
		/// </summary>
		private void ResetSelectedButtons() {
			foreach (Control control in scaleGroup.Controls) {
				if (control is SelectedButton) {
					((SelectedButton) control).Selected = false;
				}
			}
		}

		private void SetLocalizedText() {
			backButton.Text = Resources.TraceScaleForm_BackButtonText;
			exitButton.Text = Resources.TraceScaleForm_ExitButtonText;

			toolTip.SetToolTip(backButton, Resources.TraceScaleForm_BackButtonToolTip);
			toolTip.SetToolTip(exitButton, Resources.TraceScaleForm_ExitButtonToolTip);
		}

		/// <summary>
		/// Does nothing while SettingsCommands is null. The trigger range check runs only after a
		/// fixed scale is set, not after auto.
		/// </summary>
		private void SetScale(Boolean autoScale) {
			if (SettingsCommands != null) {
				if (autoScale) {
					SettingsCommands.SetTraceAutoScale(scopeSettings.Traces[id].Id);
				} else {
					SettingsCommands.SetTraceScale(scopeSettings.Traces[id].Id, scopeSettings.Traces[id].Probe.Scales[selectedTag]);
					CheckIfTriggerOutOfRange();
				}
			}
		}

		private void SetupForm() {
			Boolean titleSet = false;
			// For LSPI, M4 or M5 hardware in digital-meter mode with a single trace whose probe is
			// ohms or diode, the title shows trace number 4 instead of id.
			if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
				scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
				scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5) {
				if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter && scopeSettings.Traces.Count == 1) {
					if (scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
						scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE) {
						Text = Resources.TraceScaleFormTitle.Replace("{0}", new TraceId(4).Value.ToString());
						titleSet = true;
					}
				}
			}
			if (!titleSet) {
				Text = Resources.TraceScaleFormTitle.Replace("{0}", id.Value.ToString());
			}

			SelectedButton button = null;
			Int32 start_x = ButtonStartLocationX;
			Int32 startY = ButtonStartLocationY;
			Int32 buttonNum = 0;
			// Counts columns; it starts at 1 and grows each time a column fills.
			Int32 maxTotalButtonsUsed = 1;
			Int32 tabIndex = StartingTabIndex;
			foreach (TraceScale tScale in scopeSettings.Traces[id].Probe.Scales) {
				if (tScale.IsSupported) {
					button = new SelectedButton();
					button.AutoSize = true;
					button.Location = new Point(start_x, startY);
					button.TabStop = true;
					button.TabIndex = tabIndex++;
					button.Name = "scale" + tScale.Name;
					if( ColorSettings != null) {
						button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
						button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
						button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;
						button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
						button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
						button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
						button.Selected = false;
					}
					if (showTraceScaleSetupAs == ShowUnits.Units_Scope) {
						button.Text = tScale.Name;
					} else {
						button.Text = tScale.NamePerDivision(numberOfVerticalDivisions);
					}
					button.Tag = tScale.Name;
					scaleGroup.Controls.Add(button);
					button.Click += ButtonClickHandler;
					buttonNum++;

					// These positions are provisional; the loop after sizing sets each Left again
					// once the widest button is known.
					if (buttonNum == MaxButtonsPerColumn) {
						startY = ButtonStartLocationY;
						start_x += ButtonHorizontalSpacing;
						buttonNum = 0;
						maxTotalButtonsUsed++;
					} else
						startY += ButtonVerticalSpacing;
				}
			}

			if (scopeSettings.Traces[id].Probe.Scales.HasAutoScale) {
				button = new SelectedButton();
				button.Name = "scaleAuto";
				button.Text = Resources.TraceScaleForm_AutoScale;
				button.Tag = "AutoScale";
				button.Location = new Point(start_x, startY);
				button.TabIndex = tabIndex++;
				scaleGroup.Controls.Add(button);
				button.Click += ButtonClickHandler;
				buttonNum++;

				if( ColorSettings != null) {
					button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
					button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
					button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;
					button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
					button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
					button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
					button.Selected = false;
				}

				if (buttonNum == MaxButtonsPerColumn) {
					startY = ButtonStartLocationY;
					start_x += ButtonHorizontalSpacing;
					buttonNum = 0;
					maxTotalButtonsUsed++;
				} else {
					startY += ButtonVerticalSpacing;
				}
			}

			// When the last column filled exactly, the increment opened an empty column, so it is
			// taken back: eight buttons leave the count at 2, which becomes 1.
			if (buttonNum == 0) {
				maxTotalButtonsUsed--;
			}

			Int32 maxWidth = 0;
			// Measures the widest auto-sized button, then turns AutoSize off so that every button
			// can be given that width.
			foreach (Control control in scaleGroup.Controls) {
				if (control.Width > maxWidth) {
					maxWidth = control.Width;
				}
				control.AutoSize = false;
			}

			// Adjust width of form so that max number of buttons each column fit on form
			Int32 minWantedFormWidth = 2 * (scaleGroup.Left + 6) + (maxTotalButtonsUsed * maxWidth) + (maxTotalButtonsUsed - 1) * ButtonHorizontalSpacing;
			if (maxTotalButtonsUsed % 2 != 0) {
				minWantedFormWidth += 6;
			}
			Int32 minCenteredFormWidth;
			if (showExit) {
				// With both 75-pixel bottom buttons, this gives 3 * 12 + 75 + 75 = 186, so the
				// form width is max(171, 186) = 186.
				minCenteredFormWidth = 3 * scaleGroup.Left + backButton.Width + exitButton.Width;
			} else {
				minCenteredFormWidth = 2 * scaleGroup.Left + backButton.Width;
			}

			Int32 numButtonsAlongHeight = Math.Min(MaxButtonsPerColumn, scaleGroup.Controls.Count);
			// Height covers the tallest column plus the space below the group box, which is
			// measured before the resize.
			Int32 minWantedFormHeight = scaleGroup.Top + ButtonStartLocationY + numButtonsAlongHeight * ButtonVerticalSpacing + (Height - scaleGroup.Bottom);
			Size = new Size(Math.Max(minWantedFormWidth, minCenteredFormWidth), minWantedFormHeight);

			Int32 countToReset = 1;
			Int32 currColumn = 1;
			// Columns advance every eight controls in Controls order, which matches the order the
			// buttons were added. A single column is centred in the group box.
			foreach (Control control in scaleGroup.Controls) {
				control.Width = maxWidth;
				if (maxTotalButtonsUsed == 1) {
					control.Left = scaleGroup.Width / 2 - control.Width / 2;
				} else {
					control.Left = ButtonStartLocationX + (currColumn - 1) * (maxWidth + ButtonHorizontalSpacing);
				}

				countToReset++;
				if (countToReset > MaxButtonsPerColumn) {
					currColumn++;
					countToReset = 1;
				}
			}

			if (showExit) {
				// Centres both buttons with a 14-pixel gap: Width 186 puts backButton at 93 - 82 =
				// 11 and exitButton at 100.
				backButton.Left = Width / 2 - (7 + backButton.Width);
				exitButton.Left = Width / 2 + 7;
			} else {
				backButton.Left = Width / 2 - backButton.Width / 2;
				exitButton.Visible = false;
			}

			// DisplayScaleSetting runs right after this in the ScopeSettings setter and sets
			// selected again when a button matches.
			selected = String.Empty;
		}

		private void SetFormColors() {
			// With no ColorSettings the designer colours remain.
			if (ColorSettings != null) {
				BackColor = ColorSettings.FormBackColor;
				ForeColor = ColorSettings.FormForeColor;
				backButton.BackColor = ColorSettings.FormButtonBackColor;
				backButton.ForeColor = ColorSettings.FormButtonForeColor;
				backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
				exitButton.BackColor = ColorSettings.FormButtonBackColor;
				exitButton.ForeColor = ColorSettings.FormButtonForeColor;
				exitButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
			}
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(Boolean disposing) {
			// Click handlers are detached only on the disposing path with components present, but
			// the disposed flag read by Disposed is set on every call.
			if (disposing && (components != null)) {
				components.Dispose();
				Load -= OnFormLoad;
				FormClosing -= OnFormClosing;
				Layout -= OnFormLayout;

				backButton.Click -= ButtonClickHandler;
				exitButton.Click -= ButtonClickHandler;

				foreach (Control control in scaleGroup.Controls) {
					if (control is SelectedButton) {
						((SelectedButton) control).Click -= ButtonClickHandler;
					}
				}
			}
			base.Dispose(disposing);
			disposed = true;
		}

		/// <summary>
		/// Texts, tooltips, title and start position set here are later replaced by
		/// SetLocalizedText, SetupForm and OnFormLayout.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.toolTip = new ToolTip(this.components);
			this.backButton = new System.Windows.Forms.Button();
			this.exitButton = new System.Windows.Forms.Button();
			this.scaleGroup = new System.Windows.Forms.GroupBox();
			this.SuspendLayout();
			// 
			// backButton
			// 
			this.backButton.Anchor = AnchorStyles.Bottom; 
			this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.backButton.Location = new System.Drawing.Point(12, 289);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(75, 25);
			this.backButton.TabIndex = 0;
			this.backButton.Text = "&Back";
			this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.backButton, "Closes the window");
			// 
			// exitButton
			// 
			this.exitButton.Anchor = AnchorStyles.Bottom; 
			this.exitButton.Location = new System.Drawing.Point(374, 289);
			this.exitButton.Name = "exitButton";
			this.exitButton.Size = new System.Drawing.Size(75, 25);
			this.exitButton.TabIndex = 2;
			this.exitButton.Text = "Exit";
			this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.exitButton, "Exits Window");
			// 
			// scaleGroup
			// 
			this.scaleGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.scaleGroup.Location = new System.Drawing.Point(12, 12);
			this.scaleGroup.Name = "scaleGroup";
			this.scaleGroup.Size = new System.Drawing.Size(437, 260);
			this.scaleGroup.TabIndex = 1;
			this.scaleGroup.TabStop = false;
			// 
			// TraceScaleForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(461, 326);
			this.Controls.Add(this.exitButton);
			this.Controls.Add(this.scaleGroup);
			this.Controls.Add(this.backButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ShowIcon = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ControlBox = true;
			this.Name = "TraceScaleForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Trace Scale X Setup";
			this.ResumeLayout(false);

		}

		private Button exitButton;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds only the generated scale buttons; the layout and reset loops treat every child as
		/// one of them.
		/// </summary>
		private GroupBox scaleGroup;
		private ToolTip toolTip;
		private Button backButton;
	}
}
