/*
 * Carries a plugin's status, an optional message and an optional support link, wrapped in event
 * arguments for status changes. The full constructor drops the support link when the status is
 * Normal.
 */
namespace Zalbevan
{
    using System;

    public class PluginStatusChangedEventArgs : EventArgs
    {
        public PluginStatusMessage PluginStatus { get; }

        public PluginStatusChangedEventArgs(PluginStatusMessage pluginStatus)
        {
            this.PluginStatus = pluginStatus;
        }
    }

    public class PluginStatusMessage
    {
        public String PluginName { get; set; }

        /// <summary>
        /// Defaults to Normal. The parameterless constructor with property setters does not clear
        /// support links.
        /// </summary>
        public PluginStatus Status { get; set; } = PluginStatus.Normal;

        public String Message { get; set; }

        public String SupportUrl { get; set; }
        public String SupportUrlTitle { get; set; }

        public PluginStatusMessage()
        {
        }

        public PluginStatusMessage(String pluginName, PluginStatus status, String message, String supportUrl, String supportUrlTitle)
        {
            this.PluginName = pluginName;
            this.Status = status;
            this.Message = message;

            var normalStatus = PluginStatus.Normal == this.Status;
            // For example, a Normal status passed with a support URL keeps a null SupportUrl and a
            // null SupportUrlTitle.
            this.SupportUrl = normalStatus ? null : supportUrl;
            this.SupportUrlTitle = normalStatus ? null : supportUrlTitle;
        }
    }
}
