/*
 * Builds a 0x40010-byte image in memory, lays out the officer records with names encoded through
 * the reverse character table, and fills a two-part pointer table from the recorded addresses. The
 * image is saved to a new temp file whose path is returned, and the caller owns that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DoaEditor.Tests
{
    /// <summary>
    /// Writes a test ROM in the layout the editor reads: 196 officer records from 0x32800,
    /// five bytes before officer 161, a repeated table slot after officer 10, kept bytes after the
    /// officers, and both restriction lists. Officer 9 has sprite 0x20, which has no image.
    /// </summary>
    static class TestRom
    {
        public const int FreeBytes = 639;

        /// <summary>
        /// Officer 7's three-word name makes its last fixed byte 32 instead of 255.
        /// </summary>
        public static readonly string[] Names = Enumerable.Range(0, 196).Select(i =>
            i == 0 ? "Abcdefghijkl" : i == 5 ? "Zhang Fei" : i == 7 ? "Guan Yu Long" : i == 20 ? "Ma Chao" : "Ofc" + i).ToArray();

        public static string Write()
        {
            // Each line is a character, one separator, then hex; a name character absent from the
            // table throws KeyNotFoundException.
            var rev = File.ReadAllLines("revdoaetable.tbl").ToDictionary(l => l[0], l => Convert.ToByte(l.Substring(2), 16));
            var rom = new byte[0x40010];
            var addr = new List<int>();
            int cur = 0x32800;
            for (int i = 0; i < 196; i++)
            {
                addr.Add(cur);
                // addr[161] keeps the filler's start, so the table adds 5 to reach the real
                // record.
                if (i == 161)
                {
                    new byte[] { 1, 2, 3, 4, 5 }.CopyTo(rom, cur);
                    cur += 5;
                }
                // Twenty fixed bytes, then the name, then an 0xFF terminator.
                new byte[] { (byte)(10 + i % 200), (byte)(20 + i % 200), (byte)(i % 3), (byte)(i == 9 ? 0x20 : i % 2 * 5),
                    (byte)(i % 2 * 0x41), (byte)(i % 2), (byte)(i % 2), (byte)(1 - i % 2), (byte)(i % 0x20), (byte)(30 + i % 200),
                    (byte)i, (byte)(i + 1), (byte)(i + 2), 0x10, 0x11, 0x12, (byte)(1 + i % 9), 0xA0, 0xA1,
                    (byte)(Names[i].Split(' ').Length > 2 ? 32 : 255) }.CopyTo(rom, cur);
                cur += 20;
                foreach (char c in Names[i])
                    rom[cur++] = rev[c];
                rom[cur++] = 0xFF;
            }
            new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x11, 0x22 }.CopyTo(rom, cur);
            // Entries are addr[1..10], addr[10] again, addr[11..161], addr[161]+5, addr[162..195]
            // and cur: 198 in all.
            var table = new List<int> { addr[1] };
            table.AddRange(addr.GetRange(2, 9));
            table.Add(addr[10]);
            table.AddRange(addr.GetRange(11, 151));
            table.Add(addr[161] + 5);
            table.AddRange(addr.GetRange(162, 34));
            table.Add(cur);
            // Pads to 0xEE entries, adding 40 two-byte-spaced addresses past the kept bytes.
            for (int k = 0; table.Count < 0x32700 - 0x32612; k++)
                table.Add(cur + 0x30 + 2 * k);
            for (int k = 0; k < table.Count; k++)
            {
                // Example: 0x32821 stores low byte 0x11 and high byte 0xA8, since 0x32811 -
                // 0x30000 + 0x8000 = 0xA811.
                rom[0x32612 + k] = (byte)(table[k] - 0x10);
                rom[0x32712 + k] = (byte)((table[k] - 0x10 - 0x30000 + 0x8000) >> 8);
            }
            rom[0x3BC5C] = 6;    // Zhang Fei's slot
            rom[0x39580] = 22;   // Ma Chao's slot
            rom[0x39581] = 32;   // Ofc30's slot
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, rom);
            return path;
        }
    }
}
