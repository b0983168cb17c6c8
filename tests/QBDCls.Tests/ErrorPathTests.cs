/*
 * Covers the failure results of the QBDCls classes. A status error from QuickBooks comes back in
 * Status after the prefix " Quick Book Error:", followed by its message. A request that cannot be
 * processed gives a Status whose Error wording differs per class, and a query without a match
 * gives each class's own no-match text. A failed call returns a collection holding only its own
 * error and leaves collections returned earlier unchanged.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using libQBdll;
using QBDCls;
using QBDCls.QBClass;
using QBSyncData.QBClass;
using Xunit;

namespace QBDCls.Tests
{
    public class ErrorPathTests : CompanyTest
    {
        [Fact]
        public void Modify_WithAStaleEditSequence_ReturnsTheQuickBooksError()
        {
            var added = QBDAccount.AddAccounts(new NameValueCollection { { "Name", "Petty Cash" }, { "AccountType", "Bank" } });
            var account = new NameValueCollection { { "ListID", added["ListID"] }, { "EditSequence", added["EditSequence"] }, { "Name", "Cash Box" } };
            Assert.Equal("Update Accounts", QBDAccount.ModAccounts(account)["Status"]);
            // The first Mod changes the record's EditSequence, so resending the same collection
            // carries a stale one; the prefix keeps its leading space.
            Assert.StartsWith(" Quick Book Error:The provided edit sequence", QBDAccount.ModAccounts(account)["Status"]);
        }

        [Fact]
        public void Add_WithANameInUse_ReturnsTheQuickBooksError()
        {
            // Acme Corp is already in the company, and the duplicate-name message passes through
            // after the prefix.
            Assert.Equal(" Quick Book Error:The name \"Acme Corp\" of the list element is already in use.",
                QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Acme Corp" } })["Status"]);
        }

        [Fact]
        public void Modify_WithoutTxnIDOrEditSequence_SendsAnEmptyRequestAndReturnsAnError()
        {
            var noIds = new NameValueCollection { { "Memo", "x" } };
            // With neither TxnID nor EditSequence, each class reports a processing failure, with
            // its own spacing and wording before Process Request Exception.
            Assert.StartsWith("Error: Process Request Exception:", QBDInvoice.Mod_Invoice(noIds, new List<string>())["Status"]);
            Assert.StartsWith("Error: request built Process Request Exception:", QBDCreditMemo.Mod_CreditMemo(noIds, new List<string>())["Status"]);
            Assert.StartsWith("Error :Process Request Exception:", QBDJounralEntry.Modify_QBJournalEntry(noIds, new List<string>())["Status"]);
            Assert.StartsWith("Error: Process Request Exception:", QBDReceivePayments.Mod_QBReceiptPayments(noIds)["Status"]);
            Assert.StartsWith("Error :Process Request Exception:", QBDBill.Mod_QBBill(noIds)["Status"]);
        }

        [Fact]
        public void AFailedCall_LeavesTheEarlierResultAndReportsOnlyItsOwnError()
        {
            // These results are taken while the company can still be opened, to compare them after
            // the failures.
            var bill = QBDBill.Add_QBBill(new NameValueCollection { { "VendorRefID", "Bolt Supplies" } });
            var vendorCredit = QBDVendorCredit.Add_QBBillCredit(new NameValueCollection { { "VendorRefID", "Bolt Supplies" } });
            var customer = QBDCustomer.CheckCustomer_Exists_ByName("Acme Corp");
            var payments = QBDBillPaymentCredit.Run_Query(new NameValueCollection()).dicResult;
            var classes = QBDClass.Retrieve_QBClass_Full(new NameValueCollection());

            QBDConnection.Close_QBConnection();
            // Closing the connection and pointing HelpClass at a file that does not exist makes
            // every call below fail.
            HelpClass.QBCompanyFile = Folder + "missing.xml";
            void FailsAlone(NameValueCollection result)
            {
                Assert.StartsWith("Error", result["Status"]);
                // Status must occur once, since a repeated key would mean a leftover value joined
                // to the error.
                Assert.Single(result.GetValues("Status"));
            }
            FailsAlone(QBDBill.Add_QBBill(new NameValueCollection()));
            FailsAlone(QBDVendorCredit.Query_QBBillCredit(new NameValueCollection { { "TxnID", "1" } }));
            FailsAlone(QBDCustomer.CheckCustomer_Exists_ByName("Acme Corp"));
            FailsAlone(QBDBillPaymentCredit.Run_Query(new NameValueCollection()).dicResult);
            FailsAlone(QBDClass.Retrieve_QBClass_Full(new NameValueCollection()));
            // Only the prefix is checked for the sales tax code call.
            Assert.StartsWith("Error:", QBDSalesTaxCode.Get_QBSalesTaxCode(new NameValueCollection())["Status"]);

            // The earlier collections keep their values, so a failing call writes only into the
            // collection it returns.
            Assert.Equal("Add Bill", bill["Status"]);
            Assert.Equal("Add Bill", vendorCredit["Status"]);
            Assert.Equal("Find Customer", customer["Status"]);
            // This was already the no-match Status of a query that found no bill payments.
            Assert.Equal("Error: No Invoice Found", payments["Status"]);
            Assert.Equal("Find Class", classes["Status"]);
        }

        [Fact]
        public void Query_WithAFromDateAlone_SendsNoEmptyToDate()
        {
            var from = new NameValueCollection { { "FromModifiedDate", "2026-01-01" }, { "TxnDateRangeFilter_From", "2026-01-01" } };
            Assert.Equal("Error: No Invoice Found", QBDBillPaymentCheck.Run_Query(from).dicResult["Status"]);
            // A no-match Status rather than an error shows that no empty To date went out, since
            // an empty date element fails the whole request.
            Assert.Equal("Error: No Result Found", QBDCreditMemo.Query_CreditMemo(from)["Status"]);
        }

        [Fact]
        public void Query_ThatFindsNothing_GivesEachClassesNoMatchStatus()
        {
            var unknown = new NameValueCollection { { "TxnID", "0-0" } };
            // CheckAccounts_Exists_ByName takes a second argument, left empty here.
            Assert.Equal("Error: No Accounts Found", QBDAccount.CheckAccounts_Exists_ByName("Nobody", "")["Status"]);
            Assert.Equal("Error: No Result Found", QBDInvoice.Query_Invoice(unknown)["Status"]);
            Assert.Equal("Error: No Result Found", QBDCreditMemo.Query_CreditMemo(unknown)["Status"]);
            // Status texts must be matched as they stand, the Jounral spelling included; the
            // vendor credit shares the bill's text.
            Assert.Equal("Error: No Jounral Found", QBDJounralEntry.Query_QBJournalEntry(unknown)["Status"]);
            Assert.Equal("Error: No Result Found", QBDReceivePayments.Query_QBReceivePayments(unknown).dicResult["Status"]);
            Assert.Equal("Error: No Bill Found", QBDBill.Query_QBBill(unknown)["Status"]);
            Assert.Equal("Error: No Bill Found", QBDVendorCredit.Query_QBBillCredit(unknown)["Status"]);
        }
    }
}
