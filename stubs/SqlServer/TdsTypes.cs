// Stand-in for SQL Server: the TDS data types, read from RPC parameters and written as result
// columns and rows.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace LorlaVel.Stubs.SqlServer
{
    internal enum ColumnType { Int, BigInt, SmallInt, TinyInt, Bit, DateTime, Money, Float, NVarChar, VarChar, Guid, VarBinary }

    internal sealed class Column
    {
        public string Name;
        public ColumnType Type;
        public int Length;
    }

    internal static class TdsTypes
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        public static byte[] DefaultCollation
        {
            get { return (byte[])Collation.Clone(); }
        }

        /// <summary>
        /// The column type a table declares (decl), or, for an expression, the type of its values.
        /// </summary>
        public static Column ColumnFor(string name, string decl, System.Collections.Generic.List<object[]> rows, int index)
        {
            // A length of MAX does not match the pattern, so NVARCHAR(MAX) becomes 4000 and
            // VARCHAR(MAX) and VARBINARY(MAX) become 8000. Such columns then go out with a short
            // length, whereas SQL Server sends MAX columns with the length 0xFFFF and PLP values.
            Match match = Regex.Match(decl ?? "", @"^\s*(\w+)\s*(?:\(\s*(\d+))?");
            int length = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
            switch (match.Groups[1].Value.ToUpperInvariant())
            {
                case "INT": case "INTEGER": return new Column { Name = name, Type = ColumnType.Int };
                case "BIGINT": return new Column { Name = name, Type = ColumnType.BigInt };
                case "SMALLINT": return new Column { Name = name, Type = ColumnType.SmallInt };
                case "TINYINT": return new Column { Name = name, Type = ColumnType.TinyInt };
                case "BIT": return new Column { Name = name, Type = ColumnType.Bit };
                case "DATETIME": return new Column { Name = name, Type = ColumnType.DateTime };
                case "MONEY": return new Column { Name = name, Type = ColumnType.Money };
                case "FLOAT": return new Column { Name = name, Type = ColumnType.Float };
                case "NVARCHAR": return new Column { Name = name, Type = ColumnType.NVarChar, Length = length == 0 ? 4000 : length };
                case "VARCHAR": return new Column { Name = name, Type = ColumnType.VarChar, Length = length == 0 ? 8000 : length };
                case "UNIQUEIDENTIFIER": return new Column { Name = name, Type = ColumnType.Guid };
                case "VARBINARY": return new Column { Name = name, Type = ColumnType.VarBinary, Length = length == 0 ? 8000 : length };
            }
            // Any other declared type, such as DECIMAL or DATE, is not kept here: the type is
            // guessed from the values instead. A column with no rows or only NULLs comes out as
            // Int, whereas SQL Server reports the declared type or the expression's type.
            ColumnType type = ColumnType.Int;
            foreach (object[] row in rows)
            {
                object value = row[index];
                if (value is long && ((long)value > int.MaxValue || (long)value < int.MinValue))
                {
                    type = ColumnType.BigInt;
                }
                else if (value is double || value is float || value is decimal)
                {
                    type = ColumnType.Float;
                }
                else if (value is string)
                {
                    return new Column { Name = name, Type = ColumnType.NVarChar, Length = 4000 };
                }
                else if (value is byte[])
                {
                    return new Column { Name = name, Type = ColumnType.VarBinary, Length = 8000 };
                }
                else if (value is DateTime || value is bool || value is Guid)
                {
                    return new Column { Name = name, Type = value is DateTime ? ColumnType.DateTime : value is bool ? ColumnType.Bit : ColumnType.Guid };
                }
            }
            return new Column { Name = name, Type = type };
        }

        public static void WriteColumn(BinaryWriter writer, Column column)
        {
            // Every column gets user type 0 and the same flags word whatever the table declares,
            // whereas SQL Server sends each column's own flags, such as nullability and identity.
            writer.Write(0u);
            writer.Write((ushort)0x0009);
            switch (column.Type)
            {
                case ColumnType.Int: writer.Write((byte)0x26); writer.Write((byte)4); break;
                case ColumnType.BigInt: writer.Write((byte)0x26); writer.Write((byte)8); break;
                case ColumnType.SmallInt: writer.Write((byte)0x26); writer.Write((byte)2); break;
                case ColumnType.TinyInt: writer.Write((byte)0x26); writer.Write((byte)1); break;
                case ColumnType.Bit: writer.Write((byte)0x68); writer.Write((byte)1); break;
                case ColumnType.DateTime: writer.Write((byte)0x6F); writer.Write((byte)8); break;
                case ColumnType.Money: writer.Write((byte)0x6E); writer.Write((byte)8); break;
                case ColumnType.Float: writer.Write((byte)0x6D); writer.Write((byte)8); break;
                case ColumnType.Guid: writer.Write((byte)0x24); writer.Write((byte)16); break;
                // Every string column carries this one fixed collation rather than the collation
                // of its own column or database, as SQL Server would send.
                case ColumnType.NVarChar: writer.Write((byte)0xE7); writer.Write((ushort)(column.Length * 2)); writer.Write(Collation); break;
                case ColumnType.VarChar: writer.Write((byte)0xA7); writer.Write((ushort)column.Length); writer.Write(Collation); break;
                case ColumnType.VarBinary: writer.Write((byte)0xA5); writer.Write((ushort)column.Length); break;
            }
            WriteBVarChar(writer, column.Name);
        }

        public static void WriteValue(BinaryWriter writer, Column column, object value)
        {
            if (value == null || value is DBNull)
            {
                if (column.Type == ColumnType.NVarChar || column.Type == ColumnType.VarChar || column.Type == ColumnType.VarBinary)
                {
                    writer.Write((ushort)0xFFFF);
                }
                else
                {
                    writer.Write((byte)0);
                }
                return;
            }
            switch (column.Type)
            {
                case ColumnType.Int: writer.Write((byte)4); writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                case ColumnType.BigInt: writer.Write((byte)8); writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                case ColumnType.SmallInt: writer.Write((byte)2); writer.Write(Convert.ToInt16(value, CultureInfo.InvariantCulture)); break;
                case ColumnType.TinyInt: writer.Write((byte)1); writer.Write(Convert.ToByte(value, CultureInfo.InvariantCulture)); break;
                case ColumnType.Bit: writer.Write((byte)1); writer.Write((byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0)); break;
                case ColumnType.Float: writer.Write((byte)8); writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
                case ColumnType.Money:
                    long money = (long)Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000m);
                    writer.Write((byte)8); writer.Write((int)(money >> 32)); writer.Write((uint)money);
                    break;
                case ColumnType.DateTime:
                    DateTime date = value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
                    writer.Write((byte)8);
                    writer.Write((date.Date - BaseDate).Days);
                    writer.Write((uint)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case ColumnType.Guid:
                    Guid guid = value is Guid ? (Guid)value : value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
                    writer.Write((byte)16); writer.Write(guid.ToByteArray());
                    break;
                case ColumnType.NVarChar: WriteBytes(writer, Encoding.Unicode.GetBytes(Text(value))); break;
                case ColumnType.VarChar: WriteBytes(writer, Ansi.GetBytes(Text(value))); break;
                case ColumnType.VarBinary: WriteBytes(writer, value as byte[] ?? Encoding.UTF8.GetBytes(Text(value))); break;
            }
        }

        private static string Text(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        public static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// Reads a typed value (TYPE_INFO then the value) of an RPC parameter, as SQLite stores it:
        /// integers as long, floating, money and decimal as double, dates as text, GUIDs as text.
        /// </summary>
        public static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)reader.ReadByte();
                case 0x32: return (long)reader.ReadByte();
                case 0x34: return (long)reader.ReadInt16();
                case 0x38: return (long)reader.ReadInt32();
                case 0x7F: return reader.ReadInt64();
                case 0x3B: return (double)reader.ReadSingle();
                case 0x3E: return reader.ReadDouble();
                case 0x3C: return ReadFixed(reader, 0x6E, 8);
                case 0x7A: return ReadFixed(reader, 0x6E, 4);
                case 0x3D: return ReadFixed(reader, 0x6F, 8);
                case 0x3A: return ReadFixed(reader, 0x6F, 4);
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    reader.ReadByte();
                    int length = reader.ReadByte();
                    return length == 0 ? null : ReadFixed(reader, type, length);
                case 0x6A: case 0x6C:
                    reader.ReadBytes(2);
                    int decimalScale = reader.ReadByte();
                    int decimalLength = reader.ReadByte();
                    if (decimalLength == 0)
                    {
                        return null;
                    }
                    bool positive = reader.ReadByte() == 1;
                    byte[] magnitude = new byte[16];
                    reader.Read(magnitude, 0, decimalLength - 1);
                    return (double)new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, (byte)decimalScale);
                case 0x28:
                    int dateLength = reader.ReadByte();
                    return dateLength == 0 ? null : ReadDate(reader).ToString(DateFormat, CultureInfo.InvariantCulture);
                case 0x29: case 0x2A:
                    int scale = reader.ReadByte();
                    int timeLength = reader.ReadByte();
                    if (timeLength == 0)
                    {
                        return null;
                    }
                    byte[] units = new byte[8];
                    reader.Read(units, 0, timeLength - (type == 0x2A ? 3 : 0));
                    TimeSpan time = TimeSpan.FromTicks((long)(BitConverter.ToInt64(units, 0) * Math.Pow(10, 7 - scale)));
                    DateTime day = type == 0x2A ? ReadDate(reader) : DateTime.MinValue;
                    // A time parameter comes back as TimeSpan text, and a datetime2 comes back as
                    // text cut to milliseconds. The finer digits that SQL Server keeps are lost.
                    return type == 0x2A ? day.Add(time).ToString(DateFormat, CultureInfo.InvariantCulture) : time.ToString();
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    int maxLength = reader.ReadUInt16();
                    if (type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF)
                    {
                        reader.ReadBytes(5);
                    }
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortBytes(reader);
                    return Decode(type, data);
                case 0x23: case 0x63: case 0x22:
                    reader.ReadInt32();
                    if (type != 0x22)
                    {
                        reader.ReadBytes(5);
                    }
                    int longLength = reader.ReadInt32();
                    return Decode(type, longLength < 0 ? null : reader.ReadBytes(longLength));
                default:
                    // Parameter types not listed, such as xml, sql_variant or datetimeoffset,
                    // throw here, whereas SQL Server accepts them.
                    throw new NotSupportedException(string.Format("TDS type 0x{0:X2} is not supported.", type));
            }
        }

        private static object ReadFixed(BinaryReader reader, byte type, int length)
        {
            switch (type)
            {
                case 0x26: return length == 1 ? reader.ReadByte() : length == 2 ? reader.ReadInt16() : length == 4 ? reader.ReadInt32() : reader.ReadInt64();
                case 0x68: return (long)reader.ReadByte();
                case 0x6D: return length == 4 ? reader.ReadSingle() : reader.ReadDouble();
                case 0x6E:
                    long money = length == 4 ? reader.ReadInt32() : ((long)reader.ReadInt32() << 32) | reader.ReadUInt32();
                    return (double)(money / 10000m);
                case 0x6F:
                    DateTime date = length == 4
                        ? BaseDate.AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16())
                        : BaseDate.AddDays(reader.ReadInt32()).AddTicks((long)Math.Round(reader.ReadUInt32() * (double)TimeSpan.TicksPerSecond / 300 / 10000) * 10000);
                    return date.ToString(DateFormat, CultureInfo.InvariantCulture);
                default: return new Guid(reader.ReadBytes(16)).ToString();
            }
        }

        private static DateTime ReadDate(BinaryReader reader)
        {
            byte[] days = reader.ReadBytes(3);
            return new DateTime(1, 1, 1).AddDays(days[0] | days[1] << 8 | days[2] << 16);
        }

        private static byte[] ReadShortBytes(BinaryReader reader)
        {
            int length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk != 0; chunk = reader.ReadInt32())
            {
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return data.ToArray();
        }

        private static object Decode(byte type, byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            switch (type)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
                case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(data);
                default: return data;
            }
        }
    }
}
