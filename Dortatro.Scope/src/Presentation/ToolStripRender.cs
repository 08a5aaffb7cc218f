using System.Drawing;
using System.Windows.Forms;

namespace Dortatro.Scope.IsNotSafeToDelete
{
    /// <summary>
    /// Draws a tool strip as a flat area of its back colour, without border or gradient.
    /// </summary>
    public class ToolStripRender : ToolStripRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(e.BackColor))
            {
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
            }
        }
    }
}
