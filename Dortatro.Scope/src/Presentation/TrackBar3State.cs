using System.Windows.Forms;

namespace Dortatro.Scope.IsNotSafeToDelete
{
    /// <summary>
    /// Track bar with a state: in Normal it takes user input; Disabled greys it out; in Manual and
    /// Blinking it shows the value set by the program but ignores the user.
    /// </summary>
    public class TrackBar3State : TrackBar
    {
        private const int FirstKeyMessage = 0x0100;
        private const int LastKeyMessage = 0x0109;
        private const int FirstMouseButtonMessage = 0x0201;
        private const int LastMouseMessage = 0x020E;

        private TrackBarState trackBarState = TrackBarState.Normal;

        /// <summary>
        /// The state of the slider.
        /// </summary>
        public TrackBarState TrackBarState
        {
            get { return trackBarState; }
            set
            {
                trackBarState = value;
                Enabled = value != TrackBarState.Disabled;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Key and mouse button input is dropped unless the state is Normal; values set by the
            // program still apply.
            if (trackBarState != TrackBarState.Normal &&
                ((m.Msg >= FirstKeyMessage && m.Msg <= LastKeyMessage) || (m.Msg >= FirstMouseButtonMessage && m.Msg <= LastMouseMessage)))
            {
                return;
            }
            base.WndProc(ref m);
        }
    }
}
