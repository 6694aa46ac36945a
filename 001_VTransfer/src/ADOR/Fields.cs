/*
 * Declares the embedded COM interop view of the ADO field collection for the current recordset
 * row, with a count and an indexer.
 */
namespace ADOR {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Security.Permissions;
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("00000564-0000-0010-8000-00AA006D2EA4")]
    public interface Fields : Fields20, Fields15, _Collection, System.Collections.IEnumerable {
        
        int Count {
            [DispId(1)]
            get;
        }
        
        /// <summary>
        /// The index is passed as a VARIANT, so either a zero-based position or a column name
        /// selects the field.
        /// </summary>
        Field this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index] {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
