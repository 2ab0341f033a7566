/*
 * Lets an implementer add its own service registrations to a StructureMap container configuration.
 */
using StructureMap;

namespace NetworkIndexer.CoreExtensions.ServiceLocation
{
    public interface IServiceLocatorConfiguration
    {
        void Configure(ConfigurationExpression configure);
    }
}
