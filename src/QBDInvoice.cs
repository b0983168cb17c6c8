/*
 * Builds qbXML requests that add, modify and query QuickBooks invoices, sends them through
 * QBDConnection.Process_QBRequest, and turns each reply into a NameValueCollection whose "Status"
 * key holds either a success label or a message starting with "Error: ". Every public entry point
 * resets the shared static fields first. It then generates the request, sends it, checks the reply
 * with HelpClass.CheckQBResponse_Error, and extracts the data only when the checked message
 * contains no "Error:". The unpaid-invoice path is different: it writes rows into
 * HelpClass.dtQBMaster and dtQBChild and returns only a status. The request, response, exception
 * and result live in static fields, so every caller shares them and each call overwrites the
 * previous call's values.
 */
using System;
using System.Xml;
using System.Data;
using System.Security;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace QBDCls
{
    /// <summary>
    /// All state is kept in static fields, so the class behaves as a single shared instance. A
    /// caller that wants the raw request or response must read QBRequest or QBResponse before
    /// making the next call.
    /// </summary>
    public static class QBDInvoice
    {
        #region --- Fields ---

        /// <summary>
        /// Every public method starts a new collection in this field (or one that replaces it), so
        /// a caller holding an earlier result keeps it.
        /// </summary>
        static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Holds the exact qbXML text sent by the latest public call. For a modify call missing
        /// TxnID or EditSequence, it is the empty string produced by the generator.
        /// </summary>
        public static string QBRequest = "";
        /// <summary>
        /// Raw reply text returned by QBDConnection.Process_QBRequest for the latest call. It is
        /// reset to "" at the start of each public call.
        /// </summary>
        public static string QBResponse = "";
        /// <summary>
        /// Result of HelpClass.CheckQBResponse_Error. Each public method tests it for the substring
        /// "Error:" to choose between extracting data and returning the message as the status.
        /// </summary>
        static string Message = "";
        /// <summary>
        /// Only Add_QBInvoice sets this: it resets it to null on entry and stores the caught
        /// exception, so the caller can reach the full exception beyond the text in "Status".
        /// </summary>
        public static Exception QbException = null;
        /// <summary>
        /// Status value returned after a successful InvoiceModRs extraction.
        /// </summary>
        public static string Success_Mod = "Update Invoice";
        /// <summary>
        /// Status value returned when a plain query (no SalesInvoice filter) finds at least one
        /// invoice.
        /// </summary>
        public static string Success_Query = "Get Invoice";
        /// <summary>
        /// Status value returned when a specific invoice was matched by TxnID or Memo during
        /// extraction.
        /// </summary>
        public static string Success_Find = "Find Invoice";
        /// <summary>
        /// Prefix for every error status built here. Callers and this class detect errors by
        /// searching for "Error:", which this prefix contains.
        /// </summary>
        public static string ErrorPrefix = "Error: ";
        /// <summary>
        /// Evaluates to "Error: No Result Found". Because it carries the error prefix, a lookup
        /// that finds nothing is reported the same way as a failed request.
        /// </summary>
        public static string Query_NoMatch = ErrorPrefix + "No Result Found";
        // Track the last extraction sub-step for debugging slow/hanging extracts
        static string _extractStep = "";

        #endregion

        /// <summary>
        /// Resets the per-call static state. Each public method calls this first, so QBRequest,
        /// QBResponse and Message never carry values from an earlier call into the next one.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        #region --- Find Variables ---

        /// <summary>
        /// Retrieve the unpaid Invoices.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection Retrieve_QBInvoiceUnPaid(NameValueCollection InvoiceData)
        {
            // Clearing first means that an exception thrown before the request is built still
            // returns a fresh collection holding only the error status.
            ClearVariables();
            try
            {
                //Generate invoice Query XML
                QBRequest = GenerateXmlRequest_RetrieveInvoice_UnPaid(InvoiceData);
                //Send Query to QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Invoice", "Query By Date Range");
                //Check the Response is Error is not
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//InvoiceQueryRs");
                // The check is by substring, so any message containing "Error:" counts as a
                // failure, including the no-match text.
                if (!Message.Contains("Error:"))
                {
                    // Successful data goes into HelpClass.dtQBMaster and dtQBChild. The returned
                    // collection carries only "Status" ("Find Invoice" or the no-match error), so
                    // callers must read those tables for the invoices.
                    dicResult = ExtractQBResponse_Unpaid(QBResponse, "InvoiceQueryRs");
                }
                else
                {
                    // On failure, the checked error message becomes the only entry in the result.
                    dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the send, from XML parsing, or from decimal conversion during
                // extraction all end up here as a single "Error: " status.
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }
            // Returns the shared field itself, so the next public call replaces it but does not
            // change the instance the caller already holds.
            return dicResult;
        }


        /// <summary>
        /// Find the Invoice Form.
        /// </summary>
        public static NameValueCollection Query_Invoice(NameValueCollection InvoiceData, string SalesInvoice = "", bool includeLineItems = true)
        {
            // StepProcess records the last step that completed. If an exception occurs, the catch
            // block puts it in brackets inside the error status, e.g. "Error: [Response
            // Retrieved]...", to show where the call stopped.
            ClearVariables();
            var StepProcess = "Start";
            try
            {
                // Cleared before and after extraction, so the value only describes an extraction
                // that is still running.
                _extractStep = string.Empty;
                //Generate Invoice Query XML
                QBRequest = GenerateXMLRequest_Query(InvoiceData, includeLineItems);
                StepProcess = "Query Built";
                //Generate Log Description
                string recID = string.IsNullOrWhiteSpace(SalesInvoice) ? "Query" : "Query Invoice";
                StepProcess = "logPkId Found";
                //Send Query to QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Invoice", recID);
                StepProcess = "Response Retrieved";
                //Check the Response is Error is not
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//InvoiceQueryRs");
                StepProcess = "Gen Error Checked";
                if (!Message.Contains("Error:"))
                {
                    StepProcess = "Response Is Not Error";
                    //Extract the Response from QB
                    dicResult = ExtractQBResponse(QBResponse, "InvoiceQueryRs", SalesInvoice);
                    _extractStep = string.Empty;
                    StepProcess = "Non Error Response Extracted";
                }
                else //Return the Error Message
                {
                    // Returns the checked error message as the status without parsing the reply
                    // further.
                    dicResult.Add("Status", Message);
                    StepProcess = "Error Message Extraced";
                }
            }
            catch (Exception ex)
            {
                // The step name sits in brackets between the prefix and the exception text, for
                // example "Error: [Query Built]" followed by the message.
                dicResult.Add("Status", ErrorPrefix + "[" + StepProcess + "]" + ex.Message);
            }
            return dicResult;
        }


        #endregion

        #region Mod Variables
        /// <summary>
        /// Modify the Invoice.
        /// </summary>
        public static NameValueCollection Mod_Invoice(NameValueCollection InvoiceData, List<string> txnLineIdList)
        {
            // Resets the shared fields before building the modify request so that a failed call
            // does not return stale data.
            ClearVariables();
            try
            {
                // txnLineIdList is matched to the '^'-separated lines in ItemsInfo by position.
                // See GenerateXMLRequest_ModInvoice for how lines without an id are skipped.
                QBRequest = GenerateXMLRequest_ModInvoice(InvoiceData, txnLineIdList);
                // Memo is used as the log description. When it is absent, the fixed text "Unknown
                // PkId" is logged instead.
                string logDesc = InvoiceData["Memo"] != null ? InvoiceData["Memo"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Invoice", logDesc);
                //Check the Response is Error is not
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//InvoiceModRs");
                if (!Message.Contains("Error:"))
                {
                    // Passing an empty SalesInvoice sends extraction down the Path-based branch,
                    // which returns Status "Update Invoice" with RefNumber, TxnID, EditSequence
                    // and TimeModified.
                    dicResult = ExtractQBResponse(QBResponse, "InvoiceModRs", "");
                }
                else
                {
                    // The checked error message becomes the status.
                    dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                // Any exception during generate, send or check is reported as "Error: " plus its
                // message.
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }
            // Returns the shared result instance.
            return dicResult;
        }

        #endregion

        #region --- Invoice API ---
        /// <summary>
        /// Query Invoice by TxnID, RefNumber or date range
        /// </summary>
        private static string GenerateXMLRequest_Query(NameValueCollection InvoiceData, bool includeLineItems)
        {
            // Builds a single InvoiceQueryRq. Each filter is added only when its key exists in
            // InvoiceData, and every value is XML-escaped before it is inserted.
            StringBuilder xmlRequest = new StringBuilder();

            xmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            // The qbXML version in the processing instruction comes from HelpClass.QBVersion. The
            // add and modify builders use the same header.
            xmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            xmlRequest.Append("<QBXML>");
            // continueOnError tells QuickBooks to keep processing later requests if one fails.
            // This message set holds only one request.
            xmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            xmlRequest.Append("<InvoiceQueryRq requestID = \"0\">");

            // A null check, not a blank check: a key that is present but empty still writes an
            // empty TxnID element.
            if (InvoiceData["TxnID"] != null)
            {
                xmlRequest.Append("<TxnID>" + XmlEscape(InvoiceData["TxnID"]) + "</TxnID>");
            }
            if (InvoiceData["RefNumber"] != null)
            {
                xmlRequest.Append("<RefNumber>" + XmlEscape(InvoiceData["RefNumber"]) + "</RefNumber>");
            }

            // FromModifiedDate/ToModifiedDate are written into a TxnDateRangeFilter, so they
            // filter on transaction date despite their key names. ToTxnDate is added only when the
            // To key is present.
            if (InvoiceData["FromModifiedDate"] != null)
            {
                xmlRequest.Append("<TxnDateRangeFilter>");
                xmlRequest.Append("<FromTxnDate>" + XmlEscape(InvoiceData["FromModifiedDate"]) + "</FromTxnDate>");
                if (InvoiceData["ToModifiedDate"] != null) xmlRequest.Append("<ToTxnDate>" + XmlEscape(InvoiceData["ToModifiedDate"]) + "</ToTxnDate>");
                xmlRequest.Append("</TxnDateRangeFilter>");
            }

            // A second key pair that produces the same filter. If both pairs are supplied, the
            // request contains two TxnDateRangeFilter elements.
            if (InvoiceData["TxnDateRangeFilter_From"] != null)
            {
                xmlRequest.Append("<TxnDateRangeFilter>");
                xmlRequest.Append("<FromTxnDate>" + XmlEscape(InvoiceData["TxnDateRangeFilter_From"]) + "</FromTxnDate>");
                if (InvoiceData["TxnDateRangeFilter_To"] != null) xmlRequest.Append("<ToTxnDate>" + XmlEscape(InvoiceData["TxnDateRangeFilter_To"]) + "</ToTxnDate>");
                xmlRequest.Append("</TxnDateRangeFilter>");
            }

            // Line items and linked transactions are requested or left out together. The extractor
            // needs the line items to build the TxnLineID list.
            if (includeLineItems)
            {
                xmlRequest.Append("<IncludeLineItems>1</IncludeLineItems>");
                xmlRequest.Append("<IncludeLinkedTxns>1</IncludeLinkedTxns>");
            }
            else
            {
                xmlRequest.Append("<IncludeLineItems>0</IncludeLineItems>");
                xmlRequest.Append("<IncludeLinkedTxns>0</IncludeLinkedTxns>");
            }
            // OwnerID is always sent as 0, whatever the input.
            xmlRequest.Append("<OwnerID>0</OwnerID>");

            xmlRequest.Append("</InvoiceQueryRq>");
            xmlRequest.Append("</QBXMLMsgsRq>");
            xmlRequest.Append("</QBXML>");

            return xmlRequest.ToString();
        }

        /// <summary>
        /// Builds the query for invoices that are not yet paid. Only the
        /// FromModifiedDate/ToModifiedDate pair is read here; the TxnDateRangeFilter_* keys are
        /// ignored.
        /// </summary>
        private static string GenerateXmlRequest_RetrieveInvoice_UnPaid(NameValueCollection InvoiceData)
        {
            StringBuilder xmlRequest = new StringBuilder();

            xmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            xmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            xmlRequest.Append("<QBXML>");
            xmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            xmlRequest.Append("<InvoiceQueryRq requestID = \"0\">");
            // With no FromModifiedDate key, no date filter is written and the query covers all
            // not-paid invoices. A ToModifiedDate without FromModifiedDate is ignored.
            if (InvoiceData["FromModifiedDate"] != null)
            {
                xmlRequest.Append("<TxnDateRangeFilter>");
                xmlRequest.Append("<FromTxnDate>" + XmlEscape(InvoiceData["FromModifiedDate"]) + "</FromTxnDate>");
                if (InvoiceData["ToModifiedDate"] != null) xmlRequest.Append("<ToTxnDate>" + XmlEscape(InvoiceData["ToModifiedDate"]) + "</ToTxnDate>");
                xmlRequest.Append("</TxnDateRangeFilter>");
            }
            // Restricts results to invoices that are not fully paid. Line items and linked
            // transactions are not requested, so the child table filled later only gets rows if
            // the reply still contains InvoiceLineRet nodes.
            xmlRequest.Append("<PaidStatus>NotPaidOnly</PaidStatus>");
            xmlRequest.Append("<IncludeLineItems>0</IncludeLineItems>");
            xmlRequest.Append("<IncludeLinkedTxns>0</IncludeLinkedTxns>");
            xmlRequest.Append("<OwnerID>0</OwnerID>");



            xmlRequest.Append("</InvoiceQueryRq>");
            xmlRequest.Append("</QBXMLMsgsRq>");
            xmlRequest.Append("</QBXML>");

            return xmlRequest.ToString();
        }

        /// <summary>
        /// Builds an InvoiceModRq for one invoice. The header fields repeat the add request, and
        /// each item line is tied to an existing invoice line through a TxnLineID taken from
        /// txnLineIdList by position.
        /// </summary>
        private static string GenerateXMLRequest_ModInvoice(NameValueCollection InvoiceData, List<string> txnLineIdList)
        {
            string txnId = InvoiceData["TxnID"] != null ? InvoiceData["TxnID"] : string.Empty;
            string editSequence = InvoiceData["EditSequence"] != null ? InvoiceData["EditSequence"] : string.Empty;
            // Both values are required to identify the invoice and its current edit version. If
            // either is missing or blank, the method returns "" and the caller sends that empty
            // text as the request.
            if (string.IsNullOrWhiteSpace(txnId) || string.IsNullOrWhiteSpace(editSequence))
            {
                return string.Empty;
            }

            StringBuilder xmlRequest = new StringBuilder();

            xmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            xmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            xmlRequest.Append("<QBXML>");
            xmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            xmlRequest.Append("<InvoiceModRq requestID = \"0\">");
            xmlRequest.Append("<InvoiceMod>");
            xmlRequest.Append("<TxnID>" + XmlEscape(txnId) + "</TxnID>");
            xmlRequest.Append("<EditSequence>" + XmlEscape(editSequence) + "</EditSequence>");
            // The CustomerRef block is written if either key exists. ListID is written before
            // FullName, and each is written only when its own key is present.
            if (InvoiceData["CustomerRef"] != null || InvoiceData["CustomerRefID"] != null)
            {
                xmlRequest.Append("<CustomerRef>");
                if (InvoiceData["CustomerRefID"] != null) xmlRequest.Append("<ListID>" + XmlEscape(InvoiceData["CustomerRefID"].ToString()) + "</ListID>");
                if (InvoiceData["CustomerRef"] != null) xmlRequest.Append("<FullName>" + XmlEscape(InvoiceData["CustomerRef"].ToString()) + "</FullName>");
                xmlRequest.Append("</CustomerRef>");
            }
            if (InvoiceData["TxnDate"] != null) xmlRequest.Append("<TxnDate>" + XmlEscape(InvoiceData["TxnDate"].ToString()) + "</TxnDate>");
            // The caller's DocNumber key maps to the qbXML RefNumber element.
            if (InvoiceData["DocNumber"] != null) xmlRequest.Append("<RefNumber>" + XmlEscape(InvoiceData["DocNumber"].ToString()) + "</RefNumber>");

            // The BillAddr key works only as a switch: its value is never read. The address lines
            // come from the BLine1, BLine2, BCity, BState and BPostalCode keys.
            if (InvoiceData["BillAddr"] != null)
            {
                xmlRequest.Append("<BillAddress>");
                if (InvoiceData["BLine1"] != null) xmlRequest.Append("<Addr1>" + XmlEscape(InvoiceData["BLine1"].ToString()) + "</Addr1>");
                if (InvoiceData["BLine2"] != null) xmlRequest.Append("<Addr2>" + XmlEscape(InvoiceData["BLine2"].ToString()) + "</Addr2>");
                if (InvoiceData["BCity"] != null) xmlRequest.Append("<City>" + XmlEscape(InvoiceData["BCity"].ToString()) + "</City>");
                if (InvoiceData["BState"] != null) xmlRequest.Append("<State>" + XmlEscape(InvoiceData["BState"].ToString()) + "</State>");
                if (InvoiceData["BPostalCode"] != null) xmlRequest.Append("<PostalCode>" + XmlEscape(InvoiceData["BPostalCode"].ToString()) + "</PostalCode>");
                xmlRequest.Append("</BillAddress>");
            }

            // As with BillAddr, the ShipAddr key only switches the block on. Unlike the bill
            // address, this block also takes a Country from SCountry.
            if (InvoiceData["ShipAddr"] != null)
            {
                xmlRequest.Append("<ShipAddress>");
                if (InvoiceData["SLine1"] != null) xmlRequest.Append("<Addr1>" + XmlEscape(InvoiceData["SLine1"].ToString()) + "</Addr1>");
                if (InvoiceData["SLine2"] != null) xmlRequest.Append("<Addr2>" + XmlEscape(InvoiceData["SLine2"].ToString()) + "</Addr2>");
                if (InvoiceData["SCity"] != null) xmlRequest.Append("<City>" + XmlEscape(InvoiceData["SCity"].ToString()) + "</City>");
                if (InvoiceData["SState"] != null) xmlRequest.Append("<State>" + XmlEscape(InvoiceData["SState"].ToString()) + "</State>");
                if (InvoiceData["SPostalCode"] != null) xmlRequest.Append("<PostalCode>" + XmlEscape(InvoiceData["SPostalCode"].ToString()) + "</PostalCode>");
                if (InvoiceData["SCountry"] != null) xmlRequest.Append("<Country>" + XmlEscape(InvoiceData["SCountry"].ToString()) + "</Country>");
                xmlRequest.Append("</ShipAddress>");
            }

            // Terms are referenced by full name only; no ListID is written.
            if (InvoiceData["Terms"] != null)
            {
                xmlRequest.Append("<TermsRef>");
                xmlRequest.Append("<FullName>" + XmlEscape(InvoiceData["Terms"]) + "</FullName>");
                xmlRequest.Append("</TermsRef>");
            }

            if (InvoiceData["DueDate"] != null) xmlRequest.Append("<DueDate>" + XmlEscape(InvoiceData["DueDate"].ToString()) + "</DueDate>");
            if (InvoiceData["Memo"] != null) xmlRequest.Append("<Memo>" + XmlEscape(InvoiceData["Memo"].ToString()) + "</Memo>");

            // ItemsInfo is a '^'-separated list of lines, and each line is '='-separated as
            // item=description=quantity=amount. For example, "$$Widget=Blue=2=40.00^ABC123==1="
            // gives two lines.
            if (InvoiceData["ItemsInfo"] != null)
            {
                var items = InvoiceData["ItemsInfo"].ToString().Split('^');
                for (int i = 0; i < items.Length; i++)
                {
                    var itemStr = items[i];
                    // Pairs line i with txnLineIdList[i]. With ItemsInfo "A^B^C" and ids ["L1",
                    // ""], only A is sent (with L1): B is skipped because its id is blank, and C
                    // is skipped because the list has no third entry.
                    string txnLineId = txnLineIdList.Count > i ? txnLineIdList[i] : string.Empty;
                    // A line without an id is left out entirely, so this method only changes
                    // existing invoice lines and never adds new ones.
                    if (string.IsNullOrWhiteSpace(txnLineId))
                    {
                        continue;
                    }

                    // Split gives at least one element, so itemdetail[0] always exists. The length
                    // checks below guard the optional description, quantity and amount fields.
                    var itemdetail = itemStr.Split('=');
                    xmlRequest.Append("<InvoiceLineMod>");
                    xmlRequest.Append("<TxnLineID>" + XmlEscape(txnLineId) + "</TxnLineID>");
                    if (itemdetail[0].ToString() != "")
                    {
                        xmlRequest.Append("<ItemRef>");
                        // A "$$" marker means the item is given by full name: "$$Widget" becomes
                        // FullName "Widget". Without the marker, the whole text is sent as a
                        // ListID.
                        if (itemdetail[0].ToString().Contains("$$")) xmlRequest.Append("<FullName>" + XmlEscape(itemdetail[0].ToString().Replace("$$", "")) + "</FullName>");
                        else xmlRequest.Append("<ListID>" + XmlEscape(itemdetail[0].ToString()) + "</ListID>");
                        xmlRequest.Append("</ItemRef>");
                    }
                    // Each optional field is written only when its position exists and is
                    // non-empty. "ABC123==1=" therefore gives ItemRef and Quantity 1, with no Desc
                    // and no Amount.
                    if (itemdetail.Length > 1)
                    {
                        if (itemdetail[1].ToString() != "") xmlRequest.Append("<Desc>" + XmlEscape(itemdetail[1].ToString()) + "</Desc>");
                    }
                    if (itemdetail.Length > 2)
                    {
                        if (itemdetail[2].ToString() != "") xmlRequest.Append("<Quantity>" + XmlEscape(itemdetail[2].ToString()) + "</Quantity>");
                    }
                    if (itemdetail.Length > 3)
                    {
                        if (itemdetail[3].ToString() != "") xmlRequest.Append("<Amount>" + XmlEscape(itemdetail[3].ToString()) + "</Amount>");
                    }
                    // Every modified line gets the sales tax code named NON, whatever the input
                    // says.
                    xmlRequest.Append("<SalesTaxCodeRef>");
                    xmlRequest.Append("<FullName>NON</FullName >");
                    xmlRequest.Append("</SalesTaxCodeRef>");
                    xmlRequest.Append("</InvoiceLineMod>");
                }
            }
            // The closing tags are appended in reverse order of the opening ones, which keeps the
            // document well formed after any number of lines.
            xmlRequest.Append("</InvoiceMod>");
            xmlRequest.Append("</InvoiceModRq>");
            xmlRequest.Append("</QBXMLMsgsRq>");
            xmlRequest.Append("</QBXML>");
            return xmlRequest.ToString();
        }

        /// <summary>
        /// Extract the Response from QB
        /// </summary>
        private static NameValueCollection ExtractQBResponse_Unpaid(string QBResponse, string Path)
        {
            // Called before any rows are added to HelpClass.dtQBMaster and dtQBChild below. Those
            // shared tables, not the returned collection, carry the invoice data from this method.
            HelpClass.Clear_Intialize_Table("INV");

            //Load detail of xml into xmldoc
            XmlDocument xmlDoc = new XmlDocument();
            // Malformed reply text makes LoadXml throw. No catch exists in this method, so the
            // exception reaches Retrieve_QBInvoiceUnPaid's catch.
            xmlDoc.LoadXml(QBResponse);

            // Collects every InvoiceRet under the given response node at any depth. Each one
            // becomes one master row.
            XmlNodeList oNodeList_Tick = xmlDoc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//InvoiceRet");
            if (oNodeList_Tick.Count > 0)
            {
                for (int i = 0; i < oNodeList_Tick.Count; i++)
                {
                    XmlNode oNode = oNodeList_Tick[i];

                    DataRow drMaster = HelpClass.dtQBMaster.NewRow();
                    // Missing text elements become "", while most missing amount or date fields
                    // default to "0" or "0.00" further down. This keeps the decimal conversions
                    // below from getting an empty string.
                    drMaster["TxnID"] = oNode["TxnID"] == null ? "" : oNode["TxnID"].InnerXml;
                    drMaster["TimeCreated"] = oNode["TimeCreated"] == null ? "" : oNode["TimeCreated"].InnerXml;
                    drMaster["TimeModified"] = oNode["TimeModified"] == null ? "" : oNode["TimeModified"].InnerXml;
                    drMaster["EditSequence"] = oNode["EditSequence"] == null ? "" : oNode["EditSequence"].InnerXml;
                    drMaster["TxnNumber"] = oNode["TxnNumber"] == null ? "" : oNode["TxnNumber"].InnerXml;
                    // Customer columns are set only when CustomerRef exists. Otherwise they keep
                    // whatever value the new row gives them by default.
                    if (oNode["CustomerRef"] != null)
                    {
                        drMaster["CustomerListID"] = oNode["CustomerRef"].SelectSingleNode("ListID") == null ? "" : oNode["CustomerRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["CustomerFullName"] = oNode["CustomerRef"].SelectSingleNode("FullName") == null ? "" : oNode["CustomerRef"].SelectSingleNode("FullName").InnerXml;
                    }

                    if (oNode["ClassRef"] != null)
                    {
                        drMaster["ClassListID"] = oNode["ClassRef"].SelectSingleNode("ListID") == null ? "" : oNode["ClassRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["ClassListName"] = oNode["ClassRef"].SelectSingleNode("ListID") == null ? "" : oNode["ClassRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    if (oNode["ARAccountRef"] != null)
                    {
                        drMaster["ARAccountListID"] = oNode["ARAccountRef"].SelectSingleNode("ListID") == null ? "" : oNode["ARAccountRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["ARAccountListName"] = oNode["ARAccountRef"].SelectSingleNode("ListID") == null ? "" : oNode["ARAccountRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    if (oNode["TemplateRef"] != null)
                    {
                        drMaster["TemplateListID"] = oNode["TemplateRef"].SelectSingleNode("ListID") == null ? "" : oNode["TemplateRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["TemplateListName"] = oNode["TemplateRef"].SelectSingleNode("ListID") == null ? "" : oNode["TemplateRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    drMaster["TxnDate"] = oNode["TxnDate"] == null ? "" : oNode["TxnDate"].InnerXml;
                    drMaster["RefNumber"] = oNode["RefNumber"] == null ? "" : oNode["RefNumber"].InnerXml;
                    drMaster["IsPending"] = oNode["IsPending"] == null ? "" : oNode["IsPending"].InnerXml;
                    drMaster["IsFinanceCharge"] = oNode["IsFinanceCharge"] == null ? "" : oNode["IsFinanceCharge"].InnerXml;
                    drMaster["PONumber"] = oNode["PONumber"] == null ? "" : oNode["PONumber"].InnerXml;
                    if (oNode["TermsRef"] != null)
                    {
                        // A TermsRef without a ListID stores "0" rather than an empty string.
                        drMaster["TermsListID"] = oNode["TermsRef"].SelectSingleNode("ListID") == null ? "0" : oNode["TermsRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["TermsFullName"] = oNode["TermsRef"].SelectSingleNode("FullName") == null ? "" : oNode["TermsRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    if (oNode["CurrencyRef"] != null)
                    {
                        drMaster["CurrencyFullName"] = oNode["CurrencyRef"].SelectSingleNode("FullName") == null ? "" : oNode["CurrencyRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    if (oNode["ShipMethodRef"] != null)
                        drMaster["ShipMethod"] = oNode["ShipMethodRef"].SelectSingleNode("FullName") == null ? "" : oNode["ShipMethodRef"].SelectSingleNode("FullName").InnerXml;
                    // DueDate and ShipDate default to the text "0" when the element is absent.
                    drMaster["DueDate"] = oNode["DueDate"] == null ? "0" : oNode["DueDate"].InnerXml;
                    drMaster["ShipDate"] = oNode["ShipDate"] == null ? "0" : oNode["ShipDate"].InnerXml;
                    drMaster["Subtotal"] = oNode["Subtotal"] == null ? "0" : oNode["Subtotal"].InnerXml;
                    if (oNode["ItemSalesTaxRef"] != null)
                    {
                        drMaster["SalesTaxListID"] = oNode["ItemSalesTaxRef"].SelectSingleNode("ListID") == null ? "0" : oNode["ItemSalesTaxRef"].SelectSingleNode("ListID").InnerXml;
                        drMaster["SalesTaxCode"] = oNode["ItemSalesTaxRef"].SelectSingleNode("FullName") == null ? "" : oNode["ItemSalesTaxRef"].SelectSingleNode("FullName").InnerXml;
                    }
                    // Sales tax total and percentage default to "0.00", so the total below still
                    // converts when the invoice has no tax.
                    drMaster["SalesTaxTotal"] = oNode["SalesTaxTotal"] == null ? "0.00" : oNode["SalesTaxTotal"].InnerXml;
                    drMaster["SalesTaxPercentage"] = oNode["SalesTaxPercentage"] == null ? "0.00" : oNode["SalesTaxPercentage"].InnerXml;
                    drMaster["AppliedAmount"] = oNode["AppliedAmount"] == null ? "0" : oNode["AppliedAmount"].InnerXml;
                    drMaster["BalanceRemaining"] = oNode["BalanceRemaining"] == null ? "0" : oNode["BalanceRemaining"].InnerXml;
                    drMaster["IsPaid"] = oNode["IsPaid"] == null ? "" : oNode["IsPaid"].InnerXml;
                    drMaster["IsToBePrinted"] = oNode["IsToBePrinted"] == null ? "" : oNode["IsToBePrinted"].InnerXml;
                    drMaster["IsToBeEmailed"] = oNode["IsToBeEmailed"] == null ? "" : oNode["IsToBeEmailed"].InnerXml;
                    drMaster["Memo"] = oNode["Memo"] == null ? "" : oNode["Memo"].InnerXml;

                    // Total = Subtotal + SalesTaxTotal, converted from the stored text. For
                    // example, Subtotal "100.00" and SalesTaxTotal "8.00" give 108.00.
                    drMaster["total_amount"] = Convert.ToDecimal(drMaster["Subtotal"]) + Convert.ToDecimal(drMaster["SalesTaxTotal"]);
                    // Reads the BalanceRemaining element directly, so an InvoiceRet without it
                    // throws here. The comparison is on the exact text "0.00", which is the only
                    // case labelled "Paid".
                    if (oNode["BalanceRemaining"].InnerXml.ToString() == "0.00")
                    {
                        drMaster["status"] = "Paid";
                    }
                    else if (Convert.ToDecimal(drMaster["BalanceRemaining"].ToString()) > 0 && Convert.ToDecimal(drMaster["BalanceRemaining"].ToString()) < Convert.ToDecimal(drMaster["total_amount"].ToString()))
                    {
                        drMaster["status"] = "Partially Paid";
                    }
                    else
                    {
                        drMaster["status"] = "NotPaidOnly";
                    }


                    // Joins the text of each child of the address block with '^' in document
                    // order. Children Addr1 "Acme" and City "Springfield" give "Acme^Springfield".
                    if (oNode["BillAddressBlock"] != null)
                    {
                        var BillAddress = "";
                        foreach (XmlNode nodeaddress in oNode["BillAddressBlock"].ChildNodes)
                        {
                            if (nodeaddress != null)
                            {
                                if (BillAddress == "") BillAddress = nodeaddress.InnerXml;
                                else BillAddress = BillAddress + "^" + nodeaddress.InnerXml;
                            }
                            else
                            {
                                if (BillAddress == "") BillAddress = "";
                                else BillAddress += "^";
                            }
                        }
                        drMaster["BillAddress"] = BillAddress;
                    }
                    // The ship address is flattened the same way, with '^' between child elements.
                    if (oNode["ShipAddressBlock"] != null)
                    {
                        var ShipAddress = "";
                        foreach (XmlNode nodeaddress in oNode["ShipAddressBlock"].ChildNodes)
                        {
                            if (nodeaddress != null)
                            {
                                if (ShipAddress == "") ShipAddress = nodeaddress.InnerXml;
                                else ShipAddress = ShipAddress + "^" + nodeaddress.InnerXml;
                            }
                            else
                            {
                                if (ShipAddress == "") ShipAddress = "";
                                else ShipAddress += "^";
                            }
                        }
                        drMaster["ShipAddress"] = ShipAddress;
                    }

                    // The master row is added before its lines, and each child row below copies
                    // the parent's TxnID so that the two tables can be joined.
                    HelpClass.dtQBMaster.Rows.Add(drMaster);

                    // Only direct InvoiceLineRet children of this invoice are read. Line groups or
                    // other line types produce no child rows.
                    XmlNodeList oNodeList = oNode.SelectNodes("InvoiceLineRet");
                    foreach (XmlNode nodeitems in oNodeList)
                    {
                        DataRow drChild = HelpClass.dtQBChild.NewRow();
                        drChild["TxnID"] = oNode["TxnID"] == null ? "" : oNode["TxnID"].InnerXml;

                        drChild["TxnLineID"] = nodeitems["TxnLineID"] == null ? "" : nodeitems["TxnLineID"].InnerXml;
                        if (nodeitems["ItemRef"] != null)
                        {
                            drChild["ItemListID"] = nodeitems["ItemRef"].SelectSingleNode("ListID") == null ? "" : nodeitems["ItemRef"].SelectSingleNode("ListID").InnerXml;
                            drChild["ItemFullName"] = nodeitems["ItemRef"].SelectSingleNode("FullName") == null ? "" : nodeitems["ItemRef"].SelectSingleNode("FullName").InnerXml;
                        }
                        // Missing quantity defaults to "0", and missing Rate or Amount to "0.00".
                        drChild["Quantity"] = nodeitems["Quantity"] == null ? "0" : nodeitems["Quantity"].InnerXml;
                        drChild["Description"] = nodeitems["Desc"] == null ? "" : nodeitems["Desc"].InnerXml;
                        if (nodeitems["ClassRef"] != null)
                        {
                            drChild["ClassListID"] = nodeitems["ClassRef"].SelectSingleNode("ListID") == null ? "0" : nodeitems["ClassRef"].SelectSingleNode("ListID").InnerXml;
                            drChild["ClassListName"] = nodeitems["ClassRef"].SelectSingleNode("ListID") == null ? "0" : nodeitems["ClassRef"].SelectSingleNode("FullName").InnerXml;
                        }

                        drChild["Rate"] = nodeitems["Rate"] == null ? "0.00" : nodeitems["Rate"].InnerXml;
                        drChild["Amount"] = nodeitems["Amount"] == null ? "0.00" : nodeitems["Amount"].InnerXml;
                        // Both sales tax code columns are filled only when SalesTaxCodeRef is
                        // present. A missing ListID stores "0.00".
                        if (nodeitems["SalesTaxCodeRef"] != null)
                        {
                            drChild["SalesTaxCodeFullName"] = nodeitems["SalesTaxCodeRef"].SelectSingleNode("FullName") == null ? "" : nodeitems["SalesTaxCodeRef"].SelectSingleNode("FullName").InnerXml;
                            drChild["SalesTaxCodeName"] = nodeitems["SalesTaxCodeRef"].SelectSingleNode("ListID") == null ? "0.00" : nodeitems["SalesTaxCodeRef"].SelectSingleNode("ListID").InnerXml;
                        }
                        // Inventory site columns are filled only when InventorySiteRef exists on
                        // the line.
                        if (nodeitems["InventorySiteRef"] != null)
                        {
                            drChild["SiteID"] = nodeitems["InventorySiteRef"].SelectSingleNode("ListID") == null ? "0.00" : nodeitems["InventorySiteRef"].SelectSingleNode("ListID").InnerXml;
                            drChild["SiteName"] = nodeitems["InventorySiteRef"].SelectSingleNode("ListID") == null ? "0.00" : nodeitems["InventorySiteRef"].SelectSingleNode("FullName").InnerXml;
                        }

                        HelpClass.dtQBChild.Rows.Add(drChild);
                    }
                }
                // After all rows are written, the result carries only the status "Find Invoice".
                // Callers read the invoices from the helper tables.
                dicResult.Add("Status", "Find Invoice");
            }
            else
            {
                // Empties the collection so that the only entry is the no-match status.
                dicResult.Clear();
                dicResult.Add("Status", Query_NoMatch);
            }

            // Returns the shared result field.
            return dicResult;
        }
        #endregion

        #region --- Add ---
        /// <summary>
        /// The only entry point that records the caught exception in QbException. Its error status
        /// also includes the last checkpoint and any pending extraction step on separate lines.
        /// </summary>
        public static NameValueCollection Add_QBInvoice(NameValueCollection InvoiceData)
        {
            // Reset before anything else so that a QbException left over from an earlier failed
            // add is not reported for this call.
            QbException = null;
            string StepProcess = "start";

            ClearVariables();

            try
            {
                //Clear Dictionary
                dicResult.Clear();

                // StepProcess is updated after each stage. The catch block reports it as
                // "checkpoint: <stage>".
                StepProcess = "cleared variables";
                //Generate Invoice Add XML
                QBRequest = GenerateXmlRequest_AddInvoice(InvoiceData);
                StepProcess = "generated XML";
                //Generate Log Description
                string recID = InvoiceData["Memo"] != null ? InvoiceData["Memo"].ToString() : "Unknown PkId";

                //Send Query to QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Invoice", recID);
                StepProcess = "processed request";

                //Check the Response is Error is not
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//InvoiceAddRs");
                StepProcess = "checked response for error";
                if (!Message.Contains("Error:"))
                {
                    //Extract the Response from QB
                    dicResult = ExtractQBResponse(QBResponse, "InvoiceAddRs", "");
                    StepProcess = "extracted response";
                }
                else //Return the Error Message
                {
                    // The checked error message becomes the status.
                    dicResult.Add("Status", Message);
                    StepProcess = "set status message";
                }
            }
            catch (Exception ex)
            {
                QbException = ex;
                // Builds a multi-line status: the error text, then "checkpoint: " with the last
                // completed stage, then the extraction step when one is recorded.
                var msg = ErrorPrefix + ex.Message + Environment.NewLine;
                msg += "checkpoint: " + StepProcess;
                // _extractStep is not cleared at the start of this method, so any value here is
                // whatever the most recent extraction left in the field.
                if (!string.IsNullOrWhiteSpace(_extractStep))
                {
                    msg += Environment.NewLine + "Extract Step: '" + _extractStep + "'";
                }
                dicResult.Add("Status", msg);
            }

            return dicResult;
        }

        /// <summary>
        /// Generate the Add Request XML
        /// </summary>
        public static string GenerateXmlRequest_AddInvoice(NameValueCollection InvoiceData)
        {
            // Builds one InvoiceAddRq for a new invoice from the same InvoiceData keys that the
            // modify builder uses, plus ARAccountRefId. Each value is escaped before insertion.
            StringBuilder xmlRequest = new StringBuilder();

            xmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            xmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            xmlRequest.Append("<QBXML>");
            xmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            xmlRequest.Append("<InvoiceAddRq requestID = \"0\">");
            xmlRequest.Append("<InvoiceAdd>");
            // The CustomerRef block is written if either key exists. ListID and FullName are each
            // added only when their own key is present.
            if (InvoiceData["CustomerRef"] != null || InvoiceData["CustomerRefID"] != null)
            {
                xmlRequest.Append("<CustomerRef>");
                if (InvoiceData["CustomerRefID"] != null) xmlRequest.Append("<ListID>" + XmlEscape(InvoiceData["CustomerRefID"].ToString()) + "</ListID>");
                if (InvoiceData["CustomerRef"] != null) xmlRequest.Append("<FullName>" + XmlEscape(InvoiceData["CustomerRef"].ToString()) + "</FullName>");
                xmlRequest.Append("</CustomerRef>");
            }

            // The receivables account is referenced by ListID only.
            if (InvoiceData["ARAccountRefId"] != null)
            {
                xmlRequest.Append("<ARAccountRef>");
                xmlRequest.Append("<ListID>" + XmlEscape(InvoiceData["ARAccountRefId"].ToString()) + "</ListID>");
                xmlRequest.Append("</ARAccountRef>");
            }

            if (InvoiceData["TxnDate"] != null) xmlRequest.Append("<TxnDate>" + XmlEscape(InvoiceData["TxnDate"].ToString()) + "</TxnDate>");
            // DocNumber maps to the qbXML RefNumber element, as in the modify request.
            if (InvoiceData["DocNumber"] != null) xmlRequest.Append("<RefNumber>" + XmlEscape(InvoiceData["DocNumber"].ToString()) + "</RefNumber>");

            //Billing Address of the Customer
            if (InvoiceData["BillAddr"] != null)
            {
                // Runs only when the BillAddr key exists. Its value is ignored, and the lines come
                // from the B-prefixed keys.
                xmlRequest.Append("<BillAddress>");
                if (InvoiceData["BLine1"] != null) xmlRequest.Append("<Addr1>" + XmlEscape(InvoiceData["BLine1"].ToString()) + "</Addr1>");
                if (InvoiceData["BLine2"] != null) xmlRequest.Append("<Addr2>" + XmlEscape(InvoiceData["BLine2"].ToString()) + "</Addr2>");
                if (InvoiceData["BCity"] != null) xmlRequest.Append("<City>" + XmlEscape(InvoiceData["BCity"].ToString()) + "</City>");
                if (InvoiceData["BState"] != null) xmlRequest.Append("<State>" + XmlEscape(InvoiceData["BState"].ToString()) + "</State>");
                if (InvoiceData["BPostalCode"] != null) xmlRequest.Append("<PostalCode>" + XmlEscape(InvoiceData["BPostalCode"].ToString()) + "</PostalCode>");
                xmlRequest.Append("</BillAddress>");
            }

            //Shipping Address of the Customer
            if (InvoiceData["ShipAddr"] != null)
            {
                // Runs only when the ShipAddr key exists, taking lines from the S-prefixed keys,
                // including SCountry.
                xmlRequest.Append("<ShipAddress>");
                if (InvoiceData["SLine1"] != null) xmlRequest.Append("<Addr1>" + XmlEscape(InvoiceData["SLine1"].ToString()) + "</Addr1>");
                if (InvoiceData["SLine2"] != null) xmlRequest.Append("<Addr2>" + XmlEscape(InvoiceData["SLine2"].ToString()) + "</Addr2>");
                if (InvoiceData["SCity"] != null) xmlRequest.Append("<City>" + XmlEscape(InvoiceData["SCity"].ToString()) + "</City>");
                if (InvoiceData["SState"] != null) xmlRequest.Append("<State>" + XmlEscape(InvoiceData["SState"].ToString()) + "</State>");
                if (InvoiceData["SPostalCode"] != null) xmlRequest.Append("<PostalCode>" + XmlEscape(InvoiceData["SPostalCode"].ToString()) + "</PostalCode>");
                if (InvoiceData["SCountry"] != null) xmlRequest.Append("<Country>" + XmlEscape(InvoiceData["SCountry"].ToString()) + "</Country>");
                xmlRequest.Append("</ShipAddress>");
            }


            // Terms are referenced by full name only.
            if (InvoiceData["Terms"] != null)
            {
                xmlRequest.Append("<TermsRef>");
                xmlRequest.Append("<FullName>" + XmlEscape(InvoiceData["Terms"]) + "</FullName>");
                xmlRequest.Append("</TermsRef>");
            }

            if (InvoiceData["DueDate"] != null) xmlRequest.Append("<DueDate>" + XmlEscape(InvoiceData["DueDate"].ToString()) + "</DueDate>");

            if (InvoiceData["Memo"] != null) xmlRequest.Append("<Memo>" + XmlEscape(InvoiceData["Memo"].ToString()) + "</Memo>");


            // Uses the same '^' and '=' line format as the modify builder. Here every line becomes
            // a new InvoiceLineAdd and no TxnLineID is needed.
            if (InvoiceData["ItemsInfo"] != null)
            {
                var items = InvoiceData["ItemsInfo"].ToString().Split('^');
                foreach (var itemStr in items)
                {
                    var itemdetail = itemStr.Split('=');
                    // The InvoiceLineAdd element is opened for every line. A line with an empty
                    // item field, such as from a trailing '^', gives an element with no content.
                    xmlRequest.Append("<InvoiceLineAdd>");
                    if (itemdetail[0].ToString() != "")
                    {
                        if (itemdetail[0].ToString() != "")
                        {
                            xmlRequest.Append("<ItemRef>");
                            // "$$" marks a full name: "$$Widget" becomes FullName "Widget". Any
                            // other text is sent as the item's ListID.
                            if (itemdetail[0].ToString().Contains("$$")) xmlRequest.Append("<FullName>" + XmlEscape(itemdetail[0].ToString().Replace("$$", "")) + "</FullName>");
                            else xmlRequest.Append("<ListID>" + XmlEscape(itemdetail[0].ToString()) + "</ListID>");
                            xmlRequest.Append("</ItemRef>");
                        }
                        // Description, quantity and amount are optional positions, each written
                        // only when present and non-empty. "ABC123=Setup==25.00" gives Desc
                        // "Setup", no Quantity and Amount 25.00.
                        if (itemdetail.Length > 1)
                        {
                            if (itemdetail[1].ToString() != "") xmlRequest.Append("<Desc>" + XmlEscape(itemdetail[1].ToString()) + "</Desc>");
                        }
                        if (itemdetail.Length > 2)
                        {
                            if (itemdetail[2].ToString() != "") xmlRequest.Append("<Quantity>" + XmlEscape(itemdetail[2].ToString()) + "</Quantity>");
                        }
                        if (itemdetail.Length > 3)
                        {
                            if (itemdetail[3].ToString() != "") xmlRequest.Append("<Amount>" + XmlEscape(itemdetail[3].ToString()) + "</Amount>");
                        }
                        // Each added line is given the NON sales tax code and IsTaxable 0,
                        // whatever the input says.
                        xmlRequest.Append("<SalesTaxCodeRef>");
                        xmlRequest.Append("<FullName>NON</FullName >");
                        xmlRequest.Append("</SalesTaxCodeRef>");
                        xmlRequest.Append("<IsTaxable>0</IsTaxable>");

                    }
                    // Closes the line element even when the item field was empty, which keeps the
                    // document well formed.
                    xmlRequest.Append("</InvoiceLineAdd>");
                }
            }
            xmlRequest.Append("</InvoiceAdd>");
            xmlRequest.Append("</InvoiceAddRq>");
            xmlRequest.Append("</QBXMLMsgsRq>");
            xmlRequest.Append("</QBXML>");

            // Returns the complete request text. No validation against the qbXML schema is done
            // here.
            return xmlRequest.ToString();
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entity references, so
        /// "A&amp;B" becomes "A&amp;amp;B". A null input stays null, and concatenating null adds
        /// nothing to the string.
        /// </summary>
        private static string XmlEscape(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Returns the InnerXml of the named child element, or "" when the node or the child is
        /// missing. InnerXml keeps markup, so text stored as "A&amp;amp;B" comes back as
        /// "A&amp;amp;B" rather than "A&amp;B".
        /// </summary>
        private static string NodeInnerXml(XmlNode oNode, string field)
        {
            if (oNode != null)
            {
                if (oNode[field] != null)
                {
                    return oNode[field].InnerXml;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Extract the Invoice response XML
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string Path, string SalesInvoice)
        {
            // Every exception in this method is caught below and turned into a status entry.
            // Callers therefore always get a collection back from this method.
            try
            {
                //Load detail of xml into xmldoc
                XmlDocument xmlDoc = new XmlDocument();
                // _extractStep is updated before each stage, so it names the stage that was
                // running if an exception or hang occurs.
                _extractStep = "Loading XML";
                xmlDoc.LoadXml(QBResponse);
                _extractStep = "Loaded XML";

                // Clears the shared collection in place, so the caller's reference and this
                // method's result are the same object.
                dicResult.Clear();

                // Select list of invoice for given Path
                _extractStep = "Selecting Nodes '" + Path + "'";
                // Collects every InvoiceRet under the named response node, e.g. "InvoiceQueryRs",
                // at any depth.
                XmlNodeList oNodeList_Tick = xmlDoc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//InvoiceRet");

                // Load new list with available invoicelist result
                if (oNodeList_Tick != null ? oNodeList_Tick.Count > 0 : false)
                {
                    _extractStep = "Result List Count > 0";

                    // Load data of invoice with given referenceNumber
                    if (!string.IsNullOrWhiteSpace(SalesInvoice))
                    {
                        _extractStep = "Extracting SalesReceipt Info";
                        bool found = false;
                        //Find the queried invoice and return with reuired info in the invoicedata dictionary.
                        for (int i = 0; i < oNodeList_Tick.Count; i++)
                        {
                            XmlNode oNode = oNodeList_Tick[i];
                            _extractStep = "Pulled SalesReceipt Node";

                            // Load data of invoice with given TxnID
                            if (oNode["TxnID"]?.InnerXml?.ToLower() == SalesInvoice.ToLower())
                            {
                                dicResult.Add("Status", Success_Find);
                                dicResult.Add("RefNumber", NodeInnerXml(oNode, "RefNumber"));
                                dicResult.Add("TxnID", NodeInnerXml(oNode, "TxnID"));
                                dicResult.Add("TxnDate", NodeInnerXml(oNode, "TxnDate"));
                                dicResult.Add("EditSequence", NodeInnerXml(oNode, "EditSequence"));
                                dicResult.Add("BalanceRemaining", NodeInnerXml(oNode, "BalanceRemaining"));
                                // Line ids are joined with commas in document order. Lines "L1"
                                // and "L2" give "L1,L2", and the key is left out when the invoice
                                // has no lines with an id.
                                var lineIds = string.Empty;

                                _extractStep = "Pulling SalesReceipt Lines TxnId";
                                XmlNodeList oNodeList = oNode?.SelectNodes("InvoiceLineRet");
                                if (oNodeList != null ? oNodeList.Count > 0 : false)
                                {
                                    foreach (XmlNode nodeitems in oNodeList)
                                    {
                                        if (nodeitems != null)
                                        {
                                            if (nodeitems["TxnLineID"] != null)
                                            {
                                                if (!string.IsNullOrWhiteSpace(lineIds))
                                                {
                                                    lineIds += ",";
                                                }
                                                lineIds += nodeitems["TxnLineID"].InnerXml;
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(lineIds))
                                {
                                    dicResult.Add("TxnLineID", lineIds);
                                }

                                found = true;
                                break;
                            }
                            else if (oNode["Memo"]?.InnerXml?.ToLower() == SalesInvoice.ToLower())
                            {
                                dicResult.Add("Status", Success_Find);
                                dicResult.Add("RefNumber", NodeInnerXml(oNode, "RefNumber"));
                                dicResult.Add("TxnID", NodeInnerXml(oNode, "TxnID"));
                                dicResult.Add("TxnDate", NodeInnerXml(oNode, "TxnDate"));
                                dicResult.Add("EditSequence", NodeInnerXml(oNode, "EditSequence"));
                                dicResult.Add("BalanceRemaining", NodeInnerXml(oNode, "BalanceRemaining"));
                                var lineIds = string.Empty;

                                _extractStep = "Pulling SalesReceipt Lines Memo";
                                XmlNodeList oNodeList = oNode?.SelectNodes("InvoiceLineRet");
                                if (oNodeList != null ? oNodeList.Count > 0 : false)
                                {
                                    foreach (XmlNode nodeitems in oNodeList)
                                    {
                                        if (nodeitems != null)
                                        {
                                            if (nodeitems["TxnLineID"] != null)
                                            {
                                                if (!string.IsNullOrWhiteSpace(lineIds))
                                                {
                                                    lineIds += ",";
                                                }
                                                lineIds += nodeitems["TxnLineID"].InnerXml;
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(lineIds))
                                {
                                    dicResult.Add("TxnLineID", lineIds);
                                }

                                found = true;
                                break;
                            }
                        }

                        // No record found
                        if (!found && dicResult["TxnLineID"] == null)
                        {
                            dicResult.Add("Status", Query_NoMatch);
                        }
                    }
                    else
                    {
                        //Handle the Response
                        if (Path == "InvoiceAddRs") //Add  
                        {
                            // An add reply is read from its first InvoiceRet only.
                            XmlNode oNode = oNodeList_Tick[0];
                            dicResult.Add("Status", "Add Invoice");
                            dicResult.Add("RefNumber", NodeInnerXml(oNode, "RefNumber"));
                            dicResult.Add("TxnID", NodeInnerXml(oNode, "TxnID"));
                            dicResult.Add("TxnDate", NodeInnerXml(oNode, "TxnDate"));
                            dicResult.Add("EditSequence", NodeInnerXml(oNode, "EditSequence"));
                            dicResult.Add("TimeModified", NodeInnerXml(oNode, "TimeModified"));
                        }
                        else if (Path == "InvoiceModRs")//Modify
                        {
                            // A modify reply is read from its first InvoiceRet only. Unlike the
                            // add result, TxnDate is not included.
                            XmlNode oNode = oNodeList_Tick[0];
                            dicResult.Add("Status", Success_Mod);
                            dicResult.Add("RefNumber", NodeInnerXml(oNode, "RefNumber"));
                            dicResult.Add("TxnID", NodeInnerXml(oNode, "TxnID"));
                            dicResult.Add("EditSequence", NodeInnerXml(oNode, "EditSequence"));
                            dicResult.Add("TimeModified", NodeInnerXml(oNode, "TimeModified"));
                        }
                        else
                        {
                            // For a plain query, every invoice's values are added under the same
                            // keys. NameValueCollection keeps multiple values per key, so
                            // dicResult["TxnID"] for two invoices reads "id1,id2".
                            dicResult.Add("Status", Success_Query);
                            for (int i = 0; i < oNodeList_Tick.Count; i++)
                            {
                                XmlNode oNode = oNodeList_Tick[i];
                                dicResult.Add("RefNumber", NodeInnerXml(oNode, "RefNumber"));
                                dicResult.Add("TxnID", NodeInnerXml(oNode, "TxnID"));
                                dicResult.Add("EditSequence", NodeInnerXml(oNode, "EditSequence"));
                                // Each invoice's line ids are added as another TxnLineID value.
                                // Invoices without lines add nothing, so the joined TxnLineID
                                // values cannot be matched to the TxnID values by position.
                                var lineIds = string.Empty;

                                XmlNodeList oNodeList = oNode?.SelectNodes("InvoiceLineRet");
                                if (oNodeList != null ? oNodeList.Count > 0 : false)
                                {
                                    foreach (XmlNode nodeitems in oNodeList)
                                    {
                                        if (nodeitems != null)
                                        {
                                            if (nodeitems["TxnLineID"] != null)
                                            {
                                                if (!string.IsNullOrWhiteSpace(lineIds))
                                                {
                                                    lineIds += ",";
                                                }
                                                lineIds += nodeitems["TxnLineID"].InnerXml;
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(lineIds))
                                {
                                    dicResult.Add("TxnLineID", lineIds);
                                }
                            }
                        }
                    }

                }
                else //return with error message if no invoice is found in quickbooks
                {
                    // No InvoiceRet under the path gives the no-match error, for add and modify
                    // replies as well as queries.
                    dicResult.Add("Status", Query_NoMatch);
                }
            }
            catch (Exception ex)
            {
                // Keys added before the exception stay in the collection. If Status was already
                // added, the error becomes a second Status value and reading the key returns both,
                // joined by a comma.
                dicResult.Add("Status", ErrorPrefix + ex.Message);
            }
            // Returns the shared field, which the calling method then also assigns to dicResult.
            return dicResult;
        }

        #endregion

    }
}
