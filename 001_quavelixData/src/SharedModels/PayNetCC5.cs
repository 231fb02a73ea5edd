/*
 * XML shapes for a CC5 card payment exchange. CC5Request carries merchant credentials, order id,
 * transaction type, card number, expiry, CVV, total and currency. CC5Response carries the order,
 * group and transaction ids, a result text, auth and return codes, an error message and an Extra
 * block. XmlSerializer maps each property to the element named in its attribute, so those names,
 * not the property names, must match the XML.
 */
using System.Xml.Serialization;

namespace quavelix.Data.SharedModels
{
    /// <summary>
    /// All card and amount fields are plain strings, so number format, expiry layout and currency
    /// code are whatever the caller puts in; nothing here checks them.
    /// </summary>
    [XmlRoot(ElementName = "CC5Request")]
    public class CC5Request
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement(ElementName = "ClientId")]
        public string ClientId { get; set; }
        [XmlElement(ElementName = "OrderId")]
        public string OrderId { get; set; }
        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
        [XmlElement(ElementName = "Number")]
        public string Number { get; set; }
        [XmlElement(ElementName = "Expires")]
        public string Expires { get; set; }
        [XmlElement(ElementName = "Cvv2Val")]
        public string Cvv2Val { get; set; }
        [XmlElement(ElementName = "Total")]
        public string Total { get; set; }
        [XmlElement(ElementName = "Currency")]
        public string Currency { get; set; }
    }

    /// <summary>
    /// XmlRoot applies only when Extra is serialized on its own; inside CC5Response, its element
    /// name comes from the property's attribute. Each field holds raw text under the element name
    /// shown.
    /// </summary>
    [XmlRoot(ElementName = "Extra")]
    public class Extra
    {
        [XmlElement(ElementName = "SETTLEID")]
        public string SETTLEID { get; set; }
        [XmlElement(ElementName = "TRXDATE")]
        public string TRXDATE { get; set; }
        [XmlElement(ElementName = "ERRORCODE")]
        public string ERRORCODE { get; set; }
        [XmlElement(ElementName = "CARDBRAND")]
        public string CARDBRAND { get; set; }
        [XmlElement(ElementName = "CARDISSUER")]
        public string CARDISSUER { get; set; }
        [XmlElement(ElementName = "RECURRINGID")]
        public string RECURRINGID { get; set; }
        [XmlElement(ElementName = "BONUSABONUS")]
        public string BONUSABONUS { get; set; }
        [XmlElement(ElementName = "KAZANILANBONUS")]
        public string KAZANILANBONUS { get; set; }
        [XmlElement(ElementName = "KULLANILABILIRBONUS")]
        public string KULLANILABILIRBONUS { get; set; }
        [XmlElement(ElementName = "KULLANILANBONUS")]
        public string KULLANILANBONUS { get; set; }

        [XmlElement(ElementName = "NUMCODE")]
        public string NUMCODE { get; set; }
    }

    [XmlRoot(ElementName = "CC5Response")]
    public class CC5Response
    {
        [XmlElement(ElementName = "OrderId")]
        public string OrderId { get; set; }
        [XmlElement(ElementName = "GroupId")]
        public string GroupId { get; set; }
        [XmlElement(ElementName = "Response")]
        public string Response { get; set; }
        [XmlElement(ElementName = "AuthCode")]
        public string AuthCode { get; set; }
        [XmlElement(ElementName = "HostRefNum")]
        public string HostRefNum { get; set; }
        [XmlElement(ElementName = "ProcReturnCode")]
        public string ProcReturnCode { get; set; }
        [XmlElement(ElementName = "TransId")]
        public string TransId { get; set; }
        [XmlElement(ElementName = "ErrMsg")]
        public string ErrMsg { get; set; }
        /// <summary>
        /// When the reply has no Extra element, XmlSerializer leaves this property null.
        /// </summary>
        [XmlElement(ElementName = "Extra")]
        public Extra Extra { get; set; }
    }


}
