/*
 * Builds one flat, selectable list of image files from a mix of file tasks and folder tasks, and
 * reports which of them the user ticked. Init adds file tasks directly, gathers the files of every
 * folder task into one list that is appended after them, then clears every selection flag.
 * GetSelectedImagePath and Validate both read the IsSelected flags in SourceList, so they reflect
 * the choices made since the last Init.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Vallevik.Model;
using Vallevik.Model.FileModel;

namespace Vallevik.ViewModel
{
    public class SelectRequireImageViewModel : BaseViewModel
    {
        private BaseTaskInfo selectedItem;

        public BaseTaskInfo SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public SelectRequireImageViewModel()
        {
            SourceList = new ObservableCollection<BaseTaskInfo>();
        }

        public ObservableCollection<BaseTaskInfo> SourceList { get; set; }


        protected override void Clear()
        {
            SourceList.Clear();
        }

        public void Init(IList<BaseTaskInfo> list)
        {
            SourceList.Clear();
            IList<FileTask> cacheList = null;
            foreach (var item in list)
            {
                if (item is FileTask)
                {
                    SourceList.Add(item);
                }
                else
                {
                    // The running list goes in and the returned list replaces it, so the files of
                    // all folder tasks collect in one list; it stays null when there is no folder
                    // task, hence the check below.
                    cacheList = (item as FolderTask).GetFiles(System.IO.SearchOption.AllDirectories, null, cacheList);
                }
            }

            if (cacheList != null && cacheList.Count > 0)
            {
                foreach (var item in cacheList)
                {
                    SourceList.Add(item);
                }
            }

            // Items keep their IsSelected value between uses, so every flag is reset here and each
            // Init starts with nothing chosen.
            foreach (var item in SourceList)
            {
                item.IsSelected = false;
            }
        }
        /// <summary>
        /// 获取选中的图片地址
        /// </summary>
        /// <returns></returns>
        public IList<string> GetSelectedImagePath()
        {
            // Returns null, not an empty list, when nothing is ticked, so callers must test for
            // null.
            if (SourceList.Count(s => s.IsSelected) == 0)
            {
                return null;
            }
            else
            {
                List<string> list = new List<string>();
                foreach (var item in SourceList.Where(s => s.IsSelected))
                {
                    list.Add(item.FullPath);
                }
                return list;
            }
        }

        /// <summary>
        /// 验证范例图片是否符合要求（1-3张）
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            int count = SourceList.Count(s => s.IsSelected);
            // Any count outside 1 to 3 fails: 0 gives false, 3 gives true, 4 gives false.
            return (count > 0 && count <= 3);
        }
    }
}
