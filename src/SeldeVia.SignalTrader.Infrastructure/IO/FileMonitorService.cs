/*
 * Keeps at most one signal file watcher. It is built lazily on the first StartMonitoring call. The
 * watcher is timer-triggered, filters *.txt, remembers the last line, and maps lines with
 * SignalRawDataMapper. StopMonitoring disposes the watcher and clears the field, so the next
 * StartMonitoring builds a fresh one with the new directory and handlers.
 */
using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using SeldeVia.SignalTrader.Infrastructure.IO.Enums;
using SeldeVia.SignalTrader.Infrastructure.IO.Events;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    public sealed class FileMonitorService
    {
        private IFileWatcher<MultiChartsSignalRawData> _signalWatcher;

        public void StartMonitoring(string targetDirectory, EventHandler<RawDataEvent<MultiChartsSignalRawData>> onNewSignal, EventHandler<WatcherExceptionEvent> onException)
        {
            // While a watcher exists, the targetDirectory and handlers passed here are ignored,
            // and only Start is repeated.
            if (_signalWatcher == null)
            {
                _signalWatcher = new FileWatcherBuilder<MultiChartsSignalRawData>()
                    .WithName("MultiCharts_Position")
                    .WatchingTo(targetDirectory)
                    .WithFilter("*.txt")
                    .HasBehaviors(FileWatcherBehavior.RememberLastLine)
                    .ParseAs(builder =>
                    {
                        builder.WithMapper(new SignalRawDataMapper());
                    })
                    .BasedOn(FileWatcherTriggerMode.Time)
                    .NotifyTo(onNewSignal)
                    .NotifyExceptionTo(onException)
                    .Build();
            }
            _signalWatcher.Start();
        }

        public void StopMonitoring()
        {
            // A watcher that was built but is not started returns here without being disposed.
            if (_signalWatcher == null || !_signalWatcher.Started)
                return;

            _signalWatcher.Stop();
            _signalWatcher?.Dispose();
            _signalWatcher = null;
        }
    }
}
