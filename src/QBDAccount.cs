/*
 * Builds qbXML requests for QuickBooks Desktop accounts, sends them through
 * QBDConnection.Process_QBRequest, and turns each response into a NameValueCollection whose Status
 * key reports success or an error. The requests cover listing by modified date, lookup by name or
 * ListID, add and modify. Every public method first calls ClearVariables, then fills the static
 * QBRequest and QBResponse, so after a call they hold the last exchange. A response is parsed only
 * when HelpClass.CheckQBResponse_Error returns text without "Error:". Listing writes rows into
 * HelpClass.dtAccount; lookup, add and modify share ExtractQBResponse, which picks its branch from
 * the response element name. All state is static, so overlapping calls share the same fields.
 */
using System; 
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace QBDCls
{
    public static class QBDAccount
    {
        #region Variables
        /// <summary>
        /// Each public method starts a new instance, so a caller holding a previous result keeps it.
        /// </summary>
        static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Public so callers can read the last request and raw response after a call returns;
        /// ClearVariables empties both at the start of every public method.
        /// </summary>
        public static string QBRequest = "";
        public static string QBResponse = "";
        /// <summary>
        /// Holds the text from HelpClass.CheckQBResponse_Error for the current call; the only test
        /// made on it is whether it contains "Error:".
        /// </summary>
        private static string Message = "";
        #endregion

        #region COMMON FUNCTIONS
        /// <summary>
        /// Every public method calls this first, so no request, response or Status from an earlier
        /// call carries into the next result.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection(); QBRequest = ""; QBResponse = ""; Message = "";
        }

        /// <summary>
        /// Angle brackets and an ampersand that starts no entity are escaped, so "R&D" is sent as
        /// "R&amp;D" while "R&amp;D" stays as it is; quotes go into the XML unchanged.
        /// </summary>
        private static string XmlText(string value)
        {
            // The ampersand pass runs before the angle brackets are replaced, so the "&lt;" and
            // "&gt;" it adds are not escaped again; for example "a<b&c" becomes "a&lt;b&amp;c". A
            // null value returns null, which the callers' string concatenation writes as an empty
            // element.
            return value == null ? null : Regex.Replace(value, @"&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
        #endregion

        #region GET ACCOUNTS
        /// <summary>
        /// Lists accounts, optionally limited by the FromModifiedDate and ToModifiedDate keys. On
        /// success the accounts go into HelpClass.dtAccount, and the returned collection holds only
        /// Status "Get Accounts"; otherwise Status carries the error text.
        /// </summary>
        public static NameValueCollection Get_QBAccounts(NameValueCollection retAccount)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_GetAccounts(retAccount);
                // The type and id arguments of this overload only feed a log line before the
                // request is sent.
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Account", "Retreive By Date Range");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//AccountQueryRs");
                if (!Message.Contains("Error:")) { dicResult = ExtractQBResponse_Full(QBResponse, "AccountQueryRs"); }
                else dicResult.Add("Status", Message);
            }
            catch (Exception ex) { dicResult.Add("Status", "Error :" + ex.Message); }
            return dicResult;
        }

        /// <summary>
        /// Builds the same query but returns the response XML unparsed, with no error check; any
        /// exception while building or sending yields the text "No Result".
        /// </summary>
        public static string Get_QBAccounts_Raw(NameValueCollection retAccount)
        {
            ClearVariables();
            try
            {

                QBRequest = GenerateXmlRequest_GetAccounts(retAccount);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest);
                return QBResponse;

            }
            catch (Exception ex) { dicResult.Add("Status", "Error :" + ex.Message); }
            return "No Result";


        }
        /// <summary>
        /// The dates are copied as given apart from escaping, so the caller must already format
        /// them as qbXML expects. A null retAccount throws here, and the caller's catch turns that
        /// into a Status error.
        /// </summary>
        private static string GenerateXmlRequest_GetAccounts(NameValueCollection retAccount)
        {
            StringBuilder saveXml = new StringBuilder();
            saveXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            saveXml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");

            saveXml.Append("<QBXML>");
            saveXml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            saveXml.Append("<AccountQueryRq requestID = \"0\">");
            // Without either date the query has no filter and returns every account; each date is
            // written when present.
            if (retAccount["FromModifiedDate"] != null || retAccount["ToModifiedDate"] != null)
            {
                if (retAccount["FromModifiedDate"] != null) saveXml.Append("<FromModifiedDate>" + XmlText(retAccount["FromModifiedDate"]) + "</FromModifiedDate>");
                if (retAccount["ToModifiedDate"] != null) saveXml.Append("<ToModifiedDate>" + XmlText(retAccount["ToModifiedDate"]) + "</ToModifiedDate>");
            }
            saveXml.Append("</AccountQueryRq>");
            saveXml.Append("</QBXMLMsgsRq>");
            saveXml.Append("</QBXML>");
            return saveXml.ToString();

        }
        /// <summary>
        /// Rows go into HelpClass.dtAccount after HelpClass.Clear_Intialize_Table("ACC") runs. The
        /// returned collection carries only Status, so callers read the accounts from the table.
        /// </summary>
        private static NameValueCollection ExtractQBResponse_Full(string QBResponse, string Path)
        {

            HelpClass.Clear_Intialize_Table("ACC");
            XmlDocument oXML = new XmlDocument();
            // LoadXml throws on malformed text; the exception reaches the public method's catch
            // and becomes a Status error.
            oXML.LoadXml(QBResponse);
            XmlNodeList nodes = oXML.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//AccountRet");
            if ((nodes.Count) > 0)
            {
                dicResult.Clear(); dicResult.Add("Status", "Get Accounts");
                try
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        // A row that fails is logged and skipped, and the loop goes on with the
                        // next AccountRet.
                        try
                        {

                            XmlNode node = nodes[i];

                            // Missing child elements become empty strings, so a partial AccountRet
                            // still yields a row.
                            DataRow dr = HelpClass.dtAccount.NewRow();
                            dr["ListID"] = node["ListID"] == null ? "" : node["ListID"].InnerXml;
                            dr["Name"] = node["Name"] == null ? "" : node["Name"].InnerXml;
                            dr["AccountType"] = node["AccountType"] == null ? "" : node["AccountType"].InnerXml;
                            // ParentAccount is set only for subaccounts, and it holds the parent's
                            // full name rather than its ListID; for top-level accounts the column
                            // is left unset.
                            if (node["ParentRef"] != null)
                                dr["ParentAccount"] = node["ParentRef"].SelectSingleNode("FullName") == null ? "" : node["ParentRef"].SelectSingleNode("FullName").InnerXml;
                            dr["IsActive"] = node["IsActive"] == null ? "" : node["IsActive"].InnerXml;
                            HelpClass.dtAccount.Rows.Add(dr);
                        }
                        catch (Exception ex) { HelpClass.WriteErrorLogs("Form:QBConfig,Get Currency;" + "Message:" + ex.Message); }
                    }
                }
                catch (Exception ex) { HelpClass.WriteErrorLogs("Form:QBConfig,Get Currency Count;" + "Message:" + ex.Message); }
            }
            else
            {
                
                    // No AccountRet at all, for example a date range with no changes, is reported
                    // as an error Status rather than an empty success.
                    dicResult.Add("Status", "Error: No Accounts Found");
                
            }
            return dicResult;

        }


        #endregion

        #region CHECK ACCOUNT EXISTS - BY NAME

        /// <summary>
        /// Finds an account by name, under the parent whose ListID is ParentListId when one is
        /// given; an empty or null ParentListId gives a plain name lookup. Success returns Status
        /// "Get Accounts" with ListID, ListID1, EditSequence and AccountType.
        /// </summary>
        public static NameValueCollection CheckAccounts_Exists_ByName(string AccountName, string ParentListId)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_CheckByName(AccountName);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//AccountQueryRs");

                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    //AccountQueryRs   AccountAddRs for add new Account and AccountModRs for modify existing Account
                    dicResult = ExtractQBResponse(QBResponse, AccountName, "AccountQueryRs",ParentListId);
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        private static string GenerateXmlRequest_CheckByName(string AccountName)
        {
            StringBuilder saveXml = new StringBuilder();
            saveXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            saveXml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");

            saveXml.Append("<QBXML>");
            saveXml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            saveXml.Append("<AccountQueryRq requestID=\"0\">");
            saveXml.Append("<NameFilter>");
            // Contains makes QuickBooks return every account whose name includes the text, so
            // "Rent" also brings back "Equipment Rent"; ExtractQBResponse then keeps only an
            // exact, case-insensitive match.
            saveXml.Append("<MatchCriterion>Contains</MatchCriterion>");
            saveXml.Append("<Name>" + XmlText(AccountName) + "</Name>");
            saveXml.Append("</NameFilter>");
            saveXml.Append("</AccountQueryRq>");
            saveXml.Append("</QBXMLMsgsRq>");
            saveXml.Append("</QBXML>");
            return saveXml.ToString();

        }
        /// <summary>
        /// Add and Mod results come from the first node; a query result is the first account whose
        /// name matches exactly without case, a child account under the parent before any account
        /// by name alone; a null Name takes the first account returned.
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string Name, string Path,string ParentListId)
        {
            XmlDocument oXML = new XmlDocument();
            oXML.LoadXml(QBResponse);
            XmlNodeList nodes = oXML.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//AccountRet");
            if ((nodes.Count) > 0)
            {
                // Example with Name "Rent" and ParentListId "P1", where node A is a top-level
                // "Rent" and node B is "Rent" under P1. A has no ParentRef, so the query branch
                // stores A and, because a parent was given, the loop goes on. B passes the parent
                // block, which clears A's values, stores B with ListID "B[Expense]" and breaks.
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode node = nodes[i];
                    if (node["ParentRef"] != null)
                    {
                        // An empty ParentListId never equals a real ListID, so lookups without a
                        // parent skip this block and fall through to the name-only match below.
                        if (ParentListId == node["ParentRef"]["ListID"].InnerXml)
                        {
                            // Entity forms of apostrophe and ampersand are turned back into
                            // characters on both sides, so "O&amp;Neil" and "O&Neil" compare
                            // equal.
                            if (node["Name"].InnerXml.ToLower().Replace("&apos;", "'").Replace("&amp;", "&") == Name.ToLower().Replace("&apos;", "'").Replace("&amp;", "&"))
                            {
                                // On this path ListID carries the account type in brackets, e.g.
                                // "80000001-123[Expense]", and ListID1 holds the bare id. It
                                // replaces a name-only match taken from an earlier node.
                                dicResult.Clear();
                                dicResult.Add("ListID", node["ListID"].InnerXml + "[" + node["AccountType"].InnerXml + "]");
                                dicResult.Add("ListID1", node["ListID"].InnerXml);
                                dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                                dicResult.Add("AccountType", node["AccountType"].InnerXml);
                                dicResult.Add("Status", "Get Accounts");
                                break;
                            }
                        }
                    }
                        

                    // Add and Mod responses carry the new or changed account; on these paths
                    // ListID and ListID1 both hold the bare id.
                    if (Path == "AccountAddRs")
                    {
                        dicResult.Add("Status", "Add Accounts");
                        dicResult.Add("ListID", node["ListID"].InnerXml);
                        dicResult.Add("ListID1", node["ListID"].InnerXml);
                        dicResult.Add("AccountType", node["AccountType"].InnerXml);
                        dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                    }
                    else if (Path == "AccountModRs")
                    {
                        dicResult.Add("Status", "Update Accounts");
                        dicResult.Add("ListID", node["ListID"].InnerXml);
                        dicResult.Add("ListID1", node["ListID"].InnerXml);
                        dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                        dicResult.Add("AccountType", node["AccountType"].InnerXml);
                    }
                    if (Path == "AccountQueryRs")
                    {
                        // Unlike the parent match above, this comparison also trims spaces; it
                        // matches child and top-level accounts alike, and only the first match is
                        // kept. With a parent given, the loop goes on to look for the child.
                        if (dicResult.Count == 0 && (Name == null || node["Name"].InnerXml.ToLower().Trim().Replace("&apos;","'").Replace("&amp;", "&") == Name.ToLower().Trim().Replace("&apos;", "'").Replace("&amp;", "&")))
                        {
                            dicResult.Add("Status", "Get Accounts");
                            dicResult.Add("ListID", node["ListID"].InnerXml);
                            dicResult.Add("ListID1", node["ListID"].InnerXml);
                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                            dicResult.Add("AccountType", node["AccountType"].InnerXml);
                            if (string.IsNullOrEmpty(ParentListId)) break;
                        }
                    }
                }
                // Reached when every returned account fails the name test, for example a Contains
                // query for "Rent" that found only "Equipment Rent".
                if (dicResult.Count == 0)
                    dicResult.Add("Status", "Error: No Accounts Found");
            }
            else
            {
                dicResult.Add("Status", "Error: No Accounts Found");

            }



            return dicResult;

        }

        #endregion


        #region NEW Accounts
        /// <summary>
        /// Creates one account from the keys Name, IsActive, ParentRef (the parent's ListID),
        /// AccountType and Desc. Success returns Status "Add Accounts" with the new ListID,
        /// ListID1, EditSequence and AccountType.
        /// </summary>
        public static NameValueCollection AddAccounts(NameValueCollection nvcAccount)
        {
            ClearVariables();
            try
            {
                QBRequest = GenrateXmlRequest_AddAccount(nvcAccount);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//AccountAddRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    //AccountQueryRs   AccountAddRs for add new Account and AccountModRs for modify existing Account
                    dicResult = ExtractQBResponse(QBResponse, "", "AccountAddRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error:" + ex.Message);

            }
            return dicResult;
        }

        /// <summary>
        /// Only keys present in nvcAccount are written, and a present but empty value gives an
        /// empty element. qbXML checks element order, so a new field must go at its schema
        /// position, not at the end.
        /// </summary>
        private static string GenrateXmlRequest_AddAccount(NameValueCollection nvcAccount)
        {
            StringBuilder saveXml = new StringBuilder();
            saveXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            saveXml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");

            saveXml.Append("<QBXML>");
            saveXml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            saveXml.Append("<AccountAddRq>");
            saveXml.Append("<AccountAdd>");
            if (nvcAccount["Name"] != null) saveXml.Append("<Name>" + XmlText(nvcAccount["Name"].ToString()) + "</Name>");
            if (nvcAccount["IsActive"] != null) saveXml.Append("<IsActive>" + XmlText(nvcAccount["IsActive"].ToString()) + "</IsActive>");
            if (nvcAccount["ParentRef"] != null)
            {
                saveXml.Append("<ParentRef>");
                saveXml.Append("<ListID>" + XmlText(nvcAccount["ParentRef"]) + "</ListID>");
                saveXml.Append("</ParentRef>");
            }
            if (nvcAccount["AccountType"] != null) saveXml.Append("<AccountType>" + XmlText(nvcAccount["AccountType"].ToString()) + "</AccountType> ");
            if (nvcAccount["Desc"] != null) saveXml.Append("<Desc>" + XmlText(nvcAccount["Desc"].ToString()) + "</Desc> ");

            saveXml.Append("</AccountAdd>");
            saveXml.Append("</AccountAddRq>");
            saveXml.Append("</QBXMLMsgsRq>");
            saveXml.Append("</QBXML>");
            return saveXml.ToString();
        }
        #endregion

        #region MODIFY Accounts
        /// <summary>
        /// Changes an existing account. nvcAccount needs ListID and the account's current
        /// EditSequence; success returns Status "Update Accounts" with the new EditSequence, which
        /// a later change must send.
        /// </summary>
        public static NameValueCollection ModAccounts(NameValueCollection nvcAccount)
        {
            ClearVariables();
            try
            {
                QBRequest = GenrateXmlRequest_ModAccount(nvcAccount);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Account", "Retreive By Date Range");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//AccountModRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    //AccountQueryRs   AccountAddRs for add new Account and AccountModRs for modify existing Account
                    dicResult = ExtractQBResponse(QBResponse, "", "AccountModRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error:" + ex.Message);

            }
            return dicResult;
        }

        /// <summary>
        /// ListID must be the bare id, such as ListID1 from a lookup result; after a parent-matched
        /// name lookup, the ListID key also carries the "[type]" suffix.
        /// </summary>
        private static string GenrateXmlRequest_ModAccount(NameValueCollection nvcAccount)
        {
            StringBuilder saveXml = new StringBuilder();
            saveXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            saveXml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");

            saveXml.Append("<QBXML>");
            saveXml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            saveXml.Append("<AccountModRq>");
            saveXml.Append("<AccountMod>");
            if (nvcAccount["ListID"] != null) saveXml.Append("<ListID>" + XmlText(nvcAccount["ListID"].ToString()) + "</ListID>");
            if (nvcAccount["EditSequence"] != null) saveXml.Append("<EditSequence>" + XmlText(nvcAccount["EditSequence"].ToString()) + "</EditSequence>");
            if (nvcAccount["Name"] != null) saveXml.Append("<Name>" + XmlText(nvcAccount["Name"].ToString()) + "</Name>");
            if (nvcAccount["IsActive"] != null) saveXml.Append("<IsActive>" + XmlText(nvcAccount["IsActive"].ToString()) + "</IsActive>");
            if (nvcAccount["ParentRef"] != null)
            {
                saveXml.Append("<ParentRef>");
                saveXml.Append("<ListID>" + XmlText(nvcAccount["ParentRef"]) + "</ListID>");
                saveXml.Append("</ParentRef>");
            }
            if (nvcAccount["AccountType"] != null) saveXml.Append("<AccountType>" + XmlText(nvcAccount["AccountType"].ToString()) + "</AccountType> ");
            if (nvcAccount["Desc"] != null) saveXml.Append("<Desc>" + XmlText(nvcAccount["Desc"].ToString()) + "</Desc> ");

            saveXml.Append("</AccountMod>");
            saveXml.Append("</AccountModRq>");
            saveXml.Append("</QBXMLMsgsRq>");
            saveXml.Append("</QBXML>");
            return saveXml.ToString();
        }
        #endregion

        #region CHECK ACCOUNT EXISTS - BY LIST ID
        /// <summary>
        /// Looks up one account by ListID and returns the same keys as the name lookup; a response
        /// with no AccountRet gives Status "Error: No Accounts Found".
        /// </summary>
        public static NameValueCollection CheckAccounts_Exists_ByListID(string ListId)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_CheckByListID(ListId);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Account Query", ListId);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//AccountQueryRs");

                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    //AccountQueryRs   AccountAddRs for add new Account and AccountModRs for modify existing Account
                    // A null Name takes the account the ListID query returned, with no name match.
                    dicResult = ExtractQBResponse(QBResponse, null, "AccountQueryRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        private static string GenerateXmlRequest_CheckByListID(string ListId)
        {
            StringBuilder saveXml = new StringBuilder();
            saveXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            saveXml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");

            saveXml.Append("<QBXML>");
            saveXml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            saveXml.Append("<AccountQueryRq requestID=\"0\">");
            saveXml.Append("<ListID>" + XmlText(ListId) + "</ListID>");
            saveXml.Append("</AccountQueryRq>");
            saveXml.Append("</QBXMLMsgsRq>");
            saveXml.Append("</QBXML>");
            return saveXml.ToString();
        }
        #endregion

    }
}
