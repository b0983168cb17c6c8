/*
 * Builds qbXML requests to query and add customers, sends them through
 * QBDConnection.Process_QBRequest, checks each reply with HelpClass.CheckQBResponse_Error and
 * reads the CustomerRet elements back out. Most public entry points follow the same order: reset
 * the shared state, build the request string, send it, test the check message for an error marker,
 * then extract. Bulk retrieval writes one row per customer into HelpClass.dtCustomer and returns
 * only a Status. Lookups and adds return the customer's fields as name/value pairs. All of them
 * share the static dicResult, QBRequest, QBResponse and Message fields, and both extract methods
 * write straight into dicResult. A separate regex test checks free text for a street-address
 * shape.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;
using System.Text;
using System.IO;
using QBDCls.Models;

namespace QBDCls
{
    /// <summary>
    /// Every member is static, so there is one set of request, response and result state per
    /// process. After a call, callers can read QBRequest, QBResponse and QBResponseFirst500 to see
    /// what was sent and what came back.
    /// </summary>
    public static class QBDCustomer
    {
        /// <summary>
        /// One shared field returned by every public method. Each call starts a new collection in
        /// it, so a later call leaves what an earlier caller is still holding.
        /// </summary>
        private static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Holds the last qbXML request built by any entry point. It is set before sending, so
        /// after a failed send it still shows what was attempted.
        /// </summary>
        public static string QBRequest = "";
        /// <summary>
        /// Holds the raw reply of the last send. ClearVariables empties it, so if sending throws it
        /// stays empty for that call.
        /// </summary>
        public static string QBResponse = "";
        /// <summary>
        /// Holds the text returned by HelpClass.CheckQBResponse_Error; each entry point branches on
        /// whether this text contains an error marker.
        /// </summary>
        private static string Message = "";
        /// <summary>
        /// Progress notes from ExtractQBResponse_Full are written here. Only Retrieve_Customers
        /// replaces it with a new instance and hands it back, so notes from the other entry points
        /// build up on whichever instance is current.
        /// </summary>
        private static QbMethodResult _qbMethodResult = new QbMethodResult();

        /// <summary>
        /// Clear all Variables
        /// </summary>
        private static void ClearVariables()
        {
            // A new collection is created rather than clearing the old one, so a collection
            // already returned to an earlier caller is not emptied by this reset.
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// Encode a value as qbXML element text; existing entity references are kept as they are
        /// </summary>
        private static string XmlText(string value)
        {
            // Null passes through; when concatenated into markup it adds no text, so the element
            // is written empty.
            if (value == null)
                return null;
            // Escapes a bare ampersand only. An ampersand that already starts a named, decimal or
            // hex entity is kept, so "Smith &amp; Co" is not turned into "Smith &amp;amp; Co",
            // while "A & B" becomes "A &amp; B".
            string escaped = Regex.Replace(value, @"&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");
            // Angle brackets are escaped after the ampersand pass, so the ampersand in each new
            // "&lt;" or "&gt;" is not escaped a second time. Quotes are left as they are, which
            // element text allows.
            return escaped.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Returns only a Status plus whatever ExtractQBResponse_Full adds; the customers
        /// themselves go into HelpClass.dtCustomer. A null nvcDateRange throws while the request is
        /// built, and the catch turns it into an "Error :" status.
        /// </summary>
        public static NameValueCollection Retrieve_Customers_Full(NameValueCollection nvcDateRange)
        {
            // Resets the shared fields first, so QBRequest and QBResponse describe only this call.
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_RetrieveCustomers(nvcDateRange);
                // This overload takes only the request text, while the other entry points also
                // pass a category and a description for the send.
                QBResponse = QBDConnection.Process_QBRequest(QBRequest);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CustomerQueryRs");
                dicResult.Clear();
                // A message containing "Error:" stops extraction, and that message becomes the
                // Status.
                if (!Message.Contains("Error:"))
                {
                    // ExtractQBResponse_Full fills the shared dicResult and returns it, so this
                    // assignment keeps the same object.
                    dicResult = ExtractQBResponse_Full(QBResponse, "CustomerQueryRs");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                // Anything collected before the exception is dropped, so the result holds only the
                // error Status, whose text starts "Error :" with a space before the colon.
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Same as Retrieve_Customers_Full, but it wraps the result with process notes and any
        /// exception. It does not call ClearVariables, so Message keeps its old value until the
        /// check on the next line overwrites it; it starts a new result collection itself.
        /// </summary>
        public static QbMethodResult Retrieve_Customers(NameValueCollection nvcDateRange)
        {
            // Because ClearVariables is skipped, QBRequest and QBResponse also keep the previous
            // call's values until the lines below overwrite them. If building the request throws,
            // they still show the earlier call.
            dicResult = new NameValueCollection();
            // The new instance has to exist before extraction, because ExtractQBResponse_Full
            // adds its notes to this field.
            _qbMethodResult = new QbMethodResult();
            try
            {
                QBRequest = GenerateXmlRequest_RetrieveCustomers(nvcDateRange);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Customer", "Retreive");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CustomerQueryRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    // This note is added before extraction, so it comes ahead of the node-count
                    // note in the process info.
                    _qbMethodResult.AddProcessInfo(string.Format("Customers Retrieved. Response Length: {0}", QBResponse.Length));
                    dicResult = ExtractQBResponse_Full(QBResponse, "CustomerQueryRs");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
                // The exception object is kept alongside the Status text, so a caller can inspect
                // its type and stack trace, not only its message.
                _qbMethodResult.Exception = ex;
            }

            // Both the success path and every failure path add a Status before this point, so the
            // wrapper's dicResult always carries a Status entry.
            _qbMethodResult.dicResult = dicResult;
            return _qbMethodResult;
        }
        /// <summary>
        /// Runs the same retrieval and fills HelpClass.dtCustomer the same way, but returns the raw
        /// response text instead of the collection; the Status stays only in the private field. If
        /// the send throws, the method returns the empty string that ClearVariables left. If
        /// extraction throws, it returns the full response.
        /// </summary>
        public static string Retrieve_Customers_Full_Raw(NameValueCollection nvcDateRange)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_RetrieveCustomers(nvcDateRange);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Customer", "Retrieve All");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CustomerQueryRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse_Full(QBResponse, "CustomerQueryRs");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return QBResponse;
        }

        //****************************** RetrieveCustomer  Full **********************************************
        /// <summary>
        /// This is all the list of customer
        /// </summary>
        private static string GenerateXmlRequest_RetrieveCustomers(NameValueCollection oCustomer)
        {
            // The indexer on oCustomer is read directly, so a null collection throws
            // NullReferenceException; the calling entry point turns that into an error Status.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sb.Append("<QBXML>");
            sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            sb.Append("<CustomerQueryRq requestID=\"0\">");

            // Only active customers are requested, so inactive ones never reach
            // HelpClass.dtCustomer, whatever the date range.
            sb.Append("<ActiveStatus>ActiveOnly</ActiveStatus>");
            // Each date is written when present, so a To date given alone still limits the query.
            if (oCustomer["FromModifiedDate"] != null || oCustomer["ToModifiedDate"] != null)
            {
                // Date values are escaped but not reformatted; they are sent exactly as given. A
                // present but empty value still writes an empty element.
                if (oCustomer["FromModifiedDate"] != null)
                    sb.Append("<FromModifiedDate>" + XmlText(oCustomer["FromModifiedDate"]) + "</FromModifiedDate>");
                if (oCustomer["ToModifiedDate"] != null)
                    sb.Append("<ToModifiedDate>" + XmlText(oCustomer["ToModifiedDate"]) + "</ToModifiedDate>");
            }
            // OwnerID 0 asks for the public data extensions in each CustomerRet, which is where
            // ExtractQBResponse_Full looks for RTQBID.
            sb.Append("<OwnerID>0</OwnerID>");
            sb.Append("</CustomerQueryRq>");
            sb.Append("</QBXMLMsgsRq>");
            sb.Append("</QBXML>");
            return sb.ToString();
        }

        //***************************** Extract Response ********************************************
        /// <summary>
        /// Extract Response from QB
        /// </summary>
        /// <param name="QBResponse"></param>
        /// <param name="Path"></param>
        private static NameValueCollection ExtractQBResponse_Full(string QBResponse, String Path)
        {
            // Runs once per call, before the response is loaded and before any row is added to
            // HelpClass.dtCustomer.
            HelpClass.Clear_Intialize_Table("CUST");
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws here. The exception is not caught in this method, so it reaches
            // the entry point's catch, which sets an error Status.
            doc.LoadXml(QBResponse);
            // This clears the shared field, not a local, so the returned collection and dicResult
            // are one object.
            dicResult.Clear();
            // The "//" steps match CustomerRet at any depth under the named response element, so
            // Path chooses which kind of reply is read.
            XmlNodeList QBNodelist = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//CustomerRet");
            if (QBNodelist.Count > 0)
            {
                // With n nodes, the call ends with Status "Find Customer" and n new rows in
                // HelpClass.dtCustomer. The customers themselves are not put in the returned
                // collection.
                _qbMethodResult.AddProcessInfo(string.Format("Identified {0} Customer XML Nodes", QBNodelist.Count));
                dicResult.Add("Status", "Find Customer");
                for (int i = 0; i < QBNodelist.Count; i++)
                {
                    XmlNode Node = QBNodelist[i];
                    // NewRow only creates a row with the table's columns; the row joins the table
                    // at Rows.Add at the end of the loop. A row that throws part way is never
                    // added, and the loop stops, leaving the earlier rows in the table.
                    DataRow objCust = HelpClass.dtCustomer.NewRow();
                    // Missing elements become empty strings. IDs and timestamps are read as
                    // InnerXml, which keeps entity references, while names and contact text use
                    // InnerText, which decodes them. For example, a Name whose markup is "A &amp;
                    // B" is stored as "A & B".
                    objCust["ListID"] = Node["ListID"] == null ? "" : Node["ListID"].InnerXml;
                    objCust["TimeCreated"] = Node["TimeCreated"] == null ? "" : Node["TimeCreated"].InnerXml;
                    objCust["TimeModified"] = Node["TimeModified"] == null ? "" : Node["TimeModified"].InnerXml;
                    objCust["EditSequence"] = Node["EditSequence"] == null ? "" : Node["EditSequence"].InnerXml;
                    objCust["Name"] = Node["Name"] == null ? "" : Node["Name"].InnerText;
                    // ParentRef is read by position: the markup of the first child becomes
                    // ParentRef and the text of the second child becomes ParentRefName. A
                    // ParentRef needs at least two children for both reads to succeed.
                    if (Node["ParentRef"] != null)
                        objCust["ParentRef"] = Node["ParentRef"] == null ? "" : Node["ParentRef"].ChildNodes[0].InnerXml;
                    if (Node["ParentRef"] != null)
                        objCust["ParentRefName"] = Node["ParentRef"] == null ? "" : Node["ParentRef"].ChildNodes[1].InnerText;
                    objCust["FullName"] = Node["FullName"] == null ? "" : Node["FullName"].InnerText;
                    objCust["IsActive"] = Node["IsActive"] == null ? "" : Node["IsActive"].InnerXml;
                    objCust["Email"] = Node["Email"] == null ? "" : Node["Email"].InnerText;
                    objCust["CompanyName"] = Node["CompanyName"] == null ? "" : Node["CompanyName"].InnerText;
                    objCust["FirstName"] = Node["FirstName"] == null ? "" : Node["FirstName"].InnerText;
                    objCust["LastName"] = Node["LastName"] == null ? "" : Node["LastName"].InnerText;
                    objCust["Phone"] = Node["Phone"] == null ? "" : Node["Phone"].InnerText;
                    // Terms is first set from TermsRef/FullName here, and the TermsRef loop below
                    // may set it again.
                    if (Node["TermsRef"] != null)
                        objCust["Terms"] = Node["TermsRef"]["FullName"] == null ? "" : Node["TermsRef"]["FullName"].InnerText;
                    // Address columns are assigned only from BillAddress; when that element is
                    // absent they are not set at all.
                    if (Node["BillAddress"] != null)
                    {
                        XmlNode objBillAddr = Node["BillAddress"];
                        objCust["Address1"] = objBillAddr["Addr1"] == null ? "" : objBillAddr["Addr1"].InnerText;
                        objCust["Address2"] = objBillAddr["Addr2"] == null ? "" : objBillAddr["Addr2"].InnerText;
                        objCust["City"] = objBillAddr["City"] == null ? "" : objBillAddr["City"].InnerText;
                        objCust["State"] = objBillAddr["State"] == null ? "" : objBillAddr["State"].InnerText;
                        objCust["PostalCode"] = objBillAddr["PostalCode"] == null ? "" : objBillAddr["PostalCode"].InnerText;
                        objCust["Country"] = objBillAddr["Country"] == null ? "" : objBillAddr["Country"].InnerText;
                    }

                    // When several "Other 1" contacts are present, each one overwrites the last,
                    // so the final one wins. GenrateXmlRequest_AddCustomer writes the Other field
                    // under this same contact name, so that value makes the round trip.
                    XmlNodeList nodeList = Node.SelectNodes("AdditionalContactRef");
                    if (nodeList != null ? nodeList.Count > 0 : false)
                    {
                        foreach (XmlNode contactNode in nodeList)
                        {
                            var contactName = contactNode["ContactName"] == null ? "" : contactNode["ContactName"].InnerXml;

                            // The match is exact and case-sensitive; contacts with any other name
                            // are skipped.
                            if (contactName == "Other 1")
                            {
                                objCust["Other"] = contactNode["ContactValue"] == null ? "" : contactNode["ContactValue"].InnerText;
                            }
                        }
                    }

                    try
                    {
                        // Takes the first TermsRef whose FullName is not blank, replacing the
                        // value set earlier. Errors here are caught, so a bad TermsRef does not
                        // cost the customer its row.
                        XmlNodeList termsNode = Node.SelectNodes("TermsRef");

                        if (termsNode != null ? termsNode.Count > 0 : false)
                        {
                            foreach (XmlNode contactNode in termsNode)
                            {
                                var fullName = contactNode["FullName"] == null ? "" : contactNode["FullName"].InnerText;

                                if (!string.IsNullOrWhiteSpace(fullName))
                                {
                                    objCust["Terms"] = fullName;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Only a note is recorded, and the row is still added with whatever Terms
                        // value it already had.
                        _qbMethodResult.AddProcessInfo("Exception Parsing TermsRef");
                    }

                    try
                    {
                        // Every DataExtRet child is checked, so RTQBID is read wherever it stands.
                        foreach (XmlNode objDataExtRet in Node.SelectNodes("DataExtRet"))
                        {

                            // As with "Other 1", the last DataExtRet named RTQBID wins, and its
                            // value is kept as InnerXml.
                            var dataExtName = objDataExtRet["DataExtName"] == null ? "" : objDataExtRet["DataExtName"].InnerXml;

                            if (dataExtName == "RTQBID")
                            {
                                objCust["RTQBID"] = objDataExtRet["DataExtValue"] == null ? "" : objDataExtRet["DataExtValue"].InnerXml;
                            }
                        }
                    }
                    catch
                    {
                        // The customer row is still added after a failure here; only the RTQBID
                        // column may be left unset.
                        _qbMethodResult.AddProcessInfo("Exception Parsing RTQBID");
                    }

                    // Rows are appended in the order their CustomerRet nodes appear in the
                    // response.
                    HelpClass.dtCustomer.Rows.Add(objCust);
                }
            }
            else
            {
                _qbMethodResult.AddProcessInfo("No Customer XML Nodes Found");
                // Zero CustomerRet nodes gives this Status and adds no new rows to
                // HelpClass.dtCustomer; this includes a reply under a different response element.
                dicResult.Add("Status", "Error: No Customer Found");
            }
            return dicResult;
        }

        /// <summary>
        /// On success, returns Status "Customer Added" with the new record's EditSequence, ListID,
        /// TimeModified and other fields from the reply; otherwise the Status carries the error
        /// text. A null CustomerData throws inside the try, and the catch reports it.
        /// </summary>
        public static NameValueCollection AddCustomer(NameValueCollection CustomerData)
        {
            try
            {
                ClearVariables();
                QBRequest = GenrateXmlRequest_AddCustomer(CustomerData);
                // The Name value, or "Unknown PkId" when Name is absent, is passed as the
                // description for this send.
                string qbRequestDescription = CustomerData["Name"] != null ? CustomerData["Name"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Customer Add", qbRequestDescription);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CustomerAddRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    // An empty ComparePara sends ExtractQBResponse to its Path-based branch, which
                    // reads only the first CustomerRet of the add reply.
                    dicResult = ExtractQBResponse(QBResponse, "", "", "CustomerAddRs", "");
                }
                else
                {
                    dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// To build the request that adds a customer
        /// </summary>
        /// <param name="CustomerData"></param>
        private static string GenrateXmlRequest_AddCustomer(NameValueCollection CustomerData)
        {
            StringBuilder sb = new StringBuilder();
            // Missing first or last names become empty strings here, so the concatenation below
            // never sees null.
            var firstName = CustomerData["FirstName"] != null ? CustomerData["FirstName"].ToString() : string.Empty;
            var lastName = CustomerData["LastName"] != null ? CustomerData["LastName"].ToString() : string.Empty;
            // Example: FirstName "Ann" with LastName "Lee" gives "Ann Lee". FirstName "Ann" alone
            // gives "Ann " with the trailing space kept. With neither name, the result is " ",
            // which the whitespace test below skips.
            var businessLine1 = firstName + " " + lastName;

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sb.Append("<QBXML>");
            sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            sb.Append("<CustomerAddRq>");
            sb.Append("<CustomerAdd>");

            // Each optional field is written only when its key is present, and a present but empty
            // value still writes an empty element. FirstName and LastName differ: they use a
            // whitespace test instead.
            if (CustomerData["Name"] != null)
                sb.Append("<Name>" + XmlText(CustomerData["Name"].ToString()) + "</Name>");

            if (CustomerData["CompanyName"] != null)
                sb.Append("<CompanyName>" + XmlText(CustomerData["CompanyName"].ToString()) + "</CompanyName>");

            if (!string.IsNullOrWhiteSpace(firstName))
                sb.Append("<FirstName>" + XmlText(firstName) + "</FirstName>");
            if (!string.IsNullOrWhiteSpace(lastName))
                sb.Append("<LastName>" + XmlText(lastName) + "</LastName>");
            // The BillAddress key only switches this block on; its value is never read. Inside the
            // block, the person's name takes Addr1, and the caller's Addr1 and Addr2 move down to
            // Addr2 and Addr3. For example, Addr1 "12 Elm St" is sent as Addr2.
            if (CustomerData["BillAddress"] != null)
            {
                sb.Append("<BillAddress>");
                if (!string.IsNullOrWhiteSpace(businessLine1))
                    sb.Append("<Addr1>" + XmlText(businessLine1) + "</Addr1>");
                if (CustomerData["Addr1"] != null)
                    sb.Append("<Addr2>" + XmlText(CustomerData["Addr1"].ToString()) + "</Addr2>");
                if (CustomerData["Addr2"] != null)
                    sb.Append("<Addr3>" + XmlText(CustomerData["Addr2"].ToString()) + "</Addr3>");
                if (CustomerData["City"] != null)
                    sb.Append("<City>" + XmlText(CustomerData["City"].ToString()) + "</City>");
                if (CustomerData["State"] != null)
                    sb.Append("<State>" + XmlText(CustomerData["State"].ToString()) + "</State>");
                if (CustomerData["PostalCode"] != null)
                    sb.Append("<PostalCode>" + XmlText(CustomerData["PostalCode"].ToString()) + "</PostalCode>");
                if (CustomerData["Country"] != null)
                    sb.Append("<Country>" + XmlText(CustomerData["Country"].ToString()) + "</Country>");
                sb.Append("</BillAddress>");
            }
            // Phone, AltPhone, Email, OpenBalance and Notes are written whenever their key exists,
            // even with an empty value. OpenBalance is sent as the given text, with no check that
            // it is a number.
            if (CustomerData["Phone"] != null)
                sb.Append("<Phone>" + XmlText(CustomerData["Phone"].ToString()) + "</Phone>");
            if (CustomerData["AltPhone"] != null)
                sb.Append("<AltPhone>" + XmlText(CustomerData["AltPhone"].ToString()) + "</AltPhone>");
            if (CustomerData["Email"] != null)
                sb.Append("<Email>" + XmlText(CustomerData["Email"].ToString()) + "</Email>");
            if (CustomerData["OpenBalance"] != null)
                sb.Append("<OpenBalance>" + XmlText(CustomerData["OpenBalance"].ToString()) + "</OpenBalance>");

            // The currency is sent as a CurrencyRef by full name only, read from the key
            // "currencyName".
            if (CustomerData["currencyName"] != null)
            {
                sb.Append("<CurrencyRef>");
                sb.Append("<FullName>" + XmlText(CustomerData["currencyName"].ToString()) + "</FullName>");
                sb.Append("</CurrencyRef>");
            }

            // Blank or whitespace Other values are skipped, so no empty contact is created. Any
            // other value is sent under the contact name "Other 1", which ExtractQBResponse_Full
            // reads back into the Other column.
            if (CustomerData["Other"] != null)
            {
                var other = CustomerData["Other"];
                if (!string.IsNullOrWhiteSpace(other))
                {
                    sb.Append("<AdditionalContactRef>");
                    sb.Append("<ContactName>Other 1</ContactName>");
                    sb.Append("<ContactValue>" + XmlText(other) + "</ContactValue>");
                    sb.Append("</AdditionalContactRef>");
                }
            }
            if (CustomerData["Notes"] != null)
                sb.Append("<Notes>" + XmlText(CustomerData["Notes"].ToString()) + "</Notes>");

            sb.Append("</CustomerAdd>");
            sb.Append("</CustomerAddRq>");
            sb.Append("</QBXMLMsgsRq>");
            sb.Append("</QBXML>");
            return sb.ToString();
        }

        #region ************ Check Customer ****************

        /// <summary>
        /// Returns the matched customer's fields with Status "Find Customer". The Status is "Error:
        /// No Customer Found" when the query returns rows but none has exactly that name, and "No
        /// Customer Found" when it returns none. An empty name skips the exact compare and lists
        /// the active rows instead.
        /// </summary>
        public static NameValueCollection CheckCustomer_Exists_ByName(string CustomerName)
        {
            // Checkpoint records the last step reached, so the error Status names where the
            // failure happened. For example, a throw inside Process_QBRequest reports "Built QB
            // Find Request".
            string Checkpoint = "Start QB Find";

            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_CheckByName(CustomerName);

                Checkpoint = "Built QB Find Request";

                // The customer name is passed as the description for this send.
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Find Customer", CustomerName);

                Checkpoint = "Pulled RAW QB Response";

                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//CustomerQueryRs");

                Checkpoint = "Checked QB Response For Error";

                dicResult.Clear();
                if (!Message.Contains("Error :"))
                {
                    Checkpoint = "QB Response Is Not An Error";

                    // The name is passed both as the compare value and as Name, so a non-empty
                    // name takes the exact-match branch in ExtractQBResponse.
                    dicResult = ExtractQBResponse(QBResponse, CustomerName, "", "CustomerQueryRs", CustomerName);

                    Checkpoint = "Extracted Response";
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message + ", Checkpoint: " + Checkpoint);
            }
            return dicResult;
        }

        /// <summary>
        /// To request customer detail
        /// </summary>
        /// <param name="CustomerName"></param>
        private static string GenerateXmlRequest_CheckByName(string CustomerName)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                sb.Append("<QBXML>");
                sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                sb.Append("<CustomerQueryRq requestID=\"0\">");
                // All statuses are requested, so an inactive customer with the same name is still
                // found; the returned IsActive tells the two apart.
                sb.Append("<ActiveStatus>All</ActiveStatus>");
                // An empty name writes no NameFilter, so every customer is returned. A non-empty
                // name is matched with Contains, so "Acme" also returns "Acme Corp"; the exact
                // pick happens later in ExtractQBResponse.
                if (CustomerName != "")
                {
                    sb.Append("<NameFilter>");
                    sb.Append("<MatchCriterion>Contains</MatchCriterion>");
                    sb.Append("<Name>" + XmlText(CustomerName) + "</Name>");
                    sb.Append("</NameFilter>");
                }
                sb.Append("</CustomerQueryRq>");
                sb.Append("</QBXMLMsgsRq>");
                sb.Append("</QBXML>");
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message + ", Build Request");
            }
            return sb.ToString();
        }

        #endregion

        //***************************** Extract Response ********************************************
        /// <summary>
        /// Extract Response from QB
        /// </summary>
        /// <param name="QBResponse"></param>
        /// <param name="ComparePara"></param>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string ComparePara, string CompareVal, String Path, String Name)
        {
            var doc = new XmlDocument();

            // checkPoint moves forward only in the statusMessage steps and before the child nodes
            // are pulled, so any failure while reading CustomerRet rows is reported as "Pulling
            // Child Nodes".
            string checkPoint = "Start";
            try
            {
                // Nothing is cleared at the start of this method; entries go into the shared
                // dicResult, which both callers empty before calling it.
                doc.LoadXml(QBResponse);

                // Only query replies are checked for a statusMessage attribute on the response
                // element, and it is added before the rows are read. The compare branch clears it
                // again, so it survives only in the "No Customer Found" result and the list
                // result.
                if (Path == "CustomerQueryRs")
                {
                    System.Xml.XmlNodeList Node0 = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path);
                    if (Node0 != null ? Node0.Count > 0 : false)
                    {
                        if (Node0[0].Attributes?.Count > 0)
                        {
                            checkPoint = "Attributes Not Null";

                            if (Node0[0].Attributes["statusMessage"] != null)
                            {
                                checkPoint = "statusMessage Not Null";

                                string statusMessage = Node0[0].Attributes["statusMessage"]?.Value ?? string.Empty;
                                dicResult.Add("statusMessage", statusMessage);

                                checkPoint = "statusMessage Retrieved";
                            }
                        }
                    }
                }

                checkPoint = "Pulling Child Nodes";

                XmlNodeList QBNodelist = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//CustomerRet");
                if (QBNodelist.Count > 0)
                {
                    if (ComparePara != "")
                    {
                        // Rows are compared in order until one matches; rows before the match
                        // leave "No Customer Found", which the match then replaces.
                        for (int i = 0; i < QBNodelist.Count; i++)
                        {
                            // The comparison ignores case. The compare value is escaped as the
                            // reply's Name markup is, and "&apos;" in it is turned back into an
                            // apostrophe, to match the Name text as it appears in the reply.
                            if (QBNodelist[i].SelectSingleNode("Name").InnerXml.ToLower() == XmlText(ComparePara).ToLower().Replace("&apos;", "'"))
                            {
                                // Example: comparing "O'Neil & Sons", XmlText gives "O'Neil &amp;
                                // Sons", which lowers to "o'neil &amp; sons". That equals the
                                // lowered markup of a reply Name written as "O'Neil &amp; Sons",
                                // so the row matches.
                                dicResult.Clear();
                                dicResult.Add("Status", "Find Customer");
                                // The details are taken from the row that matched.
                                dicResult.Add("EditSequence", QBNodelist[i].SelectSingleNode("EditSequence").InnerXml);
                                dicResult.Add("ListID", QBNodelist[i].SelectSingleNode("ListID").InnerXml);
                                dicResult.Add("TimeModified", QBNodelist[i].SelectSingleNode("TimeModified").InnerXml);
                                if (QBNodelist[i].SelectSingleNode("BillAddress") != null)
                                {
                                    if (QBNodelist[i]["BillAddress"].SelectSingleNode("Addr1") != null)
                                        dicResult.Add("Addr1", QBNodelist[i]["BillAddress"]["Addr1"].InnerXml);

                                    if (QBNodelist[i]["BillAddress"].SelectSingleNode("Addr2") != null)
                                        dicResult.Add("Addr2", QBNodelist[i]["BillAddress"]["Addr2"].InnerXml);

                                    if (QBNodelist[i]["BillAddress"].SelectSingleNode("City") != null)
                                        dicResult.Add("City", QBNodelist[i]["BillAddress"]["City"].InnerXml);

                                    if (QBNodelist[i]["BillAddress"].SelectSingleNode("PostalCode") != null)
                                        dicResult.Add("PostalCode", QBNodelist[i]["BillAddress"]["PostalCode"].InnerXml);
                                }
                                dicResult.Add("FullName", QBNodelist[i].SelectSingleNode("FullName").InnerXml);
                                dicResult.Add("IsActive", QBNodelist[i].SelectSingleNode("IsActive").InnerXml);
                                if (QBNodelist[i].SelectSingleNode("Email") != null)
                                    dicResult.Add("Email", QBNodelist[i].SelectSingleNode("Email").InnerXml);
                                // The tax code is the second child of SalesTaxCodeRef, taken by
                                // position. When SalesTaxCodeRef is absent an empty value is still
                                // added, so the key always exists.
                                if (QBNodelist[i].SelectSingleNode("SalesTaxCodeRef") != null)
                                    dicResult.Add("SalesTaxCodeRef", QBNodelist[i].SelectSingleNode("SalesTaxCodeRef").ChildNodes[1].InnerXml);
                                else
                                    dicResult.Add("SalesTaxCodeRef", "");
                                // Stopping at the first match means a later row with the same
                                // name, differing only in case, is never examined.
                                break;
                            }
                            else
                            {
                                dicResult.Clear();
                                dicResult.Add("Status", "Error: No Customer Found");
                            }
                        }
                    }
                    else
                    {
                        // With no compare value, the branch depends on Path. Add and update
                        // replies read only the first CustomerRet; any other reply lists the
                        // active rows whose FullName contains Name.
                        if (Path == "CustomerAddRs")
                        {
                            dicResult.Clear();
                            dicResult.Add("Status", "Customer Added");
                            dicResult.Add("EditSequence", QBNodelist[0].SelectSingleNode("EditSequence").InnerXml);
                            dicResult.Add("ListID", QBNodelist[0].SelectSingleNode("ListID").InnerXml);
                            dicResult.Add("TimeModified", QBNodelist[0].SelectSingleNode("TimeModified").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("BillAddress") != null)
                            {
                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("Addr1") != null)
                                    dicResult.Add("Addr1", QBNodelist[0]["BillAddress"]["Addr1"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("Addr2") != null)
                                    dicResult.Add("Addr2", QBNodelist[0]["BillAddress"]["Addr2"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("City") != null)
                                    dicResult.Add("City", QBNodelist[0]["BillAddress"]["City"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("PostalCode") != null)
                                    dicResult.Add("PostalCode", QBNodelist[0]["BillAddress"]["PostalCode"].InnerXml);
                            }
                            dicResult.Add("FullName", QBNodelist[0].SelectSingleNode("FullName").InnerXml);
                            dicResult.Add("IsActive", QBNodelist[0].SelectSingleNode("IsActive").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("Email") != null)
                                dicResult.Add("Email", QBNodelist[0].SelectSingleNode("Email").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("SalesTaxCodeRef") != null)
                                dicResult.Add("SalesTaxCodeRef", QBNodelist[0].SelectSingleNode("SalesTaxCodeRef").ChildNodes[1].InnerXml);
                            else
                                dicResult.Add("SalesTaxCodeRef", "");
                        }
                        else if (Path == "CustomerModRs")
                        {
                            dicResult.Clear();
                            dicResult.Add("Status", "Customer Updated");
                            dicResult.Add("EditSequence", QBNodelist[0].SelectSingleNode("EditSequence").InnerXml);
                            dicResult.Add("ListID", QBNodelist[0].SelectSingleNode("ListID").InnerXml);
                            dicResult.Add("TimeModified", QBNodelist[0].SelectSingleNode("TimeModified").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("BillAddress") != null)
                            {
                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("Addr1") != null)
                                    dicResult.Add("Addr1", QBNodelist[0]["BillAddress"]["Addr1"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("Addr2") != null)
                                    dicResult.Add("Addr2", QBNodelist[0]["BillAddress"]["Addr2"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("City") != null)
                                    dicResult.Add("City", QBNodelist[0]["BillAddress"]["City"].InnerXml);

                                if (QBNodelist[0]["BillAddress"].SelectSingleNode("PostalCode") != null)
                                    dicResult.Add("PostalCode", QBNodelist[0]["BillAddress"]["PostalCode"].InnerXml);
                            }
                            dicResult.Add("FullName", QBNodelist[0].SelectSingleNode("FullName").InnerXml);
                            dicResult.Add("IsActive", QBNodelist[0].SelectSingleNode("IsActive").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("Email") != null)
                                dicResult.Add("Email", QBNodelist[0].SelectSingleNode("Email").InnerXml);
                            if (QBNodelist[0].SelectSingleNode("SalesTaxCodeRef") != null)
                                dicResult.Add("SalesTaxCodeRef", QBNodelist[0].SelectSingleNode("SalesTaxCodeRef").ChildNodes[1].InnerXml);
                            else
                                dicResult.Add("SalesTaxCodeRef", "");
                        }
                        else
                        {
                            // Rows are added with NameValueCollection.Add, so when several rows
                            // match, each key collects several values; reading ListID by name then
                            // returns them joined with commas, as in "id1,id2". With an empty Name
                            // every active row matches, since every string contains the empty
                            // string. The "Find Customer" status is added even when no row
                            // matches.
                            dicResult.Add("Status", "Find Customer");
                            for (int i = 0; i < QBNodelist.Count; i++)
                            {
                                // IsActive is compared to the literal text "false", and the
                                // FullName test is a case-sensitive substring test.
                                if (QBNodelist[i].SelectSingleNode("IsActive").InnerXml != "false" && QBNodelist[i].SelectSingleNode("FullName").InnerXml.ToString().Contains(Name))
                                {
                                    dicResult.Add("Name", QBNodelist[i].SelectSingleNode("FullName").InnerXml);
                                    dicResult.Add("EditSequence", QBNodelist[i].SelectSingleNode("EditSequence").InnerXml);
                                    dicResult.Add("ListID", QBNodelist[i].SelectSingleNode("ListID").InnerXml);
                                    dicResult.Add("IsActive", QBNodelist[i].SelectSingleNode("IsActive").InnerXml);
                                    if (QBNodelist[i].SelectSingleNode("FirstName") != null)
                                    {
                                        dicResult.Add("FirstName", QBNodelist[i].SelectSingleNode("FirstName").InnerXml);
                                    }
                                    else
                                        dicResult.Add("FirstName", "");

                                    if (QBNodelist[i].SelectSingleNode("LastName") != null)
                                        dicResult.Add("LastName", QBNodelist[i].SelectSingleNode("LastName").InnerXml);
                                    else
                                        dicResult.Add("LastName", "");
                                    dicResult.Add("FullName", QBNodelist[i].SelectSingleNode("FullName").InnerXml);

                                    if (QBNodelist[i].SelectSingleNode("Email") != null)
                                        dicResult.Add("Email", QBNodelist[i].SelectSingleNode("Email").InnerXml);
                                    else
                                        dicResult.Add("Email", "");

                                    // PaymentTerms, TaxCode and CustomerType each take the second
                                    // child of their ref element by position. Absent refs give
                                    // empty strings, so every matched row adds the same set of
                                    // keys.
                                    if (QBNodelist[i].SelectSingleNode("TermsRef") != null)
                                        dicResult.Add("PaymentTerms", QBNodelist[i].SelectSingleNode("TermsRef").ChildNodes[1].InnerXml);
                                    else
                                        dicResult.Add("PaymentTerms", "");

                                    if (QBNodelist[i].SelectSingleNode("CreditLimit") != null)
                                        dicResult.Add("CreditLimit", QBNodelist[i].SelectSingleNode("CreditLimit").InnerXml);
                                    else
                                        dicResult.Add("CreditLimit", "");

                                    if (QBNodelist[i].SelectSingleNode("Balance") != null)
                                        dicResult.Add("Balance", QBNodelist[i].SelectSingleNode("Balance").InnerXml);
                                    else
                                        dicResult.Add("Balance", "");

                                    if (QBNodelist[i].SelectSingleNode("SalesTaxCodeRef") != null)
                                        dicResult.Add("TaxCode", QBNodelist[i].SelectSingleNode("SalesTaxCodeRef").ChildNodes[1].InnerXml);
                                    else
                                        dicResult.Add("TaxCode", "");

                                    if (QBNodelist[i].SelectSingleNode("CustomerTypeRef") != null)
                                        dicResult.Add("CustomerType", QBNodelist[i].SelectSingleNode("CustomerTypeRef").ChildNodes[1].InnerXml);
                                    else
                                        dicResult.Add("CustomerType", "");

                                    if (QBNodelist[i].SelectSingleNode("ResaleNumber") != null)
                                        dicResult.Add("ResaleNumber", QBNodelist[i].SelectSingleNode("ResaleNumber").InnerXml);
                                    else
                                        dicResult.Add("ResaleNumber", "");
                                }
                                else if (QBNodelist.Count == 1)
                                {
                                    dicResult.Add("IsActive", QBNodelist[i].SelectSingleNode("IsActive").InnerXml);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // This status reads "No Customer Found", without the "Error:" prefix used in
                    // the compare branch. Any statusMessage read above stays alongside it.
                    dicResult.Add("Status", "No Customer Found");
                }
            }
            catch (Exception ex)
            {
                // Partial results are cleared, so the caller sees only the error text and the last
                // checkpoint, for example "Error :..., Extract Response Pulling Child Nodes".
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message + ", Extract Response " + checkPoint);
            }
            return dicResult;
        }

        /// <summary>
        /// The pattern is not anchored, so the text passes if any part of it has 1 to 3 digits, one
        /// optional character of any kind, up to 3 more digits, whitespace, a word of 2 to 30
        /// letters, whitespace and a word of 2 to 15 letters. "123 Main Street" and "12B Oak Lane"
        /// pass; "Main Street" fails because it has no digit. A null address throws
        /// ArgumentNullException.
        /// </summary>
        public static bool IsValidStreetAddress(string address)
        {
            Regex rgx = new Regex(@"\d{1,3}.?\d{0,3}\s[a-zA-Z]{2,30}\s[a-zA-Z]{2,15}");
            return (rgx.IsMatch(address));
        }

        /// <summary>
        /// Returns at most the first 500 characters of the last response, for use in logs. A
        /// response of 500 characters or fewer is returned whole. Null stays null, because the
        /// lifted comparison null &gt; 500 is false.
        /// </summary>
        public static string QBResponseFirst500
        {
            get
            {
                if (QBResponse?.Length > 500)
                {
                    return QBResponse.Substring(0, 500);
                } else
                {
                    return QBResponse;
                }
            }
        }

    }
}
