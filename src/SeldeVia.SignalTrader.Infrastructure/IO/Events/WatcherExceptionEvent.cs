using System;

namespace SeldeVia.SignalTrader.Infrastructure.IO.Events
{
    public sealed class WatcherExceptionEvent : EventArgs
    {
        public WatcherExceptionEvent(string watcherName, string filePath, Exception exception)
        {
            WatcherName = watcherName;
            FilePath = filePath;
            Exception = exception;
        }

        public string WatcherName { get; }

        public string FilePath { get; }

        public Exception Exception { get; }
    }
}
