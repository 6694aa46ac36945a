/*
 * Declares the embedded COM interop interfaces of a configuration component and the path a caller
 * takes through them. IVConfiguration loads configuration from a path and exposes
 * ConfigurationFiles. From there, Parameter returns a VConfigFile and Vimsys returns an IVVIMSYS
 * object. IVVIMSYS looks up archives by an integer type and returns a collection that can be
 * walked with foreach, each archive giving an ID and a Name. Every member carries a dispatch ID,
 * which must match the component's type library because calls are routed by these numbers.
 */
#pragma warning disable 1591

namespace VCOMPCONFIGLib {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Reflection;
    using System.Security;
    using System.Security.Permissions;
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("9460150D-69BC-46A8-BD61-DDC4E2636027")]
    [DefaultMember("Item")]
    public interface IVConfigFile : System.Collections.IEnumerable {
        
        /// <summary>
        /// Reads one value by section and key. The third argument is optional and C# passes its
        /// declared default when it is omitted. The result is an untyped VARIANT, so callers
        /// convert it themselves.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Get([In()] [MarshalAs(UnmanagedType.BStr)] string bstrSection, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrKey, [Optional()] [DefaultParameterValue("")] [In()] [MarshalAs(UnmanagedType.Struct)] object vardefault);
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("569DF917-29BD-483A-AFC2-FE8FD78707D1")]
    public interface IVConfiguration {
        
        /// <summary>
        /// The path argument is optional from C# and is sent as a BSTR.
        /// </summary>
        [DispId(1)]
        void LoadFromPath([In()] [MarshalAs(UnmanagedType.BStr)] string bstrPath = "");
        
        IVConfigurationFiles ConfigurationFiles {
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        VOsInfo OSInfo {
            [DispId(17)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("3C074323-3CBE-451F-AFBE-2945843254D1")]
    [DefaultMember("Item")]
    public interface IVConfigurationFiles : System.Collections.IEnumerable {
        
        /// <summary>
        /// Returns the component's own VConfigFile object; only the getter is declared, so the file
        /// cannot be replaced through this property.
        /// </summary>
        VConfigFile Parameter {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        IVVIMSYS Vimsys {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("63BA2677-4214-47D3-8A80-3C617F07916E")]
    public interface IVVIMSYS {
        
        /// <summary>
        /// Returns the archives of one integer type as an enumerable collection; the meaning of the
        /// type values is defined by the component.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IVVIMSYSArchives GetArchivesByType([In()] int nType);
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("ABFC25B4-BAC5-4110-A874-EB938A1F25BE")]
    public interface IVVIMSYSArchive {
        
        int ID {
            [DispId(2)]
            get;
        }
        
        string Name {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("18B09C49-FBAF-4C8B-99B1-B33FCD1B35A6")]
    [DefaultMember("Item")]
    public interface IVVIMSYSArchives : System.Collections.IEnumerable {
        
        /// <summary>
        /// Dispatch ID -4 is the standard COM enumerator ID. The custom marshaler wraps the
        /// IEnumVARIANT that the component returns into a .NET IEnumerator, so foreach works, and
        /// "new" hides the inherited IEnumerable member.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler"+
            ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f1" +
            "1d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
#pragma warning restore 1591
