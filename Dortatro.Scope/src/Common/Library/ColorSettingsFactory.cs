using System.Drawing;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Makes the colours for a scheme: Default is light on black, Inverse dark on white (it
    /// saves ink when the screen is printed). Trace 4 is red, the colour of the fourth lead.
    /// </summary>
    public class ColorSettingsFactory
    {
        /// <summary>
        /// The palettes are the same for every hardware type, so the type is not kept.
        /// </summary>
        public ColorSettingsFactory(ScopeHardwareType hardwareType)
        {
        }

        /// <summary>
        /// A new ColorSettings for the scheme; DefaultStandard is Default and DefaultInverse is
        /// Inverse.
        /// </summary>
        public ColorSettings GetColorSettings(ColorScheme scheme)
        {
            ColorSettings colors = new ColorSettings();
            if (scheme == ColorScheme.Inverse || scheme == ColorScheme.DefaultInverse)
            {
                colors.FormBackColor = Color.White;
                colors.FormForeColor = Color.Black;
                colors.FormButtonBackColor = Color.Gainsboro;
                colors.FormButtonForeColor = Color.Black;
                colors.FormSelectedButtonBackColor = Color.SteelBlue;
                colors.FormSelectedButtonForeColor = Color.White;
                colors.FormNotSelectedButtonBackColor = Color.Gainsboro;
                colors.FormNotSelectedButtonForeColor = Color.Black;
                colors.FormTabBackColor = Color.White;
                colors.FormTabForeColor = Color.Black;
                colors.BackgroundPlot = Color.White;
                colors.Border = Color.Black;
                colors.Grid = Color.LightGray;
                colors.Tick = Color.Gray;
                colors.Cursor = Color.Black;
                colors.Trigger = Color.DarkOrange;
                colors.Traces = new Color[] { Color.DarkGoldenrod, Color.Green, Color.Blue, Color.Red };
            }
            else
            {
                colors.FormBackColor = Color.Black;
                colors.FormForeColor = Color.White;
                colors.FormButtonBackColor = Color.FromArgb(64, 64, 64);
                colors.FormButtonForeColor = Color.White;
                colors.FormSelectedButtonBackColor = Color.Gold;
                colors.FormSelectedButtonForeColor = Color.Black;
                colors.FormNotSelectedButtonBackColor = Color.FromArgb(64, 64, 64);
                colors.FormNotSelectedButtonForeColor = Color.White;
                colors.FormTabBackColor = Color.Black;
                colors.FormTabForeColor = Color.White;
                colors.BackgroundPlot = Color.Black;
                colors.Border = Color.Gray;
                colors.Grid = Color.DimGray;
                colors.Tick = Color.Gray;
                colors.Cursor = Color.White;
                colors.Trigger = Color.Orange;
                colors.Traces = new Color[] { Color.Yellow, Color.Lime, Color.DeepSkyBlue, Color.Red };
            }
            return colors;
        }
    }
}
