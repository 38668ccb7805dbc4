// Stand-in for the Parse SDK's ParseFile: named bytes kept in the in-process store, with a URL once saved.
using System;

namespace Parse
{
    public class ParseFile
    {
        internal readonly byte[] Bytes;

        public ParseFile(string name, byte[] data, string mimeType = null)
        {
            Name = name;
            Bytes = data ?? new byte[0];
            MimeType = mimeType;
        }

        internal ParseFile(string name, Uri url, string mimeType)
        {
            Name = name;
            Url = url;
            MimeType = mimeType;
        }

        public string Name { get; internal set; }

        public string MimeType { get; private set; }

        public Uri Url { get; internal set; }
    }
}
