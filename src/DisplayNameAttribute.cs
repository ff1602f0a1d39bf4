/*
 * Attribute that attaches a display name string to a field.
 */
using System;

namespace Zalbevan
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayNameAttribute : Attribute
    {
        public String Name { get; }

        public DisplayNameAttribute(String name) => this.Name = name;
    }
}
