/*
 * Holds one colour scheme as plain auto-properties with no logic.
 * ColorSettingsFactory.GetColorSettings builds a new instance, with a new Traces array, on each
 * call.
 */
using System.Drawing;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The colours of the scope screens and setting forms; made by ColorSettingsFactory.
    /// </summary>
    public class ColorSettings
    {
        /// <summary>
        /// A Color property left unset stays Color.Empty, the struct's default, but the factory
        /// sets every Color property in both branches.
        /// </summary>
        public Color FormBackColor { get; set; }
        public Color FormForeColor { get; set; }
        public Color FormButtonBackColor { get; set; }
        public Color FormButtonForeColor { get; set; }
        public Color FormSelectedButtonBackColor { get; set; }
        public Color FormSelectedButtonForeColor { get; set; }
        /// <summary>
        /// ColorSettingsFactory never sets this or FormNotSelectedButtonUseVisualStyleBackColor, so
        /// both stay false.
        /// </summary>
        public bool FormSelectedButtonUseVisualStyleBackColor { get; set; }
        public Color FormNotSelectedButtonBackColor { get; set; }
        public Color FormNotSelectedButtonForeColor { get; set; }
        public bool FormNotSelectedButtonUseVisualStyleBackColor { get; set; }
        public Color FormTabBackColor { get; set; }
        public Color FormTabForeColor { get; set; }
        public Color BackgroundPlot { get; set; }
        public Color Border { get; set; }
        public Color Grid { get; set; }
        public Color Tick { get; set; }
        public Color Cursor { get; set; }
        public Color Trigger { get; set; }

        /// <summary>
        /// One colour per trace; index = trace id - 1.
        /// </summary>
        public Color[] Traces { get; set; }
    }
}
