using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.IsNotSafeToDelete;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Common part of the tool strips at the top of the scope page: flat black strips of text
    /// buttons, and the references through which those buttons act.
    /// </summary>
    public class ScopeToolStrip : ToolStrip
    {
        /// <summary>
        /// Creates an empty strip.
        /// </summary>
        public ScopeToolStrip()
        {
            Renderer = new ToolStripRender();
            GripStyle = ToolStripGripStyle.Hidden;
            CanOverflow = false;
            ForeColor = Color.White;
        }

        /// <summary>The scope page, which opens the setting dialogs.</summary>
        public IScopePresentationCommands ScopePresentationCommands { protected get; set; }

        /// <summary>The business settings commands.</summary>
        public IScopeBusinessSettingsCommands SettingsCommands { protected get; set; }

        /// <summary>The current settings.</summary>
        public virtual ScopeSettings ScopeSettings { protected get; set; }

        /// <summary>
        /// Adds a button with text, image and tool tip that runs the given action.
        /// </summary>
        protected ToolStripButton AddButton(string text, Image image, string toolTip, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(text, image, click);
            button.ToolTipText = toolTip;
            Items.Add(button);
            return button;
        }
    }
}
