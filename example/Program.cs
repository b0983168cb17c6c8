/*
 * Runs one QBDCls session in the order it needs: HelpClass settings come first, then the
 * connection opens, items are read, a customer is added, an invoice is added for it by the ListID
 * its add returned, the invoice is queried by the TxnID its add returned, and the session closes.
 * Every call answers with a NameValueCollection, and its Status entry is printed.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using QBDCls;

namespace Example
{
    /// <summary>
    /// A caller's part: open the company, list its items, add a customer and an invoice for it,
    /// query the invoice and close the session.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            HelpClass.SetFolderPath(Path.Combine(Path.GetTempPath(), "qbdcls-example") + "/");
            // A first argument names the company file; without one, the sample file beside the
            // executable is used.
            HelpClass.QBCompanyFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCompany.xml");
            HelpClass.QBVersion = "16.0";

            Console.WriteLine("Session: " + QBDConnection.OpenConnection_anyMode()["Status"]);

            // The items come back in HelpClass.dtItem, not as a return value, and the loop below
            // reads that table.
            QBDAllItems_Retrieve.RetrieveAllItems(new NameValueCollection());
            Console.WriteLine("Items:");
            foreach (DataRow item in HelpClass.dtItem.Rows)
                Console.WriteLine("  " + string.Join(" | ", item.ItemArray));

            var customer = QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Example Customer" } });
            Console.WriteLine("Customer: " + customer["Status"] + ", ListID " + customer["ListID"]);

            // After the item come a description, quantity 2 and rate 20.00, which makes a line of
            // 40.00; more entries would be joined with ^.
            var invoice = QBDInvoice.Add_QBInvoice(new NameValueCollection
            {
                { "CustomerRefID", customer["ListID"] }, { "DocNumber", "EX-1" }, { "Memo", "Example order" },
                { "ItemsInfo", "$$Widget=Blue widgets=2=20.00" },
            });
            string txnId = invoice["TxnID"];
            Console.WriteLine("Invoice: " + invoice["Status"] + ", TxnID " + txnId);

            var query = QBDInvoice.Query_Invoice(new NameValueCollection { { "TxnID", txnId } });
            Console.WriteLine("Query: " + query["Status"] + ", RefNumber " + query["RefNumber"] + ", TxnLineID " + query["TxnLineID"]);

            Console.WriteLine("Close: " + QBDConnection.Close_QBConnection()["Status"]);
        }
    }
}
