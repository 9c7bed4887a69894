// Stand-in for Sentry.Serilog, not served here: a Serilog sink that hands events to the Sentry SDK.
using System;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        /// <summary>
        /// Both levels default to Verbose in this stub, so unset options turn every log event into
        /// a breadcrumb and a Sentry event; Sentry.Serilog defaults them to Information and Error.
        /// </summary>
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    public class SentrySink : ILogEventSink, IDisposable
    {
        private static readonly SentryLevel[] Levels =
            { SentryLevel.Debug, SentryLevel.Debug, SentryLevel.Info, SentryLevel.Warning, SentryLevel.Error, SentryLevel.Fatal };

        private readonly SentrySerilogOptions _options;
        private readonly IDisposable _sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            _sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();

            if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message);
            }

            if (logEvent.Level < _options.MinimumEventLevel)
            {
                return;
            }

            var sentryEvent = new SentryEvent(logEvent.Exception)
            {
                Message = message,
                Level = Levels[(int)logEvent.Level]
            };

            foreach (var property in logEvent.Properties)
            {
                sentryEvent.SetExtra(property.Key,
                    property.Value is ScalarValue scalar ? scalar.Value : property.Value.ToString());
            }

            SentrySdk.CaptureEvent(sentryEvent);
        }

        public void Dispose()
        {
            _sdk.Dispose();
        }
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(
            this LoggerSinkConfiguration loggerConfiguration,
            Action<SentrySerilogOptions> configureOptions)
        {
            var options = new SentrySerilogOptions();
            configureOptions(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }
}
