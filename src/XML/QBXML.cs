/*
 * Maps a qbXML reply onto objects for System.Xml.Serialization.XmlSerializer. QBXML is the root
 * and holds QBXMLMsgsRs. QBXMLMsgsRs holds one optional response object per item query type. Each
 * response class shown carries requestID, statusCode, statusSeverity and statusMessage attributes.
 * Of those, only the non-inventory response also maps its ItemNonInventoryRet records, down to
 * their sales tax code and account references. Nested class names spell out the element path, so
 * each class fits exactly one position in the reply.
 */
using System.Xml.Serialization;

namespace QBDCls.XML {
    
    
    /// <summary>
    /// With an empty namespace, XmlRoot makes this class match an unqualified &lt;QBXML&gt; root
    /// element. A reply whose root has another name or a namespace fails to deserialize.
    /// Serializable and DesignerCategory do not change how XmlSerializer reads the reply.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class QBXML {
        
        private QBXMLQBXMLMsgsRs qBXMLMsgsRsField;
        
        /// <summary>
        /// Maps the &lt;QBXMLMsgsRs&gt; child. It stays null when the reply lacks that element, so
        /// none of the responses below can be reached.
        /// </summary>
        public QBXMLQBXMLMsgsRs QBXMLMsgsRs {
            get {
                return this.qBXMLMsgsRsField;
            }
            set {
                this.qBXMLMsgsRsField = value;
            }
        }
    }
    
    /// <summary>
    /// XmlSerializer matches each property below to a child element of the exact same name. Unknown
    /// elements are skipped by default, so renaming a property, e.g. ItemServiceQueryRs, silently
    /// stops it from being filled.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRs {
        
        private QBXMLQBXMLMsgsRsItemInventoryQueryRs itemInventoryQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemInventoryAssemblyQueryRs itemInventoryAssemblyQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemOtherChargeQueryRs itemOtherChargeQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemNonInventoryQueryRs itemNonInventoryQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemGroupQueryRs itemGroupQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemServiceQueryRs itemServiceQueryRsField;
        
        private QBXMLQBXMLMsgsRsItemDiscountQueryRs itemDiscountQueryRsField;
        
        /// <summary>
        /// Each response property stays null unless the reply contains that element. A reply to a
        /// single query therefore leaves every other property null.
        /// </summary>
        public QBXMLQBXMLMsgsRsItemInventoryQueryRs ItemInventoryQueryRs {
            get {
                return this.itemInventoryQueryRsField;
            }
            set {
                this.itemInventoryQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemInventoryAssemblyQueryRs ItemInventoryAssemblyQueryRs {
            get {
                return this.itemInventoryAssemblyQueryRsField;
            }
            set {
                this.itemInventoryAssemblyQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemOtherChargeQueryRs ItemOtherChargeQueryRs {
            get {
                return this.itemOtherChargeQueryRsField;
            }
            set {
                this.itemOtherChargeQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemNonInventoryQueryRs ItemNonInventoryQueryRs {
            get {
                return this.itemNonInventoryQueryRsField;
            }
            set {
                this.itemNonInventoryQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemGroupQueryRs ItemGroupQueryRs {
            get {
                return this.itemGroupQueryRsField;
            }
            set {
                this.itemGroupQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemServiceQueryRs ItemServiceQueryRs {
            get {
                return this.itemServiceQueryRsField;
            }
            set {
                this.itemServiceQueryRsField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemDiscountQueryRs ItemDiscountQueryRs {
            get {
                return this.itemDiscountQueryRsField;
            }
            set {
                this.itemDiscountQueryRsField = value;
            }
        }
    }

    /// <summary>
    /// Status-only mapping. Any item records inside this response are skipped, so only the outcome
    /// of the query can be read from it.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemInventoryQueryRs {
        
        /// <summary>
        /// requestID is a byte, so a value above 255 or a negative value in the reply makes
        /// deserialization throw; statusCode is an int, as codes such as 3100 exceed a byte.
        /// </summary>
        private byte requestIDField;
        
        private int statusCodeField;
        
        /// <summary>
        /// Severity and message are kept as raw strings. These classes do not interpret them.
        /// </summary>
        private string statusSeverityField;
        
        private string statusMessageField;
        
        /// <summary>
        /// XmlAttribute maps the property to an attribute of the same name on the response element.
        /// The match is case-sensitive, so the attribute must be spelled exactly "requestID".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        /// <summary>
        /// A missing statusCode attribute leaves 0, the int default. From this value alone, that
        /// cannot be told apart from a reply that really sent 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        /// <summary>
        /// The severity text is kept exactly as written, e.g. "Info" or "Error", so comparisons
        /// against it must match its case.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }

    /// <summary>
    /// Same status-only layout as the inventory response, mapped from the
    /// ItemInventoryAssemblyQueryRs element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemInventoryAssemblyQueryRs {
        
        /// <summary>
        /// A byte like the other requestIDs, so the same 0 to 255 range applies when the reply is
        /// parsed.
        /// </summary>
        private byte requestIDField;
        
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }

    /// <summary>
    /// Status-only response for the other charge query. Records inside it are skipped.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemOtherChargeQueryRs {
        
        private byte requestIDField;
        
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }

    /// <summary>
    /// The one response here that keeps its records as well as its status. Each ItemNonInventoryRet
    /// child becomes one array element, in document order.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemNonInventoryQueryRs {
        
        private QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRet[] itemNonInventoryRetField;
        
        private byte requestIDField;
        
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;
        
        /// <summary>
        /// XmlElement with no wrapper means the records sit directly under ItemNonInventoryQueryRs,
        /// with no enclosing list element. A reply with three ItemNonInventoryRet elements gives an
        /// array of length 3.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ItemNonInventoryRet")]
        public QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRet[] ItemNonInventoryRet {
            get {
                return this.itemNonInventoryRetField;
            }
            set {
                this.itemNonInventoryRetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }

    /// <summary>
    /// One non-inventory item. Fields missing from the reply keep their defaults: null for strings
    /// and references, false for IsActive, 0 for Sublevel and DateTime.MinValue for the two times.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRet {
        
        private string listIDField;
        
        /// <summary>
        /// TimeCreated and TimeModified are parsed with XML date-time rules. Text that is not a
        /// valid xs:dateTime makes the whole deserialization throw.
        /// </summary>
        private System.DateTime timeCreatedField;
        
        private System.DateTime timeModifiedField;
        
        private string editSequenceField;
        
        private string nameField;
        
        private string fullNameField;
        
        /// <summary>
        /// Read as XML boolean text: "true" or "1" sets it, "false" or "0" clears it, and any other
        /// text throws.
        /// </summary>
        private bool isActiveField;
        
        /// <summary>
        /// Stored as a byte, so a nesting level above 255 in the reply makes deserialization throw.
        /// </summary>
        private byte sublevelField;
        
        /// <summary>
        /// Both references are null when the item has no SalesTaxCodeRef or SalesOrPurchase
        /// element.
        /// </summary>
        private QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesTaxCodeRef salesTaxCodeRefField;
        
        private QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchase salesOrPurchaseField;
        
        public string ListID {
            get {
                return this.listIDField;
            }
            set {
                this.listIDField = value;
            }
        }
        
        public System.DateTime TimeCreated {
            get {
                return this.timeCreatedField;
            }
            set {
                this.timeCreatedField = value;
            }
        }
        
        public System.DateTime TimeModified {
            get {
                return this.timeModifiedField;
            }
            set {
                this.timeModifiedField = value;
            }
        }
        
        public string EditSequence {
            get {
                return this.editSequenceField;
            }
            set {
                this.editSequenceField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        public byte Sublevel {
            get {
                return this.sublevelField;
            }
            set {
                this.sublevelField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesTaxCodeRef SalesTaxCodeRef {
            get {
                return this.salesTaxCodeRefField;
            }
            set {
                this.salesTaxCodeRefField = value;
            }
        }
        
        /// <summary>
        /// Only an element named SalesOrPurchase fills this property. Sales and purchase data under
        /// any other element name is skipped.
        /// </summary>
        public QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchase SalesOrPurchase {
            get {
                return this.salesOrPurchaseField;
            }
            set {
                this.salesOrPurchaseField = value;
            }
        }
    }

    /// <summary>
    /// Reference with both a ListID and a FullName. Either one is null when the reply supplies only
    /// the other.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesTaxCodeRef {
        
        private string listIDField;
        
        private string fullNameField;
        
        public string ListID {
            get {
                return this.listIDField;
            }
            set {
                this.listIDField = value;
            }
        }
        
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchase {
        
        private string descField;
        
        /// <summary>
        /// Parsed with XML number rules, which do not depend on the machine's culture, so "12.50"
        /// reads as 12.5 everywhere. A missing Price stays 0.
        /// </summary>
        private decimal priceField;
        
        private QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchaseAccountRef accountRefField;
        
        public string Desc {
            get {
                return this.descField;
            }
            set {
                this.descField = value;
            }
        }
        
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        public QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchaseAccountRef AccountRef {
            get {
                return this.accountRefField;
            }
            set {
                this.accountRefField = value;
            }
        }
    }

    /// <summary>
    /// Same two fields as the sales tax code reference. It is a separate class because it sits at a
    /// different element path.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemNonInventoryQueryRsItemNonInventoryRetSalesOrPurchaseAccountRef {
        
        private string listIDField;
        
        private string fullNameField;
        
        public string ListID {
            get {
                return this.listIDField;
            }
            set {
                this.listIDField = value;
            }
        }
        
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
    }

    /// <summary>
    /// Status-only response for the group item query, in the same four-attribute layout as the
    /// others.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemGroupQueryRs {
        
        private byte requestIDField;
        
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }

    /// <summary>
    /// Status attributes for the service item query. A reply that reports an error for this query
    /// still deserializes, so success must be read from statusCode or statusSeverity, not from
    /// whether the object exists.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemServiceQueryRs {
        
        private byte requestIDField;
        
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte requestID {
            get {
                return this.requestIDField;
            }
            set {
                this.requestIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusSeverity {
            get {
                return this.statusSeverityField;
            }
            set {
                this.statusSeverityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string statusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
    }
}
