/*
 * Builds qbXML requests that add, modify and query bills, sends each through
 * QBDConnection.Process_QBRequest, and turns the reply into a NameValueCollection whose Status key
 * tells the caller what happened. Each public entry point follows the same path: it resets the
 * shared static fields, builds the request from the caller's NameValueCollection, sends it, and
 * checks the reply with HelpClass.CheckQBResponse_Error. Only when that text lacks "Error:" does
 * it parse the BillRet nodes. QBRequest and QBResponse are public and every call overwrites them,
 * so they reflect only the most recent call. Query_QBBill returns the TxnID, EditSequence and
 * TxnLineID that Mod_QBBill requires.
 */
using System;
using System.Xml;
using System.Text;
using System.Security;
using System.Collections.Specialized;
namespace QBDCls.QBClass {

    public static class QBDBill {
        /// <summary>
        /// Each call starts a new instance, so a caller holding an earlier result keeps it.
        /// </summary>
        private static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Holds the last request built, so a caller can inspect it after the call returns; it is
        /// reset to empty when each call starts.
        /// </summary>
        public static string QBRequest = "";
        public static string QBResponse = "";
        /// <summary>
        /// Holds the text from CheckQBResponse_Error; the methods treat any text containing
        /// "Error:" as a failure.
        /// </summary>
        private static string Message = "";

        /// <summary>
        /// Each public method calls this first, so no value from a previous call carries into the
        /// next result.
        /// </summary>
        private static void ClearVariables() {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entity references, so a
        /// Memo of "A&amp;B" is sent as "A&amp;amp;B" and does not break the XML.
        /// </summary>
        private static string XmlEscape(string value) {
            return SecurityElement.Escape(value);
        }

        /// <summary>
        /// Adds one bill. On success the result holds Status "Add Bill" plus RefNumber, TxnID,
        /// TxnDate and EditSequence. When the checker reports an error, the result holds only
        /// Status with the checker's message. On any exception, including a builder exception that
        /// carries its Checkpoint, Status is "Error :" followed by the exception message.
        /// </summary>
        public static NameValueCollection Add_QBBill(NameValueCollection BillData) {
            ClearVariables();
            try {
                dicResult.Clear();
                QBRequest = GenrateXmlRequest_AddBill(BillData);
                // RefNumber here only labels the request for Process_QBRequest; without it the
                // label "Unknown PkId" is passed.
                var refNumber = BillData["RefNumber"] != null ? BillData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Bill", refNumber);
                dicResult.Clear();
                // The path points the checker at the BillAddRs element of the reply.
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillAddRs");
                if (Message.Contains("Error:") == false) {
                    // ExtractQBResponse fills and returns the static collection itself, so after
                    // this assignment dicResult still points at the same object.
                    dicResult = ExtractQBResponse(QBResponse, "", "BillAddRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex) {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Changes an existing bill. On success Status is "Update Bill", with RefNumber, TxnID and
        /// the new EditSequence, which any further modify of the same bill needs as input.
        /// </summary>
        public static NameValueCollection Mod_QBBill(NameValueCollection BillData) {
            ClearVariables();
            try {
                dicResult.Clear();
                // If TxnID, EditSequence or TxnLineID is missing, the builder returns an empty
                // string, and that empty request is still passed to Process_QBRequest.
                QBRequest = GenerateXmlRequest_ModBill(BillData);
                var refNumber = BillData["RefNumber"] != null ? BillData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Bill Modify", refNumber);
                dicResult.Clear();
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillModRs");
                if (Message.Contains("Error:") == false) {
                    dicResult = ExtractQBResponse(QBResponse, "", "BillModRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex) {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Reads one bill by TxnID, including its line items. On success Status is "Get Bill", and
        /// the result carries the values that GenerateXmlRequest_ModBill needs as input.
        /// </summary>
        public static NameValueCollection Query_QBBill(NameValueCollection BillData) {
            ClearVariables();
            try {
                dicResult.Clear();
                QBRequest = GenerateXmlRequest_QueryBill(BillData);
                // Queries pass the fixed label "Query" instead of a reference number.
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Bill", "Query");
                dicResult.Clear();
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillQueryRs");
                if (Message.Contains("Error:") == false) {
                    dicResult = ExtractQBResponse(QBResponse, "", "BillQueryRs", "");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex) {
                dicResult.Add("Status", "Error: " + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Builds a BillAdd request in which every field is optional and is written only when its
        /// key is present. CheckPoint names the field being written, so a failure is rethrown as
        /// "Build XML Request Exception. &lt;message&gt;, Checkpoint: &lt;field&gt;".
        /// </summary>
        public static string GenrateXmlRequest_AddBill(NameValueCollection BillData) {
            StringBuilder QBXML_Request = new StringBuilder();
            string CheckPoint = string.Empty;
            try {
                QBXML_Request.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                QBXML_Request.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                QBXML_Request.Append("<QBXML>");
                QBXML_Request.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                QBXML_Request.Append("<BillAddRq>");
                QBXML_Request.Append("<BillAdd>");
                CheckPoint = "VendorRefID";
                // A non-blank VendorListId takes precedence and is sent as ListID; otherwise
                // VendorRefID is sent as the vendor FullName.
                if (BillData["VendorRefID"] != null || BillData["VendorListId"] != null) {
                    QBXML_Request.Append("<VendorRef>");
                    if (!string.IsNullOrWhiteSpace(BillData["VendorListId"])) {
                        QBXML_Request.Append("<ListID>" + XmlEscape(BillData["VendorListId"].ToString()) + "</ListID>");
                    }
                    else {
                        QBXML_Request.Append("<FullName>" + XmlEscape(BillData["VendorRefID"].ToString()) + "</FullName>");
                    }
                    QBXML_Request.Append("</VendorRef>");
                }
                CheckPoint = "TxnDate";
                if (BillData["TxnDate"] != null) {
                    QBXML_Request.Append("<TxnDate>" + XmlEscape(BillData["TxnDate"].ToString()) + "</TxnDate>");
                }
                // DueDate sets no CheckPoint of its own, so a failure here is reported under
                // TxnDate.
                if (BillData["DueDate"] != null) {
                    QBXML_Request.Append("<DueDate>" + XmlEscape(BillData["DueDate"].ToString()) + "</DueDate>");
                }
                CheckPoint = "RefNumber";
                if (BillData["RefNumber"] != null) {
                    QBXML_Request.Append("<RefNumber>" + XmlEscape(BillData["RefNumber"].ToString()) + "</RefNumber>");
                }
                CheckPoint = "Memo";
                if (BillData["Memo"] != null) {
                    QBXML_Request.Append("<Memo>" + XmlEscape(BillData["Memo"].ToString()) + "</Memo>");
                }
                CheckPoint = "ItemsInfo";
                if (BillData["ItemsInfo"] != null) {
                    // ItemsInfo packs lines as ListID=Desc=Quantity[=Cost], separated by '^'. For
                    // "L1=Bolt=2=3.50^L2==1" this writes two ItemLineAdd elements: the first with
                    // ItemRef, Desc, Quantity and Cost, the second with only ItemRef and Quantity.
                    var strArray = BillData["ItemsInfo"].ToString().Split('^');
                    foreach (var item in strArray) {
                        // Indexes 1 and 2 are read unconditionally, so a segment needs at least
                        // three '='-separated fields. A shorter segment raises
                        // IndexOutOfRangeException, which is rethrown with Checkpoint ItemsInfo.
                        // An empty field omits its element.
                        var strItem = item.Split('=');
                        QBXML_Request.Append("<ItemLineAdd>");
                        if (strItem[0].ToString() != "") {
                            QBXML_Request.Append("<ItemRef>");
                            QBXML_Request.Append("<ListID>" + XmlEscape(strItem[0].ToString()) + "</ListID>");
                            QBXML_Request.Append("</ItemRef>");
                        }
                        if (strItem[1].ToString() != "") {
                            QBXML_Request.Append("<Desc>" + XmlEscape(strItem[1].ToString()) + "</Desc>");
                        }
                        if (strItem[2].ToString() != "") {
                            QBXML_Request.Append("<Quantity>" + XmlEscape(strItem[2].ToString()) + "</Quantity>");
                        }
                        // Cost is the only field that may be left off entirely, as an optional
                        // fourth.
                        if (strItem.Length > 3) {
                            if (strItem[3].ToString() != "") {
                                QBXML_Request.Append("<Cost>" + XmlEscape(strItem[3].ToString()) + "</Cost>");
                            }
                        }
                        QBXML_Request.Append("</ItemLineAdd>");
                    }
                }
                QBXML_Request.Append("</BillAdd>");
                QBXML_Request.Append("</BillAddRq>");
                QBXML_Request.Append("</QBXMLMsgsRq>");
                QBXML_Request.Append("</QBXML>");
            }
            catch (Exception ex) {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + CheckPoint);
            }
            return QBXML_Request.ToString();
        }

        /// <summary>
        /// Builds a BillMod request that changes RefNumber, Memo and the Amount of one line. TxnID,
        /// EditSequence and TxnLineID must all be non-blank; otherwise nothing is appended and an
        /// empty string is returned. Query_QBBill supplies all three.
        /// </summary>
        public static string GenerateXmlRequest_ModBill(NameValueCollection BillData) {
            StringBuilder QBXML_Request = new StringBuilder();
            string CheckPoint = string.Empty;
            try {
                string TxnID = BillData["TxnID"] != null ? BillData["TxnID"] : string.Empty;
                string EditSequence = BillData["EditSequence"] != null ? BillData["EditSequence"] : string.Empty;
                string TxnLineID = BillData["TxnLineID"] != null ? BillData["TxnLineID"] : string.Empty;
                string Cost = BillData["TotalCost"] != null ? BillData["TotalCost"] : string.Empty;
                if (string.IsNullOrWhiteSpace(TxnID) == false && string.IsNullOrWhiteSpace(EditSequence) == false && string.IsNullOrWhiteSpace(TxnLineID) == false) {
                    QBXML_Request.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    QBXML_Request.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    QBXML_Request.Append("<QBXML>");
                    QBXML_Request.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    QBXML_Request.Append("<BillModRq>");
                    QBXML_Request.Append("<BillMod>");
                    QBXML_Request.Append("<TxnID>" + XmlEscape(TxnID) + "</TxnID>");
                    QBXML_Request.Append("<EditSequence>" + XmlEscape(EditSequence) + "</EditSequence>");
                    CheckPoint = "RefNumber";
                    if (BillData["RefNumber"] != null) {
                        QBXML_Request.Append("<RefNumber>" + XmlEscape(BillData["RefNumber"].ToString()) + "</RefNumber>");
                    }
                    CheckPoint = "Memo";
                    if (BillData["Memo"] != null) {
                        QBXML_Request.Append("<Memo>" + XmlEscape(BillData["Memo"].ToString()) + "</Memo>");
                    }
                    // Only one line, identified by TxnLineID, is changed. TotalCost is the line's
                    // Amount, and a missing TotalCost sends it as an empty element.
                    QBXML_Request.Append("<ItemLineMod>");
                    QBXML_Request.Append("<TxnLineID>" + XmlEscape(TxnLineID) + "</TxnLineID>");
                    QBXML_Request.Append("<Amount>" + XmlEscape(Cost) + "</Amount>");
                    QBXML_Request.Append("</ItemLineMod>");
                    QBXML_Request.Append("</BillMod>");
                    QBXML_Request.Append("</BillModRq>");
                    QBXML_Request.Append("</QBXMLMsgsRq>");
                    QBXML_Request.Append("</QBXML>");
                }
            }
            catch (Exception ex) {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + CheckPoint);
            }
            return QBXML_Request.ToString();
        }

        /// <summary>
        /// Builds a BillQueryRq for a single TxnID; a blank or missing TxnID yields an empty
        /// string.
        /// </summary>
        public static string GenerateXmlRequest_QueryBill(NameValueCollection BillData) {
            StringBuilder QBXML_Request = new StringBuilder();
            string CheckPoint = string.Empty;
            try {
                string TxnID = BillData["TxnID"] != null ? BillData["TxnID"] : string.Empty;
                if (string.IsNullOrWhiteSpace(TxnID) == false) {
                    QBXML_Request.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    QBXML_Request.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    QBXML_Request.Append("<QBXML>");
                    QBXML_Request.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    QBXML_Request.Append("<BillQueryRq>");
                    QBXML_Request.Append("<TxnID>" + XmlEscape(TxnID) + "</TxnID>");
                    // IncludeLineItems makes the reply carry ItemLineRet children, from which
                    // ExtractQBResponse takes the TxnLineID.
                    QBXML_Request.Append("<IncludeLineItems>true</IncludeLineItems>");
                    QBXML_Request.Append("</BillQueryRq>");
                    QBXML_Request.Append("</QBXMLMsgsRq>");
                    QBXML_Request.Append("</QBXML>");
                }
            }
            catch (Exception ex) {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + CheckPoint);
            }
            return QBXML_Request.ToString();
        }

        /// <summary>
        /// Parses the reply, clears the shared dicResult and fills it according to Path. LoadXml
        /// throws on malformed text, and the calling method catches that and reports it as Status.
        /// When no BillRet node is found, Status is "Error: No Bill Found".
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string CompareVal, string Path, string ParentListID) {
            var QBReturn = new XmlDocument();
            QBReturn.LoadXml(QBResponse);
            dicResult.Clear();
            // The '//' steps match BillRet at any depth under the named response element.
            XmlNodeList qbResonse_list = QBReturn.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//BillRet");
            if (qbResonse_list.Count > 0) {
                if (CompareVal != "") {
                    for (int i = 0; i < qbResonse_list.Count; i++) {
                        XmlNode node = qbResonse_list[i];
                        if (node["RefNumber"].InnerXml.ToLower() == CompareVal.ToLower()) {
                            dicResult.Add("Status", "Find Bill");
                            dicResult.Add("RefNumber", node["RefNumber"].InnerXml);
                            dicResult.Add("TxnID", node["TxnID"].InnerXml);
                            dicResult.Add("TxnDate", node["TxnDate"].InnerXml);
                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                            dicResult.Add("CustomerRef", node["CustomerRef"]["ListID"].InnerXml);
                            break;
                        }
                    }
                }
                else {
                    // For add and modify, only the first BillRet is read.
                    if (Path == "BillAddRs") {
                        dicResult.Add("Status", "Add Bill");
                        // A missing RefNumber is stored as an empty string rather than skipped, so
                        // the key is always present in this branch.
                        if (qbResonse_list[0].SelectSingleNode("RefNumber") != null) {
                            dicResult.Add("RefNumber", qbResonse_list[0].SelectSingleNode("RefNumber").InnerXml);
                        }
                        else {
                            dicResult.Add("RefNumber", "");
                        }
                        // TxnID, TxnDate and EditSequence are read without null checks; a reply
                        // lacking one throws NullReferenceException, which the caller reports as
                        // Status.
                        dicResult.Add("TxnID", qbResonse_list[0].SelectSingleNode("TxnID").InnerXml);
                        dicResult.Add("TxnDate", qbResonse_list[0].SelectSingleNode("TxnDate").InnerXml);
                        dicResult.Add("EditSequence", qbResonse_list[0].SelectSingleNode("EditSequence").InnerXml);
                    }
                    else if (Path == "BillModRs") {
                        dicResult.Add("Status", "Update Bill");
                        if (qbResonse_list[0].SelectSingleNode("RefNumber") != null) {
                            dicResult.Add("RefNumber", qbResonse_list[0].SelectSingleNode("RefNumber").InnerXml);
                        }
                        else {
                            dicResult.Add("RefNumber", "");
                        }
                        dicResult.Add("TxnID", qbResonse_list[0].SelectSingleNode("TxnID").InnerXml);
                        dicResult.Add("EditSequence", qbResonse_list[0].SelectSingleNode("EditSequence").InnerXml);
                    }
                    else {
                        dicResult.Add("Status", "Get Bill");
                        // NameValueCollection.Add appends to an existing key, so when bills A and
                        // B come back, dicResult["TxnID"] reads as "A,B", with the values joined
                        // by commas.
                        for (int i = 0; i < qbResonse_list.Count; i++) {
                            XmlNode node = qbResonse_list[i];
                            dicResult.Add("RefNumber", node["RefNumber"] == null ? "" : node["RefNumber"].InnerXml);
                            dicResult.Add("TxnID", node["TxnID"].InnerXml);
                            dicResult.Add("EditSequence", node["EditSequence"].InnerXml);
                            var o_ItemLineRet = node.SelectNodes("ItemLineRet");
                            if (o_ItemLineRet != null && o_ItemLineRet.Count > 0) {
                                // Only the first line's TxnLineID is kept; when passed back to
                                // Mod_QBBill, it selects that line for the Amount change.
                                var ItemLineRet = o_ItemLineRet[0];
                                if (ItemLineRet != null) {
                                    if (ItemLineRet["TxnLineID"] != null) {
                                        dicResult.Add("TxnLineID", ItemLineRet["TxnLineID"].InnerXml);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else {
                dicResult.Add("Status", "Error: No Bill Found");
            }
            return dicResult;
        }
    }
}
