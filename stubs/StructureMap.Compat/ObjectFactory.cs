// Stand-in for the StructureMap 2.x members that ServiceLocator calls and StructureMap 4.7.1 lacks.
// Each hands on to StructureMap 4.7.1; ObjectFactory keeps one static 4.7.1 Container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using StructureMap.Configuration.DSL.Expressions;
using StructureMap.Pipeline;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static readonly Container _container = new Container();

        public static void Configure(Action<ConfigurationExpression> configure)
        {
            _container.Configure(configure);
        }

        public static IList<T> GetAllInstances<T>()
        {
            return _container.GetAllInstances<T>().ToList();
        }

        public static IList GetAllInstances(Type pluginType)
        {
            return _container.GetAllInstances(pluginType).Cast<object>().ToList();
        }

        public static T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }

        public static T GetNamedInstance<T>(string name)
        {
            return _container.GetInstance<T>(name);
        }

        public static object GetInstance(Type pluginType)
        {
            return _container.GetInstance(pluginType);
        }

        public static T TryGetInstance<T>(string name)
        {
            return _container.TryGetInstance<T>(name);
        }
    }

    public class InstanceExpression<T>
    {
        private readonly List<Instance> _instances = new List<Instance>();

        public Instance OfConcreteType<TConcreteType>() where TConcreteType : T
        {
            var instance = new ConfiguredInstance(typeof(TConcreteType));
            _instances.Add(instance);
            return instance;
        }

        internal void AddTo(CreatePluginFamilyExpression<T> family)
        {
            _instances.ForEach(family.AddInstance);
        }
    }

    public static class ConfigurationExpressionExtensions
    {
        public static CreatePluginFamilyExpression<T> ForRequestedType<T>(this ConfigurationExpression configure)
        {
            return configure.For<T>();
        }

        public static CreatePluginFamilyExpression<T> AddInstances<T>(this CreatePluginFamilyExpression<T> family, Action<InstanceExpression<T>> action)
        {
            var expression = new InstanceExpression<T>();
            action(expression);
            expression.AddTo(family);
            return family;
        }

        public static Instance WithName(this Instance instance, string name)
        {
            instance.Name = name;
            return instance;
        }

        // <StructureMap> holds <DefaultInstance PluginType="" PluggedType=""/> and <AddInstance ... Key=""/>.
        public static void AddConfigurationFromXmlFile(this ConfigurationExpression configure, string path)
        {
            // This stub reads only DefaultInstance and AddInstance elements, and only their
            // PluginType, PluggedType and Key attributes. StructureMap 2.x used further attributes
            // and child elements for constructor arguments, and this stub ignores them.
            var root = XElement.Load(path);
            foreach (var element in root.Elements("DefaultInstance"))
                configure.For(TypeOf(element, "PluginType")).Use(TypeOf(element, "PluggedType"));
            foreach (var element in root.Elements("AddInstance"))
                configure.For(TypeOf(element, "PluginType")).Add(TypeOf(element, "PluggedType")).Named((string)element.Attribute("Key"));
        }

        private static Type TypeOf(XElement element, string attribute)
        {
            return Type.GetType((string)element.Attribute(attribute), true);
        }
    }
}
