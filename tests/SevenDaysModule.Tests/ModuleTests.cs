using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using ModuleShared;
using Xunit;

namespace SevenDaysModule.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void BanDropsThePlayerAndTurnsThemAwayButAnUnknownIdDoesNothing()
        {
            using var host = new TestHost();
            host.Start();
            using var alice = host.Join("Steam_1 Alice");
            TestHost.WaitFor(() => host.Plugin.App.Users.Any());

            host.Plugin.WebMethods.BanUserByID("nobody");
            host.Plugin.WebMethods.BanUserByID("Steam_1");

            Assert.True(TestHost.Dropped(alice));
            TestHost.WaitFor(() => !host.Plugin.App.Users.Any());
            Assert.Equal(0, host.Count(" ERR "));
            using var again = host.Join("Steam_1 Alice");
            Assert.True(TestHost.Dropped(again));
            Assert.Empty(host.Plugin.App.Users);
        }

        [Fact]
        public void KickDropsOnlyThatPlayer()
        {
            using var host = new TestHost();
            host.Start();
            using var alice = host.Join("Steam_1 Alice");
            using var bob = host.Join("Steam_2 Bob");
            TestHost.WaitFor(() => host.Plugin.App.Users.Count() == 2);

            host.Plugin.WebMethods.KickUserByID("Steam_1");

            Assert.True(TestHost.Dropped(alice));
            TestHost.WaitFor(() => host.Plugin.App.Users.Count() == 1);
            var user = Assert.Single(host.Plugin.App.Users);
            Assert.Equal(("Steam_2", "Bob"), (user.Id, user.Name));
            Assert.Contains($"entityid={user.SessionID}, name=Bob", string.Join("\n", host.Log));
        }

        [Theory]
        [InlineData("", "CHANGEME")]
        [InlineData("secret", "secret")]
        public void StartWritesEveryServerSettingToServerConfig(string customTelnetPassword, string telnetPassword)
        {
            using var host = new TestHost(settings =>
            {
                settings.Server.ServerName = "Zed Land";
                settings.Server.GameDifficulty = SevenDaysConfig.ServerConfig.GameDifficultySetting.Hard;
                settings.Server.CustomTelnetPassword = customTelnetPassword;
            });
            host.Start();

            var properties = XDocument.Load(Path.Combine(host.InstallPath, "serverconfig.xml")).Root.Elements("property")
                .ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
            Assert.Equal(typeof(SevenDaysConfig.ServerConfig).GetFields().Length, properties.Count);
            Assert.Equal("Zed Land", properties["ServerName"]);
            Assert.Equal("3", properties["GameDifficulty"]);
            Assert.Equal("Navezgane", properties["GameWorld"]);
            Assert.Equal("NorthAmericaEast", properties["Region"]);
            Assert.Equal("true", properties["EACEnabled"]);
            Assert.Equal(telnetPassword, properties["TelnetPassword"]);
            Assert.Equal(1, host.Count("GamePref.ServerName = Zed Land"));
        }

        [Theory]
        [InlineData(nameof(SevenDaysConfig.ServerConfig.ServerIP), "0.0.0.0", "127.0.0.1")]
        [InlineData(nameof(SevenDaysConfig.ServerConfig.GameWorld), "Navezgane", "RWG")]
        public void ChoiceListsComeFromTheirSelectionSources(string field, params string[] expected)
        {
            var source = typeof(SevenDaysConfig.ServerConfig).GetField(field).GetCustomAttribute<StringSelectionSourceAttribute>();
            var app = new PluginMain(new SevenDaysConfig()).App;

            var choices = (IEnumerable<string>)source.Type.GetMethod(source.Method).Invoke(null, new object[] { null, app });

            Assert.All(expected, choice => Assert.Contains(choice, choices));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConsoleReachesTheServerAndGarbageIsSuppressedWhenOn(bool suppressGarbage)
        {
            using var host = new TestHost(settings => settings.Server.SuppressGarbage = suppressGarbage);
            host.Start();

            host.Plugin.App.WriteLine("hello");

            TestHost.WaitFor(() => host.Count("ERR Unknown command 'hello'") == 1);
            Assert.Equal(suppressGarbage, host.Count("(Filename: ") == 0);
            Assert.Equal(suppressGarbage, !host.Log.Contains(""));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ServerEndingByItselfEmptiesUsersAndRestartsOnlyWithRestartOnFailure(bool restartOnFailure)
        {
            using var host = new TestHost(settings => settings.Server.RestartOnFailure = restartOnFailure);
            host.Start();
            using var alice = host.Join("Steam_1 Alice");
            TestHost.WaitFor(() => host.Plugin.App.Users.Any());

            host.Plugin.App.WriteLine("shutdown");

            TestHost.WaitFor(() => !host.Plugin.App.Users.Any());
            Thread.Sleep(1000);
            Assert.Equal(restartOnFailure ? 2 : 1, host.Count("GameServer.Init successful"));
            host.Plugin.App.Stop();
            Assert.Throws<SocketException>(() => host.Join("Steam_1 Alice"));
        }

        [Fact]
        public void UpdateInstallsThePublicBranchIntoSteamCMDPath()
        {
            using var host = new TestHost();

            var manifest = File.ReadAllText(Path.Combine(host.InstallPath, "steamapps", "appmanifest_294420.acf"));

            Assert.Contains("\"BetaKey\"\t\t\"public\"", manifest);
            Assert.True(File.Exists(Path.Combine(host.InstallPath, "7DaysToDieServer.x86_64")));
        }
    }
}
