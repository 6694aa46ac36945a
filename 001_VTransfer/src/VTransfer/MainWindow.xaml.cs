/*
 * Keeps files moving between four folders and shows each folder in its own control. Two
 * BackgroundWorkers move files from the client outbox to the server inbox and from the server
 * outbox to the client inbox, while a third runs the one shared ImportDeleteWorker on the server
 * inbox. A two-second DispatcherTimer starts whichever workers are idle. Progress reports from the
 * two moving workers update the source folder's control.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WpfStyleableWindow.StyleableWindow;

namespace VTransfer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The timer ticks on the UI thread, so the workers started from it raise ProgressChanged
        /// on the UI thread, where the folder controls can be changed.
        /// </summary>
        private DispatcherTimer m_Timer = new DispatcherTimer();
        private BackgroundWorker m_bwUpload = new BackgroundWorker();
        private BackgroundWorker m_bwDownload = new BackgroundWorker();
        private BackgroundWorker m_bwImport = new BackgroundWorker();
        /// <summary>
        /// One worker for the whole run, since it keeps the retry state of failed imports.
        /// </summary>
        private ImportDeleteWorker m_ImportDeleteWorker = new ImportDeleteWorker();

        public MainWindow()
        {
            InitializeComponent();

            var settings = Properties.Settings.Default;
            InitFolder(ClientOutbox, settings.ClientOutbox, "VTRANSFER_TITLE_CLIENT_OUTBOX", false);
            InitFolder(ServerInbox, settings.ServerInbox, "VTRANSFER_TITLE_SERVER_INBOX", false);
            InitFolder(ServerOutbox, settings.ServerOutbox, "VTRANSFER_TITLE_SERVER_OUTBOX", false);
            // No worker reads from the client inbox, so its Archive folder is left out of the list.
            InitFolder(ClientInbox, settings.ClientInbox, "VTRANSFER_TITLE_CLIENT_INBOX", true);

            // The source's RootPath is read once, during setup and after the InitFolder calls
            // above, so a later change to it does not reach the worker.
            InitSyncWorker(m_bwUpload, "upload", ClientOutbox, settings.ServerInbox);
            InitSyncWorker(m_bwDownload, "download", ServerOutbox, settings.ClientInbox);

            m_ImportDeleteWorker.Path = settings.ServerInbox;
            m_bwImport.DoWork += (sender, e) => m_ImportDeleteWorker.Run();

            m_Timer.Interval = TimeSpan.FromSeconds(2);
            m_Timer.Tick += OnTimerTick;
            m_Timer.Start();
        }

        private void InitFolder(VTransferFolderControl p_Control, string p_sPath, string p_sTitleKey, bool p_bIgnoreArchiveFolder)
        {
            p_Control.Title = App.Lang.Translate(p_sTitleKey);
            p_Control.Init(p_sPath, p_bIgnoreArchiveFolder);
            // A missing folder only shows a warning; the control is still initialized and its
            // worker still runs on every tick.
            if (!Directory.Exists(p_sPath))
            {
                p_Control.WarningMessage = App.FormatLanguage("VTRANSFER_MSG_FOLDER_NOT_FOUND", p_sPath);
            }
        }

        /// <summary>
        /// Each run moves the source control's folder to the destination. The progress of a file
        /// is 0 when it starts, 100 when it is moved and -1 when it failed.
        /// </summary>
        private void InitSyncWorker(BackgroundWorker p_Worker, string p_sActionText, VTransferFolderControl p_Source, string p_sDestination)
        {
            string sSource = p_Source.RootPath;
            p_Worker.WorkerReportsProgress = true;
            p_Worker.DoWork += (sender, e) =>
            {
                // A new FolderSyncWorker is made for each run, so nothing carries over from one
                // run to the next.
                var objSyncWorker = new FolderSyncWorker();
                objSyncWorker.ActionText = p_sActionText;
                objSyncWorker.Source = sSource;
                objSyncWorker.Destination = p_sDestination;
                objSyncWorker.Worker = p_Worker;
                objSyncWorker.Run();
            };
            p_Worker.ProgressChanged += (sender, e) =>
            {
                // UserState carries the file name; any percentage other than 0, 100 or -1 is
                // ignored.
                string sFile = e.UserState as string;
                if (e.ProgressPercentage == 0)
                    p_Source.HilightFile(sFile, true);
                else if (e.ProgressPercentage == 100)
                    p_Source.RemoveFile(sFile);
                else if (e.ProgressPercentage == -1)
                    p_Source.HilightFile(sFile, false);
            };
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            foreach (var worker in new[] { m_bwUpload, m_bwDownload, m_bwImport })
            {
                // RunWorkerAsync throws on a busy worker, so a run that takes longer than one tick
                // is left to finish and the next one starts on a later tick.
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();
            }
        }

        private void ButtonLogbook_Click(object sender, RoutedEventArgs e)
        {
            var logbook = new LogbookWindow();
            // As an owned window, the logbook stays above the main window and closes with it.
            logbook.Owner = this;
            logbook.Show();
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SystemMenuManager.ShowMenu(this, PointToScreen(e.GetPosition(this)));
        }
    }
}
