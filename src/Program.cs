/*
 * Converts a save image between two layouts: a raw .sav image and a .sram file made of the image's
 * SHA-1, written as 40 lowercase hex ASCII characters, followed by the image itself. Main picks
 * the direction from the input path, sav2sram builds the hash header, and sram2sav drops the first
 * 40 bytes. Both write their output into the input's folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace kachikachi_sav2sram
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("kachikachi sav2sram v1.0 - by SampleDev");
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: kachikachi_sav2sram.exe <Input>");
                return;
            }
            if (!File.Exists(args[0]))
            {
                Console.WriteLine("Usage: kachikachi_sav2sram.exe <Input>");
                return;
            }
            // Both checks test the whole path with Contains, and ".sav" is tested first, so a path
            // containing both substrings goes to sav2sram.
            if (args[0].Contains(".sav"))
            {
                sav2sram(args[0]);
                return;
            }
            if (args[0].Contains(".sram"))
            {
                sram2sav(args[0]);
                return;
            }
            Console.WriteLine("Usage: kachikachi_sav2sram.exe <Input>");
        }

        internal static void sav2sram(string input_file)
        {
            using FileStream inputStream = new FileStream(input_file, FileMode.Open, FileAccess.Read);
            // The image size is fixed at 32768 bytes: a shorter input leaves trailing zeros, which
            // are hashed and written too, and bytes beyond this are not read.
            byte[] saveData = new byte[32768];
            inputStream.Read(saveData, 0, saveData.Length);
            using FileStream outputStream = File.Create(Path.Combine(Path.GetDirectoryName(input_file), "save.sram"));
            // The 20 hash bytes become 40 hex characters, which is the header length sram2sav
            // skips.
            string header = ByteArrayToString(GetSha1(saveData));
            byte[] headerBytes = Encoding.ASCII.GetBytes(header);
            outputStream.Write(headerBytes, 0, headerBytes.Length);
            outputStream.Write(saveData, 0, saveData.Length);
            outputStream.Close();
            inputStream.Close();
        }

        internal static void sram2sav(string input_file)
        {
            FileStream inputStream = new FileStream(input_file, FileMode.Open, FileAccess.Read);
            // The payload is everything after the 40-byte header; a file shorter than 40 bytes
            // gives a negative size, and the allocation throws.
            byte[] saveData = new byte[inputStream.Length - 40L];
            inputStream.Seek(40L, SeekOrigin.Begin);
            inputStream.Read(saveData, 0, saveData.Length);
            byte[] headerHash = new byte[20];
            inputStream.Read(headerHash, 0, 20);
            inputStream.Close();
            using FileStream outputStream = File.Create(Path.Combine(Path.GetDirectoryName(input_file), Path.GetFileNameWithoutExtension(input_file) +".sav"));
            outputStream.Write(saveData, 0, saveData.Length);
            outputStream.Close();
        }

        private static byte[] GetSha1(byte[] srmData)
        {
            return srmData.SHA1();
        }

        private static string ByteArrayToString(byte[] ba)
		{
			// Each byte becomes two lowercase, zero-padded hex characters, so 0x0A gives "0a".
			StringBuilder stringBuilder = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
			{
				stringBuilder.AppendFormat("{0:x2}", b);
			}
			return stringBuilder.ToString();
		}
    }
    static class ExtensionMethods
    {
        internal static byte[] SHA1(this byte[] data)
        {
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
