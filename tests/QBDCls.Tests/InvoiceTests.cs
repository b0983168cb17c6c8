/*
 * Checks QBDInvoice. An add returns the TxnID and a RefNumber taken from DocNumber. A query by
 * TxnID returns the comma-joined TxnLineIDs and the EditSequence that a Mod needs. A second query
 * argument narrows the match to the memo or the TxnID, and the unpaid listing fills
 * HelpClass.dtQBMaster.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using QBDCls;
using Xunit;

namespace QBDCls.Tests
{
    public class InvoiceTests : CompanyTest
    {
        private string AddInvoice()
        {
            // Two entries, 2 × 20.00 and 1 × 100.00, so the invoice's balance comes to 120.00.
            var added = QBDInvoice.Add_QBInvoice(new NameValueCollection
            {
                { "CustomerRef", "Acme Corp" }, { "DocNumber", "2001" }, { "Memo", "Order 77" },
                { "ItemsInfo", "$$Widget=Blue=2=20.00^$$Consulting=Setup=1=100.00" },
            });
            Assert.Equal("Add Invoice", added["Status"]);
            Assert.Equal("2001", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBInvoice_GivesTheNewTxnID()
        {
            string txnId = AddInvoice();
            Assert.Equal(txnId, QBDInvoice.Query_Invoice(new NameValueCollection { { "RefNumber", "2001" } })["TxnID"]);
        }

        [Fact]
        public void Query_Invoice_GetsLinesOrFindsTheOneToMatch()
        {
            string txnId = AddInvoice();
            var got = QBDInvoice.Query_Invoice(new NameValueCollection { { "TxnID", txnId } });
            Assert.Equal("Get Invoice", got["Status"]);
            Assert.Equal(2, got["TxnLineID"].Split(',').Length);

            // A RefNumber filter plus text matched, ignoring case, against the memo Order 77.
            var byMemo = QBDInvoice.Query_Invoice(new NameValueCollection { { "RefNumber", "2001" } }, "order 77");
            Assert.Equal("Find Invoice", byMemo["Status"]);
            Assert.Equal(txnId, byMemo["TxnID"]);
            Assert.Equal("120.00", byMemo["BalanceRemaining"]);

            // Text equal to the TxnID matches too.
            Assert.Equal(txnId, QBDInvoice.Query_Invoice(new NameValueCollection { { "TxnID", txnId } }, txnId)["TxnID"]);
            // The RefNumber finds the invoice, but text that matches nothing turns the result into
            // the no-match Status.
            Assert.Equal("Error: No Result Found", QBDInvoice.Query_Invoice(new NameValueCollection { { "RefNumber", "2001" } }, "other")["Status"]);
        }

        [Fact]
        public void Mod_Invoice_UpdatesTheQueriedInvoice()
        {
            string txnId = AddInvoice();
            var got = QBDInvoice.Query_Invoice(new NameValueCollection { { "TxnID", txnId } });
            var lines = got["TxnLineID"].Split(',').ToList();
            string editSequence = got["EditSequence"];

            // Both queried line ids go in with a single entry.
            var modified = QBDInvoice.Mod_Invoice(new NameValueCollection
            {
                { "TxnID", txnId }, { "EditSequence", editSequence }, { "Memo", "Order 78" }, { "ItemsInfo", "$$Widget=Red=3=30.00" },
            }, lines);
            Assert.Equal("Update Invoice", modified["Status"]);
            // Each Mod issues a new EditSequence, so the queried one cannot be sent again.
            Assert.NotEqual(editSequence, modified["EditSequence"]);
            Assert.Equal("Find Invoice", QBDInvoice.Query_Invoice(new NameValueCollection { { "TxnID", txnId } }, "Order 78")["Status"]);
        }

        [Fact]
        public void Retrieve_QBInvoiceUnPaid_ListsOnlyUnpaidInvoicesWithStatusAndTotal()
        {
            string Invoice(string id, string subtotal, string tax, string balance, string paid) =>
                "<InvoiceRet><TxnID>" + id + "</TxnID><TimeModified>2026-03-01T10:00:00</TimeModified><EditSequence>1</EditSequence><TxnDate>2026-03-01</TxnDate><RefNumber>" + id +
                "</RefNumber><Subtotal>" + subtotal + "</Subtotal><SalesTaxTotal>" + tax + "</SalesTaxTotal><BalanceRemaining>" + balance + "</BalanceRemaining><IsPaid>" + paid + "</IsPaid></InvoiceRet>";
            // Three invoices: one paid in full, one part paid with 5.00 tax, and one wholly open.
            UseCompany(Invoice("1", "50.00", "0.00", "0.00", "true") + Invoice("2", "100.00", "5.00", "40.00", "false") + Invoice("3", "80.00", "0.00", "80.00", "false"));

            Assert.Equal("Find Invoice", QBDInvoice.Retrieve_QBInvoiceUnPaid(new NameValueCollection())["Status"]);
            var rows = HelpClass.dtQBMaster.Rows.Cast<System.Data.DataRow>().Select(r => r["RefNumber"] + "|" + r["status"] + "|" + r["total_amount"]);
            // Invoice 1, being paid, is left out. The total adds Subtotal and SalesTaxTotal, so
            // invoice 2 reads 105.00 and, with 40.00 still open, Partially Paid. Invoice 3, fully
            // open, reads NotPaidOnly.
            Assert.Equal(new[] { "2|Partially Paid|105.00", "3|NotPaidOnly|80.00" }, rows);
        }
    }
}
