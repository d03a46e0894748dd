/*
 * Shows a protocol in a read-only, unwrapped, scrollable text box that fills the window, under the
 * caller's title. The text is copied from the StringBuilder once, at construction.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ReportManager
{
    /// <summary>
    /// Просмотр протокола отчёта (окно открывается немодально)
    /// </summary>
    public class frmProtocolView : Form
    {
        private TextBox txtProtocol;

        /// <summary>
        /// Окно с протоколом protocol и заголовком title
        /// </summary>
        public frmProtocolView(StringBuilder protocol, string title)
        {
            InitializeComponent();
            Text = title;
            txtProtocol.Text = protocol.ToString();
            // Puts the caret at the start with no selection, so the text opens at the top without
            // highlighting.
            txtProtocol.Select(0, 0);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            txtProtocol = new TextBox();
            SuspendLayout();
            // 
            // txtProtocol
            // 
            txtProtocol.Dock = DockStyle.Fill;
            txtProtocol.Multiline = true;
            txtProtocol.Name = "txtProtocol";
            txtProtocol.ReadOnly = true;
            txtProtocol.ScrollBars = ScrollBars.Both;
            txtProtocol.TabIndex = 0;
            txtProtocol.WordWrap = false;
            // 
            // frmProtocolView
            // 
            ClientSize = new Size(640, 400);
            Controls.Add(txtProtocol);
            Name = "frmProtocolView";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
