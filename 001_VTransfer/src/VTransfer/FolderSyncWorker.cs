using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

namespace VTransfer
{
    /// <summary>
    /// Moves a folder tree from Source to Destination on a BackgroundWorker, reporting each file
    /// and logging the result of each transfer.
    /// </summary>
    class FolderSyncWorker
    {
        #region Properties
        private string m_sSource;
        private string m_sDestination;

        private string m_ActionText;
        public string ActionText 
        {
            get { return m_ActionText; }
            set { m_ActionText = value; }
        }

        public string Source
        {
            get { return m_sSource; }
            set { m_sSource = value; }
        }

        public string Destination
        {
            get { return m_sDestination; }
            set { m_sDestination = value; }
        }

        public BackgroundWorker Worker { get; set; }

        #endregion

        public void Run()
        {
            // Source and Destination must be set beforehand, and Worker must be set too, because
            // progress is reported through it.
            MoveFolder(m_sSource, m_sDestination);
        }


        // **********************************************************************
        // Moves the folder and its conents to the target destination
        // Then deletes the source
        private void MoveFolder(string sSource, string sDest)
        {
            //create the destination folder if it does not exits
            if (!Directory.Exists(sDest))
            {
                // A failure here is ignored; any file that cannot be written later fails on its
                // own and is reported.
                try
                {
                    Directory.CreateDirectory(sDest);
                }
                catch (Exception)
                {
                }
            }

            // enumerate the source folder's subdirectories
            string[] sSourceDirList = Directory.GetDirectories(sSource);
            // Subfolders are handled before the files in this folder, so that deep trees empty
            // from the bottom up.
            foreach (string sSrcDir in sSourceDirList)
            {
                // A failing subfolder is skipped so that the rest of the tree still moves.
                try
                {
                    //move stuff in the current directory to the destination location
                    MoveFolder(sSrcDir, Path.Combine(sDest, Path.GetFileName(sSrcDir)));

                    //if the directory is now empty, remove it
                    if (Directory.EnumerateFileSystemEntries(sSrcDir).FirstOrDefault() == null)
                    {
                        // Only empty folders are removed; folders that still hold files after a
                        // failure are kept.
                        Directory.Delete(sSrcDir);
                    }
                }
                catch (Exception)
                {
                }
            }

            // move the files in the current directory
            string[] sSourceFileList = Directory.GetFiles(sSource);

            foreach (string sSourceFile in sSourceFileList)
            {
                // Stays false unless the copy, delete and log all succeed; a false value reports
                // -1 for the file at the end.
                bool bCleanup = false;
                try
                {
                    //post the action update - well,..ok , the updated  path ;-)
                    Worker.ReportProgress(0, sSourceFile);

                    //the same name in the destination folder
                    string sDestFilePath = Path.Combine(sDest, Path.GetFileName(sSourceFile));
                 
                    //made this true by default, only set to false if not overwriting a file
                    bool bWriteFile = true;

                    //check if the file exists
                    if (File.Exists(sDestFilePath))
                    {
                        //ok, it exists..lets check some attributes..if they differ, 
                        //the file is written under a new numbered name
                        FileInfo SourceFileInfo = new FileInfo(sSourceFile);
                        // A file with the same length and last write time counts as the same file,
                        // so it is not copied again but the source is still deleted.
                        FileInfo DestFileInfo = new FileInfo(sDestFilePath);

                        //  now, lets try to compare attributes..   checking the length & timestamp 

                        //compare the lengths
                        if ((SourceFileInfo.Length == DestFileInfo.Length)
                             && (SourceFileInfo.LastWriteTime == DestFileInfo.LastWriteTime))
                        {
                            bWriteFile = false;
                        }
                        // Thses are the sameish...no need to overwrite..just delete this one
                        else
                        {
                            string ext = DestFileInfo.Extension;
                            string nameWithNoExtension = DestFileInfo.FullName;
                            // Strips the extension, so "C:\d\a (2).txt" becomes "C:\d\a (2)".
                            nameWithNoExtension = nameWithNoExtension.Substring(0, nameWithNoExtension.Length - ext.Length);
                            uint count = 2;

                            // Finds a trailing "(n)" already on the name, so a copy of a copy is
                            // numbered on from it and does not get two numbers.
                            Match m = Regex.Match(nameWithNoExtension, @".*\((\d+)\)$");

                            if (m.Success && m.Groups.Count > 0)
                            {
                                string countText = m.Groups[1].Value;

                                // For "a (2)" the count becomes 3 and the name is cut back to "a
                                // ", so the next name tried is "a (3).txt".
                                if (uint.TryParse(countText, out count))
                                {
                                    count++;
                                    
                                    //remove the now redundant ending count/subscript
                                    nameWithNoExtension = nameWithNoExtension.Substring(0, nameWithNoExtension.Length - (countText.Length + 2));
                                }
                                else
                                {
                                    // A number too big for uint falls back to 2 and the "(n)" text
                                    // is kept in the name.
                                    count = 2;
                                }
                            }

                            // Keeps one space before the number, so "a" gives "a (2)".
                            if (!nameWithNoExtension.EndsWith(" "))
                            {
                                nameWithNoExtension += " ";
                            }

                            sDestFilePath = String.Format("{0}({1}){2}", nameWithNoExtension, count, ext);

                            // test if the file name does not already exist, if it does, create a
                            // new name by adding a number to the end of the file name
                            while (File.Exists(sDestFilePath))
                            {
                                count++;
                                // Tries each next number until it finds a free name, so no
                                // existing file is overwritten.
                                sDestFilePath = String.Format("{0}({1}){2}", nameWithNoExtension, count, ext);
                            }
                        }
                    }

                    try
                    {
                        if (bWriteFile)
                        {
                            if (this.ActionText == "upload")
                            {
                                // The lock is taken on a string literal, which the runtime
                                // interns, so every worker using this same literal shares the one
                                // lock.
                                lock ("DestFolderLock")
                                {
                                    // The destination folder is checked and created again inside
                                    // the lock, since creating it at the start may have failed.
                                    if (!Directory.Exists(sDest))
                                    {
                                        Directory.CreateDirectory(sDest);
                                    }

                                    // The overwrite flag only matters when the name is unchanged;
                                    // a numbered name was already checked to be free.
                                    File.Copy(sSourceFile, sDestFilePath, true);
                                }
                            }
                            else
                            {
                                File.Copy(sSourceFile, sDestFilePath, true);
                            }
                        }

                        //make sure we can delete
                        File.SetAttributes(sSourceFile, File.GetAttributes(sSourceFile) & ~FileAttributes.ReadOnly);
                        // The source is deleted even when the copy was skipped because the
                        // destination matched.
                        File.Delete(sSourceFile);
                        
                        VCOMPLOGLib.VTransferLog logger = new VCOMPLOGLib.VTransferLog();
                        logger.AddEntry(sSourceFile, ActionText, App.FormatLanguage("VTRANSFER_MSG_FILE_TRANSFER_SUCCESS", GetDirection()));
   
                        // Set only after the log entry is written, so a failure in logging also
                        // reports -1 for the file.
                        bCleanup = true;

                        //post the action update - well,..ok , the updated  path ;-)
                        Worker.ReportProgress(100, sSourceFile);
                    }
                    catch (Exception er)
                    {
                        // Logged under the action "error" together with the exception message; the
                        // source file is left in place.
                        VCOMPLOGLib.VTransferLog logger = new VCOMPLOGLib.VTransferLog();
                        logger.AddEntry(sSourceFile, "error",App.FormatLanguage("VTRANSFER_MSG_FILE_TRANSFER_ERROR",GetDirection(),er.Message));
                    }
                }
                catch (Exception)
                {
                }
                // A progress value of -1 marks a failed file for the listener.
                if (bCleanup == false)
                {
                    Worker.ReportProgress(-1, sSourceFile);
                }
            }
        }


        private string GetDirection()
        {
            // The language key is built from ActionText in upper case, so ActionText must be set
            // before any file is moved.
            string sKey = "VTRANSFER_ACTION_" + m_ActionText.ToUpper();
            return App.Lang.Translate(sKey);
        }

    }
}
