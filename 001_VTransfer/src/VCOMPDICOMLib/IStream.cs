namespace VCOMPDICOMLib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The stream a VDicomObject loads from; VFileStream implements it. No member is called here.
    /// </summary>
    [ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
    }

    /// <summary>
    /// Memory block holding one item of pixel data. No member is called here.
    /// </summary>
    public interface IVMemory
    {
    }

    /// <summary>
    /// A transfer syntax of a presentation context. No member is called here.
    /// </summary>
    public interface IVDicomTransferSyntax
    {
    }
}
