using System.Reflection;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>Reads an info object's property by its name, as the header and export bindings name them.</summary>
    public static class HTKKProperty
    {
        /// <summary>The property's value, or null when the object has no public property of that name.</summary>
        public static object GetPropertyValue(object info, string propertyName)
        {
            PropertyInfo property = info.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return property == null ? null : property.GetValue(info, null);
        }
    }
}
