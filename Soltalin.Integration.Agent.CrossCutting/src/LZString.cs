/*
 * Implements lz-string's LZW compression. Compress writes variable-width codes bit by bit into
 * characters of 6 bits for Base64 or 15 bits for UTF-16, and Decompress reads them back. The
 * public methods only choose the bits per character and the character mapping, so both forms share
 * one encoder and one decoder.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    /// <summary>
    /// The lz-string compression, in the Base64 and UTF-16 forms the integration server reads.
    /// </summary>
    public static class LZString
    {
        private const string KeyStrBase64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

        public static string compressToBase64(string input)
        {
            if (input == null) return string.Empty;
            var res = Compress(input, 6, a => KeyStrBase64[a]);
            // Pads the result to a multiple of four characters: a 10-character result gets (4 - 2)
            // % 4 = 2 '=' characters.
            return res + new string('=', (4 - res.Length % 4) % 4);
        }

        public static string decompressFromBase64(string input)
        {
            if (input == null) return string.Empty;
            if (input.Length == 0) return null;
            // 32 is the mask for the highest of the six bits each character carries.
            return Decompress(input.Length, 32, index => KeyStrBase64.IndexOf(input[index]));
        }

        public static string compressToUTF16(string input)
        {
            if (input == null) return string.Empty;
            return Compress(input, 15, a => (char)(a + 32)) + " ";
        }

        public static string decompressFromUTF16(string input)
        {
            if (input == null) return string.Empty;
            if (input.Length == 0) return null;
            // 16384 masks the highest of fifteen bits, and subtracting 32 undoes the compressor's
            // offset.
            return Decompress(input.Length, 16384, index => input[index] - 32);
        }

        private static string Compress(string uncompressed, int bitsPerChar, Func<int, char> getCharFromInt)
        {
            // Codes start at 3. dictionaryToCreate holds the characters that have a code but have
            // not yet been written as a literal.
            var dictionary = new Dictionary<string, int>();
            var dictionaryToCreate = new HashSet<string>();
            string w = string.Empty;
            // numBits is the code width, and enlargeIn counts the codes left before it grows by
            // one bit, in step with the decoder.
            int enlargeIn = 2, dictSize = 3, numBits = 2, dataVal = 0, dataPosition = 0;
            var data = new StringBuilder();

            void WriteBits(int count, int value)
            {
                for (int i = 0; i < count; i++)
                {
                    dataVal = (dataVal << 1) | (value & 1);
                    if (dataPosition == bitsPerChar - 1)
                    {
                        dataPosition = 0;
                        data.Append(getCharFromInt(dataVal));
                        dataVal = 0;
                    }
                    else
                    {
                        dataPosition++;
                    }
                    value >>= 1;
                }
            }

            void DecreaseEnlargeIn()
            {
                if (--enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }
            }

            void WriteW()
            {
                // A character's first use goes out as code 0 followed by 8 bits, or code 1
                // followed by 16; later uses go out as its code.
                if (dictionaryToCreate.Contains(w))
                {
                    if (w[0] < 256)
                    {
                        WriteBits(numBits, 0);
                        WriteBits(8, w[0]);
                    }
                    else
                    {
                        WriteBits(numBits, 1);
                        WriteBits(16, w[0]);
                    }
                    // The extra decrease matches the decoder, which spends one dictionary entry on
                    // the literal itself before the entry for w plus the next character.
                    DecreaseEnlargeIn();
                    dictionaryToCreate.Remove(w);
                }
                else
                {
                    WriteBits(numBits, dictionary[w]);
                }
                DecreaseEnlargeIn();
            }

            // For "ab": a and b get codes 3 and 4, and ab gets 5 when b fails to extend w. The
            // output is literal a, literal b, then the end marker.
            foreach (char ch in uncompressed)
            {
                var c = ch.ToString();
                if (!dictionary.ContainsKey(c))
                {
                    dictionary[c] = dictSize++;
                    dictionaryToCreate.Add(c);
                }

                var wc = w + c;
                if (dictionary.ContainsKey(wc))
                {
                    w = wc;
                }
                else
                {
                    WriteW();
                    dictionary[wc] = dictSize++;
                    w = c;
                }
            }

            if (w.Length > 0)
            {
                WriteW();
            }

            // Marks the end of the stream, then flushes the last character.
            WriteBits(numBits, 2);
            // Pads the last character with zero bits; if the marker ended exactly on a boundary, a
            // whole zero character is still appended.
            while (true)
            {
                dataVal <<= 1;
                if (dataPosition == bitsPerChar - 1)
                {
                    data.Append(getCharFromInt(dataVal));
                    break;
                }
                dataPosition++;
            }
            return data.ToString();
        }

        private static string Decompress(int length, int resetValue, Func<int, int> getNextValue)
        {
            // The three placeholder entries keep list indexes equal to codes, because 0, 1 and 2
            // are reserved.
            var dictionary = new List<string> { "0", "1", "2" };
            // Three bits and four codes to go match the encoder's state after the first literal,
            // which is read before the loop.
            int enlargeIn = 4, numBits = 3;
            int dataVal = getNextValue(0), dataPosition = resetValue, dataIndex = 1;
            var result = new StringBuilder();

            int ReadBits(int count)
            {
                int bits = 0;
                for (int power = 0; power < count; power++)
                {
                    int resb = dataVal & dataPosition;
                    dataPosition >>= 1;
                    if (dataPosition == 0)
                    {
                        dataPosition = resetValue;
                        dataVal = dataIndex < length ? getNextValue(dataIndex) : 0;
                        dataIndex++;
                    }
                    bits |= (resb > 0 ? 1 : 0) << power;
                }
                return bits;
            }

            string c;
            switch (ReadBits(2))
            {
                case 0: c = ((char)ReadBits(8)).ToString(); break;
                case 1: c = ((char)ReadBits(16)).ToString(); break;
                // A first code of 2 or 3 means an empty or unreadable stream.
                default: return string.Empty;
            }
            dictionary.Add(c);
            string w = c;
            result.Append(c);

            while (true)
            {
                // Reading past the input without meeting the end marker gives an empty string.
                if (dataIndex > length) return string.Empty;

                int code = ReadBits(numBits);
                switch (code)
                {
                    case 0:
                    case 1:
                        dictionary.Add(((char)ReadBits(code == 0 ? 8 : 16)).ToString());
                        code = dictionary.Count - 1;
                        enlargeIn--;
                        break;
                    case 2:
                        return result.ToString();
                }
                if (enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }

                string entry;
                // A code equal to the count is the entry being defined right now: w plus its own
                // first letter, so "a" gives "aa". Any larger code gives null.
                if (code < dictionary.Count)
                    entry = dictionary[code];
                else if (code == dictionary.Count)
                    entry = w + w[0];
                else
                    return null;

                result.Append(entry);
                dictionary.Add(w + entry[0]);
                enlargeIn--;
                w = entry;
                if (enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }
            }
        }
    }
}
