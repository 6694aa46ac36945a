namespace VCOMPCONFIGLib {
    using System;

    /// <summary>
    /// The coclass interface of IVConfigFile.
    /// </summary>
    public interface VConfigFile : IVConfigFile {
    }

    /// <summary>
    /// No member of the OS information object is called here.
    /// </summary>
    public interface VOsInfo {
    }
}
