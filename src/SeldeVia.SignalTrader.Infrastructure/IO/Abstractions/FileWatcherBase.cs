using SeldeVia.SignalTrader.Infrastructure.IO.Enums;
using SeldeVia.SignalTrader.Infrastructure.IO.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SeldeVia.SignalTrader.Infrastructure.IO.Abstractions
{
    /// <summary>
    /// 檔案監視器的共同部分：讀取變動的檔案，將新的行解析為 <typeparamref name="TRawData"/> 並通知
    /// </summary>
    public abstract class FileWatcherBase<TRawData> : IFileWatcher<TRawData>
        where TRawData : class, IRawData, new()
    {
        private readonly Dictionary<string, int> _handledLineCounts = new Dictionary<string, int>();

        protected IRawDataMapper<TRawData> _parser;

        protected FileWatcherBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract ICollection<string> Filters { get; }

        public abstract string TargetDirectory { get; set; }

        public abstract bool Started { get; protected set; }

        public FileWatcherBehavior Behaviors { get; set; }

        public event EventHandler<RawDataEvent<TRawData>> NewRawData;

        public event EventHandler<WatcherExceptionEvent> Exception;

        public void AttachParser(IRawDataMapper<TRawData> parser)
        {
            _parser = parser;
        }

        public abstract void Start();

        public abstract void Stop();

        public abstract void Dispose();

        protected IEnumerable<string> WatchedFiles()
        {
            var filters = Filters.Count == 0 ? new[] { "*" } : Filters.ToArray();
            return filters.SelectMany(filter => Directory.EnumerateFiles(TargetDirectory, filter)).Distinct().ToList();
        }

        /// <summary>
        /// 記住目前各檔案已有的行，之後只處理其後新增的行
        /// </summary>
        protected void RememberPresentLines()
        {
            foreach (var file in WatchedFiles())
            {
                try
                {
                    lock (_handledLineCounts)
                        _handledLineCounts[file] = FileHelper.ReadLines(file).Count;
                }
                catch (Exception ex)
                {
                    Exception?.Invoke(this, new WatcherExceptionEvent(Name, file, ex));
                }
            }
        }

        protected void TryParseFile(string path)
        {
            List<string> newLines;
            try
            {
                newLines = TakeNewLines(path, FileHelper.ReadLines(path));
            }
            catch (Exception ex)
            {
                Exception?.Invoke(this, new WatcherExceptionEvent(Name, path, ex));
                return;
            }

            foreach (var line in newLines)
            {
                try
                {
                    NewRawData?.Invoke(this, new RawDataEvent<TRawData>(_parser.Map(path, line)));
                }
                catch (Exception ex)
                {
                    Exception?.Invoke(this, new WatcherExceptionEvent(Name, path, ex));
                }
            }
        }

        /// <summary>
        /// RememberLastLine：取最後處理的行之後的所有行；否則只取檔案的最後一行
        /// </summary>
        private List<string> TakeNewLines(string path, List<string> lines)
        {
            if (!Behaviors.HasFlag(FileWatcherBehavior.RememberLastLine))
                return lines.Skip(lines.Count - 1).ToList();

            lock (_handledLineCounts)
            {
                _handledLineCounts.TryGetValue(path, out var handled);
                _handledLineCounts[path] = lines.Count;
                return lines.Skip(handled).ToList();
            }
        }
    }
}
