namespace QBDCls.Models
{
    /// <summary>
    /// Class representing Class entity.
    /// </summary>
    public class Classes
    {
        /// <summary>
        /// Class unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Current version number of class metadata. Optional on create, but required for updates. If missing on an update, the current version is overwritten.
        /// </summary>
        public string SyncToken { get; set; }

        /// <summary>
        /// Descriptive information about the class including create/update time.
        /// </summary>
        public ModificationMetaData MetaData { get; set; }

        /// <summary>
        /// The fully qualified name in the class hierarchy where the class is.
        /// </summary>
        public string FullyQualifiedName { get; set; }

        /// <summary>
        /// Name of the class. The value of this field is checked against <see cref="Name"/> and must be unique for the company file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True if class is a sub-class. If this is true, ParentRef is required.
        /// </summary>
        public bool SubClass { get; set; }

        /// <summary>
        /// Name of the parent of this class (only classes with SubClass set to true have parents).
        /// </summary>
        public ReferenceType ParentRef { get; set; }

        /// <summary>
        /// True if the class is active
        /// </summary>
        public bool Active { get; set; }

    }

}
