/*
 * Resizable window that shows any object passed in, normally a task, in a property grid that fills
 * the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ReportManager
{
    /// <summary>
    /// Отладочный просмотр свойств задачи (SHIFT + CTRL + F12 в списке задач)
    /// </summary>
    public class frmDebugTasks : Form
    {
        private PropertyGrid pgTask;

        public frmDebugTasks(object task)
        {
            InitializeComponent();
            pgTask.SelectedObject = task;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            pgTask = new PropertyGrid();
            SuspendLayout();
            // 
            // pgTask
            // 
            pgTask.Dock = DockStyle.Fill;
            pgTask.Name = "pgTask";
            pgTask.TabIndex = 0;
            // 
            // frmDebugTasks
            // 
            ClientSize = new Size(400, 500);
            Controls.Add(pgTask);
            Name = "frmDebugTasks";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Задача";
            ResumeLayout(false);
        }

        #endregion
    }
}
