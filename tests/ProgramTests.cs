/*
 * These tests run the converter through its entry point on files in a fresh temporary directory,
 * then check the files it writes and what it prints. A .sav input produces save.sram: 40 lowercase
 * hex characters of a SHA-1 hash, followed by the data zero-padded to 32768 bytes. A .sram input
 * produces a .sav holding the bytes after the 40-byte header. No argument, a missing file or
 * another extension prints usage and writes nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace kachikachi_sav2sram.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory, and Dispose deletes it recursively.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Starts the program as a user does: through its entry point, with arguments.
        private static string Run(params string[] args)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main's string[] is passed as the single element of the invoke argument array.
                Assembly.Load("kachikachi_sav2sram").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally, so a throwing run doesn't leave the console captured for
                // later tests.
                Console.SetOut(original);
            }
            return output.ToString();
        }

        [Fact]
        public void SavBecomesSramWithSha1HeaderAndZeroPadding()
        {
            // The cast wraps values, giving 0..255 repeated until 1000 bytes.
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            string input = Path.Combine(dir, "game.sav");
            File.WriteAllBytes(input, data);

            Run(input);

            byte[] sram = File.ReadAllBytes(Path.Combine(dir, "save.sram"));
            // Here the payload is the 1000 data bytes, then 31768 zero bytes.
            byte[] payload = new byte[32768];
            data.CopyTo(payload, 0);
            string hash = Convert.ToHexString(SHA1.HashData(payload)).ToLowerInvariant();
            Assert.Equal(40 + 32768, sram.Length);
            Assert.Equal(hash, Encoding.ASCII.GetString(sram, 0, 40));
            Assert.Equal(payload, sram.Skip(40).ToArray());
        }

        [Fact]
        public void SramBecomesSavWithBytesAfterHeader()
        {
            byte[] data = Enumerable.Range(0, 500).Select(i => (byte)(i * 7)).ToArray();
            string input = Path.Combine(dir, "game.sram");
            // The header is 40 'a' characters, not a real hash, yet conversion is expected to
            // succeed.
            File.WriteAllBytes(input, Encoding.ASCII.GetBytes(new string('a', 40)).Concat(data).ToArray());

            Run(input);

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "game.sav")));
        }

        [Fact]
        public void UsageWithoutArgumentMissingFileOrOtherName()
        {
            string other = Path.Combine(dir, "game.bin");
            File.WriteAllBytes(other, new byte[10]);
            string usage = "Usage: kachikachi_sav2sram.exe <Input>";

            Assert.Contains(usage, Run());
            Assert.Contains(usage, Run(Path.Combine(dir, "missing.sav")));
            Assert.Contains(usage, Run(other));
            // Only the prepared file remains, so none of the three runs created output.
            Assert.Equal(new[] { other }, Directory.GetFiles(dir));
        }
    }
}
