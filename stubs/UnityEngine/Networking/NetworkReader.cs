// UNET stand-in: a reader that takes back, in order, what a NetworkWriter wrote.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Reads a byte buffer in the NetworkWriter's layout; reading past the end throws.</summary>
    public class NetworkReader
    {
        private readonly byte[] buffer;
        private readonly int length;
        private int position;

        public NetworkReader(byte[] buffer)
            : this(buffer, buffer.Length)
        {
        }

        internal NetworkReader(byte[] buffer, int length)
        {
            this.buffer = buffer;
            this.length = length;
        }

        public uint Position { get { return (uint)position; } }

        private ulong ReadLittleEndian(int count)
        {
            if (position + count > length)
            {
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + position + " of " + length);
            }
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                value |= (ulong)buffer[position++] << (8 * i);
            }
            return value;
        }

        public byte ReadByte() { return (byte)ReadLittleEndian(1); }
        public bool ReadBoolean() { return ReadLittleEndian(1) != 0; }
        public short ReadInt16() { return (short)ReadLittleEndian(2); }
        public ushort ReadUInt16() { return (ushort)ReadLittleEndian(2); }
        public int ReadInt32() { return (int)ReadLittleEndian(4); }
        public long ReadInt64() { return (long)ReadLittleEndian(8); }
        public float ReadSingle() { return new FloatBits { u = (uint)ReadLittleEndian(4) }.f; }

        public string ReadString()
        {
            return Encoding.UTF8.GetString(ReadBytes(ReadUInt16()));
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > length)
            {
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + position + " of " + length);
            }
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(buffer, position, bytes, 0, count);
            position += count;
            return bytes;
        }

        public byte[] ReadBytesAndSize()
        {
            // A size of zero gives an empty array in this stub, unlike Unity, which gives null.
            return ReadBytes(ReadUInt16());
        }

        public uint ReadPackedUInt32()
        {
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
            {
                throw new IndexOutOfRangeException("ReadPackedUInt32: value too large " + value);
            }
            return (uint)value;
        }

        public ulong ReadPackedUInt64()
        {
            byte lead = ReadByte();
            if (lead <= 240)
            {
                return lead;
            }
            if (lead <= 248)
            {
                return 240 + 256 * (ulong)(lead - 241) + ReadByte();
            }
            if (lead == 249)
            {
                return 2288 + 256 * (ulong)ReadByte() + ReadByte();
            }
            return ReadLittleEndian(lead - 247);
        }

        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        public NetworkHash128 ReadNetworkHash128() { return new NetworkHash128(ReadBytes(16)); }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }
    }
}
