/*
 * Collects watcher settings through chained calls and assembles them in Build. WatchingTo
 * validates the path as soon as it is called. Build creates the target directory, picks the
 * watcher type from the trigger mode, copies the filters and behaviors, attaches the parser built
 * from ParseAs, and wires the handlers. ParseAs must have been called, or Build throws. That check
 * comes after the directory is created, so a failed Build can still leave a new folder behind.
 */
using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using SeldeVia.SignalTrader.Infrastructure.IO.Enums;
using SeldeVia.SignalTrader.Infrastructure.IO.Events;
using System;
using System.Collections.Generic;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// 檔案監視器的建構類別
    /// </summary>
    public sealed class FileWatcherBuilder<TRawData> where TRawData : class, IRawData, new()
    {
        private readonly List<string> _filters = new List<string>();

        private string _name = string.Empty;
        private string _targetDirectory = string.Empty;
        private RawDataParserBuilder<TRawData> _parserBuilder;
        private FileWatcherBehavior _behaviors;
        /// <summary>
        /// This starts at the enum's default value. Any mode other than Event produces a
        /// TimerBasedFileWatcher.
        /// </summary>
        private FileWatcherTriggerMode _mode;

        /// <summary>
        /// These are private events so that NotifyExceptionTo can combine handlers with +=, while
        /// NotifyTo assigns.
        /// </summary>
        private event EventHandler<RawDataEvent<TRawData>> DataParsedHandler;
        private event EventHandler<WatcherExceptionEvent> ExceptionHandler;

        public FileWatcherBuilder<TRawData> BasedOn(FileWatcherTriggerMode mode)
        {
            _mode = mode;
            return this;
        }

        public FileWatcherBuilder<TRawData> WithName(string watcherName)
        {
            _name = watcherName;
            return this;
        }

        public FileWatcherBuilder<TRawData> WatchingTo(string targetDirectory)
        {
            // This throws as soon as the path is passed, not at Build. An unchanged empty path
            // would make Directory.CreateDirectory throw in Build.
            if (!FileHelper.IsValidPathFormat(targetDirectory))
            {
                throw new InvalidOperationException("Invalid format path.");
            }

            _targetDirectory = targetDirectory;
            return this;
        }

        public FileWatcherBuilder<TRawData> WithFilter(string filter)
        {
            _filters.Add(filter);
            return this;
        }

        public FileWatcherBuilder<TRawData> ParseAs(Action<RawDataParserBuilder<TRawData>> configureParser)
        {
            // A second ParseAs call replaces the earlier parser builder rather than adding to it.
            _parserBuilder = new RawDataParserBuilder<TRawData>();
            configureParser(_parserBuilder);
            return this;
        }

        public FileWatcherBuilder<TRawData> HasBehaviors(FileWatcherBehavior behaviors)
        {
            // Behaviors are OR-ed, so repeated calls accumulate flags and none are removed.
            _behaviors |= behaviors;
            return this;
        }

        public FileWatcherBuilder<TRawData> NotifyTo(EventHandler<RawDataEvent<TRawData>> handler)
        {
            // Plain assignment means only the last NotifyTo handler is kept.
            DataParsedHandler = handler;
            return this;
        }

        public FileWatcherBuilder<TRawData> NotifyExceptionTo(EventHandler<WatcherExceptionEvent> handler)
        {
            // Here handlers combine, so every NotifyExceptionTo call adds a subscriber.
            ExceptionHandler += handler;
            return this;
        }

        public IFileWatcher<TRawData> Build()
        {
            FileHelper.CreateDirectoryIfNotExists(_targetDirectory);

            FileWatcherBase<TRawData> watcher = _mode switch
            {
                FileWatcherTriggerMode.Event => new EventBasedFileWatcher<TRawData>(_name),
                _ => new TimerBasedFileWatcher<TRawData>(_name)
            };

            watcher.TargetDirectory = _targetDirectory;
            // Filters go into the watcher's own collection. Zero filters leave that collection
            // empty.
            _filters.ForEach(filter => watcher.Filters.Add(filter));
            watcher.Behaviors = _behaviors;
            if (_parserBuilder == null)
            {
                throw new InvalidOperationException("Missing parser builder for building FileWatcher");
            }

            var parser = _parserBuilder.Build();
            watcher.AttachParser(parser);
            // Attaching a null handler is a no-op, so a watcher built without NotifyTo raises data
            // events that nobody receives.
            watcher.NewRawData += DataParsedHandler;
            watcher.Exception += ExceptionHandler;
            return watcher;
        }
    }
}
