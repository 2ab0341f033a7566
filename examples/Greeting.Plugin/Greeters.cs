/*
 * Supplies two IGreeter implementations that return fixed strings, and a configuration that
 * registers each one for a single ServiceLocatorContext and then makes IGreeter context-sensitive.
 * The tests check the result: the locator gives ConsoleGreeter by default and PlugInGreeter inside
 * a PlugIn context.
 */
using NetworkIndexer.CoreExtensions.ServiceLocation;
using StructureMap;

namespace Greeting.Plugin
{
    public interface IGreeter
    {
        string Greet();
    }

    public class ConsoleGreeter : IGreeter
    {
        public string Greet()
        {
            return "Hello from the console";
        }
    }

    public class PlugInGreeter : IGreeter
    {
        public string Greet()
        {
            return "Hello from the plug-in";
        }
    }

    public class GreeterConfiguration : IServiceLocatorConfiguration
    {
        public void Configure(ConfigurationExpression configure)
        {
            configure.ContextSenstiveImplementation<IGreeter, ConsoleGreeter>(ServiceLocatorContext.Console);
            configure.ContextSenstiveImplementation<IGreeter, PlugInGreeter>(ServiceLocatorContext.PlugIn);
            configure.ContextSensitiveType<IGreeter>();
        }
    }
}
