/*
 * Computes the standard reflected CRC-32 of a whole file using a 256-entry lookup table. The
 * constructor fills the table before GetCRC32FromFile reads it. The file is then read in 4096-byte
 * chunks, and each byte is folded into a running register that starts at all ones.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace BrivoTra.Classes
{
    class CRC32
    {
        private Int64[] pTable = new Int64[256];
        private Int64 Poly = 0xedb88320;

        public CRC32()
        {
            Int64 temp;
            for (int i = 0; i < 256; i++)
            {
                temp = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = ((temp >> 1) ^ Poly);
                    }
                    else
                    {
                        temp = temp >> 1;
                    }
                }
                pTable[i] = temp;
            }
        }

        public UInt32 GetCRC32FromFile(string FileName)
        {
            Int64 len, crc;
            int buffer_size = 4096;
            byte[] buffer;
            FileStream file = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            len = file.Length;
            crc = 0xFFFFFFFF;
            while (len > 0)
            {
                if (len < buffer_size)
                {
                    buffer_size = Convert.ToInt32(len);
                }
                buffer = new byte[buffer_size];
                file.Read(buffer, 0, buffer_size);

                for (int i = 0; i < buffer_size; i++)
                {
                    // The masked divide by 0x100 is a right shift by 8. The register's low byte,
                    // XORed with the input byte, picks the table entry.
                    crc = (((crc & 0xFFFFFF00) / 0x100) & 0xFFFFFF) ^ pTable[buffer[i] ^ (crc & 0xFF)];
                }
                len -= buffer_size;
            }
            file.Close();
            crc = ~crc;
            // The ~ on the Int64 also sets its upper 32 bits, and the unchecked cast keeps only
            // the low 32.
            return unchecked((UInt32)crc);
        }
    }
}
