using System;
using System.Globalization;

namespace LorlaVel.VSF
{
    /// <summary>
    /// Turns stored or loosely typed values (settings text, database values, definition defaults)
    /// back into the type a caller needs.
    /// </summary>
    public static class TypeConversion
    {
        /// <summary>
        /// Converts value to type. Null and DBNull give null, or the type's default for a
        /// non-nullable value type.
        /// </summary>
        public static object ConvertType(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }

            Type target = Nullable.GetUnderlyingType(type) ?? type;
            string text = value as string;

            if (target.IsEnum)
            {
                return text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
            }
            if (target == typeof(Guid))
            {
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            }
            if (target == typeof(DateTime) && text != null)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            if (target == typeof(bool) && text != null && text.Trim().Length == 1)
            {
                return text.Trim() != "0";
            }
            if (target == typeof(string))
            {
                return value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
