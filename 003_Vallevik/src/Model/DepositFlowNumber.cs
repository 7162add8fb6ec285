/*
 * Two plain data holders: one carries a flow number string, the other an integer id with a double
 * amount.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Vallevik.Model
{
    public class DepositFlowNumber
    {
        public string flowNumber { get; set; }
    }

    public class DepositType
    {
        public int id { get; set; }

        public double amount { get; set; }
    }
}
