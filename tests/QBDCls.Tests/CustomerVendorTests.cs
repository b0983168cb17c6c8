/*
 * Checks the customer and vendor classes against a company holding the customer Acme Corp and the
 * vendor Bolt Supplies. Retrieves fill HelpClass.dtCustomer and dtVendor with one row per record,
 * and adds return the new record's ListID and address fields. The by-name checks return the record
 * whose name equals the text, ignoring case, even when an earlier or later record merely starts
 * with it. Customer and vendor differ in key names and status texts, so each is checked on its own
 * terms.
 */
using System.Collections.Specialized;
using System.Linq;
using QBDCls;
using Xunit;

namespace QBDCls.Tests
{
    public class CustomerVendorTests : CompanyTest
    {
        [Fact]
        public void RetrieveCustomers_FillDtCustomerWithAddressOtherAndTerms()
        {
            Assert.Equal("Find Customer", QBDCustomer.Retrieve_Customers_Full(new NameValueCollection())["Status"]);
            // Single also shows that the starting company holds just this one customer.
            var acme = HelpClass.dtCustomer.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Acme Corp", acme["Name"]);
            // The street sits in Address2; AddCustomer below shows the same shift, with the
            // person's name on the first address line.
            Assert.Equal("12 Main Street", acme["Address2"]);
            Assert.Equal("Springfield", acme["City"]);
            Assert.Equal("Front desk", acme["Other"]);
            Assert.Equal("Net 30", acme["Terms"]);

            var result = QBDCustomer.Retrieve_Customers(new NameValueCollection());
            Assert.Equal("Find Customer", result.dicResult["Status"]);
            // ProcessInfo carries a log whose text counts the customer nodes in the reply.
            Assert.Contains("Identified 1 Customer XML Nodes", result.ProcessInfo);

            Assert.Contains("<CustomerRet>", QBDCustomer.Retrieve_Customers_Full_Raw(new NameValueCollection()));
            // After the calls above, dtCustomer still has one row, so earlier calls leave no rows
            // behind.
            Assert.Single(HelpClass.dtCustomer.Rows);

            string Ext(string name, string value) => "<DataExtRet><OwnerID>0</OwnerID><DataExtName>" + name + "</DataExtName><DataExtValue>" + value + "</DataExtValue></DataExtRet>";
            // The company given here holds one customer with two custom fields; the field named
            // RTQBID fills the column of that name.
            UseCompany("<CustomerRet><ListID>1</ListID><Name>Ext</Name>" + Ext("Region", "North") + Ext("RTQBID", "77") + "</CustomerRet>");
            QBDCustomer.Retrieve_Customers_Full(new NameValueCollection());
            Assert.Equal("77", HelpClass.dtCustomer.Rows[0]["RTQBID"]);
        }

        [Fact]
        public void AddCustomer_GivesTheNewCustomersIds()
        {
            var added = QBDCustomer.AddCustomer(new NameValueCollection
            {
                { "Name", "Zed Ltd" }, { "FirstName", "Zoe" }, { "LastName", "Day" },
                { "BillAddress", "1" }, { "Addr1", "9 High Street" }, { "City", "Leeds" },
            });
            Assert.Equal("Customer Added", added["Status"]);
            // The given Addr1 moves to the second line, and the first line holds FirstName and
            // LastName.
            Assert.Equal("Zoe Day", added["Addr1"]);
            Assert.Equal("9 High Street", added["Addr2"]);
            // TimeModified appears once, so the result does not repeat that key.
            Assert.Single(added.GetValues("TimeModified"));
            Assert.Equal(added["ListID"], QBDCustomer.CheckCustomer_Exists_ByName("Zed Ltd")["ListID"]);
        }

        [Fact]
        public void CheckCustomer_Exists_ByName_ReportsTheMatchingCustomer()
        {
            string smithson = QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Smithson" } })["ListID"];
            string smith = QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Smith" } })["ListID"];
            // Smithson was added first and starts with Smith, yet the exact name wins.
            var found = QBDCustomer.CheckCustomer_Exists_ByName("Smith");
            Assert.Equal("Find Customer", found["Status"]);
            Assert.Equal(smith, found["ListID"]);
            Assert.Equal("Smith", found["FullName"]);
            Assert.Single(found.GetValues("TimeModified"));
            // Lower case still finds Smithson, so the comparison ignores case.
            Assert.Equal(smithson, QBDCustomer.CheckCustomer_Exists_ByName("smithson")["ListID"]);

            string brown = QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Brown" } })["ListID"];
            QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Browning" } });
            // Adding Brown before Browning checks the other order of a shorter and a longer name.
            Assert.Equal(brown, QBDCustomer.CheckCustomer_Exists_ByName("Brown")["ListID"]);

            // The customer no-match Status has no Error prefix, unlike the vendor one below.
            Assert.Equal("No Customer Found", QBDCustomer.CheckCustomer_Exists_ByName("Nobody")["Status"]);

            string ampersand = QBDCustomer.AddCustomer(new NameValueCollection { { "Name", "Lee & Sons" } })["ListID"];
            // An ampersand must be escaped in the XML request, so finding this name shows the
            // request went out well formed.
            Assert.Equal(ampersand, QBDCustomer.CheckCustomer_Exists_ByName("Lee & Sons")["ListID"]);
        }

        [Fact]
        public void IsValidStreetAddress_NeedsNumberStreetAndSuffix()
        {
            Assert.True(QBDCustomer.IsValidStreetAddress("Unit 4, 123 Main Street"));
            // A unit prefix before the numbered street passes, while 12 A St does not.
            Assert.False(QBDCustomer.IsValidStreetAddress("12 A St"));
        }

        [Fact]
        public void RetriveVendor_FillsDtVendor()
        {
            Assert.Equal("Retrive Vendor", QBDVendor.RetriveVendor(new NameValueCollection())["Status"]);
            var bolt = HelpClass.dtVendor.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Bolt Supplies", bolt["Name"]);
            Assert.Equal("Portsmouth", bolt["City"]);
            // IsActive is stored as the text true, not as a boolean.
            Assert.Equal("true", bolt["IsActive"]);
        }

        [Fact]
        public void CheckVendor_Exists_ByName_ReportsTheMatchingVendor()
        {
            QBDVendor.AddVendor(new NameValueCollection { { "Name", "Bolt Co" } });
            string bolt = QBDVendor.AddVendor(new NameValueCollection { { "Name", "Bolt" } })["ListID"];
            var found = QBDVendor.CheckVendor_Exists_ByName("Bolt");
            Assert.Equal("Find Vendor", found["Status"]);
            Assert.Equal(bolt, found["ListID"]);
            Assert.Equal("Bolt", found["FullName"]);

            string nut = QBDVendor.AddVendor(new NameValueCollection { { "Name", "Nut" } })["ListID"];
            QBDVendor.AddVendor(new NameValueCollection { { "Name", "Nut Co" } });
            Assert.Equal(nut, QBDVendor.CheckVendor_Exists_ByName("Nut")["ListID"]);

            Assert.Equal("Error: No Vendor Found", QBDVendor.CheckVendor_Exists_ByName("Nobody")["Status"]);
        }

        [Fact]
        public void AddVendor_GivesTheNewVendorsIds()
        {
            // Vendor address keys take a B prefix. The result returns them as Addr1 and City, with
            // the street on the first line, unlike the customer result.
            var added = QBDVendor.AddVendor(new NameValueCollection
            {
                { "Name", "Nuts Inc" }, { "CompanyName", "Nuts Inc" }, { "BillAddress", "1" }, { "BAddr1", "7 Quay" }, { "BCity", "Hull" },
            });
            Assert.Equal("Vendor Added", added["Status"]);
            Assert.Equal("7 Quay", added["Addr1"]);
            Assert.Equal("Hull", added["City"]);
            string listId = added["ListID"];
            QBDVendor.RetriveVendor(new NameValueCollection());
            // The new vendor shows up in dtVendor after the next retrieve, found by its ListID.
            Assert.Equal("Nuts Inc", HelpClass.dtVendor.Select("ListID = '" + listId + "'").Single()["Name"]);
        }
    }
}
