/*
 * Holds a photo requirement for order creation: a catalogue id, default and reference-photo flags,
 * and a collection of example photos whose size is mirrored in ExamplePhotoCount. The constructor
 * creates the collection and subscribes to its CollectionChanged event, so each change to the
 * collection recomputes the count and raises PropertyChanged for ExamplePhotoCount.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Vallevik.Model
{
    public class PhotoRequireInfo: CreateOrderRequire
    {
        public PhotoRequireInfo()
        {
			this.ExamplePhotoList = new ObservableCollection<PhotoDto>();
            // Only this collection has the handler. A collection assigned later through the setter
            // does not update the count.
            this.ExamplePhotoList.CollectionChanged += ExamplePhotoList_CollectionChanged;
        }
        /// <summary>
        /// 示例中性反原片数量 ，滑动页是：1/2
        /// </summary>
        private int examplePhotoCount;

        /// <summary>
        /// 摄影类型Id
        /// </summary>
        public int CatalogId
        {
            get;
            set;
        }

        /// <summary>
        /// 默认图片
        /// </summary>
        public bool IsDefault
        {
            get;
            set;
        }

        /// <summary>
        /// 使用参考图
        /// </summary>
        public bool UseReferencePhoto
        {
            get;
            set;
        }

        /// <summary>
        /// 示例图
        /// </summary>
        public ObservableCollection<PhotoDto> ExamplePhotoList
        {
            get;
            set;
        }

        /// <summary>
        /// 示例中性反原片数量 ，滑动页是：1/2
        /// </summary>
        public int ExamplePhotoCount
        {
            get
            {
                return this.examplePhotoCount;
            }
            set
            {
                this.examplePhotoCount = value;
                RaisePropertyChanged("ExamplePhotoCount");
            }
        }

        private void ExamplePhotoList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Example: adding two photos raises two events and sets the count to 1 and then 2.
            // Clear sets it back to 0.
            this.ExamplePhotoCount = this.ExamplePhotoList.Count();
        }
    }
}
