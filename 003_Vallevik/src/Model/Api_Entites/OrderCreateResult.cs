/*
 * Result of creating an order: error code, order total, order guid, QR code string and a chat
 * message.
 */
namespace Vallevik.Model.Api_Entites
{
    public class OrderCreateResult
    {

        public OrderChatMessage Message { get; set; }

        public int ErrorCode { get; set; }

        public decimal OrderTotal { get; set; }

        public string OrderGuid { get; set; }
        public string QrCode { get; set; }

    }
}
