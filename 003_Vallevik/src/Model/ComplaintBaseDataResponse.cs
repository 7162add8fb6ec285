using System.Collections.Generic;

namespace Vallevik.Model
{
    /// <summary>
    /// The choices of the complaint window: reasons (7 = free text), hoped outcomes (20 = refund)
    /// and the largest refund of the order.
    /// </summary>
    public class ComplaintBaseDataResponse
    {
        public IList<ObjectModel> Reasons { get; set; }

        public IList<ObjectModel> Hopes { get; set; }

        public double MaxRefoundMoney { get; set; }
    }
}
