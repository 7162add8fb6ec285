/*
 * Declares WorkStatus as an empty subclass of ObjectModel, adding no members.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Vallevik.Model
{
    public class WorkStatus : ObjectModel
    {
    }
}
