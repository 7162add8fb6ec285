/*
 * A plain id-and-name pair. RefuseReason inherits it without adding anything.
 */
namespace Vallevik.Model
{
    public class ObjectModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Vallevik.Model
{
    public class RefuseReason : ObjectModel
    {
    }
}
