// Заглушка: замена отдельной программы Редактор отчётов (Report Editor), которая здесь недоступна.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ReportEdit
{
    /// <summary>
    /// Окно, показывающее, какой отчёт и с какими параметрами просили открыть.
    /// </summary>
    public class frmReportEdit : Form
    {
        private TextBox txtInfo;

        public frmReportEdit(string title, string file, bool edit, string connectionString)
        {
            InitializeComponent();
            Text = title;
            txtInfo.Text = String.Format("Файл отчёта: {0}\r\nРедактирование: {1}\r\nСтрока подключения: {2}",
                                         file ?? "(не задан)", edit ? "да" : "нет", connectionString ?? "(не задана)");
        }

        private void InitializeComponent()
        {
            txtInfo = new TextBox();
            SuspendLayout();
            // 
            // txtInfo
            // 
            txtInfo.Dock = DockStyle.Fill;
            txtInfo.Multiline = true;
            txtInfo.Name = "txtInfo";
            txtInfo.ReadOnly = true;
            txtInfo.ScrollBars = ScrollBars.Both;
            txtInfo.WordWrap = false;
            // 
            // frmReportEdit
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(500, 120);
            Controls.Add(txtInfo);
            Name = "frmReportEdit";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
