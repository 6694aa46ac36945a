/*
 * Shows a watched folder's files as a selectable list that the user can mark and delete. The list
 * is built by a BackgroundWorker that walks the folder tree. File system watcher events restart a
 * one-second DispatcherTimer, so a burst of changes causes a single rescan when the timer ticks. A
 * rescan requested while one is running is remembered in a flag and started when the running one
 * completes. The highlighted file name is kept across rescans and applied again to each new list.
 */
namespace VTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;

    /// <summary>
    /// Interaction logic for VTransferFolderControl.xaml
    /// </summary>
    public partial class VTransferFolderControl : UserControl
    {
        /// <summary>
        /// Created only by Init, and only when the path exists; it watches the whole subtree.
        /// </summary>
        private FileSystemWatcher m_Watcher = null;
        /// <summary>
        /// Debounce timer: each change restarts it, and a tick with no delete in progress starts
        /// the rescan.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set while a delete runs so that timer ticks postpone the rescan instead of starting it.
        /// </summary>
        private bool m_bLockFileList = false;
        /// <summary>
        /// Set when a rescan is requested while the worker is busy; the completion handler clears
        /// it and starts one more scan.
        /// </summary>
        private bool m_bFileListUpdatePending = false;
        private BackgroundWorker m_bwUpdateFileList = new BackgroundWorker();
        /// <summary>
        /// Full path to highlight again after each rescan; null when nothing is highlighted.
        /// </summary>
        private string m_sHilightedFile = null;
        /// <summary>
        /// Counts timer restarts since the last rescan; after 10, further events stop pushing the
        /// tick back, so a steady stream of changes cannot delay the rescan forever.
        /// </summary>
        private int m_nTimerRestarts = 0;

        public VTransferFolderControl()
        {
            InitializeComponent();

            this.IgnoreArchiveFolder = false;



            this.m_bwUpdateFileList.WorkerSupportsCancellation = true;
            this.m_bwUpdateFileList.WorkerReportsProgress = false;
            this.m_bwUpdateFileList.DoWork += m_bwUpdateFileList_DoWork;
            this.m_bwUpdateFileList.RunWorkerCompleted += m_bwUpdateFileList_RunWorkerCompleted;

            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Runs on the thread that started the worker, so it can touch the list control. A
        /// cancelled scan leaves the shown list as it was; a failed scan empties it.
        /// </summary>
        void m_bwUpdateFileList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    this.Files.ItemsSource = null;
                }
                else
                {
                    this.Files.ItemsSource = e.Result as ObservableCollection<VFileInfo>;
                    if (!string.IsNullOrWhiteSpace(m_sHilightedFile))
                    {
                        this.HilightFile(m_sHilightedFile, true);
                    }
                }
            }


            // Checked even after a cancel, so a request that came in during the scan is not lost.
            if (this.m_bFileListUpdatePending)
            {
                this.m_bFileListUpdatePending = false;
                this.m_bwUpdateFileList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread and reads RootPath and IgnoreArchiveFolder, so those should not
        /// change while a scan runs. A missing root gives an empty list rather than an error.
        /// </summary>
        void m_bwUpdateFileList_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            
                var list=new ObservableCollection<VFileInfo>();
                if (Directory.Exists(this.RootPath))
                {
                    AddDirectory(this.RootPath,this.RootPath, list,bw,e);
                }
                e.Result = list;
        }



        public string Title
        {
            get
            {
                return this.TitleBlock.Text;
            }
            set
            {
                this.TitleBlock.Text = value;
            }
        }

        public string RootPath { get; set; }
        public bool IgnoreArchiveFolder { get; set; }

        /// <summary>
        /// A non-blank message hides the list, path and buttons, dims the title and shows the
        /// warning panel; null or whitespace restores the normal view and stores an empty message.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return this.WarningMessageBlock.Text;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.MarkAll.Visibility = Visibility.Visible;
                    this.TitleBlock.Opacity = 1;

                    this.RootPathBlock.Visibility = Visibility.Visible;
                    this.ButtonDelete.Visibility = Visibility.Visible;
                    this.Files.Visibility = Visibility.Visible;
                    this.WarningGrid.Visibility = Visibility.Hidden;
                    this.WarningMessageBlock.Text = string.Empty;
                }
                else
                {
                    this.MarkAll.Visibility = Visibility.Hidden;
                    this.TitleBlock.Opacity = 0.5;
                    this.RootPathBlock.Visibility = Visibility.Hidden;
                    this.ButtonDelete.Visibility = Visibility.Hidden;
                    this.Files.Visibility = Visibility.Hidden;
                    this.WarningGrid.Visibility = Visibility.Visible;
                    this.WarningMessageBlock.Text = value;
                }
            }
        }

        /// <summary>
        /// p_sPath must not be null, since it is lowercased before any check. If the folder does
        /// not exist, only the properties and the path text are set: no watcher, no timer handler
        /// and no first scan.
        /// </summary>
        public void Init(string p_sPath, bool p_bIgnoreArchiveFolder = false)
        {
            this.RootPath = p_sPath;
            this.IgnoreArchiveFolder = p_bIgnoreArchiveFolder;

            string sRootPath = p_sPath;
            // Only the displayed path is rewritten; the watcher and scans use p_sPath. The prefix
            // is 11 characters, so the character after it becomes the drive letter:
            // "\\tsclient\c\Data" becomes "C:\Data".
            if (sRootPath.ToLower().StartsWith("\\\\tsclient\\"))
            {
                string sLetter = sRootPath.Substring(11, 1).ToUpper();
                sRootPath = sLetter + ":" + sRootPath.Substring(12);
            }
            this.RootPathBlock.Text = sRootPath;


            if (Directory.Exists(p_sPath))
            {
                this.m_Watcher = new FileSystemWatcher(p_sPath);
                m_Watcher.NotifyFilter = NotifyFilters.LastWrite
       | NotifyFilters.FileName | NotifyFilters.DirectoryName;
                m_Watcher.Filter = "*.*";
                m_Watcher.IncludeSubdirectories = true;

                // Add event handlers.
                m_Watcher.Changed += OnContentChanged;
                m_Watcher.Created += OnContentChanged;
                m_Watcher.Deleted += OnContentChanged;
                m_Watcher.Renamed += OnContentChanged;
                m_Watcher.Error += OnWatcherError;


                // Begin watching.
                m_Watcher.EnableRaisingEvents = true;

                this.m_Timer.Interval = new TimeSpan(0, 0, 1);
                this.m_Timer.Tick += new EventHandler(OnTimerTick);

                // First scan; after this, rescans are driven by watcher events and the delete
                // button.
                this.UpdateFileList();
            }
        }

        /// <summary>
        /// A watcher error, such as a buffer overflow, can mean events were lost, so a full rescan
        /// is queued.
        /// </summary>
        private void OnWatcherError(object sender, System.IO.ErrorEventArgs e)
        {
            this.TriggerUpdateFileList();
        }

        /// <summary>
        /// Never starts a second run on the busy worker; a call during a scan only sets the pending
        /// flag.
        /// </summary>
        private void UpdateFileList()
        {
            if (this.m_bwUpdateFileList.IsBusy)
            {
                this.m_bFileListUpdatePending = true;
            }
            else
            {
                this.m_bFileListUpdatePending = false;
                this.m_bwUpdateFileList.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Depth-first: each subdirectory's files are added before the files of the directory
        /// itself. Files within one directory are sorted by name, and subdirectories are taken in
        /// the order GetDirectories returns them.
        /// </summary>
        private void AddDirectory(string p_sPath, string p_sRootPath, ObservableCollection<VFileInfo> fileList, BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                foreach (var dir in Directory.GetDirectories(p_sPath))
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Only a direct child of the root named Archive, in any letter case, is
                    // skipped. For root "D:\Out", "D:\Out\Archive" is left out, but
                    // "D:\Out\Sub\Archive" is still scanned.
                    if (this.IgnoreArchiveFolder && p_sPath == p_sRootPath)
                    {
                        string sDir = dir.Substring(p_sRootPath.Length);
                        if (sDir.StartsWith("\\")) sDir = sDir.Substring(1);
                        if (sDir.Equals("Archive", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                    }

                    AddDirectory(dir, p_sRootPath,fileList, worker, e);
                }
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                DirectoryInfo di = new DirectoryInfo(p_sPath);

                var files = from file in di.EnumerateFiles()
                            orderby file.Name
                            select file;

                
                VFileInfo fileInfo;
                foreach (var file in files)
                {
                    // An entry that cannot be read is skipped so that the rest of the directory is
                    // still listed.
                    try
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        fileInfo = new VFileInfo(file, p_sRootPath);
                        fileList.Add(fileInfo);
                    }
                    catch (Exception)
                    {

                    }

                }



            }
            catch (Exception)
            {

            }
        }



        private void MarkAll_Checked(object sender, RoutedEventArgs e)
        {
            this.Files.SelectAll();
        }

        private void MarkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Files.SelectedItems.Clear();
        }


        /// <summary>
        /// The lock keeps timer ticks from rebuilding the list while the loop runs. An error box
        /// pumps the dispatcher, so a scan could still replace the list partway through: the loop
        /// walks a copy of the selection. A failed delete is reported, and the remaining files are
        /// still tried.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if( this.Files.SelectedItems.Count > 0 )
            {
                MessageBoxResult res = VMessageBox.Show(App.Lang.Translate("VTRANSFER_MSG_DELETE"), string.Empty, MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    this.m_bLockFileList = true;
                    try
                    {
                        foreach (VFileInfo item in this.Files.SelectedItems.Cast<VFileInfo>().ToList())
                        {
                            try
                            {
                                File.Delete(item.FullName);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing
                    }

                    // Reached even when the loop throws, so the lock cannot stay set and block
                    // later rescans.
                    this.m_bLockFileList = false;
                    // Rescans right away instead of waiting for the watcher events the deletes
                    // cause.
                    this.UpdateFileList();
                }
            }
        }

        /// <summary>
        /// Keeps the three-state mark-all box in step with the selection: unchecked for none,
        /// checked for all, indeterminate for some. Delete is enabled whenever anything is
        /// selected.
        /// </summary>
        private void Files_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Files.SelectedItems.Count == 0)
            {
                this.MarkAll.IsChecked = false;
                this.ButtonDelete.IsEnabled = false;
            }
            else if ( this.Files.SelectedItems.Count == this.Files.Items.Count)
            {
                this.MarkAll.IsChecked = true;
                this.ButtonDelete.IsEnabled = true;
            }
            else
            {
                this.MarkAll.IsChecked = null;
                this.ButtonDelete.IsEnabled = true;
            }
        }

        private void OnContentChanged(Object source, FileSystemEventArgs e)
        {
            this.TriggerUpdateFileList();
        }

        /// <summary>
        /// Called on the watcher's threads, so the lock serialises the counter and the timer
        /// restart.
        /// </summary>
        private void TriggerUpdateFileList()
        {
            lock (this.m_Timer)
            {
                if (this.m_nTimerRestarts < 10)
                {
                    this.m_nTimerRestarts++;

                    this.m_Timer.Stop();
                    this.m_Timer.Start();
                }
            }
        }

        /// <summary>
        /// While a delete holds the lock, the tick restarts the timer without resetting the
        /// counter. Otherwise it stops the timer, resets the counter and asks for a rescan.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                if (this.m_bLockFileList)
                {
                    this.m_Timer.Stop();
                    this.m_Timer.Start();
                }
                else
                {
                    this.m_Timer.Stop();
                    this.m_nTimerRestarts = 0;
                    this.UpdateFileList();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Matches FullName without regard to case and changes only the first match. The stored
        /// name is cleared first and set again only when highlighting, so an unhighlighted file is
        /// not highlighted again after the next rescan.
        /// </summary>
        public void HilightFile(string p_sFilename, bool p_bHilight)
        {
            this.m_sHilightedFile = null;
            if (!string.IsNullOrWhiteSpace(p_sFilename))
            {
                if (p_bHilight)
                {
                    this.m_sHilightedFile = p_sFilename;
                }

                if (this.Files.ItemsSource != null)
                {
                    foreach (VFileInfo fileinfo in this.Files.ItemsSource)
                    {
                        if (p_sFilename.Equals(fileinfo.FullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fileinfo.Hilighted = p_bHilight;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry from the shown list only; the file on disk is untouched, and the next
        /// rescan adds it back if it still exists. The stored highlight is cleared in every case.
        /// </summary>
        public void RemoveFile(string p_sFilename)
        {
            this.m_sHilightedFile = null;
            if (!string.IsNullOrWhiteSpace(p_sFilename))
            {
                if (this.Files.ItemsSource != null)
                {
                    VFileInfo itemToRemove = null;
                    foreach (VFileInfo fileinfo in this.Files.ItemsSource)
                    {
                        if (p_sFilename.Equals(fileinfo.FullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            itemToRemove = fileinfo;
                            break;
                        }
                    }

                    // A list left empty by a failed scan is null, and only an ObservableCollection
                    // can be changed in place.
                    if ( itemToRemove != null && this.Files.ItemsSource is ObservableCollection<VFileInfo> )
                    {
                        (this.Files.ItemsSource as ObservableCollection<VFileInfo>).Remove(itemToRemove);
                    }
                }
            }
        }
    }



}
