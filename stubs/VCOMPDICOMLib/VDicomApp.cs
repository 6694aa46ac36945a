// Replacement in stubs/ for the outside COM DICOM component (VCOMPDICOMLib), written from its
// callers: a DICOM SCU that negotiates an association over TCP and sends a C-STORE request
// (DICOM PS3.7, PS3.8).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace VCOMPDICOMLib
{
    /// <summary>
    /// The DICOM application; it creates SCUs.
    /// </summary>
    public class VDicomApp
    {
        public VDicomSCU CreateSCU()
        {
            return new VDicomSCU();
        }
    }

    /// <summary>
    /// A service class user: one association, opened by Connect and released after AddService.
    /// </summary>
    public class VDicomSCU
    {
        private const string ApplicationContextUID = "1.2.840.10008.3.1.1.1";
        private const string ImplicitVRLittleEndianUID = "1.2.840.10008.1.2";
        // A UID derived from a fixed UUID (PS3.5 B.2), naming this implementation.
        private const string ImplementationClassUID = "2.25.106034028116325711648116252222401573310";
        private const int MaxPduLength = 16384;

        private VDicomCommunication m_Communication = new VDicomCommunication();
        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private int m_nPeerMaxPduLength;
        private int m_nMessageID;

        public VDicomCommunication ActiveCommunication
        {
            get { return m_Communication; }
        }

        public IVDicomService CreateService(string bstrServiceName, int nPresentationContextID)
        {
            return new VDicomService();
        }

        /// <summary>
        /// Opens the TCP connection and sends the A-ASSOCIATE-RQ; an A-ASSOCIATE-AC records the
        /// accepted presentation contexts, an A-ASSOCIATE-RJ the reason and closes the connection.
        /// </summary>
        public void Connect(string bstrHost, int nPort)
        {
            VDicomAssociation objAssociation = m_Communication.Association;
            VDicomAssociateRQ objRequest = (VDicomAssociateRQ)objAssociation.Request;
            m_Client = new TcpClient(bstrHost, nPort);
            m_Stream = m_Client.GetStream();

            MemoryStream Pdu = new MemoryStream();
            Pdu.Write(new byte[] { 0, 1, 0, 0 }, 0, 4);
            Pdu.Write(Encoding.ASCII.GetBytes((objRequest.CalledAETitle ?? "").PadRight(16).Substring(0, 16)), 0, 16);
            Pdu.Write(Encoding.ASCII.GetBytes((objRequest.CallingAETitle ?? "").PadRight(16).Substring(0, 16)), 0, 16);
            Pdu.Write(new byte[32], 0, 32);
            WriteItem(Pdu, 0x10, Encoding.ASCII.GetBytes(ApplicationContextUID));
            foreach (VDicomPresentationContext objContext in objRequest.PresentationContexts)
            {
                MemoryStream Context = new MemoryStream();
                Context.Write(new byte[] { (byte)objContext.m_nID, 0, 0, 0 }, 0, 4);
                WriteItem(Context, 0x30, Encoding.ASCII.GetBytes(objContext.AbstractSyntax.UID));
                foreach (VDicomSyntax objSyntax in objContext.TransferSyntaxes)
                {
                    WriteItem(Context, 0x40, Encoding.ASCII.GetBytes(objSyntax.UID));
                }
                WriteItem(Pdu, 0x20, Context.ToArray());
            }
            MemoryStream UserInformation = new MemoryStream();
            WriteItem(UserInformation, 0x51, BigEndian(MaxPduLength));
            WriteItem(UserInformation, 0x52, Encoding.ASCII.GetBytes(ImplementationClassUID));
            WriteItem(Pdu, 0x50, UserInformation.ToArray());
            SendPdu(0x01, Pdu.ToArray());

            byte[] Body;
            int nType = ReceivePdu(out Body);
            if (nType == 0x03)
            {
                objAssociation.IsAccepted = 0;
                objAssociation.Reject = new VDicomAssociateRJ { SourceName = RejectSourceName(Body[2]), ReasonText = RejectReasonText(Body[2], Body[3]) };
                Close();
                return;
            }
            if (nType != 0x02) throw new Exception("Unexpected PDU in association negotiation: " + nType);

            // The items after the fixed fields: presentation contexts (result 0 = acceptance)
            // and the user information with the peer's maximum PDU length.
            VDicomPresentationContexts objAccepted = (VDicomPresentationContexts)objAssociation.Accept.PresentationContexts;
            for (int p = 68; p + 4 <= Body.Length; p += 4 + (Body[p + 2] << 8 | Body[p + 3]))
            {
                if (Body[p] == 0x21 && Body[p + 6] == 0)
                {
                    VDicomPresentationContext objContext = ((VDicomPresentationContexts)objRequest.PresentationContexts).m_Contexts.Find(c => c.m_nID == Body[p + 4]);
                    string sTransferSyntaxUID = Encoding.ASCII.GetString(Body, p + 12, Body[p + 10] << 8 | Body[p + 11]).TrimEnd('\0', ' ');
                    objContext.AcceptedTransferSyntax = new VDicomSyntax(sTransferSyntaxUID);
                    objAccepted.m_Contexts.Add(objContext);
                }
                else if (Body[p] == 0x50)
                {
                    int nEnd = p + 4 + (Body[p + 2] << 8 | Body[p + 3]);
                    for (int q = p + 4; q + 4 <= nEnd; q += 4 + (Body[q + 2] << 8 | Body[q + 3]))
                    {
                        if (Body[q] == 0x51) m_nPeerMaxPduLength = Body[q + 4] << 24 | Body[q + 5] << 16 | Body[q + 6] << 8 | Body[q + 7];
                    }
                }
            }
            objAssociation.IsAccepted = 1;
        }

        /// <summary>
        /// Sends the service's C-STORE-RQ (command set completed here) and data set on the
        /// accepted presentation context of the affected SOP class, reads the C-STORE-RSP into the
        /// service's responses, then releases the association.
        /// </summary>
        public void AddService(IVDicomService Service)
        {
            VDicomObject objCommand = Service.Request.CommandObject;
            string sSOPClassUID = objCommand.GetElement(0x0000, 0x0002).Data;
            VDicomPresentationContexts objAccepted = (VDicomPresentationContexts)m_Communication.Association.Accept.PresentationContexts;
            VDicomPresentationContext objContext = objAccepted.m_Contexts.Find(c => c.AbstractSyntax.UID == sSOPClassUID);
            if (objContext == null && objAccepted.m_Contexts.Count > 0) objContext = objAccepted.m_Contexts[0];
            if (objContext == null) throw new Exception("No accepted presentation context");

            objCommand.AddElement(objCommand.CreateDicomElement(0x0000, 0x0100, "US", 0x0001));
            objCommand.AddElement(objCommand.CreateDicomElement(0x0000, 0x0110, "US", ++m_nMessageID));
            objCommand.AddElement(objCommand.CreateDicomElement(0x0000, 0x0700, "US", 0));
            objCommand.AddElement(objCommand.CreateDicomElement(0x0000, 0x0800, "US", 0x0000));
            // CommandGroupLength: the length of the elements after it, encoded before it is added.
            objCommand.AddElement(objCommand.CreateDicomElement(0x0000, 0x0000, "UL", objCommand.Encode(false).Length));

            string sTransferSyntaxUID = ((VDicomSyntax)objContext.AcceptedTransferSyntax).UID;
            SendPData(objContext.m_nID, objCommand.Encode(false), true);
            SendPData(objContext.m_nID, Service.Request.DataSetObject.Encode(sTransferSyntaxUID != ImplicitVRLittleEndianUID), false);

            // The response's command set, from the command fragments up to the last one.
            MemoryStream Response = new MemoryStream();
            bool bLast = false;
            while (!bLast)
            {
                byte[] Body;
                if (ReceivePdu(out Body) != 0x04) throw new Exception("Unexpected PDU instead of the C-STORE response");
                for (int p = 0; p + 6 <= Body.Length; p += 4 + ReadBigEndian(Body, p))
                {
                    if ((Body[p + 5] & 0x01) == 0) continue;
                    Response.Write(Body, p + 6, ReadBigEndian(Body, p) - 2);
                    bLast |= (Body[p + 5] & 0x02) != 0;
                }
            }
            VDicomMessage objResponse = new VDicomMessage();
            objResponse.CommandObject.Parse(Response.ToArray());
            ((VDicomMessages)Service.Responses).m_Messages.Add(objResponse);

            SendPdu(0x05, new byte[4]);
            byte[] ReleaseBody;
            ReceivePdu(out ReleaseBody);
            Close();
        }

        private void Close()
        {
            m_Client.Close();
        }

        /// <summary>
        /// Sends the data as PDVs of P-DATA-TF PDUs, fragmented to the peer's maximum PDU length.
        /// </summary>
        private void SendPData(int nContextID, byte[] Data, bool bCommand)
        {
            int nMaxFragment = (m_nPeerMaxPduLength > 0 ? m_nPeerMaxPduLength : MaxPduLength) - 6;
            int p = 0;
            do
            {
                int nLength = Math.Min(nMaxFragment, Data.Length - p);
                bool bLast = p + nLength == Data.Length;
                MemoryStream Pdv = new MemoryStream();
                Pdv.Write(BigEndian(nLength + 2), 0, 4);
                Pdv.WriteByte((byte)nContextID);
                Pdv.WriteByte((byte)((bCommand ? 0x01 : 0x00) | (bLast ? 0x02 : 0x00)));
                Pdv.Write(Data, p, nLength);
                SendPdu(0x04, Pdv.ToArray());
                p += nLength;
            }
            while (p < Data.Length);
        }

        private void SendPdu(int nType, byte[] Body)
        {
            byte[] Header = new byte[6];
            Header[0] = (byte)nType;
            Buffer.BlockCopy(BigEndian(Body.Length), 0, Header, 2, 4);
            m_Stream.Write(Header, 0, 6);
            m_Stream.Write(Body, 0, Body.Length);
        }

        /// <summary>
        /// Reads one PDU and gives its type; an A-ABORT closes the connection and throws.
        /// </summary>
        private int ReceivePdu(out byte[] Body)
        {
            byte[] Header = ReadExactly(6);
            Body = ReadExactly(ReadBigEndian(Header, 2));
            if (Header[0] == 0x07)
            {
                Close();
                throw new Exception(String.Format("Association aborted by the peer (source {0}, reason {1})", Body[2], Body[3]));
            }
            return Header[0];
        }

        private byte[] ReadExactly(int nLength)
        {
            byte[] Data = new byte[nLength];
            for (int p = 0; p < nLength; )
            {
                int n = m_Stream.Read(Data, p, nLength - p);
                if (n == 0) throw new Exception("Connection closed by the peer");
                p += n;
            }
            return Data;
        }

        private static void WriteItem(MemoryStream Stream, int nType, byte[] Value)
        {
            Stream.WriteByte((byte)nType);
            Stream.WriteByte(0);
            Stream.WriteByte((byte)(Value.Length >> 8));
            Stream.WriteByte((byte)Value.Length);
            Stream.Write(Value, 0, Value.Length);
        }

        private static byte[] BigEndian(int nValue)
        {
            return new byte[] { (byte)(nValue >> 24), (byte)(nValue >> 16), (byte)(nValue >> 8), (byte)nValue };
        }

        private static int ReadBigEndian(byte[] Data, int p)
        {
            return Data[p] << 24 | Data[p + 1] << 16 | Data[p + 2] << 8 | Data[p + 3];
        }

        private static string RejectSourceName(int nSource)
        {
            switch (nSource)
            {
                case 1: return "DICOM UL service-user";
                case 2: return "DICOM UL service-provider (ACSE related function)";
                case 3: return "DICOM UL service-provider (Presentation related function)";
                default: return "unknown source " + nSource;
            }
        }

        private static string RejectReasonText(int nSource, int nReason)
        {
            switch (nSource * 256 + nReason)
            {
                case 0x101: return "no-reason-given";
                case 0x102: return "application-context-name-not-supported";
                case 0x103: return "calling-AE-title-not-recognized";
                case 0x107: return "called-AE-title-not-recognized";
                case 0x201: return "no-reason-given";
                case 0x202: return "protocol-version-not-supported";
                case 0x301: return "temporary-congestion";
                case 0x302: return "local-limit-exceeded";
                default: return "reserved reason " + nReason;
            }
        }
    }
}
