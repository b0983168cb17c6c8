namespace QBDCls.Models
{
    /// <summary>
    /// A postal address as the service nests it; nothing reads its parts yet.
    /// </summary>
    public class PhysicalAddress
    {
    }
}
