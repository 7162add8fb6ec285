using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace Vallevik.Model
{
    /// <summary>
    /// One choice of the create-order requirement lists (photo type, process, time, design and
    /// photo requires).
    /// </summary>
    public class CreateOrderRequire : ViewModelBase
    {
        /// <summary>
        /// Written directly to change the choice without notifying or calling OnSelectedChanged.
        /// </summary>
        public bool isSelected;

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Position in the create-order dialog's tab order.
        /// </summary>
        public int DisplayIndex
        {
            get { return displayIndex; }
            set
            {
                displayIndex = value;
                RaisePropertyChanged("DisplayIndex");
            }
        }

        private int displayIndex;

        public Action<CreateOrderRequire> OnSelectedChanged;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
                OnSelectedChanged?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// A catalog of photo requires, such as skin or background; PhotoRequireInfo.CatalogId names it.
    /// </summary>
    public class PhotoRequireCatalog
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IList<PhotoRequireInfo> Items { get; set; }
    }
}
