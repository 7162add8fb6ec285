using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Vallevik.Model;
using Vallevik.ViewModel;

namespace Vallevik
{
    /// <summary>
    /// Settings from App.config and what the whole client shares: the signed-in user, the data
    /// loaded at start, the file filters and size limits.
    /// </summary>
    public class GlobalContext
    {
        public static GlobalContext Current { get; } = new GlobalContext();

        /// <summary>
        /// 1 = 影楼 client, 2 = 工作室 client (appSetting ClientType).
        /// </summary>
        public static int ClientType = int.Parse(ConfigurationManager.AppSettings["ClientType"] ?? "1");

        /// <summary>
        /// The backend's address without a trailing '/' (appSetting ServerAddress).
        /// </summary>
        public static string ServerAddress = (ConfigurationManager.AppSettings["ServerAddress"] ?? "http://127.0.0.1:5000").TrimEnd('/');

        public static string ConfigRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Vallevik");

        /// <summary>
        /// Largest original photo of an order.
        /// </summary>
        public const long MaxImageSize = 100L * 1024 * 1024;

        /// <summary>
        /// Largest reference photo of a requirement.
        /// </summary>
        public const long MaxTryCompletedImageSize = 10L * 1024 * 1024;

        /// <summary>
        /// Largest certification or product photo.
        /// </summary>
        public const long MaxPhotoOrProductSize = 5L * 1024 * 1024;

        public SystemConfigModel SystemConfig { get; set; }

        public ConfigModel UserConfig { get; set; }

        public Customer Customer { get; set; }

        public CustomerInfo CustomerInfo { get; set; }

        public BasicParam BasicParam { get; } = new BasicParam();

        public QiniuInfo QiniuInfo { get; set; }

        public ServiceInfo ServiceInfo { get; set; }

        /// <summary>
        /// True while the transfer window is open.
        /// </summary>
        public bool TransmissionWindowStatus { get; set; }

        /// <summary>
        /// Extensions, lower case, of the photo files an order takes.
        /// </summary>
        public IList<string> Filters { get; } = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff" };

        public IList<CommonFileDialogFilter> ImgFilters { get; } = new List<CommonFileDialogFilter>
        {
            new CommonFileDialogFilter("图片", "jpg;jpeg;png;bmp;tif;tiff")
        };

        /// <summary>
        /// Photos a web page can show.
        /// </summary>
        public IList<CommonFileDialogFilter> WebImgFilters { get; } = new List<CommonFileDialogFilter>
        {
            new CommonFileDialogFilter("图片", "jpg;jpeg;png")
        };

        /// <summary>
        /// The one ViewModelLocator, App.xaml's resource "Locator".
        /// </summary>
        public ViewModelLocator VM => (ViewModelLocator)Application.Current.Resources["Locator"];

        /// <summary>
        /// Signs out: the signed-in state is forgotten and MainWindow ("logout") goes back to the
        /// signed-out home page with fresh view models.
        /// </summary>
        public static void Restart()
        {
            Storage.StorageManager.Current.Clear();
            Current.Customer = null;
            Current.CustomerInfo = null;
            Current.QiniuInfo = null;
            Current.UserConfig = null;
            Current.BasicParam.UserToken = null;
            Messenger.Default.Send(string.Empty, "logout");
        }

        public string TempDirectory
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Vallevik")).FullName; }
        }
    }
}
