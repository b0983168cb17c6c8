/*
 * Fetches every QuickBooks class list entry, active and inactive, optionally limited to a
 * modified-date range, and copies each returned record into HelpClass.dtClass.
 * Retrieve_QBClass_Full resets the shared static fields, builds the qbXML query, sends it through
 * QBDConnection.Process_QBRequest and screens the reply with HelpClass.CheckQBResponse_Error. The
 * reply is parsed only when that check returns no "Error:" text. The returned collection then
 * holds just a Status entry, while the record data sits in the table. A failure at any step is
 * caught and reported in Status instead of being thrown.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Xml;
using QBDCls;
using System.Data;

namespace QBSyncData.QBClass
{
    public static class QBDClass
    {
        /// <summary>
        /// Shared across calls. ExtractQBResponse_Full adds to this same instance and returns it,
        /// so Retrieve_QBClass_Full has to reset it before parsing or Status would be added twice.
        /// </summary>
        private static NameValueCollection dicResult = new NameValueCollection();
        private static string QBRequest = "";
        private static string QBResponse = "";
        private static string Message = "";

        /// <summary>
        /// Starts a new result collection, so an exception thrown before the request completes
        /// does not append to leftovers from the last call.
        /// </summary>
        private static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

      
        #region Retrieve Class
        /// <summary>
        /// ClassData is read only for the FromModifiedDate and ToModifiedDate keys. With neither
        /// key present, the request asks for every class.
        /// </summary>
        public static NameValueCollection Retrieve_QBClass_Full(NameValueCollection ClassData)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_RetrieveClass(ClassData);
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Class", "Retrieve All");
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//ClassQueryRs");
                dicResult.Clear();
                // CheckQBResponse_Error signals failure by returning text that contains "Error:".
                // That text becomes the Status value unchanged.
                if (!Message.Contains("Error:"))
                {
                    dicResult = ExtractQBResponse_Full(QBResponse, "ClassQueryRs");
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
        /// Method Will Create a QB XML Request.
        /// </summary>
        /// <param name="ClassData">the query filters for the classes.</param>
        private static string GenerateXmlRequest_RetrieveClass(NameValueCollection ClassData)
        {
            StringBuilder s = new StringBuilder();

            s.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            s.Append("<?qbxml version=\""+HelpClass.QBVersion +"\"?>");
            s.Append("<QBXML>");
            s.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            s.Append("<ClassQueryRq requestID = \"0\">");
            // ActiveStatus All asks for inactive classes as well as active ones.
            s.Append("<ActiveStatus>All</ActiveStatus>");
            // Either bound may be sent alone. The values are inserted verbatim, so they have to
            // arrive already in a date format QuickBooks accepts.
            if (ClassData["FromModifiedDate"] != null || ClassData["ToModifiedDate"] != null)
            {
                if (ClassData["FromModifiedDate"] != null)
                    s.Append("<FromModifiedDate>" + ClassData["FromModifiedDate"] + "</FromModifiedDate>");
                if (ClassData["ToModifiedDate"] != null)
                    s.Append("<ToModifiedDate>" + ClassData["ToModifiedDate"] + "</ToModifiedDate>");
            }

            s.Append("</ClassQueryRq>");
            s.Append("</QBXMLMsgsRq>");
            s.Append("</QBXML>");
            return s.ToString();
        }
          private static NameValueCollection ExtractQBResponse_Full(string QBResponse, string Path)
        {
            HelpClass.Clear_Intialize_Table("CLS"); //Clear the DatatTable that will hold the Class Data     
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(QBResponse);
            // Records are matched anywhere under the named response element, in document order,
            // and rows are added in that same order.
            XmlNodeList xmlNodeList = doc.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//ClassRet");

            if (xmlNodeList.Count > 0)
            {
                dicResult.Add("Status", "Find Class");

                 for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    XmlNode node = xmlNodeList[i];
                    DataRow dRow = HelpClass.dtClass.NewRow();
                    dRow["ListID"] = node["ListID"] == null ? "" : node["ListID"].InnerXml;
                    dRow["TimeCreated"] = node["TimeCreated"] == null ? "" : node["TimeCreated"].InnerXml;
                    dRow["TimeModified"] = node["TimeModified"] == null ? "" : node["TimeModified"].InnerXml;
                    dRow["EditSequence"] = node["EditSequence"] == null ? "" : node["EditSequence"].InnerXml;
                    dRow["Name"] = node["Name"] == null ? "" : node["Name"].InnerXml;
                    // ParentRef children are read by position: the first child fills ParentRef and
                    // the second fills ParentRefName. XmlNodeList returns null past its end, so a
                    // ParentRef with only one child leaves ParentRefName as "". Without a
                    // ParentRef element, both columns keep the row's default value.
                    if (node["ParentRef"] != null)
                        dRow["ParentRef"] = node["ParentRef"].ChildNodes[0] == null ? "" : node["ParentRef"].ChildNodes[0].InnerXml;
                    if (node["ParentRef"] != null)
                        dRow["ParentRefName"] = node["ParentRef"].ChildNodes[1] == null ? "" : node["ParentRef"].ChildNodes[1].InnerXml;
                    dRow["FullName"] = node["FullName"] == null ? "" : node["FullName"].InnerXml;
                    dRow["IsActive"] = node["IsActive"] == null ? "" : node["IsActive"].InnerXml;

                    HelpClass.dtClass.Rows.Add(dRow);
                }

            }
            else
            {
                dicResult.Add("Status", "Error: No Class Found");
            }

            return dicResult;
        }
        #endregion
    }
}
