using GalaSoft.MvvmLight;

namespace Vallevik.Model
{
    /// <summary>
    /// Base of the bindable models that notify through Set(ref field, value, name).
    /// </summary>
    public class NotifyObject : ObservableObject
    {
    }
}
