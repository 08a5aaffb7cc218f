using System;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Business;
using Dortatro.Scope.Common.Library;
using System.Resources;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    ///  The Class will be used to construct the Form controls with respective attributes and properties
    /// </summary>
    public partial class TraceForm : Form
    {
        /// <summary>
        /// Values name the per-trace settings this form works with; the declaration order fixes
        /// each member's underlying integer, so reordering changes any stored or compared value.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled,
            /// <summary>
            /// Inverted
            /// </summary>
            Inverted,
            /// <summary>
            /// Coupling
            /// </summary>
            Coupling,
            /// <summary>
            /// Peakdetect
            /// </summary>
            PeakDetected,
            /// <summary>
            /// Filter
            /// </summary>
            Filter
        }
    }
}
