/*
 * Reads sales tax codes and sales tax items from QuickBooks Desktop through
 * QBDConnection.Process_QBRequest. Get_QBSalesTaxCode loads each returned code into
 * HelpClass.dtSalesTaxCode, while Get_SalesTaxItemId returns the ListIDs of matching tax items in
 * the result collection. Both reset the shared static fields first and build a fixed qbXML query.
 * They parse only when HelpClass.CheckQBResponse_Error gives a message without "Error:". The
 * parsers fill and return the same static dicResult that the public methods hand back.
 */
using System;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;

namespace QBDCls.QBClass
{
    /// <summary>
    /// All members are static, so instances carry no state of their own.
    /// </summary>
    public class QBDSalesTaxCode
    {
        static NameValueCollection dicResult = new NameValueCollection();
        public static string QBRequest = "";
        public static string QBResponse = "";
        static string Message = "";

        private static void ClearVariables()
        {
            // Every call starts a new result collection.
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// On success, returns Status "Get Accounts" and fills HelpClass.dtSalesTaxCode. Otherwise
        /// Status holds the error text.
        /// </summary>
        public static NameValueCollection Get_QBSalesTaxCode(NameValueCollection retSalesTaxCode)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_GetSalesTaxCode(retSalesTaxCode);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "SalesTaxCodes", "Retrieve TaxCodes");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//SalesTaxCodeQueryRs");
                if (!Message.Contains("Error:"))
                {
                    // The parser works on the shared dicResult field and returns it, so this
                    // assignment keeps the same collection.
                    dicResult =  ExtractQBResponse_Full(QBResponse, "SalesTaxCodeQueryRs");
                }
                else dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                // Exceptions from LoadXml in the parser also end up here, because that call sits
                // outside the parser's own try blocks.
                dicResult.Add("Status", "Error: " + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Returns one "SalesTaxItemId" entry per matching item found, after Status.
        /// </summary>
        public static NameValueCollection Get_SalesTaxItemId()
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_GetSalesTaxItems();
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "SalesTaxItem", "Get");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ItemSalesTaxQueryRs");
                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractTaxItem(QBResponse, "ItemSalesTaxQueryRs");
                }
                else
                {
                    dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                dicResult.Add("Status", "Error: " + ex.Message);
            }
            return dicResult;
        }

        private static string GenerateXmlRequest_GetSalesTaxCode(NameValueCollection retSalesTaxCode)
        {
            StringBuilder sbXmlRequest = new StringBuilder();
            sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sbXmlRequest.Append("<QBXML>");
            sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            sbXmlRequest.Append("<SalesTaxCodeQueryRq requestID = \"0\">");

            // With neither date given, the request carries no filter and asks for every sales tax
            // code.
            if (retSalesTaxCode["FromModifiedDate"] != null || retSalesTaxCode["ToModifiedDate"] != null)
            {
                // Each bound is written only when present.
                if (retSalesTaxCode["FromModifiedDate"] != null) sbXmlRequest.Append("<FromModifiedDate>" + SecurityElement.Escape(retSalesTaxCode["FromModifiedDate"]) + "</FromModifiedDate>");
                if (retSalesTaxCode["ToModifiedDate"] != null) sbXmlRequest.Append("<ToModifiedDate>" + SecurityElement.Escape(retSalesTaxCode["ToModifiedDate"]) + "</ToModifiedDate>");
            }

            sbXmlRequest.Append("</SalesTaxCodeQueryRq>");
            sbXmlRequest.Append("</QBXMLMsgsRq>");
            sbXmlRequest.Append("</QBXML>");

            return sbXmlRequest.ToString();
        }

        private static string GenerateXmlRequest_GetSalesTaxItems()
        {
            StringBuilder sbXmlRequest = new StringBuilder();
            sbXmlRequest.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sbXmlRequest.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            sbXmlRequest.Append("<QBXML>");
            sbXmlRequest.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            sbXmlRequest.Append("<ItemSalesTaxQueryRq requestID = \"0\">");
            // Caps one call at 500 returned items.
            sbXmlRequest.Append("<MaxReturned>500</MaxReturned>");

            // Only items whose name contains "Tax" are returned, so a tax item named otherwise is
            // not found.
            sbXmlRequest.Append("<NameFilter>");
            sbXmlRequest.Append("<MatchCriterion>Contains</MatchCriterion>");
            sbXmlRequest.Append("<Name>Tax</Name>");
            sbXmlRequest.Append("</NameFilter>");
            
            sbXmlRequest.Append("</ItemSalesTaxQueryRq>");
            sbXmlRequest.Append("</QBXMLMsgsRq>");
            sbXmlRequest.Append("</QBXML>");

            return sbXmlRequest.ToString();
        }

        private static NameValueCollection ExtractQBResponse_Full(string QBResponse, string Path)
        {
            // Called before parsing, so the table is prepared even if LoadXml then throws.
            HelpClass.Clear_Intialize_Table("SALESTAX");
            XmlDocument docQBXMLFile = new XmlDocument();
            docQBXMLFile.LoadXml(QBResponse);

            XmlNodeList nodeList = docQBXMLFile.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//SalesTaxCodeRet");

            // The collection is cleared only on this branch. The no-match branch below adds its
            // Status to whatever dicResult holds, which after ClearVariables is empty.
            if (nodeList.Count > 0)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Get Accounts");
                try
                {
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        // A failing row is logged and skipped, so one bad node does not stop the
                        // rest.
                        try
                        {
                            XmlNode node = nodeList[i];
                            var newRow = HelpClass.dtSalesTaxCode.NewRow();
                            newRow["ListID"] = node["ListID"] == null ? "" : node["ListID"].InnerXml;
                            newRow["Name"] = node["Name"] == null ? "" : node["Name"].InnerText;
                            newRow["IsActive"] = node["IsActive"] == null ? "" : node["IsActive"].InnerXml;
                            HelpClass.dtSalesTaxCode.Rows.Add(newRow);
                        }
                        catch (Exception ex)
                        {
                            HelpClass.WriteErrorLogs("Form:QBConfig,Get Currency;Message:" + ex.Message);
                        }
                    }
                }
                catch (Exception ex1)
                {
                    HelpClass.WriteErrorLogs("Form:QBConfig,Get Currency Count;Message:" + ex1.Message);
                }
                
            }
            else
            {
                dicResult.Add("Status", "Error: No SalesTaxCode Found");
            }
                
            return dicResult;
        }

        private static NameValueCollection ExtractTaxItem(string QBResponse, string path)
        {
            XmlDocument docQBXMLFile = new XmlDocument();
            docQBXMLFile.LoadXml(QBResponse);

            XmlNodeList nodeList = docQBXMLFile.SelectNodes("QBXML//QBXMLMsgsRs//" + path + "//ItemSalesTaxRet");

            if (nodeList.Count > 0)
            {
                dicResult.Clear();
                dicResult.Add("Status", "Get TaxItem");
                for (int i = 0; i < nodeList.Count; i++)
                {
                    try
                    {
                        var node = nodeList[i];
                        var listID = node["ListID"] == null ? "" : node["ListID"].InnerXml;
                        // Blank ListIDs are skipped. Repeated Add calls keep every value under one
                        // key: for ListIDs "A" and "B", dicResult["SalesTaxItemId"] reads "A,B",
                        // and GetValues returns both separately.
                        if (!string.IsNullOrWhiteSpace(listID))
                        {
                            dicResult.Add("SalesTaxItemId", listID);
                        }
                    }
                    catch (Exception ex)
                    {
                        HelpClass.WriteErrorLogs("Get SalesTaxItem Exception: " + ex.Message);
                    }
                }
            }
            else
            {
                // No "Tax" items at all yields only this Status and no SalesTaxItemId entry.
                dicResult.Add("Status", "Error: No SalesTaxItem Found");
            }
            return dicResult;
        }

    }
}
