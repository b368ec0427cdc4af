// Stand-in for SQL Server: little-endian readers and writers for TDS messages.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>Reads TDS fields from one request message.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] _data;

        public TdsReader(byte[] data)
        {
            _data = data;
        }

        public int Pos { get; set; }

        public bool AtEnd => Pos >= _data.Length;

        public byte Peek() => _data[Pos];

        public byte U8() => _data[Pos++];

        public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public long I64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));

        public byte[] Bytes(int n) => Take(n).ToArray();

        public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

        public string BVarChar() => Unicode(U8());

        /// <summary>An unsigned little-endian integer of 1 to 8 bytes.</summary>
        public ulong UInt(int bytes)
        {
            ulong v = 0;
            for (int i = 0; i < bytes; i++)
            {
                v |= (ulong)U8() << (8 * i);
            }
            return v;
        }

        /// <summary>A partially length-prefixed (PLP) value, or null.</summary>
        public byte[] Plp()
        {
            // A length of all ones (-1) marks a null value; any other total length is read but not
            // used, and chunks are taken until a zero-length one ends the value.
            if (I64() == -1)
            {
                return null;
            }
            var ms = new MemoryStream();
            for (uint chunk = U32(); chunk != 0; chunk = U32())
            {
                ms.Write(Take((int)chunk));
            }
            return ms.ToArray();
        }

        private ReadOnlySpan<byte> Take(int n)
        {
            Pos += n;
            return _data.AsSpan(Pos - n, n);
        }
    }

    /// <summary>Builds a TDS token stream (little-endian, as on the x64 and arm64 machines it runs on).</summary>
    internal sealed class TdsWriter
    {
        private readonly MemoryStream _ms = new MemoryStream();

        public byte[] ToArray() => _ms.ToArray();

        public void U8(byte v) => _ms.WriteByte(v);

        public void U16(int v) => Bytes(BitConverter.GetBytes((ushort)v));

        public void I32(int v) => Bytes(BitConverter.GetBytes(v));

        public void U32(uint v) => Bytes(BitConverter.GetBytes(v));

        public void I64(long v) => Bytes(BitConverter.GetBytes(v));

        /// <summary>The low bytes of an unsigned value, little-endian.</summary>
        public void UInt(ulong v, int bytes) => _ms.Write(BitConverter.GetBytes(v), 0, bytes);

        public void Bytes(byte[] b) => _ms.Write(b, 0, b.Length);

        public void BVarChar(string s)
        {
            // The one-byte prefix counts UTF-16 characters, not bytes, as TdsReader.BVarChar reads
            // it back.
            U8((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            U16(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }
    }
}
