// Stand-in for QuickBooks Desktop and its QBFC16 COM library, written from the calls QBDCls makes;
// it is not their code. It keeps a company file's records and answers qbXML requests from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Interop.QBFC16
{
    /// <summary>
    /// The records of one company file, each stored as its qbXML Ret element. A file is read once
    /// per process; changes stay in memory and the file is never rewritten.
    /// </summary>
    internal class CompanyStore
    {
        private static readonly Dictionary<string, CompanyStore> Stores = new Dictionary<string, CompanyStore>();
        private static int _lastNumber;
        private readonly XElement _records;

        private CompanyStore(string path)
        {
            _records = XDocument.Load(path).Root;
        }

        public static CompanyStore Open(string path)
        {
            lock (Stores)
            {
                path = Path.GetFullPath(path);
                if (!Stores.TryGetValue(path, out var store)) Stores[path] = store = new CompanyStore(path);
                return store;
            }
        }

        /// <summary>
        /// Answers each request of the message set in order; throws on text that is not qbXML or
        /// that holds an empty date.
        /// </summary>
        public string Process(string request)
        {
            var requests = XDocument.Parse(request ?? "").Root.Element("QBXMLMsgsRq")
                ?? throw new XmlException("The request is not qbXML: it holds no QBXMLMsgsRq.");
            var responses = new XElement("QBXMLMsgsRs");
            lock (_records)
            {
                foreach (var rq in requests.Elements()) responses.Add(Answer(rq));
            }
            return new XElement("QBXML", responses).ToString(SaveOptions.DisableFormatting);
        }

        private XElement Answer(XElement rq)
        {
            string name = rq.Name.LocalName;
            var rs = new XElement(name.Substring(0, name.Length - 2) + "Rs", rq.Attribute("requestID"));
            int code = 0;
            string severity = "Info", message = "Status OK";
            try
            {
                if (name.EndsWith("QueryRq")) rs.Add(Query(rq, name.Substring(0, name.Length - 7)));
                else if (name.EndsWith("AddRq")) rs.Add(Add(rq.Elements().First(), name.Substring(0, name.Length - 5)));
                else if (name.EndsWith("ModRq")) rs.Add(Mod(rq.Elements().First(), name.Substring(0, name.Length - 5)));
                else throw new StatusError(3250, "The request " + name + " is not supported.");
                if (!rs.HasElements)
                {
                    code = 1;
                    message = "A query request did not find a matching object in QuickBooks";
                }
            }
            catch (StatusError e)
            {
                code = e.Code;
                severity = "Error";
                message = e.Message;
            }
            rs.Add(new XAttribute("statusCode", code), new XAttribute("statusSeverity", severity), new XAttribute("statusMessage", message));
            return rs;
        }

        private List<XElement> Query(XElement rq, string type)
        {
            // QuickBooks's schema check refuses an empty date, and with it the whole message set.
            if (rq.Descendants().Any(e => e.Name.LocalName.EndsWith("Date") && e.Value == ""))
                throw new XmlException("The request holds an empty date element.");
            // IncludeRetElement is never read, so every element of each record comes back;
            // QuickBooks returns only the listed elements when a query names some.
            var found = _records.Elements(type + "Ret").Where(r => Matches(r, rq));
            if (rq.Element("MaxReturned") != null) found = found.Take(int.Parse(Value(rq, "MaxReturned")));
            bool withLines = Value(rq, "IncludeLineItems") != "false" && Value(rq, "IncludeLineItems") != "0";
            var copies = found.Select(r => new XElement(r)).ToList();
            if (!withLines) copies.ForEach(c => c.Elements().Where(IsLine).Remove());
            return copies;
        }

        private static bool Matches(XElement record, XElement rq)
        {
            foreach (var id in new[] { "ListID", "TxnID", "RefNumber" })
            {
                if (rq.Elements(id).Any() && !rq.Elements(id).Any(e => e.Value == Value(record, id))) return false;
            }
            var nameFilter = rq.Element("NameFilter");
            if (nameFilter != null)
            {
                string name = (Value(record, "Name") ?? "").ToLowerInvariant(), part = Value(nameFilter, "Name").ToLowerInvariant();
                string criterion = Value(nameFilter, "MatchCriterion");
                if (!(criterion == "StartsWith" ? name.StartsWith(part) : criterion == "EndsWith" ? name.EndsWith(part) : name.Contains(part))) return false;
            }
            // ListID and ActiveStatus exclude each other in a query, so an id finds inactive records too.
            string active = Value(rq, "ActiveStatus") ?? (rq.Element("ListID") != null ? "All" : "ActiveOnly");
            if (record.Element("ListID") != null && active != "All" && (Value(record, "IsActive") != "false") != (active == "ActiveOnly")) return false;
            string paid = Value(rq, "PaidStatus");
            if (paid == "NotPaidOnly" && Value(record, "IsPaid") == "true" || paid == "PaidOnly" && Value(record, "IsPaid") != "true") return false;
            var modified = rq.Element("ModifiedDateRangeFilter") ?? rq;
            if (!InRange(Value(record, "TimeModified"), Value(modified, "FromModifiedDate"), Value(modified, "ToModifiedDate"))) return false;
            return rq.Elements("TxnDateRangeFilter").All(f => InRange(Value(record, "TxnDate"), Value(f, "FromTxnDate"), Value(f, "ToTxnDate")));
        }

        /// <summary>
        /// Compares at the precision of each bound, so a bound that is a date alone takes in the
        /// whole day; an absent bound is no bound.
        /// </summary>
        private static bool InRange(string value, string from, string to)
        {
            value = value ?? "";
            return (string.IsNullOrEmpty(from) || string.CompareOrdinal(Cut(value, from), from) >= 0)
                && (string.IsNullOrEmpty(to) || string.CompareOrdinal(Cut(value, to), to) <= 0);
        }

        private static string Cut(string value, string bound)
        {
            return value.Length > bound.Length ? value.Substring(0, bound.Length) : value;
        }

        /// <summary>
        /// References such as CustomerRef are copied without a check that they name a record,
        /// unlike QuickBooks, which refuses an Add whose reference finds nothing.
        /// </summary>
        private XElement Add(XElement add, string type)
        {
            string name = Value(add, "Name"), now = Now();
            var ret = new XElement(type + "Ret");
            if (name != null)
            {
                if (_records.Elements(type + "Ret").Any(r => string.Equals(Value(r, "Name"), name, StringComparison.OrdinalIgnoreCase)))
                    throw new StatusError(3100, "The name \"" + name + "\" of the list element is already in use.");
                ret.Add(new XElement("ListID", NewId()));
            }
            else ret.Add(new XElement("TxnID", NewId()));
            ret.Add(new XElement("TimeCreated", now), new XElement("TimeModified", now), new XElement("EditSequence", NewNumber()));
            if (name == null) ret.Add(new XElement("TxnNumber", _records.Elements().Count(r => r.Element("TxnID") != null) + 1));
            foreach (var field in add.Elements()) ret.Add(AsRet(field));
            if (name != null)
            {
                ret.Add(new XElement("FullName", name));
                if (ret.Element("IsActive") == null) ret.Add(new XElement("IsActive", "true"));
            }
            else if (ret.Element("TxnDate") == null) ret.Add(new XElement("TxnDate", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
            if (type == "Invoice")
            {
                string subtotal = Money(ret.Elements("InvoiceLineRet").Sum(l => l.Element("Amount") != null ? Number(Value(l, "Amount")) : Number(Value(l, "Quantity")) * Number(Value(l, "Rate"))));
                // Sales tax is always 0.00 in this stub, so the balance equals the subtotal;
                // QuickBooks works the tax out from the sales tax codes in use.
                ret.Add(new XElement("Subtotal", subtotal), new XElement("SalesTaxTotal", "0.00"), new XElement("BalanceRemaining", subtotal), new XElement("IsPaid", "false"));
            }
            // A payment's amount is what it applies to the transactions it pays.
            if (ret.Element("AppliedToTxnRet") != null && ret.Element("Amount") == null)
                ret.Add(new XElement("Amount", Money(ret.Elements("AppliedToTxnRet").Sum(a => Number(Value(a, "PaymentAmount"))))));
            _records.Add(ret);
            return new XElement(ret);
        }

        /// <summary>
        /// An ...Add aggregate inside the Add becomes the ...Ret aggregate; a line gets a new TxnLineID.
        /// </summary>
        private static XElement AsRet(XElement field)
        {
            string name = field.Name.LocalName;
            var ret = new XElement(name.EndsWith("Add") ? name.Substring(0, name.Length - 3) + "Ret" : name, field.Nodes());
            if (IsLine(ret)) ret.AddFirst(new XElement("TxnLineID", NewId()));
            return ret;
        }

        private XElement Mod(XElement mod, string type)
        {
            string idName = mod.Element("ListID") != null ? "ListID" : "TxnID";
            var record = Find(_records.Elements(type + "Ret"), idName, Value(mod, idName));
            if (Value(mod, "EditSequence") != Value(record, "EditSequence"))
                throw new StatusError(3200, "The provided edit sequence \"" + Value(mod, "EditSequence") + "\" is out-of-date.");
            foreach (var field in mod.Elements().Where(f => f.Name != idName && f.Name != "EditSequence"))
            {
                // Lines that the Mod does not name stay on the record here, whereas QuickBooks
                // drops the existing lines that a Mod with line aggregates leaves out.
                if (field.Name.LocalName.EndsWith("LineMod"))
                {
                    // TxnLineID -1 adds the line as a new one.
                    var line = Value(field, "TxnLineID") == "-1" ? AsRet(new XElement(field.Name.LocalName.Replace("Mod", "Add"))) : Find(record.Elements().Where(IsLine), "TxnLineID", Value(field, "TxnLineID"));
                    if (line.Parent == null) record.Add(line);
                    field.Element("TxnLineID")?.Remove();
                    foreach (var lineField in field.Elements()) Replace(line, lineField);
                }
                else Replace(record, field);
            }
            record.SetElementValue("EditSequence", NewNumber());
            record.SetElementValue("TimeModified", Now());
            return new XElement(record);
        }

        private static XElement Find(IEnumerable<XElement> records, string idName, string id)
        {
            return records.FirstOrDefault(r => Value(r, idName) == id)
                ?? throw new StatusError(3120, "Object \"" + id + "\" specified in the request cannot be found.");
        }

        private static void Replace(XElement record, XElement field)
        {
            record.Elements(field.Name).Remove();
            record.Add(new XElement(field));
        }

        private static bool IsLine(XElement element)
        {
            string name = element.Name.LocalName;
            return name.EndsWith("LineRet") || name == "JournalDebitLine" || name == "JournalCreditLine";
        }

        private static string Value(XElement element, string name)
        {
            return element.Element(name)?.Value;
        }

        private static decimal Number(string text)
        {
            return string.IsNullOrEmpty(text) ? 0m : decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Money(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static int NewNumber()
        {
            return Interlocked.Increment(ref _lastNumber);
        }

        private static string NewId()
        {
            return (0x90000000L + NewNumber()).ToString("X") + "-1";
        }

        private class StatusError : Exception
        {
            public readonly int Code;

            public StatusError(int code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
