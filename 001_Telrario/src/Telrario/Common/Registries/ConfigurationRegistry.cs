/*
 * Registers the configuration services with Autofac, each as one shared instance per container
 * except the file watcher wrapper. Several types are registered under the same service
 * (ITranslator, IValueProvider). A consumer taking an IEnumerable of that service receives all of
 * them, while resolving the single service yields the last one registered. Value sources, the
 * config file finder, the YAML parser and the framework version helpers are registered here too,
 * for the other configuration types to take as dependencies.
 */
using Autofac;
using Telrario.Common.Configurations;
using Telrario.Common.Configurations.Internals;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Translators;
using Telrario.Common.Configurations.Internals.ValueOverriders;
using Telrario.Common.Configurations.Internals.ValueProviders;
using Telrario.Common.Configurations.Internals.ValueSources;
using Telrario.Common.Configurations.Utilities;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Registries
{
    /// <summary>
    /// The configuration: <see cref="IConfiguration"/> resolved from its providers in their order
    /// (override file 0, environment 10, YAML file 30, internal values 60, defaults 1000). The
    /// wrappers it reads through (IFileWrap, IEnvironmentWrap) and IRuntimeUtil /
    /// ITelrarioDirectoryProvider come from the CommonRegistry.
    /// </summary>
    public class ConfigurationRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Configuration gets one shared instance, so every consumer reads through the same
            // object.
            builder.RegisterType<Configuration>().As<IConfiguration>().SingleInstance();
            builder.RegisterType<KeyGenerator>().AsSelf().SingleInstance();
            builder.RegisterType<TranslationBuilder>().As<ITranslationBuilder>().SingleInstance();
            builder.RegisterType<ChangedKeyMap>().As<IChangedKeyMap>().SingleInstance();
            // Four translators share ITranslator; removing one drops it from any
            // IEnumerable<ITranslator> consumer, and reordering changes which one a single
            // ITranslator resolve returns.
            builder.RegisterType<CommonConfigTranslator>().As<ITranslator>().SingleInstance();
            builder.RegisterType<ChangedKeyTranslator>().As<ITranslator>().SingleInstance();
            builder.RegisterType<EnvironmentalTranslator>().As<ITranslator>().SingleInstance();
            builder.RegisterType<SystemConfigurationConfigTranslator>().As<ITranslator>().SingleInstance();
            builder.RegisterType<ValueProvidersContainer>().As<IValueProvidersContainer>().SingleInstance();
            builder.RegisterType<ValueOverridersContainer>().As<IValueOverridersContainer>().SingleInstance();
            builder.RegisterType<ValueConvertersContainer>().As<IValueConvertersContainer>().SingleInstance();

            // All five providers share IValueProvider; a single IValueProvider resolve returns the
            // last one registered, DefaultValueProvider.
            builder.RegisterType<OverrideFileValueProvider>().As<IValueProvider>().SingleInstance();
            builder.RegisterType<EnvironmentValueProvider>().As<IValueProvider>().SingleInstance();
            builder.RegisterType<FileConfigValueProvider>().As<IValueProvider>().SingleInstance();
            builder.RegisterType<InternalValueProvider>().As<IValueProvider>().SingleInstance();
            builder.RegisterType<DefaultValueProvider>().As<IValueProvider>().SingleInstance();

            builder.RegisterType<OverrideFileValueSource>().As<IOverrideFileValueSource>().SingleInstance();
            builder.RegisterType<FileConfigValueSource>().As<IFileConfigValueSource>().SingleInstance();
            // These two are registered AsSelf only, so consumers must depend on the concrete
            // types.
            builder.RegisterType<InternalConfigValueSource>().AsSelf().SingleInstance();
            builder.RegisterType<DefaultValueSource>().AsSelf().SingleInstance();

            builder.RegisterType<ConfigFileFinder>().AsSelf().SingleInstance();
            // One registration under two services: the same singleton instance answers both
            // YamlParser and IYamlParser.
            builder.RegisterType<YamlParser>().AsSelf().As<IYamlParser>().SingleInstance();
            builder.RegisterType<FrameworkQuirksVersionHelper>().AsSelf().As<IFrameworkQuirksVersionHelper>().SingleInstance();
            builder.RegisterType<TargetFrameworkVersionParser>().AsSelf().SingleInstance();
            builder.RegisterType<DebounceFactory>().As<IDebounceFactory>().SingleInstance();
            // Without SingleInstance, each resolve of IFileWatcherWrap creates a new
            // FileWatcherWrap.
            builder.RegisterType<FileWatcherWrap>().As<IFileWatcherWrap>();
        }
    }
}
