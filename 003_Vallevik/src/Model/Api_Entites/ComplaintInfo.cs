/*
 * Complaint input: order id, reason and hope ids, requested refund amount and extra reason text.
 */
namespace Vallevik.Model.Api_Entites
{
    public class ComplaintInfo
    {
        public string orderId;
        public int reasonId;
        public int hopeId;
        public double hopeRefundAmount;
        public string additionReason;
    }

}
