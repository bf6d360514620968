// Stands in for Best HTTP v3's HTTPManager (namespace Best.HTTP.Shared): the per-host settings and the logger,
// kept as values. The replacement writes its own error lines through HTTPManager.Logger.Output.
using Best.HTTP.Hosts.Settings;
using Best.HTTP.Shared.Logger;

namespace Best.HTTP.Shared
{
    public static class HTTPManager
    {
        public static HostSettingsManager PerHostSettings { get; } = new HostSettingsManager();

        public static ILogger Logger { get; } = new DefaultLogger();

        internal static void Write(Loglevels level, string entry)
        {
            ILogOutput output = Logger.Output;
            if (output != null)
                output.Write(level, "[BestHTTP] " + entry);
        }

        private sealed class DefaultLogger : ILogger
        {
            public ILogOutput Output { get; set; } = new UnityOutput();
        }
    }
}
