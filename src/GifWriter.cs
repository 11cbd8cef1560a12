using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// Writes frames as one looping animated GIF89a. WPF's GifBitmapEncoder writes neither frame
    /// delays nor a loop count, so each frame is encoded on its own and its image block is copied
    /// into the file behind a Graphic Control Extension that carries the delay, with the NETSCAPE2.0
    /// loop extension after the logical screen descriptor. Each frame's colour table travels with
    /// it as a local table, since every frame is quantised to its own palette.
    /// </summary>
    internal static class GifWriter
    {
        private const byte ExtensionIntroducer = 0x21;
        private const byte GraphicControlLabel = 0xF9;
        private const byte ApplicationLabel = 0xFF;
        private const byte ImageSeparator = 0x2C;
        private const byte Trailer = 0x3B;
        private const byte ColorTableFlag = 0x80;
        private const byte ColorTableSizeMask = 0x07;
        // Disposal method 1 (leave the frame in place) in bits 2–4, no transparency.
        private const byte DoNotDispose = 0x04;

        // Logical screen descriptor (7 bytes) follows the 6-byte "GIF89a" header.
        private const int HeaderLength = 6;
        private const int ScreenDescriptorLength = 7;
        private const int ImageDescriptorLength = 10;

        public static void Save(string filePath, List<BitmapSource> frames, int delayCentiseconds)
        {
            using (var output = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(output))
            {
                for (int index = 0; index < frames.Count; index++)
                {
                    byte[] encoded = EncodeFrame(frames[index]);
                    int position = HeaderLength;
                    if (index == 0)
                    {
                        WriteHeader(writer, encoded);
                    }

                    byte screenFlags = encoded[position + 4];
                    position += ScreenDescriptorLength;
                    byte[] globalTable = ReadColorTable(encoded, ref position, screenFlags);

                    WriteGraphicControl(writer, delayCentiseconds);
                    CopyImage(writer, encoded, position, screenFlags, globalTable);
                }

                writer.Write(Trailer);
            }
        }

        private static byte[] EncodeFrame(BitmapSource frame)
        {
            var encoder = new GifBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(frame));
            using (var buffer = new MemoryStream())
            {
                encoder.Save(buffer);
                return buffer.ToArray();
            }
        }

        // "GIF89a", the first frame's screen size with no global colour table, then the loop
        // extension with a loop count of 0 (forever).
        private static void WriteHeader(BinaryWriter writer, byte[] encoded)
        {
            writer.Write(Encoding.ASCII.GetBytes("GIF89a"));
            writer.Write(encoded, HeaderLength, 4);
            writer.Write(new byte[] { 0, 0, 0 });

            writer.Write(ExtensionIntroducer);
            writer.Write(ApplicationLabel);
            writer.Write((byte)11);
            writer.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
            writer.Write(new byte[] { 3, 1, 0, 0, 0 });
        }

        private static void WriteGraphicControl(BinaryWriter writer, int delayCentiseconds)
        {
            writer.Write(ExtensionIntroducer);
            writer.Write(GraphicControlLabel);
            writer.Write((byte)4);
            writer.Write(DoNotDispose);
            writer.Write((ushort)delayCentiseconds);
            writer.Write((byte)0);
            writer.Write((byte)0);
        }

        // Skips the encoder's own extensions and copies its first image: the descriptor, a colour
        // table (the frame's global one made local when it has none of its own), and the LZW data.
        private static void CopyImage(BinaryWriter writer, byte[] encoded, int position, byte screenFlags, byte[] globalTable)
        {
            while (encoded[position] == ExtensionIntroducer)
            {
                position += 2;
                SkipSubBlocks(encoded, ref position);
            }

            if (encoded[position] != ImageSeparator)
            {
                throw new InvalidDataException("The GIF encoder wrote no image block.");
            }

            byte imageFlags = encoded[position + ImageDescriptorLength - 1];
            int tableStart = position + ImageDescriptorLength;
            int tableEnd = tableStart;
            byte[] localTable = ReadColorTable(encoded, ref tableEnd, imageFlags);
            if (localTable.Length == 0 && globalTable.Length > 0)
            {
                localTable = globalTable;
                imageFlags = (byte)(imageFlags | ColorTableFlag | (screenFlags & ColorTableSizeMask));
            }

            writer.Write(encoded, position, ImageDescriptorLength - 1);
            writer.Write(imageFlags);
            writer.Write(localTable);

            // The LZW minimum code size, then the data sub-blocks up to their zero terminator.
            int dataStart = tableEnd;
            int dataEnd = dataStart + 1;
            SkipSubBlocks(encoded, ref dataEnd);
            writer.Write(encoded, dataStart, dataEnd - dataStart);
        }

        // A table is present when bit 7 is set; bits 0–2 give its size as 2^(n+1) RGB entries.
        private static byte[] ReadColorTable(byte[] encoded, ref int position, byte flags)
        {
            if ((flags & ColorTableFlag) == 0)
            {
                return new byte[0];
            }

            int length = 3 * (1 << ((flags & ColorTableSizeMask) + 1));
            byte[] table = new byte[length];
            Array.Copy(encoded, position, table, 0, length);
            position += length;
            return table;
        }

        // Moves past a chain of length-prefixed sub-blocks and its zero-length terminator.
        private static void SkipSubBlocks(byte[] encoded, ref int position)
        {
            while (encoded[position] != 0)
            {
                position += encoded[position] + 1;
            }

            position++;
        }
    }
}
