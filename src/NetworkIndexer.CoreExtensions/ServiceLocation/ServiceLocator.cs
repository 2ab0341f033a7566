using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StructureMap;
using StructureMap.Configuration.DSL;
using StructureMap.Configuration.DSL.Expressions;
using StructureMap.Graph;

namespace NetworkIndexer.CoreExtensions.ServiceLocation
{
    public static class ServiceLocator
    {
        static ServiceLocator()
        {
            // Registered first because every context-sensitive default resolves this singleton.
            // Being a singleton, one context stack is shared by all callers.
            Configure(config => config.ForSingletonOf<ServiceLocatorContext>().Use<ServiceLocatorContext>());
            //Bootstrap the service locator by first getting the configurations registered
            //from the bin path. Then create all those configs and act on them and then
            //get all instances of IServiceLocatorConfiguration. Then apply all those
            //configurations
            Configure(config => config.Scan(ScanForServiceLocationConfigurations));
            // Resolving here creates the configuration types the scan just registered. This runs
            // as its own step, before they can add their registrations.
            var serviceLocatorConfigurations = ObjectFactory.GetAllInstances<IServiceLocatorConfiguration>();
            Configure(config => ApplyServiceLocationConfigurations(serviceLocatorConfigurations, config));
        }

        private static void ApplyServiceLocationConfigurations(IEnumerable<IServiceLocatorConfiguration> serviceLocatorConfigurations, ConfigurationExpression config)
        {
            foreach (var serviceLocatorConfiguration in serviceLocatorConfigurations)
                serviceLocatorConfiguration.Configure(config);
        }

        private static void Configure(Action<ConfigurationExpression> configure)
        {
            ObjectFactory.Configure(configure);
        }

        public static void ContextSensitiveType<T> (this ConfigurationExpression configure) where T : class 
        {
            // The default is whichever named instance matches the context on top of the stack,
            // e.g. "PLUGIN" inside EnterContext(PlugIn). A context with no instance of that name
            // cannot be resolved.
            configure.For<T>().Use("context sensitive", c => c.GetInstance<T>(c.GetInstance<ServiceLocatorContext>().GetContext()));
        }

        public static CreatePluginFamilyExpression<TBaseType> 
            ContextSenstiveImplementation<TBaseType, TConcreteType>(this ConfigurationExpression configure, string contextName) 
            where TConcreteType : TBaseType
        {
            // The instance is named after the context so ContextSensitiveType can find it by that
            // name.
            return configure.ForRequestedType<TBaseType>().AddInstances(x => x.OfConcreteType<TConcreteType>().WithName(contextName));
        }

        /// <summary>
        /// In some configuration scenarios, it is beneficial to use a different
        /// implementation depending on the context from which it is used.
        /// </summary>
        public static IDisposable EnterContext(string context)
        {
            return EnterContext(context, null);
        }

        public static IDisposable EnterContext(string context, object contextArguments)
        {
            // Dispose the returned scope, and nested scopes in reverse order of entry, because
            // disposing pops whatever context is on top.
            return GetInstance<ServiceLocatorContext>().EnterContext(context);
        }

        public static IList<T> GetAllInstances<T>()
        {
            return ObjectFactory.GetAllInstances<T>();
        }

        public static IList GetAllInstances(Type type)
        {
            return ObjectFactory.GetAllInstances(type);
        }

        public static T GetInstance<T>()
        {
            return ObjectFactory.GetInstance<T>();
        }

        public static T GetInstance<T>(string name)
        {
            return ObjectFactory.GetNamedInstance<T>(name);
        }

        public static object GetInstance(Type type)
        {
            return ObjectFactory.GetInstance(type);            
        }

        public static ServiceLocatorContext Context
        {
            get { return ObjectFactory.GetInstance<ServiceLocatorContext>(); }
        }

        /// <summary>
        /// Method to add a configuration file to the StructureMap configuration xml file.
        /// </summary>
        public static void IncludeConfigFile(this ConfigurationExpression configure, string configName)
        {
            // For "Widgets" this is Widgets.config in the application base directory. A missing
            // file is passed over without error.
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configName + ".config");

            // If we have a configuration file to include, add it to the configuration
            if (File.Exists(configPath))
            {
                configure.AddConfigurationFromXmlFile(configPath);
            }
        }

        private static void ScanForServiceLocationConfigurations(IAssemblyScanner scan)
        {
            // When a private bin path is set, the base directory itself is not scanned.
            var privateBinPath = AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;

            // Make sure we find non-executed configurations for plugins
            if (!string.IsNullOrEmpty(privateBinPath))
            {
                // Entries are split on ';' and empty ones dropped, so "net48;" gives just net48.
                // Each is taken relative to the base directory unless it is already absolute.
                var paths = privateBinPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var path in paths)
                {
                    // Load assemblies from path
                    scan.AssembliesFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
                }
            }
            else
            {
                // Load assemblies from path
                scan.AssembliesFromPath(AppDomain.CurrentDomain.BaseDirectory);
            }

            scan.AddAllTypesOf<IServiceLocatorConfiguration>();
        }

        public static T TryGetInstance<T>(string name)
        {
            // Gives the default of T, not an exception, when no instance has that name.
            return ObjectFactory.TryGetInstance<T>(name);
            
        }
    }

    public class ServiceLocatorContext
    {
        public const string PlugIn = "PLUGIN";
        public const string Console = "CONSOLE";

        private readonly Stack<string> _contextStack = new Stack<string>();

        public ServiceLocatorContext()
        {
            // The stack starts with Console, so GetContext has a value until more scopes are
            // disposed than entered.
            _contextStack.Push(Console);
        }

        public IDisposable EnterContext(string context)
        {
            _contextStack.Push(context);
            return new ContextReset(this);
        }

        public string GetContext()
        {
            return _contextStack.Peek();
        }

        public Stack<string> GetStack()
        {
            // Returns the live stack, so pushing or popping it changes the current context.
            return _contextStack;
        }

        private class ContextReset : IDisposable
        {
            private readonly ServiceLocatorContext _context;

            public ContextReset(ServiceLocatorContext context)
            {
                _context = context;
            }

            public void Dispose()
            {
                // Pops the top entry whatever it is, so disposing the same scope twice pops twice.
                _context._contextStack.Pop();
            }
        }
    }
}
