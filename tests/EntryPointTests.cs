/*
 * Drives the plugin's start, start failure, stop and logging through xUnit, with the test class
 * itself standing in as iikoFront's log, operation service, terminal, terminal group and
 * restaurant. Each ILog call is recorded as level, colon and message in calls, so the tests assert
 * on the exact sequence the plugin wrote. PluginContext is static, so the constructor points it at
 * the current instance; xUnit builds a new instance per test, giving each test an empty record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Serilog;
using Xunit;

namespace Plugin.Tests
{
    public class EntryPointTests : ILog, IOperationService, ITerminal, ITerminalsGroup, IRestaurant
    {
        /// <summary>
        /// Carries the Warn: prefix that ILog.Warn adds; string values sit in double quotes because
        /// Serilog renders them that way.
        /// </summary>
        private const string StartWarning = "Warn:Start project:\"iiko-sailplay\", version:\"10.13.2\", env:\"dev\"";
        private readonly List<string> calls = new List<string>();
        /// <summary>
        /// When false, the three host lookups return null, as on a host that lacks them.
        /// </summary>
        private bool hostHasObjects = true;

        public EntryPointTests()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
        }

        [Fact]
        public void StartLogsSailPlayOnHostTerminalThenStartWarning()
        {
            using (new EntryPoint())
            {
                // Start must write exactly two entries: the SailPlay line, whose terminal name
                // comes from Name below, then the warning.
                Assert.Equal(new[]
                {
                    "Info:SailPlay started on terminal \"Front 1\", project:\"iiko-sailplay\", version:\"10.13.2\", env:\"dev\"",
                    StartWarning
                }, calls);
            }
        }

        [Fact]
        public void StartsOnHostWithoutTerminalGroupOrRestaurant()
        {
            hostHasObjects = false;
            using (new EntryPoint())
            {
                // Only the last entry is checked, showing start still reaches the warning with no
                // terminal, group or restaurant.
                Assert.Equal(StartWarning, calls.Last());
            }
        }

        [Fact]
        public void StartFailureIsLoggedAsError()
        {
            // With no operation service, start throws a NullReferenceException, which must be
            // caught and logged as the only entry through the Error overload that takes an
            // exception.
            PluginContext.Operations = null;
            new EntryPoint();
            Assert.Matches("^Error:.*:NullReferenceException$", Assert.Single(calls));
        }

        [Fact]
        public void StopLogsSailPlayStoppedThenPluginStopped()
        {
            new EntryPoint().Dispose();
            // Skip(2) drops the two start entries, leaving the stop order: SailPlay first, then
            // the plugin.
            Assert.Equal(new[] { "Info:SailPlay stopped.", "Info:Plugin stopped." }, calls.Skip(2));
        }

        [Fact]
        public void IikoSinkWritesByLevel()
        {
            using (new EntryPoint())
            {
                // Clearing drops the start entries, so only the Serilog calls below are compared,
                // each routed by the logger that start set up into the ILog method for its level.
                calls.Clear();
                Log.Error(new InvalidOperationException(), "failed");
                Log.Error("error");
                Log.Information("info");
                Log.Warning("warning");
                Log.Fatal("fatal");
                Assert.Equal(new[]
                {
                    "Error:failed:InvalidOperationException", "Error:error", "Info:info", "Warn:warning", "Warn:fatal"
                }, calls);
            }
        }

        void ILog.Info(string message) => calls.Add("Info:" + message);
        void ILog.Warn(string message) => calls.Add("Warn:" + message);
        void ILog.Error(string message) => calls.Add("Error:" + message);
        /// <summary>
        /// Keeps only the exception's type name, which is what the Matches pattern and the level
        /// test compare.
        /// </summary>
        void ILog.Error(string message, Exception exception) => calls.Add("Error:" + message + ":" + exception.GetType().Name);

        ITerminal IOperationService.GetHostTerminal() => hostHasObjects ? this : null;
        ITerminalsGroup IOperationService.GetHostTerminalsGroup() => hostHasObjects ? this : null;
        IRestaurant IOperationService.GetHostRestaurant() => hostHasObjects ? this : null;
        /// <summary>
        /// Each read gives a new Guid, so no test can compare ids.
        /// </summary>
        public Guid Id => Guid.NewGuid();
        public Guid DepartmentId => Guid.NewGuid();
        public string Name => "Front 1";
        public string DepartmentCode => "D1";
        public string CompanyName => "Company";
    }
}
