/*
 * Plain data holder for one archive entry, with its path, size and attributes all kept as strings.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;

namespace LightZip
{
    public class Entry
    {
        public string Path { get; set; }
        public string Size { get; set; }
        public string Attributes { get; set; }
    }
}
