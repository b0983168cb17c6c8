// Stand-in for QuickBooks Desktop and its QBFC16 COM library, written from the calls QBDCls makes;
// it is not their code. The company file is an XML file of qbXML Ret records kept by CompanyStore.
using System;
using System.IO;

namespace Interop.QBFC16
{
    public enum ENOpenMode { omMultiUser }

    public enum ENReleaseLevel { }

    public interface IMsgSetResponse
    {
        string ToXMLString();
    }

    public class QBSessionManager
    {
        private bool _connected;
        private string _companyFile;

        public void OpenConnection(string appID, string appName)
        {
            _connected = true;
        }

        /// <summary>
        /// Opens the company file; throws, as QuickBooks does, when there is no connection or the
        /// file cannot be opened.
        /// </summary>
        public void BeginSession(string qbFile, ENOpenMode openMode)
        {
            if (!_connected) throw new InvalidOperationException("OpenConnection must be called before BeginSession.");
            if (string.IsNullOrEmpty(qbFile) || !File.Exists(qbFile))
                throw new FileNotFoundException("Could not open the company file \"" + qbFile + "\".", qbFile);
            CompanyStore.Open(qbFile);
            _companyFile = qbFile;
        }

        public void GetVersion(out short majorVersion, out short minorVersion, out ENReleaseLevel releaseLevel, out short buildNumber)
        {
            majorVersion = 16;
            minorVersion = 0;
            releaseLevel = default;
            buildNumber = 0;
        }

        public string GetCurrentCompanyFileName()
        {
            if (_companyFile == null) throw new InvalidOperationException("No session has begun.");
            return _companyFile;
        }

        public IMsgSetResponse DoRequestsFromXMLString(string qbXMLRequest)
        {
            if (_companyFile == null) throw new InvalidOperationException("No session has begun.");
            return new MsgSetResponse(CompanyStore.Open(_companyFile).Process(qbXMLRequest));
        }

        public void EndSession()
        {
            _companyFile = null;
        }

        public void CloseConnection()
        {
            _connected = false;
        }

        private class MsgSetResponse : IMsgSetResponse
        {
            private readonly string _xml;

            public MsgSetResponse(string xml) { _xml = xml; }

            public string ToXMLString() { return _xml; }
        }
    }
}
