// A stand-in for the Torrorex reader SDK and its reader device, which can't be had here: only
// what VelveRia calls. TORROREX_READERS sets how many readers are connected (default 1), and the
// tag in the reader's field is the file TORROREX_TAG (default torrorex-tag.bin in the temp
// folder); no file means no tag. TORROREX_DELAY sets how many milliseconds the reader takes to
// answer a read (default 10); 0 answers at once, before ReadTag returns.
using System;
using System.IO;
using System.Threading;

namespace Torrorex
{
    public static class Utility
    {
        public static int[] GetConnectedReaders()
        {
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable("TORROREX_READERS"), out count))
                count = 1;
            int[] readers = new int[Math.Max(count, 0)];
            for (int i = 0; i < readers.Length; i++)
                readers[i] = i + 1;
            return readers;
        }
    }
}

namespace Torrorex.Reader
{
    public delegate void dlReaderResponse(EReader.Response EResponse);

    public class EReader
    {
        public enum CommandCode { Read }

        public class Response
        {
            public CommandCode ResponseCode;
            public object CommandSpecificResponse;
        }

        public class ReadTagResponse
        {
            public enum TagDecode { Success, NoTag }
            public TagDecode Decode;
            public byte[] TagData;
        }

        public event dlReaderResponse ReaderResponse;
        private bool open;

        private static string TagFile
        {
            get { return Environment.GetEnvironmentVariable("TORROREX_TAG") ?? Path.Combine(Path.GetTempPath(), "torrorex-tag.bin"); }
        }

        public void Open(int reader)
        {
            open = true;
        }

        public void Close()
        {
            lock (this)
                open = false;
        }

        // Answers as the device does, on another thread after TORROREX_DELAY ms, or at once.
        public void ReadTag()
        {
            string file = TagFile;
            int delay;
            if (!int.TryParse(Environment.GetEnvironmentVariable("TORROREX_DELAY"), out delay))
                delay = 10;
            Action answer = () =>
            {
                ReadTagResponse tag = new ReadTagResponse { Decode = ReadTagResponse.TagDecode.NoTag };
                if (File.Exists(file))
                {
                    tag.TagData = File.ReadAllBytes(file);
                    tag.Decode = ReadTagResponse.TagDecode.Success;
                }
                lock (this)
                    if (open && ReaderResponse != null)
                        ReaderResponse(new Response { ResponseCode = CommandCode.Read, CommandSpecificResponse = tag });
            };
            if (delay <= 0)
                answer();
            else
                new Thread(() => { Thread.Sleep(delay); answer(); }) { IsBackground = true }.Start();
        }

        // The arguments other than data are device settings that the stand-in has no use for.
        public void WriteTag(int setting1, int setting2, int setting3, byte[] data, bool setting4)
        {
            File.WriteAllBytes(TagFile, data);
        }
    }
}
