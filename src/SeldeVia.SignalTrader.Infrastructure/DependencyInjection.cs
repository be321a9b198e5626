/*
 * Registers the infrastructure services in a Microsoft dependency-injection container: Serilog
 * logging, scoped repositories for instruments, credentials and user settings, and singleton
 * file-monitor and notification services. AddInfrastructure is the only public entry point. It
 * runs the private AddLogging first and AddPersistence second. AddLogging also has side effects
 * outside the container: it creates a log folder under the user's Documents folder and replaces
 * the static Serilog Log.Logger.
 */
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Infrastructure.IO;
using SeldeVia.SignalTrader.Infrastructure.Notifications;
using SeldeVia.SignalTrader.Infrastructure.Persistence.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.WPF;
using System;
using System.IO;

namespace SeldeVia.SignalTrader.Infrastructure
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddInfrastructure(this IServiceCollection services)
        {
            // This no-argument call resolves to the private AddLogging below, not to the Microsoft
            // extension. C# searches extension methods in the enclosing namespace before imported
            // ones, so renaming or moving the private method would silently change which one runs.
            services.AddLogging();
            services.AddPersistence();
            services.AddSingleton<FileMonitorService>();
            services.AddSingleton<NotificationService>();
            return services;
        }

        private static IServiceCollection AddPersistence(this IServiceCollection services)
        {
            services.AddScoped<IInstrumentRepository, InstrumentCsvRepository>();
            services.AddScoped<IUserCredentialsRepository, UserCredentialsIsolatedRepository>();
            services.AddScoped<IUserSettingRepository, UserSettingIsolatedRepository>();
            return services;
        }

        private static IServiceCollection AddLogging(this IServiceCollection services)
        {
            // CreateDirectory returns the existing folder when it is already there, so this is
            // safe to run on every start.
            var logDirectory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SignalTrader", "Logs"));
            // This is the global logger used through the static Log class. It writes to the WPF
            // text box and to a daily rolling file, where Serilog inserts the date before the
            // extension. Each file is capped at 1 GiB (1073741824 bytes), 31 files are kept, and
            // shared mode lets several processes append to the same file.
            Log.Logger = new LoggerConfiguration()
                .WriteToSimpleAndRichTextBox(new MessageTemplateTextFormatter("[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Message}{NewLine}{Exception}"))
                .WriteTo.File(
                    path: Path.Combine(logDirectory.FullName, "log-.txt"),
                    restrictedToMinimumLevel: LogEventLevel.Information,
                    outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day,
                    shared: true,
                    retainedFileCountLimit: 31)
                .CreateLogger();

            // This logger backs the ILogger<T> instances resolved from the container. Its template
            // adds the level and SourceContext, which is the category name, so each entry shows
            // which class wrote it.
            var perModuleLogger = new LoggerConfiguration()
                .WriteTo.File(
                    path: Path.Combine(logDirectory.FullName, "system_log-.txt"),
                    restrictedToMinimumLevel: LogEventLevel.Information,
                    outputTemplate: "{Timestamp:o} [{Level:u3}] ({SourceContext}) {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollingInterval: RollingInterval.Day,
                    shared: true,
                    retainedFileCountLimit: 31)
                .Enrich.FromLogContext()
                .CreateLogger();

            // dispose: true hands ownership of perModuleLogger to the logging provider, which
            // disposes it together with the container.
            services.AddLogging(configure => configure.AddSerilog(logger: perModuleLogger, dispose: true));
            return services;
        }
    }

}
