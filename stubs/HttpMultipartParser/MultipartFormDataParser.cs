/*
 * Replaces the HttpMultipartParser package: parses a multipart/form-data body (the boundary is
 * its first line) into text parameters and files, in the members ControlPanel.cs uses.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace HttpMultipartParser
{
    public class ParameterPart
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class FilePart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public Stream Data { get; set; }
    }

    public class MultipartFormDataParser
    {
        private static readonly Regex DispositionParam = new Regex("(?:^|;)\\s*([\\w*]+)=(?:\"([^\"]*)\"|([^;]*))");

        public List<ParameterPart> Parameters { get; } = new List<ParameterPart>();
        public List<FilePart> Files { get; } = new List<FilePart>();

        public static MultipartFormDataParser Parse(Stream stream, Encoding encoding)
        {
            MultipartFormDataParser parser = new MultipartFormDataParser();
            // The whole body is copied into memory before parsing, while HttpMultipartParser reads
            // the stream through a buffer.
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] data = ms.ToArray();

            // The body may start with a byte order mark
            int pos = StartsWith(data, 0, encoding.GetPreamble()) ? encoding.GetPreamble().Length : 0;
            pos += StartsWith(data, pos, new byte[] { 0xEF, 0xBB, 0xBF }) ? 3 : 0;
            int lineEnd = IndexOf(data, new byte[] { (byte)'\n' }, pos);
            if (lineEnd < 0)
                return parser;
            bool crlf = lineEnd > pos && data[lineEnd - 1] == '\r';
            byte[] newline = crlf ? new byte[] { 13, 10 } : new byte[] { 10 };
            byte[] boundary = Sub(data, pos, lineEnd - pos - newline.Length + 1);
            byte[] delimiter = Concat(newline, boundary);
            byte[] headerEnd = Concat(newline, newline);
            int partStart = lineEnd + 1;

            while (true)
            {
                int partEnd = IndexOf(data, delimiter, partStart);
                if (partEnd < 0)
                    break;
                int split = StartsWith(data, partStart, newline) ? partStart : IndexOf(data, headerEnd, partStart);
                if (split >= 0 && split < partEnd)
                {
                    string headers = encoding.GetString(data, partStart, split - partStart);
                    int bodyStart = split + (split == partStart ? newline.Length : headerEnd.Length);
                    parser.AddPart(headers, Sub(data, bodyStart, partEnd - bodyStart), encoding);
                }
                int after = partEnd + delimiter.Length;
                if (after + 1 < data.Length && data[after] == '-' && data[after + 1] == '-')
                    break;
                partStart = IndexOf(data, new byte[] { (byte)'\n' }, after) + 1;
                if (partStart == 0)
                    break;
            }
            return parser;
        }

        private void AddPart(string headers, byte[] body, Encoding encoding)
        {
            string name = null, fileName = null, contentType = "text/plain";
            foreach (string line in headers.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string key = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                if (key == "content-type")
                {
                    contentType = value;
                }
                else if (key == "content-disposition")
                {
                    foreach (Match m in DispositionParam.Matches(value))
                    {
                        string param = m.Groups[1].Value.ToLowerInvariant();
                        string text = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim();
                        if (param == "name")
                            name = text;
                        else if (param == "filename")
                            fileName = text;
                    }
                }
            }

            if (fileName != null)
                Files.Add(new FilePart { Name = name, FileName = fileName, ContentType = contentType, Data = new MemoryStream(body) });
            else
                Parameters.Add(new ParameterPart { Name = name, Data = encoding.GetString(body) });
        }

        private static bool StartsWith(byte[] data, int at, byte[] prefix)
        {
            if (prefix.Length == 0 || at + prefix.Length > data.Length)
                return false;
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[at + i] != prefix[i])
                    return false;
            }
            return true;
        }

        private static int IndexOf(byte[] data, byte[] find, int from)
        {
            for (int i = from; i <= data.Length - find.Length; i++)
            {
                if (StartsWith(data, i, find))
                    return i;
            }
            return -1;
        }

        private static byte[] Sub(byte[] data, int at, int length)
        {
            byte[] res = new byte[length];
            System.Array.Copy(data, at, res, 0, length);
            return res;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] res = new byte[a.Length + b.Length];
            a.CopyTo(res, 0);
            b.CopyTo(res, a.Length);
            return res;
        }
    }
}
