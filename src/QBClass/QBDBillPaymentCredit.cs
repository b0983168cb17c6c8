/*
 * Builds and sends qbXML requests that add a payment against an existing transaction
 * (BillPaymentCreditAdd) and that list such payments (BillPaymentCreditQuery). Returned payments
 * are parsed into rows of HelpClass.dtBillPay. Run_Add and Run_Query follow the same steps: reset
 * the shared static state, build the request string, and pass it to
 * QBDConnection.Process_QBRequest. The reply is then checked with HelpClass.CheckQBResponse_Error,
 * and only a reply whose message lacks "Error:" goes on to ExtraceQBResponse_Query. The last
 * request and response stay readable in the public QBRequest and QBResponse fields until the next
 * call resets them. Failures come back as a Status entry in the returned QbMethodResult, with the
 * exception attached when one was thrown.
 */
using QBDCls.Models;
using System;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;

namespace QBDCls.QBClass
{
    /// <summary>
    /// Every member is static, so the fields below are shared by all callers of Run_Add and
    /// Run_Query, and each call overwrites what the previous one left.
    /// </summary>
    public static class QBDBillPaymentCredit
    {
        /// <summary>
        /// Shared result field; ClearVariables gives each call a new collection.
        /// </summary>
        static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Holds the qbXML most recently sent. It is public so a caller can log or inspect it after
        /// a call returns, until the next call clears it.
        /// </summary>
        public static string QBRequest = "";
        public static string QBResponse = "";
        /// <summary>
        /// Text returned by HelpClass.CheckQBResponse_Error. When it contains "Error:", parsing is
        /// skipped and the text becomes the Status value.
        /// </summary>
        static string Message = "";

        /// <summary>
        /// Resets the request, response and message, and starts a new result collection.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// add bill payment credit to QB
        /// </summary>
        /// <param name="retData">parameters</param>
        /// <returns>Query Result and checkpoint</returns>
        public static QbMethodResult Run_Add(NameValueCollection retData)
        {
            // The result object collects Checkpoint and Exception from the parse step. Its
            // dicResult is assigned from the shared field only at the end, so whichever branch ran
            // decides what the caller sees.
            var returnValue = new QbMethodResult();
            // Resetting first means a failure anywhere below reports into a fresh collection, not
            // into one already handed to an earlier caller.
            ClearVariables();
            try
            {
                // The builder rethrows any failure with a Checkpoint naming the section it was
                // writing. That exception lands in the catch below.
                QBRequest = GenerateXmlRequest_Add(retData);
                // RefNumber only labels the request for Process_QBRequest. "Unknown PkId" is
                // passed when it is absent.
                var pkid = retData["RefNumber"] != null ? retData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "BillPayment Add", pkid);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillPaymentCreditAddRs");
                if (!Message.Contains("Error:"))
                {
                    // Parsing also adds rows to HelpClass.dtBillPay. Passing the add-response path
                    // makes the parser set Status to "Add BillPayment".
                    var returnFindBill = ExtraceQBResponse_Query(QBResponse, "BillPaymentCreditAddRs");
                    // The shared field now refers to the parse result's collection, which is the
                    // one copied into returnValue below.
                    dicResult = returnFindBill?.dicResult;
                    returnValue.Checkpoint = returnFindBill.Checkpoint;
                    returnValue.Exception = returnFindBill.Exception;
                }
                else dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                // An exception from the builder, the connection or the parser is kept whole on the
                // result and also summarised as a Status entry.
                returnValue.Exception = ex;
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            returnValue.dicResult = dicResult;
            return returnValue;
        }


        /// <summary>
        /// Query Bill Payment Credit from QB
        /// </summary>
        public static QbMethodResult Run_Query(NameValueCollection retData)
        {
            var returnValue = new QbMethodResult();
            ClearVariables();
            try
            {
                // Same flow as Run_Add, but with the query builder. "Query" fills the label slot
                // that Run_Add fills with RefNumber.
                QBRequest = GenerateXmlRequest_Query(retData);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "BillPayment", "Query");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillPaymentCreditQueryRs");
                if (!Message.Contains("Error:"))
                {
                    // With the query-response path, the parser sets Status to "Find BillPayment".
                    var returnFindBill = ExtraceQBResponse_Query(QBResponse, "BillPaymentCreditQueryRs");
                    dicResult = returnFindBill?.dicResult;
                    returnValue.Checkpoint = returnFindBill.Checkpoint;
                    returnValue.Exception = returnFindBill.Exception;
                }
                else dicResult.Add("Status", Message);

            }
            catch (Exception ex)
            {
                returnValue.Exception = ex;
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            returnValue.dicResult = dicResult;
            return returnValue;
        }

        //add
        private static string GenerateXmlRequest_Add(NameValueCollection BillData)
        {

            // Every element is written inside the TxnID check, so the method returns an empty
            // string when TxnID is absent.
            StringBuilder sbXmlRequest = new StringBuilder();
            // Tagging is set before each section so the rethrown exception says where building
            // stopped. For example, a null VendorRefID with a blank VendorListId reaches ToString
            // on null in the FullName branch and reports "Checkpoint: VendorRefID".
            string Tagging = string.Empty;//error Tagging
            try
            {
                // TxnID names the transaction this payment is applied to, and it is the only value
                // the request cannot do without.
                if(BillData["TxnID"] != null)
                {
                    // The order of the appends below fixes the order of elements in the request,
                    // which qbXML checks against its schema.
                    sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    sbXmlRequest.Append("<QBXML>");
                    sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    sbXmlRequest.Append("<BillPaymentCreditAddRq>");
                    sbXmlRequest.Append("<BillPaymentCreditAdd>");

                    Tagging = "VendorRefID";
                    if (BillData["VendorRefID"] != null || BillData["VendorListId"] != null)
                    {
                        sbXmlRequest.Append("<PayeeEntityRef>");
                        // A vendor name containing "&" is sent by ListID when one is given,
                        // because the name could be matched wrongly, as is a ListID given without
                        // a name; otherwise FullName is sent.
                        if ((BillData["VendorRefID"] == null || BillData["VendorRefID"].ToString().Contains("&")) && !string.IsNullOrWhiteSpace(BillData["VendorListId"]))
                        {
                            // Example: VendorRefID "Smith & Sons" with VendorListId "V1" sends
                            // <ListID>V1</ListID>. VendorRefID "Acme" sends its FullName even when
                            // a ListID is also given.
                            sbXmlRequest.Append("<ListID>" + SecurityElement.Escape(BillData["VendorListId"].ToString()) + "</ListID>");
                        }
                        else
                        {
                            // Values pass through SecurityElement.Escape, so a name containing "&"
                            // that reaches this branch (no ListID given) is sent as "&amp;".
                            sbXmlRequest.Append("<FullName>" + SecurityElement.Escape(BillData["VendorRefID"].ToString()) + "</FullName>");
                        }
                        sbXmlRequest.Append("</PayeeEntityRef>");
                    }

                    Tagging = "APAccountRef";
                    // Either key alone opens the element. When both are given, both ListID and
                    // FullName are written inside it.
                    if (BillData["APAccountRefId"] != null || BillData["APAccountRefName"] != null)
                    {
                        sbXmlRequest.Append("<APAccountRef>");
                        if (BillData["APAccountRefId"] != null)
                        {
                            sbXmlRequest.Append("<ListID>" + SecurityElement.Escape(BillData["APAccountRefId"].ToString()) + "</ListID>");
                        }
                        if (BillData["APAccountRefName"] != null)
                        {
                            sbXmlRequest.Append("<FullName>" + SecurityElement.Escape(BillData["APAccountRefName"].ToString()) + "</FullName>");
                        }
                        sbXmlRequest.Append("</APAccountRef>");
                    }

                    Tagging = "TxnDate";
                    // The date text is copied as given. The caller supplies it in a form
                    // QuickBooks accepts.
                    if (BillData["TxnDate"] != null)
                    {
                        sbXmlRequest.Append("<TxnDate>" + SecurityElement.Escape(BillData["TxnDate"].ToString()) + "</TxnDate>");
                    }

                    Tagging = "BankAccountRef";
                    // Follows the same rule as APAccountRef: either key opens the element, and
                    // both children are written when both are present.
                    if (BillData["BankAccountRefId"] != null || BillData["BankAccountRefName"] != null)
                    {
                        sbXmlRequest.Append("<BankAccountRef>");
                        if (BillData["BankAccountRefId"] != null)
                        {
                            sbXmlRequest.Append("<ListID>" + SecurityElement.Escape(BillData["BankAccountRefId"].ToString()) + "</ListID>");
                        }
                        if (BillData["BankAccountRefName"] != null)
                        {
                            sbXmlRequest.Append("<FullName>" + SecurityElement.Escape(BillData["BankAccountRefName"].ToString()) + "</FullName>");
                        }
                        sbXmlRequest.Append("</BankAccountRef>");
                    }
                    Tagging = "RefNumber";
                    if (BillData["RefNumber"] != null)
                    {
                        sbXmlRequest.Append("<RefNumber>" + SecurityElement.Escape(BillData["RefNumber"].ToString()) + "</RefNumber>");
                    }
                    Tagging = "Memo";
                    if (BillData["Memo"] != null)
                    {
                        sbXmlRequest.Append("<Memo>" + SecurityElement.Escape(BillData["Memo"].ToString()) + "</Memo>");
                    }
                    // Exactly one applied-transaction block is written, using the TxnID checked
                    // above. PaymentAmount inside it is optional.
                    sbXmlRequest.Append("<AppliedToTxnAdd>");
                    sbXmlRequest.Append("<TxnID>" + SecurityElement.Escape(BillData["TxnID"].ToString()) + "</TxnID>");
                    if (BillData["PaymentAmount"] != null)
                    {
                        sbXmlRequest.Append("<PaymentAmount>" + SecurityElement.Escape(BillData["PaymentAmount"].ToString()) + "</PaymentAmount>");
                    }
                    sbXmlRequest.Append("</AppliedToTxnAdd>");



                    sbXmlRequest.Append("</BillPaymentCreditAdd>");
                    sbXmlRequest.Append("</BillPaymentCreditAddRq>");
                    sbXmlRequest.Append("</QBXMLMsgsRq>");
                    sbXmlRequest.Append("</QBXML>");
                }
                
            }
            catch (Exception ex)
            {
                // Only the original message and the Checkpoint travel on; the caught exception is
                // not attached as InnerException.
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + Tagging);
            }
            return sbXmlRequest.ToString();
        }


        /// <summary>
        /// Query BillPaymentCredits, optionally filtered by modified date range
        /// </summary>
        /// <param name="BillData">filter parameters</param>
        /// <returns>qbXML request</returns>
        private static string GenerateXmlRequest_Query(NameValueCollection BillData)
        {
            // Unlike the add builder, this one needs no key, so it always returns a complete
            // request.
            StringBuilder sbXmlRequest = new StringBuilder();
            string Tagging = string.Empty;//error Tagging
            try
            {
                sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                sbXmlRequest.Append("<QBXML>");
                sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                sbXmlRequest.Append("<BillPaymentCreditQueryRq>");
                // Caps one call at 500 returned payments.
                sbXmlRequest.Append("<MaxReturned>500</MaxReturned>");

                // The range is written only when FromModifiedDate is present; ToModifiedDate is
                // then written only when it is given too.
                if (BillData["FromModifiedDate"] != null)
                {
                    sbXmlRequest.Append("<ModifiedDateRangeFilter>");
                    sbXmlRequest.Append("<FromModifiedDate>" + SecurityElement.Escape(BillData["FromModifiedDate"]) + "</FromModifiedDate>");
                    if (BillData["ToModifiedDate"] != null) sbXmlRequest.Append("<ToModifiedDate>" + SecurityElement.Escape(BillData["ToModifiedDate"]) + "</ToModifiedDate>");
                    sbXmlRequest.Append("</ModifiedDateRangeFilter>");
                }
                // Asks for line details, although the parser below reads only header fields.
                sbXmlRequest.Append("<IncludeLineItems>true</IncludeLineItems>");

                sbXmlRequest.Append("</BillPaymentCreditQueryRq>");
                sbXmlRequest.Append("</QBXMLMsgsRq>");
                sbXmlRequest.Append("</QBXML>");
            }
            catch (Exception ex)
            {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + Tagging);
            }
            return sbXmlRequest.ToString();
        }


        /// <summary>
        /// Turns each BillPaymentCreditRet in the response into a row of HelpClass.dtBillPay,
        /// updating checkpoint as it goes. It returns a result whose Status depends on Path. Any
        /// exception is wrapped with the last checkpoint, stored on the result and rethrown, so the
        /// caller's catch handles it.
        /// </summary>
        private static QbMethodResult ExtraceQBResponse_Query(string QBResponse, string Path)
        {
            var returnValue = new QbMethodResult();
            var checkpoint = "Start Serialization";
            try
            {
                // Called before the XML is loaded, so it runs even when the response then fails to
                // parse.
                HelpClass.Clear_Intialize_Table("BILLPAY");
                XmlDocument docQBXMLFile = new XmlDocument();
                docQBXMLFile.LoadXml(QBResponse);
                checkpoint = "XML Loaded";
                // The "//" steps match at any depth, so payment records nested anywhere under the
                // named response element are found.
                XmlNodeList nodeList = docQBXMLFile.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//BillPaymentCreditRet");
                checkpoint = "First Nodes Selected";
                if (nodeList != null && nodeList.Count > 0)
                {
                    int i = 0;

                    for (int idx1 = 0; idx1 < nodeList.Count; idx1++)
                    {
                        i = idx1;

                        // Updated at each stage so a failure names the node index and step
                        // reached, for example "Node 3, New Row Created".
                        checkpoint = string.Format("Start Node {0}", idx1);

                        var node = nodeList[idx1];

                        var newRow = HelpClass.dtBillPay.NewRow();
                        checkpoint = string.Format("Node {0}, New Row Created", idx1);
                        // Missing child elements become empty strings rather than nulls. InnerXml
                        // keeps entity text, so an "&" stays "&amp;" here. Names, RefNumber and
                        // Memo use InnerText and come back decoded.
                        newRow["TxnID"] = node["TxnID"] == null ? "" : node["TxnID"].InnerXml;
                        newRow["TimeCreated"] = node["TimeCreated"] == null ? "" : node["TimeCreated"].InnerXml;
                        newRow["TimeModified"] = node["TimeModified"] == null ? "" : node["TimeModified"].InnerXml;
                        newRow["EditSequence"] = node["EditSequence"] == null ? "" : node["EditSequence"].InnerXml;
                        newRow["TxnNumber"] = node["TxnNumber"] == null ? "" : node["TxnNumber"].InnerXml;
                        newRow["TxnDate"] = node["TxnDate"] == null ? "" : node["TxnDate"].InnerXml;
                        // When BankAccountRef is absent, the two bank columns keep whatever
                        // default the new row has.
                        if (node["BankAccountRef"] != null)
                        {
                            newRow["BankAccountRefId"] = node["BankAccountRef"].SelectSingleNode("ListID") == null ? "" : node["BankAccountRef"].SelectSingleNode("ListID").InnerXml;
                            newRow["BankAccountRefName"] = node["BankAccountRef"].SelectSingleNode("FullName") == null ? "" : node["BankAccountRef"].SelectSingleNode("FullName").InnerText;
                        }
                        newRow["Amount"] = node["Amount"] == null ? "" : node["Amount"].InnerXml;
                        newRow["RefNumber"] = node["RefNumber"] == null ? "" : node["RefNumber"].InnerText;
                        newRow["Memo"] = node["Memo"] == null ? "" : node["Memo"].InnerText;
                        HelpClass.dtBillPay.Rows.Add(newRow);
                    }
                    // Only the two paths passed by Run_Add and Run_Query set a Status. Any other
                    // path adds rows but leaves Status unset.
                    if (Path == "BillPaymentCreditAddRs")
                    {
                        returnValue.dicResult.Add("Status", "Add BillPayment");
                    }
                    else if (Path == "BillPaymentCreditQueryRs")
                    {
                        returnValue.dicResult.Add("Status", "Find BillPayment");
                    }
                    // i holds the last index, so the count is i + 1.
                    checkpoint = string.Format("Serialization Finished, {0} Payments Serialized", i + 1);

                }
                else
                {
                    // With no payment records, no rows are added, and the Status text is returned
                    // to Run_Add or Run_Query unchanged.
                    returnValue.dicResult.Clear();
                    returnValue.dicResult.Add("Status", "Error: No Invoice Found");
                }
            }
            catch (Exception ex)
            {
                // The new exception keeps the cause as InnerException and adds the checkpoint
                // reached before the failure.
                var retEx = new Exception("Extract Resposne Exception. " + ex.Message + ", Checkpoint: " + checkpoint, ex);
                returnValue.Exception = retEx;
                throw retEx;
            }
            // Checkpoint is set on the result only on success; on failure it travels in the
            // exception message instead.
            returnValue.Checkpoint = checkpoint;
            return returnValue;
        }

    }
    
}
