/*
 * Dialog that emails the protocols of selected tasks, plus the program log if it exists, over the
 * SMTP server from the dispatcher settings. The constructor keeps the non-null tasks and lists one
 * attachment name per task plus the log's name. btnSend_Click builds the message from the text
 * boxes, turns each task's Protocol into an in-memory UTF-8 text attachment, copies the log into
 * memory, sends, and closes with OK only on success. Any failure shows the whole chain of
 * exception messages and leaves the form open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using Allabex.Core.Logging;
using Allabex.ReportManager;
using Allabex.ReportManager.ReportCommon;

namespace ReportManager
{
    /// <summary>
    /// Письмо разработчикам с протоколами выбранных отчётов и журналом программы
    /// </summary>
    public class FormSendMail : Form
    {
        private Label lblTo;
        private TextBox txtTo;
        private Label lblFrom;
        private TextBox txtFrom;
        private Label lblSubject;
        private TextBox txtSubject;
        private TextBox txtBody;
        private Label lblAttachments;
        private ListBox lbAttachments;
        private Button btnSend;
        private Button btnCancel;

        private readonly DispatcherSettings settings;

        /// <summary>
        /// Holds only non-null tasks, in the given order. Protocols are read again at send time, so
        /// they reflect their content when Send is pressed.
        /// </summary>
        private readonly List<ITask> tasks = new List<ITask>();

        // журнал программы; null, если файла нет
        private readonly string logFile;

        /// <summary>
        /// Письмо с протоколами задач tasks и журналом из папки logPath (пусто - папка Logs рядом с программой)
        /// </summary>
        public FormSendMail(DispatcherSettings settings, List<ITask> tasks, string logPath)
        {
            InitializeComponent();
            this.settings = settings;
            txtTo.Text = settings.MailTo;

            foreach (ITask task in tasks)
            {
                if (task == null) continue;
                this.tasks.Add(task);
                // Two tasks with the same NameReport produce two attachments with the same file
                // name.
                lbAttachments.Items.Add(task.NameReport + ".txt");
            }

            // Uses the same path rule as the program log, so an empty logPath points to the Logs
            // folder next to the program.
            logFile = Logger.FileName(logPath);
            if (File.Exists(logFile))
                lbAttachments.Items.Add(Path.GetFileName(logFile));
            else
                logFile = null;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // An empty recipient is checked before the try, so it gets a warning and not the error
            // box.
            if (txtTo.Text.Trim().Length == 0)
            {
                MessageBox.Show("Укажите адрес получателя.", "Письмо", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                // A missing sender is thrown inside the try, so it is shown through the same error
                // message as SMTP failures.
                if (txtFrom.Text.Trim().Length == 0)
                    throw new InvalidOperationException("не указан адрес отправителя.");
                using (var message = new MailMessage(txtFrom.Text.Trim(), txtTo.Text.Trim()))
                using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort))
                {
                    message.Subject = txtSubject.Text;
                    message.SubjectEncoding = Encoding.UTF8;
                    message.Body = txtBody.Text;
                    message.BodyEncoding = new UTF8Encoding(false);
                    foreach (ITask task in tasks)
                    {
                        var attachment = new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(task.Protocol.ToString())),
                                                        task.NameReport + ".txt", "text/plain");
                        // The charset is set explicitly so the attachment declares the same
                        // encoding its bytes were written in.
                        attachment.ContentType.CharSet = "utf-8";
                        message.Attachments.Add(attachment);
                    }
                    if (logFile != null && File.Exists(logFile))
                    {
                        var log = new MemoryStream();
                        // FileShare.ReadWrite lets the log be read while another writer may hold
                        // it open; copying into memory releases the file before sending.
                        using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            stream.CopyTo(log);
                        // The copy leaves the stream at its end, so it must be rewound or the
                        // attachment would be empty.
                        log.Position = 0;
                        message.Attachments.Add(new Attachment(log, Path.GetFileName(logFile), "text/plain"));
                    }
                    client.Send(message);
                }
            }
            catch (Exception ex)
            {
                var reason = new StringBuilder(ex.Message);
                // Inner messages are appended one per line, so a send failure caused by a socket
                // error shows both messages.
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    reason.Append("\n").Append(inner.Message);
                MessageBox.Show("Не удалось отправить письмо:\n" + reason, "Письмо", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            MessageBox.Show("Письмо отправлено.", "Письмо", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lblTo = new Label();
            txtTo = new TextBox();
            lblFrom = new Label();
            txtFrom = new TextBox();
            lblSubject = new Label();
            txtSubject = new TextBox();
            txtBody = new TextBox();
            lblAttachments = new Label();
            lbAttachments = new ListBox();
            btnSend = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblTo
            // 
            lblTo.AutoSize = true;
            lblTo.Location = new Point(12, 15);
            lblTo.Name = "lblTo";
            lblTo.TabIndex = 0;
            lblTo.Text = "Кому:";
            // 
            // txtTo
            // 
            txtTo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtTo.Location = new Point(70, 12);
            txtTo.Name = "txtTo";
            txtTo.Size = new Size(402, 20);
            txtTo.TabIndex = 1;
            // 
            // lblFrom
            // 
            lblFrom.AutoSize = true;
            lblFrom.Location = new Point(12, 41);
            lblFrom.Name = "lblFrom";
            lblFrom.TabIndex = 2;
            lblFrom.Text = "От:";
            // 
            // txtFrom
            // 
            txtFrom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtFrom.Location = new Point(70, 38);
            txtFrom.Name = "txtFrom";
            txtFrom.Size = new Size(402, 20);
            txtFrom.TabIndex = 3;
            // 
            // lblSubject
            // 
            lblSubject.AutoSize = true;
            lblSubject.Location = new Point(12, 67);
            lblSubject.Name = "lblSubject";
            lblSubject.TabIndex = 4;
            lblSubject.Text = "Тема:";
            // 
            // txtSubject
            // 
            txtSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSubject.Location = new Point(70, 64);
            txtSubject.Name = "txtSubject";
            txtSubject.Size = new Size(402, 20);
            txtSubject.TabIndex = 5;
            txtSubject.Text = "Менеджер печати";
            // 
            // txtBody
            // 
            txtBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtBody.Location = new Point(12, 90);
            txtBody.Multiline = true;
            txtBody.Name = "txtBody";
            txtBody.ScrollBars = ScrollBars.Vertical;
            txtBody.Size = new Size(460, 150);
            txtBody.TabIndex = 6;
            // 
            // lblAttachments
            // 
            lblAttachments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblAttachments.AutoSize = true;
            lblAttachments.Location = new Point(12, 246);
            lblAttachments.Name = "lblAttachments";
            lblAttachments.TabIndex = 7;
            lblAttachments.Text = "Вложения:";
            // 
            // lbAttachments
            // 
            lbAttachments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbAttachments.IntegralHeight = false;
            lbAttachments.Location = new Point(12, 262);
            lbAttachments.Name = "lbAttachments";
            lbAttachments.Size = new Size(460, 70);
            lbAttachments.TabIndex = 8;
            // 
            // btnSend
            // 
            btnSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSend.Location = new Point(316, 340);
            btnSend.Name = "btnSend";
            btnSend.Size = new Size(75, 23);
            btnSend.TabIndex = 9;
            btnSend.Text = "Отправить";
            btnSend.UseVisualStyleBackColor = true;
            btnSend.Click += btnSend_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(397, 340);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 10;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormSendMail
            // 
            CancelButton = btnCancel;
            ClientSize = new Size(484, 375);
            Controls.Add(lblTo);
            Controls.Add(txtTo);
            Controls.Add(lblFrom);
            Controls.Add(txtFrom);
            Controls.Add(lblSubject);
            Controls.Add(txtSubject);
            Controls.Add(txtBody);
            Controls.Add(lblAttachments);
            Controls.Add(lbAttachments);
            Controls.Add(btnSend);
            Controls.Add(btnCancel);
            MinimizeBox = false;
            Name = "FormSendMail";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Письмо разработчикам";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
