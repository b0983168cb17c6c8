/*
 * Builds qbXML vendor requests, sends them through QBDConnection.Process_QBRequest, and turns the
 * responses into either rows of HelpClass.dtVendor or a NameValueCollection keyed by "Status".
 * Each public method follows the same order: ClearVariables, build the request string, send it,
 * run HelpClass.CheckQBResponse_Error on the matching response path, and parse the response only
 * when no "Error:" text came back. All state lives in static fields: QBRequest, QBResponse,
 * Message and the result collection are shared by every call and thread, so one call overwrites
 * what the previous call left there. Parsing reads the response with XmlDocument and XPath paths
 * under QBXML/QBXMLMsgsRs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;

namespace QBDCls
{
    /// <summary>
    /// Public methods return a collection whose "Status" key holds one of the Status_ strings below
    /// or a text beginning with "Error". The one exception is CheckVendor_Exists_ByName with an
    /// empty name, which returns an empty collection when no error occurs.
    /// </summary>
    public static class QBDVendor
    {
        #region Global Static Variabled Initialization

        /// <summary>
        /// Every public method starts a new collection in this one shared field, fills it and
        /// returns it. A collection a caller got earlier is therefore kept.
        /// </summary>
        private static System.Collections.Specialized.NameValueCollection dicResult = new System.Collections.Specialized.NameValueCollection();
        /// <summary>
        /// Holds the last request XML that was built. It stays readable after the call, and
        /// AddVendor writes it to the error log when an exception is caught.
        /// </summary>
        public static string QBRequest = "";
        /// <summary>
        /// Holds the raw XML that QuickBooks returned for the last request. Both parsers load this
        /// string.
        /// </summary>
        public static string QBResponse = "";
        /// <summary>
        /// Holds what HelpClass.CheckQBResponse_Error returned. Callers here test it only for the
        /// substring "Error:" before parsing.
        /// </summary>
        private static string Message = "";

        /// <summary>
        /// Callers compare the returned "Status" value against these strings, so changing one of
        /// them changes what those comparisons match.
        /// </summary>
        public static string Status_FindVendor = "Find Vendor";
        public static string Status_NoVendorFound = "Error: No Vendor Found";
        public static string Status_RetrieveVendor = "Retrive Vendor";
        public static string Status_RetrieveVendorList = "Retrieve Vendor List";
        public static string Status_VendorAdded = "Vendor Added";
        public static string Status_VendorUpdated = "Vendor Updated";

        #endregion Global Static Variabled Initialization

        #region Clear Variabled with previous values

        /// <summary>
        /// Each public method calls this first, so QBRequest, QBResponse and Message never carry
        /// values over from an earlier call.
        /// </summary>
        public static void ClearVariables()
        {
            dicResult = new NameValueCollection();
            QBRequest = "";
            QBResponse = "";
            Message = "";
        }

        /// <summary>
        /// Makes a caller value usable as element text in the hand-built request. A null value
        /// comes back as null, and string concatenation then writes nothing.
        /// </summary>
        private static string XmlText(string value)
        {
            if (value == null)
                return value;
            // Escapes only ampersands that do not already start an entity, so text that was
            // escaped before is not escaped twice. For example "A & B" becomes "A &amp; B", while
            // "A &amp; B" and "&#39;" stay as they are.
            string text = Regex.Replace(value, "&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");
            // Angle brackets are escaped after the ampersand pass, because the "&lt;" and "&gt;"
            // added here must not be escaped again. Quotes are left alone, which is fine because
            // these values only go into element text, never into attributes.
            return text.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        #endregion Clear Variabled with previous values

        #region RetriveVendor complete QB Data

        /// <summary>
        /// Fetches every vendor, or only the vendors in a modified-date range, and loads them into
        /// HelpClass.dtVendor. The returned collection holds only "Status": Status_RetrieveVendor,
        /// Status_NoVendorFound, the error text from the response check, or "Error :" plus an
        /// exception message.
        /// </summary>
        public static NameValueCollection RetriveVendor(NameValueCollection retdata)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_RetriveVendor(retdata);
                // Send Request To QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Vendor", "Retreive Vendors");
                // The XPath points at the VendorQueryRs element, so the check reads the status of
                // the query response.
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//VendorQueryRs");
                dicResult.Clear();

                if (!Message.Contains("Error:"))
                {
                    // ExtractQBResponse_Full fills and returns the same shared field, so this
                    // assignment keeps the same object.
                    dicResult = ExtractQBResponse_Full(QBResponse, "VendorQueryRs");
                }
                else
                    dicResult.Add("Status", Message);
            }
            catch (Exception ex)
            {
                dicResult.Clear();
                // Exceptions here include malformed response XML from LoadXml and anything thrown
                // while the request is built or sent.
                dicResult.Add("Status", "Error :" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// With no date keys, the VendorQueryRq has no filter, so QuickBooks is asked for all
        /// vendors.
        /// </summary>
        private static string GenerateXmlRequest_RetriveVendor(NameValueCollection retdata)
        {
            StringBuilder Qstrxml = new StringBuilder();
            Qstrxml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            Qstrxml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            Qstrxml.Append("<QBXML>");
            Qstrxml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            Qstrxml.Append("<VendorQueryRq requestID = \"0\">");
            // Only FromModifiedDate is tested, so ToModifiedDate must be present whenever
            // FromModifiedDate is. If it is missing, ToString throws, and RetriveVendor returns an
            // "Error :" status.
            if (retdata["FromModifiedDate"] != null)
            {
                Qstrxml.Append("<FromModifiedDate>" + XmlText(retdata["FromModifiedDate"].ToString()) + "</FromModifiedDate>");
                Qstrxml.Append("<ToModifiedDate>" + XmlText(retdata["ToModifiedDate"].ToString()) + "</ToModifiedDate>");
            }
            Qstrxml.Append("</VendorQueryRq>");
            Qstrxml.Append("</QBXMLMsgsRq>");
            Qstrxml.Append("</QBXML>");

            return Qstrxml.ToString();
        }

        /// <summary>
        /// Copies each VendorRet under the given response element into a new HelpClass.dtVendor
        /// row. Missing text elements become "", and missing flags become "false". Rows go into the
        /// shared table, and only the status goes into the returned collection.
        /// </summary>
        private static System.Collections.Specialized.NameValueCollection ExtractQBResponse_Full(string QBResponse, string Path)
        {
            // This runs before any row is added to HelpClass.dtVendor, even when the response
            // turns out to hold no VendorRet.
            HelpClass.Clear_Intialize_Table("VENDOR");

            XmlDocument objXML = new XmlDocument();
            objXML.LoadXml(QBResponse);

            // The "//" steps match VendorRet at any depth under the named response element.
            XmlNodeList objElementList = objXML.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//VendorRet");
            if (objElementList.Count > 0)
            {
                dicResult.Clear();
                // The status is set before any row is read, so it still reads
                // Status_RetrieveVendor if every row fails.
                dicResult.Add("Status", Status_RetrieveVendor);
                try
                {
                    for (int i = 0; i < objElementList.Count; i++)
                    {
                        // A failure in one VendorRet is logged and that vendor is skipped. The
                        // loop then continues with the next one.
                        try
                        {
                            XmlNode objNode = objElementList[i];
                            DataRow objrow = HelpClass.dtVendor.NewRow();

                            // Id, time and sequence fields use InnerXml, which keeps entities
                            // escaped. Name and contact fields use InnerText, which decodes them.
                            // For example, "A &amp; B" is stored as "A & B" in Name.
                            objrow["ListID"] = (objNode["ListID"] == null ? "" : objNode["ListID"].InnerXml);
                            objrow["TimeCreated"] = (objNode["TimeCreated"] == null ? "" : objNode["TimeCreated"].InnerXml);
                            objrow["TimeModified"] = (objNode["TimeModified"] == null ? "" : objNode["TimeModified"].InnerXml);
                            objrow["EditSequence"] = (objNode["EditSequence"] == null ? "" : objNode["EditSequence"].InnerXml);
                            objrow["Name"] = (objNode["Name"] == null ? "" : objNode["Name"].InnerText);
                            objrow["CompanyName"] = (objNode["CompanyName"] == null ? "" : objNode["CompanyName"].InnerText);
                            objrow["FirstName"] = (objNode["FirstName"] == null ? "" : objNode["FirstName"].InnerText);
                            objrow["LastName"] = (objNode["LastName"] == null ? "" : objNode["LastName"].InnerText);
                            objrow["Phone"] = (objNode["Phone"] == null ? "" : objNode["Phone"].InnerText);
                            // IsActive and IsVendorEligibleFor1099 default to the text "false"
                            // when the element is absent.
                            objrow["IsActive"] = (objNode["IsActive"] == null ? "false" : objNode["IsActive"].InnerXml);
                            // Without a VendorAddress element, none of the six address columns is
                            // assigned for this row.
                            if (objNode["VendorAddress"] != null)
                            {
                                XmlNode node = objNode["VendorAddress"];
                                objrow["Address1"] = (node["Addr1"] == null ? "" : node["Addr1"].InnerText);
                                objrow["Address2"] = (node["Addr2"] == null ? "" : node["Addr2"].InnerText);
                                objrow["City"] = (node["City"] == null ? "" : node["City"].InnerText);
                                objrow["State"] = (node["State"] == null ? "" : node["State"].InnerText);
                                objrow["PostalCode"] = (node["PostalCode"] == null ? "" : node["PostalCode"].InnerText);
                                objrow["Country"] = (node["Country"] == null ? "" : node["Country"].InnerText);
                            }
                            if (objNode["TermsRef"] != null)
                                objrow["TermsRef"] = (objNode["TermsRef"].ChildNodes[1] == null ? "" : objNode["TermsRef"].ChildNodes[1].InnerText);
                            objrow["IsVendorEligibleFor1099"] = (objNode["IsVendorEligibleFor1099"] == null ? "false" : objNode["IsVendorEligibleFor1099"].InnerXml);
                            objrow["Email"] = (objNode["Email"] == null ? "" : objNode["Email"].InnerText);

                            if (objNode["VendorTypeRef"] != null)
                            {
                                // The type fields are also taken by position: child 0 goes to
                                // VendorType and child 1 to VendorTypeName. Both use InnerXml.
                                objrow["VendorType"] = (objNode["VendorTypeRef"].ChildNodes[0] == null ? "" : objNode["VendorTypeRef"].ChildNodes[0].InnerXml);
                                objrow["VendorTypeName"] = (objNode["VendorTypeRef"].ChildNodes[1] == null ? "" : objNode["VendorTypeRef"].ChildNodes[1].InnerXml);
                            }

                            HelpClass.dtVendor.Rows.Add(objrow);
                        }
                        catch (Exception ex)
                        {
                            HelpClass.WriteErrorLogs("Form:QBVendor,Function:ExtractQBResponse_Full;Message:" + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelpClass.WriteErrorLogs("Form:QBVendor,Function:ExtractQBResponse_Full;Message:" + ex.Message);
                }
            }
            else
            {
                dicResult.Add("Status", Status_NoVendorFound);
            }
            return dicResult;
        }

        #endregion RetriveVendor complete QB Data

        #region CheckVendor_Exists From QB

        /// <summary>
        /// Looks up one vendor by exact name, including inactive vendors. It returns
        /// Status_FindVendor with EditSequence, ListID, any address parts, FullName, IsActive and
        /// Email, or Status_NoVendorFound. An empty name is sent without a filter, and the response
        /// is then not parsed at all.
        /// </summary>
        public static NameValueCollection CheckVendor_Exists_ByName(string Name)
        {
            ClearVariables();
            try
            {
                QBRequest = GenerateXmlRequest_CheckByName(Name);

                // Send Request To QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Vendor", Name);
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//VendorQueryRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    // With an empty name nothing is parsed, so the collection stays empty and has
                    // no "Status" key.
                    if (Name != "")
                        dicResult = ExtractQBResponse(QBResponse, Name, "VendorQueryRs", "");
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

        /// <summary>
        /// ActiveStatus All includes inactive vendors. The Contains filter is broad, so "Acme" also
        /// returns "Acme Supply". ExtractQBResponse then keeps only the exact, case-insensitive
        /// match.
        /// </summary>
        private static string GenerateXmlRequest_CheckByName(string Name)
        {
            System.Text.StringBuilder Qstrxml = new System.Text.StringBuilder();
            Qstrxml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            Qstrxml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            Qstrxml.Append("<QBXML>");
            Qstrxml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            Qstrxml.Append("<VendorQueryRq requestID=\"0\">");
            Qstrxml.Append("<ActiveStatus>All</ActiveStatus>");
            if (Name != "")
            {
                Qstrxml.Append("<NameFilter>");
                Qstrxml.Append("<MatchCriterion>Contains</MatchCriterion>");
                Qstrxml.Append("<Name>" + XmlText(Name) + "</Name>");
                Qstrxml.Append("</NameFilter>");
            }
            Qstrxml.Append("</VendorQueryRq>");
            Qstrxml.Append("</QBXMLMsgsRq>");
            Qstrxml.Append("</QBXML>");
            return Qstrxml.ToString();
        }

        /// <summary>
        /// With a non-empty CompareVal, this searches the VendorRet elements for a name or ListID
        /// match. With an empty CompareVal, Path chooses the shape of the result: the first vendor
        /// for VendorAddRs or VendorModRs, and every vendor for any other path. Results go into the
        /// shared dicResult, which the caller has already cleared.
        /// </summary>
        private static NameValueCollection ExtractQBResponse(string QBResponse, string CompareVal, string Path, string ParentListID)
        {
            XmlDocument objXML = new XmlDocument();
            objXML.LoadXml(QBResponse);

            XmlNodeList objElementList = objXML.SelectNodes("QBXML//QBXMLMsgsRs//" + Path + "//VendorRet");

            if (objElementList.Count > 0)
            {
                if (CompareVal != "")
                {
                    for (int i = 0; i < objElementList.Count; i++)
                    {
                        // Each VendorRet must have Name and ListID children, because both are read
                        // without a null check.
                        XmlNode objNode = objElementList[i];
                        // The comparison ignores case and turns &apos; and &amp; back into ' and &
                        // on both sides. That way "Smith &amp; Co" from the response equals "smith
                        // & co" as typed.
                        if (objNode["Name"].InnerXml.ToLower().Replace("&apos;", "'").Replace("&amp;", "&") == CompareVal.ToLower().Replace("&apos;", "'").Replace("&amp;", "&"))
                        {
                            // A name match clears any earlier match and does not end the loop, so
                            // a later element that matches replaces it. Only a ListID match stops
                            // the search.
                            dicResult.Clear();
                            dicResult.Add("Status", Status_FindVendor);
                            // EditSequence, ListID, Name and IsActive are read without a null
                            // check. If one is missing, the exception reaches the caller's catch
                            // and becomes an "Error :" status.
                            dicResult.Add("EditSequence", objNode.SelectSingleNode("EditSequence").InnerXml);
                            dicResult.Add("ListID", objNode.SelectSingleNode("ListID").InnerXml);
                            if (objNode.SelectSingleNode("VendorAddress") != null)
                            {
                                if (objNode["VendorAddress"].SelectSingleNode("Addr1") != null)
                                    dicResult.Add("Addr1", objNode["VendorAddress"]["Addr1"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("Addr2") != null)
                                    dicResult.Add("Addr2", objNode["VendorAddress"]["Addr2"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("City") != null)
                                    dicResult.Add("City", objNode["VendorAddress"]["City"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("PostalCode") != null)
                                    dicResult.Add("PostalCode", objNode["VendorAddress"]["PostalCode"].InnerXml);
                            }
                            dicResult.Add("FullName", objNode.SelectSingleNode("Name").InnerXml);
                            dicResult.Add("IsActive", objNode.SelectSingleNode("IsActive").InnerXml);
                            if (objNode.SelectSingleNode("Email") != null)
                                dicResult.Add("Email", objNode.SelectSingleNode("Email").InnerXml);
                            else
                                dicResult.Add("Email", "");
                        }
                        else if (objNode["ListID"].InnerXml == CompareVal)
                        {
                            // This is reached when CompareVal equals the vendor's ListID exactly,
                            // with case kept. A caller can therefore pass a ListID instead of a
                            // name.
                            dicResult.Clear();
                            dicResult.Add("Status", Status_FindVendor);
                            dicResult.Add("EditSequence", objNode.SelectSingleNode("EditSequence").InnerXml);
                            dicResult.Add("ListID", objNode.SelectSingleNode("ListID").InnerXml);
                            if (objNode.SelectSingleNode("VendorAddress") != null)
                            {
                                if (objNode["VendorAddress"].SelectSingleNode("Addr1") != null)
                                    dicResult.Add("Addr1", objNode["VendorAddress"]["Addr1"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("Addr2") != null)
                                    dicResult.Add("Addr2", objNode["VendorAddress"]["Addr2"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("City") != null)
                                    dicResult.Add("City", objNode["VendorAddress"]["City"].InnerXml);
                                if (objNode["VendorAddress"].SelectSingleNode("PostalCode") != null)
                                    dicResult.Add("PostalCode", objNode["VendorAddress"]["PostalCode"].InnerXml);
                            }
                            dicResult.Add("FullName", objNode.SelectSingleNode("Name").InnerXml);
                            dicResult.Add("IsActive", objNode.SelectSingleNode("IsActive").InnerXml);
                            if (objNode.SelectSingleNode("Email") != null)
                                dicResult.Add("Email", objNode.SelectSingleNode("Email").InnerXml);
                            else
                                dicResult.Add("Email", "");
                            // The first ListID match ends the search. A name match found before it
                            // has already been cleared by the lines above.
                            break;
                        }
                    }
                    // The caller cleared the shared collection before this call, so a count of
                    // zero here means no element matched.
                    if (dicResult.Count == 0)
                    {
                        dicResult.Clear();
                        dicResult.Add("Status", Status_NoVendorFound);
                    }
                }
                else
                {
                    // For an add response, only the first VendorRet is read; the response for a
                    // single VendorAddRq holds the new vendor there.
                    if (Path == "VendorAddRs")
                    {
                        dicResult.Clear();
                        dicResult.Add("Status", Status_VendorAdded);
                        dicResult.Add("EditSequence", objElementList[0].SelectSingleNode("EditSequence").InnerXml);
                        dicResult.Add("ListID", objElementList[0].SelectSingleNode("ListID").InnerXml);
                        if (objElementList[0].SelectSingleNode("VendorAddress") != null)
                        {
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("Addr1") != null)
                                dicResult.Add("Addr1", objElementList[0]["VendorAddress"]["Addr1"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("Addr2") != null)
                                dicResult.Add("Addr2", objElementList[0]["VendorAddress"]["Addr2"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("City") != null)
                                dicResult.Add("City", objElementList[0]["VendorAddress"]["City"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("PostalCode") != null)
                                dicResult.Add("PostalCode", objElementList[0]["VendorAddress"]["PostalCode"].InnerXml);
                        }
                        dicResult.Add("FullName", objElementList[0].SelectSingleNode("Name").InnerXml);
                        dicResult.Add("IsActive", objElementList[0].SelectSingleNode("IsActive").InnerXml);
                        if (objElementList[0].SelectSingleNode("Email") != null)
                            dicResult.Add("Email", objElementList[0].SelectSingleNode("Email").InnerXml);
                        else
                            dicResult.Add("Email", "");
                    }
                    else if (Path == "VendorModRs")
                    {
                        // Same fields as the add branch, but labeled Status_VendorUpdated, for a
                        // VendorModRs response.
                        dicResult.Clear();
                        dicResult.Add("Status", Status_VendorUpdated);
                        dicResult.Add("EditSequence", objElementList[0].SelectSingleNode("EditSequence").InnerXml);
                        dicResult.Add("ListID", objElementList[0].SelectSingleNode("ListID").InnerXml);
                        if (objElementList[0].SelectSingleNode("VendorAddress") != null)
                        {
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("Addr1") != null)
                                dicResult.Add("Addr1", objElementList[0]["VendorAddress"]["Addr1"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("Addr2") != null)
                                dicResult.Add("Addr2", objElementList[0]["VendorAddress"]["Addr2"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("City") != null)
                                dicResult.Add("City", objElementList[0]["VendorAddress"]["City"].InnerXml);
                            if (objElementList[0]["VendorAddress"].SelectSingleNode("PostalCode") != null)
                                dicResult.Add("PostalCode", objElementList[0]["VendorAddress"]["PostalCode"].InnerXml);
                        }
                        dicResult.Add("FullName", objElementList[0].SelectSingleNode("Name").InnerXml);
                        dicResult.Add("IsActive", objElementList[0].SelectSingleNode("IsActive").InnerXml);
                        if (objElementList[0].SelectSingleNode("Email") != null)
                            dicResult.Add("Email", objElementList[0].SelectSingleNode("Email").InnerXml);
                        else
                            dicResult.Add("Email", "");
                    }
                    else
                    {
                        // Every vendor is added under the same keys, and NameValueCollection keeps
                        // repeated keys as one list. For two vendors "A" and "B", this["Name"]
                        // gives "A,B", and GetValues("Name") gives both. A value that contains a
                        // comma cannot be told apart by the indexer.
                        dicResult.Clear();
                        dicResult.Add("Status", Status_RetrieveVendorList);
                        for (int i = 0; i < objElementList.Count; i++)
                        {
                            dicResult.Add("Name", objElementList[i].SelectSingleNode("Name").InnerXml);
                            dicResult.Add("EditSequence", objElementList[i].SelectSingleNode("EditSequence").InnerXml);
                            dicResult.Add("ListID", objElementList[i].SelectSingleNode("ListID").InnerXml);
                            if (objElementList[i].SelectSingleNode("Email") != null)
                                dicResult.Add("Email", objElementList[i].SelectSingleNode("Email").InnerXml);
                            else
                                dicResult.Add("Email", "");
                        }
                    }
                }
            }
            else
            {
                // This covers any response with no VendorRet under the path, whatever CompareVal
                // and Path were.
                dicResult.Clear();
                dicResult.Add("Status", Status_NoVendorFound);
            }
            return dicResult;
        }

        #endregion CheckVendor_Exists From QB

        #region AddVendor In QB

        /// <summary>
        /// Creates one vendor from the given keys and returns Status_VendorAdded with the new
        /// vendor's EditSequence, ListID, address parts, FullName, IsActive and Email. On failure
        /// it returns the error text instead.
        /// </summary>
        public static NameValueCollection AddVendor(NameValueCollection VendorData)
        {
            ClearVariables();
            try
            {
                QBRequest = GenrateXmlRequest_AddVendor(VendorData);
                // The company name, or "Unknown PkId" when it is absent, is passed to
                // Process_QBRequest as the label for this request.
                string CompanyName = (VendorData["CompanyName"] != null ? VendorData["CompanyName"].ToString() : "Unknown PkId");

                // Send Request To QuickBooks
                QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Vendor", CompanyName);
                // The check reads VendorAddRs, the response element for the VendorAddRq that was
                // sent.
                Message = HelpClass.CheckQBResponse_Error(QBResponse, "QBXML//QBXMLMsgsRs//VendorAddRs");
                dicResult.Clear();
                if (!Message.Contains("Error:"))
                {
                    // CompareVal is empty, so ExtractQBResponse goes by Path, and "VendorAddRs"
                    // selects the branch that reads the first returned vendor.
                    dicResult = ExtractQBResponse(QBResponse, "", "VendorAddRs", "");
                }
                else
                {
                    dicResult.Add("Status", Message);
                }
            }
            catch (Exception ex)
            {
                // QBRequest still holds the built XML when sending or parsing failed. If building
                // the request failed, it holds "".
                HelpClass.WriteErrorLogs("Request :" + QBRequest);
                dicResult.Clear();
                dicResult.Add("Status", "Error:" + ex.Message);
            }
            return dicResult;
        }

        /// <summary>
        /// Writes only the keys present in VendorData, in a fixed order. qbXML checks element order
        /// against its schema, so moving an Append can make QuickBooks reject the request. A key
        /// with an empty value is still written, as an empty element.
        /// </summary>
        private static string GenrateXmlRequest_AddVendor(NameValueCollection VendorData)
        {
            System.Text.StringBuilder Qstrxml = new System.Text.StringBuilder();
            Qstrxml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            Qstrxml.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
            Qstrxml.Append("<QBXML>");
            Qstrxml.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
            Qstrxml.Append("<VendorAddRq>");
            Qstrxml.Append("<VendorAdd>");
            if (VendorData["Name"] != null)
                Qstrxml.Append("<Name>" + XmlText(VendorData["Name"].ToString()) + "</Name>");
            if (VendorData["IsActive"] != null)
                Qstrxml.Append("<IsActive>" + XmlText(VendorData["IsActive"].ToString()) + "</IsActive>");
            // The ParentRef key carries a ListID, which is wrapped in a ParentRef element.
            if (VendorData["ParentRef"] != null)
            {
                Qstrxml.Append("<ParentRef>");
                Qstrxml.Append("<ListID>" + XmlText(VendorData["ParentRef"].ToString()) + "</ListID>");
                Qstrxml.Append("</ParentRef>");
            }
            if (VendorData["CompanyName"] != null)
                Qstrxml.Append("<CompanyName>" + XmlText(VendorData["CompanyName"].ToString()) + "</CompanyName>");
            if (VendorData["Salutation"] != null)
                Qstrxml.Append("<Salutation>" + XmlText(VendorData["Salutation"].ToString()) + "</Salutation>");
            if (VendorData["FirstName"] != null)
                Qstrxml.Append("<FirstName>" + XmlText(VendorData["FirstName"].ToString()) + "</FirstName>");
            if (VendorData["LastName"] != null)
                Qstrxml.Append("<LastName>" + XmlText(VendorData["LastName"].ToString()) + "</LastName>");
            if (VendorData["JobTitle"] != null)
                Qstrxml.Append("<JobTitle>" + XmlText(VendorData["JobTitle"].ToString()) + "</JobTitle>");

            // BillAddress acts only as a switch, and its value is never written. When it is
            // present, the B-prefixed keys fill a VendorAddress element. If none of them are
            // present, an empty VendorAddress is sent.
            if (VendorData["BillAddress"] != null)
            {
                Qstrxml.Append("<VendorAddress>");
                if (VendorData["BAddr1"] != null)
                    Qstrxml.Append("<Addr1>" + XmlText(VendorData["BAddr1"].ToString()) + "</Addr1>");
                if (VendorData["BAddr2"] != null)
                    Qstrxml.Append("<Addr2>" + XmlText(VendorData["BAddr2"].ToString()) + "</Addr2>");
                if (VendorData["BCity"] != null)
                    Qstrxml.Append("<City>" + XmlText(VendorData["BCity"].ToString()) + "</City>");
                if (VendorData["BState"] != null)
                    Qstrxml.Append("<State>" + XmlText(VendorData["BState"].ToString()) + "</State>");
                if (VendorData["BPostalCode"] != null)
                    Qstrxml.Append("<PostalCode>" + XmlText(VendorData["BPostalCode"].ToString()) + "</PostalCode>");
                if (VendorData["BCountry"] != null)
                    Qstrxml.Append("<Country>" + XmlText(VendorData["BCountry"].ToString()) + "</Country>");
                if (VendorData["BNote"] != null)
                    Qstrxml.Append("<Note>" + XmlText(VendorData["BNote"].ToString()) + "</Note>");
                Qstrxml.Append("</VendorAddress>");
            }
            // ShipAddress works the same way. The S-prefixed keys fill a ShipAddress element, and
            // there is no note field.
            if (VendorData["ShipAddress"] != null)
            {
                Qstrxml.Append("<ShipAddress>");
                if (VendorData["SAddr1"] != null)
                    Qstrxml.Append("<Addr1>" + XmlText(VendorData["SAddr1"].ToString()) + "</Addr1>");
                if (VendorData["SAddr2"] != null)
                    Qstrxml.Append("<Addr2>" + XmlText(VendorData["SAddr2"].ToString()) + "</Addr2>");
                if (VendorData["SCity"] != null)
                    Qstrxml.Append("<City>" + XmlText(VendorData["SCity"].ToString()) + "</City>");
                if (VendorData["SState"] != null)
                    Qstrxml.Append("<State>" + XmlText(VendorData["SState"].ToString()) + "</State>");
                if (VendorData["SPostalCode"] != null)
                    Qstrxml.Append("<PostalCode>" + XmlText(VendorData["SPostalCode"].ToString()) + "</PostalCode>");
                if (VendorData["SCountry"] != null)
                    Qstrxml.Append("<Country>" + XmlText(VendorData["SCountry"].ToString()) + "</Country>");
                Qstrxml.Append("</ShipAddress>");
            }
            if (VendorData["Phone"] != null)
                Qstrxml.Append("<Phone>" + XmlText(VendorData["Phone"].ToString()) + "</Phone>");
            if (VendorData["AltPhone"] != null)
                Qstrxml.Append("<AltPhone>" + XmlText(VendorData["AltPhone"].ToString()) + "</AltPhone>");
            if (VendorData["Fax"] != null)
                Qstrxml.Append("<Fax>" + XmlText(VendorData["Fax"].ToString()) + "</Fax>");
            if (VendorData["Email"] != null)
                Qstrxml.Append("<Email>" + XmlText(VendorData["Email"].ToString()) + "</Email>");
            if (VendorData["Cc"] != null)
                Qstrxml.Append("<Cc>" + XmlText(VendorData["Cc"].ToString()) + "</Cc>");
            // The website is sent as an AdditionalContactRef with the fixed ContactName "Website",
            // not as its own element.
            if (VendorData["Website"] != null)
            {
                Qstrxml.Append("<AdditionalContactRef>");
                Qstrxml.Append("<ContactName>Website</ContactName>");
                Qstrxml.Append("<ContactValue>" + XmlText(VendorData["Website"].ToString()) + "</ContactValue>");
                Qstrxml.Append("</AdditionalContactRef>");
            }
            if (VendorData["Notes"] != null)
                Qstrxml.Append("<Notes>" + XmlText(VendorData["Notes"].ToString()) + "</Notes>");
            Qstrxml.Append("</VendorAdd>");
            Qstrxml.Append("</VendorAddRq>");
            Qstrxml.Append("</QBXMLMsgsRq>");
            Qstrxml.Append("</QBXML>");

            return Qstrxml.ToString();
        }

        #endregion AddVendor In QB
    }
}
