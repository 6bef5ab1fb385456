// Stand-in for Unity: WWWForm. Its data is application/x-www-form-urlencoded, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<string> fieldNames = new List<string>();
		private readonly List<byte[]> formData = new List<byte[]>();
		private readonly List<string> fileNames = new List<string>();
		private readonly List<string> types = new List<string>();
		private readonly byte[] boundary;
		private bool containsFiles;

		public WWWForm()
		{
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			boundary = new byte[40];
			for (int i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[System.Random.Shared.Next(chars.Length)];
		}

		public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
		public void AddField(string fieldName, string value, Encoding e)
		{
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			formData.Add(e.GetBytes(value ?? ""));
			types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			bool isPng = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
			fieldNames.Add(fieldName);
			fileNames.Add(fileName ?? fieldName + (isPng ? ".png" : ".dat"));
			formData.Add(contents);
			types.Add(mimeType ?? (isPng ? "image/png" : "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var result = new Dictionary<string, string>();
				result["Content-Type"] = containsFiles
					? "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(boundary) + "\""
					: "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get
			{
				using MemoryStream stream = new MemoryStream();
				if (containsFiles)
				{
					string b = Encoding.ASCII.GetString(boundary);
					for (int i = 0; i < formData.Count; i++)
					{
						StringBuilder part = new StringBuilder();
						part.Append("--").Append(b).Append("\r\n");
						part.Append("Content-Type: ").Append(types[i]).Append("\r\n");
						// Field names and file names are written here as raw UTF-8. Unity instead
						// writes a name that is not 7-bit clean as a quoted-printable encoded
						// word.
						part.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
						if (fileNames[i] != null) part.Append("; filename=\"").Append(fileNames[i]).Append('"');
						part.Append("\r\n\r\n");
						writeAscii(stream, part.ToString());
						stream.Write(formData[i], 0, formData[i].Length);
						writeAscii(stream, "\r\n");
					}
					writeAscii(stream, "--" + b + "--\r\n");
				}
				else
				{
					for (int i = 0; i < formData.Count; i++)
					{
						if (i > 0) stream.WriteByte((byte)'&');
						writeAscii(stream, WebUtility.UrlEncode(fieldNames[i]) + "=");
						byte[] encoded = WebUtility.UrlEncodeToBytes(formData[i], 0, formData[i].Length);
						stream.Write(encoded, 0, encoded.Length);
					}
				}
				return stream.ToArray();
			}
		}

		private static void writeAscii(Stream stream, string s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
