/*
 * Lists a task's file paths and opens the chosen one through frmClientPool.openReport, passing on
 * the task and the external flag given at construction. The Open button, Enter (AcceptButton) and
 * a double-click all go through OpenSelected, which first checks that the file still exists.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Allabex.ReportManager.ReportCommon;

namespace ReportManager
{
    /// <summary>
    /// Список файлов отчёта, состоящего из нескольких файлов: открытие по одному
    /// </summary>
    public class frmFileList : Form
    {
        private ListBox lbFiles;
        private Button btnOpen;
        private Button btnClose;

        private readonly ITask task;

        private readonly bool external;

        /// <summary>
        /// Список файлов задачи task; external - признак внешнего просмотра
        /// </summary>
        public frmFileList(ITask task, bool external)
        {
            InitializeComponent();
            this.task = task;
            this.external = external;
            // Entries beginning with "#" or "•" are skipped, and the rest are added as strings,
            // which OpenSelected relies on when it reads SelectedItem as string.
            lbFiles.Items.AddRange(task.Path.Where(file => !file.StartsWith("#") && !file.StartsWith("•")).Cast<object>().ToArray());
            // If filtering leaves nothing, no item is selected, so OpenSelected returns without
            // doing anything.
            if (lbFiles.Items.Count > 0)
                lbFiles.SelectedIndex = 0;
        }

        /// <summary>
        /// Открывает выбранный файл
        /// </summary>
        private void OpenSelected()
        {
            var file = lbFiles.SelectedItem as string;
            if (file == null) return;
            if (!File.Exists(file))
            {
                MessageBox.Show(String.Format("Не удалось найти файл, возможно, он был уже удалён:\n{0}", file), "Ошибка открытия",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            frmClientPool.openReport(task, file, external);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenSelected();
        }

        private void lbFiles_DoubleClick(object sender, EventArgs e)
        {
            OpenSelected();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lbFiles = new ListBox();
            btnOpen = new Button();
            btnClose = new Button();
            SuspendLayout();
            // 
            // lbFiles
            // 
            lbFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbFiles.HorizontalScrollbar = true;
            lbFiles.IntegralHeight = false;
            lbFiles.Location = new Point(12, 12);
            lbFiles.Name = "lbFiles";
            lbFiles.Size = new Size(460, 208);
            lbFiles.TabIndex = 0;
            lbFiles.DoubleClick += lbFiles_DoubleClick;
            // 
            // btnOpen
            // 
            btnOpen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOpen.Location = new Point(316, 228);
            btnOpen.Name = "btnOpen";
            btnOpen.Size = new Size(75, 23);
            btnOpen.TabIndex = 1;
            btnOpen.Text = "Открыть";
            btnOpen.UseVisualStyleBackColor = true;
            btnOpen.Click += btnOpen_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(397, 228);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 2;
            btnClose.Text = "Закрыть";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // frmFileList
            // 
            AcceptButton = btnOpen;
            CancelButton = btnClose;
            ClientSize = new Size(484, 263);
            Controls.Add(lbFiles);
            Controls.Add(btnOpen);
            Controls.Add(btnClose);
            MinimizeBox = false;
            Name = "frmFileList";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Файлы отчёта";
            ResumeLayout(false);
        }

        #endregion
    }
}
