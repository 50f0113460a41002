/*
 * Runs one request: it reads a length-prefixed JSON message from standard input, picks the action
 * from its fields, and calls Block to read or write a tag. Every reply goes through WriteToNative,
 * which wraps the value as the response property of a JSON object and writes it with a four-byte
 * length in front. A missing message, a missing or empty tag, or the word "read" in any letter
 * case leads to a read. Any other tag is written and then echoed back.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelveRia
{
    class Program
    {
        static void Main(string[] args)
        {
            JObject data = Read();
            string tag = data != null ? ProcessMessage(data) : null;
            string base_encoding = "BASE64";
            if (data != null)
            {
                var enc = ProcessEncoding(data);
                // Any encoding other than HEXIDECIMAL, an absent one included, falls back to
                // BASE64, so Main passes only these two values to Block.
                base_encoding = !string.IsNullOrEmpty(enc) && enc.ToUpper().Equals("HEXIDECIMAL") ? "HEXIDECIMAL" : "BASE64";
            } 

            if (!string.IsNullOrEmpty(tag))
            {
                if (!tag.ToLower().Equals("read"))
                {
                    Block.Write(tag, base_encoding);
                    // The tag is echoed after Write returns, whether or not the write succeeded.
                    // An error message from Write is then followed by this second framed reply.
                    WriteToNative(tag);
                }
                else
                {
                   Block.Read(base_encoding);
                }

            }
            else
            {
                Block.Read(base_encoding);
            }
        }


        public static string ProcessMessage(JObject data)
        {
            return data["tag"]?.Value<string>();
        }

        public static string ProcessEncoding(JObject data)
        {
            return data["base_encoding"]?.Value<string>();
        }

        public static JObject Read()
        {
            Stream stdin = Console.OpenStandardInput();

            int length = 0;
            byte[] bytes = new byte[1024];

            // The prefix is taken as a 32-bit integer in the machine's byte order.
            stdin.Read(bytes, 0, 4);   //read the first 4 bytes which indicate the message length
            length = BitConverter.ToInt32(bytes, 0);

            // A length of zero or less makes Main fall through to a read with the default BASE64
            // encoding.
            if (length <= 0)
            {
                return null;
            }

            StringBuilder message = new StringBuilder();
            // Chars are read in chunks of at most 1024. The loop stops once the declared length in
            // UTF-8 bytes has arrived, or at end of stream.
            char[] buffer = new char[Math.Min(length, bytes.Length)];
            // Counted by encoding the chars again; the encoder keeps a surrogate pair that is split
            // between two chunks whole.
            Encoder utf8 = Encoding.UTF8.GetEncoder();
            byte[] encoded = new byte[Encoding.UTF8.GetMaxByteCount(buffer.Length)];
            int received = 0;
            using (StreamReader reader = new StreamReader(stdin))
            {
                int read;
                //read the message according to the length we got before, growing only as data arrives
                while (received < length &&
                       (read = reader.Read(buffer, 0, Math.Min(buffer.Length, length - received))) > 0)
                {
                    message.Append(buffer, 0, read);
                    // Bytes are counted rather than chars because the prefix counts UTF-8 bytes,
                    // so a two-byte character such as 'é' adds 2 to received.
                    received += utf8.GetBytes(buffer, 0, read, encoded, 0, false);
                }
            }

            var ret = JsonConvert.DeserializeObject<JObject>(message.ToString());

            return ret;


        }

        public static void WriteToNative(JToken data)

        {
            // A plain string converts implicitly to a JToken, so a call such as
            // WriteToNative("There are no readers.") produces {"response": "There are no
            // readers."}.
            JObject response = new JObject { ["response"] = data };

            byte[] bytes = Encoding.UTF8.GetBytes(response.ToString());

            WriteToStandardOutput(bytes);
        }

        public static void WriteToStandardOutput(byte[] bytes)
        {
            using (Stream stdout = Console.OpenStandardOutput())
            {
                // The length goes out least significant byte first, then the payload, then a
                // flush. For example, a 300-byte payload is preceded by 2C 01 00 00.
                stdout.WriteByte((byte)((bytes.Length >> 0) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 8) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 16) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 24) & 0xFF));
                stdout.Write(bytes, 0, bytes.Length);
                stdout.Flush();
            }
        }

    }
}
