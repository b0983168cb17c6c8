using System;
using System.Globalization;
using System.IO;
using QBDCls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QBDCls.Tests
{
    /// <summary>
    /// Each test gets its own copy of the sample company and its own log folder, and starts with
    /// no open session, as the library's static state is shared by every test.
    /// </summary>
    public abstract class CompanyTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "qbdcls-" + Guid.NewGuid().ToString("N")) + "/";

        protected CompanyTest()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(Folder);
            HelpClass.SetFolderPath(Folder);
            QBDConnection.Close_QBConnection();
            HelpClass.QBVersion = "16.0";
            HelpClass.QBCompanyFile = Folder + "company.xml";
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCompany.xml"), HelpClass.QBCompanyFile);
        }

        /// <summary>Replaces the company with one holding only the given records.</summary>
        protected void UseCompany(string records)
        {
            QBDConnection.Close_QBConnection();
            HelpClass.QBCompanyFile = Folder + "small.xml";
            File.WriteAllText(HelpClass.QBCompanyFile, "<QBCompany>" + records + "</QBCompany>");
        }

        public void Dispose()
        {
            QBDConnection.Close_QBConnection();
            Directory.Delete(Folder, true);
        }
    }
}
