/*
 * Base view model that exposes LoadCommand and UnLoadCommand, both created in the constructor.
 * They call the virtual Load and UnLoad methods, which do nothing here, so subclasses override
 * them to act when the view fires the commands.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace Vallevik.ViewModel
{
    public class BaseViewModel : ViewModelBase
    {
        public BaseViewModel()
        {
            LoadCommand = new GalaSoft.MvvmLight.Command.RelayCommand(Load);
            UnLoadCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UnLoad);
        }

        public System.Windows.Input.ICommand LoadCommand
        {
            get;
            set;
        }
        public System.Windows.Input.ICommand UnLoadCommand
        {
            get;
            set;
        }
        protected virtual void Load()
        { 
        
        }
        protected virtual void UnLoad()
        {
            
        }
        protected virtual void Clear()
        { 
            
        }
    }
}
