/*
 * Exercises the session handling and helpers in QBDConnection and HelpClass. It covers opening a
 * session on the company file in Folder, reading its path and version, sending raw qbXML, and
 * replacing and closing sessions. It also covers writing the dated log, checking reply status and
 * converting dates. Sessions live in static HelpClass state, oSession for the current one and
 * SessionList for those opened. That shared state is why the session test walks a fixed order of
 * open, replace, close and null calls.
 */
using System;
using System.Globalization;
using System.IO;
using Interop.QBFC16;
using QBDCls;
using Xunit;

namespace QBDCls.Tests
{
    public class SessionTests : CompanyTest
    {
        /// <summary>
        /// A minimal qbXML account query with onError set to continueOnError. It is sent both
        /// without and with an entity name and key.
        /// </summary>
        private const string AccountQuery = "<?xml version=\"1.0\" ?><?qbxml version=\"16.0\"?><QBXML><QBXMLMsgsRq onError=\"continueOnError\"><AccountQueryRq requestID=\"0\"></AccountQueryRq></QBXMLMsgsRq></QBXML>";

        [Fact]
        public void OpenConnection_anyMode_OpensTheCompanyFileOrReportsWhyNot()
        {
            // A missing company file must give an Error status and leave no current session.
            HelpClass.QBCompanyFile = Folder + "missing.xml";
            Assert.StartsWith("Error:", QBDConnection.OpenConnection_anyMode()["Status"]);
            Assert.Null(HelpClass.oSession);

            HelpClass.QBCompanyFile = Folder + "company.xml";
            Assert.Equal("Session Created", QBDConnection.OpenConnection_anyMode()["Status"]);
            Assert.NotNull(HelpClass.oSession);
        }

        [Fact]
        public void GetCompanyInfo_GivesPathAndVersionOfTheOpenSession()
        {
            QBDConnection.OpenConnection_anyMode();
            // The version passed in is echoed in the result and stored in HelpClass.QBVersion.
            var info = QBDConnection.GetCompanyInfo("13.0");
            Assert.Equal(Folder + "company.xml", info["Path"]);
            Assert.Equal("13.0", info["Version"]);
            Assert.Equal("13.0", HelpClass.QBVersion);
        }

        [Fact]
        public void Process_QBRequest_OpensASessionAndReturnsTheReply()
        {
            // No session is opened beforehand, so Process_QBRequest must open one itself.
            Assert.Contains("<Name>Checking</Name>", QBDConnection.Process_QBRequest(AccountQuery));
            Assert.NotNull(HelpClass.oSession);
            // Passing an entity name and a key writes a Sync line naming that key to the dated log
            // in Folder.
            Assert.Contains("statusCode=\"0\"", QBDConnection.Process_QBRequest(AccountQuery, "Account", "pk-7"));
            Assert.Contains("Sync Account: pk-7", File.ReadAllText(Directory.GetFiles(Folder, "*-Log.txt")[0]));
            // Text that is not qbXML raises a plain Exception whose message carries this prefix.
            var error = Assert.Throws<Exception>(() => QBDConnection.Process_QBRequest("not qbXML"));
            Assert.StartsWith("Process Request Exception:", error.Message);
        }

        [Fact]
        public void Sessions_AreClosedAndListedAsTheirCommentsSay()
        {
            QBDConnection.OpenConnection_anyMode();
            var first = HelpClass.oSession;
            // A second session on the same file in multi-user mode, opened directly so it can be
            // swapped in as the current session.
            var second = new QBSessionManager();
            second.OpenConnection("", "test");
            second.BeginSession(HelpClass.QBCompanyFile, ENOpenMode.omMultiUser);

            // Replacing the session closes the old one and drops it from the list.
            HelpClass.SetQBSession(second);
            Assert.Same(second, HelpClass.oSession);
            // The test treats an InvalidOperationException from GetCurrentCompanyFileName as the
            // sign that a session was closed.
            Assert.Throws<InvalidOperationException>(() => first.GetCurrentCompanyFileName());
            Assert.DoesNotContain(first, HelpClass.SessionList);

            // Closing a given session leaves oSession set; NullCurrentSession then drops it.
            Assert.Equal("Session Destroyed", QBDConnection.Close_QBConnection(second)["Status"]);
            Assert.Same(second, HelpClass.oSession);
            HelpClass.NullCurrentSession();
            Assert.Null(HelpClass.oSession);
            Assert.DoesNotContain(second, HelpClass.SessionList);

            // CloseAllSessions closes the listed sessions and removes them.
            QBDConnection.OpenConnection_anyMode();
            var third = HelpClass.oSession;
            HelpClass.CloseAllSessions();
            Assert.DoesNotContain(third, HelpClass.SessionList);
            Assert.Throws<InvalidOperationException>(() => third.GetCurrentCompanyFileName());

            // CloseQBSession closes the current session through the connection.
            HelpClass.NullCurrentSession();
            QBDConnection.OpenConnection_anyMode();
            HelpClass.CloseQBSession();
            Assert.Equal("Session Destroyed", HelpClass.retMessage["Status"]);
            Assert.Null(HelpClass.oSession);
        }

        [Fact]
        public void WriteErrorLogs_AppendsToTheDatedLogInTheFolder()
        {
            HelpClass.WriteErrorLogs("first message");
            HelpClass.WriteErrorLogs("Prefix", "second message");
            // The log file name joins year, month and day without zero padding, so the seventh
            // month appears as 7, not 07.
            string log = File.ReadAllText(Folder + DateTime.Today.Year + "-" + DateTime.Today.Month + "-" + DateTime.Today.Day + "-Log.txt");
            Assert.Contains("first message", log);
            // The two-argument form joins its prefix and its message with a spaced dash.
            Assert.Contains("Prefix - second message", log);
        }

        [Fact]
        public void CheckQBResponse_Error_ReportsOnlyErrorsAndMissingPaths()
        {
            string Reply(string severity) => "<QBXML><QBXMLMsgsRs><AccountQueryRs statusCode=\"1\" statusSeverity=\"" + severity + "\" statusMessage=\"Text\"/></QBXMLMsgsRs></QBXML>";
            const string path = "QBXML//QBXMLMsgsRs//AccountQueryRs";
            // Info and Warn replies give an empty string. Only Error gives the status message,
            // with a leading space. A path missing from the reply gives a string starting with
            // Error :.
            Assert.Equal("", HelpClass.CheckQBResponse_Error(Reply("Info"), path));
            Assert.Equal("", HelpClass.CheckQBResponse_Error(Reply("Warn"), path));
            Assert.Equal(" Quick Book Error:Text", HelpClass.CheckQBResponse_Error(Reply("Error"), path));
            Assert.StartsWith("Error :", HelpClass.CheckQBResponse_Error(Reply("Info"), "QBXML//QBXMLMsgsRs//BillQueryRs"));
        }

        [Fact]
        public void ConvertDate_GivesQbXmlDatesWithTheirFallbacks()
        {
            // A date written in the current culture becomes year-month-day with two-digit parts in
            // both converters.
            string date = new DateTime(2024, 7, 3).ToString(CultureInfo.CurrentCulture);
            Assert.Equal("2024-07-03", HelpClass.ConvertDate_QBFormat(date));
            Assert.Equal("2024-07-03", HelpClass.ConvertDate_QbFormatForReceipt(date));
            // ConvertDate_QBFormat reorders and pads the month/day/year parts without checking the
            // date, so a month of 13 or a day of 32 passes through. The receipt converter returns
            // an empty string for the same input. Text with no such parts gives an empty string.
            Assert.Equal("2024-13-25", HelpClass.ConvertDate_QBFormat("13/25/2024"));
            Assert.Equal("", HelpClass.ConvertDate_QbFormatForReceipt("13/25/2024"));
            Assert.Equal("2024-03-32", HelpClass.ConvertDate_QBFormat("3/32/2024"));
            Assert.Equal("", HelpClass.ConvertDate_QBFormat("not a date"));
        }
    }
}
