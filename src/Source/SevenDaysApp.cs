/*
 * Installs, runs and watches a dedicated game server process. Update fetches the server through
 * steamcmd and can add uMod files; Start writes serverconfig.xml from the server settings,
 * launches the process and reads its standard output on a background task. Each output line
 * updates the users list before it is passed to ConsoleOutput, unless it is filtered out. The list
 * is shared between that task and callers, so every access locks it. When the output ends the list
 * is emptied and, unless Stop asked for the end, the server may be started again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    public class SevenDaysUser
    {
        public string Id;
        public string Name;
        public string SessionID;
    }

    public class SevenDaysApp : IApplicationWrapper
    {
        /// <summary>
        /// Group 1 is the entity id, 2 the name and 3 the platform id up to the next comma, so "...
        /// entityid=171, name=Alice, pltfmid=Steam_1, ..." gives 171, Alice and Steam_1.
        /// </summary>
        private static readonly Regex PlayerConnected = new Regex(@" INF Player connected, entityid=(\d+), name=(.*), pltfmid=([^,]+),");
        private static readonly Regex PlayerDisconnected = new Regex(@" INF Player disconnected: EntityID=(\d+),");

        private readonly SevenDaysConfig settings;
        private readonly List<SevenDaysUser> users = new List<SevenDaysUser>();
        private Process server;
        private Task running;
        /// <summary>
        /// Stop sets this before it sends shutdown, so the reading task treats the exit as asked
        /// for and skips the restart; Start clears it again.
        /// </summary>
        private bool stopping;

        public SevenDaysApp(SevenDaysConfig settings)
        {
            this.settings = settings;
        }

        public event Action<string> ConsoleOutput;

        public IEnumerable<SevenDaysUser> Users
        {
            get
            {
                lock (users)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while the
                    // log task adds and removes users.
                    return users.ToList();
                }
            }
        }

        public void WriteLine(string line)
        {
            // Lines sent before Start or after the process has exited are dropped without error.
            if (server == null || server.HasExited)
            {
                return;
            }

            server.StandardInput.WriteLine(line);
        }

        public void Update()
        {
            var path = settings.Server.SteamCMDPath;
            var beta = settings.Updates.UseExperimentalBeta ? " -beta latest_experimental" : "";
            Process.Start("steamcmd", $"+force_install_dir \"{path}\" +login anonymous +app_update 294420{beta} validate +quit").WaitForExit();
            if (!settings.Updates.InstallUMod)
            {
                return;
            }

            using var http = new HttpClient();
            // The third argument overwrites files that are already there, so running Update again
            // replaces an earlier uMod install.
            ZipFile.ExtractToDirectory(http.GetStreamAsync(settings.Updates.UModDownloadURL).Result, path, true);
            // The compiler is saved under the last segment of its URL, so
            // ".../files/Compiler.x86_x64" becomes "Compiler.x86_x64" inside the install path.
            var compiler = Path.Combine(path, new Uri(settings.Updates.UModCompilerURL).Segments.Last());
            File.WriteAllBytes(compiler, http.GetByteArrayAsync(settings.Updates.UModCompilerURL).Result);
            File.SetUnixFileMode(compiler, File.GetUnixFileMode(compiler) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        }

        public void Start()
        {
            var path = settings.Server.SteamCMDPath;
            // The file is written before launch, and the process's working directory is the same
            // path, so the relative -configfile name finds it.
            File.WriteAllText(Path.Combine(path, "serverconfig.xml"), $"<?xml version=\"1.0\"?>\n{ServerConfigXml()}\n");
            var startInfo = new ProcessStartInfo(Path.GetFullPath(Path.Combine(path, "7DaysToDieServer.x86_64")),
                "-logfile - -quit -batchmode -nographics -configfile=serverconfig.xml -dedicated")
            {
                WorkingDirectory = path,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            stopping = false;
            server = Process.Start(startInfo);
            // The log task is given its own process rather than the field, which a restart
            // replaces.
            var process = server;
            running = Task.Run(() => ReadLog(process));
        }

        public void Stop()
        {
            if (running == null || running.IsCompleted)
            {
                return;
            }

            // stopping must be set before shutdown is sent, or the log task could see the output
            // end first and restart the server.
            stopping = true;
            WriteLine("shutdown");
            running.Wait();
        }

        private XElement ServerConfigXml()
        {
            var config = settings.Server;
            var properties = config.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(field =>
            {
                // A non-empty CustomTelnetPassword replaces TelnetPassword in the file, so
                // "secret" is written as "secret", while an empty one leaves the field's own
                // value.
                var value = field.Name == nameof(config.TelnetPassword) && config.CustomTelnetPassword != "" ? config.CustomTelnetPassword : field.GetValue(config);
                return new XElement("property", new XAttribute("name", field.Name), new XAttribute("value", FormatValue(value)));
            });
            return new XElement("ServerSettings", properties);
        }

        private static string FormatValue(object value)
        {
            // Booleans are written in lower case, enums marked WriteAsString by name and other
            // enums by number; the tests expect GameDifficulty Hard to be written as "3".
            return value switch
            {
                bool flag => flag ? "true" : "false",
                Enum member when member.GetType().IsDefined(typeof(WriteAsStringAttribute)) => member.ToString(),
                Enum member => Convert.ToInt64(member).ToString(),
                _ => $"{value}",
            };
        }

        private void ReadLog(Process process)
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                ReadLogLine(line);
            }

            // Emptying the list here keeps players from staying listed after the server has gone,
            // whether it stopped or failed.
            process.WaitForExit();
            lock (users)
            {
                users.Clear();
            }

            if (!stopping && settings.Server.RestartOnFailure)
            {
                Start();
            }
        }

        private void ReadLogLine(string line)
        {
            var connected = PlayerConnected.Match(line);
            var disconnected = PlayerDisconnected.Match(line);
            lock (users)
            {
                if (connected.Success)
                {
                    // Connect and disconnect messages are parsed before the garbage filter, so a
                    // suppressed line never affects tracking.
                    users.Add(new SevenDaysUser { SessionID = connected.Groups[1].Value, Name = connected.Groups[2].Value, Id = connected.Groups[3].Value });
                }

                if (disconnected.Success)
                {
                    users.RemoveAll(u => u.SessionID == disconnected.Groups[1].Value);
                }
            }

            // With SuppressGarbage on, blank lines and lines starting "(Filename: " are not passed
            // to listeners.
            if (settings.Server.SuppressGarbage && (line.Trim() == "" || line.StartsWith("(Filename: ")))
            {
                return;
            }

            ConsoleOutput?.Invoke(line);
        }
    }
}
