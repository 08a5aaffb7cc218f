using System;
using System.Drawing;
namespace Dortatro.Scope.Common.Library
{


    /// <summary>
    /// Generic class to pass around width and Height pairs in an event
    /// </summary>
    public class SizeEventArgs: EventArgs
    {
        /// <summary>
        /// Size is a value type, so the Height and Width assignments below change this field
        /// directly.
        /// </summary>
        System.Drawing.Size m_size = new Size(0, 0);
        public SizeEventArgs(int width, int height)
        {
            m_size.Height = height;
            m_size.Width = width;
        }

        public SizeEventArgs(System.Drawing.Size original)
        {
            m_size = original;
        }

        /// <summary>
        /// This returns a copy, so changing it does not alter the event args.
        /// </summary>
        public Size Size
        {
            get { return m_size; }
        }
    }
}
