/*
 * Records a check payment against an existing bill and queries check payments, following the same
 * request, send, error-check and parse sequence as the bill calls. Run_Add and Run_Query each
 * reset the shared fields, build a qbXML request and pass it to QBDConnection.Process_QBRequest.
 * When HelpClass.CheckQBResponse_Error reports no "Error:", they hand the reply to
 * ExtraceQBResponse_Query. The parsed payments become rows in HelpClass.dtBillPay, while the
 * returned QbMethodResult carries only a Status entry, the last Checkpoint and any exception, so
 * payment data has to be read from that table after the call.
 */
using System;
using System.Xml;
using System.Text;
using System.Security;
using QBDCls.Models;
using System.Collections.Specialized;
using System.Linq;

namespace QBDCls.QBClass {
    public static class QBDBillPaymentCheck {       
        private static NameValueCollection dicResult = new NameValueCollection();
        public static string QBRequest = "";
        public static string QBResponse = "";
        private static string Message = "";

        /// <summary>
        /// This reset leaves dicResult alone; each Run_ method assigns a fresh collection itself
        /// right after calling it.
        /// </summary>
        private static void ClearVariables() {
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        private static string XmlEscape(string value) {
            return SecurityElement.Escape(value);
        }

        /// <summary>
        /// Pays a bill by check, and the request needs the bill's TxnID. On success Status is "Add
        /// BillPayment" and the new payment is added as a row to HelpClass.dtBillPay. Any
        /// exception, including one rethrown by the builder or the parser, is stored in
        /// Result.Exception and reported as Status "Error :" plus its message.
        /// </summary>
        public static QbMethodResult Run_Add(NameValueCollection retData) {
            QbMethodResult Result = new QbMethodResult();
            ClearVariables();
            dicResult = new NameValueCollection();
            try {
                QBRequest = GenerateXmlRequest_Add(retData);
                var refNumber = retData["RefNumber"] != null ? retData["RefNumber"].ToString() : "Unknown PkId";
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "BillPayment Add", refNumber);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillPaymentCheckAddRs");
                if (Message.Contains("Error:") == false) {
                    var res = ExtraceQBResponse_Query(QBResponse, "BillPaymentCheckAddRs");
                    // The parser's own collection replaces the one created above, so only its
                    // Status entry is returned; Checkpoint records how far parsing got.
                    dicResult = res?.dicResult;                    
                    Result.Checkpoint = res.Checkpoint;
                    Result.Exception = res.Exception;
                }
                else
                    dicResult.Add("Status", Message);

            }
            catch (Exception ex) {
                Result.Exception = ex;
                dicResult.Add("Status", "Error :" + ex.Message);
            }            
            Result.dicResult = dicResult;
            return Result;
        }

        /// <summary>
        /// Lists up to 500 check payments, optionally limited by modification date. On success
        /// Status is "Find BillPayment", and each payment becomes one table row.
        /// </summary>
        public static QbMethodResult Run_Query(NameValueCollection retData) {
            QbMethodResult Result = new QbMethodResult();
            ClearVariables();
            dicResult = new NameValueCollection();
            try {
                QBRequest = GenerateXmlRequest_Query(retData);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "BillPayment", "Query");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//BillPaymentCheckQueryRs");
                if (Message.Contains("Error:") == false) {
                    var res = ExtraceQBResponse_Query(QBResponse, "BillPaymentCheckQueryRs");
                    dicResult = res?.dicResult;                    
                    Result.Checkpoint = res.Checkpoint;
                    Result.Exception = res.Exception;
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex) {
                Result.Exception = ex;
                dicResult.Add("Status", "Error :" + ex.Message);
            }            
            Result.dicResult = dicResult;
            return Result;
        }

        /// <summary>
        /// Builds a BillPaymentCheckAdd that applies a payment to one bill. Without a TxnID key,
        /// nothing is appended and an empty string is returned. Each reference block is written
        /// only when one of its keys is present.
        /// </summary>
        static string GenerateXmlRequest_Add(NameValueCollection BillData) {
            StringBuilder QBXML_Request = new StringBuilder();
            string CheckPoint = string.Empty;
            try {
                if (BillData["TxnID"] != null) {
                    QBXML_Request.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    QBXML_Request.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                    QBXML_Request.Append("<QBXML>");
                    QBXML_Request.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                    QBXML_Request.Append("<BillPaymentCheckAddRq>");
                    QBXML_Request.Append("<BillPaymentCheckAdd>");
                    CheckPoint = "VendorRefID";
                    if (BillData["VendorRefID"] != null || BillData["VendorListId"] != null) {
                        QBXML_Request.Append("<PayeeEntityRef>");
                        // ListID is used when a ListID is given and the vendor name is missing or
                        // contains '&'; otherwise the name is sent as FullName.
                        if ((BillData["VendorRefID"] == null || BillData["VendorRefID"].ToString().Contains("&")) && !string.IsNullOrWhiteSpace(BillData["VendorListId"])) {
                            QBXML_Request.Append("<ListID>" + XmlEscape(BillData["VendorListId"].ToString()) + "</ListID>");
                        }
                        else {
                            QBXML_Request.Append("<FullName>" + XmlEscape(BillData["VendorRefID"].ToString()) + "</FullName>");
                        }
                        QBXML_Request.Append("</PayeeEntityRef>");
                    }                   
                    CheckPoint = "APAccountRef";
                    // If both APAccountRefId and APAccountRefName are given, both ListID and
                    // FullName are written inside APAccountRef; BankAccountRef below works the
                    // same way.
                    if (BillData["APAccountRefId"] != null || BillData["APAccountRefName"] != null) {
                        QBXML_Request.Append("<APAccountRef>");
                        if (BillData["APAccountRefId"] != null) {
                            QBXML_Request.Append("<ListID>" + XmlEscape(BillData["APAccountRefId"].ToString()) + "</ListID>");
                        }
                        if (BillData["APAccountRefName"] != null) {
                            QBXML_Request.Append("<FullName>" + XmlEscape(BillData["APAccountRefName"].ToString()) + "</FullName>");
                        }
                        QBXML_Request.Append("</APAccountRef>");
                    }
                    CheckPoint = "TxnDate";
                    if (BillData["TxnDate"] != null) {
                        QBXML_Request.Append("<TxnDate>" + XmlEscape(BillData["TxnDate"].ToString()) + "</TxnDate>");
                    }
                    CheckPoint = "BankAccountRef";
                    if (BillData["BankAccountRefId"] != null || BillData["BankAccountRefName"] != null) {
                        QBXML_Request.Append("<BankAccountRef>");
                        if (BillData["BankAccountRefId"] != null) {
                            QBXML_Request.Append("<ListID>" + XmlEscape(BillData["BankAccountRefId"].ToString()) + "</ListID>");
                        }
                        if (BillData["BankAccountRefName"] != null) {
                            QBXML_Request.Append("<FullName>" + XmlEscape(BillData["BankAccountRefName"].ToString()) + "</FullName>");
                        }
                        QBXML_Request.Append("</BankAccountRef>");
                    }
                    CheckPoint = "RefNumber";
                    if (BillData["RefNumber"] != null) {
                        QBXML_Request.Append("<RefNumber>" + XmlEscape(BillData["RefNumber"].ToString()) + "</RefNumber>");
                    }                    
                    CheckPoint = "Memo";
                    if (BillData["Memo"] != null) {
                        QBXML_Request.Append("<Memo>" + XmlEscape(BillData["Memo"].ToString()) + "</Memo>");
                    }
                    // AppliedToTxnAdd ties the payment to the bill whose TxnID was given;
                    // PaymentAmount is optional and is omitted when absent.
                    QBXML_Request.Append("<AppliedToTxnAdd>");
                    QBXML_Request.Append("<TxnID>" + XmlEscape(BillData["TxnID"].ToString()) + "</TxnID>");
                    if (BillData["PaymentAmount"] != null) {
                        QBXML_Request.Append("<PaymentAmount>" + XmlEscape(BillData["PaymentAmount"].ToString()) + "</PaymentAmount>");
                    }                    
                    QBXML_Request.Append("</AppliedToTxnAdd>");
                    QBXML_Request.Append("</BillPaymentCheckAdd>");
                    QBXML_Request.Append("</BillPaymentCheckAddRq>");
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
        /// Every key here is optional, so unlike the add builder this always produces a full
        /// request.
        /// </summary>
        static string GenerateXmlRequest_Query(NameValueCollection BillData) {
            StringBuilder QBXML_Request = new StringBuilder();
            string CheckPoint = string.Empty;
            try {
                QBXML_Request.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                QBXML_Request.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
                QBXML_Request.Append("<QBXML>");
                QBXML_Request.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
                QBXML_Request.Append("<BillPaymentCheckQueryRq>");
                // MaxReturned caps the reply at 500 payments per call.
                QBXML_Request.Append("<MaxReturned>500</MaxReturned>");
                // The filter is added only when FromModifiedDate is present. ToModifiedDate is
                // then written only when it is given too.
                if (BillData["FromModifiedDate"] != null) {
                    QBXML_Request.Append("<ModifiedDateRangeFilter>");
                    QBXML_Request.Append("<FromModifiedDate>" + XmlEscape(BillData["FromModifiedDate"]) + "</FromModifiedDate>");
                    if (BillData["ToModifiedDate"] != null) QBXML_Request.Append("<ToModifiedDate>" + XmlEscape(BillData["ToModifiedDate"]) + "</ToModifiedDate>");
                    QBXML_Request.Append("</ModifiedDateRangeFilter>");
                }
                QBXML_Request.Append("<IncludeLineItems>true</IncludeLineItems>");
                QBXML_Request.Append("</BillPaymentCheckQueryRq>");
                QBXML_Request.Append("</QBXMLMsgsRq>");
                QBXML_Request.Append("</QBXML>");
            }
            catch (Exception ex) {
                throw new Exception("Build XML Request Exception. " + ex.Message + ", Checkpoint: " + CheckPoint);
            }
            return QBXML_Request.ToString();
        }

        /// <summary>
        /// Turns each BillPaymentCheckRet node into one HelpClass.dtBillPay row, after
        /// HelpClass.Clear_Intialize_Table("BILLPAY") has run. CheckPoint advances at each stage so
        /// a failure can say where it stopped. The exception is wrapped with that text, keeps the
        /// original as InnerException, and is rethrown for Run_Add or Run_Query to catch.
        /// </summary>
        private static QbMethodResult ExtraceQBResponse_Query(string QBResponse, string Path) {
            QbMethodResult Result = new QbMethodResult();
            var CheckPoint = "Start Serialization";
            try {
                HelpClass.Clear_Intialize_Table("BILLPAY");

                var QBReturn = new XmlDocument();
                QBReturn.LoadXml(QBResponse);
                CheckPoint = "XML Loaded";

                XmlNodeList qbResonse_list = QBReturn.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//BillPaymentCheckRet");
                CheckPoint = "First Nodes Selected";
                if (qbResonse_list != null && qbResonse_list.Count > 0) {
                    int i = 0;
                    for (i = 0; i < qbResonse_list.Count; i++) {
                        CheckPoint = $"Start Node {i}";
                        XmlNode node = qbResonse_list[i];
                        var newRow = HelpClass.dtBillPay.NewRow();
                        CheckPoint = $"Node {i}, New Row Created";
                        // Each missing child becomes an empty string in its column instead of
                        // failing the row.
                        newRow["TxnID"] = node["TxnID"] is null ? "" : node["TxnID"].InnerXml;
                        newRow["TimeCreated"] = node["TimeCreated"] is null ? "" : node["TimeCreated"].InnerXml;
                        newRow["TimeModified"] = node["TimeModified"] is null ? "" : node["TimeModified"].InnerXml;
                        newRow["EditSequence"] = node["EditSequence"] is null ? "" : node["EditSequence"].InnerXml;
                        newRow["TxnNumber"] = node["TxnNumber"] is null ? "" : node["TxnNumber"].InnerXml;
                        newRow["TxnDate"] = node["TxnDate"] is null ? "" : node["TxnDate"].InnerXml;

                        if (node["BankAccountRef"] != null) {
                            // When BankAccountRef is absent, its two columns are left unset on the
                            // row.
                            newRow["BankAccountRefId"] = node["BankAccountRef"].SelectSingleNode("ListID") is null ? "" : node["BankAccountRef"].SelectSingleNode("ListID").InnerXml;
                            // FullName, RefNumber and Memo use InnerText, which decodes entities,
                            // so "A&amp;B" is stored as "A&B". The id, date and amount columns use
                            // InnerXml and keep any escaping.
                            newRow["BankAccountRefName"] = node["BankAccountRef"].SelectSingleNode("FullName") is null ? "" : node["BankAccountRef"].SelectSingleNode("FullName").InnerText;
                        }

                        newRow["Amount"] = node["Amount"] is null ? "" : node["Amount"].InnerXml;
                        newRow["RefNumber"] = node["RefNumber"] is null ? "" : node["RefNumber"].InnerText;
                        newRow["Memo"] = node["Memo"] is null ? "" : node["Memo"].InnerText;

                        HelpClass.dtBillPay.Rows.Add(newRow);                        
                    }                    
                    if (Path == "BillPaymentCheckAddRs") {
                        Result.dicResult.Add("Status", "Add BillPayment");
                    }
                    else if (Path == "BillPaymentCheckQueryRs") {
                        Result.dicResult.Add("Status", "Find BillPayment");
                    }
                    // After the loop, i equals the node count, so three payments give
                    // "Serialization Finished, 3 Payments Serialized".
                    CheckPoint = $"Serialization Finished, {i} Payments Serialized";
                }
                else {
                    Result.dicResult.Clear();
                    // When the reply holds no BillPaymentCheckRet, no row is added and Status
                    // carries this error text.
                    Result.dicResult.Add("Status", "Error: No Invoice Found");
                }
            }
            catch (Exception ex) {
                var ex2 = new Exception("Extract Resposne Exception. " + ex.Message + ", Checkpoint: " + CheckPoint, ex);
                Result.Exception = ex2;
                throw ex2;
            }
            Result.Checkpoint = CheckPoint;
            return Result;
        }
    }
}
