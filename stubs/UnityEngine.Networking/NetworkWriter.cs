// Stand-in for UnityEngine.Networking (UNET): the wire format (NetworkWriter/NetworkReader), messages and ids.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Networking
{
    // Little-endian values, UNET's packed varints, strings as a ushort byte count and UTF-8.
    // A message is [ushort payload size][short msgType][payload].
    public class NetworkWriter
    {
        byte[] buffer = new byte[64];
        int position;

        internal int Length
        {
            get { return position; }
        }

        internal byte[] ToArray()
        {
            var result = new byte[position];
            Array.Copy(buffer, result, position);
            return result;
        }

        void Put(ulong value, int count)
        {
            if (position + count > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, position + count));
            }
            for (int i = 0; i < count; i++)
            {
                buffer[position++] = (byte)(value >> (8 * i));
            }
        }

        // A whole message: the header, what body writes, then the size filled in.
        internal static NetworkWriter Message(short msgType, Action<NetworkWriter> body)
        {
            var writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write(msgType);
            body(writer);
            writer.FinishMessage();
            return writer;
        }

        internal void FinishMessage()
        {
            int size = position - 4;
            if (size > ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter: message of " + size + " bytes is too long");
            }
            buffer[0] = (byte)size;
            buffer[1] = (byte)(size >> 8);
        }

        public void Write(byte value)
        {
            Put(value, 1);
        }

        public void Write(sbyte value)
        {
            Put((byte)value, 1);
        }

        public void Write(bool value)
        {
            Put(value ? 1UL : 0UL, 1);
        }

        public void Write(short value)
        {
            Put((ushort)value, 2);
        }

        public void Write(ushort value)
        {
            Put(value, 2);
        }

        public void Write(int value)
        {
            Put((uint)value, 4);
        }

        public void Write(uint value)
        {
            Put(value, 4);
        }

        public void Write(long value)
        {
            Put((ulong)value, 8);
        }

        public void Write(ulong value)
        {
            Put(value, 8);
        }

        public void Write(float value)
        {
            Put(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), 4);
        }

        public void Write(double value)
        {
            Put((ulong)BitConverter.DoubleToInt64Bits(value), 8);
        }

        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length >= 32768)
            {
                throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
            }
            Write((ushort)bytes.Length);
            Write(bytes, bytes.Length);
        }

        public void Write(byte[] buffer, int count)
        {
            Write(buffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Put(0, count);
            Array.Copy(buffer, offset, this.buffer, position - count, count);
        }

        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count <= 0)
            {
                Write((ushort)0);
                return;
            }
            if (count > ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter WriteBytesAndSize: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
            }
            Write((ushort)count);
            Write(buffer, 0, count);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        internal void Write(NetworkHash128 value)
        {
            Put(value.lo, 8);
            Put(value.hi, 8);
        }

        public void Write(MessageBase msg)
        {
            msg.Serialize(this);
        }

        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        // 0-240: one byte; 241-2287: two; 2288-67823: three; above: a marker 250-255 and 3 to 8 bytes.
        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240)
            {
                Put(value, 1);
            }
            else if (value <= 2287)
            {
                Put((value - 240) / 256 + 241, 1);
                Put((value - 240) % 256, 1);
            }
            else if (value <= 67823)
            {
                Put(249, 1);
                Put((value - 2288) / 256, 1);
                Put((value - 2288) % 256, 1);
            }
            else
            {
                int count = 3;
                while (count < 8 && (value >> (8 * count)) != 0)
                {
                    count++;
                }
                Put((ulong)(247 + count), 1);
                Put(value, count);
            }
        }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        readonly int end;
        internal int position;

        public NetworkReader(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        internal NetworkReader(byte[] buffer, int start, int end)
        {
            this.buffer = buffer;
            position = start;
            this.end = end;
        }

        ulong Get(int count)
        {
            if (position + count > end)
            {
                throw new IndexOutOfRangeException("NetworkReader: read past the end of the message");
            }
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                value |= (ulong)buffer[position++] << (8 * i);
            }
            return value;
        }

        public byte ReadByte()
        {
            return (byte)Get(1);
        }

        public bool ReadBoolean()
        {
            return Get(1) != 0;
        }

        public short ReadInt16()
        {
            return (short)Get(2);
        }

        public ushort ReadUInt16()
        {
            return (ushort)Get(2);
        }

        public int ReadInt32()
        {
            return (int)Get(4);
        }

        public uint ReadUInt32()
        {
            return (uint)Get(4);
        }

        public long ReadInt64()
        {
            return (long)Get(8);
        }

        public float ReadSingle()
        {
            return BitConverter.ToSingle(BitConverter.GetBytes((uint)Get(4)), 0);
        }

        public string ReadString()
        {
            int count = ReadUInt16();
            if (count >= 32768)
            {
                throw new IndexOutOfRangeException("ReadString() too long: " + count);
            }
            return Encoding.UTF8.GetString(ReadBytes(count));
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > end)
            {
                throw new IndexOutOfRangeException("NetworkReader: ReadBytes(" + count + ") past the end of the message");
            }
            var result = new byte[count];
            Array.Copy(buffer, position, result, 0, count);
            position += count;
            return result;
        }

        public byte[] ReadBytesAndSize()
        {
            return ReadBytes(ReadUInt16());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        internal NetworkHash128 ReadNetworkHash128()
        {
            return new NetworkHash128 { lo = Get(8), hi = Get(8) };
        }

        public uint ReadPackedUInt32()
        {
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
            {
                throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + value);
            }
            return (uint)value;
        }

        public ulong ReadPackedUInt64()
        {
            ulong a0 = Get(1);
            if (a0 < 241)
            {
                return a0;
            }
            ulong a1 = Get(1);
            if (a0 <= 248)
            {
                return 240 + 256 * (a0 - 241) + a1;
            }
            if (a0 == 249)
            {
                return 2288 + 256 * a1 + Get(1);
            }
            return a1 | (Get((int)a0 - 248) << 8);
        }
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }
    }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint value;

        public NetworkInstanceId(uint value)
        {
            this.value = value;
        }

        public uint Value
        {
            get { return value; }
        }

        public bool IsEmpty()
        {
            return value == 0;
        }

        public bool Equals(NetworkInstanceId other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkInstanceId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (int)value;
        }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.value != b.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    // A prefab's id, the same in every process: Unity takes it from the asset; here it comes from the prefab's name.
    [Serializable]
    public struct NetworkHash128
    {
        internal ulong lo;
        internal ulong hi;

        public bool IsValid()
        {
            return (lo | hi) != 0;
        }

        internal static NetworkHash128 FromName(string name)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(name));
                return new NetworkHash128 { lo = BitConverter.ToUInt64(bytes, 0), hi = BitConverter.ToUInt64(bytes, 8) };
            }
        }

        public override string ToString()
        {
            return hi.ToString("x16") + lo.ToString("x16");
        }
    }
}
