/*
 * Exercises receive payments, bills, check and credit bill payments, and vendor credits. Each test
 * first adds a transaction through a helper that asserts the add succeeded and returns the TxnID.
 * The test then queries, modifies or pays that transaction. Results come back as a status
 * dictionary or through dicResult, and list queries fill the shared HelpClass tables dtQBMaster
 * and dtBillPay. Modify calls need an EditSequence, and for bills also a TxnLineID, read from a
 * prior query. Some tests inspect the text each class keeps in its static QBResponse after a call.
 */
using System.Collections.Specialized;
using System.Linq;
using libQBdll;
using QBDCls;
using QBDCls.QBClass;
using Xunit;

namespace QBDCls.Tests
{
    public class PaymentBillTests : CompanyTest
    {
        private string AddPayment()
        {
            // The customer is given by name, and DocNumber comes back as RefNumber.
            var added = QBDReceivePayments.Add_QBReceiptPayments(new NameValueCollection
            {
                { "CustomerRef", "Acme Corp" }, { "DocNumber", "PAY-1" }, { "TotalAmt", "100.00" }, { "PrivateNote", "Check 123" },
            });
            Assert.Equal("Add ReceiptPayments", added["Status"]);
            Assert.Equal("PAY-1", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBReceiptPayments_GivesTheNewTxnID()
        {
            string txnId = AddPayment();
            // The second argument is a search text. Together with a TxnID filter, the lookup for
            // PAY-1 must give back the same TxnID.
            Assert.Equal(txnId, QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection { { "TxnID", txnId } }, "PAY-1").dicResult["TxnID"]);

            // An ampersand and angle brackets in the customer and the memo must be escaped in the
            // request and still match unescaped when searched later.
            var ampersand = QBDReceivePayments.Add_QBReceiptPayments(new NameValueCollection { { "CustomerRef", "Lee & Sons" }, { "PrivateNote", "Cash <5 & 6>" } });
            Assert.Equal("Add ReceiptPayments", ampersand["Status"]);
            Assert.Equal(ampersand["TxnID"], QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection(), "Cash <5 & 6>").dicResult["TxnID"]);
        }

        [Fact]
        public void Query_QBReceivePayments_FillsDtQBMaster()
        {
            string txnId = AddPayment();
            // A query with no search text lists payments into dtQBMaster and reports the Find
            // Invoice status. TotalAmt lands in total_amount and PrivateNote in Memo.
            var result = QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection());
            Assert.Equal("Find Invoice", result.dicResult["Status"]);
            var row = HelpClass.dtQBMaster.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(txnId, row["TxnID"]);
            Assert.Equal("Acme Corp", row["CustomerFullName"]);
            Assert.Equal("100.00", row["total_amount"]);
            Assert.Equal("Check 123", row["Memo"]);
        }

        [Fact]
        public void Query_QBReceivePayments_FindsOneByRefNumberOrMemo()
        {
            string txnId = AddPayment();
            // The search text matches either RefNumber, ignoring case as pay-1 shows, or the memo.
            // A single match reports Get ReceiptPayments.
            var byRef = QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection(), "pay-1").dicResult;
            Assert.Equal("Get ReceiptPayments", byRef["Status"]);
            Assert.Equal(txnId, byRef["TxnID"]);
            Assert.Equal(txnId, QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection(), "Check 123").dicResult["TxnID"]);
        }

        [Fact]
        public void Mod_QBReceiptPayments_UpdatesThePayment()
        {
            string txnId = AddPayment();
            // EditSequence is read from a query first because the modify request needs the current
            // value.
            string editSequence = QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection { { "TxnID", txnId } }, "PAY-1").dicResult["EditSequence"];
            var modified = QBDReceivePayments.Mod_QBReceiptPayments(new NameValueCollection { { "TxnID", txnId }, { "EditSequence", editSequence }, { "TotalAmt", "90.00" } });
            Assert.Equal("Update ReceiptPayments", modified["Status"]);
            // Re-querying refills dtQBMaster so the changed total of 90.00 can be read back.
            QBDReceivePayments.Query_QBReceivePayments(new NameValueCollection());
            Assert.Equal("90.00", HelpClass.dtQBMaster.Rows[0]["total_amount"]);
        }

        private string AddBill()
        {
            // The vendor is given by ListID. ItemsInfo holds '='-separated parts: an item ListID,
            // a text and two numbers. The modify test shows the last number, 4.00, is the line
            // cost.
            var added = QBDBill.Add_QBBill(new NameValueCollection
            {
                { "VendorListId", "80000061-1700000000" }, { "RefNumber", "B-1" }, { "ItemsInfo", "80000011-1700000000=Widgets=10=4.00" },
            });
            Assert.Equal("Add Bill", added["Status"]);
            Assert.Equal("B-1", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBBill_GivesTheNewTxnID()
        {
            string txnId = AddBill();
            Assert.Equal(txnId, QBDBill.Query_QBBill(new NameValueCollection { { "TxnID", txnId } })["TxnID"]);
        }

        [Fact]
        public void Query_QBBill_GivesItsFirstLine()
        {
            string txnId = AddBill();
            var got = QBDBill.Query_QBBill(new NameValueCollection { { "TxnID", txnId } });
            Assert.Equal("Get Bill", got["Status"]);
            Assert.Equal("B-1", got["RefNumber"]);
            // TxnLineID is the id of the first line, which is needed to modify that line.
            Assert.NotEmpty(got["TxnLineID"]);

            // A bill added with the vendor by name, no RefNumber and only three ItemsInfo parts
            // still queries back. Its RefNumber is an empty string rather than missing.
            string noRef = QBDBill.Add_QBBill(new NameValueCollection { { "VendorRefID", "Bolt Supplies" }, { "ItemsInfo", "80000011-1700000000=Nuts=1" } })["TxnID"];
            var noRefGot = QBDBill.Query_QBBill(new NameValueCollection { { "TxnID", noRef } });
            Assert.Equal("Get Bill", noRefGot["Status"]);
            Assert.Equal("", noRefGot["RefNumber"]);
        }

        [Fact]
        public void Mod_QBBill_UpdatesTheLine()
        {
            string txnId = AddBill();
            var got = QBDBill.Query_QBBill(new NameValueCollection { { "TxnID", txnId } });
            // Setting TotalCost on the line must change its Amount to 45.00 while its Cost stays
            // 4.00.
            var modified = QBDBill.Mod_QBBill(new NameValueCollection
            {
                { "TxnID", txnId }, { "EditSequence", got["EditSequence"] }, { "TxnLineID", got["TxnLineID"] }, { "TotalCost", "45.00" },
            });
            Assert.Equal("Update Bill", modified["Status"]);
            Assert.Contains("<Amount>45.00</Amount>", QBDBill.QBResponse);
            Assert.Contains("<Cost>4.00</Cost>", QBDBill.QBResponse);
        }

        /// <summary>
        /// Builds a payment against one bill, naming the vendor and the bank account by name rather
        /// than by ListID.
        /// </summary>
        private NameValueCollection Payment(string billId, string refNumber, string amount)
        {
            return new NameValueCollection
            {
                { "TxnID", billId }, { "VendorRefID", "Bolt Supplies" }, { "BankAccountRefName", "Checking" }, { "RefNumber", refNumber }, { "PaymentAmount", amount },
            };
        }

        [Fact]
        public void BillPaymentCheck_Run_Add_FillsDtBillPay()
        {
            var result = QBDBillPaymentCheck.Run_Add(Payment(AddBill(), "CHK-1", "40.00"));
            Assert.Equal("Add BillPayment", result.dicResult["Status"]);
            var row = HelpClass.dtBillPay.Rows.Cast<System.Data.DataRow>().Single();
            Assert.NotEmpty((string)row["TxnID"]);
            Assert.Equal("CHK-1", row["RefNumber"]);
            Assert.Equal("40.00", row["Amount"]);
            Assert.Equal("Checking", row["BankAccountRefName"]);

            // The test expects Rows[0] to carry the new memo, so each Run_Add refills dtBillPay
            // with only the payment it added. The ampersand in the memo must also survive the
            // round trip.
            var memo = Payment(AddBill(), "CHK-2", "1.00");
            memo.Add("Memo", "Nuts & bolts");
            QBDBillPaymentCheck.Run_Add(memo);
            Assert.Equal("Nuts & bolts", HelpClass.dtBillPay.Rows[0]["Memo"]);
        }

        [Fact]
        public void PaymentsAndVendorCredits_TakeTheVendorByListIDAlone()
        {
            // Only VendorListId names the vendor here, so each request must carry a PayeeEntityRef
            // or VendorRef with just that ListID. The same collection serves both payment kinds.
            var payment = new NameValueCollection { { "TxnID", AddBill() }, { "VendorListId", "80000061-1700000000" }, { "PaymentAmount", "1.00" } };
            Assert.Equal("Add BillPayment", QBDBillPaymentCheck.Run_Add(payment).dicResult["Status"]);
            Assert.Contains("<PayeeEntityRef><ListID>80000061-1700000000</ListID></PayeeEntityRef>", QBDBillPaymentCheck.QBResponse);
            Assert.Equal("Add BillPayment", QBDBillPaymentCredit.Run_Add(payment).dicResult["Status"]);
            Assert.Contains("<PayeeEntityRef><ListID>80000061-1700000000</ListID></PayeeEntityRef>", QBDBillPaymentCredit.QBResponse);
            Assert.Equal("Add Bill", QBDVendorCredit.Add_QBBillCredit(new NameValueCollection { { "VendorListId", "80000061-1700000000" } })["Status"]);
            Assert.Contains("<VendorRef><ListID>80000061-1700000000</ListID></VendorRef>", QBDVendorCredit.QBResponse);
        }

        [Fact]
        public void BillPaymentCheck_Run_Query_ListsEachPayment()
        {
            // Before any payment exists, the query reports an error status rather than throwing.
            Assert.Equal("Error: No Invoice Found", QBDBillPaymentCheck.Run_Query(new NameValueCollection()).dicResult["Status"]);
            string bill = AddBill();
            QBDBillPaymentCheck.Run_Add(Payment(bill, "CHK-1", "40.00"));
            QBDBillPaymentCheck.Run_Add(Payment(bill, "CHK-2", "2.00"));
            Assert.Equal("Find BillPayment", QBDBillPaymentCheck.Run_Query(new NameValueCollection()).dicResult["Status"]);
            // Two payments on the same bill must be listed in the order they were added.
            Assert.Equal(new[] { "CHK-1", "CHK-2" }, HelpClass.dtBillPay.Rows.Cast<System.Data.DataRow>().Select(r => r["RefNumber"]));
        }

        [Fact]
        public void BillPaymentCredit_Run_Add_FillsDtBillPay()
        {
            var result = QBDBillPaymentCredit.Run_Add(Payment(AddBill(), "CR-1", "12.50"));
            Assert.Equal("Add BillPayment", result.dicResult["Status"]);
            var row = HelpClass.dtBillPay.Rows.Cast<System.Data.DataRow>().Single();
            Assert.NotEmpty((string)row["TxnID"]);
            Assert.Equal("CR-1", row["RefNumber"]);
            Assert.Equal("12.50", row["Amount"]);
        }

        [Fact]
        public void BillPaymentCredit_Run_Query_ListsEachPayment()
        {
            // The credit variant follows the same pattern: an error status when nothing exists,
            // then two payments listed in order.
            Assert.Equal("Error: No Invoice Found", QBDBillPaymentCredit.Run_Query(new NameValueCollection()).dicResult["Status"]);
            string bill = AddBill();
            QBDBillPaymentCredit.Run_Add(Payment(bill, "CR-1", "12.50"));
            QBDBillPaymentCredit.Run_Add(Payment(bill, "CR-2", "1.00"));
            Assert.Equal("Find BillPayment", QBDBillPaymentCredit.Run_Query(new NameValueCollection()).dicResult["Status"]);
            Assert.Equal(new[] { "CR-1", "CR-2" }, HelpClass.dtBillPay.Rows.Cast<System.Data.DataRow>().Select(r => r["RefNumber"]));
        }

        private string AddVendorCredit()
        {
            // The vendor credit add reports the same Add Bill status as a bill and takes ItemsInfo
            // in the same form.
            var added = QBDVendorCredit.Add_QBBillCredit(new NameValueCollection
            {
                { "VendorRefID", "Bolt Supplies" }, { "RefNumber", "VC-1" }, { "ItemsInfo", "80000011-1700000000=Returned=1=4.00" },
            });
            Assert.Equal("Add Bill", added["Status"]);
            Assert.Equal("VC-1", added["RefNumber"]);
            return added["TxnID"];
        }

        [Fact]
        public void Add_QBBillCredit_GivesTheNewTxnID()
        {
            string txnId = AddVendorCredit();
            Assert.Equal(txnId, QBDVendorCredit.Query_QBBillCredit(new NameValueCollection { { "TxnID", txnId } })["TxnID"]);
        }

        [Fact]
        public void Query_QBBillCredit_FindsTheVendorCredit()
        {
            string txnId = AddVendorCredit();
            var got = QBDVendorCredit.Query_QBBillCredit(new NameValueCollection { { "TxnID", txnId } });
            // The success status is compared with the class's Result_QuerySuccess value rather
            // than a literal.
            Assert.Equal(QBDVendorCredit.Result_QuerySuccess, got["Status"]);
            Assert.Equal("VC-1", got["RefNumber"]);
            Assert.NotEmpty(got["EditSequence"]);
        }
    }
}
