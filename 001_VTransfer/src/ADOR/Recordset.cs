namespace ADOR {
    using System;
    using System.Collections;

    /// <summary>
    /// ADO interfaces that Field, Fields and Recordset derive from. No member of them is called
    /// here, so they are declared empty.
    /// </summary>
    public interface Field20 {
    }

    public interface _ADO {
    }

    public interface Fields20 {
    }

    public interface Fields15 {
    }

    public interface _Collection {
    }

    /// <summary>
    /// The members of ADO's Recordset that the logbook calls to walk the rows of a log query.
    /// </summary>
    public interface Recordset {

        bool EOF {
            get;
        }

        Fields Fields {
            get;
        }

        void MoveFirst();

        void MoveNext();

        void Close();
    }
}
