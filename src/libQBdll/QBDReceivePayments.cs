/*
 * Creates, queries and updates QuickBooks receive-payment transactions through qbXML. Each public
 * method follows the same path: ClearVariables resets the shared static fields, a
 * GenerateXmlRequest_ method turns the input NameValueCollection into a request string,
 * QBDConnection.Process_QBRequest sends it, and HelpClass.CheckQBResponse_Error screens the reply
 * for "Error:" text. A reply that passes is read by ExtractQBResponse, which returns Status,
 * RefNumber, TxnID and EditSequence in a collection, or by ExtraceQBResponse_Query, which copies
 * full records into HelpClass.dtQBMaster. Exceptions are caught and reported through Status or the
 * returned QbMethodResult rather than thrown.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Data;
using System.Security;
using System.Windows.Forms;
using QBDCls;
using QBDCls.Models;

namespace libQBdll
{
    public static class QBDReceivePayments
    {
        /// <summary>
        /// Shared result field. Each public method starts a new collection first, so a caller
        /// holding an earlier result keeps it.
        /// </summary>
        private static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Status texts on success. The add result uses the literal "Add ReceiptPayments", which
        /// has no field here.
        /// </summary>
        public static string Success_Get = "Get ReceiptPayments";
        public static string Success_Mod = "Update ReceiptPayments";
        public static string ErrorPrefix = "Error: "; // Space behind this is important.
        /// <summary>
        /// Starts with ErrorPrefix, so it contains the same "Error:" text that the methods here
        /// test Message for. A no-match therefore reads as a failure to any check of that kind.
        /// </summary>
        public static string Query_NoMatch = ErrorPrefix + "No Result Found";
        /// <summary>
        /// Public, so after a call a caller can read the last request sent and the reply received.
        /// ClearVariables empties both at the start of the next call.
        /// </summary>
        public static string QBRequest = "";
        public static string QBResponse = "";
        private static string Message = "";

        /// <summary>
        /// Called first by every public method, so the request, reply, message and result of one
        /// call do not carry into the next.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        #region  Add ReceiptPayments
        /// <summary>
        /// On success the result holds Status "Add ReceiptPayments" plus the RefNumber, TxnID and
        /// EditSequence of the created payment. TxnID and EditSequence are what a later
        /// Mod_QBReceiptPayments call needs.
        /// </summary>
        public static NameValueCollection Add_QBReceiptPayments(NameValueCollection ReceiptPaymentsData)
        {

            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_AddReceiptPayments(ReceiptPaymentsData);
                // The memo, or "General Payment" when none is given, is passed to
                // Process_QBRequest alongside the request.
                string PrivateNote = ReceiptPaymentsData["PrivateNote"] != null ? ReceiptPaymentsData["PrivateNote"].ToString() : "General Payment";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Payment", PrivateNote);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ReceivePaymentAddRs");

                // Only a reply without "Error:" is parsed. Otherwise the error text itself becomes
                // Status.
                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse(QBResponse, "ReceivePaymentAddRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }

            return dicResult;
        }

        /// <summary>
        /// Method Will Create a QB XML Request.
        /// </summary>
        /// <param name="ReceiptPaymentsData">the payment data to convert into a XML Request.</param>
        private static string GenerateXmlRequest_AddReceiptPayments(NameValueCollection ReceiptPaymentsData)
        {
            // Names, numbers and the memo are XML-escaped, so a value holding "<" or "&" is sent
            // as text.
            StringBuilder s = new StringBuilder();
            // Elements are appended in a fixed order. qbXML checks child order against its schema,
            // so a new field has to go at its schema position rather than simply at the end.
            s.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            s.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            s.Append("<QBXML>");
            s.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            s.Append("<ReceivePaymentAddRq requestID = \"0\">");
            s.Append("<ReceivePaymentAdd>");
            // A customer may be given by ListID, by full name, or both. Either key opens
            // CustomerRef, and ListID is written first when both are present.
            if (ReceiptPaymentsData["CustomerRef"] != null || ReceiptPaymentsData["CustomerRefID"] != null)
            {
                s.Append("<CustomerRef>");
                if (ReceiptPaymentsData["CustomerRefID"] != null)
                    s.Append("<ListID>" + ReceiptPaymentsData["CustomerRefID"].ToString() + "</ListID>");
                if (ReceiptPaymentsData["CustomerRef"] != null)
                    s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["CustomerRef"].ToString()) + "</FullName>");
                s.Append("</CustomerRef>");
            }
            // The receivables account is accepted only as a ListID. IDs, dates and amounts are
            // inserted without escaping, so they have to be plain values.
            if (ReceiptPaymentsData["ARAccountRefId"]!= null)
            {
                s.Append("<ARAccountRef>");
                s.Append("<ListID>" + ReceiptPaymentsData["ARAccountRefId"].ToString() + "</ListID>");
                s.Append("</ARAccountRef>");
            }
            if (ReceiptPaymentsData["TxnDate"] != null)
                s.Append("<TxnDate>" + ReceiptPaymentsData["TxnDate"].ToString() + "</TxnDate>");
            if (ReceiptPaymentsData["DocNumber"] != null)
                s.Append("<RefNumber>" + SecurityElement.Escape(ReceiptPaymentsData["DocNumber"].ToString()) + "</RefNumber>");
            // TotalAmt is written as its string form, for example "150.00". No number formatting
            // is applied here.
            if (ReceiptPaymentsData["TotalAmt"] != null)
                s.Append("<TotalAmount>" + ReceiptPaymentsData["TotalAmt"].ToString() + "</TotalAmount>");
            if (ReceiptPaymentsData["PaymentMethod"] != null)
            {
                s.Append("<PaymentMethodRef>");
                s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["PaymentMethod"].ToString()) + "</FullName>");
                s.Append("</PaymentMethodRef>");
            }
            if (ReceiptPaymentsData["PrivateNote"] != null)
                s.Append("<Memo>" + SecurityElement.Escape(ReceiptPaymentsData["PrivateNote"].ToString()) + "</Memo>");
            if(ReceiptPaymentsData["DepositToAccountRef"]!=null || ReceiptPaymentsData["DepositToAccountRefId"]!=null)
            {
                s.Append("<DepositToAccountRef>");
                if (ReceiptPaymentsData["DepositToAccountRefId"] != null)
                {
                    s.Append("<ListID>" + ReceiptPaymentsData["DepositToAccountRefId"].ToString() + "</ListID>");
                }
                if (ReceiptPaymentsData["DepositToAccountRef"] != null)
                {                    
                    s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["DepositToAccountRef"].ToString()) + "</FullName>");
                }
                s.Append("</DepositToAccountRef>");
            }
            // Every add request sends IsAutoApply 0, so QuickBooks is not asked to apply the
            // payment to open invoices by itself. The request also names no invoice to apply it
            // to.
            s.Append("<IsAutoApply>0</IsAutoApply>");
            s.Append("</ReceivePaymentAdd>");
            s.Append("</ReceivePaymentAddRq>");
            s.Append("</QBXMLMsgsRq>");
            s.Append("</QBXML>");
            return s.ToString();
        }
        #endregion

        #region Query ReceiptPayments
        /// <summary>
        /// Full query: every matching payment is copied into HelpClass.dtQBMaster, and the result
        /// carries Status, Checkpoint and any parse exception. The filters come from
        /// GenerateXmlRequest_QueryReceiptPayments.
        /// </summary>
        public static QbMethodResult Query_QBReceivePayments(NameValueCollection ReceiptPaymentsData)
        {

            var qbMethodResult = new QbMethodResult();
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_QueryReceiptPayments(ReceiptPaymentsData);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "ReceivePayments", "Query");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ReceivePaymentQueryRs");

                if (!Message.Contains("Error:"))
                {
                    // Parse exceptions are caught inside ExtraceQBResponse_Query and come back in
                    // Exception together with the last Checkpoint reached. That path adds no
                    // Status, so callers need to check Exception as well.
                    var tempResult = ExtraceQBResponse_Query(QBResponse, "ReceivePaymentQueryRs");
                    // The helper's own collection replaces the shared one, so Status comes from
                    // the parsed records.
                    dicResult = tempResult?.dicResult;
                    qbMethodResult.Checkpoint = tempResult.Checkpoint;
                    qbMethodResult.Exception = tempResult.Exception;
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                qbMethodResult.Exception = ex;
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }

            qbMethodResult.dicResult = dicResult;
            return qbMethodResult;
        }
        /// <summary>
        /// Lookup by invoice. Instead of filling the table, the reply is searched for the first
        /// payment whose RefNumber or Memo equals InvoiceNumber, ignoring case. Only that payment's
        /// RefNumber, TxnID and EditSequence are returned. An empty InvoiceNumber lists every
        /// returned payment instead. Checkpoint is not set on this path.
        /// </summary>
        public static QbMethodResult Query_QBReceivePayments(NameValueCollection ReceiptPaymentsData, string InvoiceNumber)
        {
            var qbMethodResult = new QbMethodResult();

            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_QueryReceiptPayments(ReceiptPaymentsData);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Payment", "Query");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ReceivePaymentQueryRs");

                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse(QBResponse, "ReceivePaymentQueryRs", InvoiceNumber);
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                qbMethodResult.Exception = ex;
                // Status here reads like "Error: Exception - <message>", unlike the plain prefix
                // used by the other catches.
                dicResult.Add("Status", ErrorPrefix + "Exception - " + ex.Message);
            }

            qbMethodResult.dicResult = dicResult;
            return qbMethodResult;
        }
        /// <summary>
        /// Method Will Create a QB XML Request.
        /// </summary>
        /// <param name="ReceiptPaymentsData">the query filters to convert into a XML Request.</param>
        private static string GenerateXmlRequest_QueryReceiptPayments(NameValueCollection ReceiptPaymentsData)
        {
            try
            {
                StringBuilder s = new StringBuilder();

                s.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                s.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                s.Append("<QBXML>");
                s.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                s.Append("<ReceivePaymentQueryRq requestID = \"0\">");

                // TxnID takes precedence over RefNumber, and with neither the query is capped at
                // 500 records. Examples: {TxnID="X", RefNumber="1001"} sends only TxnID;
                // {RefNumber="A&B"} sends <RefNumber>A&amp;B</RefNumber>; an empty collection
                // sends <MaxReturned>500</MaxReturned>.
                if (ReceiptPaymentsData["TxnID"] != null)
                {
                    s.Append("<TxnID>" + ReceiptPaymentsData["TxnID"] + "</TxnID>");
                }
                else if (ReceiptPaymentsData["RefNumber"] != null)
                {
                    s.Append("<RefNumber>" + SecurityElement.Escape(ReceiptPaymentsData["RefNumber"]) + "</RefNumber>");
                }
                else
                {
                    s.Append("<MaxReturned>500</MaxReturned>");
                }
              
                // Only the "From" key decides whether the filter is written. A missing "To" value
                // is left out.
                if (ReceiptPaymentsData["FromModifiedDate"] != null)
                {
                    s.Append("<ModifiedDateRangeFilter>");
                    s.Append("<FromModifiedDate>" + ReceiptPaymentsData["FromModifiedDate"] + "</FromModifiedDate>");
                    if (ReceiptPaymentsData["ToModifiedDate"] != null) s.Append("<ToModifiedDate>" + ReceiptPaymentsData["ToModifiedDate"] + "</ToModifiedDate>");
                    s.Append("</ModifiedDateRangeFilter>");
                }
                // The transaction-date filter follows the same rule, keyed on
                // TxnDateRangeFilter_From. Both filters can be combined with each other and with
                // the TxnID or RefNumber choice above.
                if (ReceiptPaymentsData["TxnDateRangeFilter_From"] != null)
                {
                    s.Append("<TxnDateRangeFilter>");
                    s.Append("<FromTxnDate>" + ReceiptPaymentsData["TxnDateRangeFilter_From"] + "</FromTxnDate>");
                    if (ReceiptPaymentsData["TxnDateRangeFilter_To"] != null) s.Append("<ToTxnDate>" + ReceiptPaymentsData["TxnDateRangeFilter_To"] + "</ToTxnDate>");
                    s.Append("</TxnDateRangeFilter>");
                }

                // Every query asks for line items and sets OwnerID 0, which requests the custom
                // fields with that owner ID.
                s.Append("<IncludeLineItems>1</IncludeLineItems>");
                s.Append("<OwnerID>0</OwnerID>");

                s.Append("</ReceivePaymentQueryRq>");
                s.Append("</QBXMLMsgsRq>");
                s.Append("</QBXML>");

                return s.ToString();
            }
            catch (Exception ex)
            {
                // On an exception the string returned is the error message, not XML, and the
                // calling methods pass on whatever string they receive.
                return "Build Request - " + ex.Message;
            }
        }
        #endregion

        #region Modify ReceiptPayments
        /// <summary>
        /// Updates an existing payment. The input has to carry TxnID and the current EditSequence,
        /// taken for example from an add result or the invoice query. QuickBooks rejects a stale
        /// EditSequence. On success Status is Success_Mod and the new EditSequence is returned for
        /// the next change.
        /// </summary>
        public static NameValueCollection Mod_QBReceiptPayments(NameValueCollection ReceiptPaymentsData)
        {
            ClearVariables();

            try
            {
                // If TxnID or EditSequence is missing or blank, the builder returns an empty
                // string, and that empty request is still handed to Process_QBRequest.
                QBRequest = GenerateXmlRequest_ModReceiptPayments(ReceiptPaymentsData);
                string PrivateNote = ReceiptPaymentsData["PrivateNote"] != null ? ReceiptPaymentsData["PrivateNote"].ToString() : "General Payment";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Payment", PrivateNote);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ReceivePaymentModRs");

                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse(QBResponse, "ReceivePaymentModRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }

            return dicResult;
        }

        /// <summary>
        /// Method Will Create a QB XML Request.
        /// </summary>
        /// <param name="ReceiptPaymentsData">the payment data to convert into a XML Request.</param>
        private static string GenerateXmlRequest_ModReceiptPayments(NameValueCollection ReceiptPaymentsData)
        {
            // A missing key becomes the empty string, which the check below treats as blank.
            var TxnID = ReceiptPaymentsData["TxnID"] != null ? ReceiptPaymentsData["TxnID"] : string.Empty;
            var EditSeq = ReceiptPaymentsData["EditSequence"] != null ? ReceiptPaymentsData["EditSequence"] : string.Empty;

            // IsNullOrWhiteSpace also rejects values such as " ", so both keys need real content
            // before any XML is produced.
            if (string.IsNullOrWhiteSpace(TxnID) || string.IsNullOrWhiteSpace(EditSeq))
            {
                return string.Empty;
            }
            else
            {
                StringBuilder s = new StringBuilder();

                s.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                s.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                s.Append("<QBXML>");
                s.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                s.Append("<ReceivePaymentModRq requestID = \"0\">");
                s.Append("<ReceivePaymentMod>");
                // TxnID and EditSequence identify the record being changed. They are written first
                // and without escaping.
                s.Append("<TxnID>" + TxnID + "</TxnID>");
                s.Append("<EditSequence>" + EditSeq + "</EditSequence>");
                // Only fields present in the input are written, so an absent key leaves that field
                // unchanged in QuickBooks. Unlike the add request, no ARAccountRef or IsAutoApply
                // is sent, so those keys are ignored here.
                if (ReceiptPaymentsData["CustomerRef"] != null || ReceiptPaymentsData["CustomerRefID"] != null)
                {
                    s.Append("<CustomerRef>");
                    if (ReceiptPaymentsData["CustomerRefID"] != null)
                        s.Append("<ListID>" + ReceiptPaymentsData["CustomerRefID"].ToString() + "</ListID>");
                    if (ReceiptPaymentsData["CustomerRef"] != null)
                        s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["CustomerRef"].ToString()) + "</FullName>");
                    s.Append("</CustomerRef>");
                }
                if (ReceiptPaymentsData["TxnDate"]!= null)
                    s.Append("<TxnDate>" + ReceiptPaymentsData["TxnDate"].ToString() + "</TxnDate>");
                if (ReceiptPaymentsData["DocNumber"] != null)
                    s.Append("<RefNumber>" + SecurityElement.Escape(ReceiptPaymentsData["DocNumber"].ToString()) + "</RefNumber>");
                if (ReceiptPaymentsData["TotalAmt"] != null)
                    s.Append("<TotalAmount>" + ReceiptPaymentsData["TotalAmt"].ToString() + "</TotalAmount>");
                if (ReceiptPaymentsData["PaymentMethod"] != null)
                {
                    s.Append("<PaymentMethodRef>");
                    s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["PaymentMethod"].ToString()) + "</FullName>");
                    s.Append("</PaymentMethodRef>");
                }
                if (ReceiptPaymentsData["PrivateNote"] != null)
                    s.Append("<Memo>" + SecurityElement.Escape(ReceiptPaymentsData["PrivateNote"].ToString()) + "</Memo>");
                if (ReceiptPaymentsData["DepositToAccountRef"] != null || ReceiptPaymentsData["DepositToAccountRefId"] != null)
                {
                    s.Append("<DepositToAccountRef>");
                    if (ReceiptPaymentsData["DepositToAccountRefId"] != null)
                    {
                        s.Append("<ListID>" + ReceiptPaymentsData["DepositToAccountRefId"].ToString() + "</ListID>");
                    }
                    if (ReceiptPaymentsData["DepositToAccountRef"] != null)
                    {
                        s.Append("<FullName>" + SecurityElement.Escape(ReceiptPaymentsData["DepositToAccountRef"].ToString()) + "</FullName>");
                    }
                    s.Append("</DepositToAccountRef>");
                }
                s.Append("</ReceivePaymentMod>");
                s.Append("</ReceivePaymentModRq>");
                s.Append("</QBXMLMsgsRq>");
                s.Append("</QBXML>");

                return s.ToString();
            }
        }
        #endregion


        #region Helper
        /// <summary>
        /// Method Will Read an XML QBResoponse and extract the TxnID and Edit Sequence Returned.
        /// </summary>
        /// <param name="QBResponse">XML QB Response.</param>
        /// <returns>TxnID and EditSequence in the Response in a NameValueCollection.</returns>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string Path, string InvoiceNumber)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                
                doc.LoadXml(QBResponse);

                // Every ReceivePaymentRet under the named response is collected, and the mode is
                // then chosen by InvoiceNumber and Path. Results go into the shared dicResult,
                // which the calling method reset through ClearVariables.
                XmlNodeList xmlNodeList = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//ReceivePaymentRet");

                if (xmlNodeList.Count > 0)
                {
                    // If no record matches the filter, the no-match status is added.
                    if (InvoiceNumber != "")
                    {
                        for (int i = 0; i < xmlNodeList.Count; i++)
                        {
                            XmlNode node = xmlNodeList[i];

                            // For each record, RefNumber is compared before Memo, both
                            // case-insensitively through ToLower. The first record in document
                            // order that matches ends the loop. Example: InvoiceNumber "inv-7"
                            // matches a record with RefNumber "INV-7", while a record with no
                            // RefNumber yields null there and falls through to the Memo test.
                            if (node["RefNumber"]?.InnerText?.ToLower() == InvoiceNumber.ToLower()) //using null conditional operator here.
                            {
                                dicResult.Add("Status", Success_Get);
                                dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                                dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                dicResult.Add("EditSequence", node["EditSequence"].InnerXml);

                                break;
                            }
                            else if (node["Memo"]?.InnerText?.ToLower() == InvoiceNumber.ToLower()) //using null conditional operator here.
                            {
                                dicResult.Add("Status", "Get ReceiptPayments");
                                dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                                dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                dicResult.Add("EditSequence", node["EditSequence"].InnerXml);

                                break;
                            }
                        }
                        if (dicResult["Status"] == null)
                            dicResult.Add("Status", Query_NoMatch);
                    }
                    else
                    {
                        // Without an invoice filter, Path decides the mode. Add and mod replies
                        // report only the first record, each with its own success text.
                        if (Path == "ReceivePaymentAddRs")
                        {
                            dicResult.Add("Status", "Add ReceiptPayments");
                            dicResult.Add("RefNumber", xmlNodeList[0].SelectSingleNode("RefNumber") == null ? "" : xmlNodeList[0].SelectSingleNode("RefNumber").InnerXml);
                            dicResult.Add("TxnID", xmlNodeList[0].SelectSingleNode("TxnID").InnerXml);
                            dicResult.Add("EditSequence", xmlNodeList[0].SelectSingleNode("EditSequence").InnerXml);
                        }
                        else if (Path == "ReceivePaymentModRs")
                        {
                            dicResult.Add("Status", Success_Mod);
                            dicResult.Add("RefNumber", xmlNodeList[0].SelectSingleNode("RefNumber") == null ? "" : xmlNodeList[0].SelectSingleNode("RefNumber").InnerXml);
                            dicResult.Add("TxnID", xmlNodeList[0].SelectSingleNode("TxnID").InnerXml);
                            dicResult.Add("EditSequence", xmlNodeList[0].SelectSingleNode("EditSequence").InnerXml);
                        }
                        else
                        {
                            dicResult.Add("Status", "Get ReceiptPayments");
                            // A query reply with several records adds the same keys repeatedly.
                            // NameValueCollection joins repeated values with commas when read by
                            // key, so two payments give, for example, TxnID "A,B" and RefNumber
                            // "1001,1002".
                            for (int i = 0; i < xmlNodeList.Count; i++)
                            {
                                XmlNode node = xmlNodeList[i];

                                dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                                dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                            }
                        }
                    }
                }
                else
                {
                    dicResult.Add("Status", Query_NoMatch);
                }
            }
            catch
            {
                // Any exception while loading or reading the reply is reported as Query_NoMatch,
                // and the exception itself is not kept. This includes a null InvoiceNumber failing
                // at the ToLower call.
                dicResult.Add("Status", Query_NoMatch);
            }

            return dicResult;
        }

        private static QbMethodResult ExtraceQBResponse_Query(string QBResponse, string Path)
        {
            var qbMethodResult = new QbMethodResult();
            // Checkpoint records the last step reached and is returned even when parsing throws. A
            // value like "Node 3, Class Pulled" places a failure in the fourth record, after its
            // class reference was read.
            string Checkpoint = $"Start Serialization";
            try
            {
                HelpClass.Clear_Intialize_Table("INV"); //Clear the DatatTable that will hold the ReceiptPayments Data  
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(QBResponse);
                Checkpoint = $"XML Loaded";
                XmlNodeList xmlNodeList = doc.SelectNodes($"QBXML//QBXMLMsgsRs//{Path}//ReceivePaymentRet"); // Path = "ReceivePaymentQueryRs"

                Checkpoint = $"First Nodes Selected";
                // xmlNodeList?.Count compares as false when no list came back, which takes the
                // no-match branch.
                if (xmlNodeList?.Count > 0)
                {
                    int i = 0;
                    for (i = 0; i < xmlNodeList.Count; i++) //loop through all the record. refer to the above node list.
                    {
                        Checkpoint = $"Start Node {i}";
                        XmlNode node = xmlNodeList[i];
                        // Each record becomes one row of HelpClass.dtQBMaster, added at the end of
                        // its iteration. An exception in record k therefore leaves records 0 to
                        // k-1 in the table.
                        DataRow dRow = HelpClass.dtQBMaster.NewRow();
                        Checkpoint = $"Node {i}, New Row Created";            
                        dRow["TxnID"] = node["TxnID"] == null ? "" : node["TxnID"].InnerXml;
                        dRow["TimeCreated"] = node["TimeCreated"] == null ? "" : node["TimeCreated"].InnerXml;
                        dRow["TimeModified"] = node["TimeModified"] == null ? "" : node["TimeModified"].InnerXml;
                        dRow["EditSequence"] = node["EditSequence"] == null ? "" : node["EditSequence"].InnerXml;
                        dRow["TxnNumber"] = node["TxnNumber"] == null ? "" : node["TxnNumber"].InnerXml;
                        Checkpoint = $"Node {i}, TxnNumber Pulled";
                        // Reference columns are set only when their Ref element exists. Otherwise
                        // they keep the row's default rather than "".
                        if (node["CustomerRef"] != null)
                        {
                            dRow["CustomerListID"] = node["CustomerRef"].SelectSingleNode("ListID") == null ? "" : node["CustomerRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["CustomerFullName"] = node["CustomerRef"].SelectSingleNode("FullName") == null ? "" : node["CustomerRef"].SelectSingleNode("FullName").InnerXml;
                        }

                        Checkpoint = $"Node {i}, CustomerRef Pulled";
                        if (node["ClassRef"] != null)
                        {
                            dRow["ClassListID"] = node["ClassRef"].SelectSingleNode("ListID") == null ? "" : node["ClassRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["ClassListName"] = node["ClassRef"].SelectSingleNode("ListID") == null ? "" : node["ClassRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, Class Pulled";

                        if(node["ARAccountRef"] != null)
                        {
                            dRow["ARAccountListID"] = node["ARAccountRef"].SelectSingleNode("ListID") == null ? "" : node["ARAccountRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["ARAccountListName"] = node["ARAccountRef"].SelectSingleNode("ListID") == null ? "" : node["ARAccountRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, ARAccount Pulled";
                        if (node["TemplateRef"] != null)
                        {
                            dRow["TemplateListID"] = node["TemplateRef"].SelectSingleNode("ListID") == null ? "" : node["TemplateRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["TemplateListName"] = node["TemplateRef"].SelectSingleNode("ListID") == null ? "" : node["TemplateRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, Template Pulled";
                        dRow["TxnDate"] = node["TxnDate"] == null ? "" : node["TxnDate"].InnerXml;
                        dRow["RefNumber"] = node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml;
                        dRow["IsPending"] = node["IsPending"] == null ? "" : node["IsPending"].InnerXml;
                        dRow["IsFinanceCharge"] = node["IsFinanceCharge"] == null ? "" : node["IsFinanceCharge"].InnerXml;
                        dRow["PONumber"] = node["PONumber"] == null ? "" : node["PONumber"].InnerXml;
                        Checkpoint = $"Node {i}, PONumber Pulled";
                        if (node["TermsRef"] != null)
                        {
                            dRow["TermsListID"] = node["TermsRef"].SelectSingleNode("ListID") == null ? "0" : node["TermsRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["TermsFullName"] = node["TermsRef"].SelectSingleNode("FullName")  == null ? "" : node["TermsRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, Terms Pulled";
                        if (node["CurrencyRef"] != null)
                        {
                            dRow["CurrencyFullName"] = node["CurrencyRef"].SelectSingleNode("FullName") == null ? "" : node["CurrencyRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, CurrencyRef Pulled";
                        if (node["ShipMethodRef"] != null)
                            dRow["ShipMethod"] = node["ShipMethodRef"].SelectSingleNode("FullName") == null ? "" : node["ShipMethodRef"].SelectSingleNode("FullName").InnerXml;
                        Checkpoint = $"Node {i}, ShipMethodRef Pulled";
                        // Absent dates and amounts default to "0" or "0.00" instead of "".
                        // TermsListID and SalesTaxListID also default to "0" when their Ref has no
                        // ListID.
                        dRow["DueDate"] = node["DueDate"] == null ? "0" : node["DueDate"].InnerXml;
                        dRow["ShipDate"] = node["ShipDate"] == null ? "0" : node["ShipDate"].InnerXml;
                        dRow["Subtotal"] = node["Subtotal"] == null ? "0" : node["Subtotal"].InnerXml;
                        if(node["ItemSalesTaxRef"] != null)
                        {
                            dRow["SalesTaxListID"] = node["ItemSalesTaxRef"].SelectSingleNode("ListID") == null ? "0" : node["ItemSalesTaxRef"].SelectSingleNode("ListID").InnerXml;
                            dRow["SalesTaxCode"] = node["ItemSalesTaxRef"].SelectSingleNode("FullName") == null ? "" : node["ItemSalesTaxRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        Checkpoint = $"Node {i}, ItemSalesTaxRef Pulled";
                        dRow["SalesTaxTotal"] = node["SalesTaxTotal"] == null ? "0.00" : node["SalesTaxTotal"].InnerXml;
                        dRow["SalesTaxPercentage"] = node["SalesTaxPercentage"] == null ? "0.00" : node["SalesTaxPercentage"].InnerXml;
                        dRow["AppliedAmount"] = node["AppliedAmount"] == null ? "0" : node["AppliedAmount"].InnerXml;
                        dRow["BalanceRemaining"] = node["BalanceRemaining"] == null ? "0" : node["BalanceRemaining"].InnerXml;
                        Checkpoint = $"Node {i}, BalanceRemaining Pulled";
                        dRow["IsPaid"] = node["IsPaid"] == null ? "" : node["IsPaid"].InnerXml;
                        dRow["IsToBePrinted"] = node["IsToBePrinted"] == null ? "" : node["IsToBePrinted"].InnerXml;
                        dRow["IsToBeEmailed"] = node["IsToBeEmailed"] == null ? "" : node["IsToBeEmailed"].InnerXml;
                        dRow["Memo"] = node["Memo"] == null ? "" : node["Memo"].InnerXml;
                        // The reply's TotalAmount goes into the total_amount column.
                        dRow["total_amount"] = node["TotalAmount"] == null ? "0" : node["TotalAmount"].InnerXml;
                        Checkpoint = $"Node {i}, TotalAmount Pulled";
                        HelpClass.dtQBMaster.Rows.Add(dRow);

                    }
                    // On success Status reads "Find Invoice". The records themselves are only in
                    // the table.
                    qbMethodResult.dicResult.Add("Status", "Find Invoice");
                    // i equals the record count here, so three payments give "Serialization
                    // Finished, 3 Payments Serialized".
                    Checkpoint = $"Serialization Finished, {i} Payments Serialized";

                }
                else
                {
                    // Clearing first makes Status the only entry when no record came back.
                    qbMethodResult.dicResult.Clear();
                    qbMethodResult.dicResult.Add("Status", Query_NoMatch);
                }

            }
            catch(Exception ex)
            {
                // The exception is stored rather than rethrown, and no Status is added.
                // Query_QBReceivePayments passes it on together with the Checkpoint.
                qbMethodResult.Exception = ex;
            }
            qbMethodResult.Checkpoint = Checkpoint;
            return qbMethodResult;

        }
        #endregion
    }
}
