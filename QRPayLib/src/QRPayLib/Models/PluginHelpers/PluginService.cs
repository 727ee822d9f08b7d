/*
 * Builds plugin instances from the "Plugins" configuration section. Each entry with IsAccess set
 * is resolved to a file under the application base directory and loaded as an assembly. The named
 * class is created through its parameterless constructor and kept only if it implements the
 * requested interface. Each kept plugin gets its Setting object back as a JSON string when
 * started. Order senders start on background tasks, while desktop plugins start synchronously with
 * the IMain handle. Entries that are disabled, absent on disk, name an unknown class or implement
 * neither interface are skipped.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay.Helpers;
using QRPay_Base.Interfaces;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace QRPayLib.Models.PluginHelpers
{
    class PluginService
    {
        private readonly IConfiguration _configuration;

        public PluginService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public List<IOrderSender> GetOrderSenderPlugin()
        {
            var result = new List<IOrderSender>();

            _configuration.GetSection("Plugins").Get<IList<JObject>>();

            // A missing section binds to null, which yields the empty list below.
            var plugins = _configuration.GetSection("Plugins").Get<IList<PluginSetting>>();

            if (plugins == null)
                return result;

            foreach (var plugin in plugins)
            {
                if (plugin.IsAccess)
                {
                    // Path.Combine returns plugin.Name unchanged when it is an absolute path.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, plugin.Name );

                    Logger.Log("pl: " + path, true);
                    if (File.Exists(path))
                    {
                        Logger.Log("pl: "  + plugin.Name + " ok", true);
                        Assembly assembly = Assembly.LoadFrom(path ?? "");

                        if (assembly == null)
                        {
                            continue;
                        }
                        // GetType expects the namespace-qualified type name and returns null when
                        // the assembly has no such type.
                        Type type = assembly.GetType(plugin.Class ?? "");

                        if (type == null)
                        {
                            continue;
                        }

                        // An exception thrown here, such as for a type with no public
                        // parameterless constructor, is not caught and ends the whole scan.
                        object obj = Activator.CreateInstance(type);

                        // Instances that do not implement IOrderSender are created and then
                        // dropped.
                        if (obj is IOrderSender sender)
                        {
                            // A plugin without a Setting block receives an empty string, not "{}".
                            string settingJson = "";

                            if (plugin.Setting != null)
                            {
                                // Turns the bound dictionary back into JSON, so the plugin parses
                                // its own configuration.
                                settingJson = JsonConvert.SerializeObject(plugin.Setting);
                            }

                            // Start runs on a thread-pool task that is not awaited, so the
                            // sender is returned before it has started; an exception it
                            // throws is logged.
                            Task.Run(() => sender.Start(settingJson)).ContinueWith(t => Logger.Log("plugin start: " + plugin.Name, t.Exception, true), TaskContinuationOptions.OnlyOnFaulted);
                            result.Add(sender);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Unlike the order senders, each plugin's Start runs on the calling thread before the next
        /// entry is read. An exception from it stops the loop and discards the plugins already
        /// collected.
        /// </summary>
        public List<IDesktopInterface> GetDesktopPluginAndStart(IMain main)
        {
            var result = new List<IDesktopInterface>();


            var plugins = _configuration.GetSection("Plugins").Get<IList<PluginSetting>>();

            if (plugins == null)
                return result;

            foreach (var plugin in plugins)
            {
                if (plugin.IsAccess)
                {
                    // As for the order senders, the name is resolved against the base directory.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, plugin.Name);
                    if (File.Exists(path))
                    {
                        Assembly assembly = Assembly.LoadFrom(path);

                        if (assembly == null)
                        {
                            continue;
                        }
                        Type type = assembly.GetType(plugin.Class ?? "");

                        if (type == null)
                        {
                            continue;
                        }

                        object obj = Activator.CreateInstance(type);

                        if (obj is IDesktopInterface desktop)
                        {
                            string settingJson = "";

                            if (plugin.Setting != null)
                            {
                                settingJson = JsonConvert.SerializeObject(plugin.Setting);
                            }

                            // The third argument is always an empty JSON object.
                            desktop.Start(main, settingJson, "{}");
                            result.Add(desktop);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shape of one entry in the "Plugins" section. Name is the assembly file relative to the
        /// base directory, Class the type to create, and IsAccess turns the entry on.
        /// </summary>
        public class PluginSetting
        {
            public string Name { get; set; }
            public string Class { get; set; }
            public bool IsAccess { get; set; }
            /// <summary>
            /// Holds the plugin's free-form settings, which are serialized to JSON before Start.
            /// </summary>
            public Dictionary<string,object> Setting { get; set; }
        }
    }
}
