using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// File dialog of the command tool strip: save a single frame, all frames or the
    /// configuration. The chosen save runs after the dialog has closed.
    /// </summary>
    public class FileForm : ScopeDialogForm
    {
        /// <summary>
        /// Creates the form for the given scope page, which does the saving.
        /// </summary>
        public FileForm(IScopePresentation presentation)
            : base("FileForm", false, Resources.FileForm_OkButtonText, Resources.FileForm_OkButtonToolTip, string.Empty, string.Empty)
        {
            SuspendLayout();
            Text = Resources.FileFormText;
            Icon = Resources.TitleBar_FileIcon;
            GroupBox group = AddGroup(this, Resources.FileForm_SaveGroupText, 0, 0, 170, 120);
            AddSaveButton(group, 0, Resources.FileForm_SaveSingleFrameButtonText, Resources.FileForm_SaveSingleFrameButtonToolTip,
                          Resources.tripoli_button_save_single_frame_16x16, presentation.ScopeBusiness_OnSaveSingleFrame);
            AddSaveButton(group, 1, Resources.FileForm_SaveAllFramesButtonText, Resources.FileForm_SaveAllFramesButtonToolTip,
                          Resources.tripoli_button_save_all_frames_16x16, presentation.ScopeBusiness_OnSaveAllFrames);
            AddSaveButton(group, 2, Resources.FileForm_SaveConfigurationButtonText, Resources.FileForm_SaveConfigurationButtonToolTip,
                          Resources.tripoli_button_save_16x16, presentation.ScopeBusiness_OnSaveConfiguration);
            SetContent(group);
            ResumeLayout(false);
        }

        /// <summary>
        /// The save chosen, or null when the form was closed with OK.
        /// </summary>
        public Action SelectedSave { get; private set; }

        private void AddSaveButton(GroupBox group, int row, string text, string buttonToolTip, Image image, Action save)
        {
            Button button = new Button();
            button.Text = text;
            button.Image = image;
            button.TextImageRelation = TextImageRelation.ImageBeforeText;
            button.Bounds = new Rectangle(8, 20 + row * 32, 154, 25);
            toolTip.SetToolTip(button, buttonToolTip);
            button.Click += delegate
            {
                SelectedSave = save;
                DialogResult = DialogResult.OK;
                Close();
            };
            group.Controls.Add(button);
        }
    }
}
