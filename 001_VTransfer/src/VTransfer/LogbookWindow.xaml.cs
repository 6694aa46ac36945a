/*
 * Shows the transfer logbook in a list. When the window loads, it creates the log component, reads
 * its UserEntries recordset, and FillLog copies each row into a VLogEntry item. The checkboxes and
 * the search box call UpdateLog, which builds a filter string and refills the list. VLogEntry
 * works out its display values from the copied fields: the file name, the folder relative to a
 * matching folder control in the main window, an icon, and a style chosen by status.
 */
using System;
using ADOR;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace VTransfer
{
    /// <summary>
    /// Copies the fields of one recordset row when constructed, so it stays usable after the
    /// recordset is closed. Path and Icon are computed on first read and then cached.
    /// </summary>
    class VLogEntry
    {
        /// <summary>
        /// This field never becomes null because the constructor falls back to an empty string, so
        /// FileName and Path call string methods on it without checks.
        /// </summary>
        private string m_sFilePath = string.Empty;
        /// <summary>
        /// A null value means the short path has not been computed yet.
        /// </summary>
        private string m_sShortPath;
        /// <summary>
        /// Stays null when logdate is missing or is not a date, and Date then returns an empty
        /// string.
        /// </summary>
        private DateTime? m_dtTimestamp = null;
        private ImageSource m_Icon;


        /// <summary>
        /// If a column name appears more than once, the last one read wins, because each match
        /// overwrites the earlier value.
        /// </summary>
        public VLogEntry(Fields p_Fields)
        {
            // Columns are matched by name, not position, and unknown columns are ignored. A value
            // of another type, or DBNull, becomes null through the "as" cast; a file path becomes
            // empty instead.
            for (int ii = 0; ii < p_Fields.Count; ++ii)
            {
                // An int index selects the field by its zero-based position.
                var f = p_Fields[ii];
                string n = f.Name;
                var v = f.Value;
                if (n == "filepath")
                    m_sFilePath = v as string ?? string.Empty;
                if (n == "logdate")
                    m_dtTimestamp = v as DateTime?;
                if (n == "status")
                    Status = v as string;
                if (n == "message")
                    Message = v as string;
                if (n == "metadata")
                    MetaData = v as string;
            }
        }

        public string FileName
        {
            get 
            {
                // For example, "C:\a\b.txt" gives "b.txt". A path with no backslash is returned
                // whole, and a path ending in a backslash gives an empty name.
                var index = m_sFilePath.LastIndexOf('\\');
                if (index >= 0)
                {
                    return m_sFilePath.Substring(index + 1);
                }

                return m_sFilePath;
            }
        }

        public string FullName
        {
            get { return m_sFilePath; }
        }

        public string Path
        {
  	        // Requires the application's main window to be a MainWindow. The result is cached,
  	        // including when no folder control matched, in which case the full directory is kept.
  	        get 
	        { 
                if (m_sShortPath == null)
                {
                    var index = m_sFilePath.LastIndexOf('\\');
                    if (index >= 0)
                    {
                        m_sShortPath = m_sFilePath.Substring(0, index);
                        var gridfolder = ((MainWindow)VTransfer.App.Current.MainWindow).MainGrid;
                        foreach (var child in gridfolder.Children)
                        {
                            if (child is VTransferFolderControl)
                            {
                                // The trailing backslash is trimmed so that roots written as
                                // "C:\Root\" and "C:\Root" are compared the same way.
                                string sRoot = (child as VTransferFolderControl).RootPath.TrimEnd('\\');
                                // The comparison ignores case and takes whole folder names, and the
                                // first control whose root matches wins, so the order of the grid's
                                // children matters.
                                if ((m_sShortPath + "\\").StartsWith(sRoot + "\\", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // For example, with root "C:\Root" and directory
                                    // "C:\Root\sub", this leaves "\sub".
                                    m_sShortPath = m_sShortPath.Substring(sRoot.Length);
                                    break;
                                }
                            }
                        }

                        // A file that sits directly in the root leaves an empty string, so "\" is
                        // shown instead.
                        if (string.IsNullOrWhiteSpace(m_sShortPath))
                            m_sShortPath = @"\";
                    }
                    else
                        m_sShortPath = string.Empty;
                }


                return m_sShortPath;
            }
        }

        public string Date
        {
            get
            {
                // The nullable's ToString formats the date with the current culture.
                if (m_dtTimestamp.HasValue)
                    return m_dtTimestamp.ToString();
                
                return string.Empty;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // A missing file leaves m_Icon null, so the existence check runs again on every
                // read.
                if (m_Icon == null)
                {
                    if (System.IO.File.Exists(m_sFilePath))
                    {
                        // The GDI icon is disposed only after the WPF bitmap has been created from
                        // its handle.
                        using (var drawicon = System.Drawing.Icon.ExtractAssociatedIcon(m_sFilePath))
                        {
                            m_Icon = Imaging.CreateBitmapSourceFromHIcon(drawicon.Handle,
                                            Int32Rect.Empty,
                                            BitmapSizeOptions.FromEmptyOptions());
                        }
                    }
                }

                return m_Icon;
            }
        }

        public string Status { get; private set; }
        public string Message { get; private set; }
        public string MetaData { get; private set; }

        /// <summary>
        /// Maps the status to a resource style, ignoring case. A null status or any status other
        /// than the four known ones gets no style.
        /// </summary>
        public Style StatusStyle
        {
            get
            {
                if (Status == null)
                    return null;

                if (Status.Equals("upload", StringComparison.InvariantCultureIgnoreCase))
                    return App.Current.Resources["UploadContent"] as Style;

                if (Status.Equals("download", StringComparison.InvariantCultureIgnoreCase))
                    return App.Current.Resources["DownloadContent"] as Style;

                if (Status.Equals("import", StringComparison.InvariantCultureIgnoreCase))
                    return App.Current.Resources["ImportedContent"] as Style;
                
                if (Status.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                    return App.Current.Resources["FailedContent"] as Style;

                return null;
            }
        }

        /// <summary>
        /// The raw status text is shown only when no style matched, so unknown statuses stay
        /// visible as text.
        /// </summary>
        public System.Windows.Visibility StatusTextVisibility
        {
            get
            {
                return StatusStyle != null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Interaction logic for LogbookWindow.xaml
    /// </summary>
    public partial class LogbookWindow : Window
    {
        public LogbookWindow()
        {
            InitializeComponent();

            Loaded += LogbookWindow_Loaded;
        }

        /// <summary>
        /// A new log component is created for this read. Any failure, including creating the
        /// component, is reported in a message box and the list is left unfilled.
        /// </summary>
        private void LogbookWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                var objLog = new VCOMPLOGLib.VTransferLog();
                Recordset recordsetAll = objLog.UserEntries;
                FillLog(ref recordsetAll);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return;
        }

        /// <summary>
        /// Clears the list first, so a null recordset leaves it empty. The recordset is closed
        /// after it is read.
        /// </summary>
        private void FillLog(ref Recordset rsResult)
        {
            Log.Items.Clear();

            if(rsResult != null)
            {
                try
                {
                    // Errors from moving through the recordset are caught by the outer handler and
                    // ignored. ADO raises one, for example, when MoveFirst is called on an empty
                    // recordset.
                    rsResult.MoveFirst();

                    while(!rsResult.EOF) 
                    {
                        try
                        {
                            Fields rsFields = rsResult.Fields;
                            VLogEntry logItem = new VLogEntry(rsFields); 
                            Log.Items.Add(logItem);
                        }
                        catch (System.Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }

                        // MoveNext sits outside the inner try, so a row that fails to convert is
                        // reported and skipped instead of stopping the loop.
                        rsResult.MoveNext();
                    }
                }
                catch (System.Exception)
                {

                }

                // This is reached after a navigation error too, since that error is swallowed
                // above.
                rsResult.Close();
            }
        }

        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            UpdateLog();
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLog();
        }

        /// <summary>
        /// With no search text and all four boxes checked, the unfiltered entries are loaded.
        /// Otherwise a filter is built. For example, with only upload and error checked and the
        /// search "a'b", the filter is "(status = 'upload' or status = 'error') and (filepath like
        /// ... 'a''b' ...)". With nothing checked and no search, the filter is empty and the list
        /// is cleared.
        /// </summary>
        private void UpdateLog()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tbSearch.Text) &&
                    (cbUpload.IsChecked == true) &&
                    (cbDownload.IsChecked == true) &&
                    (cbImport.IsChecked == true) &&
                    (cbError.IsChecked == true))
                {
                    var objLog = new VCOMPLOGLib.VTransferLog();
                    Recordset recordsetAll = objLog.UserEntries;
                    FillLog(ref recordsetAll);
        
                }
                else
                {
                    var objLog = new VCOMPLOGLib.VTransferLog();
                    var sb = new StringBuilder();

                    if (cbUpload.IsChecked == true)
                    {
                        // The first checked status opens the parenthesis and later ones are joined
                        // with "or", so the statuses form one group.
                        if (sb.Length > 0)
                            sb.Append(" or ");
                        else
                            sb.Append("(");
                        sb.Append("status = 'upload'");

                    }

                    if (cbDownload.IsChecked == true)
                    {
                        if (sb.Length > 0)
                            sb.Append(" or ");
                        else
                            sb.Append("(");
                        sb.Append("status = 'download'");
                    }

                    if (cbImport.IsChecked == true)
                    {
                        if (sb.Length > 0)
                            sb.Append(" or ");
                        else
                            sb.Append("(");
                        sb.Append("status = 'import'");
                    }

                    if (cbError.IsChecked == true)
                    {
                        if (sb.Length > 0)
                            sb.Append(" or ");
                        else
                            sb.Append("(");
                        sb.Append("status = 'error'");
                    }

                    // The group is closed only if at least one status was added.
                    if (sb.Length > 0)
                        sb.Append(")");

                    if (!string.IsNullOrWhiteSpace(tbSearch.Text))
                    {
                        if (sb.Length > 0)
                            sb.Append(" and ");
                        // The text is trimmed and its single quotes are doubled so it stays inside
                        // the quoted literal. The file path only matches after the fixed folder
                        // pattern, while message and metadata match the text anywhere.
                        sb.AppendFormat(@"(filepath like '%webstudio\%box\%{0}%' or message like '%{0}%' or metadata like '%{0}%')", tbSearch.Text.Trim().Replace("'", "''"));
                    }


                    string strFilter = sb.ToString();
                    Recordset recordsetFiltered = null;
                    if (!string.IsNullOrWhiteSpace(strFilter))
                        recordsetFiltered = objLog.UserEntries[strFilter];

                    // A null recordset, left when the filter was empty, makes FillLog clear the
                    // list.
                    FillLog(ref recordsetFiltered);
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return;
        }
    }
}
