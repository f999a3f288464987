/*
 * Decodes and encodes compressed RTF. Both directions share one model: a 4096-byte ring dictionary
 * seeded with Prefix, a write position that starts right after it, and a CRC over the bytes after
 * the 16-byte header. decode walks each control byte and its up to 8 tokens, copying literals and
 * references into both the output and the dictionary. encode greedily picks the longest match the
 * decoder will reproduce, using MatchByte to see the bytes the match itself writes. It ends with a
 * reference to the write position, which decode treats as the end.
 */
using System;
using System.IO;
using System.Text;

namespace injector.eswrapper.LZFU
{
    /// <summary>
    /// Compressed RTF (PidTagRtfCompressed) as its public specification describes it: a 16-byte header (compressed
    /// size, raw size, "LZFu" or "MELA", CRC-32) and runs of 8 tokens behind a control byte, each a literal byte or a
    /// 12-bit offset / 4-bit length reference into a 4096-byte dictionary that starts with the standard RTF prefix.
    /// </summary>
    public static class LZFu
    {
        private const uint Compressed = 0x75465A4C;     // "LZFu"
        private const uint Uncompressed = 0x414C454D;   // "MELA"
        private const int DictionarySize = 4096;
        /// <summary>
        /// Longest possible reference: the 4-bit length field holds length minus 2, so field values
        /// 0..15 give lengths 2..17.
        /// </summary>
        private const int MaxMatch = 17;

        /// <summary>
        /// Seeds every dictionary from offset 0; encoder and decoder must start with identical
        /// bytes, or references resolve to different data.
        /// </summary>
        private static readonly byte[] Prefix = Encoding.ASCII.GetBytes(
            "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx");

        private static readonly uint[] CrcTable = BuildCrcTable();

        /// <summary>
        /// Table-driven CRC-32 with the reflected polynomial 0xEDB88320: entry i is i shifted right
        /// eight times, XORing in the polynomial whenever the bit shifted out is 1.
        /// </summary>
        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        private static uint Crc(byte[] data, int start, int count)
        {
            // Starts from 0 and applies no final inversion; decode and encode both use this same
            // convention, so their CRCs agree.
            uint crc = 0;
            for (int i = start; i < start + count; i++)
            {
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        /// <summary>
        /// A fresh dictionary for each call: Prefix at the start and zeros after it.
        /// </summary>
        private static byte[] NewDictionary()
        {
            var dictionary = new byte[DictionarySize];
            Array.Copy(Prefix, dictionary, Prefix.Length);
            return dictionary;
        }

        /// <summary>
        /// The RTF of a compressed (or stored) stream.
        /// </summary>
        public static byte[] decode(byte[] data)
        {
            if (data == null || data.Length < 16)
                throw new ArgumentException("Compressed RTF: header too short");
            int compSize = BitConverter.ToInt32(data, 0);
            int rawSize = BitConverter.ToInt32(data, 4);
            uint compType = BitConverter.ToUInt32(data, 8);
            // The compressed size counts everything after its own 4-byte field, so the stream ends
            // at compSize + 4; Math.Min keeps a truncated buffer from being read past its end.
            int end = Math.Min(data.Length, compSize + 4);
            if (compType == Uncompressed)
            {
                // Stored data: copies the bytes after the header, at most rawSize and at most what
                // the buffer holds.
                var raw = new byte[Math.Min(rawSize, end - 16)];
                Array.Copy(data, 16, raw, 0, raw.Length);
                return raw;
            }
            if (compType != Compressed)
                throw new ArgumentException("Compressed RTF: unknown type");
            // The CRC covers only bytes 16 up to end, not the header.
            if (BitConverter.ToUInt32(data, 12) != Crc(data, 16, end - 16))
                throw new ArgumentException("Compressed RTF: CRC mismatch");

            byte[] dictionary = NewDictionary();
            // The prefix fills the first Prefix.Length dictionary bytes, so new bytes go right
            // after it; encode starts at the same position.
            int write = Prefix.Length;
            var output = new MemoryStream(rawSize);
            int pos = 16;
            while (pos < end)
            {
                int control = data[pos++];
                // Bit 0 of the control byte describes the first token; a clear bit is a 1-byte
                // literal and a set bit is a 2-byte reference. The pos < end test lets the last
                // run hold fewer than 8 tokens.
                for (int bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        output.WriteByte(data[pos]);
                        dictionary[write] = data[pos++];
                        write = (write + 1) % DictionarySize;
                        continue;
                    }
                    // Only half a reference is left before the end, so the bytes decoded so far
                    // are returned.
                    if (pos + 1 >= end)
                        return output.ToArray();
                    // Big-endian: the high 12 bits are the dictionary offset and the low 4 bits
                    // the length minus 2. Example: bytes 0x0A 0xB3 give token 0x0AB3, offset 0x0AB
                    // and length 3 + 2 = 5.
                    int token = (data[pos] << 8) | data[pos + 1];
                    pos += 2;
                    int offset = token >> 4;
                    int length = (token & 0xF) + 2;
                    // A reference to the current write position is the end marker that encode
                    // writes.
                    if (offset == write)
                        return output.ToArray();
                    // Copies one byte at a time and stores each byte before the next is read, so a
                    // reference that overlaps the write position repeats bytes it has just
                    // produced; the modulo wraps both indexes around the ring.
                    for (int i = 0; i < length; i++)
                    {
                        byte b = dictionary[(offset + i) % DictionarySize];
                        output.WriteByte(b);
                        dictionary[write] = b;
                        write = (write + 1) % DictionarySize;
                    }
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// The compressed stream of the RTF: each step takes the longest dictionary match of 2 to 17 bytes, or a
        /// literal, and the stream ends with a reference to the dictionary's write position.
        /// </summary>
        public static byte[] encode(byte[] rtf)
        {
            byte[] dictionary = NewDictionary();
            int write = Prefix.Length;
            // Counts the dictionary positions that hold real data, prefix or input; the match
            // search looks only below it, and it stops growing at 4096 once the ring wraps.
            int filled = Prefix.Length;
            var output = new MemoryStream();
            // control collects the flag bits of the current run and bit is the next token's index
            // in it; run holds the run's token bytes until the control byte has been written ahead
            // of them.
            var run = new MemoryStream();
            int control = 0;
            int bit = 0;
            int pos = 0;
            bool ended = false;
            while (!ended)
            {
                if (pos >= rtf.Length)
                {
                    // The end: a reference to the write position itself.
                    control |= 1 << bit;
                    // Encodes offset = write with length field 0: high byte write >> 4, low byte
                    // (write & 0xF) << 4.
                    run.WriteByte((byte)(write >> 4));
                    run.WriteByte((byte)((write & 0xF) << 4));
                    ended = true;
                }
                else
                {
                    int bestOffset = 0;
                    int bestLength = 0;
                    // A match can't run past the end of the input or beyond 17 bytes; once one
                    // reaches limit, the search stops.
                    int limit = Math.Min(MaxMatch, rtf.Length - pos);
                    for (int offset = 0; offset < filled && bestLength < limit; offset++)
                    {
                        // Offset equal to write is skipped, because decode reads it as the end
                        // marker.
                        if (offset == write)
                            continue;
                        int length = 0;
                        // Compares against the dictionary as it will be during the copy, so
                        // matches that overlap the write position count.
                        while (length < limit && MatchByte(dictionary, offset, length, write, rtf, pos) == rtf[pos + length])
                            length++;
                        if (length > bestLength)
                        {
                            bestLength = length;
                            bestOffset = offset;
                        }
                    }
                    // A length under 2 can't be encoded as a reference, because the field stores
                    // length minus 2, so one literal byte is written instead.
                    if (bestLength >= 2)
                    {
                        control |= 1 << bit;
                        // Example: offset 0x0AB and length 5 give token 0x0AB3, written high byte
                        // first as 0x0A, 0xB3.
                        int token = (bestOffset << 4) | (bestLength - 2);
                        run.WriteByte((byte)(token >> 8));
                        run.WriteByte((byte)token);
                    }
                    else
                    {
                        bestLength = 1;
                        run.WriteByte(rtf[pos]);
                    }
                    // Mirrors decode: the consumed input bytes go into the dictionary at the write
                    // position, whether a literal or a reference was written.
                    for (int i = 0; i < bestLength; i++)
                    {
                        dictionary[write] = rtf[pos++];
                        write = (write + 1) % DictionarySize;
                        filled = Math.Min(DictionarySize, filled + 1);
                    }
                }
                // Flushes the run after 8 tokens, or with fewer when the end marker was its last
                // token.
                if (++bit == 8 || ended)
                {
                    output.WriteByte((byte)control);
                    run.WriteTo(output);
                    run.SetLength(0);
                    control = 0;
                    bit = 0;
                }
            }

            byte[] body = output.ToArray();
            var result = new byte[16 + body.Length];
            // compSize counts the 12 header bytes after this field plus the body, which matches
            // decode's end at compSize + 4.
            BitConverter.GetBytes(body.Length + 12).CopyTo(result, 0);
            BitConverter.GetBytes(rtf.Length).CopyTo(result, 4);
            BitConverter.GetBytes(Compressed).CopyTo(result, 8);
            BitConverter.GetBytes(Crc(body, 0, body.Length)).CopyTo(result, 12);
            body.CopyTo(result, 16);
            return result;
        }

        /// <summary>
        /// The dictionary byte at offset + i as it will be while the match is copied: positions the match itself
        /// writes (from the write position on) hold the input bytes.
        /// </summary>
        private static byte MatchByte(byte[] dictionary, int offset, int i, int write, byte[] rtf, int pos)
        {
            int at = (offset + i) % DictionarySize;
            // Distance of at from the write position: if it is below i, the match has already
            // overwritten that byte with input byte pos + written. Example: offset = write - 1 and
            // i = 1 give at = write and written = 0, so the byte is rtf[pos]; a single byte just
            // before the write position can therefore match a run of repeated input bytes.
            int written = (at - write + DictionarySize) % DictionarySize;
            return written < i ? rtf[pos + written] : dictionary[at];
        }
    }
}
