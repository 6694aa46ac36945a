/*
 * Declares the embedded COM interop view of an ADO recordset field, exposing only its name and its
 * value. Value has dispatch ID 0 and is the default member, so late-bound access to the field
 * itself reads or writes it.
 */
namespace ADOR {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Reflection;
    using System.Security;
    using System.Security.Permissions;
    
    [ComImport()]
    [DefaultMember("Value")]
    [TypeIdentifier()]
    [Guid("00000569-0000-0010-8000-00AA006D2EA4")]
    public interface Field : Field20, _ADO {
        
        string Name {
            [DispId(1100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// The VARIANT is returned as an object, so a database null arrives as DBNull rather than
        /// null and callers must allow for it.
        /// </summary>
        object Value {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(0)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
}
