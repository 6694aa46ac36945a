/*
 * Walks an inbox folder tree, loads each file as a DICOM data set and sends it to a configured
 * destination with C-STORE, deleting the file once the store succeeds. Run imports first and then
 * deletes old files, so files found unimportable in this pass can be cleaned up in the same call.
 * Two dictionaries, kept in memory across Run calls, remember per path the files that could not be
 * parsed and the files whose send failed. Parse failures are skipped until the file's write time
 * changes. Send failures are retried after a delay that grows with the retry count. Each outcome
 * is written to the transfer log with a short patient and study summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using VCOMPDICOMLib;
using VCOMPLOGLib;

namespace VTransfer
{
    internal class ImportDeleteWorker
    {
        /// <summary>
        /// Root folder scanned by Run; the recursion goes through every subfolder below it.
        /// </summary>
        private string m_sPath;
        /// <summary>
        /// Created on the first file that needs it and then reused for every later file and every
        /// send.
        /// </summary>
        private VDicomApp m_DicomApp = null;
        /// <summary>
        /// Retry state for a file whose send failed: the write time seen at the first failure, the
        /// earliest time of the next attempt and how many attempts have failed.
        /// </summary>
        private class FailedImportProperties
        {
            public DateTime FileDate;
            public DateTime NextRetryDate;
            public int RetryCount;
        }

        /// <summary>
        /// Full path mapped to the write time the file had when it failed to parse; such a file is
        /// skipped until its write time differs.
        /// </summary>
        Dictionary<string, DateTime> m_UnImportableFiles = new Dictionary<string, DateTime>();
        /// <summary>
        /// Full path mapped to its retry state; entries are updated on each failure and never
        /// removed.
        /// </summary>
        Dictionary<string, FailedImportProperties> m_FailedImportFiles = new Dictionary<string, FailedImportProperties>();

        public string Path
        {
            get { return m_sPath; }
            set { m_sPath = value; }
        }

        public void Run()
        {
            ImportDicomFiles(m_sPath);
            DeleteOldestFiles(m_sPath);
        }

        /// <summary>
        /// Depth first: each subfolder is imported and, if left empty, removed before this folder's
        /// own files are handled; an error in one subfolder is swallowed so the rest still get
        /// scanned.
        /// </summary>
        private void ImportDicomFiles(string sPath)
        {
            if (Directory.Exists(sPath))
            {
                // Scan the subfolders
                string[] Folders = Directory.GetDirectories(sPath);
                foreach (string sFolder in Folders)
                {
                    try
                    {
                        ImportDicomFiles(sFolder);
                        // A cheap first check outside the lock; it is repeated under the lock
                        // because another thread may drop a file into the folder in between.
                        if (Directory.EnumerateFileSystemEntries(sFolder).FirstOrDefault() == null)
                        {
                            bool lockTaken = false;
                            try
                            {
                                // Locking on a string literal shares the lock with any code in the
                                // process that locks the same interned literal, which keeps folder
                                // removal from racing with writers into these folders.
                                System.Threading.Monitor.Enter("DestFolderLock", ref lockTaken);
                                if (Directory.EnumerateFileSystemEntries(sFolder).FirstOrDefault() == null)
                                {
                                    Directory.Delete(sFolder);
                                }
                            }
                            finally
                            {
                                if (lockTaken) System.Threading.Monitor.Exit("DestFolderLock");
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Scan the files
                string[] FileNames = System.IO.Directory.GetFiles(sPath);
                foreach (string sFileName in FileNames)
                {
                    // A file that failed to parse is only tried again after it has been rewritten,
                    // i.e. its write time no longer matches the recorded one.
                    if (m_UnImportableFiles.ContainsKey(sFileName) && m_UnImportableFiles[sFileName] == File.GetLastWriteTime(sFileName)) continue;
                    // A failed send is skipped until NextRetryDate, but only while the write time
                    // still equals FileDate; a changed file is attempted right away.
                    if (m_FailedImportFiles.ContainsKey(sFileName) && m_FailedImportFiles[sFileName].FileDate == File.GetLastWriteTime(sFileName) && DateTime.Now < m_FailedImportFiles[sFileName].NextRetryDate) continue;

                    VFileStream objFileStream = null;
                    IVDicomService objService = null;
                    try
                    {
                        objFileStream = new VFileStream();
                        objFileStream.Filename = sFileName;
                        objFileStream.SkipDCMHeader = 1;

                        if (m_DicomApp == null)
                            m_DicomApp = new VDicomApp();
                        // The data set is read into the C-STORE request of a new service, so the
                        // same object that was parsed is the one sent later.
                        objService = m_DicomApp.CreateSCU().CreateService("C-STORE", -1);
                        VDicomObject objDataSetObject = objService.Request.DataSetObject;
                        objDataSetObject.LoadFromStream((IStream)objFileStream);

                        // Tag (0002,0010) is the transfer syntax UID from the file meta header;
                        // without it the file is treated as not DICOM.
                        var objTransferSyntaxElement = objDataSetObject.GetElement(0x0002, 0x0010);
                        if (objTransferSyntaxElement == null) throw new Exception("Error parsing file");
                        string sTransferSyntaxUID = objTransferSyntaxElement.Data;
                        // Only UIDs under the standard DICOM root are accepted. A UID shorter than
                        // 13 characters makes Substring throw, which also lands in the
                        // unimportable path.
                        if (String.Compare(sTransferSyntaxUID.Substring(0, 13), "1.2.840.10008", true) != 0) throw new Exception("Illegal or unknown transfer syntax");
                    }
                    catch (Exception)
                    {
                        // Any load or check failure records the file as unimportable and moves on
                        // without sending or logging.
                        m_UnImportableFiles[sFileName] = File.GetLastWriteTime(sFileName);
                        continue;
                    }
                    finally
                    {
                        // Runs before the continue above takes effect, so the COM stream is
                        // released whether loading succeeded or not.
                        if (objFileStream != null)
                        {
                            if (Marshal.IsComObject(objFileStream)) Marshal.FinalReleaseComObject(objFileStream);
                            objFileStream = null;
                        }
                    }

                    // Built before sending, so both the success and the error log entries carry
                    // the same summary.
                    string sMetaData = GetMetaData(objService.Request.DataSetObject);

                    try
                    {
                        SendDicomObject(objService);
                        // Reached only when SendDicomObject returned, i.e. with success or a
                        // warning status; the file is gone after this.
                        File.Delete(sFileName);

                        // Logging errors are swallowed here so a failed log write after a
                        // successful delete is not counted as a send failure.
                        try
                        {
                            var objLog = new VTransferLog();
                            objLog.AddEntryEx(sFileName, "import", App.FormatLanguage("VTRANSFER_MSG_FILE_IMPORT_SUCCESS"), sMetaData);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception exc)
                    {
                        FailedImportProperties objFailedImportProperties = null;
                        if (m_FailedImportFiles.ContainsKey(sFileName))
                        {
                            objFailedImportProperties = m_FailedImportFiles[sFileName];
                        }
                        else
                        {
                            objFailedImportProperties = new FailedImportProperties();
                            objFailedImportProperties.FileDate = File.GetLastWriteTime(sFileName);
                        }

                        // Example: failures with RetryCount 0, 1 and 2 wait 5 minutes; from the
                        // fourth failure on (RetryCount 3 and up) the wait is 60 minutes.
                        if (objFailedImportProperties.RetryCount < 3)
                            objFailedImportProperties.NextRetryDate = DateTime.Now + TimeSpan.FromMinutes(5);
                        else
                            objFailedImportProperties.NextRetryDate = DateTime.Now + TimeSpan.FromMinutes(60);
                        objFailedImportProperties.RetryCount++;
                        m_FailedImportFiles[sFileName] = objFailedImportProperties;

                        try
                        {
                            var objLog = new VTransferLog();
                            // After the increment, RetryCount is 1 on the first failure, which
                            // adds a log entry; later failures replace that file's entry instead
                            // of adding new ones.
                            if (objFailedImportProperties.RetryCount <= 1)
                            {
                                objLog.AddEntryEx(sFileName, "error", App.FormatLanguage("VTRANSFER_MSG_FILE_IMPORT_ERROR", exc.Message), sMetaData);
                            }
                            else
                            {
                                objLog.ReplaceEntryEx(sFileName, "error", App.FormatLanguage("VTRANSFER_MSG_FILE_IMPORT_ERROR", exc.Message), sMetaData);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens an association, sends the prepared request and turns a failed or missing C-STORE
        /// status into an exception, which the caller treats as a retryable failure.
        /// </summary>
        private void SendDicomObject(IVDicomService Service)
        {
            VDicomObject objDataSetObject = Service.Request.DataSetObject;

            // SOP class, SOP instance and transfer syntax UIDs are read before group 0002 is
            // removed, since the transfer syntax lives in that group.
            string sSOPClassUID = objDataSetObject.GetElement(0x0008, 0x0016).Data;
            string sSOPInstanceUID = objDataSetObject.GetElement(0x0008, 0x0018).Data;
            string sTransferSyntaxUID = objDataSetObject.GetElement(0x0002, 0x0010).Data;

            // Group 0002 is file meta information and is not part of the data set sent over the
            // network.
            objDataSetObject.RemoveGroup(0x0002);

            var objSCU = m_DicomApp.CreateSCU();
            objSCU.ActiveCommunication.Association.Request.CallingAETitle = App.GetVimini("VTransfer.CallingAETitle", "VTRANSFER");
            objSCU.ActiveCommunication.Association.Request.CalledAETitle = App.GetVimini("VTransfer.CalledAETitle", "VTSERVER");
            // Two contexts are proposed, the data set's own SOP class and a second fixed abstract
            // syntax, both with only the file's transfer syntax, so no conversion is offered.
            var objPresentationContext = objSCU.ActiveCommunication.Association.Request.PresentationContexts.Add(sSOPClassUID);
            objPresentationContext.TransferSyntaxes.Add(sTransferSyntaxUID);
            objPresentationContext = objSCU.ActiveCommunication.Association.Request.PresentationContexts.Add("1.2.276.0.19.55.1.5.1.1.1");
            objPresentationContext.TransferSyntaxes.Add(sTransferSyntaxUID);
            // Destination address and port come from configuration, defaulting to the local host
            // on port 104.
            objSCU.Connect(App.GetVimini("VTransfer.DestinationIP", "127.0.0.1"), App.GetVimini("VTransfer.DestinationPort", 104));

            // A rejection throws with the reject source and reason, which ends up in the error log
            // text.
            if (objSCU.ActiveCommunication.Association.IsAccepted == 0)
            {
                throw new Exception(String.Format("Association Rejected: {0}, {1}", objSCU.ActiveCommunication.Association.Reject.SourceName, objSCU.ActiveCommunication.Association.Reject.ReasonText));
            }

            // Check which of the requested presentation contexts the destination accepted
            var objPresentationContexts = objSCU.ActiveCommunication.Association.Accept.PresentationContexts;
            bool bFoundAccepted = false;
            bool bStorageSOPClassFound = false;

            // A context counts as accepted when it has an accepted transfer syntax; the fixed UID
            // is tracked on its own because it is preferred when accepted.
            foreach (IVDicomPresentationContext p in objPresentationContexts)
            {
                string strAbstractSyntaxUID = p.AbstractSyntax.UID;
                if (strAbstractSyntaxUID == "1.2.276.0.19.55.1.5.1.1.1" && p.AcceptedTransferSyntax != null)
                {
                    bStorageSOPClassFound = true;
                }

                if (p.AcceptedTransferSyntax != null)
                {
                    bFoundAccepted = true;
                }
            }

            if (bFoundAccepted == false)
            {
                throw new Exception("No Accepted Presentation Contexts Found.");
            }
            else
            {
                if (bStorageSOPClassFound)
                {
                    // When the fixed abstract syntax was accepted, the command's affected SOP
                    // class switches to it; otherwise the data set's own SOP class is used.
                    sSOPClassUID = "1.2.276.0.19.55.1.5.1.1.1";
                }
            }

            // Affected SOP class UID (0000,0002) and affected SOP instance UID (0000,1000) are
            // added to the command before the service is added to the association.
            Service.Request.CommandObject.AddElement(Service.Request.CommandObject.CreateDicomElement(0x0000, 0x0002, "UI", sSOPClassUID));
            Service.Request.CommandObject.AddElement(Service.Request.CommandObject.CreateDicomElement(0x0000, 0x1000, "UI", sSOPInstanceUID));

            // Responses are read right after this call, so the exchange is treated as finished
            // when it returns.
            objSCU.AddService(Service);

            if (Service.Responses.Count == 0)
            {
                throw new Exception("No response to C-Store request.");
            }

            // The response collection is indexed from 1; (0000,0900) is the DIMSE status.
            IVDicomElement Status = Service.Responses[1].CommandObject.GetElement(0x0000, 0x0900);
            if (Status == null)
            {
                throw new Exception("No status element in C-Store response.");
            }

            long lStatus = Status.Data;
            if (lStatus != 0)
            {
                string sStatus = "";
                // Example: 0xA701 masks to 0xA700 and is reported as out of resources; 0xC123
                // masks to 0xC000; B000, B006 and B007 are matched exactly.
                if ((lStatus & 0xFF00) == 0xA700)
                    sStatus = string.Format("C-Store response: {0:X}: Failure: Out of resources.", lStatus);
                else if ((lStatus & 0xFF00) == 0xA900)
                    sStatus = string.Format("C-Store response: {0:X}: Failure: Dataset does not match sop class.", lStatus);
                else if ((lStatus & 0xF000) == 0xC000)
                    sStatus = string.Format("C-Store response: {0:X}: Failure: Cannot understand.", lStatus);
                else if (lStatus == 0xB000)
                    sStatus = string.Format("C-Store response: {0:X}: Warning: Coercion of Data Elements.", lStatus);
                else if (lStatus == 0xB007)
                    sStatus = string.Format("C-Store response: {0:X}: Warning: Data Set does not match SOP Class.", lStatus);
                else if (lStatus == 0xB006)
                    sStatus = string.Format("C-Store response: {0:X}: Warning: Elements Discarded.", lStatus);
                else
                    sStatus = string.Format("C-Store response: {0:X}: Unknown status.", lStatus);

                IVDicomElement ErrorComment = Service.Responses[1].CommandObject.GetElement(0x0000, 0x0902);
                if (ErrorComment != null)
                {
                    sStatus += " " + ErrorComment.Data;
                }

                // A warning (Bxxx) means the object was stored.
                if ((lStatus & 0xF000) != 0xB000)
                    throw new Exception(sStatus);
            }

            // Only reached after success or a warning; pixel data items, indexed from 1, are
            // cleared on the request.
            if (Service.Request.DataSetObject.PixelData != null)
            {
                for (int i = 1; i <= Service.Request.DataSetObject.PixelData.Count; i++)
                    Service.Request.DataSetObject.PixelData[i].Data = null;
            }
        }

        /// <summary>
        /// Only files recorded as unimportable are candidates; their age is measured from creation
        /// time, and a setting below 1 turns the cleanup off.
        /// </summary>
        private void DeleteOldestFiles(string sPath)
        {
            int nClearInboxAfterDays = Properties.Settings.Default.ClearInboxAfterDays;
            if (nClearInboxAfterDays < 1) return;

            foreach (var objEntry in m_UnImportableFiles)
            {
                try
                {
                    // Example: with ClearInboxAfterDays 7, a file created more than 7 days ago is
                    // deleted; failures per file are ignored so the rest are still checked.
                    if (File.Exists(objEntry.Key) && File.GetCreationTime(objEntry.Key) + TimeSpan.FromDays(nClearInboxAfterDays) < DateTime.Now)
                    {
                        File.Delete(objEntry.Key);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a "; "-separated summary from patient name, birth date, sex, patient ID, study
        /// date, study description, series date and time, modality and series number, leaving out
        /// any that are missing.
        /// </summary>
        private string GetMetaData(VDicomObject DO)
        {
            StringBuilder sb = new StringBuilder();
            string s = string.Empty;

            // Any exception stops further elements and returns whatever was collected so far, so
            // logging never fails because of odd metadata.
            try
            {
                var objElement = DO.GetElement(0x0010, 0x0010);
                if (objElement != null)
                {
                    s = objElement.Data;
                    // Person names use ^ between components: "^A^B^" is trimmed to "A^B" and
                    // becomes "A, B".
                    s = s.Trim(new char[] { '^' });
                    s = s.Replace("^", ", ").Trim();
                    sb.Append(s);
                }

                objElement = DO.GetElement(0x0010, 0x0030);
                if (objElement != null)
                {
                    s = objElement.Data;
                    // DICOM dates are YYYYMMDD; only an 8-character value is reformatted to
                    // YYYY-MM-DD, anything else is left out.
                    if (s.Length == 8)
                    {
                        if (sb.Length > 0) sb.Append("; ");
                        sb.AppendFormat("{0}-{1}-{2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6, 2));
                    }
                }

                objElement = DO.GetElement(0x0010, 0x0040);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (sb.Length > 0) sb.Append("; ");
                    sb.Append(s);
                }

                objElement = DO.GetElement(0x0010, 0x0020);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (sb.Length > 0) sb.Append("; ");
                    sb.Append(s);
                }

                objElement = DO.GetElement(0x0008, 0x0020);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (s.Length == 8)
                    {
                        if (sb.Length > 0) sb.Append("; ");
                        sb.AppendFormat("{0}-{1}-{2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6, 2));
                    }
                }

                objElement = DO.GetElement(0x0008, 0x1030);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (sb.Length > 0) sb.Append("; ");
                    sb.Append(s);
                }

                objElement = DO.GetElement(0x0008, 0x0021);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (s.Length == 8)
                    {
                        if (sb.Length > 0) sb.Append("; ");
                        sb.AppendFormat("{0}-{1}-{2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6, 2));

                        // Series time is only added when the series date was added, joined to it
                        // by a space.
                        objElement = DO.GetElement(0x0008, 0x0031);
                        if (objElement != null)
                        {
                            s = objElement.Data;
                            // HHMMSS with optional fraction; only the first six characters are
                            // shown as HH:MM:SS.
                            if (s.Length >= 6)
                            {
                                if (sb.Length > 0) sb.Append(" ");
                                sb.AppendFormat("{0}:{1}:{2}", s.Substring(0, 2), s.Substring(2, 2), s.Substring(4, 2));
                            }
                        }
                    }
                }

                objElement = DO.GetElement(0x0008, 0x0060);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (sb.Length > 0) sb.Append("; ");
                    sb.Append(s);
                }

                objElement = DO.GetElement(0x0020, 0x0011);
                if (objElement != null)
                {
                    s = objElement.Data;
                    if (sb.Length > 0) sb.Append("; ");
                    sb.Append(s);
                }
            }
            catch (Exception) { }

            return sb.ToString();
        }


    }

}
