/*
 * Exercises the list loaders and lookups of QBDAccount, QBDAllItems_Retrieve, QBDSalesTaxCode and
 * QBDClass against company data. Each loader takes an empty or filtered NameValueCollection and
 * returns a status dictionary. It also fills a shared static DataTable on HelpClass (dtAccount,
 * dtItem, dtSalesTaxCode or dtClass), which the tests then read row by row. Some tests pass their
 * own company XML to UseCompany to reach parent and child cases. The add and modify test depends
 * on reading back the ListID and EditSequence each call returns.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QBDCls;
using QBDCls.QBClass;
using QBSyncData.QBClass;
using Xunit;

namespace QBDCls.Tests
{
    public class ListTests : CompanyTest
    {
        /// <summary>
        /// The default data has six accounts. Electric is a sub-account whose ParentAccount column
        /// holds its parent's name, Utilities, not the parent's ListID. The _Raw variant returns
        /// the reply XML instead of a status.
        /// </summary>
        [Fact]
        public void Get_QBAccounts_FillsDtAccountWithParentOfSubAccounts()
        {
            Assert.Equal("Get Accounts", QBDAccount.Get_QBAccounts(new NameValueCollection())["Status"]);
            Assert.Equal(6, HelpClass.dtAccount.Rows.Count);
            var electric = HelpClass.dtAccount.Select("Name = 'Electric'").Single();
            Assert.Equal("Utilities", electric["ParentAccount"]);
            Assert.Equal("Expense", electric["AccountType"]);
            Assert.Contains("<Name>Checking</Name>", QBDAccount.Get_QBAccounts_Raw(new NameValueCollection()));
        }

        /// <summary>
        /// Adding an account and then filtering by FromModifiedDate must leave only that new
        /// account in dtAccount, so every default account falls outside the filter.
        /// </summary>
        [Fact]
        public void Get_QBAccounts_FromModifiedDateKeepsOnlyLaterAccounts()
        {
            QBDAccount.AddAccounts(new NameValueCollection { { "Name", "Petty Cash" }, { "AccountType", "Bank" } });
            QBDAccount.Get_QBAccounts(new NameValueCollection { { "FromModifiedDate", "2026-06-01" } });
            Assert.Equal("Petty Cash", HelpClass.dtAccount.Rows.Cast<System.Data.DataRow>().Single()["Name"]);
        }

        [Fact]
        public void CheckAccounts_Exists_ByName_MatchesUnderTheParentOrByNameAlone()
        {
            // With a parent ListID the lookup matches Electric under Utilities. ListID carries the
            // account type in brackets, as 80000006-1700000000[Expense], while ListID1 is the bare
            // id.
            var child = QBDAccount.CheckAccounts_Exists_ByName("Electric", "80000005-1700000000");
            Assert.Equal("Get Accounts", child["Status"]);
            Assert.Equal("80000006-1700000000[Expense]", child["ListID"]);
            Assert.Equal("80000006-1700000000", child["ListID1"]);

            // An empty parent with the lowercase name utilities still finds the top-level
            // Utilities account, so name matching ignores case.
            var top = QBDAccount.CheckAccounts_Exists_ByName("utilities", "");
            Assert.Equal("80000005-1700000000", top["ListID"]);
            Assert.Equal("Expense", top["AccountType"]);

            // Builds one AccountRet element and adds a ParentRef only when parent is non-null.
            // Every account built here is an Expense with EditSequence 1.
            string Account(string id, string name, string parent) => "<AccountRet><ListID>" + id + "</ListID><EditSequence>1</EditSequence><Name>" + name +
                "</Name><AccountType>Expense</AccountType>" + (parent == null ? "" : "<ParentRef><ListID>" + parent + "</ListID></ParentRef>") + "</AccountRet>";
            // Two accounts are named Rent: ListID 1 is top-level and ListID 3 sits under Office
            // (ListID 2). Asking for Rent under parent 2 must give 3, not the first match by name.
            UseCompany(Account("1", "Rent", null) + Account("2", "Office", null) + Account("3", "Rent", "2"));
            Assert.Equal("3", QBDAccount.CheckAccounts_Exists_ByName("Rent", "2")["ListID1"]);
        }

        [Fact]
        public void CheckAccounts_Exists_ByListID_FindsTheAccountOrNone()
        {
            var found = QBDAccount.CheckAccounts_Exists_ByListID("80000006-1700000000");
            Assert.Equal("Get Accounts", found["Status"]);
            Assert.Equal("80000006-1700000000", found["ListID"]);
            Assert.Equal("80000006-1700000000", found["ListID1"]);
            Assert.Equal("Expense", found["AccountType"]);
            // EditSequence comes back as the stored value 1700000000, which a later modify call
            // would need.
            Assert.Equal("1700000000", found["EditSequence"]);

            // An unknown ListID yields an error Status string rather than an exception, so callers
            // must check Status.
            Assert.Equal("Error: No Accounts Found", QBDAccount.CheckAccounts_Exists_ByListID("80000099-1700000000")["Status"]);
        }

        [Fact]
        public void AddAccounts_ThenModAccounts_WithItsEditSequence()
        {
            var added = QBDAccount.AddAccounts(new NameValueCollection { { "Name", "Petty Cash" }, { "AccountType", "Bank" } });
            Assert.Equal("Add Accounts", added["Status"]);
            Assert.Equal("Bank", added["AccountType"]);
            string listId = added["ListID"], editSequence = added["EditSequence"];
            Assert.Equal(listId, QBDAccount.CheckAccounts_Exists_ByName("Petty Cash", "")["ListID"]);

            // ModAccounts needs both the ListID and the EditSequence returned by the add. A
            // successful modify issues a new EditSequence, so any further modify must use the
            // returned one.
            var modified = QBDAccount.ModAccounts(new NameValueCollection { { "ListID", listId }, { "EditSequence", editSequence }, { "Name", "Cash Box" } });
            Assert.Equal("Update Accounts", modified["Status"]);
            Assert.Equal(listId, modified["ListID"]);
            Assert.NotEqual(editSequence, modified["EditSequence"]);
            Assert.Equal(listId, QBDAccount.CheckAccounts_Exists_ByName("Cash Box", "")["ListID"]);

            // A name holding an ampersand must be escaped in the request and still be found by the
            // same name afterwards.
            var ampersand = QBDAccount.AddAccounts(new NameValueCollection { { "Name", "R&D" }, { "AccountType", "Expense" } });
            Assert.Equal("Add Accounts", ampersand["Status"]);
            Assert.Equal(ampersand["ListID"], QBDAccount.CheckAccounts_Exists_ByName("R&D", "")["ListID"]);
        }

        [Fact]
        public void RetrieveAllItems_FillsDtItemWithEachItemsOwnTypePriceAndActiveFlag()
        {
            QBDAllItems_Retrieve.RetrieveAllItems(new NameValueCollection());
            // Each row joins Name, ListID, item type, EditSequence, price and active flag. The
            // other charge and group items show 0, the discount and sales tax items put their rate
            // in the price column, and the inactive assembly shows false.
            var rows = HelpClass.dtItem.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();
            Assert.Equal(new[]
            {
                "Widget|80000011-1700000000|ItemInventory|1700000000|10.00|true",
                "Old Widget Kit|80000012-1700000000|ItemInventoryAssembly|1700000000|25.00|false",
                "Freight|80000013-1700000000|ItemOtherCharge|1700000000|0|true",
                "Gadget|80000014-1700000000|ItemNonInventory|1700000000|7.50|true",
                "Starter Pack|80000015-1700000000|ItemGroup|1700000000|0|true",
                "Consulting|80000016-1700000000|ItemService|1700000000|100.00|true",
                "Loyalty Discount|80000017-1700000000|ItemDiscount|1700000000|10.0|true",
                "State Tax|80000018-1700000000|SalesTaxItem|1700000000|8.25|true",
            }, rows);
            // GetCountAdd reports eight, one for each row loaded by the RetrieveAllItems call
            // above.
            Assert.Equal(8, QBDAllItems_Retrieve.GetCountAdd());
            Assert.Contains("<ItemServiceRet>", QBDAllItems_Retrieve.RetrieveAllItems_Raw(new NameValueCollection()));
        }

        [Fact]
        public void ItemReplyTypes_ReadStatusCodesAboveAByte()
        {
            // Status codes 500 and 3100 do not fit in a byte, so the statusCode members of the
            // deserialized reply types must hold wider values.
            const string reply = "<QBXML><QBXMLMsgsRs><ItemServiceQueryRs requestID=\"0\" statusCode=\"500\" statusSeverity=\"Warn\" statusMessage=\"Some\"/>" +
                "<ItemDiscountQueryRs requestID=\"0\" statusCode=\"3100\" statusSeverity=\"Error\" statusMessage=\"In use\"/></QBXMLMsgsRs></QBXML>";
            var qbxml = (QBDCls.XML.QBXML)new XmlSerializer(typeof(QBDCls.XML.QBXML)).Deserialize(new StringReader(reply));
            Assert.Equal(500, qbxml.QBXMLMsgsRs.ItemServiceQueryRs.statusCode);
            Assert.Equal(3100, qbxml.QBXMLMsgsRs.ItemDiscountQueryRs.statusCode);
        }

        [Fact]
        public void Get_QBSalesTaxCode_FillsDtSalesTaxCodeThatLaterLoadsKeep()
        {
            // Loading accounts after the sales tax codes must leave dtSalesTaxCode unchanged. Its
            // rows hold a ListID, a name and an active flag.
            Assert.DoesNotContain("Error", QBDSalesTaxCode.Get_QBSalesTaxCode(new NameValueCollection())["Status"]);
            QBDAccount.Get_QBAccounts(new NameValueCollection());
            var codes = HelpClass.dtSalesTaxCode.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray));
            Assert.Equal(new[] { "80000021-1700000000|NON|true", "80000022-1700000000|TAX|true" }, codes);
        }

        [Fact]
        public void Get_SalesTaxItemId_GivesTheTaxItems()
        {
            // SalesTaxItemId is the ListID of the State Tax item that appears in the item list.
            var result = QBDSalesTaxCode.Get_SalesTaxItemId();
            Assert.Equal("Get TaxItem", result["Status"]);
            Assert.Equal("80000018-1700000000", result["SalesTaxItemId"]);
        }

        [Fact]
        public void Retrieve_QBClass_Full_FillsDtClassWithParentOfSubClasses()
        {
            // Online is a sub-class: ParentRef holds the parent's ListID, ParentRefName holds the
            // parent's name, and FullName joins the two names with a colon.
            Assert.Equal("Find Class", QBDClass.Retrieve_QBClass_Full(new NameValueCollection())["Status"]);
            var online = HelpClass.dtClass.Select("Name = 'Online'").Single();
            Assert.Equal("80000031-1700000000", online["ParentRef"]);
            Assert.Equal("Retail", online["ParentRefName"]);
            Assert.Equal("Retail:Online", online["FullName"]);
            Assert.Equal(2, HelpClass.dtClass.Rows.Count);

            // A class whose ParentRef points at a ListID missing from the list still loads. It
            // keeps that ListID and gets an empty ParentRefName.
            UseCompany("<ClassRet><ListID>2</ListID><Name>Sub</Name><ParentRef><ListID>1</ListID></ParentRef></ClassRet>");
            Assert.Equal("Find Class", QBDClass.Retrieve_QBClass_Full(new NameValueCollection())["Status"]);
            Assert.Equal("1", HelpClass.dtClass.Rows[0]["ParentRef"]);
            Assert.Equal("", HelpClass.dtClass.Rows[0]["ParentRefName"]);
        }
    }
}
