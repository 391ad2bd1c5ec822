/*
 * Tests the configuration a service container builds by setting process environment variables,
 * writing a YAML file in a temporary directory and an override file beside the test binaries, then
 * reading values back through IConfiguration. The tests expect the sources to rank as override
 * file, then environment, then YAML, then defaults; they also check change notification when the
 * YAML file changes. Other tests exercise the YAML parser, the value converters and the
 * allowlist/denylist filter directly. SetEnvironment records each variable's value from before the
 * test, and Dispose disposes every container built, restores those variables and deletes the
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using Telrario.Common.Configurations;
using Telrario.Common.Configurations.Internals;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Utilities;
using Telrario.Common.Registries;
using Telrario.Common.TeamServerMessages.AppCreate;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// Tests that set process environment variables or write the override file share this collection,
    /// so they do not run alongside each other.
    /// </summary>
    [Collection("Process environment")]
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own directory.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "telrario-config-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds each touched variable's value from before the test, null when it was unset;
        /// restoring null removes the variable again.
        /// </summary>
        private readonly Dictionary<string, string> _savedEnvironment = new Dictionary<string, string>();
        /// <summary>
        /// Every container BuildContainer makes is kept here so Dispose can dispose it after the
        /// test.
        /// </summary>
        private readonly List<IContainer> _containers = new List<IContainer>();

        public ConfigurationTests()
        {
            Directory.CreateDirectory(_directory);
        }

        [Fact]
        public void OverrideFileWinsOverEnvironmentWhichWinsOverTheYamlFileAndUnsetKeysGetDefaults()
        {
            // The int value is written with a digit separator, 45_000, and the test expects 45000;
            // the denylist is a YAML sequence and comes back as a string array.
            var yaml = WriteFile("telrario_security.yaml",
                "application:\n  name: yaml-app\n  group: yaml-group\n  code: yaml-code\n" +
                "agent:\n  polling:\n    app_activity_ms: 45_000\n  dotnet:\n    application_denylist:\n      - App1\n      - App2\n");
            SetEnvironment(ConfigFileFinder.EnvConfigLocation, yaml);
            // Environment names are TELRARIO__ followed by the key upper-cased with each dot
            // turned into a double underscore.
            SetEnvironment("TELRARIO__APPLICATION__NAME", "env-app");
            SetEnvironment("TELRARIO__APPLICATION__GROUP", "env-group");
            // This file sits in the shared binary directory rather than the test's own directory,
            // so it is deleted in the finally block. The asserts run after it is gone, so the test
            // expects the override values to be taken when the configuration is built.
            var overrideFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telrario.override");
            File.WriteAllText(overrideFile, "# overrides\napplication.name = override-app\n");
            IConfiguration config;
            try
            {
                config = BuildConfiguration();
            }
            finally
            {
                File.Delete(overrideFile);
            }

            // name is set in all three sources and the override wins; group is set in the
            // environment and the YAML and the environment wins; code comes from the YAML alone.
            Assert.Equal("override-app", config.GetStringValue(telrario.application.name));
            Assert.Equal("env-group", config.GetStringValue(telrario.application.group));
            Assert.Equal("yaml-code", config.GetStringValue(telrario.application.code));
            Assert.Equal(45000, config.GetIntValue(telrario.agent.polling.app_activity_ms));
            Assert.Equal(new[] { "App1", "App2" }, config.GetStringArrayValue(telrario.agent.dotnet.application_denylist));
            // Unset: the catalog default, then the internal values, then the type's default.
            Assert.True(config.GetBoolValue(telrario.enable));
            Assert.Equal(300000, config.GetIntValue(telrario.agent.polling.app_update_ms));
            Assert.Null(config.GetStringValue(telrario.server.tags));
        }

        [Theory]
        [InlineData("agent.polling.app_update_ms", "often", 300000)] // next source: the internal value
        [InlineData("agent.logger.roll_size", "big", 100)] // no internal value: the default
        [InlineData("agent.security_logger.syslog.port", "udp", 0)] // no other source: the type's default
        public void AValueThatDoesNotConvertFallsBackToTheNextSource(string key, string text, int expected)
        {
            // For example, "agent.polling.app_update_ms" becomes
            // TELRARIO__AGENT__POLLING__APP_UPDATE_MS.
            SetEnvironment("TELRARIO__" + key.Replace(".", "__").ToUpper(), text);

            Assert.Equal(expected, BuildConfiguration().GetIntValue(key));
        }

        [Fact]
        public void AYamlFileThatDoesNotParseIsIgnored()
        {
            // enable: false sits inside the broken file, so expecting true shows the whole file is
            // dropped, not only the part after the error.
            SetEnvironment(ConfigFileFinder.EnvConfigLocation, WriteFile("telrario_security.yaml", "enable: false\nserver: [unclosed\n"));

            Assert.True(BuildConfiguration().GetBoolValue(telrario.enable));
        }

        [Fact]
        public void TheYamlFileIsFoundInTheDataDirectory()
        {
            WriteFile("telrario_security.yaml", "server:\n  name: data-directory-server\n");
            // With no explicit location (null removes the variable), the file is expected to be
            // found by name in the data directory.
            SetEnvironment(ConfigFileFinder.EnvConfigLocation, null);
            SetEnvironment(TelrarioDirectoryProvider.TelrarioDataDirectory, _directory);

            // A container rather than just the configuration is built so the directory provider
            // can be checked too.
            var container = BuildContainer();

            Assert.Equal(_directory, container.Resolve<ITelrarioDirectoryProvider>().DataDirectory);
            Assert.Equal("data-directory-server", container.Resolve<IConfiguration>().GetStringValue(telrario.server.name));
        }

        [Fact]
        public void EnvironmentSettingsAreFoundUnderACultureWithItsOwnCasingRules()
        {
            SetEnvironment("TELRARIO__APPLICATION__NAME", "env-app");
            var savedCulture = Thread.CurrentThread.CurrentCulture;
            // Under tr-TR, "i" upper-cases to a dotted capital I, so "application" upper-cased by
            // culture would not match the APPLICATION in the variable name; the test expects the
            // lookup to find it anyway.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal("env-app", BuildConfiguration().GetStringValue(telrario.application.name));
            }
            finally
            {
                // Restored so later tests on this thread keep their culture.
                Thread.CurrentThread.CurrentCulture = savedCulture;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // saved as an editor does: a new file renamed over the old one
        public void ChangingTheYamlFileRaisesConfigChangedWithTheChangedKeys(bool replacedByRename)
        {
            var yaml = WriteFile("telrario_security.yaml", "server:\n  name: before\n");
            SetEnvironment(ConfigFileFinder.EnvConfigLocation, yaml);
            var config = BuildConfiguration();
            var changed = new ManualResetEventSlim();
            ConfigValuesChangedEventArgs args = null;
            config.ConfigChanged += (sender, e) =>
            {
                args = e;
                changed.Set();
            };

            // The rename case deletes the watched file before the new one arrives, so the watch
            // has to follow a file that is replaced, not only one that is rewritten.
            if (replacedByRename)
            {
                var saved = WriteFile("telrario_security.yaml.tmp", "server:\n  name: after\n");
                File.Delete(yaml);
                File.Move(saved, yaml);
            }
            else
            {
                File.WriteAllText(yaml, "server:\n  name: after\n");
            }

            // The event may arrive some time after the write returns, so the test waits up to 20
            // seconds for it.
            Assert.True(changed.Wait(TimeSpan.FromSeconds(20)));
            Assert.True(args.ChangedContainsAny(telrario.server.name));
            Assert.Equal("after", config.GetStringValue(telrario.server.name));
        }

        [Theory]
        [InlineData("agent", null, 1, 1)]
        [InlineData("agent.logger", null, 2, 3)]
        [InlineData("agent.logger.level", "DEBUG", 3, 5)]
        [InlineData("agent.dotnet.app_pool_denylist", "pool one,pool2", 5, 5)]
        [InlineData("server.name", null, 9, 3)]
        [InlineData("server.tags", "null", 10, 3)]
        public void YamlParserFlattensKeysWithParentNodesSequencesAndPositions(string key, string value, int line, int column)
        {
            const string yaml = "agent:\n  logger:\n    level: DEBUG\n  dotnet:\n    app_pool_denylist:\n      - pool one\n      - pool2\nserver:\n  name:\n  tags: 'null'\n";

            var settings = new YamlParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(yaml)), out _);

            var setting = settings[key];
            Assert.Equal(key, setting.Key);
            Assert.Equal(value, setting.Value);
            Assert.Equal(line, setting.Line);
            Assert.Equal(column, setting.KeyColumn);
        }

        [Theory]
        [InlineData(typeof(int), "300_000", true, 300000)]
        [InlineData(typeof(int), "a lot", false, null)]
        [InlineData(typeof(bool), "True", true, true)]
        [InlineData(typeof(bool), "false", true, false)]
        [InlineData(typeof(bool), "yes", false, null)]
        [InlineData(typeof(ProtectionMode), "block", true, ProtectionMode.BLOCKING)]
        [InlineData(typeof(ProtectionMode), "block_at_perimeter", true, ProtectionMode.BLOCK_AT_PERIMETER)]
        [InlineData(typeof(ProtectionMode), "2", false, null)]
        public void ValueConvertersAcceptTheStoredForms(Type type, string text, bool converts, object expected)
        {
            // The expected forms: "300_000" gives 300000; "True" and "false" convert but "yes"
            // does not; "block" gives ProtectionMode.BLOCKING. "2" is rejected, although
            // Enum.Parse would accept a number.
            var converted = new ValueConvertersContainer().TryConvert(type, text, out var value);

            Assert.Equal(converts, converted);
            // value is only checked when the conversion succeeded.
            if (converts)
            {
                Assert.Equal(expected, value);
            }
        }

        [Theory]
        [InlineData("App*", "", "AppOne", NameFilteringResult.Passed)]
        [InlineData("App*", "", "Other", NameFilteringResult.NotInAllowlist)]
        [InlineData("", "bad*, Legacy", "BadApp", NameFilteringResult.Denylisted)]
        [InlineData("", "bad*, Legacy", "legacy", NameFilteringResult.Denylisted)]
        [InlineData("", "bad*, Legacy", "GoodApp", NameFilteringResult.Passed)]
        [InlineData("web", "web", "web", NameFilteringResult.Passed)] // the allowlist wins
        [InlineData("a.b", "", "axb", NameFilteringResult.NotInAllowlist)] // only '*' is a wildcard
        public void NameFilteringAppliesTheAllowlistBeforeTheDenylist(string allow, string deny, string name, NameFilteringResult expected)
        {
            // The rows expect comma-separated patterns with spaces trimmed ("bad*, Legacy"),
            // matching without regard to case ("legacy" matches Legacy), '*' as the only wildcard,
            // and an allowlisted name passing even when it is also denylisted.
            SetEnvironment("TELRARIO__TESTS__ALLOWLIST", allow);
            SetEnvironment("TELRARIO__TESTS__DENYLIST", deny);

            // The denylist key comes before the allowlist key; they match the two variables set
            // above.
            var util = new NameFilteringUtil(BuildConfiguration(), "tests.denylist", "tests.allowlist");

            Assert.Equal(expected, util.CheckName(name));
        }

        public void Dispose()
        {
            foreach (var container in _containers)
            {
                container.Dispose();
            }

            // Each variable goes back to its value from before the test, or is removed if it had
            // none.
            foreach (var saved in _savedEnvironment)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }

            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// The configuration as the service's container builds it; the CommonRegistry's few types it
        /// needs are registered here.
        /// </summary>
        private IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<ConfigurationRegistry>();
            builder.RegisterType<EnvironmentWrap>().As<IEnvironmentWrap>();
            builder.RegisterType<FileWrap>().As<IFileWrap>();
            builder.RegisterType<ProcessWrap>().As<IProcessWrap>();
            builder.RegisterType<DirectoryWrap>().As<IDirectoryWrap>();
            // RegistryWrap is built by hand because it takes a second argument, given as null
            // here.
            builder.Register(c => new RegistryWrap(c.Resolve<IRuntimeUtil>(), null)).As<IRegistryWrap>();
            builder.RegisterType<RuntimeUtil>().As<IRuntimeUtil>().SingleInstance();
            builder.RegisterType<TelrarioDirectoryProvider>().As<ITelrarioDirectoryProvider>().SingleInstance();
            var container = builder.Build();
            _containers.Add(container);
            return container;
        }

        private IConfiguration BuildConfiguration() => BuildContainer().Resolve<IConfiguration>();

        private string WriteFile(string name, string content)
        {
            var path = Path.Combine(_directory, name);
            File.WriteAllText(path, content);
            return path;
        }

        private void SetEnvironment(string name, string value)
        {
            // Only the first call for a name saves, so setting a variable twice still restores the
            // value from before the test, not the one in between.
            if (!_savedEnvironment.ContainsKey(name))
            {
                _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            }

            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
