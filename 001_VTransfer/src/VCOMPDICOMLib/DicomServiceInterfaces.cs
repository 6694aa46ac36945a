/*
 * Declares managed views of COM interfaces for a DICOM component. A service exposes a request
 * message and a collection of responses, and each message carries command and data-set objects.
 * Data-set objects hold elements and pixel-data entries, and presentation contexts pair an
 * abstract syntax with offered and accepted transfer syntaxes. Each interface is marked ComImport
 * with a fixed GUID and TypeIdentifier, so the runtime matches it to an equivalent interface by
 * GUID rather than by assembly.
 */
namespace VCOMPDICOMLib
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [Guid("95727720-CE9A-485E-B216-754D3FD617B3"), ComImport, TypeIdentifier]
    public interface IVDicomMessage
    {
        [DispId(2)]
        VDicomObject CommandObject { [return: MarshalAs(UnmanagedType.Interface)] get; }
        VDicomObject DataSetObject { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("52C3DD3F-3977-4073-927D-E04CB078A6DD"), TypeIdentifier]
    public interface IVDicomMessages : System.Collections.IEnumerable
    {
        [DispId(0x60020000)]
        int Count { get; }
        /// <summary>
        /// DispId 0 is the COM default value member, so late-bound callers can index the collection
        /// directly.
        /// </summary>
        [DispId(0)]
        IVDicomMessage this[[In] int nIndex] { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [Guid("97E6D228-9D75-4A3F-B186-BEE1CD5A8EFB"), ComImport, TypeIdentifier]
    public interface IVDicomObject
    {
        [DispId(1)]
        void AddElement([MarshalAs(UnmanagedType.Interface), In] IVDicomElement newVal);
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IVDicomElement GetElement([In] int nGroupID, [In] int nElementID);
        [DispId(7)]
        void RemoveGroup([In] int nGroupID);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(8)]
        IVDicomElement CreateDicomElement([In] int nGroup, [In] int nElement, [MarshalAs(UnmanagedType.BStr), In] string bstrTypeCode, [Optional, In, MarshalAs(UnmanagedType.Struct)] object varData);
        [DispId(10)]
        void LoadFromStream([MarshalAs(UnmanagedType.Interface), In] IStream pStream);

        IVDicomPixelDataElements PixelData { [DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("8773E6F2-DCB6-483D-97D0-5C0763DF0681"), TypeIdentifier]
    public interface IVDicomPixelDataElement
    {
        /// <summary>
        /// The getter and setter share DispId 2, which is how COM pairs the get and put sides of
        /// one property.
        /// </summary>
        IVMemory Data { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(2)] [param: MarshalAs(UnmanagedType.Interface), In] set; }
    }

    [Guid("5A38219A-9EAD-472B-8367-71D5CAEA35F6"), TypeIdentifier, ComImport]
    public interface IVDicomPixelDataElements : System.Collections.IEnumerable
    {
        [DispId(0x60020000)]
        int Count { get; }
        [DispId(0)]
        IVDicomPixelDataElement this[[In] int nIndex] { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("A8556750-80B1-448B-ABA6-8C0C9E9D8F55"), TypeIdentifier]
    public interface IVDicomPresentationContext
    {
        IVDicomAbstractSyntax AbstractSyntax { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        IVDicomTransferSyntaxes TransferSyntaxes { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Unlike the other members of this interface, this property can be set as well as read.
        /// </summary>
        IVDicomTransferSyntax AcceptedTransferSyntax { [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(6)] [param: MarshalAs(UnmanagedType.Interface), In] set; }
    }

    [ComImport, Guid("7B05C064-FFF0-423E-BC45-5B8EC4F882DB"), TypeIdentifier, DefaultMember("Item")]
    public interface IVDicomPresentationContexts : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM new-enumerator ID.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        IVDicomPresentationContext Add([MarshalAs(UnmanagedType.BStr), In] string bstrAbstractSyntaxUID);
    }

    [Guid("BEB62851-620F-4BCC-9B2D-8A464FCFE5C2"), TypeIdentifier, ComImport]
    public interface IVDicomService
    {
        IVDicomMessage Request { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        IVDicomMessages Responses { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, TypeIdentifier, Guid("B1FC76EC-EAE1-404A-BE3A-CD38D4ECD97F"), DefaultMember("Item")]
    public interface IVDicomTransferSyntaxes : System.Collections.IEnumerable
    {
        [DispId(3)]
        void Add([MarshalAs(UnmanagedType.BStr), In] string bstrUID);
    }
}
