/*
 * Extension that returns the first attribute of a given type applied to a property, or a
 * caller-chosen default when the property is null or has none.
 */
namespace System.Reflection
{
    public static class ExtensionMethods
    {
        public static T GetFirstCustomAttribute<T>(this PropertyInfo pi, bool inherit) 
            where T : class
        {
            return pi.GetFirstCustomAttribute<T>(null, inherit);
        }

        public static T GetFirstCustomAttribute<T>(this PropertyInfo pi, T errorDefault, bool inherit)
            where T : class
        {
            if (pi == null) { return errorDefault; }

            // With inherit true, overridden base properties are also searched.
            var attrs = Attribute.GetCustomAttributes(pi, typeof(T), inherit);
            if (attrs == null || attrs.Length == 0) { return errorDefault; }

            var ret = attrs[0] as T;
            if (ret == null) { return errorDefault; }

            return ret;
        }
    }
}
