/*
 * Runs a tray-resident print manager window that receives report requests, queues them in the
 * shared PoolDispatcher and shows their progress in a list. Requests arrive as text over a
 * loopback TCP listener running on its own thread, and as TaskCommands over a named pipe;
 * CreateTask and the pipe handler turn them into TaskTemplate objects, add them to the pool and
 * pass them to ExecuteTask. Pool status, progress and ping events are queued to the UI thread with
 * BeginInvoke into DoUpdateList and DoUpdateProgress, which find each row by the task ID kept in
 * its Name. Finished reports open in Excel (optionally with VBA modules imported through
 * late-bound COM), OpenOffice, the shell or the report editor or viewer executables, and an
 * updater component is configured at load. CloseApplication cancels tasks, cleans working files
 * and stops the listener, while the window's X button only hides the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Allabex.ApplicationUpdate;
using Allabex.Core.Functions;
using Allabex.Core.Logging;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Core.Repmaker;
using Allabex.Core.Repmaker.NamedPipes;
using Allabex.Core.Utils;
using Allabex.ReportManager;
using Allabex.ReportManager.ReportCommon;
using ReportManager.Properties;
using Environment = System.Environment;
using Timer = System.Threading.Timer;

namespace ReportManager
{
    /// <summary>
    /// Tray-resident main window: it is hidden on its first Shown event and again in Load, and
    /// comes back only through the tray icon, the balloon tip or the Open menu item. Pool events
    /// reach lvTasks through BeginInvoke, and the TCP listener thread reaches CloseApplication
    /// through Invoke.
    /// </summary>
    public class frmClientPool : Form
    {
        #region Constants
        // constants
        private const string LOG_CONFIG_FILE = "log.config";

        /// <summary>
        /// Display name used as the tray icon tooltip in InitializeComponent and as the updater's
        /// application alias in RunUpdater.
        /// </summary>
        private const string ALIAS = "Менеджер печати";

        /// <summary>
        /// Confirmation text shown by appUpdate_DownloadNotification; any answer other than Yes
        /// cancels the download and closes the updater form.
        /// </summary>
        private const string QUESTION_CLOSE = "Не сохраненные документы будут потеряны. Продолжить?";

        #endregion

        #region Controls

        /// <summary>
        /// Designer container that owns notifyIcon and both context menus; Dispose releases it
        /// together with the form.
        /// </summary>
        private IContainer components;
        private StatusStrip statusStripMain;
        /// <summary>
        /// Status bar label; DoUpdateList and DeleteTasksFromList rewrite it with the total row
        /// count, for example "Всего [3] задач".
        /// </summary>
        private ToolStripStatusLabel status;
        private GroupBox gbReports;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuStripForIcon;
        private ToolStripMenuItem tsmItemOpen;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem tsmItemClose;
        private ToolStrip toolStripMain;
        private ToolStripButton tbtnPreferences;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tbtnExit;
        private ToolStripButton tbtnDeleteTask;
        private ToolStripSeparator toolStripSeparator2;
        private ContextMenuStrip contextMenuStripForTask;
        private ToolStripMenuItem mnuItemOpenReport;
        private ToolStripMenuItem mnuItemViewProtocol;
        private ToolStripMenuItem mnuItemCancelReport;
        private ToolStripButton tbtnSelectTask;
        private ToolStripButton tbtnUnselectTask;
        private ToolStripButton tbtnAbout;
        private ToolStripButton tbtnViewer;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton tbtnProtocol;
        private ToolStripMenuItem mnuItemOpenEditor;
        /// <summary>
        /// Parent item of the forced-format submenu; contextMenuStripForIcon_Opening sets its image
        /// to match DispatcherSettings.Current.TaskFormat, or clears it for the default format 0.
        /// </summary>
        private ToolStripMenuItem tsmFormat;
        private ToolStripMenuItem tsmFormat_off;
        private ToolStripMenuItem tsmFormat_Excel;
        private ToolStripMenuItem tsmFormat_OpenOffice;
        private ToolStripMenuItem tsmFormat_HTML;
        /// <summary>
        /// Updater component created in InitializeComponent with Visible mode; RunUpdater
        /// configures it and copies the reference into m_appUpdate.
        /// </summary>
        private AppUpdate appUpdate;
        private ToolStripButton tbtnMail;
        /// <summary>
        /// Format item whose Tag is "4"; it is hidden and disabled each time the tray menu opens,
        /// so format 4 cannot be picked from the menu.
        /// </summary>
        private ToolStripMenuItem tsmFormat_RDL;
        /// <summary>
        /// Task list. Load adds seven columns whose order the rest of the form relies on:
        /// SubItems[0] name, [1] status, [2] format, [3] path or progress text, [4] start time with
        /// the DateTime in its Tag, [5] duration, [6] task type. Each row's Name is the task ID and
        /// its Tag the ITask.
        /// </summary>
        public ListView lvTasks;
        private ToolStripMenuItem tsmFormat_ExcelX;

        #endregion

        /// <summary>
        /// Generator version read in Load; it stays "&lt;n/a&gt;" if loading the assembly throws
        /// and becomes "&lt;err&gt;" when the file has no AssemblyFileVersionAttribute. Load
        /// appends it to the window title and copies it into DispatcherSettings.Current.
        /// </summary>
        private string verGenerator = "<n/a>";

        /// <summary>
        /// Load copies this value into DispatcherSettings.Current.verCalculator next to
        /// verGenerator; nothing in this form assigns anything other than its initial
        /// "&lt;n/a&gt;".
        /// </summary>
        private string verCalculator = "<n/a>";
        
        // singleton объекты
        private readonly PoolDispatcher pool = PoolDispatcher.Instance;
        
        // блокировка для синхронизации обращений к Instance
        private static readonly Object syncRoot = new Object();
        
        // флаг прослушивания порта
        private Boolean isListeningPort = true;
        
        // слежение за закрытием уже запущенного и проинициализированного приложения
        private bool firstShow = true;
        
        // объект для синхронизации
        private object objIconClickLock = new object();
        
        // закрывается приложение или нет
        private bool isClosing;
        
        // порт, с которого принимаются сообщения
        private TcpListener server;
        
        // блокировка смены состояния чекбокса одиночным щелчком мыши в списке задач
        private bool IsChecked;

        /// <summary>
        /// Путь к Редактору Отчётов
        /// </summary>
        private static string ReportEditorPath;

        /// <summary>
        /// Open protocol windows keyed by task ID, so GetProtocol brings an existing window to the
        /// front instead of opening a second one; each window removes its own entry when it closes.
        /// </summary>
        private readonly Dictionary<Guid, frmProtocolView> listProtocols = new Dictionary<Guid, frmProtocolView>();

        /// <summary>
        /// When true, the TCP receive loop and CreateTask write the raw command text and
        /// intermediate task descriptions to the log at numbered checkpoints.
        /// </summary>
        private bool m_writeLog;

        // Менеджер именованных каналов
        private PipeServer m_pipeServer;

        /// <summary>
        /// Updater exposed through the AppUpdate property; RunUpdater assigns it before its
        /// NoUpdate check, so it is set even when updating is disabled, and stays null if
        /// RunUpdater throws first.
        /// </summary>
        protected AppUpdate m_appUpdate;

        /// <summary>
        /// Set from the /NOUPDATE switch together with CommandLineArgs.NoUpdate, and only when
        /// /PORT: is also present on the command line.
        /// </summary>
        public bool m_NoUpdate;

        /// <summary>
        /// Holds the /RM_LOG_PATH: value when it is not empty; only ReadCommandLineArgs fills it.
        /// </summary>
        private string m_externalPathLog;


        // оповещение о необходимости обновиться
        private bool NewVersionMessage;

        /// <summary>
        /// Gives other code the configured updater; returns null when RunUpdater failed before
        /// storing it.
        /// </summary>
        public AppUpdate AppUpdate
        {
            get { return m_appUpdate; }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates appUpdate and all controls;
        /// ReadCommandLineArgs runs before Load so IsArgs, Port and NoUpdate are ready when Load
        /// and RunUpdater read them.
        /// </summary>
        public frmClientPool()
        {
            InitializeComponent();
            ReadCommandLineArgs();

            // A one-shot control file beside the executable carries key=value lines; it is read,
            // applied and deleted, so its setting is applied once.
            string fileControl = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "report_manager.control");
            // Результат предыдущей установки компонент был "руками" занесён в файл управления. Надо его прочесть и удалить, чтобы больше не мозолил глаз.
            if (File.Exists(fileControl))
            {
                string[] paramsLN = File.ReadAllLines(fileControl);
                foreach (string param in paramsLN)
                {
                    string paramLN = param;
                    // Text from the first ';' on is a comment and is cut off before splitting.
                    // Example: "Generator = OLD ; note" becomes "Generator = OLD ", which splits
                    // into key "generator" and value "old" and sets UseOldRepmaker to true.
                    int indexCommentLN = paramLN.IndexOf(';');
                    if (indexCommentLN >= 0)
                        paramLN = StringHelper.SubString(paramLN, 0, indexCommentLN);
                    string[] keyValue = paramLN.Split(new[] {'='});
                    // Lines without exactly one '=' are ignored, as are keys other than generator;
                    // any generator value other than old sets UseOldRepmaker to false.
                    if (keyValue.Length == 2)
                    {
                        string key = keyValue[0].Trim().ToLower();
                        string value = keyValue[1].Trim().ToLower();
                        if (key.Equals("generator"))
                            DispatcherSettings.Current.UseOldRepmaker = value.Equals("old");
                    }
                }
                // The file is removed after reading so later starts do not apply it again.
                File.Delete(fileControl);
            }
        }

        /// <summary>
        /// Событие закрытия формы
        /// </summary>
        private void ClientPoolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // если уже закрыто приложение, то надо закрыть это окно
            if (isClosing) return;
            // если закрывается не по нажатию кнопки X, то закрываем приложение
            if (e.CloseReason != CloseReason.UserClosing)
            {
                // CloseApplication sets isClosing before calling Close, so that re-entry returns
                // above without cancelling and the form really closes. Any close not started by
                // the user disposes the pipe server and runs the full shutdown without asking
                // about leftover files.
                if (m_pipeServer != null)
                    m_pipeServer.Dispose();
                CloseApplication(false);
                return;
            }
            // если закрытие по нажатию кнопки X, то только спрятать окно
            e.Cancel = true;
            // Cancelling and hiding keeps the process, the listener and the pool running in the
            // tray; only CloseApplication ends the application.
            HideWindow();
        }

        /// <summary>
        /// Empty handler that Load attaches to the tray icon's DoubleClick; the visible reaction
        /// comes from notifyIcon_DoubleClick, which InitializeComponent wires to the same event.
        /// </summary>
        private void icon_Click(object sender, EventArgs e) {}

        /// <summary>
        /// Свернуть окно
        /// </summary>
        private void HideWindow()
        {
            // Both Hide and Visible = false are applied; the window keeps existing and is reached
            // again through the tray.
            Hide();
            Visible = false;
        }

        /// <summary>
        /// Восстановить окно
        /// </summary>
        private void ShowWindow()
        {
            // Shows and activates the window and scrolls to the newest task.
            Show();
            Visible = true;
            // ScrollingLastTask also selects the last row, which changes what the double-click and
            // context-menu handlers act on.
            ScrollingLastTask();
            Focus();
            Activate();
        }

        /// <summary>
        /// OnShown
        /// </summary>
        private void frmClientPool_Shown(object sender, EventArgs e)
        {
            // первый раз отображаем с режиме Visible = false
            if (firstShow) {
                // The first Shown event hides the form again, so start-up never leaves the window
                // on screen; later Show calls from the tray are not affected because firstShow is
                // cleared here.
                Visible = false;
                firstShow = false;
            }
        }


        /// <summary>
        /// Загрузка формы
        /// </summary>
        private void frmClientPool_Load(object sender, EventArgs e)
        {
            // Startup order: log the version, start the named pipe, configure the updater,
            // subscribe to pool events, add list columns, start the TCP listener, then hide the
            // window and show the tray icon.
            Logger.Instance.Info(
                String.Format("Менеджер Печати успешно запущен (версия '{0}').", PathHelper.Version));

            // The named pipe server starts first; requests it receives are handled by
            // m_poolNamedPipe_ParamsRecived.
            RunPipe();
            // RunUpdater swallows all exceptions, so an updater problem never stops the form from
            // loading.
            RunUpdater();

            // проставляем путь к Report Editor в реестра, если его нет
            if (!CommandLineArgs.IsArgs)
                Functions.SetPathRegister();

            // событие об изменении статуса запроса
            pool.ReportStatusChanged +=
                OnReportStatusChanged;
                // событие об изменении прогресса запроса
            pool.ReportProgressChanged +=
                OnReportProgressChanged;
            // событие пинга запроса
            pool.ReportPingChanged +=
                OnReportPingChanged;
            // проверка задачи
            pool.StartCheckTask();

            // определяе размер колонок списка задач
            ColumnHeader ch = new ColumnHeader {Text = "Документ", Width = 250};
            // The seven columns are added in a fixed order; DoUpdateList, DoUpdateProgress,
            // itemTaskClick and GetCountExecutableTasks address them by index, so inserting or
            // reordering a column shifts all of those indexes.
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Статус", Width = 80};
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Формат", Width = 70};
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Путь", Width = 200};
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Начало", Width = 120};
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Длительность", Width = 90};
            lvTasks.Columns.Add(ch);
            ch = new ColumnHeader {Text = "Тип", Width = 60};
            lvTasks.Columns.Add(ch);

            // создаем поток для прослушивания порта
            if (!CommandLineArgs.IsArgs)
                StartServer();
            else
                StartServer(CommandLineArgs.Port);

            // The window is hidden before the tray icon is made visible; from here on the
            // application is reached through the icon.
            HideWindow();

            notifyIcon.Icon = Resources.print;
            notifyIcon.Visible = true;
            notifyIcon.DoubleClick += icon_Click;
            notifyIcon.BalloonTipClicked += notifyIcon_BalloonTipClicked;

            // Places the form in the bottom-right corner of the primary screen's working area,
            // which leaves out the taskbar.
            Left = Screen.PrimaryScreen.WorkingArea.Width - Width;
            Top = Screen.PrimaryScreen.WorkingArea.Height - Height;

            const string EDITOR = "ReportEdit.exe";
            string pathME = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + EDITOR;
            // A ReportEdit.exe next to this executable takes priority over the RE_PATH registry
            // value; openReport recomputes the same path each time it opens a report internally.
            ReportEditorPath = File.Exists(pathME) ? pathME : Functions.ReadRegisrty("RE_PATH");

            if (DispatcherSettings.Current.CacheEnabled)
            {
                // An empty FileCacheBaseDirectory is assigned when the cache uses the local
                // application folder, otherwise the configured base directory. Cleaning then runs
                // on its own thread so start-up does not wait for it.
                Allabex.Core.Repmaker.Cache.CalcCache.FileCacheBaseDirectory = DispatcherSettings.Current.CacheLocalApplicationUsing ? "" : DispatcherSettings.Current.CacheBaseDir;
                var cleanCache = new Thread(CleanCache);
                cleanCache.Start();
            }

            // Appends the application version to the title; the generator version is appended a
            // few steps later.
            Text = String.Format("{0} {1}", Text.Trim(), PathHelper.Version);
            try
            {
                // Loads the generator DLL from the base directory only to read its file version
                // attribute; a missing or unloadable file throws and is swallowed, leaving
                // "<n/a>".
                AssemblyFileVersionAttribute ver = TypeDescriptionHelper.GetAttribute<AssemblyFileVersionAttribute>(Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + "Allabex.Core.ReportGenerator.dll"));
                if (ver != null)
                    verGenerator = ver.Version;
                else
                    verGenerator = "<err>";
            }
            catch (Exception)
            {
            }
            Text += String.Format(" (версия генератора: {0})", verGenerator);
            DispatcherSettings.Current.verGenerator = verGenerator;
            DispatcherSettings.Current.verCalculator = verCalculator;

            // Without command-line arguments, files in the Logs folder beside the executable
            // matching the masks "log2010*." and "log2010*.txt" are deleted; DeleteFilesAndDir
            // ignores files it cannot remove.
            if (!CommandLineArgs.IsArgs)
            {
                // удаляем остатки временных папок
                string[] ext = new[] {".", ".txt"};
                List<string> list =
                    GetListFiles(Path.GetDirectoryName(Application.ExecutablePath) + "\\Logs", "log2010*", ext);
                if (list.Count > 0)
                    DeleteFilesAndDir(list, null);
            }
        }

        private void LoadReportTasks()
        {
            List<string> logs = GetListFiles(DispatcherSettings.Current.WorkDir, new List<string> {"log"});
            foreach (string logFile in logs)
            {
                new TaskTemplate("", "", "", null, "excel");
            }
        }

        private void CleanCache()
        {
            // Runs on the thread started in Load; a size limit of zero or less skips cleaning.
            if (DispatcherSettings.Current.CacheSizeLimit > 0)
                Allabex.Core.Repmaker.Cache.CalcCache.ServiceFileCacheClean(DispatcherSettings.Current.CacheSizeLimit);
        }


        /// <summary>
        /// DoubleClick на задаче
        /// </summary>
        private void lvTasks_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click passes null for external, so itemTaskClick chooses internal or
            // external opening from the settings.
            itemTaskClick(sender, null);
        }

        private void mnuItemOpenReport_Click(object sender, EventArgs e)
        {
            // The context menu's Open entry forces the external application.
            itemTaskClick(lvTasks, true);
        }

        private void mnuItemOpenEditor_Click(object sender, EventArgs e)
        {
            // The context menu's editor entry forces the internal editor or viewer.
            itemTaskClick(lvTasks, false);
        }

        private void itemTaskClick(object sender, bool? external)
        {
            // берем ListView
            ListView panel = sender as ListView;

            // Only a ListView sender is handled; a null external argument means the choice follows
            // the settings.
            if (panel == null) return;

            // узнаем какие элементы выбраны
            ListView.SelectedListViewItemCollection items = panel.SelectedItems;

            // если выбранных элементов нет, то ничего не делаем
            if (items.Count == 0) return;

            // если выбран, то сбрасываем
            items[0].Checked = !items[0].Checked;

            // The toggle just above reverses the check change a ListView with check boxes makes on
            // double-click. The row's Tag holds the ITask set by DoUpdateList, and only the first
            // selected row is acted on.
            ITask task = items[0].Tag as ITask;

            // Batch tasks that wrote into a folder open that folder through the shell instead of a
            // report; a failure shows the folder path so the user can open it by hand.
            if (task.TaskParams != null && !String.IsNullOrEmpty(task.TaskParams.BatchReportDir))
            {
                var start = new ProcessStartInfo {FileName = task.TaskParams.BatchReportDir};
                try
                {
                    // The Process object is disposed at once; the started program keeps running.
                    using (Process.Start(start)){}
                }
                catch (Exception ee)
                {
                    MessageBox.Show(
                        String.Format(
                            "Не удалось открыть папку выгрузки:\r\n{0}\r\n\r\nВы можете попытаться самостоятельно её открыть:\r\n{1}",
                            ee.Message, task.TaskParams.BatchReportDir), "Ошибка открытия папки",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                return;
            }
                // определяем: открывать выбранный отчёт во внешнем просмотрщике или внутреннем

            bool isExternal = external != null ? (bool) external : !DispatcherSettings.Current.UseInnerViewerByDefault;
            // Clears the flag set by lvTasks_MouseClick after a click in the check-box area, so
            // later ItemChecked events again revert stray check changes.
            IsChecked = false;
            // With no explicit choice, editable reports always open in the internal editor,
            // whatever UseInnerViewerByDefault says.
            if (external == null && task.EditableReport)
                isExternal = false;

            // The protocol is shown instead of the report when the path column starts with a '#'
            // or '•' marker, when the error code is anything other than NoError or
            // ErrorCancelTask, or when the status is Error; otherwise only a Success task opens
            // and other statuses do nothing. Example: path text "• Нет данных для печати" opens
            // the protocol.
            if ((items[0].SubItems[3].Text.Length > 1 &&
                 CoreFunctions.inList(items[0].SubItems[3].Text.Substring(0, 1), new object[] {"#", "•"}) ||
                 !CoreFunctions.inList(task.TaskParams.ErrorCode, new object[] {RepmakerEnum.ErrorCode.NoError, RepmakerEnum.ErrorCode.ErrorCancelTask}) ||
                 task.Status == ReportStatus.Error))
                GetProtocol();
            else
                if (task.Status == ReportStatus.Success)
                    openReportList(task, isExternal);
        }

        /// <summary>
        ///     Перед открытием проверяет, сгенерен ли уже файл отчета.
        /// </summary>
        /// <param name="task">Задача, ассоциированная с отчетом</param>
        /// <param name="external">Признак внешнего просмотра</param>
        public void openReportList(ITask task, bool external)
        {
            // A task without a path list has nothing to open.
            if (task.Path == null) return;

            // For multi-file reports the user chooses: Yes opens every file now, No shows
            // frmFileList so files can be picked individually.
            if ((task.Path.Count > 1) &&
                (MessageBox.Show(String.Format("Отчёт состоит из {0} файлов.\nВы хотите открыть их все сразу\n(это может занять некоторое время)?",
                                               task.Path.Count), "Внимание", MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No))
            {
                var listf = new frmFileList(task, external);
                listf.ShowDialog();
                return;
            }

            // Paths starting with the '#' or '•' markers are skipped. Missing files are collected
            // for one message, an empty path ends the method silently, and a failed openReport
            // stops opening the remaining files.
            var filesNotFound = new List<string>();
            foreach (string file in from file in task.Path
                                    where !file.StartsWith("#") && !file.StartsWith("•")
                                    select file)
            {
                // провереим наличие файла
                if (!File.Exists(file))
                {
                    if (String.IsNullOrEmpty(file)) return;
                    filesNotFound.Add(file);
                }
                else
                    if (!openReport(task, file, external)) break;
            }

            if (filesNotFound.Count > 0 && !String.IsNullOrEmpty(filesNotFound[0]))
            {
                // Every missing path is listed in one message box.
                var message = new StringBuilder();
                message.AppendLine("Не удалось найти следующие файлы,");
                message.AppendLine("возможно, они были уже удалёны:");
                foreach (string path in filesNotFound)
                    message.AppendLine(path);
                MessageBox.Show(message.ToString(), "Ошибка открытия", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Открытие отчета
        /// </summary>
        /// <param name="task">Экземпляр задачи, ассоциированной с отчетом</param>
        /// <param name="filepath">Путь к файлу отчета</param>
        /// <param name="external">Признак внешнего просмотра</param>
        public static bool openReport(ITask task, string filepath, bool external)
        {
            // Static so it works without a form instance; every failure path shows its own message
            // and returns false, which makes openReportList stop opening further files.
            var start = new ProcessStartInfo();


            // Excel's COM registration is probed up front; a null type, or a
            // NotImplementedException from the lookup, means Excel is treated as absent.
            Type excel = null;
            try
            {
                excel = Type.GetTypeFromProgID("Excel.Application");
            }
            catch (NotImplementedException)
            {
            }
            
            // External opening of an Excel report falls back to the internal editor when Excel is
            // not registered, after telling the user.
            if (external && (task.ReportMode.ToLower() == "excel" || task.ReportMode.ToLower() == "excel2007"))
            {
                if (excel == null)
                {
                    MessageBox.Show("Программе не удалось найти установленный Excel, поэтому документ был открыт встроенным редактором отчетов.",
                        "Ошибка запуска Excel");
                    external = false;
                }
            }

            if (external)
            {
                switch (task.ReportMode.ToLower())
                {
                    case "excel":
                    case "excel2007":
                        // For an .xls result, an .htm file derived from the same path is opened
                        // instead when that file exists.
                        if (filepath.EndsWith(".xls"))
                        {
                            string htmlFilepath = StringHelper.SubString(filepath, 0, -4) + ".htm";
                            if (File.Exists(htmlFilepath))
                                filepath = htmlFilepath;
                        }

                        // When the task carries VBA modules, RunExcel opens the workbook itself;
                        // only when it returns false (modules not found, or Excel failed) is Excel
                        // started plainly with the file.
                        if (task.VbaModules != null && task.VbaModules.Count > 0)
                            if (RunExcel(task.VbaModules, task.VbaFunctions, filepath, task.UserSettingsTable)) return true;

                        // The /e switch and the quoted path are passed to the excel command, which
                        // the shell resolves.
                        start.Arguments = String.Format("/e \"{0}\"", filepath);
                        start.FileName = "excel";
                        try
                        {
                            using (Process.Start(start)) {}
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Не удалось запустить Excel:\n" + e.Message, "Ошибка запуска отчёта",
                                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        break;
                    // OpenOffice is started as soffice with the quoted path.
                    case "openoffice":
                        start.Arguments = String.Format("\"{0}\"", filepath);
                        start.FileName = "soffice";
                        try
                        {
                            using (Process.Start(start)) {}
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Не удалось запустить OpenOffice:\n" + e.Message, "Ошибка запуска отчёта",
                                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        break;
                    // HTML and every other mode open the file with its associated program through
                    // the shell.
                    default:
                        start.FileName = filepath;
                        try
                        {
                            using (Process.Start(start)) {}
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Не удалось открыть сгенерированный отчёт:\n" + e.Message, "Ошибка запуска отчёта", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        break;
                }
            }
            else
            {
                // The editor path is recomputed on every call from the executable folder or the
                // RE_PATH registry value, updating the static ReportEditorPath that
                // contextMenuStripForTask_Opening checks.
                string pathEditor = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ReportEdit.exe");
                ReportEditorPath = File.Exists(pathEditor) ? pathEditor : Functions.ReadRegisrty("RE_PATH");
                // Non-editable reports use ReportView.exe from the same folder by replacing the
                // file name in the path. Example: C:\RM\ReportEdit.exe becomes
                // C:\RM\ReportView.exe.
                if (!task.EditableReport)
                    ReportEditorPath = ReportEditorPath.Replace("ReportEdit.exe", "ReportView.exe");
                if (!String.IsNullOrEmpty(ReportEditorPath))
                {
                    if (File.Exists(ReportEditorPath))
                    {
                        string fullPath = Path.GetFullPath(filepath);
                        string commandLine = String.Format("\"{0}\"", fullPath);
                        // Editable reports get /edit and the task's connection string after the
                        // quoted full path, so the arguments look like "C:\out\r.xls" /edit
                        // "/cs:<connection string>".
                        if (task.EditableReport)
                            commandLine += String.Format(" /edit \"/cs:{0}\"", task.ConnectionString);
                        start.Arguments = commandLine;
                        start.FileName = ReportEditorPath;
                        // With UseShellExecute false the executable is started directly with the
                        // argument string.
                        start.UseShellExecute = false;
                        try
                        {
                            using (Process.Start(start)) {}
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(String.Format("Не удалось запустить редактор отчётов:\n{0}\n\nВозможно, вам необходимо переустановить Редактор Отчётов (Report Editor).", e.Message), 
                                "Ошибка запуска отчёта", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Редактор отчётов по указанному в реестре пути не найден." + "\nПожалуйста, переустановите Редактор Отчётов (Report Editor).", "Ошибка запуска отчёта", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Редактор отчётов не установлен или установлен не корректно."+ "\nПожалуйста, установите Редактор Отчётов (Report Editor).",
                                    "Ошибка запуска отчёта", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
    
            // Reached after a successful launch or after RunExcel opened the workbook.
            return true;
        }

        /// <summary>
        /// Opens the workbook in a new Excel instance through late-bound COM calls, imports the VBA
        /// modules, pushes the settings table into each sheet through the ScriptSet macro, runs the
        /// listed macros and then shows Excel. Returns false without creating Excel when the
        /// modules cannot all be found, and false after quitting Excel when a COM call fails; in
        /// both cases openReport falls back to a plain Excel launch.
        /// </summary>
        private static bool RunExcel(List<string> vbaModules, List<string> VbaFunctions, string filepath, DataTable nastr)
        {
            // если в папке Modules нет всех модулей, то используется путь из аргумента ModulesPath
            string modulesDir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Modules");
            // The Modules folder is used only if every module exists there; one missing file
            // rejects the whole folder.
            if (Directory.Exists(modulesDir))
            {
                foreach (string vbaModule in vbaModules)
                {
                    string vbaModulePath = Path.Combine(modulesDir, vbaModule);
                    if (!File.Exists(vbaModulePath))
                    {
                        modulesDir = null;
                        break;
                    }
                }
            }
            else
                modulesDir = null;

            // The ModulesPath argument is the fallback and also needs every module; with neither
            // location complete the method returns before Excel is created.
            if (modulesDir == null)
            {
                if (String.IsNullOrEmpty(CommandLineArgs.ModulesPath))
                    return false;
                foreach (string vbaModule in vbaModules)
                {
                    string vbaModulePath = Path.Combine(CommandLineArgs.ModulesPath, vbaModule);
                    if (!File.Exists(vbaModulePath))
                        return false;
                }
                modulesDir = CommandLineArgs.ModulesPath;
            }

            // The thread culture is switched to en-US for the COM calls and restored before
            // returning.
            CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            bool running = true;
            
            // A fresh Excel instance is created and stays invisible; Visible is set only at the
            // end and only on success.
            Type objExcelType = Type.GetTypeFromProgID("Excel.Application");
            object objExcel = Activator.CreateInstance(objExcelType);
            try
            {
                Object workbooks = objExcel.GetType().InvokeMember("Workbooks",
                                                                   BindingFlags.GetProperty, null, objExcel, null);
                object[] args = {filepath};
                Object workbook = workbooks.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null,
                                                                   workbooks, args);

                Object sheets = workbook.GetType().InvokeMember("Sheets", BindingFlags.GetProperty, null,
                                                                workbook, null);
                // The sheet count is read once; sheets are addressed by 1-based index below.
                int val = (int) sheets.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sheets, null);
                // Access to VBE and its VBComponents is needed to import modules; any exception
                // from these calls lands in the outer catch, which reports it and quits Excel.
                Object vbe = objExcel.GetType().InvokeMember("VBE", BindingFlags.GetProperty, null, objExcel, null);
                Object vbProject = vbe.GetType().InvokeMember("ActiveVBProject", BindingFlags.GetProperty, null,
                                                              vbe, null);
                Object vbComponents = vbProject.GetType().InvokeMember("VBComponents", BindingFlags.GetProperty, null,
                                                                       vbProject, null);
                var sb = new StringBuilder();
                string modulesNotFound = String.Empty;

                // Modules are imported from the chosen folder; a file missing at this point is
                // named in the warning instead of failing the open.
                foreach (string vbaModule in vbaModules)
                {
                    string vbaModulePath = Path.Combine(modulesDir, vbaModule);
                    if (File.Exists(vbaModulePath))
                        vbComponents.GetType().InvokeMember("Import", BindingFlags.InvokeMethod, null,
                                                            vbComponents, new object[] {vbaModulePath});
                    else
                        modulesNotFound += String.Format(" -{0}{1}", vbaModulePath, Environment.NewLine);
                }
                if (!String.IsNullOrEmpty(modulesNotFound))
                {
                    sb.AppendLine("Не удалось найти модули:");
                    sb.AppendLine(modulesNotFound);
                }
                try
                {
                    // For every sheet and every settings row, ScriptSet is run with the sheet, the
                    // setting name and its value as text. A leading '@' is stripped, so "@Year" is
                    // passed as "Year", while a lone "@" is passed unchanged. Any exception ends
                    // the whole loop silently.
                    for (int i = 1; i <= val; i++)
                    {
                        Object sheet = sheets.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, sheets,
                                                                     new object[] {i});

                        foreach (DataRow nastrRow in nastr.Rows)
                        {
                            string strNameNastr = (string)nastrRow["nastr"];
                            //параметры указанные со знака "@" значения требуемые макросу.
                            if (!String.IsNullOrEmpty(strNameNastr) && strNameNastr.StartsWith("@") && strNameNastr.Length > 1)
                                strNameNastr = strNameNastr.Substring(1);
                            objExcel.GetType().InvokeMember("Run", BindingFlags.InvokeMethod, null, objExcel,
                                                            new object[]
                                                                {"ScriptSet", sheet, String.Format("{0}", strNameNastr),
                                                                 String.Format("{0}", nastrRow["value"])});
                        }
                    }
                }
                catch{}


                // Each macro entry is split on ':' and ',' with empty parts dropped; the first
                // part is the macro name and the rest become string arguments. Example:
                // "Fill:A1,10" runs Run("Fill", "A1", "10"). A macro that throws is named in the
                // warning and the next one still runs.
                string funcNotFound = "";
                foreach (string vbaFunction in VbaFunctions)
                {
                    string[] a = vbaFunction.Split(new[] {":", ","}, StringSplitOptions.RemoveEmptyEntries);
                    object[] args1 = new object[a.Count()];
                    for (int i = 0; i < a.Count(); i++)
                        args1[i] = a[i];
                    try
                    {
                        objExcel.GetType().InvokeMember("Run", BindingFlags.InvokeMethod, null, objExcel, args1);
                    }
                    catch
                    {
                        funcNotFound += String.Format(" -{0}{1}", a[0], Environment.NewLine);
                    }

                }
                if (!String.IsNullOrEmpty(funcNotFound))
                {
                    sb.AppendLine("Не удалось запустить макросы:");
                    sb.AppendLine(funcNotFound);
                }
                // Missing modules and failed macros are reported together in one warning once the
                // workbook is ready.
                if (!String.IsNullOrEmpty(sb.ToString().Trim()))
                    MessageBox.Show(sb.ToString(),
                                    "Открытие Excel",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred because InvokeMember wraps errors
                // from the called member in a TargetInvocationException.
                string strEx = e.Message;
                if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
                    strEx = e.InnerException.Message;
                MessageBox.Show("Не удалось запустить Excel:" + Environment.NewLine + strEx, "Ошибка запуска отчёта",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Marks the failure and quits Excel so no hidden instance is left behind; an error
                // from Quit is ignored.
                running = false;
                try
                {
                    objExcel.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, objExcel, null);
                }
                catch {}
            }
            // Excel becomes visible only on success; ReleaseComObject drops this side's reference
            // and GetTotalMemory(true) forces a full collection so leftover runtime wrappers are
            // released too.
            if (running)
                objExcel.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, objExcel, new object[] { true });
            Thread.CurrentThread.CurrentCulture = oldCI;
            Marshal.ReleaseComObject(objExcel);
            GC.GetTotalMemory(true);
            return running;
        }

        /// <summary>
        /// ClicNtifyIcon BalloonTip
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // Clicking the balloon opens the window scrolled to the newest task.
            ShowWindow();
        }

        /// <summary>
        /// Обработка события от пула, об изменении статуса
        /// </summary>
        private void OnReportStatusChanged(object sender, TaskEvent e)
        {
            // BeginInvoke queues the update on the list's UI thread without blocking the thread
            // that raised the event; a disposed list during shutdown skips it.
            if (lvTasks.IsDisposed) return;
            var d = new UpdateList(DoUpdateList);
            lvTasks.BeginInvoke(d, new[] {e.Task});
        }

        /// <summary>
        /// Обработка события от пула, об изменении прогресса
        /// </summary>
        private void OnReportProgressChanged(object sender, TaskEvent e)
        {
            if (lvTasks.IsDisposed) return;
            // Progress events go to DoUpdateProgress, which rewrites only the path/progress
            // column.
            var d = new UpdateList(DoUpdateProgress);
            lvTasks.BeginInvoke(d, new[] { e.Task });
        }

        /// <summary>
        /// Обработка события от пула, о пинге задачи
        /// </summary>
        private void OnReportPingChanged(object sender, TaskEvent e)
        {
            if (lvTasks.IsDisposed) return;
            // Ping events share DoUpdateProgress, which advances the spinner on each call.
            var d = new UpdateList(DoUpdateProgress);
            lvTasks.BeginInvoke(d, new[] { e.Task });
        }

        /// <summary>
        /// Ищет свободный порт для Server'ов
        /// </summary>
        private void StartServer()
        {
            int firstPort = Functions.ReadPortToListen();
            for (int portToListen = firstPort; portToListen < 19000; portToListen++)
            {
                try
                {
                    IPAddress address = IPAddress.Parse("127.0.0.1");
                    server = new TcpListener(address, portToListen);
                    server.Start();
                    // Each successful bind starts its own AcceptTaskListener thread, which reads
                    // the server field.
                    var serverThread = new Thread(AcceptTaskListener);
                    serverThread.Start();
                    if (portToListen != firstPort)
                        Functions.WritePortToListen(portToListen);
                }
                catch
                {
                    // A bind failure moves to the next port; the break below stops after the first
                    // success.
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Прослушивание заданного порта
        /// </summary>
        private void StartServer(int port)
        {
            // Listens on exactly the port given by /PORT:; any failure is swallowed, leaving no
            // TCP listener while the named pipe still works.
            try
            {
                IPAddress address = IPAddress.Parse("127.0.0.1");
                server = new TcpListener(address, port);
                server.Start();
                var serverThread = new Thread(AcceptTaskListener);
                serverThread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Проверка аргументов командной строки, нужно ли слушать конкретный порт
        /// </summary>
        private void ReadCommandLineArgs()
        {
            // Finds the first double quote after position 0, which is the closing quote when the
            // command line starts with a quoted executable path; everything after it, trimmed, is
            // taken as the argument string.
            int begin = Environment.CommandLine.IndexOf("\"", 1);
            string args = Environment.CommandLine.Substring(begin + 1).Trim();

            // Switches are read only when /PORT: is present; otherwise IsArgs stays false and Load
            // uses the port scan, the registry path setup and the old log cleanup.
            if (args.Contains("/PORT:"))
            {
                CommandLineArgs.IsArgs = true;

                // The port is the five characters after "/PORT:", and non-numeric text falls back
                // to 19589. Example: "/PORT:19600" gives 19600.
                string str = args.Substring(args.IndexOf("/PORT:") + 6, 5);
                int resultPort;
                CommandLineArgs.Port = int.TryParse(str, out resultPort) ? resultPort : 19589;

                // Adding 12 here (15 for the config key) lands on the key's trailing colon, and
                // the value runs from just after the colon up to the next double quote. Example:
                // /RM_LOG_PATH:C:\logs" yields C:\logs.
                int index = args.IndexOf("/RM_LOG_PATH:") + 12;
                int length = args.IndexOf("\"", index + 1) - index;
                CommandLineArgs.LogPath = args.Substring(index + 1, length - 1);
                if (!String.IsNullOrEmpty(CommandLineArgs.LogPath))
                    m_externalPathLog = CommandLineArgs.LogPath;

                index = args.IndexOf("/RM_CONFIG_PATH:") + 15;
                length = args.IndexOf("\"", index + 1) - index;
                CommandLineArgs.ConfigPath = args.Substring(index + 1, length - 1);

                // NoUpdate is true when /NOUPDATE appears anywhere in the arguments; RunUpdater
                // and the settings handlers then skip updating.
                m_NoUpdate = CommandLineArgs.NoUpdate = args.IndexOf("/NOUPDATE") != -1;
            }
        }

        /// <summary>
        /// Выход из приложения
        /// </summary>
        private void CloseApplication(bool QuestionByDelete)
        {
            // Shutdown path shared by the tray menu, the toolbar, remote close commands and any
            // close not started by the user.
            string wDir = DispatcherSettings.Current.WorkDirPath;

            // удаление остатков после себя
            if (Directory.Exists(wDir))
            {
                // Result files with the extensions .htm, .ods, .log, .xls and .xlsx, and folders
                // ending in .files or .service, in the working directory count as leftovers.
                const string ext = ".htm .ods .log .xls .xlsx";
                List<string> list = GetListFiles(wDir, ext.Split(' '));

                const string dirExt = ".files .service";
                List<string> listDir = GetListDir(wDir, dirExt.Split(' '));
                if (list.Count > 0 || listDir.Count > 0)
                {
                    // With QuestionByDelete the user chooses: Yes deletes and exits, No exits and
                    // keeps the files, Cancel aborts the shutdown; No is the default button.
                    // Without the question, leftovers are deleted silently.
                    if (QuestionByDelete)
                    {
                        DialogResult dr =
                            MessageBox.Show(
                                "В рабочей папке программы обнаружены файлы расчитанных ранее отчётов.\nВы хотите их удалить прежде чем закрыть программу?",
                                "Внимание", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (dr == DialogResult.Yes)
                        {
                            try
                            {
                                DeleteFilesAndDir(list, listDir);
                            }
                            catch { }
                        }
                        if (dr == DialogResult.Cancel)
                            return;
                    }
                    else
                    {
                        try
                        {
                            DeleteFilesAndDir(list, listDir);
                        }
                        catch { }
                    }
                }
            }

            // флаг: закрывается приложение
            isClosing = true;

            // остановка всех задач
            foreach (ITask task in pool.tasks)
            {
                // Each task gets ErrorCancelTask so DoUpdateList and DoUpdateProgress ignore any
                // events it still raises; only tasks in Execute status are actually stopped.
                task.TaskParams.ErrorCode = RepmakerEnum.ErrorCode.ErrorCancelTask;
                task.ReportDataQuery = "";
                if (task.Status != ReportStatus.Execute) continue;
                task.Stop();
            }
            // Empties the ReportManager folder under the temp path.
            DeleteThread();
            // закрываем занятый порт   
            isListeningPort = false;
            // isListeningPort was cleared before the listener is stopped, so the Interrupted
            // socket error that Stop causes in AcceptTaskListener is not reported. The tray icon
            // is hidden before exit.
            notifyIcon.Visible = false;
            if (server != null)
                server.Stop();

            // закрытие приложения
            try
            {
                // Close re-enters ClientPoolForm_FormClosing, which returns at once because
                // isClosing is set; Application.Exit then ends the message loop.
                Close();
                Logger.Instance.Info("Менеджер Печати успешно закрыт.");
            }
            catch
            {
            }
            Application.Exit();
        }

        /// <summary>
        /// Collects directories in dir matching "*" plus each extension, for example "*.files";
        /// subfolders are not searched.
        /// </summary>
        private List<string> GetListDir(string dir, IEnumerable<string> extensionDir)
        {
            var listDir = new List<string>();
            foreach (string dirExt in extensionDir)
            {
                string[] f = Directory.GetDirectories(dir, "*" + dirExt);
                listDir.AddRange(f.ToList());
            }
            return listDir;
        }

        /// <summary>
        /// Shorthand with the mask "*", so ".log" searches "*.log".
        /// </summary>
        private List<string> GetListFiles(string dir, IEnumerable<string> extensionFiles)
        {
            return GetListFiles(dir, "*", extensionFiles);
        }

        /// <summary>
        /// Concatenates the matches of fileMask plus each extension without searching subfolders; a
        /// file matching two masks is listed twice. Example: mask "log2010*" and ".txt" search
        /// "log2010*.txt".
        /// </summary>
        private List<string> GetListFiles(string dir, string fileMask, IEnumerable<string> extensionFiles)
        {
            var listFiles = new List<string>();
            foreach (string ext in extensionFiles)
            {
                string[] f = Directory.GetFiles(dir, fileMask + ext);
                listFiles.AddRange(f.ToList());
            }
            return listFiles;
        }

        /// <summary>
        /// Best-effort removal: each file and each directory tree is deleted independently,
        /// failures are ignored and a null list is skipped.
        /// </summary>
        private static void DeleteFilesAndDir(IEnumerable<String> listFiles, IEnumerable<String> listDir)
        {
            if (listFiles != null)
                foreach (string f in listFiles)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch{}
                }
            if (listDir != null)
                foreach (string f in listDir)
                {
                    try
                    {
                        Directory.Delete(f, true);
                    }
                    catch{}
                }
        }

        /// <summary>
        /// Прослушивание порта
        /// </summary>
        private void AcceptTaskListener()
        {
            // слушает, чтоб отменить можно изменить isListeningPort
            while (isListeningPort)
            {
                // Runs on the thread started by StartServer and handles one client connection at a
                // time, each carrying one command; the loop ends when isListeningPort is cleared.
                try
                {
                    // открывается сеанс
                    using (TcpClient client = server.AcceptTcpClient())
                    {
                        using (NetworkStream stream = client.GetStream())
                        {
                            string body = "";
                            int bytesCount;
                            do
                            {
                                // Reads 4096-byte chunks and keeps reading while more data is
                                // already buffered; each chunk is decoded as UTF-16
                                // (Encoding.Unicode) and appended to the body.
                                var buff = new byte[4096];
                                bytesCount = stream.Read(buff, 0, buff.Length);
                                if (m_writeLog) Logger.Instance.Info(String.Format("countBytes : {0}", bytesCount));
                                var sms = new byte[bytesCount];
                                Buffer.BlockCopy(buff, 0, sms, 0, bytesCount);
                                string command = Encoding.Unicode.GetString(sms);
                                if (m_writeLog) Logger.Instance.Info(String.Format("command : {0}", command));
                                body += command;
                            } while (stream.DataAvailable);

                            if (m_writeLog) Logger.Instance.Info(String.Format("command_end : {0}", body));
                            // Trailing NUL characters are removed; an empty result gets no reply.
                            body = body.TrimEnd('\0');
                            if (body != "")
                            {
                                // создали задачу, то пришлем подтверждение
                                if (CreateTask(body) == "RM")
                                {
                                    // Only a @command: carrying CloseApplication makes CreateTask
                                    // return "RM"; the sender then receives the two ASCII bytes R
                                    // and M as acknowledgement, while queued tasks get no reply.
                                    byte[] ack = Encoding.ASCII.GetBytes("RM");
                                    stream.Write(ack, 0, ack.Length);
                                }
                            }
                            // закрытие сеанса
                            stream.Close();
                        }
                    }
                }
                catch (SocketException e)
                {
                    // Interrupted (WSACancelBlockingCall) означает Server.Stop, такое исключение при остановке будет всегда
                    if (e.SocketErrorCode != SocketError.Interrupted && isListeningPort)
                    {
                        // Other socket errors raised while the listener is still meant to run are
                        // shown and logged; every socket error is also traced.
                        MessageBox.Show(e.ToString(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        Logger.Instance.Error("Ошибка SocketException:", e);
                    }
                    Trace.WriteLine(e.ToString());
                }
                catch (Exception e)
                {
                    // Other failures, including exceptions thrown by CreateTask, are logged and
                    // the loop waits for the next client.
                    Logger.Instance.Error("Ошибка считывания команды с порта:", e);
                }
            }
        }

        /// <summary>
        /// Создать и обработать задачу, поступившую через TCP
        /// </summary>
        /// <returns>"RM" - служебная команда принята; другое значение - нет</returns>
        private string CreateTask(string command)
        {
            // Runs on the listener thread. Three formats are accepted: "@task:" followed by
            // serialized TaskCommands, "@command:" service commands, and the legacy '•'-separated
            // field list. Returns "RM" only to acknowledge a CloseApplication service command.
            if (String.IsNullOrEmpty(command) || command.Trim() == String.Empty)
            {
                MessageBox.Show("Ошибка постановки отчета в очередь, не заданы параметры отчета.", "Ошибка.",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return "";
            }
            ITask task = null;

            if (m_writeLog) Logger.Instance.Info("pos 00\n" + command);
            if (command.StartsWith("@"))
            {
                // если пришла команда "@task:..." создаём новую задачу
                if (command.StartsWith("@task:"))
                {
                    // Strips the six-character "@task:" prefix before parsing.
                    command = command.Substring(6);
                    if (m_writeLog) Logger.Instance.Info("pos 01\n" + command);
                    TaskCommands comm = new TaskCommands(command);
                    if (m_writeLog) Logger.Instance.Info("pos 02\n" + TaskCommands.DescriptionTaskCommands(comm));
                    if (comm.DoEvent != null)
                    {
                        // DoEvent holds '|'-separated event names. Close shuts the application
                        // down, and Copy or DeSerializable replaces comm with the object rebuilt
                        // from its SerializableData; other names are ignored. Example: "Copy|X"
                        // deserializes and ignores X.
                        string[] inDoEvent = comm.DoEvent.Split('|');
                        foreach (string s in inDoEvent)
                            if (s == RepmakerEnum.DoEventEnum.Close.ToString())
                            {
                                // Invoke runs CloseApplication on the UI thread and blocks this
                                // listener thread until it returns.
                                Invoke(new Action<bool>(CloseApplication), false);
                                // работа менеджера отчетов будет завершена передапущей задачей типа управления
                                return "";
                            }
                            else if (s == RepmakerEnum.DoEventEnum.Copy.ToString() || s == RepmakerEnum.DoEventEnum.DeSerializable.ToString())
                            {
                                if (m_writeLog)
                                    Logger.Instance.Info("pos 03\n" +
                                                         TaskCommands.DescriptionTaskCommands(comm));
                                comm = comm.Deserializable(comm.SerializableData);
                                if (m_writeLog)
                                    Logger.Instance.Info("pos 04\n" +
                                                         TaskCommands.DescriptionTaskCommands(comm));
                            }
                    }

                    try
                    {                        
                        if (m_writeLog) Logger.Instance.Info("pos 1\n" + TaskCommands.DescriptionTaskCommands(comm));
                        // The template is built from the command, deserialized or not, and added
                        // with its ModeForced flag; any exception is shown and nothing is queued.
                        TaskTemplate taskTemplate = new TaskTemplate(comm);
                        if (m_writeLog) Logger.Instance.Info("pos 2\n" + TaskTemplate.DescriptionTaskTemplate(taskTemplate));
                        task = pool.Add(taskTemplate, taskTemplate.TaskParams.ModeForced);
                        if (m_writeLog) Logger.Instance.Info("pos 3\n" + DescriptionITask(task));
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(String.Format("Ошибка постановки задания в очередь: [{0}]", e), "Ошибка",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return "";
                    }
                }
                // Strips "@command:" (nine characters); any '|'-separated part starting with
                // CloseApplication makes the method return "RM". Other service commands return an
                // empty string and create no task.
                if (command.StartsWith("@command:"))
                {
                    // служебные команды
                    command = command.Substring(9);
                    string[] inCommand = command.Split('|');
                    foreach (string s in inCommand)
                        if (s.StartsWith(RepmakerEnum.DoEventEnum.CloseApplication.ToString()))
                            return "RM";
                    return "";
                }
            }
            else
            {
                // первоначальная реализация старой версии
                string[] param = command.Split('•');
                // The legacy string is written to the error log on each call before its fields are
                // checked.
                Logger.Instance.Error(String.Format("Некорректная строка запуска задачи: '{0}'", command));
                //0-guid; 1-nameTemplate; 2-mode; 3-nameSetting; 4-pathDB; 5-modeOut; 6-generator; 7 - типер задача
                if ((param.Length < 7) | (param.Length > 8))
                {
                    // Exactly 7 or 8 fields are accepted; the optional eighth field is a special
                    // command for the manager.
                    MessageBox.Show("Не верное количество параметров для запуска задачи печати менеджеру отчётов.", "Ошибка",
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return ""; // если количество параметров не верное, то задачу не просчитываем
                }

                // специальная команда менеджеру отчетов
                string specialCommandRM = param.Length == 7? "" : param[7];
                // CloseReportManager in the eighth field closes the application through Invoke
                // without queuing a task.
                if (specialCommandRM == "CloseReportManager")
                {
                    Invoke(new Action<bool>(CloseApplication), false);
                    return "";
                }
                // A settings path beginning with '#' skips the file check and the table read, and
                // the '#' path is passed on to the other TaskTemplate constructor.
                DataTable tableSetting = new DataTable();
                string pathDB = param[4];
                if (!pathDB.StartsWith("#"))
                {
                    if (!File.Exists(pathDB))
                    {
                        MessageBox.Show(String.Format("Не найден файл настроек отчета [{0}].", pathDB), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return "";
                    }

                    // The first open with MACHINE collation only checks that the file can be
                    // opened; errors from either open reach the catch below.
                    var connectionString =
                        String.Format(
                            "Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False",
                            pathDB);
                    try
                    {
                        using (var connection = new OleDbConnection(connectionString))
                        {
                            connection.Open();
                            connection.Close();
                            // повторное подключение с русской кодовой страницей
                            connectionString = String.Format("Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", pathDB);
                            connection.ConnectionString = connectionString;

                            // имя таблицы подставляется в запрос, поэтому допускаются только буквы, цифры и "_"
                            string tableName = Path.GetFileNameWithoutExtension(pathDB);
                            // Example: a settings file rep_01.dbf gives the table name rep_01 and
                            // passes, while a name containing a space or a hyphen is rejected.
                            if (!Regex.IsMatch(tableName, @"^\w+$"))
                            {
                                MessageBox.Show(String.Format("Недопустимое имя таблицы настроек отчета [{0}].", tableName), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return "";
                            }

                            // чтение таблицы настроек
                            var cmd = new OleDbCommand();
                            var da = new OleDbDataAdapter();
                            connection.Open();
                            cmd.Connection = connection;
                            cmd.CommandText = String.Format("select * from {0}", tableName);
                            da.SelectCommand = cmd;
                            // Fill loads every row of the table into tableSetting, which becomes
                            // the task's settings table.
                            da.Fill(tableSetting);
                            connection.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // An error naming the provider means the OLE DB provider is not installed,
                        // so an install hint is shown instead of the raw exception.
                        if (e.Message.Contains("VFPOLEDB.1"))
                            MessageBox.Show("Для работы c ZalriTec вам необходимо установить драйвера Vfpodbc.msi",
                                            "Критическая ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else
                            MessageBox.Show(e.ToString(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return "";
                    }
                }
                // The format is lower-cased; only openoffice and html are kept, and anything else,
                // including excel2007, becomes excel.
                param[5] = param[5].ToLower();
                // если формат печати не OpenOffice и не HTML, то устанавливаем Excel
                string repMode = param[5] == "openoffice" || param[5] == "html" ? param[5] : "excel";
                try
                {
                    TaskTemplate taskTemplate;
                    // The '#' branch uses the eight-argument constructor with field 6 and the
                    // special command; otherwise the loaded settings table is passed.
                    taskTemplate = pathDB.StartsWith("#")
                                       ? new TaskTemplate(param[0], param[1], param[2], param[6], param[3], pathDB, repMode, specialCommandRM)
                                       : new TaskTemplate(param[0], param[1], param[2], param[3], tableSetting, repMode);
                    task = pool.Add(taskTemplate);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Ошибка постановки задания в очередь: [{0}]", e), "Ошибка", MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand);
                    return "";
                }
            }
            // Compares the manager version requested by the task with the installed one part by
            // part as integers, counting non-numeric or missing parts as 0. Example: installed
            // 2.5.10, required 2.6 gives 2=2, then 6>5, so a protocol note is added; installed
            // 3.0, required 2.9 stops at 2<3. Once a newer version is seen NewVersionMessage stays
            // true and later tasks skip this comparison.
            if (!String.IsNullOrEmpty(task.RMVersion) && !NewVersionMessage)
            {
                string[] arrayCurrentVersion = PathHelper.Version.Split('.');
                string[] arrayNewVersion = task.RMVersion.Split('.');
                bool isNewVersion = false;
                for (int i = 0; i < arrayNewVersion.Length; i++)
                {
                    int numberInNewVersion = 0;
                    bool isNumber = Int32.TryParse(arrayNewVersion[i], out numberInNewVersion);
                    if (!isNumber) numberInNewVersion = 0;
                    int numberInCurrentVersion = 0;
                    isNumber = i < arrayCurrentVersion.Length && Int32.TryParse(arrayCurrentVersion[i], out numberInCurrentVersion);
                    if (!isNumber) numberInCurrentVersion = 0;
                    if (numberInNewVersion > numberInCurrentVersion)
                    {
                        isNewVersion = true;
                        task.ProtocolAppend("Версия установленного Менеджера Печати устарела:",
                                                    String.Format("необходима версия {0} (установлена {1})", task.RMVersion,
                                                                  PathHelper.Version));
                        break;
                    } 
                    if (numberInCurrentVersion > numberInNewVersion) break;
                }
                if (isNewVersion)
                    NewVersionMessage = true;
            }

            // Every task after the first outdated request is flagged NeedNewVersion.
            task.NeedNewVersion = NewVersionMessage;

            // The queued task runs here, and the method returns an empty string, so the TCP sender
            // gets no acknowledgement for tasks.
            ExecuteTask(task);
            return "";
        }

        private bool ShowWarningVersion(string ver)
        {
            return true;
        }

        /// <summary>
        /// Запуск задачи на расчет
        /// </summary>
        private void ExecuteTask(ITask task)
        {
            // Shared by the TCP and pipe paths; a null task is ignored.
            if (task == null)
                return;
            try
            {
                // Tasks already in Success and tasks with UpdateTask 1 are not executed again, but
                // their error code is still checked.
                if (task.Status != ReportStatus.Success && task.TaskParams.UpdateTask != 1)
                    pool.Execute(task);
                // Any error code other than NoError or DATA_EMPTY copies the parameter protocol
                // into the task protocol and marks the task Error; DATA_EMPTY is left for
                // DoUpdateList to show as no data.
                if (task.TaskParams != null && task.TaskParams.ErrorCode != RepmakerEnum.ErrorCode.NoError &&
                    task.TaskParams.ErrorCode != RepmakerEnum.ErrorCode.DATA_EMPTY)
                {
                    task.ProtocolAppend(task.TaskParams.Protocol.ToString(), "");
                    task.ChangeStatus(ReportStatus.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the pool are recorded in the task protocol, mark the task Error
                // and are logged; they never reach the caller.
                string title = "Ошибка запуска задания на расчёт";
                if (task != null)
                {
                    task.ProtocolAppend(title, ex.Message);
                    task.ChangeStatus(ReportStatus.Error);
                }
                Logger.Instance.Error(title, ex);
            }
        }

        /// <summary>
        /// Обновление
        /// </summary>
        private void DoUpdateList(ITask task)
        {
            // если отменено выполнение задачи, даже не просматриваем
            if (task.TaskParams.ErrorCode == RepmakerEnum.ErrorCode.ErrorCancelTask) return;

            // Поиск элементов с именем guid задачи
            ListViewItem[] al = lvTasks.Items.Find(task.ID.ToString(), false);

            // Runs on the UI thread through BeginInvoke; cancelled tasks were dropped just above,
            // which silences every task after CloseApplication. Find matches the row Name, which
            // holds the task ID, so no match means a new task.
            if (al.Length == 0)
            {

                // A new row starts with placeholders; SubItems[4].Tag keeps the start time as a
                // DateTime for the duration, and "Не закончен." in column 5 is what
                // GetCountExecutableTasks counts as unfinished.
                var item = new ListViewItem
                               {
                                   Name = task.ID.ToString(),
                                   Tag = task,
                                   Text = task.NameReport
                               };

                // Column 1 shows a database-query text while the task has no ReportData yet; later
                // updates replace it through GetRusStatus.
                item.SubItems.Add(task.TaskParams.ReportData == null ? "Запрос к БД" : task.Status.ToString());
                item.SubItems.Add(GetReportMode(task));
                item.SubItems.Add(task.Status != ReportStatus.ExecutabeSave ? "Ожидание..." : "Генерация отчета... Ожидание...");
                item.SubItems.Add(task.StartTime.ToLongTimeString() + " " + task.StartTime.ToShortDateString());
                item.SubItems[4].Tag = task.StartTime;
                item.SubItems.Add("Не закончен.");
                item.SubItems.Add(task.TaskType.ToString());
                lvTasks.Items.Add(item);

                // A five-second balloon announces each newly queued task, and the list scrolls to
                // it.
                notifyIcon.BalloonTipText = "Отчет поставлен в очередь выполнения";
                notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                notifyIcon.BalloonTipTitle = "Информация";
                notifyIcon.ShowBalloonTip(5000);
                ScrollingLastTask();
            }
            else
            {
                // Updates for a task still waiting for data (no ReportData, an empty query and
                // status ExecutabeSave) leave the row untouched.
                if (task.TaskParams != null && task.TaskParams.ReportData == null && task.ReportDataQuery == "" && task.Status == ReportStatus.ExecutabeSave)
                    return;

                // For UpdateTask 2 the row's Tag is replaced by this task once; SubItems[0].Tag =
                // true records that the replacement happened.
                if (task.TaskParams.UpdateTask == 2 && al[0].SubItems[0].Tag == null)
                {
                    al[0].Tag = task;
                    al[0].SubItems[0].Tag = true;
                }

                al[0].SubItems[1].Text = GetRusStatus(task.Status);
                al[0].SubItems[2].Text = GetReportMode(task);

                // Error and cancelled tasks show "см. протокол" and an undefined duration; an
                // empty path list gets a placeholder entry, and a service-busy path gets a '#'
                // prefix so the later checks treat it as an error marker.
                if ((task.Status == ReportStatus.Error) || (task.Status == ReportStatus.ExecutionCancel))
                {
                    al[0].SubItems[3].Text = "см. протокол";
                    al[0].SubItems[5].Text = "Не определено";
                    if (task.Path == null || task.Path.Count == 0)
                        task.Path = new List<string> { "Результат отсутствует." };
                    else
                        if (task.Path[0] == ReportStatus.ExecutableServiseBusi.ToString())
                        {
                            al[0].SubItems[3].Text = "Сервис печати недоступен.";
                            task.Path[0] = "#" + ReportStatus.ExecutableServiseBusi.ToString();
                        }

                    // A balloon about the generation service is shown when the protocol text
                    // contains the configured service IP.
                    string ss = task.Protocol.ToString();
                    if (ss.IndexOf(DispatcherSettings.Current.ServiceIP) != -1)
                    {
                        notifyIcon.BalloonTipText = "Сервис генерации отчетов недоступен";
                        notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
                        notifyIcon.BalloonTipTitle = "Информация";
                        notifyIcon.ShowBalloonTip(5000);
                    }
                }
                else
                {
                    // A non-error task without a path list stops here, before the duration and
                    // balloon logic.
                    if (task.Path == null) return;
                    // Если отчет уже сгенерирован, то вычисляем путь и пишем его в таблицу
                    if (task.Path.Count == 0 || task.Path[0] == "#DATA_EMPTY")
                    {
                        // An empty result or the #DATA_EMPTY marker is replaced by a '•' no-data
                        // entry, which makes itemTaskClick show the protocol and the balloon use a
                        // warning icon.
                        task.Path = new List<string> {"• Нет данных для печати"};
                        task.ProtocolAppend("Нет данных для печати. Расчёт отчёта был остановлен.", "");
                    }
                    // Column 3 shows a count for multi-file reports, the path itself for one file,
                    // or for an '@' entry the trimmed text CoreFunctions.SubString returns from
                    // index 1. Example: three files show "Отчёт состоит из 3 документов.".
                    al[0].SubItems[3].Text = task.Path.Count > 1
                                                     ? String.Format("Отчёт состоит из {0} документов.", task.Path.Count)
                                                     : !task.Path[0].StartsWith("@")
                                                           ? task.Path[0]
                                                           : CoreFunctions.SubString(task.Path[0], 1).Trim();

                }
                // A non-error task with no path, or whose only path is a '#' marker, is switched
                // to Error unless it was cancelled, and the status column is refreshed.
                if (task.Status != ReportStatus.Error)
                {
                    if (task.Path.Count == 0 || (task.Path.Count == 1 && task.Path[0].StartsWith("#")))
                    {
                        if (task.Status != ReportStatus.ExecutionCancel)
                            task.ChangeStatus(ReportStatus.Error);
                        al[0].SubItems[1].Text = GetRusStatus(task.Status);
                    }
                }
                // отдельный анализ не найденных шаблонов и поврежденных
                if (task.Path[0] == "#TEMPLATE_DAMAGED")
                    al[0].SubItems[3].Text = "Шаблон поврежден";
                // The template markers replace the path text with readable messages for damaged
                // and missing templates.
                if (task.Path[0] == "#TEMPLATE_NOT_FOUND")
                    al[0].SubItems[3].Text = "Шаблон отсутствует.";

                // заносим остальную информацию
                DateTime st = DateTime.Now;
                // Duration is now minus the start time kept in SubItems[4].Tag; if the tag cannot
                // be converted, pr equals now and the column shows "Не определено". Otherwise the
                // first 12 characters of the TimeSpan text are shown, for example 00:01:23.4560000
                // becomes 00:01:23.456.
                DateTime pr = st;
                try
                {
                    pr = Convert.ToDateTime(al[0].SubItems[4].Tag);
                }
                catch (Exception)
                {
                }
                TimeSpan time = st - pr;
                al[0].SubItems[5].Text = time.TotalMilliseconds == 0
                                             ? "Не определено"
                                             : time.ToString().Substring(0, 12);
                // Path prefixes steer the balloon: '•' means cancelled or no data (warning icon),
                // '@' a status message, and '#' or an error code other than NoError an error key
                // looked up in RepmakerEnum.errMessage. Example: error code X gives the key "#X";
                // a key missing from the dictionary shows "Код ошибки не определён (err).".
                bool taskCancel = task.Path.Count == 0 || task.Path[0].StartsWith("•");
                bool isStatusFile = task.Path[0].StartsWith("@");
                string errorTask = task.TaskParams.ErrorCode != RepmakerEnum.ErrorCode.NoError
                                       ? ("#" + task.TaskParams.ErrorCode)
                                       : (task.Path[0].StartsWith("#") ? task.Path[0] : "");
                // показываем диалог, если отменили выполнение, то не нужно показывать диалог
                if (task.Status == ReportStatus.ExecutionCancel)
                    notifyIcon.BalloonTipText = ("Отчет отменен");
                else
                    notifyIcon.BalloonTipText =
                        !taskCancel
                            ? (errorTask != ""
                                   ? (RepmakerEnum.errMessage.ContainsKey(errorTask)
                                          ? RepmakerEnum.errMessage[errorTask]
                                          : "Код ошибки не определён (err).")
                                   : (!isStatusFile
                                          ? "Сгенерирован новый отчет."
                                          : CoreFunctions.SubString(task.Path[0], 1).Trim()))
                            : CoreFunctions.SubString(task.Path[0], 1).Trim();

                // #DATA_EMPTY counts as information, not an error, for both the icon and the
                // title.
                notifyIcon.BalloonTipIcon = !taskCancel
                                                ? (!String.IsNullOrEmpty(errorTask) && errorTask!="#DATA_EMPTY" ? ToolTipIcon.Error : ToolTipIcon.Info)
                                                : ToolTipIcon.Warning;
                notifyIcon.BalloonTipTitle = !String.IsNullOrEmpty(errorTask) && errorTask!="#DATA_EMPTY" ? "Ошибка" : "Информация";
                notifyIcon.ShowBalloonTip(5000);

                // The row's Tag is refreshed with the current task object.
                al[0].Tag = task;

                // With OpenAfterGenerate, finished tasks that did not write into a batch folder
                // open right away; editable reports and the inner-viewer setting select the
                // internal editor.
                if (DispatcherSettings.Current.OpenAfterGenerate)
                {
                    if (task.TaskParams == null || String.IsNullOrEmpty(task.TaskParams.BatchReportDir))
                    {
                        if (task.Status != ReportStatus.ExecutionCancel && task.Status != ReportStatus.Error)
                        {
                            openReportList(task, !task.EditableReport && !DispatcherSettings.Current.UseInnerViewerByDefault);
                        }
                    }
                }
            }

            // The summary texts are refreshed after every update, including for new rows.
            status.Text = String.Format("Всего [{0}] задач", lvTasks.Items.Count);
            notifyIcon.Text = String.Format("Менеджер печати\nВ очереди {0}", GetCountExecutableTasks());
        }


        /// <summary>
        /// ОбновлениеProgress
        /// </summary>
        private void DoUpdateProgress(ITask task)
        {
            // если отменено выполнение задачи, даже не просматриваем
            if (task.TaskParams.ErrorCode == RepmakerEnum.ErrorCode.ErrorCancelTask) return;

            // Поиск элементов с именем guid задачи
            ListViewItem[] al = lvTasks.Items.Find(task.ID.ToString(), false);

            // Only the path column changes; zero or several rows with this ID mean nothing is
            // updated.
            if (al.Length != 1) return;
            
            // Plain progress shows a percentage rounded to one decimal: 42.36 becomes 42.4,
            // printed with the current culture's decimal separator.
            if (task.PingTask == ReportTaskPingEnum.Progress)
            {
                al[0].SubItems[3].Text = String.Format("Генерация отчета... {0}%", Math.Round(task.Progress, 1));
                return;
            }
            
            // The other ping stages show a stage name, a percentage only during CalcReport, and a
            // spinner character.
            string textProgress;
            switch (task.PingTask)
            {
                case ReportTaskPingEnum.PrepareTemplate:
                    textProgress = "Подготовка шаблона";
                    break;
                case ReportTaskPingEnum.CalcReport:
                    textProgress = "Расчёт отчёта";
                    break;
                case ReportTaskPingEnum.SaveReport:
                    textProgress = "Сохранение отчёта";
                    break;
                default:
                    textProgress = "Генерация отчёта";
                    break;
            }
            string textPerCent = "";
            if (task.PingTask == ReportTaskPingEnum.CalcReport)
                textPerCent = String.Concat(Math.Round(task.Progress, 1), "% ");
            // PingValue cycles through 0 to 3 and picks one of the four spinner characters; from 3
            // it wraps to 0, so each ping advances the spinner one step.
            task.PingValue += 1;
            task.PingValue = task.PingValue % 4;
            al[0].SubItems[3].Text = String.Format("{0}... {1}{2}", textProgress, textPerCent, " "+"\\|/—"[task.PingValue]);
        }

        /// <summary>
        /// Формирует строку с типом отчета
        /// </summary>
        private static string GetReportMode(ITask task)
        {
            // пишем в список тип отчета
            string result = "     n/a";
            // Maps the lower-cased mode to a display name; unknown modes show "     n/a".
            switch (task.ReportMode.ToLower())
            {
                case "openoffice":
                    result = "OpenOffice";
                    break;
                case "html":
                    result = "HTML";
                    break;
                case "excel":
                    result = "Excel 2003";
                    break;
                case "excel2007":
                    result = "Excel 2007";
                    break;
                case "rtf":
                    result = "RTF";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Кнопка "Закрыть приложениие" в трее
        /// </summary>
        private void tsmItemClose_Click(object sender, EventArgs e)
        {
            // Closing from the tray asks about leftover files before exiting.
            CloseApplication(true);
        }

        /// <summary>
        /// Событие на меню "Открыть"
        /// </summary>
        private void tsmItemOpen_Click(object sender, EventArgs e)
        {
            // отображаем форму
            ShowWindow();
        }

        /// <summary>
        /// Удаление задач из списка на форме
        /// </summary>
        private void DeleteTasksFromList()
        {
            // The list is disabled for the whole operation and enabled again on both the cancel
            // path and the normal end.
            lvTasks.Enabled = false;
            // With nothing checked, a single selected row is checked so it becomes the deletion
            // target.
            if (lvTasks.CheckedItems.Count == 0 && lvTasks.SelectedItems.Count == 1)
                lvTasks.SelectedItems[0].Checked = true;

            var arrListViewForDelete = new List<int>();
            if (lvTasks.CheckedItems.Count > 0)
            {
                // GetEndWords phrases the count, for example 3 gives "3 документа"; answering No
                // leaves everything unchanged.
                if (MessageBox.Show(String.Format("Вы действительно хотите удалить {0}", GetEndWords(lvTasks.CheckedItems.Count)), 
                    " Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    lvTasks.Enabled = true;
                    return;
                }
                // For each checked task, result files of a Success task are deleted from disk, and
                // an .htm result also loses its .files folder. Example: C:\out\rep.htm gives base
                // C:\out\rep and extension htm, so C:\out\rep.files is removed too.
                for (int i = 0; i < lvTasks.CheckedItems.Count; i++)
                {
                    ITask item = null;
                    try
                    {
                        item = (lvTasks.CheckedItems[i]).Tag as ITask;
                    }
                    catch{}
                    if ((item != null) && (item.Path != null))
                        foreach (string path in item.Path)
                        {
                            if (item.Status == ReportStatus.Success && File.Exists(path))
                            {
                                int index = path.LastIndexOfAny(new[] {'/', '\\'}) + 1;
                                if (index <= 0) index = 0;

                                int extensionStart = path.LastIndexOf(".") + 1;
                                if (extensionStart < 0) extensionStart = path.Length;
                                string file = path.Substring(0, extensionStart - 1);
                                string fileName = path.Substring(index, extensionStart - index - 1);
                                string ext = path.Substring(extensionStart);

                                if (ext == "htm")
                                    try
                                    {
                                        Directory.Delete(String.Format("{0}.files", file), true);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                try
                                {
                                    File.Delete(path);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    // The row index is kept for removal after the loop, while the task leaves the
                    // pool at once.
                    arrListViewForDelete.Add(i);
                    if (item != null)
                        PoolDispatcher.Instance.Remove(item);
                }
            }
            else
            {
                MessageBox.Show("Необходимо выделить задачу, которую вы собираетесь удалить.",
                                "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Rows are removed from the highest collected index down, so each removal leaves the
            // lower indexes still pointing at their rows.
            for (int j = arrListViewForDelete.Count - 1; j >= 0; j--)
            {
                int i = arrListViewForDelete[j];
                lvTasks.CheckedItems[i].Remove();
            }
            // Delete and the selection buttons stay enabled only while rows remain.
            tbtnDeleteTask.Enabled = (lvTasks.Items.Count > 0);
            tbtnSelectTask.Enabled = (lvTasks.Items.Count > 0);
            tbtnUnselectTask.Enabled = (lvTasks.Items.Count > 0);
            status.Text = String.Format("Всего [{0}] задач", lvTasks.Items.Count);
            notifyIcon.Text = String.Format("Менеджер печати\nВ очереди [{0}] задач", lvTasks.Items.Count);

            lvTasks.Enabled = true;
            // Forces a garbage collection after the tasks are dropped.
            GC.Collect();
        }

        /// <summary>
        /// Слушаем клавиши DELETE, ESC и SHIFT + CTRL + F12
        /// </summary>
        private void lvTasks_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                DeleteTasksFromList();
            if (e.KeyCode == Keys.Escape)
                HideWindow();

            // SHIFT + CTRL + F12 для дебагерских целей - просмотра информации о выделенной задачи
            if (e.Shift && e.Control && (e.KeyCode == Keys.F12))
            {
                // The debug window needs exactly one selected row and receives its Tag as it is.
                if (lvTasks.SelectedItems.Count != 1) return;
                object task = lvTasks.SelectedItems[0].Tag;
                var frmDebug = new frmDebugTasks(task);
                frmDebug.Show();
            }
        }

        /// <summary>
        /// Когда меняется к-во выделяемых элементов
        /// </summary>
        private void lvTasks_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete depends on checked rows, while the select and unselect buttons depend only on
            // rows existing.
            tbtnDeleteTask.Enabled = lvTasks.CheckedItems.Count > 0;
            tbtnSelectTask.Enabled = (lvTasks.Items.Count > 0);
            tbtnUnselectTask.Enabled = (lvTasks.Items.Count > 0);
        }

        private void mnuItemViewProtocol_Click(object sender, EventArgs e)
        {
            GetProtocol();
        }

        private void tbtnExit_Click(object sender, EventArgs e)
        {
            CloseApplication(true);
        }

        private void tbtnPreferences_Click(object sender, EventArgs e)
        {
            try
            {
                var settingsForm = new frmSettings(appUpdate);
                settingsForm.UpdateEvent += settingsForm_UpdateEvent;
                settingsForm.ShowDialog();
                // A port change restarts the listener with the scanning StartServer, also when the
                // application was started with /PORT:.
                if (settingsForm.ChangePort)
                {
                    StopServer();
                    StartServer();
                }
                // The tray icon is refreshed from the current forced format after the dialog
                // closes.
                NotifyIconUpdate();
            }
            catch (Exception e1)
            {
                MessageBox.Show(String.Format("Ошибка вызова настроек: [{0}]", e1), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void StopServer()
        {
            if (server != null)
                server.Stop();
        }

        /// <summary>
        /// Событие нажатия кнопки - удаление
        /// </summary>
        private void tbtnDeleteTask_Click(object sender, EventArgs e)
        {
            // теперь можно удалить задачи
            DeleteTasksFromList();
        }

        /// <summary>
        /// Блокировка одиночного щелчка мыши по чекбоксу в списке задач
        /// </summary>
        private void lvTasks_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Blocks check changes that do not come from the check-box area: lvTasks_MouseClick
            // sets IsChecked for clicks with X below 20, and otherwise the selected row is
            // unchecked again. The delete button and the task menu then follow the checked count.
            if (IsChecked)
            {
                // берем ListView
                var panel = sender as ListView;

                if (panel == null) return;
            }
            else
            {
                if (lvTasks.SelectedItems.Count > 0)
                    lvTasks.SelectedItems[0].Checked = false;
            }

            tbtnDeleteTask.Enabled = lvTasks.CheckedItems.Count > 0;
            lvTasks.ContextMenuStrip = lvTasks.CheckedItems.Count > 0 ? contextMenuStripForTask : null;
        }

        /// <summary>
        /// Прокрутка до последней задачи в списке
        /// </summary>
        private void ScrollingLastTask()
        {
            // Clears the selection, scrolls to the last row and selects it; an empty list is left
            // alone.
            if (lvTasks.Items.Count == 0) return;
            lvTasks.SelectedItems.Clear();
            lvTasks.EnsureVisible(lvTasks.Items.Count - 1);
            lvTasks.Items[lvTasks.Items.Count - 1].Selected = true;
        }

        /// <summary>
        /// Picks the Russian noun form for a document count. Examples: 1 gives "документ" without a
        /// number, 3 gives "3 документа", 12 gives "12 документов", 21 gives "21 документ", 25
        /// gives "25 документов".
        /// </summary>
        private string GetEndWords(int number)
        {
            if (number == 1)
                return "документ";
            if ((number > 1) & (number < 5))
                return String.Format("{0} документа", number);
            if ((number > 4) & (number < 21))
                return String.Format("{0} документов", number);
            var e = number%10;
            switch (e)
            {
                case 1:
                    return String.Format("{0} документ", number);
                case 2:
                case 3:
                case 4:
                    return String.Format("{0} документа", number);
                default:
                    return String.Format("{0} документов", number);
            }
        }

        /// <summary>
        /// Получение строки статуса задачи
        /// </summary>
        private string GetRusStatus(ReportStatus status)
        {
            // Statuses not listed here fall through to "Ошибка".
            switch (status)
            {
                case ReportStatus.Success:
                    return "Завершен";
                case ReportStatus.Error:
                    return "Ошибка";
                case ReportStatus.ExecutionCancel:
                    return "Отменен";
                case ReportStatus.File:
                case ReportStatus.DataExecute:
                    return "Запрос к БД";
                case ReportStatus.Execute:
                    return "Идёт расчёт";
                case ReportStatus.ReportDeleted:
                    return "Удаление...";
                case ReportStatus.Executable:
                    return "Ожидание";
            }
            return "Ошибка";
        }

        /// <summary>
        /// Возвращает количество еще неотработанных задач
        /// </summary>
        private string GetCountExecutableTasks()
        {
            // Counts rows whose duration column still starts with "Не закончен", then picks the
            // noun form with 11 to 19 treated like 0. Examples: 1 gives "[1] задача", 3 gives "[3]
            // задачи", 12 gives "[12] задач", 21 gives "[21] задача".
            var countTasks = 0;
            for (int i = 0; i < lvTasks.Items.Count; i++)
                if (lvTasks.Items[i].SubItems[5].Text.StartsWith("Не закончен")) countTasks++;

            var e = countTasks%100 > 10 && countTasks%100 < 20 ? 0 : countTasks%10;
            switch (e)
            {
                case 1:
                    return String.Format("[{0}] задача", countTasks);
                case 2:
                case 3:
                case 4:
                    return String.Format("[{0}] задачи", countTasks);
                default:
                    return String.Format("[{0}] задач", countTasks);
            }
        }

        /// <summary>
        /// Очистка временной папки
        /// </summary>
        private static void DeleteThread()
        {
            // Deletes only the top-level files of the ReportManager folder under the user temp
            // path; a file that cannot be deleted ends the loop.
            string tempDir = Path.Combine(Path.GetTempPath(), "ReportManager");
            if (!Directory.Exists(tempDir)) return;
            string[] fs = Directory.GetFiles(tempDir);
            try
            {
                foreach (string f in fs)
                    File.Delete(f);
            }
            catch{}
        }

        private void mnuItemCancelReport_Click(object sender, EventArgs e)
        {
            // Needs exactly one selected row. A row without an ITask tag is simply removed, a task
            // in ExecutabeSave is marked cancelled directly, and any other is stopped through the
            // pool.
            if (lvTasks.SelectedItems.Count != 1) return;

            ITask task = null;
            try
            {
                task = lvTasks.SelectedItems[0].Tag as ITask;
            }
            catch{}
            if (task == null)
            {
                lvTasks.SelectedItems[0].Remove();
                return;
            }
            if (task.Status != ReportStatus.ExecutabeSave)
            {
                PoolDispatcher.Instance.Stop(task);
            }
            else
            {
                task.ChangeStatus(ReportStatus.ExecutionCancel);
            }
        }

        private void contextMenuStripForTask_Opening(object sender, CancelEventArgs e)
        {
            // Needs exactly one selected row; exceptions while configuring the menu are ignored.
            if (lvTasks.SelectedItems.Count != 1) return;
            try
            {
                var task = lvTasks.SelectedItems[0].Tag as ITask;
                if (task == null) return;
                var newFontBold = new Font(mnuItemViewProtocol.Font, FontStyle.Bold);
                // The default action is shown bold: the external open for non-editable reports
                // when the inner viewer is not the default, otherwise the editor entry.
                mnuItemOpenReport.Font = !DispatcherSettings.Current.UseInnerViewerByDefault && !task.EditableReport ? newFontBold : mnuItemViewProtocol.Font;
                mnuItemOpenEditor.Font = DispatcherSettings.Current.UseInnerViewerByDefault || task.EditableReport ? newFontBold : mnuItemViewProtocol.Font;
                mnuItemCancelReport.Enabled = true;
                mnuItemOpenReport.Enabled = false;
                
                // The open entry's caption names the external program for Excel, OpenOffice and
                // HTML modes; other modes keep the caption from the previous opening.
                switch (task.ReportMode.ToLower())
                {
                    case "excel":
                    case "excel2007":
                        mnuItemOpenReport.Text = "Открыть (в Excel)";
                        break;
                    case "openoffice":
                        mnuItemOpenReport.Text = "Открыть (в OpenOffice)";
                        break;
                    case "html":
                        mnuItemOpenReport.Text = "Открыть (в браузере)";
                        break;
                }

                // Success enables opening, and the editor only when an editor path is known;
                // waiting, failed and cancelled tasks disable all three entries; running tasks
                // keep Cancel and disable both open entries.
                switch (task.Status)
                {
                    case ReportStatus.Success:
                        mnuItemCancelReport.Enabled = false;
                        mnuItemOpenReport.Enabled = true;
                        mnuItemOpenEditor.Enabled = !String.IsNullOrEmpty(ReportEditorPath);
                        break;
                    case ReportStatus.Executable:
                    case ReportStatus.Error:
                    case ReportStatus.ExecutionCancel:
                        mnuItemCancelReport.Enabled = false;
                        mnuItemOpenReport.Enabled = false;
                        mnuItemOpenEditor.Enabled = false;
                        break;
                    default:
                        mnuItemOpenEditor.Enabled = false;
                        break;
                }
            }
            catch{}
        }

        /// <summary>
        /// Нажатие кнопки мыши на элементе
        /// </summary>
        private void lvTasks_MouseClick(object sender, MouseEventArgs e)
        {
            // смотрим, выделенные мы нашли => показываем меню
            lvTasks.ContextMenuStrip = lvTasks.SelectedItems.Count > 0 ? contextMenuStripForTask : null;
            // решаем проблему с неожиданным сменой состояния чекбокса
            if (e.X < 20) IsChecked = true;
        }

        /// <summary>
        /// Инвертировать отметку задач в списке
        /// </summary>
        private void tbtnSelectTask_Click(object sender, EventArgs e)
        {
            // Inverts every row's check mark; each change raises lvTasks_ItemChecked.
            for (int i = 0; i < lvTasks.Items.Count; i++)
                lvTasks.Items[i].Checked = !lvTasks.Items[i].Checked;

        }

        /// <summary>
        /// Отменить выделение всех задач в списке
        /// </summary>
        private void tbtnUnselectTask_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lvTasks.Items.Count; i++)
                lvTasks.Items[i].Checked = false;
        }

        /// <summary>
        /// KeyPreview is on, so the form receives Ctrl+A and Ctrl+U as the control characters 0x01
        /// and 0x15 even while the list has focus.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Ctrl + A
            if (e.KeyChar == '\x1')
            {
                tbtnSelectTask_Click(null, new EventArgs());
            }
            // Ctrl + U
            if (e.KeyChar == '\x15')
            {
                tbtnUnselectTask_Click(null, new EventArgs());
            }
        }

        private void tbtnAbout_Click(object sender, EventArgs e)
        {
            var viewer = new AboutView();
            viewer.ShowDialog();
        }

        private void tbtnViewer_Click(object sender, EventArgs e)
        {
        }

        private void tbtnProtocol_Click(object sender, EventArgs e)
        {
            GetProtocol();
        }

        private void GetProtocol()
        {
            // Needs exactly one selected row; a row without an ITask tag is removed, and an empty
            // protocol is reported instead of opened.
            if (lvTasks.SelectedItems.Count != 1)
            {
                MessageBox.Show("Для просмотра протокола выберите отчёт.", "Протокол", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (lvTasks.SelectedItems.Count != 1) return;

            ITask task = null;
            try
            {
                task = lvTasks.SelectedItems[0].Tag as ITask;
            }
            catch{}
            if (task == null)
            {
                lvTasks.SelectedItems[0].Remove();
                return;
            }
            if (task.Protocol.Length == 0)
            {
                MessageBox.Show("Протокол отчёта пуст.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The window title is the report name, or the first path when the name is empty.
            frmProtocolView protocolForm = new frmProtocolView(task.Protocol, 
                String.IsNullOrEmpty(task.NameReport) && task.Path != null && task.Path.Count > 0 ? task.Path[0] : task.NameReport);

            // An existing window for the same task is brought forward instead of showing the new
            // one.
            if (listProtocols.ContainsKey(task.ID) && listProtocols[task.ID] != null)
            {
                protocolForm = listProtocols[task.ID];
                protocolForm.BringToFront();
                return;
            }
            listProtocols.Add(task.ID, protocolForm);

            // The closing window removes its entry, so the next request creates a new window.
            protocolForm.FormClosed += delegate (object o, FormClosedEventArgs e1)
                {
                    if (listProtocols.ContainsKey(task.ID))
                        listProtocols.Remove(task.ID);
                };

            protocolForm.Show();
        }

        /// <summary>
        /// Двойное нажатие кнопок мыши на иконке
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowWindow();
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click on the tray icon opens the window, as a double-click does.
            if (e.Button == MouseButtons.Left)
                ShowWindow();
        }

        /// <summary>
        /// Описан вид задачи
        /// </summary>
        /// <param name="task">Задача</param>
        private string DescriptionITask(ITask task)
        {
            // Builds a multi-line debug description for the log; missing datasets print as empty
            // brackets, and any exception is turned into its message and stack trace.
            if (task == null) return "";
            string result;
            try
            {
                var desc = new StringBuilder(task.NameReport);
                desc.AppendFormat("\nTaskID = {0}", task.TaskParams.TaskID);
                desc.AppendFormat("\nReportData = [{0}]",
                                  task.TaskParams.ReportData == null
                                      ? null
                                      : task.TaskParams.ReportData.Tables.Count.ToString());
                desc.AppendFormat("\nReportNastr = [{0}]",
                                  task.TaskParams.ReportNastr == null
                                      ? null
                                      : task.TaskParams.ReportNastr.Tables[0].Rows.Count.ToString(CultureInfo.CurrentCulture) + " rows");
                desc.AppendFormat("\nReportTemplate = [{0}]",
                                  task.TaskParams.ReportTemplate == null
                                      ? null
                                      : task.TaskParams.ReportTemplate.Tables.Count.ToString());
                desc.AppendFormat("\nTemplateName = {0}", task.TaskParams.TemplateName);
                desc.AppendFormat("\nErrorCode = {0}", task.TaskParams.ErrorCode);
                desc.AppendFormat("\nProtocol = {0}", task.TaskParams.Protocol);

                desc.AppendFormat("\nSqlNastrQuery ={0}", task.UserSettingsQuery);
                desc.AppendFormat("\nSqlTemplateQuery = {0}", task.ReportTemplateQuery);
                desc.AppendFormat("\nSqlDataQuery = {0}", task.ReportDataQuery);

                result = desc.ToString();
            }
            catch (Exception e)
            {
                result = String.Format("{0}. {1}", e.Message, e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Открытие меню выбора формата печати
        /// </summary>
        private void contextMenuStripForIcon_Opening(object sender, CancelEventArgs e)
        {
            // Syncs the check marks with TaskFormat each time the menu opens: 0 default, 1 Excel
            // 2003, 5 Excel 2007, 2 OpenOffice, 3 HTML, while the RDL item (4) stays hidden.
            tsmFormat_RDL.Visible = false;
            tsmFormat_RDL.Enabled = false;
            var nowFormatTask = DispatcherSettings.Current.TaskFormat;
            tsmFormat_off.Checked = (nowFormatTask == 0);
            tsmFormat_Excel.Checked = (nowFormatTask == 1);
            tsmFormat_OpenOffice.Checked = (nowFormatTask == 2);
            tsmFormat_HTML.Checked = (nowFormatTask == 3);
            tsmFormat_ExcelX.Checked = (nowFormatTask == 5); 

            switch (nowFormatTask)
            {
                case 1:
                //Строго в Excel 2003
                case 5:
                    //Строго в Excel 2007
                    tsmFormat.Image = Resources.excel;
                    break;
                case 2:
                //Строго в OpenOffice
                    tsmFormat.Image = Resources.openoffice;
                    break;
                case 3:
                //Строго в HTML
                    tsmFormat.Image = Resources.html;
                    break;
                default:
                //По Умолчанию
                    tsmFormat.Image = null;
                    break;
            }
        }

        /// <summary>
        /// Обновление иконки в трее по формату печати
        /// </summary>
        private void NotifyIconUpdate() {
            // The tray icon shows the forced format, using the same numbers as the menu.
            switch (DispatcherSettings.Current.TaskFormat)
            {
                case 1: // строго в Excel 2003
                case 5: // строго в Excel 2007
                    notifyIcon.Icon = Resources.print_xls;
                    break;
                case 2:
                    // строго в OpenOffice
                    notifyIcon.Icon = Resources.print_oo;
                    break;
                case 3:
                    // строго в HTML
                    notifyIcon.Icon = Resources.print_e;
                    break;
                default:
                    notifyIcon.Icon = Resources.print;
                    break;
            }
        }

        private void ContextMenuFormatClick(object sender, EventArgs e)
        {
            // Each item's Tag holds its format number as text; with CheckOnClick, unchecking the
            // active item sets format 0. Example: checking the OpenOffice item (Tag "2") stores 2.
            int nowFormat = (sender as ToolStripMenuItem).Checked ? Convert.ToInt32((sender as ToolStripMenuItem).Tag) : 0; 
            DispatcherSettings.Current.TaskFormat = nowFormat;
            NotifyIconUpdate();
        }

        private void RunPipe()
        {
            // Starts the named pipe server REPORT_MANAGER_PIPE; received parameters go to
            // m_poolNamedPipe_ParamsRecived and errors to the log.
            m_pipeServer = new PipeServer("REPORT_MANAGER_PIPE", 10);
            m_pipeServer.ParamsRecived += m_poolNamedPipe_ParamsRecived;
            m_pipeServer.ErrorMessageRecived += m_poolNamedPipe_ErrorMessageRecived;
            m_pipeServer.Start();
        }

        private void m_poolNamedPipe_ErrorMessageRecived(object sender, PipeServer.ErrorMessageEventArgs e)
        {
            Logger.Instance.Error(e.ErrorMessage);
        }

        /// <summary>
        /// Новые параметры приняты через канал
        /// </summary>
        private void m_poolNamedPipe_ParamsRecived(object sender, PipeServer.SendParamsEventArgs e)
        {
            // Pipe requests carry TaskCommands directly; null parameters or a command Get cannot
            // produce are ignored.
            if (e.Params == null)
                return;

            ITask task = null;

            var command = m_pipeServer.Get(e.Params);

            if (command == null) return;

            try
            {
                // A DoEvent containing the text Close shuts the application down at once; the call
                // is made directly, not through Invoke.
                if (command.DoEvent.IndexOf(RepmakerEnum.DoEventEnum.Close.ToString()) != -1)
                {
                    CloseApplication(false);
                    // работа менеджера отчетов будет завершена передапущей задачей типа управления
                    return;
                }
                 
                // Commands whose UpdateTask is not 2 are written to the log; UpdateTask 2 commands
                // are not.
                if (command.TaskParams != null && command.TaskParams.UpdateTask != 2)
                {
                    Logger.Instance.Info("Use Pipe");
                    Logger.Instance.Info(TaskCommands.DescriptionTaskCommands(command));
                }

                // The template is built and queued as for an @task: TCP request and then run by
                // ExecuteTask; any failure while building is shown and nothing runs.
                var taskTemplate = new TaskTemplate(command);
                task = pool.Add(taskTemplate, taskTemplate.TaskParams.ModeForced);
            }
            catch (Exception ee)
            {
                MessageBox.Show(String.Format("Ошибка постановки задания в очередь: [{0}]", ee), "Ошибка",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            ExecuteTask(task);
        }

        private void RunUpdater()
        {
            try
            {
                // Configures the designer updater before any update starts: working folder under
                // local application data, its settings file, version data, config path and a debug
                // logger.
                string workDir = GetJobDirectory();
                appUpdate.WorkingDir = workDir;
                appUpdate.ReadParams(Path.Combine(workDir, AppUpdateConstants.DefaultUpdateSettingsFileName));
                appUpdate.AppInfo.BaseAppVersionParts = 1;
                appUpdate.AppInfo.BaseArchiveVersionParts = 3;
                appUpdate.AppInfo.Version = PathHelper.Version;
                appUpdate.AppInfo.BaseVersion = PathHelper.BaseVersion;
                appUpdate.AppInfo.Alias = ALIAS;

                appUpdate.AppInfo.AppConfigFilePath = GetConfigPath();
                appUpdate.ZipDownload = true;

                InitializeLogger("Allabex.Updater");
                // KillReloader runs on every start, before the NoUpdate check.
                appUpdate.KillReloader();

                // Stored before the NoUpdate return so the AppUpdate property is available with
                // updating disabled; an exception before this line leaves it unset and is
                // swallowed.
                m_appUpdate = appUpdate;
                if (CommandLineArgs.NoUpdate)
                    return;
                // Only Auto mode starts an update at launch.
                if (appUpdate.Mode == UpdateMode2.Auto)
                {
                    appUpdate.StartUpdate();
                }
            }
            catch (Exception)
            {
            }
        }

        private void settingsForm_UpdateEvent(object sender, ViewEventArgs e)
        {
            string password;
            // Reacts to the event names raised by the settings form.
            switch (e.Event)
            {
                    case "UPDATE_STOP":
                    appUpdate.StopUpdate();
                    break;
                case "UPDATE_PARAMS_CHANGE":
                    // Stops the updater and saves its parameters; a proxy password is blanked
                    // while SaveParams runs and restored right after.
                    appUpdate.StopUpdate();
                    if (appUpdate.UpdateServer.Proxy != null)
                    {
                        password = appUpdate.UpdateServer.Proxy.Password;
                        appUpdate.UpdateServer.Proxy.Password = "";
                        appUpdate.SaveParams();
                        appUpdate.UpdateServer.Proxy.Password = password;
                    }
                    else
                        appUpdate.SaveParams();
                    break;
                case "UPDATE_START":
                    if (CommandLineArgs.NoUpdate)
                        return;
                    // A manual start runs ApplicationUpdate in visible mode unless /NOUPDATE was
                    // given.
                    ApplicationUpdate(false);
                    break;
                case "UPDATE_SETTINGS_CLOSED":
                    if (CommandLineArgs.NoUpdate)
                        return;
                    // When the settings close in Invisible mode, the background update restarts
                    // with the new settings.
                    if (appUpdate.Mode == UpdateMode2.Invisible)
                    {
                        appUpdate.StopUpdate();
                        appUpdate.StartUpdate();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs one visible update with the progress form kept open, then restores the previous
        /// mode and auto-close setting, starting the background update again if that mode is
        /// Invisible. For scheduled runs the download prompt handler is removed and re-added, so
        /// repeated calls attach it once.
        /// </summary>
        public void ApplicationUpdate(bool updateByShedule)
        {
            appUpdate.StopUpdate();
            UpdateMode2 mode = appUpdate.Mode;
            bool autoClose = appUpdate.AutoCloseProgressForm;
            appUpdate.Mode = UpdateMode2.Visible;
            appUpdate.AutoCloseProgressForm = false;
            if (updateByShedule)
            {
                appUpdate.DownloadNotification -= appUpdate_DownloadNotification;
                appUpdate.DownloadNotification += appUpdate_DownloadNotification;
            }
            appUpdate.StartUpdate();
            appUpdate.Mode = mode;
            appUpdate.AutoCloseProgressForm = autoClose;
            if (appUpdate.Mode == UpdateMode2.Invisible)
            {
                appUpdate.StartUpdate();
            }
        }

        private void appUpdate_DownloadNotification(object sender, DownloadNotificationEventArgs e)
        {
            // Declining the prompt cancels the download and closes the updater form.
            if (ChooseBox.Show(QUESTION_CLOSE, "Обновление", ChooseBoxButtons.YesNo, ChooseIcons.Question) !=
                ChooseBoxDialogResult.Yes)
            {
                e.Cancel = true;
                e.CloseForm = true;
            }
        }

        private string GetConfigPath() {
                // Config file in the application folder named after the entry assembly, for
                // example an entry assembly ReportManager gives ReportManager.config.
                string configPath = Path.Combine(PathHelper.ApplicationPath,
                    Assembly.GetEntryAssembly().GetName().Name + ".config");
            return configPath;
        }

        private void InitializeLogger(string name)
        {
            // The updater log lives in the update subfolder of the updater working folder and is
            // created at Debug level.
            string logFilePath = Path.Combine(appUpdate.WorkingDir,
                                        Path.Combine(AppUpdateConstants.UpdateFolderName, AppUpdateConstants.DefaultUpdateLogFileName));
            Loggers.CreateLogger(name, logFilePath, LogLevel.Debug, 3);
            appUpdate.Logger = new Allabex.ApplicationUpdate.Logger.NLogLogger(Loggers.GetLogger(name).NLogger);
            appUpdate.LoggingOn =  true;
        }

        private string GetJobDirectory()
        {
            string jobDirectory;

            // The folder is LocalApplicationData plus the entry assembly's company and product
            // names, using the first attribute of each kind.
            object[] companyAtrributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            string company = ((AssemblyCompanyAttribute)companyAtrributes[0]).Company;
            
            object[] productAtrributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            string product = ((AssemblyProductAttribute)productAtrributes[0]).Product;

            jobDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BuildPath(company, product));

            return jobDirectory;

        }

        /// <summary>
        /// Joins the non-empty parts, each followed by a directory separator, after turning '\',
        /// '/' and ':' inside a part into '_'. Example: ("A/B", "", "C") gives "A_B\C\".
        /// </summary>
        public static string BuildPath(params string[] pathParts)
        {
            // Build a string of the combined path parts
            var sb = new StringBuilder();
            foreach (string part in pathParts)
            {
                // Skip null or empty paths
                if (String.IsNullOrEmpty(part))
                    continue;

                // Trim all of the Path characters specified
                string trimmed = part.Replace("\\", "_").Replace("/", "_").Replace(":", "_");

                // Append the directory separator char to the end which seperates each folder 
                sb.AppendFormat("{0}{1}", trimmed, Path.DirectorySeparatorChar);
            }

            // Replace any invalid characters with an an underscore
            // in the final string
            return ReplaceInvalidPathChars(sb.ToString());
        }

        private static string ReplaceInvalidPathChars(string path)
        {
            // Returns the input unchanged when it holds no invalid path character; otherwise each
            // invalid character becomes '_'.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                return path;

            string validPath = path;
            foreach (char invalidChar in Path.GetInvalidPathChars())
                validPath = validPath.Replace(invalidChar, '_');
            return validPath;
        }

        private void tbtnMail_Click(object sender, EventArgs e)
        {
            var tasks = new List<ITask>();
            // Checked rows take priority over the selection; with neither, an empty list is passed
            // to the mail form along with the settings and the log path.
            var v = (lvTasks.CheckedItems.Count > 0) ? (IEnumerable) lvTasks.CheckedItems :
                    (lvTasks.SelectedItems.Count > 0) ? (IEnumerable) lvTasks.SelectedItems : null;
            if (v != null)
            {
                foreach (ListViewItem item in v)
                {
                    if (item.Tag != null)
                        try
                        {
                            tasks.Add(item.Tag as ITask);
                        }
                        catch (Exception)
                        {
                        }
                }
            }
            using (var form = new FormSendMail(DispatcherSettings.Current, tasks, CommandLineArgs.LogPath))
            {
                form.ShowDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer setup: builds the controls, wires the UI event handlers, gives the
        /// forced-format items the Tag strings "0" to "5" read by ContextMenuFormatClick, and
        /// starts the updater in Visible mode before RunUpdater adjusts it. KeyPreview, the
        /// tool-window border and the hidden taskbar button shape the tray-style window.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(frmClientPool));
            statusStripMain = new StatusStrip();
            status = new ToolStripStatusLabel();
            gbReports = new GroupBox();
            lvTasks = new ListView();
            notifyIcon = new NotifyIcon(components);
            contextMenuStripForIcon = new ContextMenuStrip(components);
            tsmItemOpen = new ToolStripMenuItem();
            tsmFormat = new ToolStripMenuItem();
            tsmFormat_off = new ToolStripMenuItem();
            tsmFormat_Excel = new ToolStripMenuItem();
            tsmFormat_ExcelX = new ToolStripMenuItem();
            tsmFormat_OpenOffice = new ToolStripMenuItem();
            tsmFormat_HTML = new ToolStripMenuItem();
            tsmFormat_RDL = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            tsmItemClose = new ToolStripMenuItem();
            toolStripMain = new ToolStrip();
            tbtnDeleteTask = new ToolStripButton();
            tbtnSelectTask = new ToolStripButton();
            tbtnUnselectTask = new ToolStripButton();
            toolStripSeparator3 = new ToolStripSeparator();
            tbtnViewer = new ToolStripButton();
            tbtnProtocol = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            tbtnPreferences = new ToolStripButton();
            tbtnAbout = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            tbtnMail = new ToolStripButton();
            tbtnExit = new ToolStripButton();
            contextMenuStripForTask = new ContextMenuStrip(components);
            mnuItemOpenReport = new ToolStripMenuItem();
            mnuItemOpenEditor = new ToolStripMenuItem();
            mnuItemCancelReport = new ToolStripMenuItem();
            mnuItemViewProtocol = new ToolStripMenuItem();
            appUpdate = new AppUpdate();
            statusStripMain.SuspendLayout();
            gbReports.SuspendLayout();
            contextMenuStripForIcon.SuspendLayout();
            toolStripMain.SuspendLayout();
            contextMenuStripForTask.SuspendLayout();
            SuspendLayout();
            // 
            // statusStripMain
            // 
            statusStripMain.Items.AddRange(new ToolStripItem[] {status});
            statusStripMain.Location = new Point(0, 184);
            statusStripMain.Name = "statusStripMain";
            statusStripMain.Size = new Size(768, 22);
            statusStripMain.TabIndex = 1;
            statusStripMain.Text = "statusStrip1";
            // 
            // status
            // 
            status.Name = "status";
            status.Size = new Size(43, 17);
            status.Text = "Статус";
            // 
            // gbReports
            // 
            gbReports.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gbReports.Controls.Add(lvTasks);
            gbReports.Location = new Point(3, 24);
            gbReports.MinimumSize = new Size(300, 0);
            gbReports.Name = "gbReports";
            gbReports.Size = new Size(761, 155);
            gbReports.TabIndex = 0;
            gbReports.TabStop = false;
            gbReports.Text = "Отчеты";
            // 
            // lvTasks
            // 
            lvTasks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvTasks.CheckBoxes = true;
            lvTasks.FullRowSelect = true;
            lvTasks.GridLines = true;
            lvTasks.Location = new Point(6, 19);
            lvTasks.Name = "lvTasks";
            lvTasks.ShowItemToolTips = true;
            lvTasks.Size = new Size(749, 130);
            lvTasks.TabIndex = 0;
            lvTasks.UseCompatibleStateImageBehavior = false;
            lvTasks.View = View.Details;
            lvTasks.MouseDoubleClick += lvTasks_MouseDoubleClick;
            lvTasks.ItemChecked += lvTasks_ItemChecked;
            lvTasks.MouseClick += lvTasks_MouseClick;
            lvTasks.SelectedIndexChanged += lvTasks_SelectedIndexChanged;
            lvTasks.KeyUp += lvTasks_KeyUp;
            // 
            // notifyIcon
            // 
            notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            notifyIcon.BalloonTipText = "Отчеты";
            notifyIcon.BalloonTipTitle = "Инфо";
            notifyIcon.ContextMenuStrip = contextMenuStripForIcon;
            notifyIcon.Text = ALIAS;
            notifyIcon.Visible = true;
            notifyIcon.DoubleClick += notifyIcon_DoubleClick;
            notifyIcon.MouseClick += notifyIcon_MouseClick;
            // 
            // contextMenuStripForIcon
            // 
            contextMenuStripForIcon.Items.AddRange(new ToolStripItem[] {tsmItemOpen, tsmFormat, toolStripMenuItem1, tsmItemClose});
            contextMenuStripForIcon.Name = "contextMenuStripForIcon";
            contextMenuStripForIcon.Size = new Size(238, 76);
            contextMenuStripForIcon.Opening += contextMenuStripForIcon_Opening;
            // 
            // tsmItemOpen
            // 
            tsmItemOpen.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            tsmItemOpen.Name = "tsmItemOpen";
            tsmItemOpen.Size = new Size(237, 22);
            tsmItemOpen.Text = "Открыть менеджер печати";
            tsmItemOpen.Click += tsmItemOpen_Click;
            // 
            // tsmFormat
            // 
            tsmFormat.DropDownItems.AddRange(new ToolStripItem[] {tsmFormat_off, tsmFormat_Excel, tsmFormat_ExcelX, tsmFormat_OpenOffice, tsmFormat_HTML, tsmFormat_RDL});
            tsmFormat.Name = "tsmFormat";
            tsmFormat.Size = new Size(237, 22);
            tsmFormat.Text = "Формат печати";
            // 
            // tsmFormat_off
            // 
            tsmFormat_off.Checked = true;
            tsmFormat_off.CheckOnClick = true;
            tsmFormat_off.CheckState = CheckState.Checked;
            tsmFormat_off.Name = "tsmFormat_off";
            tsmFormat_off.Size = new Size(290, 22);
            tsmFormat_off.Tag = "0";
            tsmFormat_off.Text = "Не назначать принудительно";
            tsmFormat_off.Click += ContextMenuFormatClick;
            // 
            // tsmFormat_Excel
            // 
            tsmFormat_Excel.CheckOnClick = true;
            tsmFormat_Excel.Image = Resources.excel;
            tsmFormat_Excel.Name = "tsmFormat_Excel";
            tsmFormat_Excel.Size = new Size(290, 22);
            tsmFormat_Excel.Tag = "1";
            tsmFormat_Excel.Text = "Строго в Excel 2003";
            tsmFormat_Excel.Click += ContextMenuFormatClick;
            // 
            // tsmFormat_ExcelX
            // 
            tsmFormat_ExcelX.CheckOnClick = true;
            tsmFormat_ExcelX.Image = Resources.excel;
            tsmFormat_ExcelX.Name = "tsmFormat_ExcelX";
            tsmFormat_ExcelX.Size = new Size(290, 22);
            tsmFormat_ExcelX.Tag = "5";
            tsmFormat_ExcelX.Text = "Строго в Excel 2007 и выше";
            tsmFormat_ExcelX.Click += ContextMenuFormatClick;
            // 
            // tsmFormat_OpenOffice
            // 
            tsmFormat_OpenOffice.CheckOnClick = true;
            tsmFormat_OpenOffice.Image = Resources.openoffice;
            tsmFormat_OpenOffice.Name = "tsmFormat_OpenOffice";
            tsmFormat_OpenOffice.Size = new Size(290, 22);
            tsmFormat_OpenOffice.Tag = "2";
            tsmFormat_OpenOffice.Text = "Строго в OpenOffice";
            tsmFormat_OpenOffice.Click += ContextMenuFormatClick;
            // 
            // tsmFormat_HTML
            // 
            tsmFormat_HTML.CheckOnClick = true;
            tsmFormat_HTML.Image = Resources.html;
            tsmFormat_HTML.Name = "tsmFormat_HTML";
            tsmFormat_HTML.Size = new Size(290, 22);
            tsmFormat_HTML.Tag = "3";
            tsmFormat_HTML.Text = "Строго в HTML";
            tsmFormat_HTML.Click += ContextMenuFormatClick;
            // 
            // tsmFormat_RDL
            // 
            tsmFormat_RDL.CheckOnClick = true;
            tsmFormat_RDL.Name = "tsmFormat_RDL";
            tsmFormat_RDL.Size = new Size(290, 22);
            tsmFormat_RDL.Tag = "4";
            tsmFormat_RDL.Text = "Строго в RDL (универсальный формат)";
            tsmFormat_RDL.Click += ContextMenuFormatClick;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(234, 6);
            // 
            // tsmItemClose
            // 
            tsmItemClose.Name = "tsmItemClose";
            tsmItemClose.Size = new Size(237, 22);
            tsmItemClose.Text = "Закрыть приложение";
            tsmItemClose.Click += tsmItemClose_Click;
            // 
            // toolStripMain
            // 
            toolStripMain.Items.AddRange(new ToolStripItem[] {tbtnDeleteTask, tbtnSelectTask, tbtnUnselectTask, toolStripSeparator3, tbtnViewer, tbtnProtocol, toolStripSeparator2, tbtnPreferences, tbtnAbout, toolStripSeparator1, tbtnMail, tbtnExit});
            toolStripMain.Location = new Point(0, 0);
            toolStripMain.Name = "toolStripMain";
            toolStripMain.Size = new Size(768, 25);
            toolStripMain.TabIndex = 0;
            toolStripMain.Text = "toolStrip1";
            // 
            // tbtnDeleteTask
            // 
            tbtnDeleteTask.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnDeleteTask.Enabled = false;
            tbtnDeleteTask.Image = (Image) resources.GetObject("tbtnDeleteTask.Image");
            tbtnDeleteTask.ImageTransparentColor = Color.Magenta;
            tbtnDeleteTask.Name = "tbtnDeleteTask";
            tbtnDeleteTask.Size = new Size(23, 22);
            tbtnDeleteTask.Text = "Удалить задачу";
            tbtnDeleteTask.Click += tbtnDeleteTask_Click;
            // 
            // tbtnSelectTask
            // 
            tbtnSelectTask.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnSelectTask.Enabled = false;
            tbtnSelectTask.Image = (Image) resources.GetObject("tbtnSelectTask.Image");
            tbtnSelectTask.ImageTransparentColor = Color.Magenta;
            tbtnSelectTask.Name = "tbtnSelectTask";
            tbtnSelectTask.Size = new Size(23, 22);
            tbtnSelectTask.Text = "Инверсия (Ctrl+A)";
            tbtnSelectTask.Click += tbtnSelectTask_Click;
            // 
            // tbtnUnselectTask
            // 
            tbtnUnselectTask.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnUnselectTask.Enabled = false;
            tbtnUnselectTask.Image = (Image) resources.GetObject("tbtnUnselectTask.Image");
            tbtnUnselectTask.ImageTransparentColor = Color.Magenta;
            tbtnUnselectTask.Name = "tbtnUnselectTask";
            tbtnUnselectTask.Size = new Size(23, 22);
            tbtnUnselectTask.Text = "Разметить все (Ctrl+U)";
            tbtnUnselectTask.Click += tbtnUnselectTask_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(6, 25);
            // 
            // tbtnViewer
            // 
            tbtnViewer.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnViewer.Image = (Image) resources.GetObject("tbtnViewer.Image");
            tbtnViewer.ImageTransparentColor = Color.Magenta;
            tbtnViewer.Name = "tbtnViewer";
            tbtnViewer.Size = new Size(23, 22);
            tbtnViewer.Text = "Просмотр отчётов";
            tbtnViewer.Visible = false;
            tbtnViewer.Click += tbtnViewer_Click;
            // 
            // tbtnProtocol
            // 
            tbtnProtocol.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnProtocol.Image = (Image) resources.GetObject("tbtnProtocol.Image");
            tbtnProtocol.ImageTransparentColor = Color.Magenta;
            tbtnProtocol.Name = "tbtnProtocol";
            tbtnProtocol.Size = new Size(23, 22);
            tbtnProtocol.Text = "Протокол отчета";
            tbtnProtocol.Click += tbtnProtocol_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 25);
            toolStripSeparator2.Visible = false;
            // 
            // tbtnPreferences
            // 
            tbtnPreferences.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnPreferences.Image = (Image) resources.GetObject("tbtnPreferences.Image");
            tbtnPreferences.ImageTransparentColor = Color.Magenta;
            tbtnPreferences.Name = "tbtnPreferences";
            tbtnPreferences.Size = new Size(23, 22);
            tbtnPreferences.Text = "Настройки";
            tbtnPreferences.ToolTipText = "Настройки программы";
            tbtnPreferences.Click += tbtnPreferences_Click;
            // 
            // tbtnAbout
            // 
            tbtnAbout.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnAbout.Image = (Image) resources.GetObject("tbtnAbout.Image");
            tbtnAbout.ImageTransparentColor = Color.Magenta;
            tbtnAbout.Name = "tbtnAbout";
            tbtnAbout.Size = new Size(23, 22);
            tbtnAbout.Text = "О программе";
            tbtnAbout.Click += tbtnAbout_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 25);
            // 
            // tbtnMail
            // 
            tbtnMail.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnMail.Image = (Image) resources.GetObject("tbtnMail.Image");
            tbtnMail.ImageTransparentColor = Color.Magenta;
            tbtnMail.Name = "tbtnMail";
            tbtnMail.Size = new Size(23, 22);
            tbtnMail.ToolTipText = "Письмо разработчикам";
            tbtnMail.Click += tbtnMail_Click;
            // 
            // tbtnExit
            // 
            tbtnExit.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbtnExit.Image = (Image) resources.GetObject("tbtnExit.Image");
            tbtnExit.ImageTransparentColor = Color.Magenta;
            tbtnExit.Name = "tbtnExit";
            tbtnExit.Size = new Size(23, 22);
            tbtnExit.Text = "Выход";
            tbtnExit.ToolTipText = "Выход из программы";
            tbtnExit.Click += tbtnExit_Click;
            // 
            // contextMenuStripForTask
            // 
            contextMenuStripForTask.Items.AddRange(new ToolStripItem[] {mnuItemOpenReport, mnuItemOpenEditor, mnuItemCancelReport, mnuItemViewProtocol});
            contextMenuStripForTask.Name = "contextMenuStripForTask";
            contextMenuStripForTask.Size = new Size(274, 92);
            contextMenuStripForTask.Opening += contextMenuStripForTask_Opening;
            // 
            // mnuItemOpenReport
            // 
            mnuItemOpenReport.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            mnuItemOpenReport.Image = (Image) resources.GetObject("mnuItemOpenReport.Image");
            mnuItemOpenReport.Name = "mnuItemOpenReport";
            mnuItemOpenReport.Size = new Size(273, 22);
            mnuItemOpenReport.Text = "Открыть";
            mnuItemOpenReport.Click += mnuItemOpenReport_Click;
            // 
            // mnuItemOpenEditor
            // 
            mnuItemOpenEditor.Name = "mnuItemOpenEditor";
            mnuItemOpenEditor.Size = new Size(273, 22);
            mnuItemOpenEditor.Text = "Открыть (во внутреннем редакторе)";
            mnuItemOpenEditor.Click += mnuItemOpenEditor_Click;
            // 
            // mnuItemCancelReport
            // 
            mnuItemCancelReport.Name = "mnuItemCancelReport";
            mnuItemCancelReport.Size = new Size(273, 22);
            mnuItemCancelReport.Text = "Отменить";
            mnuItemCancelReport.Click += mnuItemCancelReport_Click;
            // 
            // mnuItemViewProtocol
            // 
            mnuItemViewProtocol.Image = (Image) resources.GetObject("mnuItemViewProtocol.Image");
            mnuItemViewProtocol.Name = "mnuItemViewProtocol";
            mnuItemViewProtocol.Size = new Size(273, 22);
            mnuItemViewProtocol.Text = "Протокол";
            mnuItemViewProtocol.Click += mnuItemViewProtocol_Click;
            // 
            // appUpdate
            // 
            appUpdate.ArchiveCommandArgs = null;
            appUpdate.AutoCloseProgressForm = true;
            appUpdate.ControlOwner = this;
            appUpdate.DataSource = DataSource.Database;
            appUpdate.DbEnabled = true;
            appUpdate.Enabled = true;
            appUpdate.FileDownloadMode = TransferMode.Buffered;
            appUpdate.IsAdmin = false;
            appUpdate.LoggingOn = false;
            appUpdate.Mode = UpdateMode2.Visible;
            appUpdate.ProgressForm = null;
            appUpdate.ProtectDbServerConfigParams = true;
            appUpdate.ShowTrayIcon = true;
            appUpdate.UpdateDescriptionMetadataFileName = null;
            appUpdate.UseOutsideAccount = false;
            appUpdate.ZipDownload = false;
            // 
            // frmClientPool
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(768, 206);
            Controls.Add(toolStripMain);
            Controls.Add(statusStripMain);
            Controls.Add(gbReports);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Icon = (Icon) resources.GetObject("$this.Icon");
            KeyPreview = true;
            MinimumSize = new Size(510, 230);
            Name = "frmClientPool";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = " Менеджер печати";
            Load += frmClientPool_Load;
            Shown += frmClientPool_Shown;
            FormClosing += ClientPoolForm_FormClosing;
            statusStripMain.ResumeLayout(false);
            statusStripMain.PerformLayout();
            gbReports.ResumeLayout(false);
            contextMenuStripForIcon.ResumeLayout(false);
            toolStripMain.ResumeLayout(false);
            toolStripMain.PerformLayout();
            contextMenuStripForTask.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        /// <summary>
        /// Event arguments carrying a payload of type T, fixed at construction.
        /// </summary>
        public class ViewEventArgs<T> : EventArgs
        {
            public ViewEventArgs(T data)
            {
                Data = data;
            }

            public T Data { get; private set; }
        }

        /// <summary>
        /// Adds the event name that settingsForm_UpdateEvent switches on, such as "UPDATE_START",
        /// with any extra values as the object array payload.
        /// </summary>
        public class ViewEventArgs : ViewEventArgs<object[]>
        {
            public string Event { get; private set; }

            public ViewEventArgs(string ev, params object[] data) : base(data)
            {
                Event = ev;
            }
        }
    }
}
