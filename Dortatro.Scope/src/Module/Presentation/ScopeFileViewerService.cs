/*
 * Opens scope data files in a standalone viewer window. GetScopeForm builds a data-viewer
 * controller and form, shows a modeless notice while the file loads, and tears everything down if
 * loading fails. ShowFile shows whatever form results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Module.Presentation.Properties;
using TALTANOR.Viewer.Interface;

namespace Dortatro.Scope.Module.Presentation
{
    public class ScopeFileViewerService : IFileViewerService
    {
        /// <summary>
        /// Stored in upper case. Comparisons lower both sides, so matching ignores case.
        /// </summary>
        public static readonly string[] supportedFileExtensions = new string[]
            {".VSS", ".VSM", ".LSS", ".LSM", ".LSP", ".ISS", ".ISM", ".ISP", ".MMS", ".MMM", ".MMP"};

        #region IFileViewerService Members
        public ReadOnlyCollection<string> SupportedFileExtensions
        {
            // Builds a new read-only copy on each call.
            get { return supportedFileExtensions.ToList().AsReadOnly(); }
        }

        public void ShowFile(string filePath)
        {
            ScopeFileViewerForm form = GetScopeForm(filePath);
            if (form != null)
            {
                form.Show();
            }
        }

        public ScopeFileViewerForm GetScopeForm(string filePath)
        {
            ScopeFileViewerForm form = null;
            // A null or empty path returns null without any message.
            if (!string.IsNullOrEmpty(filePath))
            {
                string fileName = GetFileName(filePath);
                ScopeController controller = new ScopeController(false, ScopeInstanceType.ScopeInstanceType_ScopeDataViewer, null);
                form = new ScopeFileViewerForm(controller);
                form.Text += " - " + fileName;
                form.Controls.Add(controller.Control);
                controller.Control.Dock = System.Windows.Forms.DockStyle.Fill;
                controller.Initialize();

                ScopeMessageBox messageBox = new ScopeMessageBox();
                messageBox.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                // The notice stays up while OpenFile runs and is closed on both outcomes.
                messageBox.ShowModeless(form, Resource.OpeningDataMessage, Resource.OpeningDataTitle, System.Windows.Forms.MessageBoxIcon.Asterisk);

                // On failure an error box is shown, the controller is closed and its control
                // removed, and null is returned, so ShowFile shows nothing.
                if (!controller.OpenFile(filePath))
                {
                    ScopeMessageBox box = new ScopeMessageBox();
                    box.Show(null, Resource.OpenFileErrorMessage, Resource.ErrorMessageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    messageBox.Close();
                    messageBox = null;
                    
                    controller.Close();
                    form.Controls.Remove(controller.Control);
                    controller = null;
                    
                    return null;
                }
                else
                {
                    messageBox.Close();
                }
            }
            return form;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Lowers only the extension: a file named "Run1.VSS" gives "Run1.vss". An unsupported
        /// extension gives an empty string, so the title ends in " - ".
        /// </summary>
        private string GetFileName(string filePath)
        {
            string fileName = string.Empty;
            FileInfo selectedFileInfo = new FileInfo(filePath);
            if (selectedFileInfo != null)
            {
                string selectedFileName = selectedFileInfo.Name;
                
                if(IsFileExtensionSupported(selectedFileInfo))
                {
                    fileName = Path.GetFileNameWithoutExtension(selectedFileName) + selectedFileInfo.Extension.ToLower();
                }
            }
            
            return fileName;
        }

        /// <summary>
        /// Throws ArgumentNullException for null. A file with no extension has an empty Extension
        /// and never matches.
        /// </summary>
        public static bool IsFileExtensionSupported(FileInfo fileInfo)
        {
            if (fileInfo != null)
            {
                return supportedFileExtensions.Any(x => x.ToLower() == fileInfo.Extension.ToLower());
            }
            else
            {
                throw new ArgumentNullException();
            }
        }
        #endregion
    }
}
