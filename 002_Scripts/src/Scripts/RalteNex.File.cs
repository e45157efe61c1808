/*
 * Reads a file as text or bytes, or writes bytes to a created or truncated file, opening one
 * stream per call and closing it through using.
 */
using System.IO;

namespace RalteNex
{
	public static class PPFile
	{
		public static string ReadAllText(string fileName)
		{
			using (var sr = File.OpenText(fileName))
			{
				return sr.ReadToEnd();
			}
		}

		public static byte[] ReadAllBytes(string fileName)
		{
			using (var f = File.OpenRead(fileName))
			{
				var length = (int)new FileInfo(fileName).Length;
				var data = new byte[length];
				f.Read(data, 0, length);
				return data;
			}
		}

		public static void WriteAllBytes(string fileName, byte[] data)
		{
			using (var f = File.Create(fileName))
			{
				f.Write(data, 0, data.Length);
			}
		}
	}
}
