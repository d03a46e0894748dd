/*
 * Modal about box showing the program's file version and the report generator version from the
 * current dispatcher settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Allabex.Core.Utils;
using Allabex.ReportManager;

namespace ReportManager
{
    /// <summary>
    /// О программе: версии Менеджера печати и генератора отчётов
    /// </summary>
    public class AboutView : Form
    {
        private Label lblName;
        private Label lblVersion;
        private Label lblGenerator;
        private Button btnOK;

        public AboutView()
        {
            InitializeComponent();
            lblVersion.Text = String.Format("Версия: {0}", PathHelper.Version);
            lblGenerator.Text = String.Format("Версия генератора отчётов: {0}", DispatcherSettings.Current.verGenerator);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// btnOK is both the accept and the cancel button, so Enter and Escape both close the
        /// dialog with OK.
        /// </summary>
        private void InitializeComponent()
        {
            lblName = new Label();
            lblVersion = new Label();
            lblGenerator = new Label();
            btnOK = new Button();
            SuspendLayout();
            // 
            // lblName
            // 
            lblName.AutoSize = true;
            lblName.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            lblName.Location = new Point(12, 12);
            lblName.Name = "lblName";
            lblName.TabIndex = 0;
            lblName.Text = "Менеджер печати";
            // 
            // lblVersion
            // 
            lblVersion.AutoSize = true;
            lblVersion.Location = new Point(12, 40);
            lblVersion.Name = "lblVersion";
            lblVersion.TabIndex = 1;
            // 
            // lblGenerator
            // 
            lblGenerator.AutoSize = true;
            lblGenerator.Location = new Point(12, 62);
            lblGenerator.Name = "lblGenerator";
            lblGenerator.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(227, 92);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 3;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // AboutView
            // 
            AcceptButton = btnOK;
            CancelButton = btnOK;
            ClientSize = new Size(314, 127);
            Controls.Add(lblName);
            Controls.Add(lblVersion);
            Controls.Add(lblGenerator);
            Controls.Add(btnOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutView";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "О программе";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
