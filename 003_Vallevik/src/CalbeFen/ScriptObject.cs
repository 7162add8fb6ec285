/*
 * Exposes a COM-visible object whose methods act for the studio detail window it holds. Post
 * checks login and certification state before it opens an order dialog. The other methods call
 * studio favorite services or open an image viewer owned by that window.
 */
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Core.View;
using static Vallevik.Model.Enums;
using Vallevik.Services;
using Vallevik.View;

namespace Vallevik.CalbeFen
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ScriptObject
    {
        StudioDetailWindow parent;
        public ScriptObject(StudioDetailWindow parent)
        {
            this.parent = parent;
        }

        public void Post(int photoTypeId, double price, bool isTry)
        {
            if (GlobalContext.Current.CustomerInfo == null)
            {
                // With no customer signed in, the detail window is closed and an "openlogin"
                // message is sent, and nothing else runs.
                this.parent.Close();
                Messenger.Default.Send(string.Empty, "openlogin");
                return;
            }
            else if (GlobalContext.Current.CustomerInfo.CertifiedStauts != CertifiedStauts.已认证)
            {
                // approved is true only for 待审核. It picks the dialog texts and opens
                // AuthenticationWindow with 1, or with 2 for any other uncertified status.
                bool approved = GlobalContext.Current.CustomerInfo.CertifiedStauts == CertifiedStauts.待审核;

                var result = TJMessageBox.Show(this.parent, string.Empty, approved ? "您当前账户信息正在审核中" : "您当前账户尚未认证", approved ? "审核通过后方可派单" : "认证后方可派单", approved ? "查看审核状态" : "开始认证");
                // Goes on only when the dialog returns true. A null or false result opens nothing.
                if (result != null && result.Value)
                {
                    var view = new AuthenticationWindow(approved ? 1 : 2);
                    view.ShowDialog();
                }
            }
            else
            {
                new CreateOrder(this.parent.StudioId, this.parent.StudioName, photoTypeId, price, isTry)
                {
                    Owner = this.parent
                }.ShowDialog();
            }
        }

        public bool AddFavorites()
        {
            // Returns only the service result's Success flag. Unlike Post, this method does not
            // check for a signed-in customer.
            return PhotoStudioService.CollectStudio(this.parent.StudioId, GlobalContext.Current.BasicParam).Success;
        }

        public bool RemoveFavorites()
        {
            return PhotoStudioService.RemoveStudio(this.parent.StudioId, GlobalContext.Current.BasicParam).Success;
        }

        public void ShowImage(string data, int index)
        {
            new ProductViewer(data, index)
            {
                Owner = this.parent
            }.ShowDialog();
        }
    }
}
