using System.Drawing;
using System.Windows.Forms;

namespace Dortatro.Scope.Presentation
{
    partial class ScopeControl
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.playbackToolStrip = new Dortatro.Scope.Presentation.PlaybackToolStrip();
            this.settingsToolStrip = new Dortatro.Scope.Presentation.SettingsToolStrip();
            this.viewToolStrip = new Dortatro.Scope.Presentation.ViewToolStrip();
            this.preferences = new Dortatro.Scope.Presentation.Preferences();
            this.commandToolStrip = new Dortatro.Scope.Presentation.CommandToolStrip();
            this.frameControl = new Dortatro.Scope.Presentation.FrameControl();
         toolStripFill = new System.Windows.Forms.ToolStrip();

            toolStripContainer.ContentPanel.SuspendLayout();
            toolStripContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer
            // 
            // 
            // toolStripContainer.ContentPanel
            // 
            toolStripContainer.ContentPanel.Size = new System.Drawing.Size(902, 520);
            toolStripContainer.Dock = System.Windows.Forms.DockStyle.None;
            toolStripContainer.Location = new System.Drawing.Point(0, 0);
            toolStripContainer.Name = "toolStripContainer";
            toolStripContainer.Size = new System.Drawing.Size(925, 545);
            toolStripContainer.TabIndex = 0;
            toolStripContainer.Text = "toolStripContainer";
            toolStripContainer.ContentPanel.BackColor = System.Drawing.Color.Black;
            //
            // commandToolStrip
            // 
            this.commandToolStrip.Dock = System.Windows.Forms.DockStyle.Left;
            this.commandToolStrip.Location = new System.Drawing.Point(450, 0);
            this.commandToolStrip.Name = "commandToolStrip";
            this.commandToolStrip.Size = new System.Drawing.Size(225, 25);
            this.commandToolStrip.TabIndex = 3;
            this.commandToolStrip.Text = "commandToolStrip";
            this.commandToolStrip.AutoSize = true;
            this.commandToolStrip.BackColor = Color.Black;
            //
            // preferences
            // 
            this.preferences.Dock = System.Windows.Forms.DockStyle.Left;
            this.preferences.Location = new System.Drawing.Point(0, 0);
            this.preferences.Name = "preferences";
            this.preferences.Size = new System.Drawing.Size(225, 25);
            this.preferences.TabIndex = 0;
            this.preferences.Text = "preferences";
            this.preferences.AutoSize = true;
            this.preferences.BackColor = Color.Black;
            this.preferences.Anchor = System.Windows.Forms.AnchorStyles.Left;
            // 
            // viewToolStrip
            // 
            this.viewToolStrip.Dock = System.Windows.Forms.DockStyle.Left;
            this.viewToolStrip.Location = new System.Drawing.Point(300, 0);
            this.viewToolStrip.Name = "viewToolStrip";
            this.viewToolStrip.Size = new System.Drawing.Size(225, 25);
            this.viewToolStrip.TabIndex = 2;
            this.viewToolStrip.Text = "viewToolStrip";
            this.viewToolStrip.AutoSize = true;
            this.viewToolStrip.BackColor = Color.Black;
            // 
            // settingsToolStrip
            // 
            this.settingsToolStrip.Dock = System.Windows.Forms.DockStyle.Left;
            this.settingsToolStrip.Location = new System.Drawing.Point(150, 0);
            this.settingsToolStrip.Name = "settingsToolStrip";
            this.settingsToolStrip.Size = new System.Drawing.Size(225, 25);
            this.settingsToolStrip.TabIndex = 1;
            this.settingsToolStrip.Text = "settingsToolStrip";
            this.settingsToolStrip.AutoSize = true;
            this.settingsToolStrip.BackColor = Color.Black;
            // 
            // playbackToolStrip
            // 
            this.playbackToolStrip.Dock = DockStyle.None;
            this.playbackToolStrip.Location = new System.Drawing.Point(0, 0);

            this.playbackToolStrip.Name = "playbackToolStrip";
            this.playbackToolStrip.Size = new System.Drawing.Size(500, 105);
            this.playbackToolStrip.TabIndex = 5;
            this.playbackToolStrip.Text = "playbackToolStrip";
            this.playbackToolStrip.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            //
            // toolStripFill
            // 
            toolStripFill.Dock = System.Windows.Forms.DockStyle.None;
            toolStripFill.Name = " toolStripFill";
            toolStripFill.Size = new System.Drawing.Size(345, 25);
            toolStripFill.TabIndex = 6;
            toolStripFill.Text = " toolStripFill";
            toolStripFill.AutoSize = false;
            // 
            // frameControl
            // 
            this.frameControl.Anchor =
                 ((System.Windows.Forms.AnchorStyles)
                 (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                   | System.Windows.Forms.AnchorStyles.Right)));
            this.frameControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.frameControl.Location = new System.Drawing.Point(0, 0);
            this.frameControl.Name = "frameControl";
            this.frameControl.Size = new System.Drawing.Size(902, 373);
            this.frameControl.TabIndex = 6;
            // 
            // ToolStripContainer
            // 
            toolStripContainer.TopToolStripPanel.Controls.Add(toolStripFill);
            toolStripContainer.TopToolStripPanel.Controls.Add(preferences);
            toolStripContainer.TopToolStripPanel.Controls.Add(viewToolStrip);
            toolStripContainer.TopToolStripPanel.Controls.Add(settingsToolStrip);
            toolStripContainer.TopToolStripPanel.Controls.Add(commandToolStrip);
            toolStripContainer.TopToolStripPanel.Dock = DockStyle.Top;
            toolStripContainer.TopToolStripPanel.Size = new System.Drawing.Size(925, 30);
            toolStripContainer.TopToolStripPanel.Location = new Point(0, 0);
            toolStripContainer.TopToolStripPanel.AutoSize = false;
            
            toolStripContainer.ContentPanel.Controls.Add(frameControl);
            toolStripContainer.BottomToolStripPanel.Controls.Add(playbackToolStrip);
            toolStripContainer.BottomToolStripPanel.RowMargin = new System.Windows.Forms.Padding(0);
            
            int totalToolStripWidth = preferences.Width + viewToolStrip.Width + settingsToolStrip.Width +
                                      commandToolStrip.Width;

            toolStripFill.Width = toolStripContainer.TopToolStripPanel.Width - totalToolStripWidth - 20;
            toolStripFill.Height = preferences.Height;

            toolStripFill.AutoSize = false;
            
            //
            // ScopeControl
            //
            this.BackColor = System.Drawing.Color.Black;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(toolStripContainer);
            this.Name = "ScopeControl";
            this.Size = new System.Drawing.Size(902, 545);

           
            toolStripContainer.ContentPanel.ResumeLayout(false);
            toolStripContainer.ContentPanel.PerformLayout();
            toolStripContainer.ResumeLayout(false);
            toolStripContainer.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
