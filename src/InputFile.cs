/*
 * Holds a file's name and full path as two independently settable strings.
 */
using System.Windows.Forms;

namespace LightZip
{
    public class InputFile
    {
        public string Name { get;set;}
        public string FullPath { get; set; }
    }
}
