/*
 * The host constructs EntryPoint to start the plugin and disposes it to stop it. The constructor
 * builds a Serilog logger that writes to Sentry and to the host log. It then starts the view
 * session and the main module, handing the main module a stack for disposables. A startup
 * exception is only written to the host log. Dispose undoes the steps in reverse and flushes the
 * logger last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Plugin.LogEventSinks;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;
using Serilog.Events;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Handed to Main.Run to collect disposables; because it is a stack, Dispose releases the
        /// most recently pushed one first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();

            try
            {
                InitializeComponents();
                ViewSession.Initialize();
                SailPlay.Main.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Logged at Warning so that, with MinimumEventLevel set to Warning, the start is
                // also sent to Sentry as an event.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    Consts.ProjectName,
                    Consts.ReleaseVersion,
                    Consts.ReleaseType);
            }
            catch (Exception e)
            {
                // Uses the host log directly because the failure may have happened before
                // Log.Logger was set.
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlay.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty(nameof(Consts.ProjectName), Consts.ProjectName)
                .Enrich.WithProperty(nameof(Consts.SourceName), Consts.SourceName)
                .Enrich.WithProperty(nameof(Consts.ReleaseVersion), Consts.ReleaseVersion)
                .Enrich.WithProperty(nameof(Consts.ReleaseType), Consts.ReleaseType)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Consts.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 200;
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    // Information and above is kept as breadcrumbs, up to 200, attached to later
                    // events; only Warning and above is sent as an event.
                    item.MinimumBreadcrumbLevel = LogEventLevel.Information;
                    item.MinimumEventLevel = LogEventLevel.Warning;

                    // Tags are read from the host once, while the logger is built.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        /// <summary>
        /// Null-conditional access makes a tag value null when the host returns no terminal, group
        /// or restaurant.
        /// </summary>
        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal?.Name);

            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            item.DefaultTags.Add("TerminalsGroupId", terminalsGroup?.Id.ToString());
            item.DefaultTags.Add("TerminalsGroupName", terminalsGroup?.Name);

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant?.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            item.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            item.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }


        public void Dispose()
        {
            // InvalidComObjectException is ignored without logging; any other error is logged and
            // teardown goes on.
            try { SailPlay.Main.Stop(); }
            catch (InvalidComObjectException) { }
            catch (Exception e) { PluginContext.Log.Error(e.Message, e); }

            // Each disposal has its own try, so one failure does not stop the rest.
            while (subscriptions.Any())
            {
                try { subscriptions.Pop().Dispose(); }
                catch (InvalidComObjectException) { }
                catch (Exception e) { PluginContext.Log.Error(e.Message, e); }
            }

            try { ViewSession.Shutdown(); }
            catch (Exception e) { PluginContext.Log.Error(e.Message, e); }

            // Flushed after the teardown steps so pending Sentry and host-log events are written
            // before the logger closes.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
