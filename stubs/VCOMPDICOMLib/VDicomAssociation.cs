// Replacement in stubs/ for the outside COM DICOM component (VCOMPDICOMLib), written from its
// callers: the services, messages, association and presentation contexts of a DICOM SCU
// (DICOM PS3.7, PS3.8).
using System.Collections;
using System.Collections.Generic;

namespace VCOMPDICOMLib
{
    /// <summary>
    /// A DIMSE service: the request to send and the responses received.
    /// </summary>
    public class VDicomService : IVDicomService
    {
        private VDicomMessage m_Request = new VDicomMessage();
        private VDicomMessages m_Responses = new VDicomMessages();

        public IVDicomMessage Request
        {
            get { return m_Request; }
        }

        public IVDicomMessages Responses
        {
            get { return m_Responses; }
        }
    }

    /// <summary>
    /// A DIMSE message: its command set and its data set.
    /// </summary>
    public class VDicomMessage : IVDicomMessage
    {
        private VDicomObject m_CommandObject = new VDicomObject();
        private VDicomObject m_DataSetObject = new VDicomObject();

        public VDicomObject CommandObject
        {
            get { return m_CommandObject; }
        }

        public VDicomObject DataSetObject
        {
            get { return m_DataSetObject; }
        }
    }

    /// <summary>
    /// Messages, 1-based.
    /// </summary>
    public class VDicomMessages : IVDicomMessages
    {
        internal List<IVDicomMessage> m_Messages = new List<IVDicomMessage>();

        public int Count
        {
            get { return m_Messages.Count; }
        }

        public IVDicomMessage this[int nIndex]
        {
            get { return m_Messages[nIndex - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Messages.GetEnumerator();
        }
    }

    /// <summary>
    /// The communication of an SCU with its peer.
    /// </summary>
    public class VDicomCommunication
    {
        private VDicomAssociation m_Association = new VDicomAssociation();

        public VDicomAssociation Association
        {
            get { return m_Association; }
        }
    }

    /// <summary>
    /// The association: what was requested, and the peer's acceptance or rejection.
    /// </summary>
    public class VDicomAssociation
    {
        private VDicomAssociateRQ m_Request = new VDicomAssociateRQ();
        private VDicomAssociateAC m_Accept = new VDicomAssociateAC();

        public IVDicomAssociateRQ Request
        {
            get { return m_Request; }
        }

        public int IsAccepted { get; internal set; }

        public VDicomAssociateAC Accept
        {
            get { return m_Accept; }
        }

        public VDicomAssociateRJ Reject { get; internal set; }
    }

    /// <summary>
    /// The A-ASSOCIATE-RQ to send.
    /// </summary>
    public class VDicomAssociateRQ : IVDicomAssociateRQ
    {
        private VDicomPresentationContexts m_PresentationContexts = new VDicomPresentationContexts();

        public string CalledAETitle { get; set; }
        public string CallingAETitle { get; set; }

        public IVDicomPresentationContexts PresentationContexts
        {
            get { return m_PresentationContexts; }
        }
    }

    /// <summary>
    /// The A-ASSOCIATE-AC received: the presentation contexts the peer accepted.
    /// </summary>
    public class VDicomAssociateAC
    {
        private VDicomPresentationContexts m_PresentationContexts = new VDicomPresentationContexts();

        public IVDicomPresentationContexts PresentationContexts
        {
            get { return m_PresentationContexts; }
        }
    }

    /// <summary>
    /// The A-ASSOCIATE-RJ received, as text from the tables of PS3.8 9.3.4.
    /// </summary>
    public class VDicomAssociateRJ
    {
        public string SourceName { get; internal set; }
        public string ReasonText { get; internal set; }
    }

    /// <summary>
    /// Presentation contexts; Add gives each the next odd ID.
    /// </summary>
    public class VDicomPresentationContexts : IVDicomPresentationContexts
    {
        internal List<VDicomPresentationContext> m_Contexts = new List<VDicomPresentationContext>();

        public IVDicomPresentationContext Add(string bstrAbstractSyntaxUID)
        {
            VDicomPresentationContext objContext = new VDicomPresentationContext(2 * m_Contexts.Count + 1, bstrAbstractSyntaxUID);
            m_Contexts.Add(objContext);
            return objContext;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Contexts.GetEnumerator();
        }
    }

    /// <summary>
    /// A presentation context: its ID, abstract syntax, proposed transfer syntaxes and, once
    /// accepted, the accepted one.
    /// </summary>
    public class VDicomPresentationContext : IVDicomPresentationContext
    {
        internal int m_nID;
        private VDicomSyntax m_AbstractSyntax;
        private VDicomTransferSyntaxes m_TransferSyntaxes = new VDicomTransferSyntaxes();

        internal VDicomPresentationContext(int nID, string sAbstractSyntaxUID)
        {
            m_nID = nID;
            m_AbstractSyntax = new VDicomSyntax(sAbstractSyntaxUID);
        }

        public IVDicomAbstractSyntax AbstractSyntax
        {
            get { return m_AbstractSyntax; }
        }

        public IVDicomTransferSyntaxes TransferSyntaxes
        {
            get { return m_TransferSyntaxes; }
        }

        public IVDicomTransferSyntax AcceptedTransferSyntax { get; set; }
    }

    /// <summary>
    /// The transfer syntaxes proposed for a presentation context.
    /// </summary>
    public class VDicomTransferSyntaxes : IVDicomTransferSyntaxes
    {
        internal List<VDicomSyntax> m_Syntaxes = new List<VDicomSyntax>();

        public void Add(string bstrUID)
        {
            m_Syntaxes.Add(new VDicomSyntax(bstrUID));
        }

        public IEnumerator GetEnumerator()
        {
            return m_Syntaxes.GetEnumerator();
        }
    }

    /// <summary>
    /// An abstract or transfer syntax, by its UID.
    /// </summary>
    public class VDicomSyntax : IVDicomAbstractSyntax, IVDicomTransferSyntax
    {
        private string m_sUID;

        internal VDicomSyntax(string sUID)
        {
            m_sUID = sUID;
        }

        public string UID
        {
            get { return m_sUID; }
        }
    }
}
