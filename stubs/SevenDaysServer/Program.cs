// Stand-in for the 7 Days to Die dedicated server: logs its config, takes players as TCP connections
// that send "<platform id> <name>", and answers kick, ban and shutdown on its console.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;

var uptime = Stopwatch.StartNew();
var players = new Dictionary<int, (TcpClient Client, string PlatformId)>();
var banned = new HashSet<string>();
var nextEntityId = 171;

void Log(string level, string message)
{
    lock (players)
    {
        Console.Write($"{DateTime.Now:s} {uptime.Elapsed.TotalSeconds:F3} {level} {message}\n\n(Filename: ./Runtime/Export/Debug/Debug.bindings.h Line: 35)\n");
    }
}

void Serve(TcpClient client)
{
    using (client)
    {
        var reader = new StreamReader(client.GetStream());
        var hello = reader.ReadLine()?.Split(' ', 2);
        int id;
        lock (players)
        {
            if (hello == null || hello.Length < 2 || banned.Contains(hello[0]))
            {
                return;
            }

            id = nextEntityId++;
            players[id] = (client, hello[0]);
        }

        Log("INF", $"Player connected, entityid={id}, name={hello[1]}, pltfmid={hello[0]}, crossid=EOS_{id}, steamOwner={hello[0]}, ip={client.Client.RemoteEndPoint}");
        try
        {
            while (reader.ReadLine() != null)
            {
            }
        }
        catch (IOException)
        {
        }

        lock (players)
        {
            players.Remove(id);
        }

        Log("INF", $"Player disconnected: EntityID={id}, PltfmId='{hello[0]}', CrossId='EOS_{id}', OwnerID='{hello[0]}', PlayerName='{hello[1]}'");
    }
}

var configFile = args.First(a => a.StartsWith("-configfile=")).Substring("-configfile=".Length);
var config = XDocument.Load(configFile).Root.Elements("property").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
foreach (var (name, value) in config)
{
    Log("INF", $"GamePref.{name} = {value}");
}

var listener = new TcpListener(IPAddress.Parse(config["ServerIP"]), int.Parse(config["ServerPort"]));
listener.Start();
Log("INF", "GameServer.Init successful");
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await listener.AcceptTcpClientAsync();
        _ = Task.Run(() => Serve(client));
    }
});

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "shutdown")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Only an entity id is taken as the target here, and "ban add" must have exactly two words
    // after it, while "kick" takes no reason; the game's own console also accepts a player name or
    // platform id for these commands.
    var target = words switch
    {
        ["kick", var entity] => entity,
        ["ban", "add", var entity, _, _] => entity,
        _ => null,
    };
    if (int.TryParse(target, out var id))
    {
        lock (players)
        {
            if (players.TryGetValue(id, out var player))
            {
                if (words[0] == "ban")
                {
                    banned.Add(player.PlatformId);
                }

                player.Client.Client.Shutdown(SocketShutdown.Both);
            }
        }
    }
    else if (words.Length > 0)
    {
        Log("ERR", $"Unknown command '{words[0]}'");
    }
}

listener.Stop();
