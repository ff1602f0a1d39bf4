/*
 * Exposes the plugin API version as a fixed string.
 */
namespace Zalbevan
{
    using System;

    public static class PluginApi
    {
        public static String Version => "4.0";
    }
}
