using System.Runtime.CompilerServices;

// The tests run the collect job through the internal LogFileCollector.
[assembly: InternalsVisibleTo("PluginApi.Tests")]
