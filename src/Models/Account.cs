namespace QBDCls.Models
{
    /// <summary>
    /// Class representing Account entity.
    /// </summary>
    public class Account
    {
        /// <summary>
        /// Account unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Current version number of account metadata. Optional on create, but required for updates. If missing on an update, the current version is overwritten.
        /// </summary>
        public string SyncToken { get; set; }

        /// <summary>
        /// Descriptive information about the account including create/update time.
        /// </summary>
        public ModificationMetaData MetaData { get; set; }

        /// <summary>
        /// Name of the account. Must be unique for the company file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True if account is a sub-account. If this is true, ParentRef is required.
        /// </summary>
        public bool SubAccount { get; set; }
        /// <summary>
        /// The *Specified flags tell a serializer whether the value-type property beside them was
        /// set; when false, the field is left out, so false and unset can be told apart.
        /// </summary>
        public bool SubAccountSpecified { get; set; }

        /// <summary>
        /// Name of the parent of this account (only items with Subaccount set to true have parent items).
        /// </summary>
        public ReferenceType ParentRef { get; set; }

        /// <summary>
        /// User defined description associated with this account, user entered, open ended text field.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The fully qualified name in the account hierarchy where the account is.
        /// </summary>
        public string FullyQualifiedName { get; set; }

        /// <summary>
        /// True if the account is active
        /// </summary>
        public bool Active { get; set; }
        public bool ActiveSpecified { get; set; }

        /// <summary>
        /// A classification for grouping accounts.
        ///[Read Only]
        /// </summary>
        public string Classification { get; set; }
        /// <summary>
        /// Paired with the read-only Classification, so a value read from the service is not sent
        /// back unless the flag is set.
        /// </summary>
        public bool ClassificationSpecified { get; set; }

        /// <summary>
        /// A set of values that describe how an account is used
        /// </summary>
        public string AccountType { get; set; }
        public bool AccountTypeSpecified { get; set; }

        /// <summary>
        /// A set of values that describe the subtype of an account
        /// </summary>
        public string AccountSubType { get; set; }

        /// <summary>
        /// The user defined account number (i.e., license number, tax-deduction number, etc.) Optional. Max 7 chars.
        /// </summary>
        public string AcctNum { get; set; }

        /// <summary>
        /// The current balance of the account. This value is always given in the home currency of the company.
        ///[Read Only]
        /// </summary>
        public decimal CurrentBalance { get; set; }

        /// <summary>
        /// The balance of the account including the balances of all sub-accounts related to this account. This value is always given in the home currency of the company.
        ///[Read Only]
        /// </summary>
        public decimal CurrentBalanceWithSubAccounts { get; set; }

        /// <summary>
        /// The currency of the account
        /// </summary>
        public ReferenceType CurrencyRef { get; set; }

    }

}
