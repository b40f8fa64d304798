/*
 * Builds the server wrapper from the given settings and the web methods bound to that wrapper,
 * keeping all three for callers.
 */
namespace SevenDaysModule
{
    public class PluginMain
    {
        public PluginMain(SevenDaysConfig settings)
        {
            Settings = settings;
            App = new SevenDaysApp(settings);
            WebMethods = new WebMethods(App);
        }

        public SevenDaysConfig Settings { get; }
        public SevenDaysApp App { get; }
        public WebMethods WebMethods { get; }
    }
}
