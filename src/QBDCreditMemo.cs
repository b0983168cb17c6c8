using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace QBDCls
{
    /// <summary>
    /// Every public call starts a new collection in one shared static field, fills it and returns
    /// it, so a collection returned earlier is kept. The class keeps no per-call state of its own.
    /// </summary>
    public static class QBDCreditMemo
    {
        //Module-Level Variables: we create variables
        //that can be used within all functions form this class without the need of declaring again and again
        private static NameValueCollection dicResult = new NameValueCollection();
        public static string QBRequest = "";
        public static string QBResponse = "";
        private static string Message = "";
        public static string Success_Find = "Find CreditMemo";
        public static string Success_Mod = "Update CreditMemo";        
        public static string Success_Query = "Get CreditMemo"; 
        //Prepending ErrorPrefix with a string that we chose, can be a way to signal errors from the calling program
        public static string ErrorPrefix = "Error: ";
        //Result status used when nothing matched the query
        public static string Query_NoMatch = ErrorPrefix + "No Result Found";

        /// <summary>
        /// Clear Sub: Clears all variables in dictionary and strings, just to get it ready of a new function execution

        /// </summary>
        private static void ClearVariables()
        {
            // This has to run before building a request, because ExtractQBResponse adds to
            // dicResult rather than replacing it.
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// Escapes a value so it is written as element text in the QBXML request
        /// </summary>
        private static string XmlText(string value)
        {
            // Escapes &, <, >, " and ' so input cannot close or inject elements. A null value
            // comes back as null, and appending it writes nothing, which leaves an empty element.
            return SecurityElement.Escape(value);
        }
        /// <summary>
        /// Add_QBCreditMemo Function: Add a New CreditMemo in Quickbooks and returns the result status and the created Credit Memo data
        /// </summary>
        public static NameValueCollection Add_QBCreditMemo(NameValueCollection CreditMemoData)
        {
            //Clear all Variables at the begin of this function
            ClearVariables();

            try
            {
                QBRequest = GenerateXmlRequest_AddCreditMemo(CreditMemoData);
                // The Memo text, not any id, labels this request for the connection. Without a
                // Memo the fixed label is used.
                String pkId = CreditMemoData["Memo"] != null ? CreditMemoData["Memo"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "CreditMemo", pkId);
                //Whatever the XPath, because it is the very next instruction in the xml, we can use it for checking in each case
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CreditMemoAddRs");
                // Only the exact text "Error:" marks a failure here. If the check returns null,
                // Contains throws, and the catch turns that into an error Status.
                if (!Message.Contains("Error:"))
                {
                    // This returns the same shared collection, so the assignment does not replace
                    // the object.
                    dicResult = ExtractQBResponse(QBResponse, "CreditMemoAddRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {                
                // Any failure, including a malformed ItemsInfo entry, comes back as a Status entry
                // and is never thrown to the caller.
                dicResult.Add("Status", (ErrorPrefix + ex.Message));
            }            
            return dicResult;
        }

        /// <summary>
        /// Query_CreditMemo Function: Query a Credit Memo from QuickBooks        

        /// </summary>
        public static NameValueCollection Query_CreditMemo(NameValueCollection CreditMemoData,string InvoiceNumber = "")
        {
            //Clear all Variables at the begin of this function
            ClearVariables();

            // Records the last stage reached, so an exception's Status shows where the call
            // stopped, e.g. "Error: request processed Object reference...".
            string step = "start";

            try
            {
                
                QBRequest = GenerateXmlRequest_Query(CreditMemoData);
                step = "request built";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "CreditMemo","Query");                
                step = "request processed";
                //Whatever the XPath, because it is the very next instruction in the xml, we can use it for checking in each case
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CreditMemoQueryRs");
                step = "check response for error passed";
                // Unlike Add and Mod, this also accepts an empty or null message as success and
                // recognises the spaced form "Error :".
                if (string.IsNullOrWhiteSpace(Message) || (!Message.Contains("Error:") && !Message.Contains("Error :")))
                {
                    step = "attempting to extract response";
                    // A non-empty InvoiceNumber switches extraction to matching one memo by
                    // reference number or memo text. An empty one returns every memo found.
                    dicResult = ExtractQBResponse(QBResponse, "CreditMemoQueryRs", InvoiceNumber);
                    step = "response extracted";
                }
                else
                {
                    dicResult.Add("Status", (Message));
                    
                    step = "error extracted";
                }
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", (ErrorPrefix + step + " " + ex.Message));
                // StackTrace is added only when an exception is caught. An error reported in the
                // response adds Status alone.
                dicResult.Add("StackTrace", ex.StackTrace);
            }           

            return dicResult;
        }
        /// <summary>
        /// Mod_CreditMemo Function: Modify a Credit Memo from QuickBooks       

        /// </summary>
        public static NameValueCollection Mod_CreditMemo(NameValueCollection CreditMemoData,List<string> txnLineIdList)
        {
            //Clear all Variables at the begin of this function
            ClearVariables();

            string step = "start";

            try
            {
                
                // Returns an empty string when TxnID or EditSequence is missing, and that empty
                // string is still passed on to the connection below.
                QBRequest = GenerateXmlRequest_Mod(CreditMemoData,txnLineIdList);
                step = "request built";
                // As in Add, the Memo text labels the request, not the TxnID.
                String pkId = CreditMemoData["Memo"] != null ? CreditMemoData["Memo"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "CreditMemo",pkId);                
                //Whatever the XPath, because it is the very next instruction in the xml, we can use it for checking in each case
                step = "request processed";
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CreditMemoModRs");
                step = "check response for error passed";
                // Only "Error:" is checked here. A null message throws and is reported through the
                // catch with the current step.
                if (!Message.Contains("Error:"))
                {
                    step = "attempting to extract response";
                    dicResult = ExtractQBResponse(QBResponse, "CreditMemoModRs", "");
                    step = "response extracted";
                }
                else
                {
                    dicResult.Add("Status", (Message));
                    
                    step = "error extracted";
                }
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", (ErrorPrefix + step + " " + ex.Message));
                dicResult.Add("StackTrace", ex.StackTrace);
            }

            return dicResult;
        }

        #region Generate Xml Functions
        /// <summary>
        /// Called by Add_QBCreditMemo Function: Generates the Xml Request to Add a Credit Memo in QuickBooks through QBXML
        /// </summary>
        private static string GenerateXmlRequest_AddCreditMemo(NameValueCollection CreditMemoData)
        {
            StringBuilder sbRequest = new StringBuilder();

            //Adding Xml Header
            sbRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            // The qbxml version comes from HelpClass and applies to every request this class
            // builds.
            sbRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sbRequest.Append("<QBXML>");
            // continueOnError is sent so the package still answers when one request in the message
            // fails. CheckQBResponse_Error reads that answer.
            sbRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");

            //Adding CreditMemo Add Section: Here we add the information related to Add a Credit Memo
            sbRequest.Append("<CreditMemoAddRq requestID = \"0\">");
            sbRequest.Append("<CreditMemoAdd>");

            // Either the id or the name alone is enough. When both are given, ListID is written
            // before FullName.
            if (CreditMemoData["CustomerRef"] != null || CreditMemoData["CustomerRefID"] != null)
            {
                sbRequest.Append("<CustomerRef>");
                if (CreditMemoData["CustomerRefID"] != null)
                    sbRequest.Append("<ListID>" + XmlText(CreditMemoData["CustomerRefID"].ToString()) + "</ListID>");
                if (CreditMemoData["CustomerRef"] != null)
                    sbRequest.Append("<FullName>" + XmlText(CreditMemoData["CustomerRef"].ToString()) + "</FullName>");
                sbRequest.Append("</CustomerRef>");
            }

            // Add sends the AR account only by ListID. An "ARAccountRef" name key is read only by
            // Mod.
            if (CreditMemoData["ARAccountRefId"] != null)
            {
                sbRequest.Append("<ARAccountRef>");
                sbRequest.Append("<ListID>" + XmlText(CreditMemoData["ARAccountRefId"].ToString()) + "</ListID>");
                sbRequest.Append("</ARAccountRef>");
            }

            // If both TemplateRef and TemplateRefID are set, two TemplateRef elements are written.
            if (CreditMemoData["TemplateRef"] != null)
            {
                sbRequest.Append("<TemplateRef>");
                sbRequest.Append("<FullName>" + XmlText(CreditMemoData["TemplateRef"].ToString()) + "</FullName>");
                sbRequest.Append("</TemplateRef>");
            }

            if (CreditMemoData["TemplateRefID"] != null)
            {
                sbRequest.Append("<TemplateRef>");
                sbRequest.Append("<ListID>" + XmlText(CreditMemoData["TemplateRefID"].ToString()) + "</ListID>");
                sbRequest.Append("</TemplateRef>");
            }

            if (CreditMemoData["TxnDate"] != null)
                sbRequest.Append("<TxnDate>" + XmlText(CreditMemoData["TxnDate"].ToString()) + "</TxnDate>");

            // The caller's DocNumber key becomes the memo's RefNumber.
            if (CreditMemoData["DocNumber"] != null)
                sbRequest.Append("<RefNumber>" + XmlText(CreditMemoData["DocNumber"].ToString()) + "</RefNumber>");

            // BillAddr acts only as a switch and its own value is never written. The address lines
            // come from the BLine1 to BPostalCode keys.
            if (CreditMemoData["BillAddr"] != null)
            {
                sbRequest.Append("<BillAddress>");
                if (CreditMemoData["BLine1"] != null) 
                    sbRequest.Append("<Addr1>" + XmlText(CreditMemoData["BLine1"].ToString()) + "</Addr1>");
                if (CreditMemoData["BLine2"] != null)
                    sbRequest.Append("<Addr2>" + XmlText(CreditMemoData["BLine2"].ToString()) + "</Addr2>");
                if (CreditMemoData["BCity"] != null)
                    sbRequest.Append("<City>" + XmlText(CreditMemoData["BCity"].ToString()) + "</City>");
                if (CreditMemoData["BState"] != null)
                    sbRequest.Append("<State>" + XmlText(CreditMemoData["BState"].ToString()) + "</State>");
                if (CreditMemoData["BPostalCode"] != null)
                    sbRequest.Append("<PostalCode>" + XmlText(CreditMemoData["BPostalCode"].ToString()) + "</PostalCode>");
                sbRequest.Append("</BillAddress>");
            }

            // ShipAddr is likewise only a switch for the SLine1 to SPostalCode keys.
            if (CreditMemoData["ShipAddr"] != null)
            {

                sbRequest.Append("<ShipAddress>");
                if (CreditMemoData["SLine1"] != null)
                    sbRequest.Append("<Addr1>" + XmlText(CreditMemoData["SLine1"].ToString()) + "</Addr1>");
                if (CreditMemoData["SLine2"] != null)
                    sbRequest.Append("<Addr2>" + XmlText(CreditMemoData["SLine2"].ToString()) + "</Addr2>");
                if (CreditMemoData["SCity"] != null)
                    sbRequest.Append("<City>" + XmlText(CreditMemoData["SCity"].ToString()) + "</City>");
                if (CreditMemoData["SState"] != null)
                    sbRequest.Append("<State>" + XmlText(CreditMemoData["SState"].ToString()) + "</State>");
                if (CreditMemoData["SPostalCode"] != null)
                    sbRequest.Append("<PostalCode>" + XmlText(CreditMemoData["SPostalCode"].ToString()) + "</PostalCode>");
                sbRequest.Append("</ShipAddress>");
            }

            if (CreditMemoData["DueDate"] != null)
                sbRequest.Append("<DueDate>" + XmlText(CreditMemoData["DueDate"].ToString()) + "</DueDate>");

            if (CreditMemoData["Memo"] != null)
                sbRequest.Append("<Memo>" + XmlText(CreditMemoData["Memo"].ToString()) + "</Memo>");

            // The BillEmail value is sent unchanged as the IsToBeEmailed flag, so it must already
            // be a value the package accepts for that flag.
            if (CreditMemoData["BillEmail"] != null)
                sbRequest.Append("<IsToBeEmailed>" + XmlText(CreditMemoData["BillEmail"].ToString()) + "</IsToBeEmailed>");


            // ItemsInfo holds lines separated by '^', with each line as Item=Desc=Qty=Rate. For
            // example "Fee=Setup=1=50^=Note==" gives two lines, and the second has only a Desc.
            if (CreditMemoData["ItemsInfo"] != null)
            {
                String[] strSplit = CreditMemoData["ItemsInfo"].ToString().Split('^');

                foreach (String item in strSplit)
                {
                    // Each line needs at least three '=' signs. With fewer, the index reads below
                    // throw, and Add reports that as an error Status.
                    String[] itmSplit = item.Split('=');
                    sbRequest.Append("<CreditMemoLineAdd>");

                    // An empty field is left out instead of being sent as an empty element.
                    if (itmSplit[0].ToString() != "")
                    {
                        sbRequest.Append("<ItemRef>");
                        sbRequest.Append("<FullName>" + XmlText(itmSplit[0].ToString()) + "</FullName>");
                        sbRequest.Append("</ItemRef>");
                    }

                    if (itmSplit[1].ToString() != "")
                        sbRequest.Append("<Desc>" + XmlText(itmSplit[1].ToString()) + "</Desc>");

                    if (itmSplit[2].ToString() != "")
                        sbRequest.Append("<Quantity>" + XmlText(itmSplit[2].ToString()) + "</Quantity>");

                    if (itmSplit[3].ToString() != "")
                        sbRequest.Append("<Rate>" + XmlText(itmSplit[3].ToString()) + "</Rate>");

                    // Every line is sent with the fixed sales tax code "NON", whatever the input
                    // says.
                    sbRequest.Append("<SalesTaxCodeRef>");
                    sbRequest.Append("<FullName>NON</FullName >");
                    sbRequest.Append("</SalesTaxCodeRef>");

                    sbRequest.Append("</CreditMemoLineAdd>");
                }
            }



            sbRequest.Append("</CreditMemoAdd>");
            sbRequest.Append("</CreditMemoAddRq>");



            //CreditMemo Section End

            //Finishing the Xml
            sbRequest.Append("</QBXMLMsgsRq>");
            sbRequest.Append("</QBXML>");



            return sbRequest.ToString();
        }
        /// <summary>
        /// Called by Query_CreditMemo Function: Generates the Xml Request to Search a Credit Memo in QuickBooks through QBXML
        /// </summary>
        private static string GenerateXmlRequest_Query(NameValueCollection CreditMemoData)
        {
            StringBuilder sbRequest = new StringBuilder();

            try
            {
                //Adding Xml Header
                sbRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                // Uses the same header as Add and Mod.
                sbRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                sbRequest.Append("<QBXML>");
                sbRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");

                //Adding CreditMemo Query Section: Here we need to add the information related to Search a Credit Memo
                sbRequest.Append("<CreditMemoQueryRq requestID = \"0\">");


                // All given filters are written. TxnID and RefNumber can appear together in one
                // query.
                if (CreditMemoData["TxnID"] != null)
                {
                    //Adding TxnID for filter by transaction            				    
                    sbRequest.Append("<TxnID>" + XmlText(CreditMemoData["TxnID"]) + "</TxnID>");
                }

                if (CreditMemoData["RefNumber"] != null)
                {
                    //Adding RefNumber for filter by transaction            				    
                    sbRequest.Append("<RefNumber>" + XmlText(CreditMemoData["RefNumber"]) + "</RefNumber>");
                }

                // FromModifiedDate filters on the transaction date, not the modified date. If
                // ToModifiedDate is absent, ToTxnDate is left out.
                if (CreditMemoData["FromModifiedDate"] != null)
                {
                    //Adding FromModifiedDate to make search by a Date Range
                    sbRequest.Append("<TxnDateRangeFilter>");
                    sbRequest.Append("<FromTxnDate>" + XmlText(CreditMemoData["FromModifiedDate"]) + "</FromTxnDate>");
                    if (CreditMemoData["ToModifiedDate"] != null) sbRequest.Append("<ToTxnDate>" + XmlText(CreditMemoData["ToModifiedDate"]) + "</ToTxnDate>");
                    sbRequest.Append("</TxnDateRangeFilter>");
                }
                // If this key and FromModifiedDate are both set, two TxnDateRangeFilter elements
                // are written.
                if (CreditMemoData["TxnDateRangeFilter_From"] != null)
                {
                    //Adding TxnDateRangeFilter_From to make search by a Date Range
                    sbRequest.Append("<TxnDateRangeFilter>");
                    sbRequest.Append("<FromTxnDate>" + XmlText(CreditMemoData["TxnDateRangeFilter_From"]) + "</FromTxnDate>");
                    if (CreditMemoData["TxnDateRangeFilter_To"] != null) sbRequest.Append("<ToTxnDate>" + XmlText(CreditMemoData["TxnDateRangeFilter_To"]) + "</ToTxnDate>");
                    sbRequest.Append("</TxnDateRangeFilter>");
                }


                //Generate Extra Information to make a more specific query
                //Include LineItems in Response
                sbRequest.Append("<IncludeLineItems>1</IncludeLineItems>");
                //Include the LinkedTxns in the response
                sbRequest.Append("<IncludeLinkedTxns>1</IncludeLinkedTxns>");
                //Return Admin Defined Column Results w/ '<OwnerID>  '
                //Custom Field are 0, because it is admin defined we simple use 0 for show all results
                sbRequest.Append("<OwnerID>0</OwnerID>");


                //Finishing the Xml
                sbRequest.Append("</CreditMemoQueryRq>");
                // Exceptions in this builder are swallowed, so a failure part-way returns whatever
                // XML was built up to that point.
                sbRequest.Append("</QBXMLMsgsRq>");
                sbRequest.Append("</QBXML>");
            }
            catch (Exception)
            { }

            return sbRequest.ToString();
        }
        /// <summary>
        /// Called by Mod_CreditMemo Function: Generates the Xml Request to Modify a Credit Memo in QuickBooks through QBXML
        /// </summary>
        private static string GenerateXmlRequest_Mod(NameValueCollection CreditMemoData,List<string> txnLineIdList)
        {
            string txnID = CreditMemoData["TxnID"] != null ? CreditMemoData["TxnID"] : string.Empty;
            string editSequence = CreditMemoData["EditSequence"] != null ? CreditMemoData["EditSequence"] : string.Empty;
            // Mod needs both the id and the current EditSequence that the package returned from a
            // previous query, add or mod.
            if(string.IsNullOrWhiteSpace(txnID) || string.IsNullOrWhiteSpace(editSequence))
            {
                return string.Empty;
            }
            StringBuilder sbRequest = new StringBuilder();

            //Adding Xml Header
            sbRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sbRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sbRequest.Append("<QBXML>");
            sbRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");

            //Adding CreditMemo Mod Section: Here we add the information related to Modify a Credit Memo
            sbRequest.Append("<CreditMemoModRq requestID = \"0\">");
            sbRequest.Append("<CreditMemoMod>");

            // TxnID and EditSequence are written before the other fields, because the package
            // reads them first to find the memo.
            sbRequest.Append("<TxnID>" + XmlText(txnID) + "</TxnID>");
            sbRequest.Append("<EditSequence>" + XmlText(editSequence) + "</EditSequence>");


            if (CreditMemoData["CustomerRef"] != null || CreditMemoData["CustomerRefID"] != null)
            {
                sbRequest.Append("<CustomerRef>");
                if (CreditMemoData["CustomerRefID"] != null)
                    sbRequest.Append("<ListID>" + XmlText(CreditMemoData["CustomerRefID"].ToString()) + "</ListID>");
                if (CreditMemoData["CustomerRef"] != null)
                    sbRequest.Append("<FullName>" + XmlText(CreditMemoData["CustomerRef"].ToString()) + "</FullName>");
                sbRequest.Append("</CustomerRef>");
            }

            // Unlike Add, Mod accepts the AR account by ListID, by FullName, or by both.
            if (CreditMemoData["ARAccountRef"] != null || CreditMemoData["ARAccountRefId"] != null)
            {
                sbRequest.Append("<ARAccountRef>");
                if (CreditMemoData["ARAccountRefId"] != null)
                { 
                    sbRequest.Append("<ListID>" + XmlText(CreditMemoData["ARAccountRefId"].ToString()) + "</ListID>");
                }
                if (CreditMemoData["ARAccountRef"] != null)
                {
                    sbRequest.Append("<FullName>" + XmlText(CreditMemoData["ARAccountRef"].ToString()) + "</FullName>");
                }
                sbRequest.Append("</ARAccountRef>");
            }

            if (CreditMemoData["TemplateRef"] != null)
            {
                sbRequest.Append("<TemplateRef>");
                sbRequest.Append("<FullName>" + XmlText(CreditMemoData["TemplateRef"].ToString()) + "</FullName>");
                sbRequest.Append("</TemplateRef>");
            }

            if (CreditMemoData["TemplateRefID"] != null)
            {
                sbRequest.Append("<TemplateRef>");
                sbRequest.Append("<ListID>" + XmlText(CreditMemoData["TemplateRefID"].ToString()) + "</ListID>");
                sbRequest.Append("</TemplateRef>");
            }

            if (CreditMemoData["TxnDate"] != null)
                sbRequest.Append("<TxnDate>" + XmlText(CreditMemoData["TxnDate"].ToString()) + "</TxnDate>");

            if (CreditMemoData["DocNumber"] != null)
                sbRequest.Append("<RefNumber>" + XmlText(CreditMemoData["DocNumber"].ToString()) + "</RefNumber>");

            if (CreditMemoData["BillAddr"] != null)
            {
                sbRequest.Append("<BillAddress>");
                if (CreditMemoData["BLine1"] != null)
                    sbRequest.Append("<Addr1>" + XmlText(CreditMemoData["BLine1"].ToString()) + "</Addr1>");
                if (CreditMemoData["BLine2"] != null)
                    sbRequest.Append("<Addr2>" + XmlText(CreditMemoData["BLine2"].ToString()) + "</Addr2>");
                if (CreditMemoData["BCity"] != null)
                    sbRequest.Append("<City>" + XmlText(CreditMemoData["BCity"].ToString()) + "</City>");
                if (CreditMemoData["BState"] != null)
                    sbRequest.Append("<State>" + XmlText(CreditMemoData["BState"].ToString()) + "</State>");
                if (CreditMemoData["BPostalCode"] != null)
                    sbRequest.Append("<PostalCode>" + XmlText(CreditMemoData["BPostalCode"].ToString()) + "</PostalCode>");
                sbRequest.Append("</BillAddress>");
            }

            if (CreditMemoData["ShipAddr"] != null)
            {
                sbRequest.Append("<ShipAddress>");
                if (CreditMemoData["SLine1"] != null)
                    sbRequest.Append("<Addr1>" + XmlText(CreditMemoData["SLine1"].ToString()) + "</Addr1>");
                if (CreditMemoData["SLine2"] != null)
                    sbRequest.Append("<Addr2>" + XmlText(CreditMemoData["SLine2"].ToString()) + "</Addr2>");
                if (CreditMemoData["SCity"] != null)
                    sbRequest.Append("<City>" + XmlText(CreditMemoData["SCity"].ToString()) + "</City>");
                if (CreditMemoData["SState"] != null)
                    sbRequest.Append("<State>" + XmlText(CreditMemoData["SState"].ToString()) + "</State>");
                if (CreditMemoData["SPostalCode"] != null)
                    sbRequest.Append("<PostalCode>" + XmlText(CreditMemoData["SPostalCode"].ToString()) + "</PostalCode>");
                sbRequest.Append("</ShipAddress>");
            }

            if (CreditMemoData["DueDate"] != null)
                sbRequest.Append("<DueDate>" + XmlText(CreditMemoData["DueDate"].ToString()) + "</DueDate>");

            if (CreditMemoData["Memo"] != null)
                sbRequest.Append("<Memo>" + XmlText(CreditMemoData["Memo"].ToString()) + "</Memo>");

            if (CreditMemoData["BillEmail"] != null)
                sbRequest.Append("<IsToBeEmailed>" + XmlText(CreditMemoData["BillEmail"].ToString()) + "</IsToBeEmailed>");


            // Mod uses the same ItemsInfo format as Add, with the same rule of at least three '='
            // signs per line.
            if (CreditMemoData["ItemsInfo"] != null)
            {
                String[] strSplit = CreditMemoData["ItemsInfo"].ToString().Split('^');

                for (int i = 0; i < strSplit.Length; i++)
                {
                    string item = strSplit[i];
                    // Line ids are paired with the ItemsInfo lines by position. A line without a
                    // matching id gets TxnLineID -1, which adds it as a new line. For example,
                    // three lines and ids ["5-A","6-A"] give "5-A", "6-A" and "-1".
                    string txnLineId = txnLineIdList.Count > i ? txnLineIdList[i] : "-1";
                    String[] itmSplit = item.Split('=');
                    sbRequest.Append("<CreditMemoLineMod>");

                    // TxnLineID is always written.
                    sbRequest.Append("<TxnLineID>" + XmlText(txnLineId) + "</TxnLineID>");

                    if (itmSplit[0].ToString() != "")
                    {
                        sbRequest.Append("<ItemRef>");
                        sbRequest.Append("<FullName>" + XmlText(itmSplit[0].ToString()) + "</FullName>");
                        sbRequest.Append("</ItemRef>");
                    }

                    if (itmSplit[1].ToString() != "")
                        sbRequest.Append("<Desc>" + XmlText(itmSplit[1].ToString()) + "</Desc>");

                    if (itmSplit[2].ToString() != "")
                        sbRequest.Append("<Quantity>" + XmlText(itmSplit[2].ToString()) + "</Quantity>");

                    if (itmSplit[3].ToString() != "")
                        sbRequest.Append("<Rate>" + XmlText(itmSplit[3].ToString()) + "</Rate>");

                    sbRequest.Append("<SalesTaxCodeRef>");
                    sbRequest.Append("<FullName>NON</FullName >");
                    sbRequest.Append("</SalesTaxCodeRef>");

                    sbRequest.Append("</CreditMemoLineMod>");
                }
            }



            sbRequest.Append("</CreditMemoMod>");
            sbRequest.Append("</CreditMemoModRq>");



            //CreditMemo Section End

            //Finishing the Xml
            sbRequest.Append("</QBXMLMsgsRq>");
            sbRequest.Append("</QBXML>");



            return sbRequest.ToString();
        }



        #endregion
        #region Extract Responses and Assigning Result Status
        /// <summary>
        /// Called by Add_QBCreditMemo, Query_CreditMemo, Mod_CreditMemo Functions: Extract Response and stores the values in a dictionary
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string Path, string InvoiceNumber)
        {


            XmlDocument doc = new XmlDocument();
            try
            {
                // A response that cannot be parsed, such as an empty string, lands in the catch
                // and is reported as no match with a stack trace.
                doc.LoadXml(QBResponse);
                if (doc != null && doc.HasChildNodes)
                {
                    //We build up the Xml Path for the respective Credit Memo level
                    //XPath is built by multiple like QBXML/QBXMLMsgsRs/CreditMemoQueryRs which is one node, but if we
                    //use "CreditMemoQueryRs/CreditMemoRet/TxnID" we indicate the next level after "CreditMemoQueryRs" which is CreditMemoRet/TxnID

                    XmlNodeList myNodes = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//CreditMemoRet");

                    if (myNodes != null && myNodes.Count > 0)
                    {
                        //If there is a match with the Credit Memo we add the data into the dictionary
                        if (InvoiceNumber != "")
                        {
                            for (int i = 0; i < myNodes.Count; i++)
                            {

                                try
                                {
                                    XmlNode node = myNodes[i];
                                    // RefNumber is compared case-insensitively and is checked
                                    // before Memo. The first memo that matches either one ends the
                                    // search.
                                    if (node["RefNumber"] != null && node["RefNumber"].InnerXml.ToLower() == InvoiceNumber.ToLower())
                                    {
                                        dicResult.Add("Status", (Success_Find));
                                        dicResult.Add("RefNumber", node["RefNumber"].InnerXml);
                                        dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                        // If a matching node has no TxnID or EditSequence, the
                                        // empty catch skips it. The Status already added stays in
                                        // the collection, so later matches append further Status
                                        // values.
                                        dicResult.Add("EditSequence", node["EditSequence"].InnerXml);

                                        break;
                                    }
                                    //Making some exceptions for finding the creditMemo in QuickBooks
                                    //When the user hasnt set a Referece #, the memo will be in the place of the Reference # Field in the QB Invoice
                                    if (node["Memo"] != null && node["Memo"].InnerXml.ToLower() == InvoiceNumber.ToLower())
                                    {
                                        dicResult.Add("Status", ("Find CreditMemo"));
                                        dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                                        dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                        dicResult.Add("EditSequence", node["EditSequence"].InnerXml);

                                        break;
                                    }
                                }
                                catch { }
                            }
                            //If nothinng find, we add the Message "No Result Found"
                            if (dicResult["TxnID"] == null)
                            {                                
                                dicResult.Add("Status", (Query_NoMatch));
                            }
                        }
                        //If there is not a CreditMemo specify, we add the data depending on the request type
                        else
                        {
                            try
                            {
                                // For Add and Mod only the first CreditMemoRet is read. Line ids
                                // are not returned for them.
                                if (Path == "CreditMemoAddRs")
                                {
                                    dicResult.Add("Status", ("Add CreditMemo"));
                                    //[0] is the first or unique element process
                                    dicResult.Add("RefNumber", myNodes[0].SelectSingleNode("RefNumber") == null ? "" : myNodes[0].SelectSingleNode("RefNumber").InnerXml);
                                    dicResult.Add("TxnID", myNodes[0].SelectSingleNode("TxnID").InnerXml);
                                    dicResult.Add("EditSequence", myNodes[0].SelectSingleNode("EditSequence").InnerXml);

                                }
                                else if (Path == "CreditMemoModRs")
                                {
                                    dicResult.Add("Status", (Success_Mod));
                                    //[0] is the first or unique element process
                                    dicResult.Add("RefNumber", myNodes[0].SelectSingleNode("RefNumber") == null ? "" : myNodes[0].SelectSingleNode("RefNumber").InnerXml);
                                    dicResult.Add("TxnID", myNodes[0].SelectSingleNode("TxnID").InnerXml);
                                    dicResult.Add("EditSequence", myNodes[0].SelectSingleNode("EditSequence").InnerXml);

                                }
                                else
                                {
                                    // Status is set before the loop, so if every node fails this
                                    // Status gets "No Result Found" appended later in the method.
                                    dicResult.Add("Status", (Success_Query));
                                    for (int i = 0; i < myNodes.Count; i++)
                                    {

                                        try
                                        {
                                            XmlNode node = myNodes[i];
                                            // When several memos are returned, each key collects
                                            // one value per memo, comma-joined in node order.
                                            dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                                            dicResult.Add("TxnID", node["TxnID"].InnerXml);
                                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                                            string txnLineIdsString = string.Empty;
                                            // The line ids of one memo are joined with commas,
                                            // e.g. "5-A,6-A". This is the order Mod_CreditMemo
                                            // expects in txnLineIdList.
                                            var CreditMemoLineRets = node.SelectNodes("CreditMemoLineRet");
                                            if (CreditMemoLineRets != null ? CreditMemoLineRets.Count > 0 : false)
                                            {

                                                foreach (XmlNode creditMemoLineRet in CreditMemoLineRets)
                                                {
                                                    if (creditMemoLineRet != null)
                                                    {
                                                        if (creditMemoLineRet["TxnLineID"] != null)
                                                        {
                                                            if (!string.IsNullOrWhiteSpace(txnLineIdsString))
                                                            {
                                                                txnLineIdsString += ",";
                                                            }
                                                            txnLineIdsString += creditMemoLineRet["TxnLineID"].InnerXml;
                                                        }
                                                    }
                                                }
                                            }
                                            // The TxnLineID key is left out for a memo that has no
                                            // lines. When that happens, the comma-joined TxnLineID
                                            // values no longer line up one-to-one with the other
                                            // keys.
                                            if (!string.IsNullOrWhiteSpace(txnLineIdsString))
                                            {
                                                dicResult.Add("TxnLineID", txnLineIdsString);
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }

                            //If nothinng find, we add the Message "No Result Found"
                            if (dicResult["TxnID"] == null)
                            {                                
                                dicResult.Add("Status", (Query_NoMatch));
                            }
                        }
                    }
                    //If XmlNodeList Empty, we add the Message "No Result Found"
                    else
                    {                        
                        // This is reached when the reply has no CreditMemoRet, for example when a
                        // query matched nothing.
                        dicResult.Add("Status", (Query_NoMatch));
                    }
                }
                else
                {                    
                    dicResult.Add("Status", (Query_NoMatch));
                }
            }
            catch (Exception ex)
            {
                
                // Any parse or XPath failure is reported as "No Result Found", not as a separate
                // error.
                dicResult.Add("Status", (Query_NoMatch));
                dicResult.Add("StackTrace", ex.StackTrace);
            }

            return dicResult;
        }
        #endregion
    }
}
