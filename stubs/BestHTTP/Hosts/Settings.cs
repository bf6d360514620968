// Stands in for Best HTTP v3's per-host settings (namespace Best.HTTP.Hosts.Settings), kept as values.
using System;
using System.Collections.Generic;

namespace Best.HTTP.Hosts.Settings
{
    public sealed class HostSettingsManager
    {
        private readonly Dictionary<string, HostSettings> byHost =
            new Dictionary<string, HostSettings>(StringComparer.OrdinalIgnoreCase) { ["*"] = new HostSettings() };

        /// The settings of that host, else the wildcard ("*") ones when asked to fall back, else null.
        public HostSettings Get(string hostname, bool fallbackToWildcard = true)
        {
            lock (byHost)
            {
                if (byHost.TryGetValue(hostname, out HostSettings settings))
                    return settings;
                return fallbackToWildcard ? byHost["*"] : null;
            }
        }
    }

    public sealed class HostSettings
    {
        public HTTP2ConnectionSettings HTTP2ConnectionSettings { get; } = new HTTP2ConnectionSettings();
    }

    public sealed class HTTP2ConnectionSettings
    {
        public TimeSpan PingFrequency { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
    }
}
