using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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

            // Both calls pass a platform id, which is the user's Id; the unknown one must leave no
            // ERR line in the server log, as checked below.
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
            // Joining only opens the sockets, so the test waits until both connect lines have been
            // parsed.
            TestHost.WaitFor(() => host.Plugin.App.Users.Count() == 2);

            host.Plugin.WebMethods.KickUserByID("Steam_1");

            Assert.True(TestHost.Dropped(alice));
            TestHost.WaitFor(() => host.Plugin.App.Users.Count() == 1);
            var user = Assert.Single(host.Plugin.App.Users);
            Assert.Equal(("Steam_2", "Bob"), (user.Id, user.Name));
            // The user's SessionID has to be the entity id that the server logged for Bob.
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
                settings.Server.LandClaimDecayMode = SevenDaysConfig.ServerConfig.LandDecay.Exponential;
                settings.Server.CustomTelnetPassword = customTelnetPassword;
            });
            host.Start();

            var properties = XDocument.Load(Path.Combine(host.InstallPath, "serverconfig.xml")).Root.Elements("property")
                .ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
            // Equal counts show that each public field becomes exactly one property, with none
            // extra.
            Assert.Equal(typeof(SevenDaysConfig.ServerConfig).GetFields().Length, properties.Count);
            Assert.Equal("Zed Land", properties["ServerName"]);
            // Hard is written as its number, not its name, and booleans come out as lower-case
            // "true".
            Assert.Equal("3", properties["GameDifficulty"]);
            Assert.Equal("1", properties["LandClaimDecayMode"]);
            Assert.Equal("Navezgane", properties["GameWorld"]);
            Assert.Equal("NorthAmericaEast", properties["Region"]);
            Assert.Equal("true", properties["EACEnabled"]);
            // An empty custom password keeps the default CHANGEME, while "secret" replaces it.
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

            // Both arguments are null and the app, as a caller would pass them, and the method is
            // invoked without an instance, so it must be static.
            var choices = (IEnumerable<string>)source.Type.GetMethod(source.Method).Invoke(null, new object[] { null, app });

            Assert.All(expected, choice => Assert.Contains(choice, choices));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConsoleReachesTheServerAndGarbageIsSuppressedWhenOn(bool suppressGarbage)
        {
            using var host = new TestHost(settings => settings.Server.SuppressGarbage = suppressGarbage);
            // Sent before Start, this line is dropped, which is why exactly one "Unknown command"
            // error is expected.
            host.Plugin.App.WriteLine("hello");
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

            // Writing shutdown directly, instead of calling Stop, leaves stopping false, so the
            // exit counts as a failure.
            host.Plugin.App.WriteLine("shutdown");

            TestHost.WaitFor(() => !host.Plugin.App.Users.Any());
            // The wait gives a restarted server time to log its second init line before the count.
            Thread.Sleep(1000);
            Assert.Equal(restartOnFailure ? 2 : 1, host.Count("GameServer.Init successful"));
            host.Plugin.App.WriteLine("hello");
            host.Plugin.App.Stop();
            // After Stop nothing listens on the port any more, with or without a restart, so
            // connecting fails.
            Assert.Throws<SocketException>(() => host.Join("Steam_1 Alice"));
        }

        [Theory]
        [InlineData(false, "public")]
        [InlineData(true, "latest_experimental")]
        public void UpdateInstallsTheChosenBranchIntoSteamCMDPath(bool useExperimentalBeta, string branch)
        {
            using var host = new TestHost(settings => settings.Updates.UseExperimentalBeta = useExperimentalBeta);

            // The constructor has already run Update, so the folder holds what steamcmd left
            // there.
            var manifest = File.ReadAllText(Path.Combine(host.InstallPath, "steamapps", "appmanifest_294420.acf"));

            // Without the experimental option no -beta flag is passed, and the test expects the
            // public branch.
            Assert.Contains($"\"BetaKey\"\t\t\"{branch}\"", manifest);
            Assert.True(File.Exists(Path.Combine(host.InstallPath, "7DaysToDieServer.x86_64")));
        }

        [Fact]
        public void UpdateInstallsUModFromItsURLsOverWhatIsThere()
        {
            var zip = new MemoryStream();
            // leaveOpen is true, so the zip stream stays usable after the archive is written out.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using var writer = new StreamWriter(archive.CreateEntry("7DaysToDieServer_Data/Managed/uMod.dll").Open());
                writer.Write("umod");
            }

            // A local HTTP server on a free port serves the zip for /download and the text
            // "compiler" for any other path.
            var url = $"http://127.0.0.1:{TestHost.FreePort()}/";
            using var listener = new HttpListener { Prefixes = { url } };
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    context.Response.Close(context.Request.Url.AbsolutePath == "/download" ? zip.ToArray() : Encoding.UTF8.GetBytes("compiler"), false);
                }
            });

            using var host = new TestHost(settings =>
            {
                settings.Updates.InstallUMod = true;
                settings.Updates.UModDownloadURL = $"{url}download";
                settings.Updates.UModCompilerURL = $"{url}files/Compiler.x86_x64";
            });
            // The constructor's Update already installed uMod with these settings, so this second
            // run has to overwrite existing files.
            host.Plugin.App.Update();

            Assert.Equal("umod", File.ReadAllText(Path.Combine(host.InstallPath, "7DaysToDieServer_Data/Managed/uMod.dll")));
            var compiler = Path.Combine(host.InstallPath, "Compiler.x86_x64");
            Assert.Equal("compiler", File.ReadAllText(compiler));
            Assert.True(File.GetUnixFileMode(compiler).HasFlag(UnixFileMode.UserExecute));
            // The server must still start once the uMod files are in place.
            host.Start();
        }
    }
}
