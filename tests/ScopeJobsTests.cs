using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Dortatro.Scope.Business;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Module.Presentation;
using Dortatro.Scope.Presentation;
using Xunit;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// The scope page's jobs as a user reaches them: the module page in a window, a preset picked
    /// on the preset page, then the setting forms and commands of the scope page.
    /// </summary>
    public class ScopeJobsTests : IDisposable
    {
        Form form = new Form { Size = new Size(1000, 700) };
        ScopeModuleControl module = new ScopeModuleControl { ContextKey = 7, Dock = DockStyle.Fill };

        public ScopeJobsTests()
        {
            TestHost.Start();
            form.Controls.Add(module);
            form.Show();
            module.ModuleActivated(true);
            Application.DoEvents();
        }

        public void Dispose()
        {
            module.HostClosing();
            form.Dispose();
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T;
                if (found != null && match(found))
                {
                    return found;
                }
                found = Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Clicks the preset page's items one after the other, as a user does.</summary>
        void Pick(params string[] items)
        {
            foreach (string text in items)
            {
                Find<Button>(module, b => b.Text == text && b.Visible).PerformClick();
                Application.DoEvents();
            }
        }

        ScopeControl Scope => Find<ScopeControl>(module, c => true);

        ScopeBusiness Business => (ScopeBusiness)Field<object>(Scope, "scopeBusiness");

        [Fact]
        public void Debug()
        {
            ScopeConfiguration.Instance.SetLayoutSettings(false, 4, 1);
            Dispose();
            form = new Form { Size = new Size(1000, 700) };
            module = new ScopeModuleControl { ContextKey = 7, Dock = DockStyle.Fill };
            form.Controls.Add(module);
            form.Show();
            module.ModuleActivated(true);
            Application.DoEvents();
            Pick("LAB SCOPE", "4 CHANNEL");
            System.Threading.Thread.Sleep(1000); Application.DoEvents();
            FrameControl frame = Field<FrameControl>(Scope, "frameControl");
            Control gc = Field<Control>(frame, "graphControl");
            Console.WriteLine("A " + gc.Visible + " " + gc.Controls.Count + " " + gc.Size);
            Scope.SetRowsColumns(false, 4, 1);
            Application.DoEvents();
            Console.WriteLine("B " + gc.Visible + " " + gc.Controls.Count + " " + gc.Size);
            Scope.SetRowsColumns(true, 1, 1);
            Application.DoEvents();
            System.Threading.Thread.Sleep(1000); Application.DoEvents();
            System.Diagnostics.Process.Start("import", "-window root /tmp/p3dbg/c.png").WaitForExit();
            Console.WriteLine("C " + gc.Visible + " " + gc.Controls.Count + " " + gc.Size + (gc.Controls.Count > 0 ? gc.Controls[0].Size + " " + gc.Controls[0].Visible : ""));
        }
    }
}
