/*
 * Holds process-wide static state for a QuickBooks (QBFC16) link: the current session, a list of
 * every session registered, a log folder, and shared DataTables for customer, account, vendor,
 * item, class, invoice and bill-payment data. SetQBSession closes any current session through
 * QBDConnection before storing the new one and appending it to SessionList. NullCurrentSession
 * drops the current reference without closing it, and CloseAllSessions closes whatever non-null
 * entries remain. The class also appends dated log lines, reads the status attributes of
 * QuickBooks response XML, and rewrites dates as year-month-day strings. Logging errors are shown
 * in a message box and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

namespace QBDCls
{

    public class HelpClass
    {
        /// <summary>
        /// Backing field for oSession. Only SetQBSession assigns it and only NullCurrentSession
        /// clears it. Closing a session elsewhere in this class leaves this reference in place.
        /// </summary>
        private static Interop.QBFC16.QBSessionManager _session = null;
        /// <summary>
        /// Every session passed to SetQBSession is appended without a duplicate check. An entry
        /// leaves the list only through NullCurrentSession (the current one) or through
        /// CloseAllSessions when its close reports no error.
        /// </summary>
        public static List<Interop.QBFC16.QBSessionManager> SessionList = new List<Interop.QBFC16.QBSessionManager>();
        public static string QBCompanyFile = "";
        public static string QBVersion = "";
        /// <summary>
        /// Log file names are appended to this path with no separator, so the value must end in a
        /// backslash. DefaultFolderPath restores exactly this string.
        /// </summary>
        private static string _folderPath = "C:\\ProgramData\\DaldaRix\\QB_Link\\Logs\\";

        /// <summary>
        /// Receives the result of the last CloseQBSession call. Code here reads only its "Status"
        /// entry.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection retMessage = new System.Collections.Specialized.NameValueCollection();
        /// <summary>
        /// Read-only view of the current session. It is null before the first SetQBSession and
        /// after NullCurrentSession.
        /// </summary>
        public static Interop.QBFC16.QBSessionManager oSession
        {
            get { return _session; }
        }
        /// <summary>
        /// Appends one line, "&lt;local timestamp&gt; - &lt;message&gt;", to a per-day file under
        /// _folderPath. The folder is created on first use, and the file is opened and closed on
        /// each call.
        /// </summary>
        public static void WriteErrorLogs(String Message)
        {
            try
            {
                // Month and day are not zero-padded, so a single-digit month or day gives a
                // one-digit part in the file name. The whole date comes from the local clock.
                String logFileName = DateTime.Today.Year.ToString() + "-" + DateTime.Today.Month.ToString() + "-" + DateTime.Today.Day.ToString();
                String pathString = _folderPath;

                if (!Directory.Exists(pathString))
                {
                    Directory.CreateDirectory(pathString);
                }

                // AppendText creates the file if it does not exist, so the first message of a day
                // starts a new file.
                StreamWriter logFile = File.AppendText(pathString + logFileName + "-" + "Log.txt");
                logFile.WriteLine(DateTime.Now.ToString() + " - " + Message);
                logFile.Close();
                logFile.Dispose();
            }
            catch (Exception e)
            {
                // Any failure, such as a bad path or denied access, ends in a message box. Callers
                // never receive an exception from logging, and the message is not written
                // anywhere.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Joins both parts with " - " before the timestamp is added, giving lines like
        /// "&lt;time&gt; - &lt;prepend&gt; - &lt;message&gt;".
        /// </summary>
        public static void WriteErrorLogs(string prepend, string message)
        {
            WriteErrorLogs($"{prepend} - {message}");
        }

        /// <summary>
        /// Stored as given, with no check. It needs a trailing backslash because the file name is
        /// concatenated directly onto it.
        /// </summary>
        public static void SetFolderPath(string newPath)
        {
            _folderPath = newPath;
        }

        public static void DefaultFolderPath()
        {
            _folderPath = "C:\\ProgramData\\DaldaRix\\QB_Link\\Logs\\";
        }

        /// <summary>
        /// When a session is already current, CloseQBSession runs first. That call neither clears
        /// _session nor removes the old entry from SessionList. The old reference is replaced only
        /// by the assignment below, and the old entry stays in the list.
        /// </summary>
        public static void SetQBSession(Interop.QBFC16.QBSessionManager session)
        {
            if (oSession != null) { CloseQBSession(); }
            _session = session;
            SessionList.Add(session);
        }

        /// <summary>
        /// Forgets the current session without closing its connection. IndexOf removes only the
        /// first matching entry, so a session added twice leaves one copy in SessionList. With no
        /// current session, nothing changes.
        /// </summary>
        public static void NullCurrentSession()
        {
            if (oSession != null)
            {
                var removeIndex = SessionList.IndexOf(oSession);
                if (removeIndex > -1)
                {
                    SessionList.RemoveAt(removeIndex);
                }
                _session = null;
            }

        }

        /// <summary>
        /// Tries to close each non-null session in SessionList, logging the totals before and
        /// after. Null entries and sessions whose close reports an error stay in the list. _session
        /// is not cleared here, even when the current session is among those closed.
        /// </summary>
        public static void CloseAllSessions()
        {
            WriteErrorLogs("Session Management: Closing All Sessions:");
            WriteErrorLogs($"Session Management: {SessionList.Count} Total Sessions In List");
            WriteErrorLogs($"Session Management: {SessionList.Where(w => w == null)?.Count() ?? -1} Nulls In List");
            int closedSessions = 0;
            if (SessionList.Count > 0)
            {
                // The snapshot taken by ToList lets the loop call RemoveAt on SessionList without
                // breaking enumeration. The nulls are filtered out before any close call.
                var nonNullSessions = SessionList.Where(w => w != null).ToList();
                foreach (var session in nonNullSessions)
                {
                    // The index is looked up again for each session because earlier removals shift
                    // later positions. For example, after index 0 is removed, the entry that was
                    // at 2 is now at 1.
                    var removeIndex = SessionList.IndexOf(session);
                    var response = QBDConnection.Close_QBConnection(session);
                    // Success is judged only by the absence of the text "Error:" in the Status
                    // entry of the returned collection.
                    if (!response["Status"].Contains("Error:"))
                    {
                        if (removeIndex > -1)
                        {
                            closedSessions++;
                            SessionList.RemoveAt(removeIndex);
                        }
                    }
                }
            }
            WriteErrorLogs($"Session Management: {closedSessions} Sessions Successfully Closed");
        }

        /// <summary>
        /// Closes through the parameterless Close_QBConnection overload, and only when a current
        /// session exists. An error status is shown to the user. An exception is written to the log
        /// instead, so callers see neither.
        /// </summary>
        public static void CloseQBSession()
        {
            try
            {
                if (oSession != null)
                {
                    retMessage = QBDConnection.Close_QBConnection();
                    if (retMessage["Status"].Contains("Error:")) MessageBox.Show("Close QuickBook Session Error:" + retMessage["Status"].ToString());
                }
            }
            catch (Exception er)
            {
                WriteErrorLogs("Error: Close QuickBook Session. Message:" + er.Message);
            }
        }

        /// <summary>
        /// Returns "" when the first node matched by XPath does not have statusSeverity "Error". It
        /// returns " Quick Book Error:" plus statusMessage when severity is "Error", and an "Error
        /// :" text when any step throws. Callers can treat an empty result as success.
        /// </summary>
        public static string CheckQBResponse_Error(string QBResponse, string XPath)
        {
            // Records the last step that completed, so the failure text shows where parsing
            // stopped. If XPath matches nothing, oRow[0] is null and reading Attributes throws, so
            // the message ends with "Selected Nodes". A missing statusSeverity attribute ends it
            // with "Pulled Attributes".
            var progress = "Start";
            string msg = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(QBResponse);
                progress = "Loaded XML";
                XmlNodeList oRow = xmlDoc.SelectNodes(XPath);
                progress = "Selected Nodes";
                XmlAttributeCollection xroot = oRow[0].Attributes;
                progress = "Pulled Attributes";
                if (xroot["statusSeverity"].Value == "Error")
                {
                    // The text keeps its leading space as written, so callers can append it
                    // directly to other text.
                    msg = " Quick Book Error:" + xroot["statusMessage"].Value;
                }
                progress = "Checked Severity";
            }
            catch (Exception e)
            {
                WriteErrorLogs($"CheckQBResponse_Error:" + e.Message);
                msg = "Error :" + e.Message + ", CheckQBResponse For Error " + progress;
            }
            return msg;
        }

        /// <summary>
        /// Same conversion as ConvertDate_QBFormat but without the slash fallback. Any parse
        /// failure is logged and "" is returned. A null input does not fail: Convert.ToDateTime
        /// returns DateTime.MinValue, giving "1-01-01".
        /// </summary>
        public static string ConvertDate_QbFormatForReceipt(string Date)
        {
            string NEW_Date = "";
            try
            {
                var OrgDate = Convert.ToDateTime(Date);
                // Parsing follows the current culture. Month and day are padded to two digits (3
                // becomes "03", 12 stays "12"), but the year is not padded.
                NEW_Date = OrgDate.Year.ToString() + "-" + Convert.ToString(OrgDate.Month.ToString().Length == 1 ? "0" + OrgDate.Month.ToString() : OrgDate.Month.ToString()) + "-" + Convert.ToString(OrgDate.Day.ToString().Length == 1 ? "0" + OrgDate.Day.ToString() : OrgDate.Day.ToString());
            }
            catch (Exception er)
            {
                WriteErrorLogs("ConvertDate_QbFormatForReceipt:" + er.Message);
            }

            return NEW_Date;
        }

        /// <summary>
        /// Parses with the current culture and formats as year-month-day with a two-digit month and
        /// day. For example, a value that parses to the 7th of March gives "YYYY-03-07".
        /// </summary>
        public static string ConvertDate_QBFormat(string Date)
        {
            string NEW_Date = "";
            try
            {
                var OrgDate = Convert.ToDateTime(Date);
                NEW_Date = OrgDate.Year.ToString() + "-" + Convert.ToString(OrgDate.Month.ToString().Length == 1 ? "0" + OrgDate.Month.ToString() : OrgDate.Month.ToString()) + "-" + Convert.ToString(OrgDate.Day.ToString().Length == 1 ? "0" + OrgDate.Day.ToString() : OrgDate.Day.ToString());
            }
            catch (Exception A)
            {
                WriteErrorLogs("Date" + A.Message);
                string[] dateArr = Date.Split('/');
                // Reached only when Convert.ToDateTime fails. This fallback assumes month/day/year
                // split on '/', so "3/7/2024" gives "2024-03-07". Input with fewer than three parts
                // gives "".
                if (dateArr.Length >= 3)
                    NEW_Date = dateArr[2].ToString() + '-' + dateArr[0].PadLeft(2, '0') + '-' + dateArr[1].PadLeft(2, '0');
            }


            return NEW_Date;
        }

        #region "Load Tables"
        /// <summary>
        /// Shared tables that other code fills and reads. Clear_Intialize_Table replaces the
        /// instance in each of these fields except dtSetting, which has no case there and keeps the
        /// table created here.
        /// </summary>
        public static DataTable dtSetting = new DataTable();
        public static DataTable dtSalesTaxCode = new DataTable();
        public static DataTable dtAccount = new DataTable();
        public static DataTable dtCustomer = new DataTable();
        public static DataTable dtVendor = new DataTable();
        public static DataTable dtItem = new DataTable();
        public static DataTable dtQBMaster = new DataTable();
        public static DataTable dtQBChild = new DataTable();
        public static DataTable dtClass = new DataTable();
        public static DataTable dtBillPay = new DataTable();
        /// <summary>
        /// Rebuilds the schema for one entity code: CUST, ACC, SALESTAX, VENDOR, RI, INV, CLS or
        /// BILLPAY. An unknown code changes nothing. Every column is an untyped string column.
        /// </summary>
        public static void Clear_Intialize_Table(String Type)
        {
            // Only the table named by Type is reset; the others keep their rows.
            switch (Type)
            {
                // A new DataTable object is assigned rather than the old one being cleared. Any
                // reference taken earlier still points at the old table and its rows.
                case "CUST":
                    dtCustomer = new DataTable();
                    dtCustomer.Columns.Add(new DataColumn("ListID"));
                    dtCustomer.Columns.Add(new DataColumn("TimeCreated"));
                    dtCustomer.Columns.Add(new DataColumn("TimeModified"));
                    dtCustomer.Columns.Add(new DataColumn("EditSequence"));
                    dtCustomer.Columns.Add(new DataColumn("Name"));
                    dtCustomer.Columns.Add(new DataColumn("ParentRef"));
                    dtCustomer.Columns.Add(new DataColumn("ParentRefName"));
                    dtCustomer.Columns.Add(new DataColumn("FullName"));
                    dtCustomer.Columns.Add(new DataColumn("IsActive"));
                    dtCustomer.Columns.Add(new DataColumn("Email"));
                    dtCustomer.Columns.Add(new DataColumn("CompanyName"));
                    dtCustomer.Columns.Add(new DataColumn("FirstName"));
                    dtCustomer.Columns.Add(new DataColumn("LastName"));
                    dtCustomer.Columns.Add(new DataColumn("Phone"));
                    dtCustomer.Columns.Add(new DataColumn("Terms"));
                    dtCustomer.Columns.Add(new DataColumn("Address1"));
                    dtCustomer.Columns.Add(new DataColumn("Address2"));
                    dtCustomer.Columns.Add(new DataColumn("City"));
                    dtCustomer.Columns.Add(new DataColumn("State"));
                    dtCustomer.Columns.Add(new DataColumn("PostalCode"));
                    dtCustomer.Columns.Add(new DataColumn("Country"));
                    dtCustomer.Columns.Add(new DataColumn("Other"));
                    dtCustomer.Columns.Add(new DataColumn("RTQBID"));
                    break;

                // Five columns. ParentAccount is a single string column, with no separate id and
                // name pair as the customer and class tables have.
                case "ACC":
                    dtAccount = new DataTable();
                    dtAccount.Columns.Add(new DataColumn("ListID"));
                    dtAccount.Columns.Add(new DataColumn("Name"));
                    dtAccount.Columns.Add(new DataColumn("AccountType"));
                    dtAccount.Columns.Add(new DataColumn("ParentAccount"));
                    dtAccount.Columns.Add(new DataColumn("IsActive"));
                    break;

                case "SALESTAX":
                    dtSalesTaxCode = new DataTable();
                    dtSalesTaxCode.Columns.Add(new DataColumn("ListID"));
                    dtSalesTaxCode.Columns.Add(new DataColumn("Name"));
                    dtSalesTaxCode.Columns.Add(new DataColumn("IsActive"));
                    break;

                case "VENDOR":
                    dtVendor = new DataTable();
                    dtVendor.Columns.Add(new DataColumn("ListID"));
                    dtVendor.Columns.Add(new DataColumn("TimeCreated"));
                    dtVendor.Columns.Add(new DataColumn("TimeModified"));
                    dtVendor.Columns.Add(new DataColumn("EditSequence"));
                    dtVendor.Columns.Add(new DataColumn("Name"));
                    dtVendor.Columns.Add(new DataColumn("CompanyName"));
                    dtVendor.Columns.Add(new DataColumn("FirstName"));
                    dtVendor.Columns.Add(new DataColumn("LastName"));
                    dtVendor.Columns.Add(new DataColumn("Phone"));
                    dtVendor.Columns.Add(new DataColumn("IsActive"));
                    dtVendor.Columns.Add(new DataColumn("Address1"));
                    dtVendor.Columns.Add(new DataColumn("Address2"));
                    dtVendor.Columns.Add(new DataColumn("City"));
                    dtVendor.Columns.Add(new DataColumn("State"));
                    dtVendor.Columns.Add(new DataColumn("PostalCode"));
                    dtVendor.Columns.Add(new DataColumn("Country"));
                    dtVendor.Columns.Add(new DataColumn("TermsRef"));
                    dtVendor.Columns.Add(new DataColumn("IsVendorEligibleFor1099"));
                    dtVendor.Columns.Add(new DataColumn("Email"));
                    dtVendor.Columns.Add(new DataColumn("VendorType"));
                    dtVendor.Columns.Add(new DataColumn("VendorTypeName"));
                    break;

                // In this table Name is the first column and ListID the second, unlike the other
                // tables. Positional column access must follow this order.
                case "RI":
                    dtItem = new DataTable();
                    dtItem.Columns.Add(new DataColumn("Name"));
                    dtItem.Columns.Add(new DataColumn("ListID"));
                    dtItem.Columns.Add(new DataColumn("Type"));
                    dtItem.Columns.Add(new DataColumn("EditSequence"));
                    dtItem.Columns.Add(new DataColumn("Price"));
                    dtItem.Columns.Add(new DataColumn("IsActive"));
                    break;

                // INV rebuilds two tables together: invoice headers in dtQBMaster and their lines
                // in dtQBChild. Both carry TxnID, so line rows can be matched to their header row.
                case "INV":
                    dtQBMaster = new DataTable();
                    dtQBMaster.Columns.Add(new DataColumn("TxnID"));
                    dtQBMaster.Columns.Add(new DataColumn("TimeCreated"));
                    dtQBMaster.Columns.Add(new DataColumn("TimeModified"));
                    dtQBMaster.Columns.Add(new DataColumn("EditSequence"));
                    dtQBMaster.Columns.Add(new DataColumn("TxnNumber"));
                    dtQBMaster.Columns.Add(new DataColumn("CustomerListID"));
                    dtQBMaster.Columns.Add(new DataColumn("CustomerFullName"));
                    dtQBMaster.Columns.Add(new DataColumn("ClassListID"));
                    dtQBMaster.Columns.Add(new DataColumn("ClassListName"));
                    dtQBMaster.Columns.Add(new DataColumn("ARAccountListID"));
                    dtQBMaster.Columns.Add(new DataColumn("ARAccountListName"));
                    dtQBMaster.Columns.Add(new DataColumn("TemplateListID"));
                    dtQBMaster.Columns.Add(new DataColumn("TemplateListName"));
                    dtQBMaster.Columns.Add(new DataColumn("TxnDate"));
                    dtQBMaster.Columns.Add(new DataColumn("RefNumber"));
                    dtQBMaster.Columns.Add(new DataColumn("status"));
                    dtQBMaster.Columns.Add(new DataColumn("IsPending"));
                    dtQBMaster.Columns.Add(new DataColumn("IsFinanceCharge"));
                    dtQBMaster.Columns.Add(new DataColumn("PONumber"));
                    dtQBMaster.Columns.Add(new DataColumn("total_amount"));
                    dtQBMaster.Columns.Add(new DataColumn("TermsListID"));
                    dtQBMaster.Columns.Add(new DataColumn("TermsFullName"));
                    dtQBMaster.Columns.Add(new DataColumn("CurrencyFullName"));
                    dtQBMaster.Columns.Add(new DataColumn("DueDate"));
                    dtQBMaster.Columns.Add(new DataColumn("ShipDate"));
                    dtQBMaster.Columns.Add(new DataColumn("Subtotal"));
                    dtQBMaster.Columns.Add(new DataColumn("SalesTaxListID"));
                    dtQBMaster.Columns.Add(new DataColumn("SalesTaxTotal"));
                    dtQBMaster.Columns.Add(new DataColumn("SalesTaxPercentage"));
                    dtQBMaster.Columns.Add(new DataColumn("AppliedAmount"));
                    dtQBMaster.Columns.Add(new DataColumn("BalanceRemaining"));
                    dtQBMaster.Columns.Add(new DataColumn("IsPaid"));
                    dtQBMaster.Columns.Add(new DataColumn("IsToBePrinted"));
                    dtQBMaster.Columns.Add(new DataColumn("IsToBeEmailed"));
                    dtQBMaster.Columns.Add(new DataColumn("BillAddress"));
                    dtQBMaster.Columns.Add(new DataColumn("ShipAddress"));
                    dtQBMaster.Columns.Add(new DataColumn("SalesTaxCode"));
                    dtQBMaster.Columns.Add(new DataColumn("ShipMethod"));
                    dtQBMaster.Columns.Add(new DataColumn("Memo"));
                    dtQBMaster.Columns.Add(new DataColumn("InvoiceRefNumber"));

                    // Reset in the same case as dtQBMaster, so header and line rows are always
                    // cleared together and never out of step.
                    dtQBChild = new DataTable();
                    dtQBChild.Columns.Add(new DataColumn("TxnID"));
                    dtQBChild.Columns.Add(new DataColumn("TxnLineID"));
                    dtQBChild.Columns.Add(new DataColumn("ItemFullName"));
                    dtQBChild.Columns.Add(new DataColumn("ItemListID"));
                    dtQBChild.Columns.Add(new DataColumn("Description"));
                    dtQBChild.Columns.Add(new DataColumn("Quantity"));
                    dtQBChild.Columns.Add(new DataColumn("ClassListID"));
                    dtQBChild.Columns.Add(new DataColumn("ClassListName"));
                    dtQBChild.Columns.Add(new DataColumn("Rate"));
                    dtQBChild.Columns.Add(new DataColumn("Amount"));
                    dtQBChild.Columns.Add(new DataColumn("SalesTaxCodeName"));
                    dtQBChild.Columns.Add(new DataColumn("SalesTaxCodeFullName"));
                    dtQBChild.Columns.Add(new DataColumn("SiteID"));
                    dtQBChild.Columns.Add(new DataColumn("SiteName"));
                    break;

                // Same identity and parent columns as the first nine customer columns, without the
                // contact and address fields.
                case "CLS":
                    dtClass = new DataTable();
                    dtClass.Columns.Add(new DataColumn("ListID"));
                    dtClass.Columns.Add(new DataColumn("TimeCreated"));
                    dtClass.Columns.Add(new DataColumn("TimeModified"));
                    dtClass.Columns.Add(new DataColumn("EditSequence"));
                    dtClass.Columns.Add(new DataColumn("Name"));
                    dtClass.Columns.Add(new DataColumn("ParentRef"));
                    dtClass.Columns.Add(new DataColumn("ParentRefName"));
                    dtClass.Columns.Add(new DataColumn("FullName"));
                    dtClass.Columns.Add(new DataColumn("IsActive"));
                    break;

                // Bill payments keep the bank account as a separate id and name pair, alongside
                // the transaction's own TxnID and EditSequence.
                case "BILLPAY":
                    dtBillPay = new DataTable();
                    dtBillPay.Columns.Add(new DataColumn("TxnID"));
                    dtBillPay.Columns.Add(new DataColumn("TimeCreated"));
                    dtBillPay.Columns.Add(new DataColumn("TimeModified"));
                    dtBillPay.Columns.Add(new DataColumn("EditSequence"));
                    dtBillPay.Columns.Add(new DataColumn("TxnNumber"));
                    dtBillPay.Columns.Add(new DataColumn("TxnDate"));
                    dtBillPay.Columns.Add(new DataColumn("BankAccountRefId"));
                    dtBillPay.Columns.Add(new DataColumn("BankAccountRefName"));
                    dtBillPay.Columns.Add(new DataColumn("Amount"));
                    dtBillPay.Columns.Add(new DataColumn("RefNumber"));
                    dtBillPay.Columns.Add(new DataColumn("Memo"));
                    break;
            }
        }
        #endregion
    }
}
