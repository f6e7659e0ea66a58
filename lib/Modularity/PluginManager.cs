using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelteRo.Linq;
using TelteRo.Modularity.Commands;

namespace TelteRo.Modularity
{
    /// <summary>
    /// Loads the device plug-ins found in this process's assemblies and passes on their command
    /// changes.
    /// </summary>
    public class PluginManager
    {
        private readonly object syncRoot = new object();
        private readonly List<IPlugin> plugins = new List<IPlugin>();

        public event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged;

        public event EventHandler CommandsCleared;

        /// <summary>
        /// Creates one instance of every plug-in class in the loaded assemblies that use the
        /// contract. A class that fails is left out and its exception collected.
        /// </summary>
        public void DiscoverAndLoadAllPlugins(out IList<Exception> exceptions)
        {
            exceptions = new List<Exception>();
            var contract = typeof(IPlugin);
            var contractAssemblyName = contract.Assembly.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == contractAssemblyName));

            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    exceptions.Add(ex);
                    types = ex.Types.ExceptNulls().ToArray();
                }

                var pluginTypes = types.Where(t => t.IsClass && t.IsAbstract == false && IsAssignable(contract, t)
                                                   && t.GetConstructor(Type.EmptyTypes) != null);
                foreach (var type in pluginTypes)
                {
                    try
                    {
                        this.Load((IPlugin)Activator.CreateInstance(type));
                    }
                    catch (TargetInvocationException ex)
                    {
                        exceptions.Add(ex.InnerException ?? ex);
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }
            }
        }

        public IPlugin[] GetLoadedPlugins()
        {
            lock (this.syncRoot)
            {
                return this.plugins.ToArray();
            }
        }

        public ReadOnlyPluginCommand[] GetCommands()
        {
            return this.GetLoadedPlugins().SelectMany(p => p.GetCommands()).ToArray();
        }

        public IPlugin FindPluginByDeviceType(string deviceTypeName)
        {
            return this.GetLoadedPlugins().FirstOrDefault(p => p.DeviceTypeName == deviceTypeName);
        }

        /// <summary>
        /// Clears every plug-in's commands, then raises CommandsCleared.
        /// </summary>
        public void ClearCommands()
        {
            foreach (var plugin in this.GetLoadedPlugins())
            {
                plugin.ClearCommands();
            }

            this.CommandsCleared.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// A type whose base class does not load (WPF's under Mono, in tests) is no plug-in.
        /// </summary>
        private static bool IsAssignable(Type contract, Type type)
        {
            try
            {
                return contract.IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private void Load(IPlugin plugin)
        {
            plugin.CommandsChanged += this.Plugin_CommandsChanged;
            lock (this.syncRoot)
            {
                this.plugins.Add(plugin);
            }
        }

        private void Plugin_CommandsChanged(object sender, ReadOnlyPluginCommandEventArgs e)
        {
            this.CommandsChanged.Raise(sender, e);
        }
    }
}
