/*
 * Checks that ServiceLocator resolves through configurations that no test registers by hand: the
 * Greeting.Plugin one and WidgetConfiguration below. It covers default, typed, named and
 * all-instance lookups, lookups from fresh AppDomains reachable only through PrivateBinPath, the
 * EnterContext scope, and config includes where one file is absent.
 */
using System;
using System.IO;
using System.Linq;
using Greeting.Plugin;
using NetworkIndexer.CoreExtensions.ServiceLocation;
using StructureMap;
using Xunit;

namespace NetworkIndexer.CoreExtensions.Tests
{
    public interface IWidget
    {
    }

    public class Widget : IWidget
    {
    }

    public class SpecialWidget : IWidget
    {
    }

    /// <summary>
    /// The last test rests on this: the Widgets include must register Widget as the default and
    /// SpecialWidget under "special", while the Missing include must leave resolution working.
    /// </summary>
    public class WidgetConfiguration : IServiceLocatorConfiguration
    {
        public void Configure(ConfigurationExpression configure)
        {
            configure.IncludeConfigFile("Widgets");
            configure.IncludeConfigFile("Missing");
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject means the test holds a proxy, so GreeterType runs inside
    /// the created AppDomain, using that domain's own ServiceLocator and probing paths. Only the
    /// type name string comes back.
    /// </summary>
    public class PlugInGreeterProbe : MarshalByRefObject
    {
        public string GreeterType()
        {
            return ServiceLocator.GetInstance<IGreeter>(ServiceLocatorContext.PlugIn).GetType().FullName;
        }
    }

    public class ServiceLocatorTests
    {
        [Fact]
        public void ResolvesWhatThePlugInConfigurationInTheBinFolderRegisters()
        {
            // With no context entered, the generic and Type overloads both give ConsoleGreeter and
            // the PlugIn overload gives PlugInGreeter. The two GetAllInstances overloads include
            // PlugInGreeter and ConsoleGreeter respectively, and TryGetInstance gives null for an
            // unregistered name.
            Assert.IsType<ConsoleGreeter>(ServiceLocator.GetInstance<IGreeter>());
            Assert.IsType<ConsoleGreeter>(ServiceLocator.GetInstance(typeof(IGreeter)));
            Assert.IsType<PlugInGreeter>(ServiceLocator.GetInstance<IGreeter>(ServiceLocatorContext.PlugIn));
            Assert.Contains(ServiceLocator.GetAllInstances<IGreeter>(), greeter => greeter is PlugInGreeter);
            Assert.Contains(ServiceLocator.GetAllInstances(typeof(IGreeter)).Cast<IGreeter>(), greeter => greeter is ConsoleGreeter);
            Assert.Null(ServiceLocator.TryGetInstance<IGreeter>("none"));
        }

        [Fact]
        public void ScansEachFolderOfThePrivateBinPath()
        {
            // In the first setup, ApplicationBase is a new, empty subfolder, so the plug-in
            // assembly is reachable only through the absolute PrivateBinPath. The second setup
            // expects the test's base directory to be named net48.
            var setups = new[]
            {
                new AppDomainSetup
                {
                    ApplicationBase = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty")).FullName,
                    PrivateBinPath = AppDomain.CurrentDomain.BaseDirectory
                },
                // A path relative to the application base, ending with a separator
                new AppDomainSetup
                {
                    ApplicationBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."),
                    PrivateBinPath = "net48;"
                }
            };
            foreach (var setup in setups)
            {
                var domain = AppDomain.CreateDomain("PrivateBinPath", null, setup);
                try
                {
                    // Loads the test assembly by its file path, because the first domain's
                    // ApplicationBase holds no assemblies.
                    var probe = (PlugInGreeterProbe)domain.CreateInstanceFromAndUnwrap(typeof(PlugInGreeterProbe).Assembly.Location, typeof(PlugInGreeterProbe).FullName);
                    Assert.Equal(typeof(PlugInGreeter).FullName, probe.GreeterType());
                }
                finally
                {
                    // Unloading in finally frees the domain even when the assertion fails.
                    AppDomain.Unload(domain);
                }
            }
        }

        [Fact]
        public void EnterContextSwitchesTheImplementationUntilDisposed()
        {
            using (ServiceLocator.EnterContext(ServiceLocatorContext.PlugIn))
            {
                Assert.Equal(ServiceLocatorContext.PlugIn, ServiceLocator.Context.GetContext());
                Assert.IsType<PlugInGreeter>(ServiceLocator.GetInstance<IGreeter>());
            }
            Assert.Equal(ServiceLocatorContext.Console, ServiceLocator.Context.GetContext());
            Assert.IsType<ConsoleGreeter>(ServiceLocator.GetInstance<IGreeter>());
        }

        [Fact]
        public void IncludeConfigFileAddsAnExistingFileAndPassesOverAMissingOne()
        {
            Assert.IsType<Widget>(ServiceLocator.GetInstance<IWidget>());
            Assert.IsType<SpecialWidget>(ServiceLocator.GetInstance<IWidget>("special"));
        }
    }
}
