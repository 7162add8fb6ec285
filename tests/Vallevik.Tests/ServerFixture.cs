using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using VallevikServer;
using Xunit;

namespace Vallevik.Tests
{
    /// <summary>One object store in a fresh temp folder and the backend stand-in on a free port, for every test.</summary>
    public class ServerFixture : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "vallevik-tests-" + Guid.NewGuid().ToString("N"));
        public BackendServer Server { get; }
        public int Port { get; }

        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("VALLEVIK_CLOUD_ROOT", Root);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new BackendServer(Port);
            Server.Start();
        }

        /// <summary>
        /// Points the client at this server, with fresh settings, no cached upload token and no
        /// transfer jobs, its uploaders taking their token as the application wires them.
        /// </summary>
        public void UseAsClient()
        {
            GlobalContext.ServerAddress = Server.Address;
            GlobalContext.ConfigRootPath = Path.Combine(Path.GetTempPath(), "vallevik-config-" + Guid.NewGuid().ToString("N"));
            GlobalContext.Current.QiniuInfo = null;
            Vallevik.Storage.Qiniu.QiniuTokenProvider.TokenAccessor = Vallevik.Storage.Qiniu.QiniuTokenCache.GetUploadToken;
            Vallevik.Storage.StorageManager.UiDispatcher = () => null;
            Vallevik.Storage.StorageManager.Current.Clear();
        }

        public static string NewFile(int size, int seed = 1)
        {
            var data = new byte[size];
            new Random(seed).NextBytes(data);
            var path = Path.Combine(Path.GetTempPath(), "vallevik-src-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// What each element of a window's XAML bound to the command hands it, as WPF reads the
        /// markup: an attribute's CommandParameter is a string, a &lt;sys:Int32&gt; element an Int32.
        /// </summary>
        public static List<object> CommandParameters(string xaml, string command)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Vallevik.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return XDocument.Load(Path.Combine(dir, "003_Vallevik", "src", "View", xaml)).Descendants()
                .Where(e => (string)e.Attribute("Command") == "{Binding " + command + "}")
                .Select(e => (object)(string)e.Attribute("CommandParameter")
                    ?? int.Parse(e.Elements().Single(p => p.Name.LocalName.EndsWith(".CommandParameter")).Elements().Single(v => v.Name.LocalName == "Int32").Value))
                .ToList();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
