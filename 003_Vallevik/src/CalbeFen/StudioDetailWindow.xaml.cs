/*
 * Shows a studio's web page in an embedded browser. The constructor stores the studio guid, id,
 * name and photo type id. Loading builds the page URL from these values and the signed-in
 * customer. Closing disposes the browser. A ScriptObject built on this window is given to the
 * browser for the page's scripts.
 */
using System.Windows;

namespace Vallevik.CalbeFen
{
    /// <summary>
    /// StudioDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StudioDetailWindow : Vallevik.View.BaseWindow
    {
        /// <summary>
        /// 供网页脚本调用的对象
        /// </summary>
        private ScriptObject scriptObject = null;

        /// <summary>
        /// 影楼的guid
        /// </summary>
        public string StudioGuid { get; set; }

        /// <summary>
        /// 影楼的Id
        /// </summary>
        public long StudioId { get; set; }

        /// <summary>
        /// 影楼的名称
        /// </summary>
        public string StudioName { get; set; }

        /// <summary>
        /// 需要切换到的类型Id
        /// </summary>
        public long PhotoTypeId { get; set; }

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="studioGuid">影楼guid</param>
        /// <param name="studioId">影楼id</param>
        /// <param name="studioName">影楼名称</param>
        /// <param name="photoTypeId">类型id</param>
        public StudioDetailWindow(string studioGuid, long studioId, string studioName, long photoTypeId)
        {
            StudioGuid = studioGuid;
            StudioId = studioId;
            StudioName = studioName;
            PhotoTypeId = photoTypeId;
            InitializeComponent();
            // The studio page's WebBrowser is not drawn in a window with AllowsTransparency.
            this.AllowsTransparency = false;
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The placeholders take the server address, studio guid, source code and type id. The
            // random number appended to r makes each load's URL differ, for example one ending in
            // typeId=3&r=0.42.
            string url = "{0}/studio?guid={1}&from={2}&typeId={3}&r=" + new System.Random().NextDouble().ToString();
            string from = "";
            // from stays empty unless there is a signed-in customer of the studio user type. In
            // that case it carries that customer's Code.
            if (GlobalContext.Current.Customer != null && GlobalContext.Current.Customer.UserType == Vallevik.Model.Enums.UserType.影楼)
            {
                from = GlobalContext.Current.Customer.Code.ToString();
            }
            string formatUrl = string.Format(url, GlobalContext.ServerAddress, this.StudioGuid, from,PhotoTypeId);

            // The script object is created on each load and is handed this window.
            scriptObject = new ScriptObject(this);
            browser.Navigate(formatUrl);
            browser.ObjectForScripting = scriptObject;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The browser is disposed while the window is closing.
            browser.Dispose();
        }
    }
}
