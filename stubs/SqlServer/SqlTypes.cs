// Stand-in for SQL Server: the SQL Server types it speaks, their TDS encoding and their SQLite storage.
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>The SQL Server types the stand-in reads and answers with.</summary>
    internal enum SqlKind
    {
        TinyInt, SmallInt, Int, BigInt, Bit, Float, Real, Decimal, Money,
        DateTime, DateTime2, Guid, NVarChar, VarBinary
    }

    /// <summary>A SQL Server type: kind, max flag (PLP), decimal scale and the wire type it came in as.</summary>
    internal sealed class SqlType
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public SqlKind Kind;
        public bool Max;
        public byte Scale;
        public byte Wire;

        public SqlType(SqlKind kind, bool max = false, byte scale = 0)
        {
            Kind = kind;
            Max = max;
            Scale = scale;
        }

        /// <summary>Maps a T-SQL type name such as "nvarchar(50)", "nvarchar_max" or "decimal(18,2)"; null if unknown.</summary>
        public static SqlType FromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            string n = name.Trim().Trim('[', ']').ToLowerInvariant();
            string args = "";
            int p = n.IndexOf('(');
            if (p >= 0)
            {
                args = n.Substring(p + 1).TrimEnd(')').Trim();
                n = n.Substring(0, p).Trim();
            }
            bool max = args == "max";
            if (n.EndsWith("_max"))
            {
                n = n.Substring(0, n.Length - 4);
                max = true;
            }
            switch (n)
            {
                case "tinyint": return new SqlType(SqlKind.TinyInt);
                case "smallint": return new SqlType(SqlKind.SmallInt);
                case "int": case "integer": return new SqlType(SqlKind.Int);
                case "bigint": return new SqlType(SqlKind.BigInt);
                case "bit": return new SqlType(SqlKind.Bit);
                case "float": case "double": return new SqlType(SqlKind.Float);
                case "real": return new SqlType(SqlKind.Real);
                case "decimal": case "numeric": case "dec":
                    var parts = args.Split(',');
                    return new SqlType(SqlKind.Decimal, false, parts.Length > 1 ? byte.Parse(parts[1].Trim()) : (byte)0);
                // Here "smallmoney" becomes Money, so it is answered as 8-byte money rather than
                // as SQL Server's 4-byte smallmoney.
                case "money": case "smallmoney": return new SqlType(SqlKind.Money);
                // Here "date" and "smalldatetime" both become DateTime, so columns of SQL Server's
                // own date and smalldatetime types are answered as 8-byte datetime.
                case "datetime": case "smalldatetime": case "date": return new SqlType(SqlKind.DateTime);
                // Here "datetimeoffset" becomes DateTime2, so the offset that SQL Server keeps in
                // that type is not kept.
                case "datetime2": case "datetimeoffset": return new SqlType(SqlKind.DateTime2);
                case "uniqueidentifier": return new SqlType(SqlKind.Guid);
                // Here "time" is handled as text, whereas SQL Server has its own time type.
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": case "time":
                    return new SqlType(SqlKind.NVarChar, max);
                case "ntext": case "text": case "xml": return new SqlType(SqlKind.NVarChar, true);
                case "varbinary": case "binary": case "rowversion": case "timestamp":
                    return new SqlType(SqlKind.VarBinary, max);
                case "image": case "blob": return new SqlType(SqlKind.VarBinary, true);
                default: return null;
            }
        }

        /// <summary>Converts a value read from SQLite or a client to the CLR value of this type (DBNull for null).</summary>
        public object Coerce(object v)
        {
            if (v == null || v is DBNull)
            {
                return DBNull.Value;
            }
            var inv = CultureInfo.InvariantCulture;
            if (v is string str && Kind <= SqlKind.Money)
            {
                v = decimal.Parse(str.Trim(), NumberStyles.Float, inv);
            }
            switch (Kind)
            {
                case SqlKind.TinyInt: return Convert.ToByte(Truncate(v), inv);
                case SqlKind.SmallInt: return Convert.ToInt16(Truncate(v), inv);
                case SqlKind.Int: return Convert.ToInt32(Truncate(v), inv);
                case SqlKind.BigInt: return Convert.ToInt64(Truncate(v), inv);
                case SqlKind.Bit: return Convert.ToDouble(v, inv) != 0;
                case SqlKind.Float: return Convert.ToDouble(v, inv);
                case SqlKind.Real: return Convert.ToSingle(v, inv);
                case SqlKind.Decimal: case SqlKind.Money: return Convert.ToDecimal(v, inv);
                case SqlKind.DateTime: case SqlKind.DateTime2:
                    return v is DateTime dt ? dt : DateTime.Parse((string)v, inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                case SqlKind.Guid:
                    return v is Guid g ? g : v is byte[] b ? new Guid(b) : Guid.Parse((string)v);
                case SqlKind.NVarChar:
                    return v switch
                    {
                        string s => s,
                        DateTime t => t.ToString(DateFormat, inv),
                        byte[] bytes => Encoding.UTF8.GetString(bytes),
                        bool flag => flag ? "1" : "0",
                        double f => f.ToString("R", inv),
                        _ => Convert.ToString(v, inv),
                    };
                default:
                    return v is byte[] bin ? bin : v is Guid guid ? guid.ToByteArray() : Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
            }
        }

        private static object Truncate(object v) => v is double f ? Math.Truncate(f) : v is decimal m ? decimal.Truncate(m) : v;

        /// <summary>The value as SQLite stores it: integers, doubles, text (dates as "yyyy-MM-dd HH:mm:ss.fff"), blobs.</summary>
        public static object ToSqlite(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: case DBNull _: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _:
                    return Convert.ToInt64(v, inv);
                case float _: case double _: case decimal _: return Convert.ToDouble(v, inv);
                case DateTime d: return d.ToString(DateFormat, inv);
                case Guid g: return g.ToByteArray();
                default: return v;
            }
        }

        /// <summary>Writes TYPE_INFO.</summary>
        public void WriteTypeInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case SqlKind.TinyInt: w.U8(0x26); w.U8(1); break;
                case SqlKind.SmallInt: w.U8(0x26); w.U8(2); break;
                case SqlKind.Int: w.U8(0x26); w.U8(4); break;
                case SqlKind.BigInt: w.U8(0x26); w.U8(8); break;
                case SqlKind.Bit: w.U8(0x68); w.U8(1); break;
                case SqlKind.Float: w.U8(0x6D); w.U8(8); break;
                case SqlKind.Real: w.U8(0x6D); w.U8(4); break;
                // Every decimal is announced with precision 38 and 17-byte values, whatever
                // precision the type name gave, while SQL Server reports the declared precision.
                case SqlKind.Decimal: w.U8(0x6A); w.U8(17); w.U8(38); w.U8(Scale); break;
                case SqlKind.Money: w.U8(0x6E); w.U8(8); break;
                case SqlKind.DateTime: w.U8(0x6F); w.U8(8); break;
                // DateTime2 is always announced with scale 7 (8-byte values) and Scale is ignored,
                // unlike SQL Server, which sends the declared scale.
                case SqlKind.DateTime2: w.U8(0x2A); w.U8(7); break;
                case SqlKind.Guid: w.U8(0x24); w.U8(16); break;
                // Non-max text columns always report 8000 bytes and the one fixed Collation,
                // whatever length the name gave, where SQL Server reports each column's own
                // declared length and collation.
                case SqlKind.NVarChar: w.U8(0xE7); w.U16(Max ? 0xFFFF : 8000); w.Bytes(Collation); break;
                default: w.U8(0xA5); w.U16(Max ? 0xFFFF : 8000); break;
            }
        }

        /// <summary>Writes a value (already coerced to this type, or DBNull) in its TYPE_INFO form.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (isNull && Kind < SqlKind.NVarChar)
            {
                w.U8(0);
                return;
            }
            switch (Kind)
            {
                case SqlKind.TinyInt: w.U8(1); w.U8((byte)v); break;
                case SqlKind.SmallInt: w.U8(2); w.U16((ushort)(short)v); break;
                case SqlKind.Int: w.U8(4); w.I32((int)v); break;
                case SqlKind.BigInt: w.U8(8); w.I64((long)v); break;
                case SqlKind.Bit: w.U8(1); w.U8((bool)v ? (byte)1 : (byte)0); break;
                case SqlKind.Float: w.U8(8); w.I64(BitConverter.DoubleToInt64Bits((double)v)); break;
                case SqlKind.Real: w.U8(4); w.I32(BitConverter.SingleToInt32Bits((float)v)); break;
                case SqlKind.Decimal:
                    var m = Math.Round((decimal)v, Scale);
                    var bits = decimal.GetBits(m);
                    var mag = ((new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64)))
                        * BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                    w.U8(17);
                    w.U8(m < 0 ? (byte)0 : (byte)1);
                    var raw = mag.ToByteArray(isUnsigned: true);
                    w.Bytes(raw);
                    for (int i = raw.Length; i < 16; i++)
                    {
                        w.U8(0);
                    }
                    break;
                case SqlKind.Money:
                    long cents = (long)Math.Round((decimal)v * 10000m);
                    w.U8(8); w.I32((int)(cents >> 32)); w.U32((uint)cents);
                    break;
                case SqlKind.DateTime:
                    var dt = (DateTime)v;
                    long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (dt.Date - Base1900).Days;
                    if (t300 >= 300L * 86400)
                    {
                        days++;
                        t300 = 0;
                    }
                    w.U8(8); w.I32(days); w.U32((uint)t300);
                    break;
                case SqlKind.DateTime2:
                    var d2 = (DateTime)v;
                    w.U8(8); w.UInt((ulong)d2.TimeOfDay.Ticks, 5); w.UInt((ulong)(d2.Date.Ticks / TimeSpan.TicksPerDay), 3);
                    break;
                case SqlKind.Guid: w.U8(16); w.Bytes(((Guid)v).ToByteArray()); break;
                default:
                    byte[] data = isNull ? null : v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                    if (Max)
                    {
                        if (data == null)
                        {
                            w.I64(-1);
                            return;
                        }
                        w.I64(data.Length);
                        if (data.Length > 0)
                        {
                            w.I32(data.Length);
                            w.Bytes(data);
                        }
                        w.I32(0);
                    }
                    else if (data == null)
                    {
                        w.U16(0xFFFF);
                    }
                    else
                    {
                        w.U16(data.Length);
                        w.Bytes(data);
                    }
                    break;
            }
        }

        /// <summary>Reads the TYPE_INFO of an RPC parameter.</summary>
        public static SqlType ReadTypeInfo(TdsReader r)
        {
            byte wire = r.U8();
            SqlType t;
            switch (wire)
            {
                case 0x26:
                    int len = r.U8();
                    t = new SqlType(len == 1 ? SqlKind.TinyInt : len == 2 ? SqlKind.SmallInt : len == 4 ? SqlKind.Int : SqlKind.BigInt);
                    break;
                case 0x68: r.U8(); t = new SqlType(SqlKind.Bit); break;
                case 0x6D: t = new SqlType(r.U8() == 4 ? SqlKind.Real : SqlKind.Float); break;
                case 0x6A: case 0x6C: r.U8(); r.U8(); t = new SqlType(SqlKind.Decimal, false, r.U8()); break;
                case 0x6E: r.U8(); t = new SqlType(SqlKind.Money); break;
                case 0x6F: r.U8(); t = new SqlType(SqlKind.DateTime); break;
                case 0x2A: t = new SqlType(SqlKind.DateTime2, false, r.U8()); break;
                case 0x24: r.U8(); t = new SqlType(SqlKind.Guid); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    t = new SqlType(SqlKind.NVarChar, r.U16() == 0xFFFF);
                    r.Bytes(5);
                    break;
                case 0xA5: case 0xAD: t = new SqlType(SqlKind.VarBinary, r.U16() == 0xFFFF); break;
                case 0x63: case 0x23: r.I32(); r.Bytes(5); t = new SqlType(SqlKind.NVarChar, true); break;
                case 0x22: r.I32(); t = new SqlType(SqlKind.VarBinary, true); break;
                default:
                    throw new SqlServerError(8009, $"The incoming RPC parameter has an unsupported data type 0x{wire:X2}.");
            }
            t.Wire = wire;
            return t;
        }

        /// <summary>Reads an RPC parameter value of the type read by ReadTypeInfo.</summary>
        public object ReadValue(TdsReader r)
        {
            switch (Wire)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                case 0x63: case 0x23: case 0x22:
                    byte[] data;
                    if (Wire == 0x63 || Wire == 0x23 || Wire == 0x22)
                    {
                        int n = r.I32();
                        data = n < 0 ? null : r.Bytes(n);
                    }
                    else if (Max)
                    {
                        data = r.Plp();
                    }
                    else
                    {
                        int n = r.U16();
                        data = n == 0xFFFF ? null : r.Bytes(n);
                    }
                    if (data == null)
                    {
                        return DBNull.Value;
                    }
                    if (Kind == SqlKind.VarBinary)
                    {
                        return data;
                    }
                    bool ansi = Wire == 0xA7 || Wire == 0xAF || Wire == 0x23;
                    // Non-Unicode parameters are always decoded with code page 1252, and the
                    // collation bytes are skipped in ReadTypeInfo, whereas SQL Server uses the
                    // code page of the parameter's collation.
                    return (ansi ? Encoding.GetEncoding(1252) : Encoding.Unicode).GetString(data);
            }
            int len = r.U8();
            if (len == 0)
            {
                return DBNull.Value;
            }
            switch (Wire)
            {
                case 0x26: return len == 1 ? r.U8() : len == 2 ? (object)(short)r.U16() : len == 4 ? r.I32() : (object)r.I64();
                case 0x68: return r.U8() != 0;
                case 0x6D: return len == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : (object)BitConverter.Int64BitsToDouble(r.I64());
                case 0x6A: case 0x6C:
                    bool positive = r.U8() == 1;
                    var mag = new BigInteger(r.Bytes(len - 1), isUnsigned: true);
                    var bytes = mag.ToByteArray(isUnsigned: true).Concat(new byte[12]).ToArray();
                    var dec = new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), !positive, Scale);
                    return dec;
                case 0x6E:
                    return len == 4 ? r.I32() / 10000m : (((long)r.I32() << 32) | r.U32()) / 10000m;
                case 0x6F:
                    if (len == 4)
                    {
                        return Base1900.AddDays(r.U16()).AddMinutes(r.U16());
                    }
                    return Base1900.AddDays(r.I32()).AddTicks((long)Math.Round(r.U32() * (double)TimeSpan.TicksPerSecond / 300));
                case 0x2A:
                    long ticks = (long)r.UInt(len - 3) * (long)Math.Pow(10, 7 - Scale);
                    return new DateTime((long)r.UInt(3) * TimeSpan.TicksPerDay + ticks);
                default: return new Guid(r.Bytes(16));
            }
        }
    }
}
