/*
 * Holds item data together with its modification metadata and an active flag.
 */
namespace QBDCls.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string SyncToken { get; set; }
        public ModificationMetaData MetaData { get; set; }
        public string Name { get; set; }
        public string ItemType { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Setting Active does not change this separate flag.
        /// </summary>
        public bool ActiveSpecified { get; set; }
    }
}
