/*
 * Builds a tab page whose DataGrid is bound to a new table with two text columns, A and B, and no
 * rows.
 */
using System.Data;
using System.Windows.Forms;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// The setup page for the ignition system.
    /// </summary>
    internal class SetupIgnitionSystemTab : TabPage
    {
        private DataGrid m_grid;

        public SetupIgnitionSystemTab()
        {
            DataTable table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");

            // The grid gets no size, location or docking here, so it keeps the DataGrid default
            // bounds inside the page.
            m_grid = new DataGrid();
            m_grid.SuspendLayout();
            m_grid.DataSource = table;
            m_grid.ResumeLayout();
            Controls.Add(m_grid);
        }
    }
}
