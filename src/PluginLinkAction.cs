/*
 * Action that links to a named mode, workspace, and touch, encoder and wheel pages, filed under
 * the "Links" group. Its Value is the given name or, with the shorter constructor, a value from
 * Helpers.NewGuid. IsValid accepts a link only when all seven texts are set.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Link '{Value}' DisplayName '{DisplayName}' ModeName '{ModeName}' WorkspaceName '{WorkspaceName}' TouchPageName '{TouchPageName}' EncoderPageName '{EncoderPageName}' WheelPageName '{WheelPageName}'")]
    public class PluginLinkAction : PluginActionParameter
    {
        /// <summary>
        /// Lists the same fields as the DebuggerDisplay text.
        /// </summary>
        public override String ToString() => "Link '" + this.Value + "' DisplayName '" + this.DisplayName + "' ModeName '" + this.ModeName + "' WorkspaceName '" + this.WorkspaceName + "' TouchPageName '" + this.TouchPageName + "' EncoderPageName '" + this.EncoderPageName + "' WheelPageName '" + this.WheelPageName + "'";

        public String ModeName { get; set; }
        public String WorkspaceName { get; set; }
        public String TouchPageName { get; set; }
        public String EncoderPageName { get; set; }
        public String WheelPageName { get; set; }

        /// <summary>
        /// The tuple assignment sets all five target names in one statement.
        /// </summary>
        public PluginLinkAction(String name, String displayName, String modeName, String workspaceName, String touchPageName, String encoderPageName, String wheelPageName)
            : base(name, displayName, "Links") =>
            (this.ModeName, this.WorkspaceName, this.TouchPageName, this.EncoderPageName, this.WheelPageName) =
                (modeName, workspaceName, touchPageName, encoderPageName, wheelPageName);

        /// <summary>
        /// Generates the name with Helpers.NewGuid and passes the other arguments through
        /// unchanged.
        /// </summary>
        public PluginLinkAction(String displayName, String modeName, String workspaceName, String touchPageName, String encoderPageName, String wheelPageName)
            : this(Helpers.NewGuid(), displayName, modeName, workspaceName, touchPageName, encoderPageName, wheelPageName)
        {
        }

        public Boolean IsValid()
        {
            // Fails if Value, DisplayName or any of the five target names is null or empty.
            var result = !(String.IsNullOrEmpty(this.Value) ||
                           String.IsNullOrEmpty(this.DisplayName) ||
                           String.IsNullOrEmpty(this.ModeName) ||
                           String.IsNullOrEmpty(this.WorkspaceName) ||
                           String.IsNullOrEmpty(this.TouchPageName) ||
                           String.IsNullOrEmpty(this.EncoderPageName) ||
                           String.IsNullOrEmpty(this.WheelPageName));

            return result;
        }
    }
}
