// Stand-in for the input-mapping plug-in's attributes and namespaces (Rewired, Rewired.Dev, Rewired.Utils.Classes.Utility): markers only.
using System;

namespace Rewired
{
    /// <summary>
    /// Marks an int field as an action id chosen from the constants of the given class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type)
        {
        }
    }
}

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}

namespace Rewired.Utils.Classes.Utility
{
    /// <summary>
    /// Placeholder so the namespace exists; nothing in it is used.
    /// </summary>
    internal static class Placeholder
    {
    }
}
