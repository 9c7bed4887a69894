// Example host: does iikoFront's part, with a licence stand-in that always refuses.
using System;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace Plugin.Example
{
    public static class Program
    {
        public static void Main()
        {
            // The module id is read from the PluginLicenseModuleIdAttribute placed on EntryPoint.
            var moduleId = typeof(EntryPoint).GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            // Without the licence the plugin is never constructed.
            if (!LicenceHoldsModule(moduleId))
            {
                Console.WriteLine($"Module {moduleId} has no licence: the plugin is not loaded.");
                return;
            }

            var host = new ConsoleHost();
            // Log and Operations must be set before EntryPoint is constructed, because the plugin
            // reads them when it starts.
            PluginContext.Log = host;
            PluginContext.Operations = host;
            // Leaving the using disposes the plugin, which stops it, once a line has been read
            // from the console.
            using (new EntryPoint())
            {
                Console.ReadLine();
            }
        }

        private static bool LicenceHoldsModule(int moduleId) => false;

        /// <summary>
        /// Its host lookups return null, so the plugin runs as on a host without a terminal,
        /// terminal group or restaurant.
        /// </summary>
        private class ConsoleHost : ILog, IOperationService
        {
            public void Info(string message) => Console.WriteLine("Info: " + message);
            public void Warn(string message) => Console.WriteLine("Warn: " + message);
            public void Error(string message) => Console.WriteLine("Error: " + message);
            public void Error(string message, Exception exception) => Error(message + " " + exception);
            public ITerminal GetHostTerminal() => null;
            public ITerminalsGroup GetHostTerminalsGroup() => null;
            public IRestaurant GetHostRestaurant() => null;
        }
    }
}
