// Replacement in stubs/ for the outside COM log component (VCOMPLOGLib), written from its callers:
// the ADO recordset of log entries that LogbookWindow walks and VLogEntry reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VCOMPLOGLib
{
    /// <summary>
    /// A user's log entries, newest first, optionally restricted by an SQL condition. The rows are
    /// read into memory on first use.
    /// </summary>
    public class VLogRecordset : ADOR.Recordset
    {
        private static readonly string[] m_Columns = { "filepath", "logdate", "status", "message", "metadata" };

        private string m_sUser;
        private string m_sFilter;
        private List<object[]> m_Rows;
        private int m_nPosition;

        public VLogRecordset(string p_sUser, string p_sFilter)
        {
            m_sUser = p_sUser;
            m_sFilter = p_sFilter;
        }

        /// <summary>
        /// Stands in for the COM indexed property UserEntries[filter]: the user's entries
        /// restricted by the condition, which is spliced into the query as given.
        /// </summary>
        public ADOR.Recordset this[string filter]
        {
            get { return new VLogRecordset(m_sUser, filter); }
        }

        public bool EOF
        {
            get { return m_nPosition >= Rows.Count; }
        }

        public ADOR.Fields Fields
        {
            get { return new VLogFields(Rows[m_nPosition]); }
        }

        public void MoveFirst()
        {
            m_nPosition = 0;
        }

        public void MoveNext()
        {
            m_nPosition++;
        }

        public void Close()
        {
            m_Rows = null;
            m_nPosition = 0;
        }

        private List<object[]> Rows
        {
            get
            {
                if (m_Rows == null)
                    m_Rows = Query();
                return m_Rows;
            }
        }

        private List<object[]> Query()
        {
            var rows = new List<object[]>();
            using (var conn = VTransferLog.Open())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select " + string.Join(", ", m_Columns) + " from logentries where username = $user" +
                    (m_sFilter == null ? "" : " and (" + m_sFilter + "\n)") + " order by logdate desc, id desc";
                cmd.Parameters.AddWithValue("$user", m_sUser);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[m_Columns.Length];
                        for (int ii = 0; ii < row.Length; ++ii)
                        {
                            if (reader.IsDBNull(ii))
                                row[ii] = DBNull.Value;
                            else if (m_Columns[ii] == "logdate")
                                row[ii] = reader.GetDateTime(ii);
                            else
                                row[ii] = reader.GetString(ii);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The fields of one row; an index is an int position or a column name (ignoring case).
        /// </summary>
        private class VLogFields : ADOR.Fields
        {
            private List<ADOR.Field> m_Fields = new List<ADOR.Field>();

            public VLogFields(object[] p_Values)
            {
                for (int ii = 0; ii < m_Columns.Length; ++ii)
                    m_Fields.Add(new VLogField(m_Columns[ii], p_Values[ii]));
            }

            public int Count
            {
                get { return m_Fields.Count; }
            }

            public ADOR.Field this[object Index]
            {
                get
                {
                    if (Index is string)
                    {
                        foreach (var field in m_Fields)
                            if (string.Equals(field.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                                return field;
                        throw new IndexOutOfRangeException("No field named " + Index + ".");
                    }
                    return m_Fields[Convert.ToInt32(Index)];
                }
            }

            public IEnumerator GetEnumerator()
            {
                return m_Fields.GetEnumerator();
            }
        }

        private class VLogField : ADOR.Field
        {
            private string m_sName;
            private object m_Value;

            public VLogField(string p_sName, object p_Value)
            {
                m_sName = p_sName;
                m_Value = p_Value;
            }

            public string Name
            {
                get { return m_sName; }
            }

            public object Value
            {
                get { return m_Value; }
                set { m_Value = value; }
            }
        }
    }
}
