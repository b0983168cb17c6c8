/*
 * Pulls every item list from the company file over qbXML and loads it into the shared
 * HelpClass.dtItem table. RetrieveAllItems calls BuildRetrieveItemsRequest to write one message
 * holding eight item queries and sends it through QBDConnection.Process_QBRequest. It then hands
 * the reply to ExtractXMLResponseItem_Retrieve, which walks each item kind with XPath and adds one
 * row per item through AddRow. The request, reply, result collection and row count live in static
 * fields, so each call overwrites the last and concurrent calls share them. RetrieveAllItems_Raw
 * stops after the send and returns the reply text unparsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QBDCls;

public static class QBDAllItems_Retrieve
{
  /// <summary>
  /// Holds entries only under the key "Status". GetDicResult returns it, which is how callers of
  /// RetrieveAllItems_Raw see a caught error.
  /// </summary>
  private static NameValueCollection dicResult = new NameValueCollection();
  /// <summary>
  /// Last request and reply text, public so callers can inspect the exchange. If the build throws,
  /// both stay empty; if the send throws, only QBRequest is set.
  /// </summary>
  public static string QBRequest = "";
  public static string QBResponse = "";
  private static string Message = "";
  /// <summary>
  /// Rows added by the latest parse, read through GetCountAdd; only ExtractXMLResponseItem_Retrieve
  /// resets it.
  /// </summary>
  private static int _countAdd;

  /// <summary>
  /// Resets per-call state before each request. _countAdd is left alone, so after a failed send
  /// GetCountAdd still reports the previous parse.
  /// </summary>
  private static void ClearVariables()
  {
    dicResult = new NameValueCollection();
    QBRequest = "";
    QBResponse = "";
    Message = "";
  }

  /// <summary>
  /// Builds the request, sends it, and fills the shared item table from the reply. The returned
  /// collection is the class's static dicResult. A new one is started at every call, so the
  /// caller's reference keeps its values. It holds a "Status" entry only when an error was
  /// caught.
  /// </summary>
  public static NameValueCollection RetrieveAllItems(NameValueCollection retdata)
  {
    ClearVariables();
    try
    {
      // A build or send exception goes to the catch below before the parser runs, so the item
      // table keeps the previous run's rows.
      QBRequest = BuildRetrieveItemsRequest(retdata);
      QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Items", "Retrieve All");
      Message = "";
      // Unparsable reply text makes LoadXml throw inside the parser after Clear_Intialize_Table
      // has run, so the caught Status entry comes with the table already re-initialised.
      if (!Message.Contains("Error:"))
        ExtractXMLResponseItem_Retrieve(QBResponse);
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
  /// Same build and send as RetrieveAllItems, without parsing, so the item table and count are
  /// untouched. On an exception it returns the literal "No Result" and records the message in
  /// dicResult.
  /// </summary>
  public static string RetrieveAllItems_Raw(NameValueCollection retdata)
  {
    ClearVariables();
    try
    {
      QBRequest = BuildRetrieveItemsRequest(retdata);
      QBResponse = QBDConnection.Process_QBRequest(QBRequest, "Items", "Retrieve All");
      return QBResponse;
    }
    catch (Exception ex)
    {
      dicResult.Add("Status", "Error :" + ex.Message);
    }
    return "No Result";
  }

  /// <summary>
  /// Writes eight queries, with request IDs 0 to 7, into one QBXMLMsgsRq, one query per item kind.
  /// Each asks for active and inactive items with OwnerID 0. With continueOnError, one failing
  /// query does not stop the rest, and the parser reads each kind separately.
  /// </summary>
  public static string BuildRetrieveItemsRequest(NameValueCollection retdata)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
    stringBuilder.Append("<?qbxml version=\"" + HelpClass.QBVersion + "\"?>");
    stringBuilder.Append("<QBXML>");
    stringBuilder.Append("<QBXMLMsgsRq onError=\"continueOnError\">");
    stringBuilder.Append("<ItemInventoryQueryRq requestID=\"0\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    // The date range is added only when FromModifiedDate is present, so a ToModifiedDate on its
    // own is ignored. Values are copied in as given. Example: FromModifiedDate "a" with no
    // ToModifiedDate yields
    // <ActiveStatus>All</ActiveStatus><FromModifiedDate>a</FromModifiedDate><OwnerID>0</OwnerID>.
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemInventoryQueryRq>");
    stringBuilder.Append("<ItemInventoryAssemblyQueryRq requestID = \"1\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    // Same optional date range as the first query. Each of the eight blocks repeats it, so a
    // change to the filter must be made in all of them.
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemInventoryAssemblyQueryRq>");
    stringBuilder.Append("<ItemOtherChargeQueryRq requestID = \"2\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemOtherChargeQueryRq>");
    stringBuilder.Append("<ItemNonInventoryQueryRq requestID = \"3\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemNonInventoryQueryRq>");
    stringBuilder.Append("<ItemGroupQueryRq requestID = \"4\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemGroupQueryRq>");
    stringBuilder.Append("<ItemServiceQueryRq requestID = \"5\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemServiceQueryRq>");
    stringBuilder.Append("<ItemDiscountQueryRq requestID = \"6\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemDiscountQueryRq>");
    stringBuilder.Append("<ItemSalesTaxQueryRq requestID = \"7\">");
    stringBuilder.Append("<ActiveStatus>All</ActiveStatus>");
    if (retdata["FromModifiedDate"] != null)
    {
      if (retdata["FromModifiedDate"] != null)
        stringBuilder.Append("<FromModifiedDate>" + retdata["FromModifiedDate"] + "</FromModifiedDate>");
      if (retdata["ToModifiedDate"] != null)
        stringBuilder.Append("<ToModifiedDate>" + retdata["ToModifiedDate"] + "</ToModifiedDate>");
    }
    stringBuilder.Append("<OwnerID>0</OwnerID>");
    stringBuilder.Append("</ItemSalesTaxQueryRq>");
    stringBuilder.Append("</QBXMLMsgsRq>");
    stringBuilder.Append("</QBXML>");
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Parses the reply in eight independent try blocks, one per item kind, in request order. A Ret
  /// element lacking IsActive, Name, ListID or EditSequence throws NullReferenceException, and the
  /// empty catch swallows it. That ends the loop for that kind but keeps rows already added and
  /// lets the next kind run.
  /// </summary>
  public static void ExtractXMLResponseItem_Retrieve(string XMLResponse)
  {
    // Counter and table are reset before LoadXml, which sits outside every try, so unparsable text
    // propagates to the caller after the reset.
    _countAdd = 0;
    HelpClass.Clear_Intialize_Table("RI");
    string Price = "0";
    string ACTIVE = "";
    XmlDocument xmlDocument = new XmlDocument();
    xmlDocument.LoadXml(XMLResponse);
    XmlNodeList xmlNodeList = null;
    try
    {
      // The // steps match at any depth, so Ret elements are found whether or not they sit
      // directly under their Rs element.
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemInventoryQueryRs//ItemInventoryRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          // Reset per item, so a missing SalesPrice yields "0" rather than the previous item's
          // price.
          Price = "0";
          if (selectNode["SalesPrice"] != null)
            Price = selectNode["SalesPrice"].InnerXml;
          ACTIVE = selectNode["IsActive"].InnerXml;
          // ListID and EditSequence are trimmed here; Name is trimmed in AddRow. InnerXml keeps
          // entity escapes such as &amp; as written, unlike InnerText.
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemInventory", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemInventoryAssemblyQueryRs//ItemInventoryAssemblyRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          Price = "0";
          if (selectNode["SalesPrice"] != null)
            Price = selectNode["SalesPrice"].InnerXml;
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemInventoryAssembly", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemOtherChargeQueryRs//ItemOtherChargeRet");
      // For other-charge, non-inventory and service items, the price is read only when
      // SalesOrPurchase is present; IsActive is read for every item.
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          Price = "0";
          if (selectNode["SalesOrPurchase"] != null)
          {
            // Price is looked up only as a direct child of SalesOrPurchase; an item with no such
            // child keeps "0".
            if (selectNode["SalesOrPurchase"].SelectSingleNode("Price") != null)
              Price = selectNode["SalesOrPurchase"].SelectSingleNode("Price").InnerXml;
          }
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemOtherCharge", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemNonInventoryQueryRs//ItemNonInventoryRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          Price = "0";
          if (selectNode["SalesOrPurchase"] != null)
          {
            if (selectNode["SalesOrPurchase"].SelectSingleNode("Price") != null)
              Price = selectNode["SalesOrPurchase"].SelectSingleNode("Price").InnerXml;
          }
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemNonInventory", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemGroupQueryRs//ItemGroupRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          // Groups read no price field, so their Price column is always "0".
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemGroup", selectNode["EditSequence"].InnerXml.Trim(), "0", ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemServiceQueryRs//ItemServiceRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          Price = "0";
          if (selectNode["SalesOrPurchase"] != null)
          {
            if (selectNode["SalesOrPurchase"].SelectSingleNode("Price") != null)
              Price = selectNode["SalesOrPurchase"].SelectSingleNode("Price").InnerXml;
          }
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemService", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemDiscountQueryRs//ItemDiscountRet");
      if (xmlNodeList.Count > 0)
      {
        foreach (XmlNode selectNode in xmlNodeList)
        {
          Price = "0";
          // For discount rows the Price column holds the percent as text, e.g. DiscountRatePercent
          // "10.0" is stored as "10.0"; without that element it stores "0".
          if (selectNode["DiscountRatePercent"] != null)
            Price = selectNode["DiscountRatePercent"].InnerXml;
          ACTIVE = selectNode["IsActive"].InnerXml;
          AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "ItemDiscount", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
        }
      }
    }
    catch
    {
    }
    try
    {
      xmlNodeList = xmlDocument.SelectNodes("//QBXML//QBXMLMsgsRs//ItemSalesTaxQueryRs//ItemSalesTaxRet");
      // This is the last kind, so returning early when nothing matches skips nothing.
      if (xmlNodeList.Count <= 0)
        return;
      foreach (XmlNode selectNode in xmlNodeList)
      {
        Price = "0";
        // For sales tax rows the Price column carries TaxRate.
        if (selectNode["TaxRate"] != null)
          Price = selectNode["TaxRate"].InnerXml;
        ACTIVE = selectNode["IsActive"].InnerXml;
        AddRow(selectNode["Name"].InnerXml, selectNode["ListID"].InnerXml.Trim(), "SalesTaxItem", selectNode["EditSequence"].InnerXml.Trim(), Price, ACTIVE);
      }
    }
    catch
    {
    }
  }

  /// <summary>
  /// Typed alternative that deserializes the whole reply with XmlSerializer but reads only
  /// non-inventory items, returning at the first missing level. It does not reset _countAdd, so the
  /// count keeps growing from the last parse.
  /// </summary>
  private static void ExtractXMLResponseItem(string XMLResponse)
  {
    HelpClass.Clear_Intialize_Table("RI");
    string Price = "0";
    string ACTIVE = "";
    XmlSerializer xmlSerializer = new XmlSerializer(typeof (QBDCls.XML.QBXML));
    using (TextReader textReader = new StringReader(XMLResponse))
    {
      QBDCls.XML.QBXML qbxml = (QBDCls.XML.QBXML) xmlSerializer.Deserialize(textReader);
      if (qbxml.QBXMLMsgsRs == null)
        return;
      QBDCls.XML.QBXMLQBXMLMsgsRs qbxmlMsgsRs = qbxml.QBXMLMsgsRs;
      if (qbxmlMsgsRs.ItemNonInventoryQueryRs == null)
        return;
      QBDCls.XML.QBXMLQBXMLMsgsRsItemNonInventoryQueryRs nonInventoryQueryRs = qbxmlMsgsRs.ItemNonInventoryQueryRs;
      if (nonInventoryQueryRs.ItemNonInventoryRet == null || nonInventoryQueryRs.ItemNonInventoryRet.Count() <= 0)
        return;
      foreach (QBDCls.XML.QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRet nonInventoryRet in nonInventoryQueryRs.ItemNonInventoryRet)
      {
        Price = "0";
        if (nonInventoryRet.SalesOrPurchase != null)
        {
          Price = nonInventoryRet.SalesOrPurchase.Price.ToString();
          ACTIVE = nonInventoryRet.IsActive.ToString();
        }
        AddRow(nonInventoryRet.Name, nonInventoryRet.ListID.Trim(), "ItemNonInventory", nonInventoryRet.EditSequence.Trim(), Price, ACTIVE);
      }
    }
  }

  /// <summary>
  /// Returns the static collection itself, so it reflects only the most recent call.
  /// </summary>
  public static NameValueCollection GetDicResult() => dicResult;

  public static int GetCountAdd() => _countAdd;

  /// <summary>
  /// Appends one row to HelpClass.dtItem by column position: name, list ID, item kind, edit
  /// sequence, price, active flag. Every value is a string, so the first six columns of dtItem must
  /// accept them in this order. Price is "0" text, not a number, for items without one.
  /// </summary>
  private static void AddRow(
    string Name,
    string ID,
    string Type,
    string EditSequence,
    string Price,
    string ACTIVE)
  {
    ++_countAdd;
    DataRow row = HelpClass.dtItem.NewRow();
    row[0] = Name.Trim();
    row[1] = ID;
    row[2] = Type;
    row[3] = EditSequence;
    row[4] = Price;
    row[5] = ACTIVE;
    HelpClass.dtItem.Rows.Add(row);
  }
}
