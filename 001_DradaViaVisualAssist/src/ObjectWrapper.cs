using System.Reflection;

namespace DradaVia.VisualAssist
{
    /// <summary>
    /// Base of the wrappers around reflected editor objects.
    /// </summary>
    public abstract class ObjectWrapper
    {
        /// <summary>
        /// The wrapped object: the Target, or else the ReflectedObject, that the wrapper class
        /// itself declares.
        /// </summary>
        public object Target
        {
            get
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                PropertyInfo property = GetType().GetProperty(nameof(Target), flags) ?? GetType().GetProperty("ReflectedObject", flags);
                return property?.GetValue(this, null);
            }
        }
    }
}
