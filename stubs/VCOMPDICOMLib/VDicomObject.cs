// Replacement in stubs/ for the outside COM DICOM component (VCOMPDICOMLib), written from its
// callers: a DICOM data set or command set, read from a Part 10 file or built element by element,
// kept as the encoded value bytes of each element (DICOM PS3.5).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VCOMPDICOMLib
{
    /// <summary>
    /// The file a VDicomObject loads from. SkipDCMHeader = 1 skips the 128-byte preamble and
    /// "DICM".
    /// </summary>
    public class VFileStream : IStream
    {
        public string Filename { get; set; }
        public int SkipDCMHeader { get; set; }
    }

    /// <summary>
    /// One element: its tag, VR and encoded value (little endian). A sequence or other value of
    /// undefined length keeps its items and delimiter as they were read; encapsulated pixel data
    /// keeps its items one by one.
    /// </summary>
    public class VDicomElement : IVDicomElement
    {
        internal int m_nGroup;
        internal int m_nElement;
        internal string m_sVR;
        internal byte[] m_Value;
        internal bool m_bUndefinedLength;
        internal List<byte[]> m_Items;

        internal uint Tag
        {
            get { return ((uint)m_nGroup << 16) | (uint)m_nElement; }
        }

        /// <summary>
        /// Text VRs as a string without padding, US/SS/UL/SL as a number (the first value), any
        /// other VR as its bytes.
        /// </summary>
        public dynamic Data
        {
            get
            {
                switch (m_sVR)
                {
                    case "US": return (int)BitConverter.ToUInt16(m_Value, 0);
                    case "SS": return (int)BitConverter.ToInt16(m_Value, 0);
                    case "UL": return (long)BitConverter.ToUInt32(m_Value, 0);
                    case "SL": return BitConverter.ToInt32(m_Value, 0);
                    case "LT": case "ST": case "UT":
                        return VDicomObject.Latin1.GetString(m_Value).TrimEnd(' ', '\0');
                    case "AE": case "AS": case "CS": case "DA": case "DS": case "DT": case "IS": case "LO":
                    case "PN": case "SH": case "TM": case "UC": case "UI": case "UR":
                        return VDicomObject.Latin1.GetString(m_Value).Trim(' ', '\0');
                    default: return m_Value;
                }
            }
        }
    }

    /// <summary>
    /// A block of memory: one item of pixel data.
    /// </summary>
    public class VMemory : IVMemory
    {
        internal byte[] m_Bytes;
    }

    /// <summary>
    /// The items of the pixel data (7FE0,0010), 1-based: the fragments of encapsulated pixel data,
    /// or the one native value.
    /// </summary>
    public class VDicomPixelDataElements : IVDicomPixelDataElements
    {
        private VDicomElement m_Element;

        internal VDicomPixelDataElements(VDicomElement objElement)
        {
            m_Element = objElement;
        }

        public int Count
        {
            get { return m_Element.m_Items != null ? m_Element.m_Items.Count : 1; }
        }

        public IVDicomPixelDataElement this[int nIndex]
        {
            get
            {
                if (nIndex < 1 || nIndex > Count) throw new IndexOutOfRangeException();
                return new VDicomPixelDataElement(m_Element, nIndex - 1);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return this[i];
        }
    }

    /// <summary>
    /// One item of the pixel data; setting Data to null drops its bytes.
    /// </summary>
    public class VDicomPixelDataElement : IVDicomPixelDataElement
    {
        private VDicomElement m_Element;
        private int m_nIndex;

        internal VDicomPixelDataElement(VDicomElement objElement, int nIndex)
        {
            m_Element = objElement;
            m_nIndex = nIndex;
        }

        public IVMemory Data
        {
            get { return new VMemory { m_Bytes = m_Element.m_Items != null ? m_Element.m_Items[m_nIndex] : m_Element.m_Value }; }
            set
            {
                byte[] Bytes = value == null ? new byte[0] : ((VMemory)value).m_Bytes;
                if (m_Element.m_Items != null) m_Element.m_Items[m_nIndex] = Bytes;
                else m_Element.m_Value = Bytes;
            }
        }
    }

    /// <summary>
    /// A data set or command set: its elements in ascending tag order.
    /// </summary>
    public class VDicomObject : IVDicomObject
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private const uint ItemTag = 0xFFFEE000;
        private const uint ItemDelimitationTag = 0xFFFEE00D;
        private const uint SequenceDelimitationTag = 0xFFFEE0DD;
        private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        // Implicit VR carries no VR: these are the elements whose Data is read, as PS3.6 and PS3.7
        // define them. Any other element read in implicit VR is UN.
        private static readonly Dictionary<uint, string> m_ImplicitVRs = new Dictionary<uint, string>
        {
            { 0x00000000, "UL" }, { 0x00000002, "UI" }, { 0x00000100, "US" }, { 0x00000110, "US" },
            { 0x00000120, "US" }, { 0x00000700, "US" }, { 0x00000800, "US" }, { 0x00000900, "US" },
            { 0x00000902, "LO" }, { 0x00001000, "UI" },
            { 0x00080016, "UI" }, { 0x00080018, "UI" }, { 0x00080020, "DA" }, { 0x00080021, "DA" },
            { 0x00080031, "TM" }, { 0x00080060, "CS" }, { 0x00081030, "LO" }, { 0x00100010, "PN" },
            { 0x00100020, "LO" }, { 0x00100030, "DA" }, { 0x00100040, "CS" }, { 0x00200011, "IS" },
            { 0x7FE00010, "OW" }
        };

        private SortedDictionary<uint, VDicomElement> m_Elements = new SortedDictionary<uint, VDicomElement>();

        public void AddElement(IVDicomElement newVal)
        {
            VDicomElement objElement = (VDicomElement)newVal;
            m_Elements[objElement.Tag] = objElement;
        }

        public IVDicomElement GetElement(int nGroupID, int nElementID)
        {
            VDicomElement objElement;
            m_Elements.TryGetValue(((uint)nGroupID << 16) | (uint)nElementID, out objElement);
            return objElement;
        }

        public void RemoveGroup(int nGroupID)
        {
            List<uint> Tags = new List<uint>();
            foreach (VDicomElement objElement in m_Elements.Values)
            {
                if (objElement.m_nGroup == nGroupID) Tags.Add(objElement.Tag);
            }
            foreach (uint nTag in Tags) m_Elements.Remove(nTag);
        }

        /// <summary>
        /// A new element, not yet added: a string is padded to even length (UI with a NUL, other
        /// VRs with a space), a number is written as US, SS, UL or SL.
        /// </summary>
        public IVDicomElement CreateDicomElement(int nGroup, int nElement, string bstrTypeCode, object varData)
        {
            byte[] Value;
            if (varData is string)
            {
                string s = (string)varData;
                if (s.Length % 2 != 0) s += bstrTypeCode == "UI" ? "\0" : " ";
                Value = Latin1.GetBytes(s);
            }
            else if (bstrTypeCode == "US" || bstrTypeCode == "SS")
                Value = BitConverter.GetBytes((ushort)Convert.ToInt64(varData));
            else
                Value = BitConverter.GetBytes((uint)Convert.ToInt64(varData));
            return new VDicomElement { m_nGroup = nGroup, m_nElement = nElement, m_sVR = bstrTypeCode, m_Value = Value };
        }

        /// <summary>
        /// Reads a DICOM Part 10 file: the meta information (group 0002) in explicit VR little
        /// endian, the rest in implicit VR little endian for 1.2.840.10008.1.2, else in explicit VR
        /// little endian.
        /// </summary>
        public void LoadFromStream(IStream pStream)
        {
            VFileStream objFileStream = (VFileStream)pStream;
            byte[] Data = File.ReadAllBytes(objFileStream.Filename);
            int p = 0;
            if (objFileStream.SkipDCMHeader == 1)
            {
                if (Data.Length < 132 || Encoding.ASCII.GetString(Data, 128, 4) != "DICM") throw new Exception("Not a DICOM file");
                p = 132;
            }

            m_Elements.Clear();
            while (p < Data.Length && BitConverter.ToUInt16(Data, p) == 0x0002)
            {
                AddElement(ReadElement(Data, ref p, true));
            }
            IVDicomElement objTransferSyntax = GetElement(0x0002, 0x0010);
            if (objTransferSyntax == null) throw new Exception("No transfer syntax");
            string sTransferSyntaxUID = objTransferSyntax.Data;
            if (sTransferSyntaxUID == "1.2.840.10008.1.2.2" || sTransferSyntaxUID == "1.2.840.10008.1.2.1.99") throw new Exception("Unsupported transfer syntax");
            bool bExplicit = sTransferSyntaxUID != "1.2.840.10008.1.2";

            while (p < Data.Length)
            {
                VDicomElement objElement = ReadElement(Data, ref p, bExplicit);
                if (objElement.Tag == 0x7FE00010 && objElement.m_bUndefinedLength)
                {
                    // Encapsulated pixel data: its items, without the sequence delimiter.
                    objElement.m_Items = new List<byte[]>();
                    for (int i = 0; Tag(objElement.m_Value, i) == ItemTag; )
                    {
                        int nLength = (int)BitConverter.ToUInt32(objElement.m_Value, i + 4);
                        objElement.m_Items.Add(Slice(objElement.m_Value, i + 8, nLength));
                        i += 8 + nLength;
                    }
                    objElement.m_Value = null;
                }
                AddElement(objElement);
            }
        }

        public IVDicomPixelDataElements PixelData
        {
            get
            {
                VDicomElement objElement;
                return m_Elements.TryGetValue(0x7FE00010, out objElement) ? new VDicomPixelDataElements(objElement) : null;
            }
        }

        /// <summary>
        /// Reads the elements of a command set (implicit VR little endian) received from the peer.
        /// </summary>
        internal void Parse(byte[] Data)
        {
            int p = 0;
            while (p < Data.Length) AddElement(ReadElement(Data, ref p, false));
        }

        /// <summary>
        /// The elements encoded in implicit or explicit VR little endian.
        /// </summary>
        internal byte[] Encode(bool bExplicit)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            foreach (VDicomElement objElement in m_Elements.Values)
            {
                bool bUndefined = objElement.m_bUndefinedLength;
                uint nLength = bUndefined ? 0xFFFFFFFF : (uint)objElement.m_Value.Length;
                Writer.Write((ushort)objElement.m_nGroup);
                Writer.Write((ushort)objElement.m_nElement);
                if (!bExplicit)
                    Writer.Write(nLength);
                else if (Array.IndexOf(LongVRs, objElement.m_sVR) >= 0)
                {
                    Writer.Write(Encoding.ASCII.GetBytes(objElement.m_sVR));
                    Writer.Write((ushort)0);
                    Writer.Write(nLength);
                }
                else
                {
                    Writer.Write(Encoding.ASCII.GetBytes(objElement.m_sVR));
                    Writer.Write((ushort)nLength);
                }

                if (objElement.m_Items == null)
                {
                    Writer.Write(objElement.m_Value);
                    continue;
                }
                foreach (byte[] Item in objElement.m_Items)
                {
                    Writer.Write((ushort)0xFFFE);
                    Writer.Write((ushort)0xE000);
                    Writer.Write((uint)Item.Length);
                    Writer.Write(Item);
                }
                Writer.Write((ushort)0xFFFE);
                Writer.Write((ushort)0xE0DD);
                Writer.Write((uint)0);
            }
            Writer.Flush();
            return Stream.ToArray();
        }

        private static uint Tag(byte[] Data, int p)
        {
            return ((uint)BitConverter.ToUInt16(Data, p) << 16) | BitConverter.ToUInt16(Data, p + 2);
        }

        private static byte[] Slice(byte[] Data, int p, int nLength)
        {
            if (nLength < 0 || p + nLength > Data.Length) throw new Exception("Value beyond the end of the data");
            byte[] Result = new byte[nLength];
            Buffer.BlockCopy(Data, p, Result, 0, nLength);
            return Result;
        }

        /// <summary>
        /// Reads one element at p and moves p past it. A value of undefined length is walked item
        /// by item up to its sequence delimiter, which it keeps.
        /// </summary>
        private static VDicomElement ReadElement(byte[] Data, ref int p, bool bExplicit)
        {
            VDicomElement objElement = new VDicomElement();
            objElement.m_nGroup = BitConverter.ToUInt16(Data, p);
            objElement.m_nElement = BitConverter.ToUInt16(Data, p + 2);
            uint nLength;
            if (bExplicit)
            {
                objElement.m_sVR = Encoding.ASCII.GetString(Data, p + 4, 2);
                if (Array.IndexOf(LongVRs, objElement.m_sVR) >= 0)
                {
                    nLength = BitConverter.ToUInt32(Data, p + 8);
                    p += 12;
                }
                else
                {
                    nLength = BitConverter.ToUInt16(Data, p + 6);
                    p += 8;
                }
            }
            else
            {
                string sVR;
                objElement.m_sVR = m_ImplicitVRs.TryGetValue(objElement.Tag, out sVR) ? sVR : "UN";
                nLength = BitConverter.ToUInt32(Data, p + 4);
                p += 8;
            }

            if (nLength != 0xFFFFFFFF)
            {
                objElement.m_Value = Slice(Data, p, (int)nLength);
                p += (int)nLength;
                return objElement;
            }

            // Undefined length: the items of a sequence (in implicit VR inside UN, PS3.5 6.2.2)
            // or the fragments of encapsulated pixel data.
            int nStart = p;
            bool bItemsExplicit = bExplicit && objElement.m_sVR != "UN";
            while (true)
            {
                uint nTag = Tag(Data, p);
                uint nItemLength = BitConverter.ToUInt32(Data, p + 4);
                p += 8;
                if (nTag == SequenceDelimitationTag) break;
                if (nTag != ItemTag) throw new Exception("Item expected");
                if (nItemLength != 0xFFFFFFFF)
                {
                    p += (int)nItemLength;
                    if (p > Data.Length || p < 0) throw new Exception("Item beyond the end of the data");
                    continue;
                }
                while (Tag(Data, p) != ItemDelimitationTag) ReadElement(Data, ref p, bItemsExplicit);
                p += 8;
            }
            objElement.m_Value = Slice(Data, nStart, p - nStart);
            objElement.m_bUndefinedLength = true;
            return objElement;
        }
    }
}
