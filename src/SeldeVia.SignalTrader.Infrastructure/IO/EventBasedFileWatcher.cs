/*
 * Watches a directory through a FileSystemWatcher and passes each changed file path to the base
 * class's TryParseFile. Started, TargetDirectory and Filters all read and write the wrapped
 * watcher directly. Start calls the base RememberPresentLines before it enables events, so that
 * step runs while no change notifications can arrive. Dispose unhooks the handler, disposes the
 * watcher and clears the base parser, so the instance cannot be reused afterwards.
 */
using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using System.Collections.Generic;
using System.IO;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// 基於檔案系統事件觸發訊息轉送的檔案監視器
    /// 可根據 <typeparamref name="TRawData"/> 判斷監測的檔案內容
    /// </summary>
    public sealed class EventBasedFileWatcher<TRawData> : FileWatcherBase<TRawData>
        where TRawData : class, IRawData, new()
    {
        private readonly FileSystemWatcher _fileSystemWatcher;

        public EventBasedFileWatcher(string name) : base(name)
        {
            _fileSystemWatcher = new FileSystemWatcher();
            _fileSystemWatcher.Changed += OnFileChanged;
            // Events stay off until Start, so filters and path can be configured first.
            _fileSystemWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// This is the watcher's own live collection, so filters added by the builder go straight
        /// into the FileSystemWatcher.
        /// </summary>
        public override ICollection<string> Filters => _fileSystemWatcher.Filters;

        public override string TargetDirectory
        {
            get => _fileSystemWatcher.Path;
            // FileSystemWatcher rejects a directory that does not exist. The builder creates the
            // directory before it assigns this property.
            set => _fileSystemWatcher.Path = value;
        }

        public override bool Started
        {
            get => _fileSystemWatcher.EnableRaisingEvents;
            protected set => _fileSystemWatcher.EnableRaisingEvents = value;
        }

        public override void Start()
        {
            RememberPresentLines();
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public override void Stop()
        {
            _fileSystemWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread that FileSystemWatcher supplies, not on the caller's
        /// thread.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType != WatcherChangeTypes.Changed)
                return;
            TryParseFile(e.FullPath);
        }

        public override void Dispose()
        {
            Stop();
            _fileSystemWatcher.Changed -= OnFileChanged;
            _fileSystemWatcher.Dispose();
            // Dropping the parser makes any later parse attempt after disposal lack a parser.
            _parser = null;
        }
    }

}
