/*
 * Extension methods that write an Int2 as two consecutive values, x then y, and read them back at
 * 32-bit, 16-bit or 8-bit width chosen by Int2WriteMode. Tile ids are always stored as a 16-bit
 * pair through Short mode. Nothing in the stream records the width, so a reader must use the same
 * mode the writer used.
 */
using System;
using System.IO;

namespace Lorrevia.Utils
{
    public static class BinaryHelper
    {
        public enum Int2WriteMode
        {
            Int,
            Short,
            Byte
        }

        public static FarmTileId ReadTileId(this BinaryReader reader)
        {
            return new FarmTileId(reader.ReadInt2(Int2WriteMode.Short));
        }

        /// <summary>
        /// An Int2 takes 8 bytes in Int mode, 4 in Short and 2 in Byte; Byte mode reads back values
        /// from 0 to 255 only.
        /// </summary>
        public static Int2 ReadInt2(this BinaryReader reader, Int2WriteMode writeMode = Int2WriteMode.Int)
        {
            switch (writeMode)
            {
                case Int2WriteMode.Short:
                    {
                        short x = reader.ReadInt16();
                        short y = reader.ReadInt16();
                        return new Int2(x, y);
                    }
                case Int2WriteMode.Byte:
                    {
                        byte x = reader.ReadByte();
                        byte y = reader.ReadByte();
                        return new Int2(x, y);
                    }
                case Int2WriteMode.Int:
                default:
                    {
                        int x = reader.ReadInt32();
                        int y = reader.ReadInt32();
                        return new Int2(x, y);
                    }
            }
        }

        public static void WriteTileId(this BinaryWriter writer, FarmTileId value)
        {
            writer.WriteInt2(value.WorldTile, Int2WriteMode.Short);
        }

        /// <summary>
        /// The casts keep only the low bits: in Short mode 40000 is written as -25536, and in Byte
        /// mode -1 is written as 255, so such values read back differently.
        /// </summary>
        public static void WriteInt2(this BinaryWriter writer, Int2 value, Int2WriteMode writeMode = Int2WriteMode.Int)
        {
            switch (writeMode)
            {
                case Int2WriteMode.Short:
                    writer.Write((short)value.x);
                    writer.Write((short)value.y);
                    break;
                case Int2WriteMode.Byte:
                    writer.Write((byte)value.x);
                    writer.Write((byte)value.y);
                    break;
                case Int2WriteMode.Int:
                default:
                    writer.Write(value.x);
                    writer.Write(value.y);
                    break;
            }
        }
    }
}
