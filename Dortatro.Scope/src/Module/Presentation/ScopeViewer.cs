/*
 * Shows a scope controller's control in a form and forwards host calls to that controller. The
 * constructor builds a component-test scope controller with no preset presentation, docks its
 * control to fill the form, initializes it, and keys it with the parent's Tag. LoadSettings
 * activates the controller and starts its business viewer only when the form was created with
 * hardware. Closing deactivates and closes the controller, and WndProc paints its own caption band
 * when the form is a child window.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DortaTro.Interfaces.DaqDisplay;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Module.Properties;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// The main scope form that builds and contains the tabs from each sub scope module.
    /// </summary>
    public partial class ScopeViewer : Form, IScopeViewerForm2
    {
        #region Private external members
        /// <summary>
        /// GetWindowDC gives a device context for the whole window, frame and caption included, and
        /// each one obtained must be handed back through ReleaseDC.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowDC")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);
        #endregion

        #region Private members
        private ScopeController m_controller;
        private bool m_withHardware;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeViewer"/> class.
        /// </summary>
        public ScopeViewer(Control parent, bool withHardware)
        {
            InitializeComponent();
            this.Icon = Dortatro.Scope.Module.Presentation.Properties.Resource.TitleBar_LabScope;
            m_controller = new ScopeController(true, ScopeInstanceType.ScopeInstanceType_ComponentTestScope, null);
            m_withHardware = withHardware;
            // The control is added to the form before Initialize, the same order
            // ScopeModuleControl.Initialize keeps so that boxes shown during initialization have
            // an owner.
            this.Controls.Add(m_controller.Control);
            m_controller.Control.Dock = System.Windows.Forms.DockStyle.Fill;
            m_controller.Initialize();
            FormClosing += new FormClosingEventHandler(ScopeViewer_FormClosing);
                        
            // The size is copied from the parent once; later changes to the parent's size are not
            // followed.
            this.Size = new Size(parent.Size.Width, parent.Size.Height);
            // Parent.Tag must hold a boxed int: a null Tag throws NullReferenceException and any
            // other type throws InvalidCastException, both out of the constructor.
            int key = (int)parent.Tag;
            this.m_controller.SetContextKey(key);
        }

        #region Public methods

        public Form Form
        {
            get
            {
                return this;
            }
        }
                
        public void LoadSettings(Dictionary<string, string> settings)
        {
            // With no hardware, or with no controller or business viewer, the settings are dropped
            // without any message.
            if (m_withHardware && (m_controller != null) && (m_controller.ScopeBusinessViewer != null))
            {
                try
                {
                    // The real hardware isn't connected to module activation yet.
                    m_controller.ModuleActivated(true);

                    // Activation, loading and starting run in that order; if one throws, the later
                    // steps are skipped and the error is only logged.
                    m_controller.ScopeBusinessViewer.LoadSettings(settings);
                    m_controller.ScopeBusinessViewer.Start();
                }
                catch (Exception ex)
                {
                    Logging.Error("Error Message: ", ex);
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Handles the <see cref="Form.FormClosing"/> event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">
        /// A <see cref="FormClosingEventArgs"/>
        /// that contains the event data.
        /// </param>
        protected void ScopeViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                m_controller.ModuleActivated(false);
                m_controller.Close();
                // The handler is removed only after Close returns; if either call throws, it stays
                // subscribed, and the error is logged while the close goes on because e.Cancel is
                // left untouched.
                FormClosing -= new FormClosingEventHandler(ScopeViewer_FormClosing);
            }
            catch (Exception ex)
            {
                Logging.Error("Error Message: ", ex);
            }
        }

        #endregion

        #region Events handlers
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The flag is true only for OS version 6.1. On every other Windows version the custom
            // caption is painted.
            bool vistaOrLater = ((Environment.OSVersion.Platform == PlatformID.Win32NT) && 
                (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1));

            // 0x85 is WM_NCPAINT, the message that asks for the frame and title bar to be painted.
            // GetWindowDC exists only on Windows.
            if (0x85 == m.Msg && !vistaOrLater && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                IntPtr hDC = GetWindowDC(m.HWnd);
                // A zero handle means no context was obtained, so nothing is drawn and nothing is
                // released.
                if ((int)hDC != 0)
                {
                    if (this.ControlBox == true && this.TopLevel == false)
                    {
                        Graphics g = Graphics.FromHdc(hDC);
                        using (SolidBrush br = new SolidBrush(SystemColors.ActiveCaption))
                        {
                            using (Pen pen = new Pen(SystemColors.ActiveCaption, 5))
                            {
                                using (Font fnt = new Font("Arial", 13, FontStyle.Bold, GraphicsUnit.Pixel))
                                {
                                    int width = this.Width;
                                    int height = this.Height;
                                    int Nwidth = this.ClientSize.Width;
                                    int Nheight = this.ClientSize.Height;
                                    // Example: a 400 by 300 window with a 392 by 266 client area
                                    // gives xDiff = (400 - 392) / 2 = 4 and rHeigth = 300 - 266 -
                                    // 4 - 2 = 28, so the band covers (2, 2, 325, 28) and stops 73
                                    // pixels short of the right edge.
                                    int xDiff = (width - Nwidth) / 2;
                                    int empty = 75;
                                    int rHeigth = height - Nheight - xDiff - 2;

                                    g.FillRectangle(br, new Rectangle(2, 2, width - empty, rHeigth));
                                    g.DrawString(this.Text, fnt, Brushes.White, new Rectangle(xDiff, xDiff * 2, width - empty, rHeigth));
                                    g.DrawRectangle(pen, new Rectangle(0, 2, width, height));
                                    g.Flush();
                                }
                            }
                        }
                    }

                    // Release follows every nonzero handle, whether or not the caption branch drew
                    // anything.
                    ReleaseDC(m.HWnd, hDC);
                }
            }
        }
        #endregion

        public void ActiveModuleChanged(bool activate)
        {
            // Both notifications pass straight to the controller's presentation; m_controller is
            // set in the constructor and never cleared here.
            m_controller.ScopePresentation.ScopeController_OnActivationStatusChange(activate);
        }

        public void MeterStateChanged(MeterState meterState)
        {
            m_controller.ScopePresentation.MeterStateChanged(meterState);
        }
    }

}
