namespace Zalbevan
{
    using System;

    /// <summary>
    ///  Represents multistate command variant.
    /// </summary>
    public class PluginMultistateDynamicCommandState
    {
        /// <summary>
        ///  Gets variant name.
        /// </summary>
        public String Name { get; }

        /// <summary>
        ///  Gets or sets variant displayName.
        /// </summary>
        public String DisplayName { get; set; }

        /// <summary>
        ///  Gets or sets variant description.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        ///  Initializes a new instance of the PluginMultistateDynamicCommandState class.
        /// </summary>
        /// <param name="name"> Variant name. </param>
        /// <param name="displayName"> Variant displayName. </param>
        /// <param name="description"> Variant description. </param>
        public PluginMultistateDynamicCommandState(
            String name,
            String displayName,
            String description
        )
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }
}
