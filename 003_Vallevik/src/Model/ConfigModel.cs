namespace Vallevik.Model
{
    using System;
    using System.IO;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// One user's settings, kept as ConfigRootPath\&lt;user&gt;\Config.json beside the program's
    /// SystemConfigModel.
    /// </summary>
    public class ConfigModel
    {
        private string configPath;

        /// <summary>
        /// Where order files are downloaded; a folder under My Documents until the user picks one.
        /// </summary>
        public string OrderFileRootPath { get; set; }

        /// <summary>
        /// The single-photo price last used for an order.
        /// </summary>
        public double Price { get; set; }

        public static ConfigModel Load(string userName)
        {
            var path = Path.Combine(GlobalContext.ConfigRootPath, userName, "Config.json");
            var config = File.Exists(path) ? JsonConvert.DeserializeObject<ConfigModel>(File.ReadAllText(path, Encoding.UTF8)) : null;
            config = config ?? new ConfigModel();
            config.configPath = path;
            if (string.IsNullOrEmpty(config.OrderFileRootPath))
            {
                config.OrderFileRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Vallevik", userName);
            }
            Directory.CreateDirectory(config.OrderFileRootPath);
            return config;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            File.WriteAllText(configPath, JsonConvert.SerializeObject(this), Encoding.UTF8);
        }
    }
}
