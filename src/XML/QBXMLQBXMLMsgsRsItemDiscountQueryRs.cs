#pragma warning disable 1591

namespace QBDCls.XML {
    using System.Xml.Serialization;

    
    /// <summary>
    /// AnonymousType=true tells XmlSerializer that this class describes an element's inline type
    /// rather than a named schema type.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class QBXMLQBXMLMsgsRsItemDiscountQueryRs {
        /// <summary>
        /// requestID is declared as byte, so a requestID above 255 or not numeric makes
        /// deserialization fail for the whole reply; statusCode is an int, as codes exceed 255.
        /// </summary>
        private byte requestIDField;
        private int statusCodeField;
        
        private string statusSeverityField;
        
        private string statusMessageField;

        /// <summary>
        /// XmlAttribute reads each property from an attribute of the same name on the element, not
        /// from a child element; an absent attribute leaves the field at its default, 0 or null.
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
