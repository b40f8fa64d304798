/*
 * Gives each test a fresh temporary folder and a PluginMain whose server installs there and
 * listens on a free loopback port. Its constructor applies the test's changes, runs Update and
 * queues every console line into Log. Start waits for the server's init line, Join connects a fake
 * player, and Dispose stops the server and deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SevenDaysModule.Tests
{
    public sealed class TestHost : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        static TestHost()
        {
            // Putting the stubs folder first on PATH, with ':' as on Unix, makes programs started
            // by name, such as steamcmd, resolve there.
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            Environment.SetEnvironmentVariable("PATH", $"{stubs}:{Environment.GetEnvironmentVariable("PATH")}");
        }

        public TestHost(Action<SevenDaysConfig> configure = null)
        {
            var settings = new SevenDaysConfig();
            settings.Server.SteamCMDPath = Path.Combine(folder, "7d2d");
            settings.Server.ServerIP = "127.0.0.1";
            settings.Server.ServerPort = FreePort();
            // The test's changes run after the defaults, so they can override them, and before
            // Update, so they also shape the install.
            configure?.Invoke(settings);
            Plugin = new PluginMain(settings);
            Plugin.App.ConsoleOutput += Log.Enqueue;
            Plugin.App.Update();
        }

        public PluginMain Plugin { get; }
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();
        public string InstallPath => Plugin.Settings.Server.SteamCMDPath;

        public int Count(string text) => Log.Count(line => line.Contains(text));

        public void Start()
        {
            Plugin.App.Start();
            WaitFor(() => Count("GameServer.Init successful") > 0);
        }

        public TcpClient Join(string player)
        {
            var client = new TcpClient("127.0.0.1", Plugin.Settings.Server.ServerPort) { ReceiveTimeout = 10000 };
            client.GetStream().Write(System.Text.Encoding.UTF8.GetBytes($"{player}\n"));
            return client;
        }

        /// <summary>
        /// A read returning 0 means the server closed the connection; the 10-second ReceiveTimeout
        /// set in Join makes an open one throw rather than hang.
        /// </summary>
        public static bool Dropped(TcpClient client) => client.GetStream().Read(new byte[1]) == 0;

        public static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Plugin.App.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The port is free only when asked; it is released before return, so another program could
        /// take it first.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
