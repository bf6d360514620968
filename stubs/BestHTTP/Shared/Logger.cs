// Stands in for Best HTTP v3's logger types (namespace Best.HTTP.Shared.Logger): the default output prints
// through the Unity stand-in's Debug.
using System;

namespace Best.HTTP.Shared.Logger
{
    public enum Loglevels
    {
        All,
        Information,
        Warning,
        Error,
        Exception,
        None
    }

    public interface ILogOutput : IDisposable
    {
        bool AcceptColor { get; }
        void Write(Loglevels level, string logEntry);
        void Flush();
    }

    public interface ILogger
    {
        ILogOutput Output { get; set; }
    }

    internal sealed class UnityOutput : ILogOutput
    {
        public bool AcceptColor => false;

        public void Write(Loglevels level, string logEntry)
        {
            if (level >= Loglevels.Error)
                UnityEngine.Debug.LogError(logEntry);
            else if (level == Loglevels.Warning)
                UnityEngine.Debug.LogWarning(logEntry);
            else
                UnityEngine.Debug.Log(logEntry);
        }

        public void Flush() { }

        public void Dispose() { }
    }
}
