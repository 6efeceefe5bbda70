// Stand-in for 7-Zip's console program 7z.exe, which can't be had on Linux: it hands its arguments
// on to Debian's 7z (package p7zip-full). stdin, stdout and stderr are inherited, so 7z reads and
// writes them directly, and its exit code is returned as this program's own.
using System;
using System.Diagnostics;
using System.Linq;

static class Program {
 static int Main(string[] args) {
  var p=Process.Start(new ProcessStartInfo("7z",String.Join(" ",args.Select(a=>"\""+a+"\""))){UseShellExecute=false});
  p.WaitForExit(); return p.ExitCode;
 }
}
