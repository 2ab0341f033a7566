/*
 * Prints the default-context greeting, then the plug-in greeting inside a PlugIn context that
 * lasts until the using block disposes its scope.
 */
using Greeting.Plugin;
using NetworkIndexer.CoreExtensions.ServiceLocation;

namespace Greeting
{
    public static class Program
    {
        public static void Main()
        {
            System.Console.WriteLine(ServiceLocator.GetInstance<IGreeter>().Greet());
            using (ServiceLocator.EnterContext(ServiceLocatorContext.PlugIn))
            {
                System.Console.WriteLine(ServiceLocator.GetInstance<IGreeter>().Greet());
            }
        }
    }
}
