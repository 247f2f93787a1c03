/*
 * Attribute that gives properties an integer order, with helpers that read it and list a type's
 * public properties sorted by that order and then by lower-cased name.
 */
using System;
using System.Reflection;
using System.Linq;

namespace Saver
{
    public class PropOrder
        : Attribute
    {
        public int Order { get; set; }

        public PropOrder()
        {
            this.Order = 0;
        }
        
        public PropOrder(int order)
        {
            this.Order = order;
        }

        public static int GetOrder(PropertyInfo p)
        {
            return PropOrder.GetOrder(p, 0).Value;
        }

        public static int? GetOrder(PropertyInfo p, int? errorDefeault)
        {
            if (p == null) { return errorDefeault; }
            var attr = p.GetFirstCustomAttribute<PropOrder>(true);
            if (attr == null) { return errorDefeault; }
            return attr.Order;
        }

        /// <summary>
        /// Unmarked properties sort as int.MinValue, so they come first. For B [PropOrder(2)],
        /// unmarked a, and C [PropOrder(1)], poOnly false gives a, C, B, and poOnly true drops a.
        /// </summary>
        public static PropertyInfo[] GetPropertiesInOrder(Type ty, bool poOnly)
        {
            if (ty == null) { return new PropertyInfo[] { }; }
            return ty.GetProperties()
                     .Select(p => new { Property = p, Order = PropOrder.GetOrder(p, null) })
                     .Where(a => (!poOnly || a.Order.HasValue))
                     .OrderBy(a => (a.Order ?? int.MinValue))
                     .ThenBy(a => a.Property.Name.ToLower())
                     .Select(a => a.Property)
                     .ToArray();
        }
    }
}
