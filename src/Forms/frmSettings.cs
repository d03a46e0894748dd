/*
 * Edits the shared DispatcherSettings.Current, the listening port and the update parameters of an
 * AppUpdate. The constructor copies the current values into the controls. OK validates the port
 * and work folder, writes the settings back and saves them, writes the port only if it changed,
 * and applies the update parameters only when one differs, announcing that through UpdateEvent.
 * The start and stop buttons and closing the window raise UpdateEvent with their own command
 * strings, so a handler must be attached before then to receive them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Allabex.ApplicationUpdate;
using Allabex.Core.Functions;
using Allabex.ReportManager;

namespace ReportManager
{
    /// <summary>
    /// Настройки Менеджера печати и параметры обновления программы
    /// </summary>
    public class frmSettings : Form
    {
        private GroupBox gbReports;
        private Label lblWorkDir;
        private TextBox txtWorkDir;
        private CheckBox chkOpenAfterGenerate;
        private CheckBox chkUseInnerViewerByDefault;
        private Label lblServiceIP;
        private TextBox txtServiceIP;
        private Label lblPort;
        private TextBox txtPort;
        private GroupBox gbCache;
        private CheckBox chkCacheEnabled;
        private CheckBox chkCacheLocalApplicationUsing;
        private Label lblCacheBaseDir;
        private TextBox txtCacheBaseDir;
        private Label lblCacheSizeLimit;
        private NumericUpDown numCacheSizeLimit;
        private GroupBox gbMail;
        private Label lblSmtpServer;
        private TextBox txtSmtpServer;
        private Label lblSmtpPort;
        private NumericUpDown numSmtpPort;
        private Label lblMailTo;
        private TextBox txtMailTo;
        private GroupBox gbUpdate;
        private Label lblUpdateMode;
        private ComboBox cbUpdateMode;
        private Label lblUpdateFolder;
        private TextBox txtUpdateFolder;
        private Label lblProxyAddress;
        private TextBox txtProxyAddress;
        private Label lblProxyUserName;
        private TextBox txtProxyUserName;
        private Label lblProxyPassword;
        private TextBox txtProxyPassword;
        private Button btnUpdateStart;
        private Button btnUpdateStop;
        private Button btnOK;
        private Button btnCancel;

        private readonly AppUpdate appUpdate;

        // порт, прочитанный при открытии окна
        private readonly int port;

        /// <summary>
        /// Порт прослушивания изменён: сервер надо перезапустить
        /// </summary>
        public bool ChangePort;

        /// <summary>
        /// Команды обновлению: UPDATE_START, UPDATE_STOP, UPDATE_PARAMS_CHANGE, UPDATE_SETTINGS_CLOSED
        /// </summary>
        public event EventHandler<frmClientPool.ViewEventArgs> UpdateEvent;

        /// <summary>
        /// Reads DispatcherSettings.Current, so btnOK_Click later modifies and saves this same
        /// shared instance.
        /// </summary>
        public frmSettings(AppUpdate appUpdate)
        {
            InitializeComponent();
            this.appUpdate = appUpdate;

            DispatcherSettings settings = DispatcherSettings.Current;
            txtWorkDir.Text = settings.WorkDir;
            chkOpenAfterGenerate.Checked = settings.OpenAfterGenerate;
            chkUseInnerViewerByDefault.Checked = settings.UseInnerViewerByDefault;
            txtServiceIP.Text = settings.ServiceIP;
            port = Functions.ReadPortToListen();
            txtPort.Text = port.ToString();
            chkCacheEnabled.Checked = settings.CacheEnabled;
            chkCacheLocalApplicationUsing.Checked = settings.CacheLocalApplicationUsing;
            txtCacheBaseDir.Text = settings.CacheBaseDir;
            // Assigning a NumericUpDown value outside its range throws: CacheSizeLimit must lie
            // between 0 and long.MaxValue.
            numCacheSizeLimit.Value = settings.CacheSizeLimit;
            txtSmtpServer.Text = settings.SmtpServer;
            // The same range rule applies here: SmtpPort must lie between 0 and 65535.
            numSmtpPort.Value = settings.SmtpPort;
            txtMailTo.Text = settings.MailTo;

            // The selected index is the integer value of appUpdate.Mode, and btnOK_Click casts it
            // back the same way, so the three combo items must stay in enum order.
            cbUpdateMode.SelectedIndex = (int) appUpdate.Mode;
            txtUpdateFolder.Text = appUpdate.UpdateServer.Folder;
            // With no proxy configured, the three proxy boxes stay empty.
            ProxySettings proxy = appUpdate.UpdateServer.Proxy;
            if (proxy != null)
            {
                txtProxyAddress.Text = proxy.Address;
                txtProxyUserName.Text = proxy.UserName;
                txtProxyPassword.Text = proxy.Password;
            }
        }

        private void RaiseUpdateEvent(string ev)
        {
            // With no handler attached, the command is dropped.
            if (UpdateEvent != null)
                UpdateEvent(this, new frmClientPool.ViewEventArgs(ev));
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int newPort;
            // The port must be 1 to 18999 after trimming. For example, " 8080 " passes, while "0",
            // "19000" or "abc" show a warning and keep the window open with nothing saved.
            if (!int.TryParse(txtPort.Text.Trim(), out newPort) || newPort < 1 || newPort > 18999)
            {
                MessageBox.Show("Порт должен быть числом от 1 до 18999.", "Настройки", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Both checks run before anything is written, so a failed check leaves the settings,
            // port and update parameters unchanged.
            if (txtWorkDir.Text.Trim().Length == 0)
            {
                MessageBox.Show("Укажите рабочую папку отчётов.", "Настройки", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DispatcherSettings settings = DispatcherSettings.Current;
            settings.WorkDir = txtWorkDir.Text.Trim();
            settings.OpenAfterGenerate = chkOpenAfterGenerate.Checked;
            settings.UseInnerViewerByDefault = chkUseInnerViewerByDefault.Checked;
            settings.ServiceIP = txtServiceIP.Text.Trim();
            settings.CacheEnabled = chkCacheEnabled.Checked;
            settings.CacheLocalApplicationUsing = chkCacheLocalApplicationUsing.Checked;
            settings.CacheBaseDir = txtCacheBaseDir.Text.Trim();
            settings.CacheSizeLimit = (long) numCacheSizeLimit.Value;
            settings.SmtpServer = txtSmtpServer.Text.Trim();
            settings.SmtpPort = (int) numSmtpPort.Value;
            settings.MailTo = txtMailTo.Text.Trim();
            // Writes the whole settings object, including fields this window does not edit, to
            // DispatcherSettings.FileName.
            settings.Save();

            // Compares against the port read when the window opened. For example, opened with 8080
            // and left at 8080, nothing is written and ChangePort stays false.
            if (newPort != port)
            {
                Functions.WritePortToListen(newPort);
                ChangePort = true;
            }

            var mode = (UpdateMode2) cbUpdateMode.SelectedIndex;
            // When no proxy exists, an empty ProxySettings is used only for the comparison below,
            // and its null fields compare as empty strings.
            ProxySettings proxy = appUpdate.UpdateServer.Proxy ?? new ProxySettings();
            string proxyAddress = txtProxyAddress.Text.Trim();
            // Folder and address are compared trimmed, but user name and password are compared as
            // typed, so a trailing space in the password counts as a change.
            if (mode != appUpdate.Mode ||
                txtUpdateFolder.Text.Trim() != (appUpdate.UpdateServer.Folder ?? "") ||
                proxyAddress != (proxy.Address ?? "") ||
                txtProxyUserName.Text != (proxy.UserName ?? "") ||
                txtProxyPassword.Text != (proxy.Password ?? ""))
            {
                appUpdate.Mode = mode;
                appUpdate.UpdateServer.Folder = txtUpdateFolder.Text.Trim();
                // An empty proxy address clears the proxy even if a user name and password were
                // typed.
                appUpdate.UpdateServer.Proxy = proxyAddress.Length == 0
                                                   ? null
                                                   : new ProxySettings
                                                       {
                                                           Address = proxyAddress,
                                                           UserName = txtProxyUserName.Text,
                                                           Password = txtProxyPassword.Text
                                                       };
                // Raised only after appUpdate already holds the new values.
                RaiseUpdateEvent("UPDATE_PARAMS_CHANGE");
            }

            // DialogResult is set before Close so a ShowDialog caller sees OK. Close then fires
            // FormClosed, so UPDATE_SETTINGS_CLOSED follows any UPDATE_PARAMS_CHANGE.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnUpdateStart_Click(object sender, EventArgs e)
        {
            RaiseUpdateEvent("UPDATE_START");
        }

        private void btnUpdateStop_Click(object sender, EventArgs e)
        {
            RaiseUpdateEvent("UPDATE_STOP");
        }

        private void frmSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Raised on every close, whether by OK, Cancel or the window frame.
            RaiseUpdateEvent("UPDATE_SETTINGS_CLOSED");
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            gbReports = new GroupBox();
            lblWorkDir = new Label();
            txtWorkDir = new TextBox();
            chkOpenAfterGenerate = new CheckBox();
            chkUseInnerViewerByDefault = new CheckBox();
            lblServiceIP = new Label();
            txtServiceIP = new TextBox();
            lblPort = new Label();
            txtPort = new TextBox();
            gbCache = new GroupBox();
            chkCacheEnabled = new CheckBox();
            chkCacheLocalApplicationUsing = new CheckBox();
            lblCacheBaseDir = new Label();
            txtCacheBaseDir = new TextBox();
            lblCacheSizeLimit = new Label();
            numCacheSizeLimit = new NumericUpDown();
            gbMail = new GroupBox();
            lblSmtpServer = new Label();
            txtSmtpServer = new TextBox();
            lblSmtpPort = new Label();
            numSmtpPort = new NumericUpDown();
            lblMailTo = new Label();
            txtMailTo = new TextBox();
            gbUpdate = new GroupBox();
            lblUpdateMode = new Label();
            cbUpdateMode = new ComboBox();
            lblUpdateFolder = new Label();
            txtUpdateFolder = new TextBox();
            lblProxyAddress = new Label();
            txtProxyAddress = new TextBox();
            lblProxyUserName = new Label();
            txtProxyUserName = new TextBox();
            lblProxyPassword = new Label();
            txtProxyPassword = new TextBox();
            btnUpdateStart = new Button();
            btnUpdateStop = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            gbReports.SuspendLayout();
            gbCache.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) numCacheSizeLimit).BeginInit();
            gbMail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) numSmtpPort).BeginInit();
            gbUpdate.SuspendLayout();
            SuspendLayout();
            // 
            // gbReports
            // 
            gbReports.Controls.Add(lblWorkDir);
            gbReports.Controls.Add(txtWorkDir);
            gbReports.Controls.Add(chkOpenAfterGenerate);
            gbReports.Controls.Add(chkUseInnerViewerByDefault);
            gbReports.Controls.Add(lblServiceIP);
            gbReports.Controls.Add(txtServiceIP);
            gbReports.Controls.Add(lblPort);
            gbReports.Controls.Add(txtPort);
            gbReports.Location = new Point(12, 12);
            gbReports.Name = "gbReports";
            gbReports.Size = new Size(440, 150);
            gbReports.TabIndex = 0;
            gbReports.TabStop = false;
            gbReports.Text = "Отчёты";
            // 
            // lblWorkDir
            // 
            lblWorkDir.AutoSize = true;
            lblWorkDir.Location = new Point(12, 22);
            lblWorkDir.Name = "lblWorkDir";
            lblWorkDir.TabIndex = 0;
            lblWorkDir.Text = "Рабочая папка:";
            // 
            // txtWorkDir
            // 
            txtWorkDir.Location = new Point(150, 19);
            txtWorkDir.Name = "txtWorkDir";
            txtWorkDir.Size = new Size(280, 20);
            txtWorkDir.TabIndex = 1;
            // 
            // chkOpenAfterGenerate
            // 
            chkOpenAfterGenerate.AutoSize = true;
            chkOpenAfterGenerate.Location = new Point(12, 47);
            chkOpenAfterGenerate.Name = "chkOpenAfterGenerate";
            chkOpenAfterGenerate.TabIndex = 2;
            chkOpenAfterGenerate.Text = "Открывать отчёт после формирования";
            chkOpenAfterGenerate.UseVisualStyleBackColor = true;
            // 
            // chkUseInnerViewerByDefault
            // 
            chkUseInnerViewerByDefault.AutoSize = true;
            chkUseInnerViewerByDefault.Location = new Point(12, 70);
            chkUseInnerViewerByDefault.Name = "chkUseInnerViewerByDefault";
            chkUseInnerViewerByDefault.TabIndex = 3;
            chkUseInnerViewerByDefault.Text = "Открывать отчёты встроенным просмотрщиком";
            chkUseInnerViewerByDefault.UseVisualStyleBackColor = true;
            // 
            // lblServiceIP
            // 
            lblServiceIP.AutoSize = true;
            lblServiceIP.Location = new Point(12, 97);
            lblServiceIP.Name = "lblServiceIP";
            lblServiceIP.TabIndex = 4;
            lblServiceIP.Text = "Адрес сервиса печати:";
            // 
            // txtServiceIP
            // 
            txtServiceIP.Location = new Point(150, 94);
            txtServiceIP.Name = "txtServiceIP";
            txtServiceIP.Size = new Size(120, 20);
            txtServiceIP.TabIndex = 5;
            // 
            // lblPort
            // 
            lblPort.AutoSize = true;
            lblPort.Location = new Point(12, 123);
            lblPort.Name = "lblPort";
            lblPort.TabIndex = 6;
            lblPort.Text = "Порт:";
            // 
            // txtPort
            // 
            txtPort.Location = new Point(150, 120);
            txtPort.Name = "txtPort";
            txtPort.Size = new Size(60, 20);
            txtPort.TabIndex = 7;
            // 
            // gbCache
            // 
            gbCache.Controls.Add(chkCacheEnabled);
            gbCache.Controls.Add(chkCacheLocalApplicationUsing);
            gbCache.Controls.Add(lblCacheBaseDir);
            gbCache.Controls.Add(txtCacheBaseDir);
            gbCache.Controls.Add(lblCacheSizeLimit);
            gbCache.Controls.Add(numCacheSizeLimit);
            gbCache.Location = new Point(12, 168);
            gbCache.Name = "gbCache";
            gbCache.Size = new Size(440, 125);
            gbCache.TabIndex = 1;
            gbCache.TabStop = false;
            gbCache.Text = "Кэш расчётов";
            // 
            // chkCacheEnabled
            // 
            chkCacheEnabled.AutoSize = true;
            chkCacheEnabled.Location = new Point(12, 21);
            chkCacheEnabled.Name = "chkCacheEnabled";
            chkCacheEnabled.TabIndex = 0;
            chkCacheEnabled.Text = "Использовать кэш";
            chkCacheEnabled.UseVisualStyleBackColor = true;
            // 
            // chkCacheLocalApplicationUsing
            // 
            chkCacheLocalApplicationUsing.AutoSize = true;
            chkCacheLocalApplicationUsing.Location = new Point(12, 44);
            chkCacheLocalApplicationUsing.Name = "chkCacheLocalApplicationUsing";
            chkCacheLocalApplicationUsing.TabIndex = 1;
            chkCacheLocalApplicationUsing.Text = "Хранить кэш в папке локальных данных приложений";
            chkCacheLocalApplicationUsing.UseVisualStyleBackColor = true;
            // 
            // lblCacheBaseDir
            // 
            lblCacheBaseDir.AutoSize = true;
            lblCacheBaseDir.Location = new Point(12, 71);
            lblCacheBaseDir.Name = "lblCacheBaseDir";
            lblCacheBaseDir.TabIndex = 2;
            lblCacheBaseDir.Text = "Папка кэша:";
            // 
            // txtCacheBaseDir
            // 
            txtCacheBaseDir.Location = new Point(150, 68);
            txtCacheBaseDir.Name = "txtCacheBaseDir";
            txtCacheBaseDir.Size = new Size(280, 20);
            txtCacheBaseDir.TabIndex = 3;
            // 
            // lblCacheSizeLimit
            // 
            lblCacheSizeLimit.AutoSize = true;
            lblCacheSizeLimit.Location = new Point(12, 97);
            lblCacheSizeLimit.Name = "lblCacheSizeLimit";
            lblCacheSizeLimit.TabIndex = 4;
            lblCacheSizeLimit.Text = "Предел размера, байт:";
            // 
            // numCacheSizeLimit
            // 
            numCacheSizeLimit.Increment = 1048576;
            numCacheSizeLimit.Location = new Point(150, 95);
            numCacheSizeLimit.Maximum = long.MaxValue;
            numCacheSizeLimit.Name = "numCacheSizeLimit";
            numCacheSizeLimit.Size = new Size(140, 20);
            numCacheSizeLimit.TabIndex = 5;
            numCacheSizeLimit.ThousandsSeparator = true;
            // 
            // gbMail
            // 
            gbMail.Controls.Add(lblSmtpServer);
            gbMail.Controls.Add(txtSmtpServer);
            gbMail.Controls.Add(lblSmtpPort);
            gbMail.Controls.Add(numSmtpPort);
            gbMail.Controls.Add(lblMailTo);
            gbMail.Controls.Add(txtMailTo);
            gbMail.Location = new Point(12, 299);
            gbMail.Name = "gbMail";
            gbMail.Size = new Size(440, 78);
            gbMail.TabIndex = 2;
            gbMail.TabStop = false;
            gbMail.Text = "Письмо разработчикам";
            // 
            // lblSmtpServer
            // 
            lblSmtpServer.AutoSize = true;
            lblSmtpServer.Location = new Point(12, 22);
            lblSmtpServer.Name = "lblSmtpServer";
            lblSmtpServer.TabIndex = 0;
            lblSmtpServer.Text = "SMTP-сервер:";
            // 
            // txtSmtpServer
            // 
            txtSmtpServer.Location = new Point(150, 19);
            txtSmtpServer.Name = "txtSmtpServer";
            txtSmtpServer.Size = new Size(170, 20);
            txtSmtpServer.TabIndex = 1;
            // 
            // lblSmtpPort
            // 
            lblSmtpPort.AutoSize = true;
            lblSmtpPort.Location = new Point(330, 22);
            lblSmtpPort.Name = "lblSmtpPort";
            lblSmtpPort.TabIndex = 2;
            lblSmtpPort.Text = "Порт:";
            // 
            // numSmtpPort
            // 
            numSmtpPort.Location = new Point(370, 20);
            numSmtpPort.Maximum = 65535;
            numSmtpPort.Name = "numSmtpPort";
            numSmtpPort.Size = new Size(60, 20);
            numSmtpPort.TabIndex = 3;
            // 
            // lblMailTo
            // 
            lblMailTo.AutoSize = true;
            lblMailTo.Location = new Point(12, 48);
            lblMailTo.Name = "lblMailTo";
            lblMailTo.TabIndex = 4;
            lblMailTo.Text = "Адрес разработчиков:";
            // 
            // txtMailTo
            // 
            txtMailTo.Location = new Point(150, 45);
            txtMailTo.Name = "txtMailTo";
            txtMailTo.Size = new Size(280, 20);
            txtMailTo.TabIndex = 5;
            // 
            // gbUpdate
            // 
            gbUpdate.Controls.Add(lblUpdateMode);
            gbUpdate.Controls.Add(cbUpdateMode);
            gbUpdate.Controls.Add(lblUpdateFolder);
            gbUpdate.Controls.Add(txtUpdateFolder);
            gbUpdate.Controls.Add(lblProxyAddress);
            gbUpdate.Controls.Add(txtProxyAddress);
            gbUpdate.Controls.Add(lblProxyUserName);
            gbUpdate.Controls.Add(txtProxyUserName);
            gbUpdate.Controls.Add(lblProxyPassword);
            gbUpdate.Controls.Add(txtProxyPassword);
            gbUpdate.Controls.Add(btnUpdateStart);
            gbUpdate.Controls.Add(btnUpdateStop);
            gbUpdate.Location = new Point(12, 383);
            gbUpdate.Name = "gbUpdate";
            gbUpdate.Size = new Size(440, 185);
            gbUpdate.TabIndex = 3;
            gbUpdate.TabStop = false;
            gbUpdate.Text = "Обновление программы";
            // 
            // lblUpdateMode
            // 
            lblUpdateMode.AutoSize = true;
            lblUpdateMode.Location = new Point(12, 22);
            lblUpdateMode.Name = "lblUpdateMode";
            lblUpdateMode.TabIndex = 0;
            lblUpdateMode.Text = "Режим:";
            // 
            // cbUpdateMode
            // 
            cbUpdateMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cbUpdateMode.Items.AddRange(new object[] {"Видимый", "Скрытый", "Автоматический"});
            cbUpdateMode.Location = new Point(150, 19);
            cbUpdateMode.Name = "cbUpdateMode";
            cbUpdateMode.Size = new Size(180, 21);
            cbUpdateMode.TabIndex = 1;
            // 
            // lblUpdateFolder
            // 
            lblUpdateFolder.AutoSize = true;
            lblUpdateFolder.Location = new Point(12, 48);
            lblUpdateFolder.Name = "lblUpdateFolder";
            lblUpdateFolder.TabIndex = 2;
            lblUpdateFolder.Text = "Папка обновлений:";
            // 
            // txtUpdateFolder
            // 
            txtUpdateFolder.Location = new Point(150, 45);
            txtUpdateFolder.Name = "txtUpdateFolder";
            txtUpdateFolder.Size = new Size(280, 20);
            txtUpdateFolder.TabIndex = 3;
            // 
            // lblProxyAddress
            // 
            lblProxyAddress.AutoSize = true;
            lblProxyAddress.Location = new Point(12, 74);
            lblProxyAddress.Name = "lblProxyAddress";
            lblProxyAddress.TabIndex = 4;
            lblProxyAddress.Text = "Прокси-сервер:";
            // 
            // txtProxyAddress
            // 
            txtProxyAddress.Location = new Point(150, 71);
            txtProxyAddress.Name = "txtProxyAddress";
            txtProxyAddress.Size = new Size(280, 20);
            txtProxyAddress.TabIndex = 5;
            // 
            // lblProxyUserName
            // 
            lblProxyUserName.AutoSize = true;
            lblProxyUserName.Location = new Point(12, 100);
            lblProxyUserName.Name = "lblProxyUserName";
            lblProxyUserName.TabIndex = 6;
            lblProxyUserName.Text = "Пользователь прокси:";
            // 
            // txtProxyUserName
            // 
            txtProxyUserName.Location = new Point(150, 97);
            txtProxyUserName.Name = "txtProxyUserName";
            txtProxyUserName.Size = new Size(280, 20);
            txtProxyUserName.TabIndex = 7;
            // 
            // lblProxyPassword
            // 
            lblProxyPassword.AutoSize = true;
            lblProxyPassword.Location = new Point(12, 126);
            lblProxyPassword.Name = "lblProxyPassword";
            lblProxyPassword.TabIndex = 8;
            lblProxyPassword.Text = "Пароль прокси:";
            // 
            // txtProxyPassword
            // 
            txtProxyPassword.Location = new Point(150, 123);
            txtProxyPassword.Name = "txtProxyPassword";
            txtProxyPassword.PasswordChar = '*';
            txtProxyPassword.Size = new Size(280, 20);
            txtProxyPassword.TabIndex = 9;
            // 
            // btnUpdateStart
            // 
            btnUpdateStart.Location = new Point(150, 152);
            btnUpdateStart.Name = "btnUpdateStart";
            btnUpdateStart.Size = new Size(130, 23);
            btnUpdateStart.TabIndex = 10;
            btnUpdateStart.Text = "Обновить сейчас";
            btnUpdateStart.UseVisualStyleBackColor = true;
            btnUpdateStart.Click += btnUpdateStart_Click;
            // 
            // btnUpdateStop
            // 
            btnUpdateStop.Location = new Point(286, 152);
            btnUpdateStop.Name = "btnUpdateStop";
            btnUpdateStop.Size = new Size(144, 23);
            btnUpdateStop.TabIndex = 11;
            btnUpdateStop.Text = "Остановить обновление";
            btnUpdateStop.UseVisualStyleBackColor = true;
            btnUpdateStop.Click += btnUpdateStop_Click;
            // 
            // btnOK
            // 
            btnOK.Location = new Point(296, 580);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 4;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(377, 580);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSettings
            // 
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(464, 615);
            Controls.Add(gbReports);
            Controls.Add(gbCache);
            Controls.Add(gbMail);
            Controls.Add(gbUpdate);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSettings";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Настройки";
            FormClosed += frmSettings_FormClosed;
            gbReports.ResumeLayout(false);
            gbReports.PerformLayout();
            gbCache.ResumeLayout(false);
            gbCache.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) numCacheSizeLimit).EndInit();
            gbMail.ResumeLayout(false);
            gbMail.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) numSmtpPort).EndInit();
            gbUpdate.ResumeLayout(false);
            gbUpdate.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
