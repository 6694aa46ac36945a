/*
 * Declares the embedded COM interop interfaces of a DICOM component: an association request with
 * settable called and calling AE titles and its presentation contexts, an abstract syntax that
 * exposes its UID, and an element that returns its data as a VARIANT.
 */
#pragma warning disable 1591

namespace VCOMPDICOMLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Security.Permissions;
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("112A48EF-CC26-486F-B09E-93936B722DB7")]
    public interface IVDicomAssociateRQ {
        
        /// <summary>
        /// In a DICOM association request, the called AE title names the remote application entity
        /// being contacted.
        /// </summary>
        string CalledAETitle {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// The calling AE title names the local application entity that opens the association.
        /// </summary>
        string CallingAETitle {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// This property only has a getter, so contexts are changed through the returned collection
        /// and the collection itself is never replaced.
        /// </summary>
        IVDicomPresentationContexts PresentationContexts {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("FD307E61-3229-4043-9C7E-6300B35C0478")]
    public interface IVDicomAbstractSyntax {
        
        /// <summary>
        /// A DICOM UID in dotted numeric form that identifies the abstract syntax.
        /// </summary>
        string UID {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("8255CBB1-A4D6-4EFF-9205-F26C35D769DA")]
    public interface IVDicomElement {
        
        /// <summary>
        /// The element data comes back as a VARIANT, typed dynamic as for embedded COM types, so
        /// callers assign it to string or long directly. Its runtime type depends on the element.
        /// </summary>
        dynamic Data {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
    }
}
#pragma warning restore 1591
