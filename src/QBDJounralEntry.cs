/*
 * Builds qbXML requests that add, modify and query journal entries, sends each one through
 * QBDConnection.Process_QBRequest, and turns the reply into a NameValueCollection of status text
 * and identifiers. Each public method resets the shared static state and builds its request from
 * the caller's NameValueCollection. It then sends the request and checks the reply with
 * HelpClass.CheckQBResponse_Error. Only when that check returns no "Error:" text does
 * ExtractQBResponse parse the reply. Journal lines arrive as one string of '^'-separated lines
 * whose fields are separated by '='. The result, the last request and the last response live in
 * static fields, so they describe only the most recent call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Linq;
using System.Security;
using System.Text;

namespace QBDCls
{
    /// <summary>
    /// Static, so every caller shares one set of fields. Two calls running at the same time write
    /// into the same request, response and result fields.
    /// </summary>
    public static class QBDJounralEntry
    {
        /// <summary>
        /// One field is shared by every call. Each public method starts a new collection in it
        /// before building a request and returns it, so a caller that keeps the result keeps it.
        /// </summary>
        private static NameValueCollection dicResult = new NameValueCollection();
        /// <summary>
        /// Runs first in each public method. BuildXmlLog is not reset here; only the modify builder
        /// resets it.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// Escapes the five XML special characters so caller text can sit inside an element. For
        /// example, "R&amp;D &lt;2&gt;" becomes "R&amp;amp;D &amp;lt;2&amp;gt;". Null becomes an
        /// empty string, so a missing collection key yields an empty element instead of an
        /// exception.
        /// </summary>
        private static string XmlText(string value)
        {
            return value == null ? string.Empty : SecurityElement.Escape(value);
        }

        #region QB JournalEntry Methods

        /// <summary>
        /// Hold the last request sent and the last reply received. They are public so a caller can
        /// inspect them after a call, and they are emptied at the start of each call.
        /// </summary>
        public static string QBRequest = "";
        public static string QBResponse = "";
        /// <summary>
        /// Trace text written only by the modify builder. That builder resets it to a heading each
        /// time it runs, then adds the line count and the TxnLineID count.
        /// </summary>
        public static string BuildXmlLog = string.Empty;
        /// <summary>
        /// Holds the result of the reply check. Any value containing "Error:" takes the error
        /// branch and is returned as the Status.
        /// </summary>
        private static string Message = "";
        /// <summary>
        /// Status written for a successful query. It is public and not readonly, so callers receive
        /// whatever value it holds when the reply is parsed.
        /// </summary>
        public static string Success_Find = "Get Journal";

        /// <summary>
        /// Adds one journal entry. DocNumber is sent as RefNumber and also labels the call for
        /// Process_QBRequest. On success the result holds Status "Add Journal", RefNumber, TxnID
        /// and EditSequence; otherwise it holds a Status carrying the error text.
        /// </summary>
        public static NameValueCollection Add_QBJournalEntry(NameValueCollection JournalEntryData)
        {
            ClearVariables();
            try
            {
                dicResult.Clear();
                QBRequest = GenerateXmlRequest_AddJournalEntry(JournalEntryData);

                // Label passed with the request. A missing DocNumber becomes "Unknown PkId"
                // instead of failing.
                string PkId = JournalEntryData["DocNumber"] != null ? JournalEntryData["DocNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Journal Add", PkId);

                dicResult.Clear();

                // Checks the JournalEntryAddRs part of the reply before parsing. Only a message
                // without "Error:" goes on to ExtractQBResponse.
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//JournalEntryAddRs");
                if (!Message.Contains("Error:"))
                {
                    // ExtractQBResponse fills and returns the same shared collection, so this
                    // assignment keeps the object that was just cleared.
                    dicResult = ExtractQBResponse(QBResponse, "JournalEntryAddRs");
                }
                else
                    dicResult.Add("Status", Message);

            }
            catch (Exception ex)
            {
                // Any exception, including an index error from a short ItemsInfo line, is
                // reported as a Status value instead of being thrown. The prefix here is "Error :"
                // with a space, which differs from the "Error:" tested above.
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Changes lines of an existing entry. JournalEntryData must carry TxnID and EditSequence,
        /// and txnLineIdList supplies the TxnLineID for each journal line by position. The request
        /// is written to the error log before it is sent. A build failure comes back as a Status
        /// beginning "Error :" that includes the builder's checkpoint.
        /// </summary>
        public static NameValueCollection Modify_QBJournalEntry(NameValueCollection JournalEntryData, List<string> txnLineIdList)
        {
            ClearVariables();
            try
            {
                dicResult.Clear();
                QBRequest = GenerateXmlRequest_ModifyJournalEntry(JournalEntryData, txnLineIdList);

                // The label reads key "TxnId" while the builder reads "TxnID". Whether both find
                // the same value depends on how the caller created the collection; a default
                // NameValueCollection ignores key case.
                string PkId = JournalEntryData["TxnId"] != null ? JournalEntryData["TxnId"].ToString() : "Unknown PkId";
                HelpClass.WriteErrorLogs("Update Journal Request: " + QBRequest);
                
                // Unlike the query path, nothing here checks for an empty request. An empty string
                // from the builder, produced when TxnID or EditSequence is blank, is still passed
                // to Process_QBRequest.
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Journal Modify", PkId);

                dicResult.Clear();

                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//JournalEntryModRs");
                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse(QBResponse, "JournalEntryModRs");
                }
                else
                    dicResult.Add("Status", Message);

            }
            catch (Exception ex)
            {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Looks up entries by TxnID or RefNumber, optionally within a date range, and returns
        /// every match with its TxnLineIDs. When neither TxnID nor RefNumber is given, the builder
        /// returns an empty string and nothing is sent. The returned collection is then empty, with
        /// no Status key.
        /// </summary>
        public static NameValueCollection Query_QBJournalEntry(NameValueCollection JournalEntryData)
        {
            ClearVariables();
            try
            {
                dicResult.Clear();
                QBRequest = GenerateXmlRequest_QueryJournalEntry(JournalEntryData);

                string PkId = JournalEntryData["TxnId"] != null ? JournalEntryData["TxnId"].ToString() : "Unknown PkId";
                if (!string.IsNullOrWhiteSpace(QBRequest))
                {
                    QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Journal Query", PkId);
                    dicResult.Clear();

                    Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//JournalEntryQueryRs");
                    if (!Message.Contains("Error:"))
                    {
                        dicResult = ExtractQBResponse(QBResponse, "JournalEntryQueryRs");
                    }
                    else
                        dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }


        #endregion QB JournalEntry Methods


        #region Generate Request XML Methods

        /// <summary>
        /// Writes a JournalEntryAdd request. Each '^'-separated line of ItemsInfo is split on '='.
        /// Field 0 is the line type, 1 the account full name, 3 the amount, 4 a sales tax ListID
        /// and 5 an entity ListID. For example, "Debit=Cash=x=250.00==C1" gives a debit line for
        /// Cash of 250.00 with EntityRef C1 and no ItemSalesTaxRef, because field 4 is blank.
        /// </summary>
        private static string GenerateXmlRequest_AddJournalEntry(NameValueCollection JournalEntryData)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sb.Append("<QBXML>");
            sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            sb.Append("<JournalEntryAddRq requestID = \"0\">");
            sb.Append("<JournalEntryAdd>");
            // TxnDate and RefNumber are optional. A missing key leaves the element out instead of
            // sending it empty.
            if (JournalEntryData["TxnDate"] != null)
                sb.Append("<TxnDate>" + XmlText(JournalEntryData["TxnDate"].ToString()) + "</TxnDate>");
            if (JournalEntryData["DocNumber"] != null)
                sb.Append("<RefNumber>" + XmlText(JournalEntryData["DocNumber"].ToString()) + "</RefNumber>");

            if (JournalEntryData["ItemsInfo"] != null)
            {
                // An empty ItemsInfo splits into one empty line. Its type matches neither branch,
                // so no journal lines are written.
                string[] array = JournalEntryData["ItemsInfo"].ToString().Split('^');
                foreach (string item in array)
                {
                    string[] innerArray = item.Split('=');
                    // Type matching is exact and case-sensitive. "credit" or " Credit" matches
                    // neither branch, and that line is dropped without any error.
                    if (innerArray[0].ToString().Equals("Credit"))
                    {
                        sb.Append("<JournalCreditLine>");
                        sb.Append("<AccountRef>");
                        sb.Append("<FullName>" + XmlText(innerArray[1].ToString()) + "</FullName>");
                        sb.Append("</AccountRef>");
                        // Amount is copied as text with no numeric check, so it goes out in
                        // whatever format the caller supplied.
                        sb.Append("<Amount>" + XmlText(innerArray[3].ToString()) + "</Amount>");
                        // The same entry-level Memo is repeated on every line; a missing Memo is
                        // sent empty.
                        sb.Append("<Memo>" + XmlText(JournalEntryData["Memo"]) + "</Memo>");
                        // Fields 4 and 5 are optional, so a four-field line such as
                        // "Credit=Sales=x=100.00" gets no tax or entity reference. EntityRef, from
                        // field 5, is written before ItemSalesTaxRef, from field 4, which is the
                        // reverse of their field order.
                        if (innerArray.Length > 5)
                        {
                            if (!string.IsNullOrWhiteSpace(innerArray[5]))
                            {
                                sb.Append("<EntityRef>");
                                sb.Append("<ListID>" + XmlText(innerArray[5]) + "</ListID>");
                                sb.Append("</EntityRef>");
                            }
                        }

                        if (innerArray.Length > 4)
                        {
                            if (!string.IsNullOrWhiteSpace(innerArray[4]))
                            {
                                sb.Append("<ItemSalesTaxRef>");
                                sb.Append("<ListID>" + XmlText(innerArray[4]) + "</ListID>");
                                sb.Append("</ItemSalesTaxRef>");
                            }
                        }
                        sb.Append("</JournalCreditLine>");
                    }
                    else if (innerArray[0].ToString().Equals("Debit"))
                    {
                        // Same layout and optional fields as the credit branch, written as a
                        // JournalDebitLine.
                        sb.Append("<JournalDebitLine>");
                        sb.Append("<AccountRef>");
                        sb.Append("<FullName>" + XmlText(innerArray[1].ToString()) + "</FullName>");
                        sb.Append("</AccountRef>");
                        sb.Append("<Amount>" + XmlText(innerArray[3].ToString()) + "</Amount>");
                        sb.Append("<Memo>" + XmlText(JournalEntryData["Memo"]) + "</Memo>");

                        if (innerArray.Length > 5)
                        {
                            if (!string.IsNullOrWhiteSpace(innerArray[5]))
                            {
                                sb.Append("<EntityRef>");
                                sb.Append("<ListID>" + XmlText(innerArray[5]) + "</ListID>");
                                sb.Append("</EntityRef>");
                            }
                        }

                        if (innerArray.Length > 4)
                        {
                            if (!string.IsNullOrWhiteSpace(innerArray[4]))
                            {
                                sb.Append("<ItemSalesTaxRef>");
                                sb.Append("<ListID>" + XmlText(innerArray[4]) + "</ListID>");
                                sb.Append("</ItemSalesTaxRef>");
                            }
                        }
                        sb.Append("</JournalDebitLine>");
                    }
                }
            }

            sb.Append("</JournalEntryAdd>");
            sb.Append("</JournalEntryAddRq>");
            sb.Append("</QBXMLMsgsRq>");
            sb.Append("</QBXML>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes a JournalEntryMod request. Its JournalLineMod entries come from the
        /// JournalLineMod key, in the same '^' and '=' layout as ItemsInfo. It returns an empty
        /// string when TxnID or EditSequence is blank. Any failure is rethrown as one exception
        /// whose message ends with the last checkpoint reached.
        /// </summary>
        private static string GenerateXmlRequest_ModifyJournalEntry(NameValueCollection JournalEntryData, List<string> txnLineIdList)
        {
            StringBuilder sb = new StringBuilder();
            // Names the last step that completed, so the rethrown message shows where building
            // stopped.
            string checkpoint = string.Empty;
            BuildXmlLog = "Building Modify JournalEntry XML";
            try
            {
                string TxnID = JournalEntryData["TxnID"] != null ? JournalEntryData["TxnID"] : string.Empty;
                string EditSequence = JournalEntryData["EditSequence"] != null ? JournalEntryData["EditSequence"] : string.Empty;
                string Memo = JournalEntryData["Memo"] != null ? JournalEntryData["Memo"] : string.Empty;

                if (!string.IsNullOrWhiteSpace(TxnID) && !string.IsNullOrWhiteSpace(EditSequence))
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    sb.Append("<QBXML>");
                    sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    sb.Append("<JournalEntryModRq requestID = \"0\">");
                    sb.Append("<JournalEntryMod>");
                    sb.Append("<TxnID>" + XmlText(TxnID) + "</TxnID>");
                    sb.Append("<EditSequence>" + XmlText(EditSequence) + "</EditSequence>");
                    if (JournalEntryData["JournalLineMod"] != null)
                    {
                        checkpoint = "JournalLineMod not null";
                        string[] array = JournalEntryData["JournalLineMod"].ToString().Split('^');
                        checkpoint = string.Format("JournalLineMod split 1. Count {0}", array.Length);
                        string[] array2 = array;

                        BuildXmlLog += string.Format("{0}array2 Length: {1}", Environment.NewLine, array2.Length);
                        // A null txnLineIdList throws here. It is reported with the checkpoint
                        // "JournalLineMod split 1. Count n", where n is the line count.
                        BuildXmlLog += string.Format("{0}txnLineIdList Count: {1}", Environment.NewLine, txnLineIdList.Count);

                        for (int iLine = 0; iLine < array2.Length; iLine++)
                        {
                            checkpoint = string.Format("JournalLineMod line {0}", iLine);
                            string item = array2[iLine];
                            // Lines pair with TxnLineIDs by position. With three lines and two
                            // IDs, the third line has no ID and is left out. A line whose ID is
                            // blank is also left out.
                            string TxnLineID = txnLineIdList.Count > iLine ? txnLineIdList[iLine] : string.Empty;
                            if (!string.IsNullOrWhiteSpace(TxnLineID))
                            {
                                checkpoint = "TxnLineId not null";
                                // A short line throws on the reads that follow. For "Debit=Cash"
                                // the split gives two fields, so innerArray[3] fails and the
                                // checkpoint reads "AccountName not null".
                                string[] innerArray = item.Split('=');
                                checkpoint = "JournalLineMod line not null";
                                string FullName = innerArray[1].ToString();
                                checkpoint = "AccountName not null";
                                string Amount = innerArray[3].ToString();
                                checkpoint = "Amount not null";
                                string Type = innerArray[0].ToString();
                                checkpoint = "LineType not null";
                                sb.Append("<JournalLineMod>");
                                sb.Append("<TxnLineID>" + XmlText(TxnLineID) + "</TxnLineID>");
                                // The type text is sent as JournalLineType exactly as given.
                                // Unlike the add builder, any value is passed through, not only
                                // Credit or Debit.
                                sb.Append("<JournalLineType>" + XmlText(Type) + "</JournalLineType>");
                                sb.Append("<AccountRef>");
                                sb.Append("<FullName>" + XmlText(FullName) + "</FullName>");
                                sb.Append("</AccountRef>");
                                sb.Append("<Amount>" + XmlText(Amount) + "</Amount>");
                                // Memo is left out when blank, whereas the add builder always
                                // writes a Memo element.
                                if (!string.IsNullOrWhiteSpace(Memo))
                                {
                                    sb.Append("<Memo>" + XmlText(Memo) + "</Memo>");
                                }
                                sb.Append("</JournalLineMod>");
                            }
                        }
                    }

                    checkpoint = "Adding Final XML Tags";
                    sb.Append("</JournalEntryMod>");
                    sb.Append("</JournalEntryModRq>");
                    sb.Append("</QBXMLMsgsRq>");
                    sb.Append("</QBXML>");
                }
            }
            catch (Exception ex)
            {
                // The new exception carries only the original message text plus the checkpoint.
                // Modify_QBJournalEntry's catch turns it into the Status.
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + checkpoint);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes a JournalEntryQueryRq filtered by TxnID, RefNumber or both, with line items
        /// included. It returns an empty string when both are blank, which makes
        /// Query_QBJournalEntry skip the call.
        /// </summary>
        private static string GenerateXmlRequest_QueryJournalEntry(NameValueCollection JournalQueryData)
        {
            StringBuilder sb = new StringBuilder();
            string checkpoint = string.Empty;
            try
            {
                string TxnID = JournalQueryData["TxnID"] != null ? JournalQueryData["TxnID"] : string.Empty;
                string RefNumber = JournalQueryData["RefNumber"] != null ? JournalQueryData["RefNumber"] : string.Empty;
                string FromTxnDate = JournalQueryData["FromTxnDate"] != null ? JournalQueryData["FromTxnDate"] : string.Empty;
                string ToTxnDate = JournalQueryData["ToTxnDate"] != null ? JournalQueryData["ToTxnDate"] : string.Empty;
                if (!string.IsNullOrWhiteSpace(TxnID) || !string.IsNullOrWhiteSpace(RefNumber))
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    sb.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    sb.Append("<QBXML>");
                    sb.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    sb.Append("<JournalEntryQueryRq  requestID = \"0\">");

                    if (!string.IsNullOrWhiteSpace(TxnID))
                    {
                        sb.Append("<TxnID>" + XmlText(TxnID) + "</TxnID>");
                    }
                    if (!string.IsNullOrWhiteSpace(RefNumber))
                    {
                        sb.Append("<RefNumber>" + XmlText(RefNumber) + "</RefNumber>");
                    }
                    // The date filter needs both ends. A FromTxnDate given alone, for example, is
                    // ignored rather than sent as an open range.
                    if (!string.IsNullOrWhiteSpace(FromTxnDate) && !string.IsNullOrWhiteSpace(ToTxnDate))
                    {
                        sb.Append("<TxnDateRangeFilter>");
                        sb.Append("<FromTxnDate>" + XmlText(FromTxnDate) + "</FromTxnDate>");
                        sb.Append("<ToTxnDate>" + XmlText(ToTxnDate) + "</ToTxnDate>");
                        sb.Append("</TxnDateRangeFilter>");
                    }
                    // Asks for line items so the reply carries the JournalDebitLine and
                    // JournalCreditLine nodes whose TxnLineIDs ExtractQBResponse collects.
                    sb.Append("<IncludeLineItems>true</IncludeLineItems>");
                    sb.Append("</JournalEntryQueryRq>");
                    sb.Append("</QBXMLMsgsRq>");
                    sb.Append("</QBXML>");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + checkpoint);
            }
            return sb.ToString();
        }

        #endregion Generate Request XML Methods


        #region Xml Extracting Methods

        /// <summary>
        /// Parses a reply that has already passed the error check, adds values to the shared
        /// dicResult and returns it. Path picks the layout: add and modify read only the first
        /// JournalEntryRet, while any other Path reads every entry. Malformed XML, or a missing
        /// TxnID or EditSequence, throws, and the calling method's catch turns that into an error
        /// Status.
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string Path)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(QBResponse);

            // Each '//' step matches at any depth below the named node, so JournalEntryRet is
            // found whether or not it is a direct child.
            XmlNodeList xmlNode = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//JournalEntryRet");
            if (xmlNode.Count > 0)
            {
                if (Path == "JournalEntryAddRs")
                {
                    // Add and modify replies read only the first entry. A missing RefNumber, for
                    // example an entry saved without one, is returned as "".
                    dicResult.Add("Status", "Add Journal");
                    dicResult.Add("RefNumber", xmlNode[0].SelectSingleNode("RefNumber") == null ? "" : xmlNode[0].SelectSingleNode("RefNumber").InnerXml);
                    dicResult.Add("TxnID", xmlNode[0].SelectSingleNode("TxnID").InnerXml);
                    dicResult.Add("EditSequence", xmlNode[0].SelectSingleNode("EditSequence").InnerXml);
                }
                else if (Path == "JournalEntryModRs")
                {
                    // Same fields as the add reply, under a different Status.
                    dicResult.Add("Status", "Update Journal");
                    dicResult.Add("RefNumber", xmlNode[0].SelectSingleNode("RefNumber") == null ? "" : xmlNode[0].SelectSingleNode("RefNumber").InnerXml);
                    dicResult.Add("TxnID", xmlNode[0].SelectSingleNode("TxnID").InnerXml);
                    dicResult.Add("EditSequence", xmlNode[0].SelectSingleNode("EditSequence").InnerXml);
                }
                else
                {
                    // Keys repeat when several entries come back. NameValueCollection.Add keeps
                    // every value under one key and the indexer joins them with commas, so two
                    // entries give TxnID "T1,T2".
                    dicResult.Add("Status", Success_Find);
                    for (int i = 0; i < xmlNode.Count; i++)
                    {
                        XmlNode item = xmlNode[i];


                        dicResult.Add("RefNumber", item["RefNumber"] == null ? "" : item["RefNumber"].InnerXml);
                        // TxnID and EditSequence are required here. If an entry lacks one, the
                        // values already added stay, and the caller's catch appends its error, so
                        // Status reads "Get Journal,Error :..." through the indexer.
                        dicResult.Add("TxnID", item["TxnID"].InnerXml);
                        dicResult.Add("EditSequence", item["EditSequence"].InnerXml);

                        // Collects one entry's line IDs joined by commas, debit lines first and
                        // then credit lines. An entry with debit lines D1 and D2 and credit line
                        // C1 gives "D1,D2,C1".
                        string TxnLineID = string.Empty;
                        var debitTxLines = item.SelectNodes("JournalDebitLine");
                        if (debitTxLines != null && debitTxLines.Count > 0)
                        {
                            foreach (XmlNode debitTxLine in debitTxLines)
                            {
                                if (debitTxLine != null)
                                {
                                    if (debitTxLine["TxnLineID"] != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(TxnLineID))
                                        {
                                            TxnLineID += ",";
                                        }
                                        TxnLineID += debitTxLine["TxnLineID"].InnerXml;
                                    }
                                }
                            }
                        }

                        var creditTxLines = item.SelectNodes("JournalCreditLine");
                        if (creditTxLines != null && creditTxLines.Count > 0)
                        {
                            foreach (XmlNode creditTxLine in creditTxLines)
                            {
                                if (creditTxLine != null)
                                {
                                    if (creditTxLine["TxnLineID"] != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(TxnLineID))
                                        {
                                            TxnLineID += ",";
                                        }
                                        TxnLineID += creditTxLine["TxnLineID"].InnerXml;
                                    }
                                }
                            }
                        }

                        // An entry with no line IDs adds no TxnLineID value. With several entries,
                        // the TxnLineID values may therefore not line up one-to-one with the TxnID
                        // values.
                        if (!string.IsNullOrWhiteSpace(TxnLineID))
                        {
                            dicResult.Add("TxnLineID", TxnLineID);
                        }
                    }
                }
            }
            else
            {
                // A reply with no JournalEntryRet, such as a query with no match, gives an error
                // Status instead of an empty result.
                dicResult.Add("Status", "Error: No Jounral Found");
            }
            return dicResult;
        }
        #endregion Xml Extracting Methods

    }
}
