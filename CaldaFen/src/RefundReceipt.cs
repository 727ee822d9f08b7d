namespace CaldaFen
{
    /// <summary>
    /// Serialized as a receipt plus the RefundInfo field.
    /// </summary>
    public class RefundReceipt : Receipt
    {
        // Информация о чеке, продажа которого возвращается, может быть null
        public RefundInfo RefundInfo { get; set; }
    }
}
