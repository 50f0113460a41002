/*
 * Reads or writes the data of a tag through a single connected reader and reports each outcome as
 * text through Program.WriteToNative. Read and Write both store the chosen encoding in a shared
 * static field. The response handler later uses that field to turn the returned bytes into
 * hexadecimal or base64 text. A read waits on a reset event until the handler signals or five
 * seconds pass. A write pads or cuts the input to a fixed length, converts it to 12 bytes and
 * passes them to WriteTag, and the helper methods do the padding, hex checking and hex conversion.
 */
using Torrorex;
using Torrorex.Reader;
using System;
using System.Collections.Generic;
using System.Text;

namespace VelveRia
{
    public class Block
    {
        /// <summary>
        /// Last decoded tag text. It is static, so it lasts for the whole process, and a failed
        /// read reports whatever an earlier read left here.
        /// </summary>
        private static string tagValue = ""; 
        /// <summary>
        /// Shared with the response handler. Only the value HEXIDECIMAL, in any letter case,
        /// selects hex, and anything else means base64.
        /// </summary>
        private static string encoding = "BASE64";
        /// <summary>
        /// The handler signals this on every response, failures included, so Read stops waiting as
        /// soon as the reader answers at all.
        /// </summary>
        private static readonly System.Threading.ManualResetEvent answered = new System.Threading.ManualResetEvent(false);

        public static void Read()
        {
            Read(encoding);
        }


        public static void Read(string encoding)
        {
            Block.encoding = encoding;
            // Exactly one reader must be connected. With zero or several, only a message is sent
            // and nothing is opened.
            int[] readers = Utility.GetConnectedReaders();
            if (readers.Length<=0)
            {
                Program.WriteToNative("There are no readers.");
            }
            else if (readers.Length > 1)
            {
                Program.WriteToNative("There is more than one reader. Please disconnect one.");
            }
            else
            {
                EReader mReader = new EReader();
                mReader.Open(readers[0]);
                // The handler is attached before ReadTag is issued, and the result is sent once the
                // reader has answered, or after 5 s without an answer. If no response has set
                // tagValue by then, the previous value (empty on first use) is sent.
                mReader.ReaderResponse += new dlReaderResponse(mReader_ReaderResponse);
                answered.Reset();
                mReader.ReadTag();
                answered.WaitOne(5000);
                mReader.Close();
                Program.WriteToNative(tagValue);
            }
            // Blocks until a character arrives on standard input or the stream ends, whichever of
            // the three branches ran.
            Console.Read();
        }

        private static void mReader_ReaderResponse(EReader.Response EResponse)
        {

            // Each failing branch below reports the same text but leaves tagValue untouched.
            if (EResponse.ResponseCode == EReader.CommandCode.Read)
            {
                // Return Read Tag value
                if (EResponse.CommandSpecificResponse != null)
                {
                    EReader.ReadTagResponse TagResponse = (EReader.ReadTagResponse)EResponse.CommandSpecificResponse;
                    if (TagResponse.Decode == EReader.ReadTagResponse.TagDecode.Success)
                    {
                        string value = "";
                        if (encoding.ToUpper().Equals("HEXIDECIMAL"))
                        {
                            value = ByteArrayToString(TagResponse.TagData);
                        }
                        else
                        {
                            value = Convert.ToBase64String(TagResponse.TagData);
                        }
                        tagValue = value;
                    }
                    else
                        Program.WriteToNative("Could not find a tag.");
                }
                else
                    Program.WriteToNative("Could not find a tag.");
            }
            else
                Program.WriteToNative("Could not find a tag.");
            answered.Set();
        }

        public static void Write(string tag)
        {
            Write(tag, encoding);
        }


        public static void Write(string tag, string encoding)
        {
            // This overwrites the shared field, so a later parameterless Read or Write uses this
            // encoding.
            Block.encoding = encoding;

            int[] readers = Utility.GetConnectedReaders();
            if (readers.Length <= 0)
            {
                Program.WriteToNative("There are no readers.");
            }
            else if (readers.Length > 1)
            {
                Program.WriteToNative("There is more than one reader. Please disconnect one.");
            }
            else
            {
                EReader mReader = new EReader();
                byte[] data;
                if (Block.encoding.ToUpper().Equals("HEXIDECIMAL"))
                {
                    // The reader is opened only after the text passes the hex check, so invalid
                    // input never opens the device.
                    if (IsHex(tag))
                    {
                        mReader.Open(readers[0]);
                        // Twenty-four hex digits give 12 bytes, so "1a" becomes 22 zeros followed
                        // by "1A". Upper-casing is needed because GetHexVal maps letters correctly
                        // only in the range A-F.
                        tag = zeroFillString(tag, 24).ToUpper();
                        try
                        {
                            data = StringToByteArrayFastest(tag);
                            mReader.WriteTag(10, 10, 10, data, true);
                        }
                        catch (Exception ex)
                        {
                            Program.WriteToNative(ex.GetBaseException().ToString());
                        }
                        finally
                        {
                            mReader.Close();
                        }
                    }
                    else
                    {
                        Program.WriteToNative("Tag value must be valid HEX. Input valid HEX or change base encoding type.");
                    }

                }
                else
                {
                    mReader.Open(readers[0]);
                    // Sixteen base64 characters decode to 12 bytes, the same size as the hex path.
                    // As there, a failure is reported as text and the reader is still closed.
                    tag = zeroFillString(tag, 16);
                    try
                    {
                        data = Convert.FromBase64String(tag);
                        mReader.WriteTag(10, 10, 10, data, true);
                    }
                    catch (Exception ex)
                    {
                        Program.WriteToNative(ex.GetBaseException().ToString());
                    }
                    finally
                    {
                        mReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Left-pads with '0' up to stringlength, or keeps only the first stringlength characters
        /// when the input is as long or longer. For example, ("ABC", 6) gives "000ABC" and
        /// ("ABCDEFG", 4) gives "ABCD". A null tag throws at the Length check.
        /// </summary>
        public static string zeroFillString(string tag, int stringlength)
        {

            if (tag.Length < stringlength)
            {
                int extraNeeded = stringlength - tag.Length;

                for (int i = extraNeeded; i > 0; i--)
                {
                    tag = "0" + tag;
                }
            }
            else
            {
                tag = tag.Substring(0, stringlength);
            }

            return tag;
        }

        /// <summary>
        /// Returns false at the first character outside 0-9, a-f and A-F. An empty sequence yields
        /// true, which Write then pads to all zeros.
        /// </summary>
        public static bool IsHex(IEnumerable<char> chars)
        {
            bool isHex;
            foreach (var c in chars)
            {
                isHex = ((c >= '0' && c <= '9') ||
                         (c >= 'a' && c <= 'f') ||
                         (c >= 'A' && c <= 'F'));

                if (!isHex)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes two lowercase digits per byte and then upper-cases the result, so {0x0A, 0xFF}
        /// gives "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString().ToUpper();
        }

        /// <summary>
        /// Each pair of digits becomes one byte, high digit first, so "1A" gives 1*16 + 10 = 26. An
        /// odd length throws before any conversion.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Subtracts 48 for codes below 58, which are the digits, and 55 otherwise, so '9' (57)
        /// gives 9 and 'A' (65) gives 10.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            //For uppercase A-F letters:
            return val - (val < 58 ? 48 : 55);
        }
    }
}
