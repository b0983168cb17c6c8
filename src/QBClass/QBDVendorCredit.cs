/*
 * Adds vendor credits to QuickBooks Desktop and looks them up by TxnID, returning the outcome as a
 * NameValueCollection. Each public call resets the shared static fields and builds qbXML from the
 * caller's values. It sends the request through QBDConnection.Process_QBRequest and checks the
 * reply with HelpClass.CheckQBResponse_Error. Only then does ExtractQBResponse copy fields of the
 * returned VendorCreditRet into the shared dicResult. Status tells callers what happened: "Add
 * Bill" after an add, Result_QuerySuccess after a query, or an error text otherwise.
 */
using System;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;

namespace QBDCls.QBClass
{
    /// <summary>
    /// Add and query vendor credits in QB
    /// </summary>
    public static class QBDVendorCredit
    {
        static NameValueCollection dicResult = new NameValueCollection();
        public static string QBRequest = "";
        public static string QBResponse = "";
        static string Message = "";

        /// <summary>
        /// Status written after a successful query. Callers can compare against this constant
        /// instead of repeating the literal.
        /// </summary>
        public const string Result_QuerySuccess = "Update Credit";

        /// <summary>
        /// Starts a new dicResult, so a result returned earlier is not cleared by later calls.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }
        /// <summary>
        /// add vendor credit to QB
        /// </summary>
        public static NameValueCollection Add_QBBillCredit(NameValueCollection BillData)
        {
            ClearVariables();
            try
            {
                dicResult.Clear();
                QBRequest = GenrateXmlRequest_AddCredit(BillData);
                // RefNumber only labels the request for Process_QBRequest. "Unknown PkId" is
                // passed when it is absent.
                var pkid = BillData["RefNumber"] != null ? BillData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "VendorCredit", pkid);
                dicResult.Clear();
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//VendorCreditAddRs");
                if (!Message.Contains("Error:"))
                {
                    // An empty CompareVal selects the path-based branch, so the first returned
                    // credit fills the result with Status "Add Bill".
                    dicResult = ExtractQBResponse(QBResponse, "", "VendorCreditAddRs", "");
                }
                else dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Query vendor credit from QB
        /// </summary>
        public static NameValueCollection Query_QBBillCredit(NameValueCollection BillData)
        {
            ClearVariables();
            try
            {
                dicResult.Clear();
                QBRequest = GenerateXmlRequest_QueryCredit(BillData);
                string pkid = BillData["RefNumber"] != null ? BillData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "VendorCredit", pkid);
                dicResult.Clear();
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//VendorCreditQueryRs");
                if (!Message.Contains("Error:"))
                {
                    // On a match, Status is Result_QuerySuccess, with RefNumber, TxnID and
                    // EditSequence of the first credit returned.
                    dicResult = ExtractQBResponse(QBResponse, "", "VendorCreditQueryRs", "");
                }
                else dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        //add
        public static string GenrateXmlRequest_AddCredit(NameValueCollection BillData)
        {
            StringBuilder sbXmlRequest = new StringBuilder();
            string Tagging = string.Empty;//error Tagging
            try
            {
                sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                sbXmlRequest.Append("<QBXML>");
                sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                sbXmlRequest.Append("<VendorCreditAddRq>");
                sbXmlRequest.Append("<VendorCreditAdd>");

                Tagging = "VendorRefID";
                if (BillData["VendorRefID"] != null || BillData["VendorListId"] != null)
                {
                    sbXmlRequest.Append("<VendorRef>");
                    // The ListID is sent when one is given and the name is missing or holds "&".
                    if ((BillData["VendorRefID"] == null || BillData["VendorRefID"].ToString().Contains("&")) && !string.IsNullOrWhiteSpace(BillData["VendorListId"]))
                    {
                        sbXmlRequest.Append("<ListID>" + SecurityElement.Escape(BillData["VendorListId"].ToString()) + "</ListID>");
                    }
                    else
                    {
                        sbXmlRequest.Append("<FullName>" + SecurityElement.Escape(BillData["VendorRefID"].ToString()) + "</FullName>");
                    }
                    sbXmlRequest.Append("</VendorRef>");
                }
                Tagging = "TxnDate";
                if (BillData["TxnDate"] != null)
                {
                    sbXmlRequest.Append("<TxnDate>" + SecurityElement.Escape(BillData["TxnDate"].ToString()) + "</TxnDate>");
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
                // ItemsInfo packs lines as "ListID=Desc=Quantity" with an optional "=Cost", joined
                // by "^". For example, "L1=Bolt=2=1.50^L2==3" gives two ItemLineAdd blocks, the
                // second with ListID L2, Quantity 3 and no Desc or Cost. A value containing "^" or
                // "=" splits wrongly.
                Tagging = "ItemsInfo";
                if (BillData["ItemsInfo"] != null)
                {
                    string[] itemsArray = BillData["ItemsInfo"].ToString().Split('^');
                    foreach (string item in itemsArray)
                    {
                        string[] itemInfo = item.Split('=');
                        // An ItemLineAdd is written for every piece, even one whose fields are all
                        // empty.
                        sbXmlRequest.Append("<ItemLineAdd>");
                        if (itemInfo[0].ToString() != "")
                        {
                            sbXmlRequest.Append("<ItemRef>");
                            sbXmlRequest.Append("<ListID>" + SecurityElement.Escape(itemInfo[0].ToString()) + "</ListID>");
                            sbXmlRequest.Append("</ItemRef>");
                        }
                        // A piece with fewer than three fields makes this index throw, reported as
                        // "Checkpoint: ItemsInfo". A trailing "^" produces such an empty piece.
                        if (itemInfo[1].ToString() != "")
                        {
                            sbXmlRequest.Append("<Desc>" + SecurityElement.Escape(itemInfo[1].ToString()) + "</Desc>");
                        }
                        if (itemInfo[2].ToString() != "")
                        {
                            sbXmlRequest.Append("<Quantity>" + SecurityElement.Escape(itemInfo[2].ToString()) + "</Quantity>");
                        }
                        // Cost is written only when a fourth field exists and is non-empty.
                        if (itemInfo.Length > 3)
                        {
                            if (itemInfo[3].ToString() != "")
                            {
                                sbXmlRequest.Append("<Cost>" + SecurityElement.Escape(itemInfo[3].ToString()) + "</Cost>");
                            }
                        }
                        sbXmlRequest.Append("</ItemLineAdd>");
                    }
                }

                sbXmlRequest.Append("</VendorCreditAdd>");
                sbXmlRequest.Append("</VendorCreditAddRq>");
                sbXmlRequest.Append("</QBXMLMsgsRq>");
                sbXmlRequest.Append("</QBXML>");
            }
            catch (Exception ex)
            {
                // The caught exception is not kept as InnerException; only its message and the
                // Checkpoint reach the caller.
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + Tagging);
            }
            return sbXmlRequest.ToString();
        }

        /// <summary>
        /// Obtain VendorCredit by "TxnID"
        /// </summary>
        /// <param name="BillData">query parameters</param>
        /// <returns>qbXML request, empty when no TxnID is given</returns>
        public static string GenerateXmlRequest_QueryCredit(NameValueCollection BillData)
        {
            StringBuilder sbXmlRequest = new StringBuilder();
            string Tagging = string.Empty;//error Tagging
            try
            {
                // A missing or blank TxnID skips all appends, so the method returns an empty
                // string.
                string txnId = BillData["TxnID"] != null ? BillData["TxnID"] : string.Empty;
                if (!string.IsNullOrWhiteSpace(txnId))
                {
                    sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    sbXmlRequest.Append("<QBXML>");
                    sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    sbXmlRequest.Append("<VendorCreditQueryRq>");
                    sbXmlRequest.Append("<TxnID>" + SecurityElement.Escape(txnId) + "</TxnID>");
                    // Asks QuickBooks to include item lines with the credit.
                    sbXmlRequest.Append("<IncludeLineItems>true</IncludeLineItems>");
                    sbXmlRequest.Append("</VendorCreditQueryRq>");
                    sbXmlRequest.Append("</QBXMLMsgsRq>");
                    sbXmlRequest.Append("</QBXML>");
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + Tagging);
            }
            return sbXmlRequest.ToString();
        }
        
        //extract
        private static NameValueCollection ExtractQBResponse(string QBResponse, string CompareVal, string Path, string ParentListID)
        {
            XmlDocument docQBXMLFile = new XmlDocument();
            docQBXMLFile.LoadXml(QBResponse);
            // Cleared after LoadXml, so a parse failure leaves the collection as the caller had
            // it.
            dicResult.Clear();
            XmlNodeList nodeList = docQBXMLFile.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//VendorCreditRet");
            if (nodeList.Count > 0)
            {
                if (CompareVal != "")
                {
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        XmlNode node = nodeList[i];
                        // Throws if a node lacks RefNumber. When no node matches, the collection
                        // stays empty and carries no Status.
                        if (node["RefNumber"].InnerXml.ToLower() == CompareVal.ToLower())
                        {
                            dicResult.Add("Status", "Find Bill");
                            dicResult.Add("RefNumber", node["RefNumber"].InnerXml);
                            dicResult.Add("TxnID", node["TxnID"].InnerXml);
                            dicResult.Add("TxnDate", node["TxnDate"].InnerXml);
                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                            break;
                        }
                    }
                }
                else
                {
                    if (Path == "VendorCreditAddRs")
                    {
                        dicResult.Add("Status", "Add Bill");
                        if (nodeList[0].SelectSingleNode("RefNumber") != null)
                        {
                            dicResult.Add("RefNumber", nodeList[0].SelectSingleNode("RefNumber").InnerXml);
                        }
                        else
                        {
                            dicResult.Add("RefNumber", "");
                        }
                        // Unlike RefNumber, TxnID, TxnDate and EditSequence are read without a
                        // null check, so a missing one throws.
                        dicResult.Add("TxnID", nodeList[0].SelectSingleNode("TxnID").InnerXml);
                        dicResult.Add("TxnDate", nodeList[0].SelectSingleNode("TxnDate").InnerXml);
                        dicResult.Add("EditSequence", nodeList[0].SelectSingleNode("EditSequence").InnerXml);
                    }
                    else if (Path == "BillModRs")
                    {
                        dicResult.Add("Status", "Update Bill");
                        if (nodeList[0].SelectSingleNode("RefNumber") != null)
                        {
                            dicResult.Add("RefNumber", nodeList[0].SelectSingleNode("RefNumber").InnerXml);
                        }
                        else
                        {
                            dicResult.Add("RefNumber", "");
                        }
                        dicResult.Add("TxnID", nodeList[0].SelectSingleNode("TxnID").InnerXml);
                        dicResult.Add("EditSequence", nodeList[0].SelectSingleNode("EditSequence").InnerXml);
                    }
                    else if (Path == "VendorCreditQueryRs")
                    {
                        dicResult.Add("Status", Result_QuerySuccess);
                        if (nodeList[0].SelectSingleNode("RefNumber") != null)
                        {
                            dicResult.Add("RefNumber", nodeList[0].SelectSingleNode("RefNumber").InnerXml);
                        }
                        else
                        {
                            dicResult.Add("RefNumber", "");
                        }
                        dicResult.Add("TxnID", nodeList[0].SelectSingleNode("TxnID").InnerXml);
                        dicResult.Add("EditSequence", nodeList[0].SelectSingleNode("EditSequence").InnerXml);
                    }
                    else
                    {
                        // Each node adds its RefNumber, TxnID and EditSequence under the same
                        // keys. With two credits, dicResult["TxnID"] therefore reads both IDs
                        // joined by a comma.
                        dicResult.Add("Status", "Get Bill");
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            XmlNode node = nodeList[i];
                            dicResult.Add("RefNumber", node["RefNumber"].InnerXml);
                            dicResult.Add("TxnID", node["TxnID"].InnerXml);
                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);

                            // Only the first item line's TxnLineID is taken per credit, and a
                            // credit without lines adds none. As a result, TxnLineID values need
                            // not line up one-to-one with TxnID values.
                            XmlNodeList nodeListFirst = node.SelectNodes("ItemLineRet");
                            if (nodeListFirst != null ? nodeListFirst.Count > 0 : false)
                            {
                                XmlNode nodeFirst = nodeListFirst[0];
                                if (nodeFirst != null)
                                {
                                    if (nodeFirst["TxnLineID"] != null)
                                    {
                                        dicResult.Add("TxnLineID", nodeFirst["TxnLineID"].InnerXml);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Written when the response holds no VendorCreditRet, whatever Path or CompareVal
                // was given.
                dicResult.Add("Status", "Error: No Bill Found");
            }
            return dicResult;
        }
    }
}
