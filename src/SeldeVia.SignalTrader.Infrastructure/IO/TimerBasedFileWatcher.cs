using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// 定時（約每秒）檢查目錄內檔案大小與修改時間，於檔案變動時轉送訊息的檔案監視器
    /// </summary>
    public sealed class TimerBasedFileWatcher<TRawData> : FileWatcherBase<TRawData>
        where TRawData : class, IRawData, new()
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

        private readonly Dictionary<string, (long Length, DateTime LastWriteTime)> _fileStates = new Dictionary<string, (long, DateTime)>();
        private readonly Timer _timer;

        public TimerBasedFileWatcher(string name) : base(name)
        {
            _timer = new Timer(_ => CheckFiles(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public override ICollection<string> Filters { get; } = new List<string>();

        public override string TargetDirectory { get; set; }

        public override bool Started { get; protected set; }

        public override void Start()
        {
            _fileStates.Clear();
            foreach (var file in WatchedFiles())
                _fileStates[file] = StateOf(file);
            RememberPresentLines();
            Started = true;
            _timer.Change(Interval, Timeout.InfiniteTimeSpan);
        }

        public override void Stop()
        {
            Started = false;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void CheckFiles()
        {
            foreach (var file in WatchedFiles())
            {
                var state = StateOf(file);
                if (_fileStates.TryGetValue(file, out var known) && known == state)
                    continue;
                _fileStates[file] = state;
                TryParseFile(file);
            }

            if (Started)
                _timer.Change(Interval, Timeout.InfiniteTimeSpan);
        }

        private static (long, DateTime) StateOf(string file)
        {
            var info = new FileInfo(file);
            return (info.Length, info.LastWriteTimeUtc);
        }

        public override void Dispose()
        {
            Stop();
            _timer.Dispose();
            _parser = null;
        }
    }
}
