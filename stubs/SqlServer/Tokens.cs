// Part of the SQL Server stand-in (see SqlServer.cs): the tokens of a tabular result message.

using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>
    /// A column of a result as TDS describes it: INTN, BITN, FLTN, DECIMALN or NVARCHAR (0xFFFF: nvarchar(max)).
    /// </summary>
    internal class Column
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, NVarChar = 0xE7;

        public string Name;
        public byte Type = NVarChar;
        public int Size = 0xFFFF;
        public byte Precision;
        public byte Scale;

        /// <summary>
        /// The column of a declared SQL type such as "int", "decimal(9,2)" or "nvarchar(50)"; other types are text.
        /// </summary>
        public static Column Of(string name, string declared)
        {
            Match m = Regex.Match((declared ?? string.Empty).Trim().ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
            string first = m.Groups[2].Value, second = m.Groups[3].Value;
            var column = new Column { Name = name };
            int length;
            switch (m.Groups[1].Value)
            {
                case "tinyint": column.Set(IntN, 1); break;
                case "smallint": column.Set(IntN, 2); break;
                case "int": column.Set(IntN, 4); break;
                case "bigint":
                // integer gives an 8-byte column here, as SQLite stores it, while in SQL Server
                // integer is a synonym of int with 4 bytes.
                case "integer": column.Set(IntN, 8); break;
                case "bit": column.Set(BitN, 1); break;
                case "float":
                // real is sent as an 8-byte float here, while SQL Server's real is 4 bytes.
                case "real": column.Set(FltN, 8); break;
                case "decimal":
                case "numeric":
                    // A decimal column always has length 17 in this stub, whatever its precision;
                    // SQL Server sends 5, 9, 13 or 17 according to the precision.
                    column.Set(DecimalN, 17);
                    column.Precision = first.Length == 0 ? (byte)18 : byte.Parse(first, CultureInfo.InvariantCulture);
                    column.Scale = second.Length == 0 ? (byte)0 : byte.Parse(second, CultureInfo.InvariantCulture);
                    break;
                // Every other type, date and time types included, is sent as nvarchar text, where
                // SQL Server would send the column's own type.
                default:
                    if (int.TryParse(first, out length) && length <= 4000)
                    {
                        column.Size = length * 2;
                    }
                    break;
            }
            return column;
        }

        private void Set(byte type, int size)
        {
            Type = type;
            Size = size;
        }
    }

    /// <summary>
    /// Writes the tokens of one answer.
    /// </summary>
    internal class Tokens
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream _data = new MemoryStream();
        private readonly BinaryWriter _writer;

        public Tokens()
        {
            _writer = new BinaryWriter(_data, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            _writer.Flush();
            return _data.ToArray();
        }

        /// <summary>
        /// The pre-login answer: version 15.0, encryption not supported, instance ok, no MARS.
        /// </summary>
        public void PreLogin()
        {
            _writer.Write(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF });
            _writer.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        /// <summary>
        /// The database and collation ENVCHANGEs and LOGINACK (TDS 7.4).
        /// </summary>
        public void LoginAck(string database)
        {
            Token(0xE3, w =>
            {
                w.Write((byte)1);
                BVarChar(w, database);
                BVarChar(w, "master");
            });
            Token(0xE3, w =>
            {
                w.Write((byte)7);
                w.Write((byte)Collation.Length);
                w.Write(Collation);
                w.Write((byte)0);
            });
            Token(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, "Microsoft SQL Server");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
        }

        public void Error(int number, byte severity, string message)
        {
            // State is always 1, the server name is fixed and the line number is always 1, where
            // SQL Server reports its own instance name and the line of the batch that failed.
            Token(0xAA, w =>
            {
                w.Write(number);
                w.Write((byte)1);
                w.Write(severity);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(w, "SqlServer");
                BVarChar(w, string.Empty);
                w.Write(1);
            });
        }

        public void Done(byte token, ushort status, long count, ushort command = 0)
        {
            _writer.Write(token);
            _writer.Write(status);
            _writer.Write(command);
            _writer.Write(count);
        }

        /// <summary>
        /// COLMETADATA: every column nullable, updatability unknown.
        /// </summary>
        public void Columns(Column[] columns)
        {
            _writer.Write((byte)0x81);
            _writer.Write((ushort)columns.Length);
            foreach (Column column in columns)
            {
                _writer.Write(0u);
                _writer.Write((ushort)0x0009);
                _writer.Write(column.Type);
                if (column.Type == Column.NVarChar)
                {
                    _writer.Write((ushort)column.Size);
                    _writer.Write(Collation);
                }
                else
                {
                    _writer.Write((byte)column.Size);
                }
                if (column.Type == Column.DecimalN)
                {
                    _writer.Write(column.Precision);
                    _writer.Write(column.Scale);
                }
                BVarChar(_writer, column.Name);
            }
        }

        public void Row(Column[] columns, object[] values)
        {
            _writer.Write((byte)0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                Value(columns[i], values[i] is DBNull ? null : values[i]);
            }
        }

        private void Value(Column column, object value)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (column.Type == Column.NVarChar)
            {
                byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                if (column.Size == 0xFFFF)
                {
                    // nvarchar(max): the total length, then one chunk and the terminator.
                    _writer.Write(text == null ? ulong.MaxValue : (ulong)text.Length);
                    if (text != null && text.Length > 0)
                    {
                        _writer.Write(text.Length);
                    }
                }
                else
                {
                    _writer.Write((ushort)(text == null ? 0xFFFF : text.Length));
                }
                _writer.Write(text ?? new byte[0]);
                if (column.Size == 0xFFFF && text != null)
                {
                    _writer.Write(0);
                }
                return;
            }
            _writer.Write((byte)(value == null ? 0 : column.Size));
            if (value == null)
            {
                return;
            }
            switch (column.Type)
            {
                case Column.IntN:
                    _writer.Write(BitConverter.GetBytes(Convert.ToInt64(value, invariant)), 0, column.Size);
                    break;
                case Column.BitN:
                    string flag = value as string;
                    _writer.Write(flag == null ? Convert.ToInt64(value, invariant) != 0 : flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase));
                    break;
                case Column.FltN:
                    _writer.Write(Convert.ToDouble(value, invariant));
                    break;
                default:
                    decimal number = Math.Round(Convert.ToDecimal(value, invariant), column.Scale);
                    _writer.Write((byte)(number < 0 ? 0 : 1));
                    byte[] digits = BigInteger.Parse(Math.Abs(number).ToString("F" + column.Scale, invariant).Replace(".", string.Empty), invariant).ToByteArray();
                    Array.Resize(ref digits, 16);
                    _writer.Write(digits);
                    break;
            }
        }

        private void Token(byte token, Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data, Encoding.Unicode);
            body(writer);
            writer.Flush();
            _writer.Write(token);
            _writer.Write((ushort)data.Length);
            _writer.Write(data.ToArray());
        }

        private static void BVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
