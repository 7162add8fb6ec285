/*
 * Builds a Windows Forms tray icon for a WPF app from a parameter object and a list of menu
 * entries. SetSystemTray creates the icon, applies the optional icon stream and text, and hooks
 * the double-click handler. It then attaches the context menu that GetMenuStrip builds, with one
 * item per entry in list order. The icon is only returned, not stored here, so disposing it is
 * left to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Vallevik.Helper
{
    public class WPFSystemTray
    {
        /// <summary>
        /// 设置系统托盘
        /// </summary>
        /// <param name="pars">托盘参数</param>
        /// <param name="menuList">托盘右键菜单</param>
        /// <returns></returns>
        public static System.Windows.Forms.NotifyIcon SetSystemTray(SystemTrayParameter pars, List<SystemTrayMenu> menuList)
        {
            NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.Visible = true;

            if (pars.Icon != null)
            {
                // A null or unreadable stream leaves the icon without an image; the stream is not
                // disposed here.
                if (pars.Icon.CanRead)
                {
                    notifyIcon.Icon = new System.Drawing.Icon(pars.Icon);
                }
            }
            #region 设置托盘文字
            if (!string.IsNullOrWhiteSpace(pars.MinText))
            {
                notifyIcon.Text = pars.MinText;
            }
            #endregion
            // A null dbClick adds no handler.
            notifyIcon.MouseDoubleClick += pars.dbClick;
            // menuList must not be null, since GetMenuStrip reads its Count.
            notifyIcon.ContextMenuStrip = GetMenuStrip(menuList);
            return notifyIcon;
        }
        /// <summary>
        /// 获取菜单
        /// </summary>
        /// <param name="menus"></param>
        /// <returns></returns>
        private static ContextMenuStrip GetMenuStrip(List<SystemTrayMenu> menus)
        {
            ContextMenuStrip menuStrip = new ContextMenuStrip();
            // Items are collected into an array and added in one AddRange call, keeping the list's
            // order; an empty list gives an empty menu.
            var items = new ToolStripMenuItem[menus.Count];
            int index = 0;
            foreach (SystemTrayMenu menu in menus)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Text = menu.Txt;
                item.Click += menu.Click;
                // A blank Icon, or a file that does not exist, leaves the item without an image
                // instead of failing.
                if (!string.IsNullOrWhiteSpace(menu.Icon))
                {
                    // Checked and loaded from the same place, under the program's folder.
                    var icon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, menu.Icon);
                    if (File.Exists(icon))
                    {
                        // Image.FromFile keeps the file open for as long as the image lives.
                        item.Image = System.Drawing.Image.FromFile(icon);
                    }
                }
                items[index++] = item;
            }

            menuStrip.Items.AddRange(items);
            return menuStrip;
        }
    }
    /// <summary>
    /// Carries the settings for the tray icon; the constructor only copies its arguments into the
    /// properties.
    /// </summary>
    public class SystemTrayParameter
    {
        /// <summary>
        /// 创建构造函数
        /// </summary>
        /// <param name="Icon">托盘小图标URI</param>
        /// <param name="MinText">托盘文字</param>
        /// <param name="TipText">托盘提示气泡内容</param>
        /// <param name="Time">托盘气泡显示时间</param>
        /// <param name="dbClick">托盘图标双击事件</param>
        public SystemTrayParameter(Stream Icon, string MinText, string TipText, int Time, System.Windows.Forms.MouseEventHandler dbClick)
        {
            this.Icon = Icon;
            this.MinText = MinText;
            this.TipText = TipText;
            this.Time = Time;
            this.dbClick = dbClick;
        }
        /// <summary>
        /// 托盘小图标URI
        /// </summary>
        public Stream Icon { set; get; }
        /// <summary>
        /// 托盘文字
        /// </summary>
        public string MinText { set; get; }
        /// <summary>
        /// 托盘提示气泡内容
        /// </summary>
        public string TipText { set; get; }

        /// <summary>
        /// 托盘提示气泡内容显示时间
        /// </summary>
        public int Time { set; get; }

        /// <summary>
        /// 托盘图标的双击事件
        /// </summary>
        public System.Windows.Forms.MouseEventHandler dbClick { set; get; }
    }
    /// <summary>
    /// Describes one tray menu entry: its caption, an icon path relative to the program folder, and
    /// its click handler.
    /// </summary>
    public class SystemTrayMenu
    {
        public string Txt { set; get; }
        public string Icon { set; get; }
        public EventHandler Click { set; get; }
    }
}
