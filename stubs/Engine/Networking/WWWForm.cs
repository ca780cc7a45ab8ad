// Stand-in for Unity's UnityEngine.WWWForm: builds a real form body, url-encoded for plain fields, multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string Name, byte[] Data, string FileName, string MimeType)> _fields = new List<(string, byte[], string, string)>();
        private readonly string _boundary;
        private bool _containsFiles;

        public WWWForm()
        {
            var rng = new System.Random();
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var sb = new StringBuilder(40);
            for (int i = 0; i < 40; i++) sb.Append(chars[rng.Next(chars.Length)]);
            _boundary = sb.ToString();
        }

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);

        public void AddField(string fieldName, string value, Encoding e)
            => _fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"" + e.WebName + "\""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            _containsFiles = true;
            _fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = _containsFiles
                        ? "multipart/form-data; boundary=\"" + _boundary + "\""
                        : "application/x-www-form-urlencoded",
                };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!_containsFiles)
                {
                    for (int i = 0; i < _fields.Count; i++)
                    {
                        if (i > 0) ms.WriteByte((byte)'&');
                        Write(ms, WebUtility.UrlEncode(_fields[i].Name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(_fields[i].Data)));
                    }
                    return ms.ToArray();
                }

                foreach (var f in _fields)
                {
                    Write(ms, "--" + _boundary + "\r\n");
                    Write(ms, "Content-Type: " + f.MimeType + "\r\n");
                    string disposition = "Content-disposition: form-data; name=\"" + f.Name + "\"";
                    if (f.FileName != null) disposition += "; filename=\"" + f.FileName + "\"";
                    Write(ms, disposition + "\r\n\r\n");
                    ms.Write(f.Data, 0, f.Data.Length);
                    Write(ms, "\r\n");
                }
                Write(ms, "--" + _boundary + "--\r\n");
                return ms.ToArray();
            }
        }

        private static void Write(Stream s, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
