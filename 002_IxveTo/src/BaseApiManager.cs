using Best.HTTP;
using Best.HTTP.Hosts.Settings;
using Best.HTTP.Shared;
using System;
using Best.HTTP.Shared.Logger;
using UnityEngine;

/// <summary>
/// Base for API singletons: it builds environment URLs, configures Best HTTP once and clears retry
/// state on disable.
/// </summary>
public class BaseApiManager : MonoBehaviour
{
    public enum ApiEnvironment
    {
        Local,
        Dev,
        QA,
        Staging,
        Live
    }


    /// <summary>
    /// Selects the base URL for every request built through GetApiUrl.
    /// </summary>
    public static ApiEnvironment ActiveEnvironment = ApiEnvironment.Live; // 👈 Change here

    private static bool _http2SettingsApplied;

    /// <summary>The Local environment's base URL; the start points it at a server on this machine.</summary>
    public static string LocalApiRoot = "http://203.0.113.10:3006/api/";


    private static string GetBaseUrl(ApiEnvironment environment)
    {
        switch (environment)
        {
            case ApiEnvironment.Local:
                return LocalApiRoot;

            case ApiEnvironment.Dev:
                return "https://dev.api.racing.example/api/";

            case ApiEnvironment.QA:
                return "https://qa.api.racing.example/api/";

            case ApiEnvironment.Staging:
                return "https://staging.api.racing.example/api/";

            case ApiEnvironment.Live:
                return "https://api.racing.example/api/";

            default:
                throw new ArgumentOutOfRangeException(nameof(environment), environment, null);
        }
    }

    public static string GetApiUrl(string version, string endpoint)
    {
        string baseUrl = GetBaseUrl(ActiveEnvironment);
        // Plain concatenation, so version needs a trailing slash and endpoint none at the start.
        return baseUrl + version + endpoint;
    }

    public static string GetApiRootUrl()
    {
        return GetBaseUrl(ActiveEnvironment);
    }

    /// Enables Best HTTP/2 connection-level keepalive pings (sent every 15s)
    /// so long-idle sockets don't get silently dropped by the gateway, and
    /// installs a log filter that drops the known-benign "Safe handle" line.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void ConfigureHttp2KeepAlive()
    {
        // Guard keeps the log sink from being wrapped twice if this runs again.
        if (_http2SettingsApplied)
        {
            return;
        }
        _http2SettingsApplied = true;

        // The "*" entry applies these HTTP/2 settings to all hosts.
        HostSettings settings = HTTPManager.PerHostSettings.Get("*", true);
        settings.HTTP2ConnectionSettings.PingFrequency = TimeSpan.FromSeconds(15);
        // Ping responses are awaited for up to 10 s.
        settings.HTTP2ConnectionSettings.Timeout = TimeSpan.FromSeconds(10);

        // Wraps the original sink so filtered lines never reach it.
        HTTPManager.Logger.Output = new FilteredLogOutput(HTTPManager.Logger.Output);
    }

    /// Drops only the known-benign "safe handle has been closed" log entry.
    /// Scoped to this log path only — nothing else is affected.
    private sealed class FilteredLogOutput : ILogOutput
    {
        private const string SuppressedSignature = "Safe handle has been closed";
        private readonly ILogOutput _inner;

        public FilteredLogOutput(ILogOutput inner)
        {
            _inner = inner;
        }

        public bool AcceptColor => _inner.AcceptColor;

        public void Write(Loglevels level, string logEntry)
        {
            // Only entries containing this text are dropped; everything else is passed on
            // unchanged.
            if (logEntry != null && logEntry.Contains(SuppressedSignature))
                return;

            _inner.Write(level, logEntry);
        }

        public void Flush()
        {
            _inner.Flush();
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDisable()
    {
        // Stops pending Invoke retries and delayed checks from running on a disabled object.
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            // Clears the handler so a retry click cannot call into a disabled manager.
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }
    protected virtual void OnDestroy() { StopAllCoroutines(); }
}
