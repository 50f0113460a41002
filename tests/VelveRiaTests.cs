using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class VelveRiaTests : IDisposable
    {
        // The stand-in reader's tag; no file means no tag in the field.
        private readonly string tagFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tag");

        public void Dispose()
        {
            File.Delete(tagFile);
        }

        // Runs the host as the browser does: one framed message in, every framed answer out. The
        // browser may keep the input open while the host works; a read waits for its end.
        private List<string> Run(string message, string readers = "1", string delay = "10", bool keepInputOpen = false)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelveRia.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["TORROREX_TAG"] = tagFile;
            start.EnvironmentVariables["TORROREX_READERS"] = readers;
            start.EnvironmentVariables["TORROREX_DELAY"] = delay;
            using (Process host = Process.Start(start))
            {
                byte[] body = Encoding.UTF8.GetBytes(message);
                Stream stdin = host.StandardInput.BaseStream;
                stdin.Write(BitConverter.GetBytes(body.Length), 0, 4);
                stdin.Write(body, 0, body.Length);
                if (!keepInputOpen)
                    stdin.Close();
                bool ended = host.WaitForExit(20000);
                if (!ended)
                    host.Kill();
                Assert.True(ended, "the host did not end");
                MemoryStream output = new MemoryStream();
                host.StandardOutput.BaseStream.CopyTo(output);
                byte[] bytes = output.ToArray();
                List<string> answers = new List<string>();
                for (int at = 0; at < bytes.Length; at += 4 + BitConverter.ToInt32(bytes, at))
                    answers.Add(JObject.Parse(Encoding.UTF8.GetString(bytes, at + 4, BitConverter.ToInt32(bytes, at)))["response"].Value<string>());
                return answers;
            }
        }

        [Fact]
        public void WritesAndReadsBackInHexadecimal()
        {
            Assert.Equal(new[] { "ABC" }, Run("{\"tag\":\"ABC\",\"base_encoding\":\"HEXIDECIMAL\"}"));
            Assert.Equal(12, File.ReadAllBytes(tagFile).Length);
            Assert.Equal(new[] { "000000000000000000000ABC" }, Run("{\"tag\":\"read\",\"base_encoding\":\"hexidecimal\"}"));
            // A reader that answers at once, or later than 100 ms, is heard too.
            Assert.Equal(new[] { "000000000000000000000ABC" }, Run("{\"tag\":\"read\",\"base_encoding\":\"HEXIDECIMAL\"}", delay: "0"));
            Assert.Equal(new[] { "000000000000000000000ABC" }, Run("{\"tag\":\"read\",\"base_encoding\":\"HEXIDECIMAL\"}", delay: "300"));
        }

        [Fact]
        public void WritesAndReadsBackInBase64()
        {
            Assert.Equal(new[] { "QUJD" }, Run("{\"tag\":\"QUJD\",\"base_encoding\":\"BASE64\"}"));
            // No encoding means BASE64.
            Assert.Equal(new[] { "000000000000QUJD" }, Run("{\"tag\":\"read\"}"));
        }

        [Fact]
        public void AnswersEachErrorPath()
        {
            Assert.Equal(new[] { "There are no readers." }, Run("{\"tag\":\"read\"}", "0"));
            Assert.Equal(new[] { "There is more than one reader. Please disconnect one.", "AB" }, Run("{\"tag\":\"AB\"}", "2"));
            Assert.Equal(new[] { "Tag value must be valid HEX. Input valid HEX or change base encoding type.", "XYZ" },
                Run("{\"tag\":\"XYZ\",\"base_encoding\":\"HEXIDECIMAL\"}"));
            // The length is in bytes, and "é" takes two of them.
            Assert.Equal(new[] { "Tag value must be valid HEX. Input valid HEX or change base encoding type.", "\u00e9" },
                Run("{\"tag\":\"\u00e9\",\"base_encoding\":\"HEXIDECIMAL\"}", keepInputOpen: true));
            List<string> answers = Run("{\"tag\":\"!!\"}");
            Assert.StartsWith("System.FormatException", answers[0]);
            Assert.Equal("!!", answers[1]);
            Assert.False(File.Exists(tagFile));
            // No tag in the message means a read, and the reader has no tag in its field.
            Assert.Equal(new[] { "Could not find a tag.", "" }, Run("{}"));
        }
    }
}
