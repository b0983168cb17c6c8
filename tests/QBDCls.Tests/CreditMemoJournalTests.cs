/*
 * Exercises QBDCreditMemo and QBDJounralEntry end to end. Each test adds its own record, keeps the
 * TxnID that the add returns, and queries or modifies by it. A query gives the record's fields
 * plus its TxnLineIDs joined by commas. A Mod takes the TxnID, the EditSequence from such a query
 * and the split line ids. A second query argument is text to match, and it turns the Status from
 * Get to Find.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using QBDCls;
using Xunit;

namespace QBDCls.Tests
{
    public class CreditMemoJournalTests : CompanyTest
    {
        /// <summary>
        /// Every test below starts from this credit memo for Acme Corp, with one line. The add's
        /// Status is checked, and so is the RefNumber, which echoes DocNumber.
        /// </summary>
        private string AddCreditMemo()
        {
            // CustomerRef carries the customer's name, where the example program passes
            // CustomerRefID with a ListID.
            var added = QBDCreditMemo.Add_QBCreditMemo(new NameValueCollection
            {
                { "CustomerRef", "Acme Corp" }, { "DocNumber", "CM-1" }, { "Memo", "Return 5" }, { "ItemsInfo", "Widget=Returned=1=10.00" },
            });
            Assert.Equal("Add CreditMemo", added["Status"]);
            Assert.Equal("CM-1", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBCreditMemo_GivesTheNewTxnID()
        {
            string txnId = AddCreditMemo();
            Assert.Equal(txnId, QBDCreditMemo.Query_CreditMemo(new NameValueCollection { { "TxnID", txnId } })["TxnID"]);
        }

        [Fact]
        public void Query_CreditMemo_GetsAllOrFindsOneByRefNumberOrMemo()
        {
            string txnId = AddCreditMemo();
            // With no filters, the indexer joins repeated values with commas. So a TxnID equal to
            // this memo's id also shows that it is the only credit memo, and TxnLineID shows that
            // lines come back with it.
            var all = QBDCreditMemo.Query_CreditMemo(new NameValueCollection());
            Assert.Equal("Get CreditMemo", all["Status"]);
            Assert.Equal(txnId, all["TxnID"]);
            Assert.NotNull(all["TxnLineID"]);

            // Matching ignores case, as cm-1 finds CM-1.
            var byRef = QBDCreditMemo.Query_CreditMemo(new NameValueCollection(), "cm-1");
            Assert.Equal("Find CreditMemo", byRef["Status"]);
            Assert.Equal(txnId, byRef["TxnID"]);
            // The same text argument is also matched against the memo.
            Assert.Equal(txnId, QBDCreditMemo.Query_CreditMemo(new NameValueCollection(), "Return 5")["TxnID"]);

            var noRef = QBDCreditMemo.Add_QBCreditMemo(new NameValueCollection { { "CustomerRef", "Acme Corp" }, { "Memo", "No ref" } });
            Assert.Equal("Add CreditMemo", noRef["Status"]);
            var byMemo = QBDCreditMemo.Query_CreditMemo(new NameValueCollection { { "TxnID", noRef["TxnID"] } }, "no ref");
            Assert.Equal("Find CreditMemo", byMemo["Status"]);
            // A memo added without DocNumber yields an empty RefNumber, not a missing entry.
            Assert.Equal("", byMemo["RefNumber"]);
        }

        [Fact]
        public void Mod_CreditMemo_UpdatesTheQueriedCreditMemo()
        {
            string txnId = AddCreditMemo();
            var got = QBDCreditMemo.Query_CreditMemo(new NameValueCollection { { "TxnID", txnId } });
            var lines = got["TxnLineID"].Split(',').ToList();
            var modified = QBDCreditMemo.Mod_CreditMemo(new NameValueCollection
            {
                { "TxnID", txnId }, { "EditSequence", got["EditSequence"] }, { "ItemsInfo", "Widget=Returned=2=10.00^Consulting=Refund=1=5.00" },
            }, lines);
            Assert.Equal("Update CreditMemo", modified["Status"]);
            Assert.Equal(txnId, modified["TxnID"]);
            // One queried line id went in with two entries, and the credit memo then holds two
            // lines.
            Assert.Equal(2, QBDCreditMemo.Query_CreditMemo(new NameValueCollection { { "TxnID", txnId } })["TxnLineID"].Split(',').Length);
        }

        private string AddJournal(string itemsInfo)
        {
            var added = QBDJounralEntry.Add_QBJournalEntry(new NameValueCollection
            {
                { "DocNumber", "JE-1" }, { "TxnDate", "2026-12-01" }, { "Memo", "Accrual" }, { "ItemsInfo", itemsInfo },
            });
            Assert.Equal("Add Journal", added["Status"]);
            Assert.Equal("JE-1", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBJournalEntry_GivesTheNewTxnID()
        {
            string txnId = AddJournal("Debit=Utilities==75.00^Credit=Checking==75.00");
            Assert.Equal(txnId, QBDJounralEntry.Query_QBJournalEntry(new NameValueCollection { { "RefNumber", "JE-1" } })["TxnID"]);

            // Without DocNumber, TxnDate or Memo the add still succeeds, with an empty RefNumber.
            var bare = QBDJounralEntry.Add_QBJournalEntry(new NameValueCollection { { "ItemsInfo", "Debit=Utilities==5.00^Credit=Checking==5.00" } });
            Assert.Equal("Add Journal", bare["Status"]);
            Assert.Equal("", bare["RefNumber"]);
            Assert.Equal("Get Journal", QBDJounralEntry.Query_QBJournalEntry(new NameValueCollection { { "TxnID", bare["TxnID"] } })["Status"]);
        }

        [Fact]
        public void Query_QBJournalEntry_GivesDebitLinesBeforeCreditLines()
        {
            string txnId = AddJournal("Credit=Checking==75.00^Debit=Utilities==75.00");
            var got = QBDJounralEntry.Query_QBJournalEntry(new NameValueCollection { { "TxnID", txnId } });
            Assert.Equal("Get Journal", got["Status"]);
            var reply = new XmlDocument();
            // QBResponse holds the raw reply of the last call, here the query's.
            reply.LoadXml(QBDJounralEntry.QBResponse);
            string debit = reply.SelectSingleNode("//JournalDebitLine/TxnLineID").InnerText, credit = reply.SelectSingleNode("//JournalCreditLine/TxnLineID").InnerText;
            // The entries were given credit first, yet TxnLineID lists the debit line's id before
            // the credit's.
            Assert.Equal(debit + "," + credit, got["TxnLineID"]);

            // FromTxnDate on its own returns an empty collection, without even a Status entry.
            Assert.Empty(QBDJounralEntry.Query_QBJournalEntry(new NameValueCollection { { "FromTxnDate", "2026-01-01" } }));
        }

        [Fact]
        public void Modify_QBJournalEntry_UpdatesTheQueriedLines()
        {
            string txnId = AddJournal("Debit=Utilities==75.00^Credit=Checking==75.00");
            var got = QBDJounralEntry.Query_QBJournalEntry(new NameValueCollection { { "TxnID", txnId } });
            var lines = got["TxnLineID"].Split(',').ToList();
            // Line changes go under JournalLineMod here rather than ItemsInfo.
            var modified = QBDJounralEntry.Modify_QBJournalEntry(new NameValueCollection
            {
                { "TxnID", txnId }, { "EditSequence", got["EditSequence"] }, { "Memo", "Accrual" },
                { "JournalLineMod", "Debit=Utilities==80.00^Credit=Checking==80.00" },
            }, lines);
            Assert.Equal("Update Journal", modified["Status"]);
            Assert.Equal(txnId, modified["TxnID"]);
            // The raw reply of the Mod carries the new amount.
            Assert.Contains("<Amount>80.00</Amount>", QBDJounralEntry.QBResponse);
        }
    }
}
