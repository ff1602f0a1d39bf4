/*
 * An action name paired with a parameter, convertible to and from a single string through
 * CombinedString.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionItem
    {
        public String Name { get; }
        public String Parameter { get; }

        public PluginActionItem(String name, String parameter)
        {
            this.Name = name;
            this.Parameter = parameter;
        }

        /// <summary>
        /// Splits the combined text with CombinedString; ToString joins the parts back the same
        /// way.
        /// </summary>
        public PluginActionItem(String nameAndParameter)
        {
            var combinedString = new CombinedString(nameAndParameter);

            this.Name = combinedString.String1;
            this.Parameter = combinedString.String2;
        }

        public override String ToString()
        {
            return CombinedString.GetString(this.Name, this.Parameter);
        }
    }
}
