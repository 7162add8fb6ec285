/*
 * Loads and saves login settings as UTF-8 JSON in Config.json under the configured root folder.
 * Load records the file path in a static field that Save later writes to, so Load must run before
 * Save.
 */
namespace Vallevik.Model
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows;
    using log4net;
    using Newtonsoft.Json;

    public class SystemConfigModel
    {
        private static string ConfigPath;

        public string DefaultUserName { get; set; }

        public string Password { get; set; }

        public bool AutoLogin { get; set; }

        public static SystemConfigModel Load()
        {
            LogManager.GetLogger("config").Info("begin load config");
            SystemConfigModel configModel = null;
            // ConfigPath is assigned only here, so Save depends on Load having run first.
            ConfigPath = Path.Combine(Vallevik.GlobalContext.ConfigRootPath, "Config.json");
            if (File.Exists(ConfigPath))
            {
                configModel = JsonConvert.DeserializeObject<SystemConfigModel>(File.ReadAllText(ConfigPath, Encoding.UTF8));
            }
            else
            {
                // A missing file yields default settings: empty credentials and AutoLogin false.
                configModel = new SystemConfigModel();
            }
            LogManager.GetLogger("config").Info("config loaded");
            return configModel;
        }

        public void Save()
        {
            try
            {
                // The folder is created on demand because Load never creates it when the file is
                // absent.
                if (!Directory.Exists(Vallevik.GlobalContext.ConfigRootPath)) Directory.CreateDirectory(Vallevik.GlobalContext.ConfigRootPath);
                File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(this), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
