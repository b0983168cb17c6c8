/*
 * Keeps one QuickBooks Desktop session, opened through the QBFC QBSessionManager and stored in
 * HelpClass.oSession, and sends qbXML text over it. Process_QBRequest opens the session on first
 * use through OpenConnection_anyMode, so callers such as QBDAccount never open it themselves. The
 * session stays open across requests until Close_QBConnection ends it and clears oSession.
 * GetCompanyInfo reads the open session's company file and stores the qbXML version that every
 * request header uses, while a static stopwatch times each session for the log.
 */
using Interop.QBFC16;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Forms;

namespace QBDCls
{
    public class QBDConnection
    {
        #region Variables

        static NameValueCollection dicResult = new NameValueCollection();
        static Stopwatch _connectionOpenTime = new Stopwatch();
        #endregion

        #region Open

        /// <summary>
        /// Open Quickbooks Session
        /// </summary>
        /// <returns></returns>
        public static NameValueCollection OpenConnection_anyMode(string tag = "")
        {
            dicResult = new NameValueCollection();
            if (HelpClass.oSession == null)
            {
                QBSessionManager qbSesMng = new QBSessionManager();
                try
                {
                    HelpClass.WriteErrorLogs("Start QBSession: Starting New Session");

                    // BeginSession needs an open connection, and a failure in either step leaves
                    // oSession null so the next request tries again; the catch ends what began.
                    qbSesMng.OpenConnection("", "QuickBooks Syncronization v1.2");
                    // omMultiUser opens the company file named by HelpClass.QBCompanyFile in
                    // multi-user mode.
                    qbSesMng.BeginSession(HelpClass.QBCompanyFile, ENOpenMode.omMultiUser);

                    short pMajorVersion, pMinorVersion;
                    ENReleaseLevel releaseLevel;
                    short pBuildNumber;

                    // The version is read only for the log line below.
                    qbSesMng.GetVersion(out pMajorVersion, out pMinorVersion, out releaseLevel, out pBuildNumber);

                    HelpClass.SetQBSession(qbSesMng);
                    dicResult.Add("Status", "Session Created");

                    // Restart zeroes and starts the timer, so the time logged at close covers only
                    // the latest session.
                    _connectionOpenTime.Restart();
                    HelpClass.WriteErrorLogs($"Start QBSession: Complete, Major Ver: {pMajorVersion}, Tag: {tag}");
                }
                catch (Exception ex)
                {
                    try { qbSesMng.EndSession(); } catch { }
                    try { qbSesMng.CloseConnection(); } catch { }
                    dicResult.Add("Status", "Error:" + ex.Message);
                    HelpClass.WriteErrorLogs($"Start QBSession: Exception: {ex.Message}");
                    HelpClass.WriteErrorLogs($"Start QBSession: Tag: {tag}");
                }
            }
            return dicResult;
        }

        #endregion

        #region Close

        /// <summary>
        /// Close Quick Books connection ober made using session manager object.
        /// </summary>
        /// <returns></returns>
        public static NameValueCollection Close_QBConnection()
        {
            try
            {
                dicResult = new NameValueCollection();
                if (HelpClass.oSession != null)
                {
                    // The session must end before the connection closes; the connection is closed
                    // and oSession cleared even when ending fails, so the next request opens a new one.
                    try { HelpClass.oSession.EndSession(); }
                    finally { HelpClass.oSession.CloseConnection(); HelpClass.NullCurrentSession(); }
                    dicResult.Add("Status", "Session Destroyed");

                    _connectionOpenTime.Stop();
                    HelpClass.WriteErrorLogs($"Close QBSession: Complete, Total Time Open: {_connectionOpenTime.Elapsed.TotalSeconds} seconds");
                }
            }
            catch (Exception ex)
            {
                HelpClass.WriteErrorLogs($"Close QBSession: Exception: {ex.Message}");
            }

            return dicResult;
        }

        /// <summary>
        /// Close the given Quickbooks session.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static NameValueCollection Close_QBConnection(QBSessionManager session)
        {
            try
            {
                dicResult = new NameValueCollection();
                if (session != null)
                {
                    session.EndSession();
                    session.CloseConnection();
                    session = null;
                    dicResult.Add("Status", "Session Destroyed");

                    _connectionOpenTime.Stop();
                    HelpClass.WriteErrorLogs($"Close QBSession: Complete, Total Time Open: {_connectionOpenTime.Elapsed.TotalSeconds} seconds");
                }
            }
            catch (Exception ex)
            {
                HelpClass.WriteErrorLogs($"Close QBSession: Exception: {ex.Message}");
            }

            return dicResult;
        }

        #endregion

        #region GET COMPANY INFO
        /// <summary>
        /// Needs an open session; with oSession null the call throws, a message box shows the error
        /// and the collection returns empty. The version stored in HelpClass.QBVersion goes into
        /// the qbxml header of every request.
        /// </summary>
        public static NameValueCollection GetCompanyInfo(string QBVersion)
        {
            try
            {
                dicResult = new NameValueCollection(); HelpClass.QBCompanyFile = HelpClass.oSession.GetCurrentCompanyFileName();
                HelpClass.QBVersion = QBVersion.ToString();
                dicResult.Add("Path", HelpClass.oSession.GetCurrentCompanyFileName());
                dicResult.Add("Version", QBVersion.ToString());
                return dicResult;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); return dicResult; }

        }
        #endregion

        #region COMMON FUNCTIONS

        /// <summary>
        /// Processes The request to quickbooks
        /// </summary>
        /// <param name="QBRequest">Quickbooks Request: Retrun from the Function</param>
        /// <returns></returns>
        public static string Process_QBRequest(string QBRequest)
        {
            dicResult = new NameValueCollection(); string Resp = "";
            try
            {
                if (HelpClass.oSession == null)
                {
                    OpenConnection_anyMode();
                }
                IMsgSetResponse oMsgSetResponse = HelpClass.oSession.DoRequestsFromXMLString(QBRequest);
                // A null response set becomes the text "Error: Null Response" rather than null.
                Resp = oMsgSetResponse?.ToXMLString() ?? "Error: Null Response";
                HelpClass.WriteErrorLogs($"Process_QBRequest: Returning Response");
                return Resp;
            }
            catch (Exception ex)
            {
                HelpClass.WriteErrorLogs($"Process_QBRequest: {ex.Message}");
                throw new Exception($"Process Request Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes a "Sync" log line with the type, the id and the local time, then sends the
        /// request unchanged.
        /// </summary>
        public static string Process_QBRequest(string QBRequest, string type, string pkId)
        {
            string logString = $"Sync {type}: {pkId}, TimeStamp: {DateTime.Now}";
            HelpClass.WriteErrorLogs(logString);

            return Process_QBRequest(QBRequest);
        }


        #endregion

    }
}
