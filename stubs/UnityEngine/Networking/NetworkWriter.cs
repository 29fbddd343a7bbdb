// UNET stand-in: a writer that really lays out the bytes in the order they are written.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Same bits read as float or uint (little-endian on every target Mono runs on).</summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct FloatBits
    {
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public uint u;
    }

    /// <summary>
    /// Writes values into a growing buffer: integers little-endian, strings and byte arrays behind a ushort length,
    /// packed integers in 1-9 bytes, objects by their net id. A message is [ushort size][short msgType][body].
    /// </summary>
    public class NetworkWriter
    {
        private byte[] buffer;
        private int position;

        public NetworkWriter()
        {
            buffer = new byte[64];
        }

        /// <summary>Bytes written so far.</summary>
        public short Position { get { return (short)position; } }

        public byte[] ToArray()
        {
            byte[] copy = new byte[position];
            Buffer.BlockCopy(buffer, 0, copy, 0, position);
            return copy;
        }

        /// <summary>The buffer itself, longer than what was written.</summary>
        public byte[] AsArray() { return buffer; }

        public void SeekZero() { position = 0; }

        /// <summary>Starts a message: a size placeholder, then the message type.</summary>
        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((short)0);
            Write(msgType);
        }

        /// <summary>Fills the size placeholder with the body's length.</summary>
        public void FinishMessage()
        {
            ushort size = (ushort)(position - 4);
            buffer[0] = (byte)size;
            buffer[1] = (byte)(size >> 8);
        }

        private void Grow(int count)
        {
            if (position + count <= buffer.Length)
            {
                return;
            }
            byte[] bigger = new byte[Math.Max(buffer.Length * 2, position + count)];
            Buffer.BlockCopy(buffer, 0, bigger, 0, position);
            buffer = bigger;
        }

        private void WriteLittleEndian(ulong value, int count)
        {
            Grow(count);
            for (int i = 0; i < count; i++)
            {
                buffer[position++] = (byte)(value >> (8 * i));
            }
        }

        public void Write(byte value) { WriteLittleEndian(value, 1); }
        public void Write(bool value) { WriteLittleEndian(value ? 1UL : 0UL, 1); }
        public void Write(short value) { WriteLittleEndian((ushort)value, 2); }
        public void Write(ushort value) { WriteLittleEndian(value, 2); }
        public void Write(int value) { WriteLittleEndian((uint)value, 4); }
        public void Write(long value) { WriteLittleEndian((ulong)value, 8); }
        public void Write(float value) { WriteLittleEndian(new FloatBits { f = value }.u, 4); }

        /// <summary>UTF-8 bytes behind their ushort count; null is written as "".</summary>
        public void Write(string value)
        {
            byte[] bytes = value == null ? new byte[0] : Encoding.UTF8.GetBytes(value);
            if (bytes.Length > ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter.Write(string) too long: " + bytes.Length);
            }
            Write((ushort)bytes.Length);
            Write(bytes, bytes.Length);
        }

        /// <summary>Raw bytes, no length.</summary>
        public void Write(byte[] buffer, int count)
        {
            Write(buffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Grow(count);
            Buffer.BlockCopy(buffer, offset, this.buffer, position, count);
            position += count;
        }

        /// <summary>The first count bytes behind a ushort count (ReadBytesAndSize reads them back).</summary>
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count == 0)
            {
                Write((ushort)0);
                return;
            }
            Write((ushort)count);
            Write(buffer, count);
        }

        /// <summary>The whole array behind a ushort count.</summary>
        public void WriteBytesFull(byte[] buffer)
        {
            WriteBytesAndSize(buffer, buffer == null ? 0 : buffer.Length);
        }

        /// <summary>Small values in one byte, up to 5 bytes for the largest.</summary>
        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        /// <summary>0-240 in one byte; 241-248 and 249 lead two- and three-byte forms; 250-255 lead 3 to 8 raw bytes.</summary>
        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240)
            {
                Write((byte)value);
            }
            else if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
            }
            else
            {
                int count = 3;
                while (count < 8 && value >> (8 * count) != 0)
                {
                    count++;
                }
                Write((byte)(247 + count));
                WriteLittleEndian(value, count);
            }
        }

        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }

        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        public void Write(NetworkHash128 value)
        {
            byte[] bytes = value.ToBytes();
            Write(bytes, bytes.Length);
        }
    }
}
