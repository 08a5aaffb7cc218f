using System.Drawing;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The font of the scope forms and controls.
    /// </summary>
    public static class CommonFont
    {
        private static Font s_defaultFont;

        /// <summary>
        /// One shared Arial 8 pt font; callers must not dispose it.
        /// </summary>
        public static Font GetDefaultFont()
        {
            if (s_defaultFont == null)
            {
                s_defaultFont = new Font("Arial", 8F);
            }
            return s_defaultFont;
        }
    }
}
