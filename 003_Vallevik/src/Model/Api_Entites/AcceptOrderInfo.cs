/*
 * Pairs an order file package with an order chat message and has no behavior.
 */
namespace Vallevik.Model.Api_Entites
{
    public class AcceptOrderInfo
    {
        public OrderFileContainerDto FilePackage { get; set; }
        public OrderChatMessage Message { get; set; }
    }
}
