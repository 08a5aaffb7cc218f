using System.Windows.Forms;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// A skinned scroll bar whose position is read as a part of a full-scale value. Its position
    /// is held by a PercentageHScrollBar or PercentageVScrollBar, so horizontal bars give the
    /// change since the last read and vertical bars the absolute value, with full scale at the top.
    /// </summary>
    public class PercentageScrollBar : CustomScrollbar
    {
        /// <summary>
        /// The direction of the last change, set by reading CurrentValue.
        /// </summary>
        public enum ChangeType
        {
            Increment = 0x00,
            Decrement = 0x01,
            None = 0x02
        }

        private PercentageHScrollBar horizontal;
        private PercentageVScrollBar vertical;

        /// <summary>
        /// The value at the end of the bar; while it is 0, CurrentValue is not written.
        /// </summary>
        public double FullScaleValue
        {
            get { return (horizontal != null) ? horizontal.FullScaleValue : vertical.FullScaleValue; }
            set
            {
                if (horizontal != null)
                {
                    horizontal.FullScaleValue = value;
                }
                else
                {
                    vertical.FullScaleValue = value;
                }
            }
        }

        /// <summary>
        /// The scroll position that stands for full scale.
        /// </summary>
        public int ActualMaximum
        {
            get { return (horizontal != null) ? horizontal.ActualMaximum : vertical.ActualMaximum; }
            set
            {
                if (horizontal != null)
                {
                    horizontal.ActualMaximum = value;
                }
                else
                {
                    vertical.ActualMaximum = value;
                }
            }
        }

        /// <summary>
        /// Horizontal: the change since the last read; vertical: the value of the position. Reading
        /// it sets ActionType, so read it once per Scroll event.
        /// </summary>
        public double CurrentValue
        {
            get { return (horizontal != null) ? horizontal.CurrentValue : vertical.CurrentValue; }
            set
            {
                if (horizontal != null)
                {
                    horizontal.CurrentValue = value;
                }
                else
                {
                    vertical.CurrentValue = value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The direction of the change found by the last read of CurrentValue.
        /// </summary>
        public ChangeType ActionType
        {
            get { return (ChangeType)((horizontal != null) ? (int)horizontal.ActionType : (int)vertical.ActionType); }
        }

        protected override ScrollBar CreateBar(ScrollOrientation orientation)
        {
            // The full scale and its position carry over to the bar of the new orientation.
            double fullScale = (horizontal == null && vertical == null) ? 0 : FullScaleValue;
            int actualMaximum = (horizontal == null && vertical == null) ? 0 : ActualMaximum;
            horizontal = null;
            vertical = null;
            if (orientation == ScrollOrientation.VerticalScroll)
            {
                vertical = new PercentageVScrollBar();
            }
            else
            {
                horizontal = new PercentageHScrollBar();
            }
            FullScaleValue = fullScale;
            ActualMaximum = actualMaximum;
            return (horizontal != null) ? (ScrollBar)horizontal : vertical;
        }
    }
}
