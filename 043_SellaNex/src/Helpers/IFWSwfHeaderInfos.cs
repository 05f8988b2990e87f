namespace SellaNex.Helpers
{
    using System;
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// Reads only the fixed SWF header and the frame RECT, so the file is never fully loaded or
    /// decompressed.
    /// </summary>
    public class IFWSwfHeaderInfos
    {
        private byte frameNbits; // 5 first bits of frameSize
        private byte[] signature = new byte[8];
        private int[] coordinates = new int[4];
        // coordinates array
        // [0] -> Xmin
        // [1] -> Xmax
        // [2] -> Ymin
        // [3] -> Ymax

        public IFWSwfHeaderInfos(String path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Stream stream = fileStream;
                // The 8 bytes read are the signature, version and length that CheckValidity,
                // Compressed, Version and FileLength all use.
                fileStream.Read(this.signature, 0, 8);
                if (!this.CheckValidity())
                {
                    throw new InvalidDataException("The given file is not a valid SWF file");
                }

                if (this.Compressed)
                {
                    // first 3 bytes : Header (CWS) 
                    // next byte : Version
                    // next 4 bytes : Uncompressed file length
                    // next bytes : compressed data, starting with the frame size
                    // The first 8 bytes stay uncompressed and have already been read.
                    // The 2 bytes of the zlib header must be skipped before the deflate data.

                    int skipXBytes = 2;
                    // A compressed body is a zlib stream. DeflateStream cannot parse the 2-byte
                    // zlib header, so it is skipped first.
                    fileStream.Seek(skipXBytes, SeekOrigin.Current);
                    stream = new DeflateStream(fileStream, CompressionMode.Decompress);
                }
                // the first 5 bits corresponds to how much 
                // bits are used for each of the following coordinate
                byte coordinateValue = (byte)stream.ReadByte();
                // The top 5 bits of the first RECT byte give Nbits. The low 3 bits are already the
                // start of Xmin.
                frameNbits = (byte)(coordinateValue >> 3);

                // From the specs :  5 bits: an unsigned integer coordinate values will occupy for each value in the RECT
                // RECT structure is right-aligned. Any extra bits at the end of the RECT record are used to pad to the end of the byte.

                // which actually gives :
                // (frameNbits*4 - 3) -> is the number of bit of the 4 coordinates (without the 3 first ones, as they are from 
                // the same byte of frameNbits

                // (float)(...) / 8) -> we need to convert the bits occupation into bytes occupation
                // Math.Ceiling(...) -> the ceiling value is the smallest integer greater or equal than the current value, so it corresponds to round up

                int xcoordinatesOffset = (int)Math.Ceiling((frameNbits * 4 - 3) / (float)8);

                // Nbits is at most 31, so the four values take at most (31*4-3)/8 rounded up,
                // which is 16 bytes. Example: Nbits 15 gives 57 bits, so 8 bytes are read.
                byte[] data = new byte[16];
                stream.Read(data, 0, xcoordinatesOffset);

                for (int i = 0; i < 4; i++)
                {
                    int val = 0;
                    // the following for loop is used in order to get the next in bit the current value
                    for (int j = 0; j < frameNbits; j++)
                    {
                        int bitOffset = i * frameNbits + j;

                        // the first 3 bits are in the same byte as the frameNbits value
                        if (bitOffset < 3)
                        {
                            // These are the bits of Xmin that share the first byte with Nbits.
                            val ^= (coordinateValue & (0x3 - bitOffset)) << (frameNbits - bitOffset);
                            continue;
                        }

                        // if the bitOffset is bigger than 8, then the maximum bit have been bypassed and the value
                        // will continue off on the next byte (bitOffset - 8 actually)
                        int byteToUse = (bitOffset - 3) / 8;
                        // gives the of the current bit in its real byte it's being used (modulo)
                        int mask = 1 << 7 - (bitOffset - 3 - byteToUse * 8); //bCurrentOffset % 8 == bitOffset - 3 - byteToUse * 8 
                        // add the current bit to the value
                        int bit = (data[byteToUse] & mask) >> (7 - (bitOffset - 3 - byteToUse * 8));
                        // Bits are packed most significant first, so bit j lands at position
                        // Nbits-1-j.
                        val ^= bit << (frameNbits - j - 1);
                    }

                    // RECT values are in twips (20 per pixel), so integer division truncates.
                    // Example: 8000 becomes 400 pixels.
                    coordinates[i] = val / 20;
                    // the number of given are in 1/20th of pixel, hence
                    // we actually have the following relation for each coordinate :
                    // xmin / xmax / ymin / ymax = pixel * 20 -> 1 pixel * 20 = 20 (xmax), 0.25 pixel * 20  = 5 (xmax), 0.5 pixel * 20 = 10 (xmax) ...
                }

                // Disposing a DeflateStream also closes the FileStream beneath it, which the using
                // block then disposes again.
                stream.Dispose();
            }
        }

        /// <summary>
        /// Accepts both "FWS" (uncompressed) and "CWS" (zlib). Any other first byte, including
        /// other compression schemes, is rejected.
        /// </summary>
        public bool CheckValidity()
        {
            // F Uncompressed, C compressed
            if (signature[0] != 0x43 && signature[0] != 0x46)
            {
                return false;
            }

            if (signature[1] != 0x57)
            {
                return false;
            }

            if (signature[2] != 0x53)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// return the height of the content, describe in pixels
        /// </summary>
        public int Height
        {
            // This is Ymax, not Ymax minus Ymin, so it equals the height only when Ymin is 0.
            get
            {
                // we get the last coordinate reflect the Ymax
                return coordinates[3];
            }
        }

        /// <summary>
        /// return the width of the content, describe in pixels
        /// </summary>
        public int Width
        {
            // This is Xmax, not Xmax minus Xmin, so it equals the width only when Xmin is 0.
            get
            {
                // we get the second coordinate reflect the Xmax 
                return coordinates[1];
            }
        }

        public bool Compressed
        {
            get { return signature[0] == 0x43; }
        }

        public byte Version
        {
            get
            {
                return signature[3];
            }
        }

        public int FileLength
        {
            get
            {
                // Little-endian length of the whole file. For a compressed file this is the
                // uncompressed size.
                return BitConverter.ToInt32(signature, 4);
            }
        }
    }
}
