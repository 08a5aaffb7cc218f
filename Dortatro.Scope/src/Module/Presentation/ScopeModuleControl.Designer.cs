using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Module.Presentation;
using Dortatro.Scope.Common.Library;



namespace Dortatro.Scope.Module.Presentation
{
    partial class ScopeModuleControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_pageControl = new System.Windows.Forms.ContainerControl();
            this.m_pageControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_pageControl
            // 
            this.m_pageControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.m_pageControl.Location = new System.Drawing.Point(0, 0);
            this.m_pageControl.Name = "m_pageControl";
            this.m_pageControl.Size = new System.Drawing.Size(799, 464);
            this.m_pageControl.TabIndex = 0;
            this.m_pageControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // ScopeModulePresentationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_pageControl);
            this.Name = "ScopeModulePresentationControl";
            this.Size = new System.Drawing.Size(799, 464);
            this.m_pageControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }



        #endregion

        private ContainerControl m_pageControl;
    }
}
