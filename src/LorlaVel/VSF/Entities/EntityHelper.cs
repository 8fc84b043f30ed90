using System;
using System.Reflection;

namespace LorlaVel.VSF.Entities
{
    /// <summary>
    /// Reads and writes an entity's values by name: a property the class declares is used on the
    /// class, converted to its type; any other name is kept in the EntityBase.
    /// </summary>
    public static class EntityHelper
    {
        public static object GetProperty(object entity, string name)
        {
            PropertyInfo property = Find(entity, name);
            if (property != null)
            {
                return property.GetValue(entity, null);
            }
            object value;
            return Extra(entity, name).ExtraProperties.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// The value converted to T; default(T) when it was never set.
        /// </summary>
        public static T GetProperty<T>(object entity, string name)
        {
            object value = GetProperty(entity, name);
            return value == null ? default(T) : (T)TypeConversion.ConvertType(value, typeof(T));
        }

        public static void SetProperty(object entity, string name, object value)
        {
            PropertyInfo property = Find(entity, name);
            if (property != null)
            {
                property.SetValue(entity, TypeConversion.ConvertType(value, property.PropertyType), null);
            }
            else
            {
                Extra(entity, name).ExtraProperties[name] = value is DBNull ? null : value;
            }
        }

        /// <summary>
        /// The declared property's type, or for a kept value the type of the value held
        /// (object when none is).
        /// </summary>
        public static Type GetPropertyType(object entity, string name)
        {
            PropertyInfo property = Find(entity, name);
            if (property != null)
            {
                return property.PropertyType;
            }
            object value = GetProperty(entity, name);
            return value == null ? typeof(object) : value.GetType();
        }

        private static PropertyInfo Find(object entity, string name)
        {
            return entity.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }

        private static EntityBase Extra(object entity, string name)
        {
            EntityBase entityBase = entity as EntityBase;
            if (entityBase == null)
            {
                throw new ArgumentException(string.Format("{0} has no property {1}.", entity.GetType().Name, name), "name");
            }
            return entityBase;
        }
    }
}
