/*
 * Creation time is always present; last update time may be null.
 */
using System;

namespace QBDCls.Models
{
    public class ModificationMetaData
    {
        public DateTime CreateTime { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
    }
}
