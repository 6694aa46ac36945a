// Replacement in stubs/ for the outside COM log component (VCOMPLOGLib), written from its callers:
// FolderSyncWorker, ImportDeleteWorker and LogbookWindow.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace VCOMPLOGLib
{
    /// <summary>
    /// The transfer log, kept in an SQLite file in the common application data folder with one row
    /// per entry. Each entry belongs to the Windows user who logged it, and only that user's
    /// entries are listed.
    /// </summary>
    public class VTransferLog
    {
        private string m_sUser = Environment.UserDomainName + "\\" + Environment.UserName;

        public void AddEntry(string file, string status, string message)
        {
            AddEntryEx(file, status, message, null);
        }

        public void AddEntryEx(string file, string status, string message, string metadata)
        {
            using (var conn = Open())
            {
                Insert(conn, file, status, message, metadata);
            }
        }

        /// <summary>
        /// Overwrites the user's latest entry for the file, date included; adds one when the file
        /// has none.
        /// </summary>
        public void ReplaceEntryEx(string file, string status, string message, string metadata)
        {
            using (var conn = Open())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "update logentries set logdate = $logdate, status = $status, message = $message, metadata = $metadata " +
                    "where id = (select id from logentries where username = $user and filepath = $file order by logdate desc, id desc limit 1)";
                AddParameters(cmd, file, status, message, metadata);
                if (cmd.ExecuteNonQuery() == 0)
                    Insert(conn, file, status, message, metadata);
            }
        }

        /// <summary>
        /// The current user's entries, newest first. The query runs on the recordset's first use,
        /// so reading only its indexer runs just the filtered query.
        /// </summary>
        public VLogRecordset UserEntries
        {
            get { return new VLogRecordset(m_sUser, null); }
        }

        internal static SqliteConnection Open()
        {
            string sFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VTransfer");
            Directory.CreateDirectory(sFolder);
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(sFolder, "VTransferLog.db") }.ToString());
            conn.Open();
            var cmd = conn.CreateCommand();
            cmd.CommandText = "create table if not exists logentries (id integer primary key autoincrement, username text not null, " +
                "filepath text, logdate text, status text, message text, metadata text)";
            cmd.ExecuteNonQuery();
            return conn;
        }

        private void Insert(SqliteConnection conn, string file, string status, string message, string metadata)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "insert into logentries (username, filepath, logdate, status, message, metadata) " +
                "values ($user, $file, $logdate, $status, $message, $metadata)";
            AddParameters(cmd, file, status, message, metadata);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The date is stored as sortable text ("yyyy-MM-dd HH:mm:ss.FFFFFFF", local time); a null
        /// string becomes NULL.
        /// </summary>
        private void AddParameters(SqliteCommand cmd, string file, string status, string message, string metadata)
        {
            cmd.Parameters.AddWithValue("$user", m_sUser);
            cmd.Parameters.AddWithValue("$file", (object)file ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$logdate", DateTime.Now);
            cmd.Parameters.AddWithValue("$status", (object)status ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$message", (object)message ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$metadata", (object)metadata ?? DBNull.Value);
        }
    }
}
