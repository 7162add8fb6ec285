/*
 * Holds one menu entry's title, page URL, normal and selected icon paths, and a parameter string,
 * all as plain auto-properties. Although the class derives from the MvvmLight ViewModelBase, none
 * of its setters raise PropertyChanged, so this class does not announce changes made after
 * binding.
 */
using GalaSoft.MvvmLight;

namespace Vallevik.Model
{
    /// <summary>
    /// 菜单
    /// </summary>
    public class MenuModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 菜单标题
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// 页面Url
        /// </summary>
        public string PageUrl
        {
            get;
            set;
        }
        /// <summary>
        /// 图标路径
        /// </summary>
        public string DefaultIconUrl
        {
            get;
            set;
        }
        /// <summary>
        /// 选中后的图标路径
        /// </summary>
        public string SelectIconUrl
        {
            get;
            set;
        }

        public string Parameter
        {
            get;
            set;
        }
    }
}
