using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;
using System.ComponentModel;

namespace VTransfer
{
    /// <summary>
    /// Wraps a FileInfo for list display, exposing name, path relative to a root, formatted size,
    /// creation date, a cached 16x16 shell icon and a bold highlight flag that raises change
    /// notifications.
    /// </summary>
    internal class VFileInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed buffer length for szDisplayName in SHFILEINFO; it must match the native struct
        /// size or the marshalled layout shifts.
        /// </summary>
        public const int MAX_PATH = 260;
        #region API

        #region Enumerations

        [Flags]
        public enum FILE_ATTRIBUTE : int
        {
            READONLY = 0x00000001,
            HIDDEN = 0x00000002,
            SYSTEM = 0x00000004,
            DIRECTORY = 0x00000010,
            ARCHIVE = 0x00000020,
            DEVICE = 0x00000040,
            NORMAL = 0x00000080,
            TEMPORARY = 0x00000100,
            SPARSE_FILE = 0x00000200,
            REPARSE_POINT = 0x00000400,
            COMPRESSED = 0x00000800,
            OFFLINE = 0x00001000,
            NOT_CONTENT_INDEXED = 0x00002000,
            ENCRYPTED = 0x00004000,
        }
        [Flags]
        public enum SFGAO : uint
        {
            BROWSABLE = 0x08000000,
            /// <summary>
            /// The specified items can be copied.
            /// </summary>
            CANCOPY = 0x00000001,
            /// <summary>
            /// The specified items can be deleted.
            /// </summary>
            CANDELETE = 0x00000020,
            /// <summary>
            /// The specified items can be linked.
            /// </summary>
            CANLINK = 0x00000004,
            /// <summary>
            /// The specified items can be moniker.
            /// </summary>
            CANMONIKER = 0x00400000,
            /// <summary>
            /// The specified items can be moved.
            /// </summary>
            CANMOVE = 0x00000002,
            /// <summary>
            /// The specified items can be renamed.
            /// </summary>
            CANRENAME = 0x00000010,
            /// <summary>
            /// Not supported.
            /// </summary>
            CAPABILITYMASK = 0x00000177,
            /// <summary>
            /// The specified items are compressed.
            /// </summary>
            COMPRESSED = 0x04000000,
            /// <summary>
            /// Not supported.
            /// </summary>
            CONTENTSMASK = 0x80000000,
            DISPLAYATTRMASK = 0x000FC000,
            /// <summary>
            /// The items are drop target.
            /// </summary>
            DROPTARGET = 0x00000100,
            /// <summary>
            /// The specified items are encrypted.
            /// </summary>
            ENCRYPTED = 0x00002000,
            /// <summary>
            /// At least one of the specified items is a file system (folder or file) that is an ancestor of other items.
            /// </summary>
            FILESYSANCESTOR = 0x10000000,
            /// <summary>
            /// At least one of the specified items is part of the file system.
            /// </summary>
            FILESYSTEM = 0x40000000,
            /// <summary>
            /// All the specified items are folders.
            /// </summary>
            FOLDER = 0x20000000,
            /// <summary>
            /// The specified items are ghosted.
            /// </summary>
            GHOSTED = 0x00008000,
            /// <summary>
            /// The specified items have property sheet handlers.
            /// </summary>
            HASPROPSHEET = 0x00000040,
            HASSTORAGE = 0x00400000,
            /// <summary>
            /// At least one of the specified items has sub items.
            /// </summary>
            HASSUBFOLDER = 0x80000000,
            /// <summary>
            /// The specified items are hidden.
            /// </summary>
            HIDDEN = 0x00080000,
            /// <summary>
            /// The specified items are deemed slow to obtain.
            /// </summary>
            ISSLOW = 0x00004000,
            /// <summary>
            /// The specified items are shortcuts.
            /// </summary>
            LINK = 0x00010000,
            /// <summary>
            /// The specified items have new contents.
            /// </summary>
            NEWCONTENT = 0x00200000,
            /// <summary>
            /// The specified items are not automatically enumerated when displayed in the Windows Shell.
            /// </summary>
            NONENUMERATED = 0x00100000,
            /// <summary>
            /// The specified items are read-only.
            /// </summary>
            READONLY = 0x00040000,
            /// <summary>
            /// The specified items are on removable media.
            /// </summary>
            REMOVABLE = 0x02000000,
            /// <summary>
            /// The specified items are any form of shared resource.
            /// </summary>
            SHARE = 0x00020000,
            /// <summary>
            /// The specified items can be storaged.
            /// </summary>
            STORAGE = 0x00000008,
            /// <summary>
            /// At least one of the specified items is a storage(stream or file storage) that is an ancestor of other items.
            /// </summary>
            STORAGEANCESTOR = 0x00800000,
            /// <summary>
            /// Not supported.
            /// </summary>
            STORAGECAPMASK = 0x70C50008,
            /// <summary>
            /// The specified items are streams.
            /// </summary>
            STREAM = 0x00400000,
            VALIDATE = 0x01000000
        }
        /// <summary>
        /// Field order and the fixed string sizes (MAX_PATH and 80) must match the native struct,
        /// because cbFileInfo is computed from this layout and passed to SHGetFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public SFGAO dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [Flags]
        public enum ILD : uint
        {
            NORMAL = 0x00000000,
            TRANSPARENT = 0x00000001,
            MASK = 0x00000010,
            BLEND25 = 0x00000002,
            BLEND50 = 0x00000004
        }

        [Flags]
        public enum SHGFI : uint
        {
            /// <summary>get icon</summary>
            ICON = 0x000000100,
            /// <summary>get display name</summary>
            DISPLAYNAME = 0x000000200,
            /// <summary>get type name</summary>
            TYPENAME = 0x000000400,
            /// <summary>get attributes</summary>
            ATTRIBUTES = 0x000000800,
            /// <summary>get icon location</summary>
            ICONLOCATION = 0x000001000,
            /// <summary>return exe type</summary>
            EXETYPE = 0x000002000,
            /// <summary>get system icon index</summary>
            SYSICONINDEX = 0x000004000,
            /// <summary>put a link overlay on icon</summary>
            LINKOVERLAY = 0x000008000,
            /// <summary>show icon in selected state</summary>
            SELECTED = 0x000010000,
            /// <summary>get only specified attributes</summary>
            ATTR_SPECIFIED = 0x000020000,
            /// <summary>get large icon</summary>
            LARGEICON = 0x000000000,
            /// <summary>get small icon</summary>
            SMALLICON = 0x000000001,
            /// <summary>get open icon</summary>
            OPENICON = 0x000000002,
            /// <summary>get shell size icon</summary>
            SHELLICONSIZE = 0x000000004,
            /// <summary>pszPath is a pidl</summary>
            PIDL = 0x000000008,
            /// <summary>use passed dwFileAttribute</summary>
            USEFILEATTRIBUTES = 0x000000010,
            /// <summary>apply the appropriate overlays</summary>
            ADDOVERLAYS = 0x000000020,
            /// <summary>Get the index of the overlay in the upper 8 bits of the iIcon</summary>
            OVERLAYINDEX = 0x000000040
        }

        #endregion

        #region Functions

        /// <summary>
        /// Computed once from the struct layout and passed as the buffer size to SHGetFileInfo.
        /// </summary>
        public static int cbFileInfo = Marshal.SizeOf(typeof(SHFILEINFO));
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern long StrFormatKBSize(
            long qdw, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder pszBuf, int cchBuf);

         [DllImport("Shell32.dll")]
        static extern IntPtr ExtractAssociatedIcon(IntPtr hInst, 
                                                   StringBuilder lpIconPath, out ushort lpiIcon);

         [DllImport("User32.dll")]
         static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            FILE_ATTRIBUTE dwFileAttributes,
            ref SHFILEINFO sfi,
            int cbFileInfo,
            SHGFI uFlags);

        [DllImport("comctl32",
            ExactSpelling = true,
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        extern public static IntPtr ImageList_GetIcon(
            IntPtr himl,
            int index,
            ILD flags);
        #endregion

        #endregion

        // ******************************************************************
        private FileInfo m_FileInfo;
        private ImageSource m_Icon;
        private string m_sRootPath = string.Empty;
        private bool m_bHilighted;  // used to indicate a textfield hightlight match

        // ******************************************************************
        public VFileInfo(FileInfo p_FileInfo, string p_sRootPath)
        {
            m_FileInfo = p_FileInfo;
            m_sRootPath = p_sRootPath;
            m_bHilighted = false;
        }

        // ******************************************************************
        public string FileName
        {
            get
            {
                return m_FileInfo.Name;
            }
        }

        // ******************************************************************
        public string FullName
        {
            get
            {
                return m_FileInfo.FullName;
            }
        }

        // ******************************************************************
        public string Path
        {
            get
            {
                // The match ignores case, so a root of "C:\Data" matches "c:\data\sub" and the
                // result is "\sub".
                if (m_FileInfo.DirectoryName.StartsWith(m_sRootPath,StringComparison.InvariantCultureIgnoreCase))
                {
                    // The remainder keeps its leading separator, so a directory under the root
                    // comes back as "\sub" and not "sub".
                    string sTemp = m_FileInfo.DirectoryName.Substring(m_sRootPath.Length);

                    // A file directly in the root leaves an empty remainder, so it is shown as
                    // "\".
                    if (String.IsNullOrWhiteSpace(sTemp))
                    {
                        sTemp = "\\";
                    }
                    return sTemp;
                }

                // Directories outside the root are shown as their full path.
                return m_FileInfo.DirectoryName;
            }
        }

        // ******************************************************************
        public static string BytesToString(long byteCount)
        {
            // A buffer of 32 characters holds the formatted size text; the capacity is passed as
            // the character count.
            StringBuilder sb = new StringBuilder(32);
            // The shell formats the size in KB with its own grouping and units, so the result
            // depends on the system locale.
            StrFormatKBSize(byteCount, sb, sb.Capacity);
            return sb.ToString();
        }

        // ******************************************************************
        public string Size
        {
            get
            {
                return BytesToString(m_FileInfo.Length);
            }
        }

        // ******************************************************************
        public string Date
        {
            get
            {
                return m_FileInfo.CreationTime.ToString();
            }
        }

        // ******************************************************************
        public ImageSource Icon
        {
            get
            {
                // The icon is built once and cached; a missing file gives null and is checked
                // again on the next read.
                if (m_Icon == null && System.IO.File.Exists(m_FileInfo.FullName))
                {
                    IntPtr hImgSmall;    //the handle to the system image list


                    // USEFILEATTRIBUTES with NORMAL makes the shell pick the icon from the file
                    // type and not read the file, so all files of one extension share an icon.
                    SHGFI uFlags = SHGFI.SMALLICON | SHGFI.SYSICONINDEX | SHGFI.USEFILEATTRIBUTES;
                    SHFILEINFO shinfo = new SHFILEINFO();
                    //Use this to get the small Icon
                    hImgSmall = SHGetFileInfo(m_FileInfo.FullName,
                                FILE_ATTRIBUTE.NORMAL,
                                ref shinfo,
                                cbFileInfo,
                                uFlags);

                    IntPtr retIcon;
                    // The shell only fills hIcon when ICON is requested, so with these flags this
                    // is normally zero and the icon comes from the image list index instead.
                    if (shinfo.hIcon != IntPtr.Zero)
                        retIcon = shinfo.hIcon;    // use this icon if retrieved
                    else
                        //otherwise take the icon from the shell's image list
                        retIcon = ImageList_GetIcon(
                                              //handle of the return value
                                              hImgSmall,
                                              //index of the icon
                            shinfo.iIcon,
                          //specifies whether to draw the icon transparently
                            ILD.NORMAL);

                    // Icon.FromHandle does not take ownership of the handle, so disposing it
                    // leaves the handle valid, and it is released below.
                    using (Icon icon = System.Drawing.Icon.FromHandle(retIcon))
                    {
                        // Empty source rect takes the whole icon, and the bitmap is scaled to
                        // 16x16 to match the small image list size.
                        m_Icon = Imaging.CreateBitmapSourceFromHIcon(
                            icon.Handle,
                            Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(16, 16)
                        );
                    }
                    // Releases the handle after the bitmap copy has been made, whichever path
                    // produced it.
                    DestroyIcon(retIcon);
                    
                }
                return m_Icon;
            }
        }

        // ******************************************************************
        // used to indicate a textfield hightlight match
        public bool Hilighted
        {
            get
            {
                return m_bHilighted;
            }
            set
            {
                // Notifies only on a real change, for Hilighted, which the folder list's style
                // reads, and for the derived FontWeight.
                if (m_bHilighted != value)
                {
                    m_bHilighted = value;
                    NotifyPropertyChanged("Hilighted");
                    NotifyPropertyChanged("FontWeight");
                }
            }
        }

        // ******************************************************************
        // used to indicate a textfield hightlight match
        public FontWeight FontWeight
        {
            get
            {
                // Highlighted rows show in bold, all others in normal weight.
                if (Hilighted)
                {
                    return FontWeights.Bold;
                }
                return FontWeights.Normal;
            }
        }

        // implements the INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
