// Stand-in for UnityEngine.WWWForm: form fields encoded as Unity does (url-encoded, or multipart when binary data is added).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] data, string fileName, string mimeType)> m_Binary = new List<(string, byte[], string, string)>();
		readonly string m_Boundary = "----UnityFormBoundary" + System.Guid.NewGuid().ToString("N").Substring(0, 16);

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Binary.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "Content-Type", m_Binary.Count > 0 ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" },
				};
			}
		}

		public byte[] data
		{
			get
			{
				if (m_Binary.Count == 0)
				{
					var sb = new StringBuilder();
					foreach (var f in m_Fields)
					{
						if (sb.Length > 0) sb.Append('&');
						sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
					}
					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				var m = new MemoryStream();
				var w = new StreamWriter(m, new UTF8Encoding(false)) { NewLine = "\r\n" };
				foreach (var f in m_Fields)
				{
					w.WriteLine("--" + m_Boundary);
					w.WriteLine("Content-Type: text/plain; charset=\"utf-8\"");
					w.WriteLine("Content-disposition: form-data; name=\"" + f.Key + "\"");
					w.WriteLine();
					w.WriteLine(f.Value);
				}
				foreach (var b in m_Binary)
				{
					w.WriteLine("--" + m_Boundary);
					w.WriteLine("Content-disposition: form-data; name=\"" + b.name + "\"; filename=\"" + b.fileName + "\"");
					w.WriteLine("Content-Type: " + b.mimeType);
					w.WriteLine();
					w.Flush();
					m.Write(b.data, 0, b.data.Length);
					w.WriteLine();
				}
				w.WriteLine("--" + m_Boundary + "--");
				w.Flush();
				return m.ToArray();
			}
		}
	}
}
