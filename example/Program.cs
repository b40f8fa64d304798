// Does AMP's part: loads the settings, starts the module, shows its log and takes an admin's typed lines.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using ModuleShared;
using SevenDaysModule;

// IncludeFields is needed because the settings are public fields, and the converter reads enums by
// name.
var options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
// Without a config file the defaults of SevenDaysConfig are used.
var settings = File.Exists("SevenDaysConfig.json")
    ? JsonSerializer.Deserialize<SevenDaysConfig>(File.ReadAllText("SevenDaysConfig.json"), options)
    : new SevenDaysConfig();
var plugin = new PluginMain(settings);
plugin.App.ConsoleOutput += Console.WriteLine;

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', 2);
    // A line such as "KickUserByID Steam_1" calls that method with the rest of the line as its one
    // argument, but only if the method carries JSONMethod.
    var method = typeof(WebMethods).GetMethod(words[0]);
    // Whole-line commands are checked first; any other line goes to the server console.
    if (line == "update")
    {
        plugin.App.Update();
    }
    else if (line == "start")
    {
        plugin.App.Start();
    }
    else if (line == "stop")
    {
        plugin.App.Stop();
    }
    else if (line == "users")
    {
        foreach (var user in plugin.App.Users)
        {
            Console.WriteLine($"{user.Id} {user.Name} {user.SessionID}");
        }
    }
    else if (words.Length == 2 && method != null && method.IsDefined(typeof(JSONMethodAttribute)))
    {
        method.Invoke(plugin.WebMethods, new object[] { words[1] });
    }
    else
    {
        plugin.App.WriteLine(line);
    }
}

// When input ends, the server is stopped and its log reader is awaited.
plugin.App.Stop();
