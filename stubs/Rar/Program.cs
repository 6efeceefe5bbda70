// Stand-in for WinRAR's console program Rar.exe, which can't be had here and whose format no served
// package writes. It takes the arguments RarEngine passes (a -r -ma5 -mN -mtN -y [-pPASSWORD] --
// destination inputs...) and writes the destination with Debian's 7z (package p7zip-full) in the
// 7Z format under the .rar name, the password kept. 7z's output, with its "NN%" progress, is
// inherited, and a failure gives a non-zero exit code.
using System;
using System.Diagnostics;
using System.Linq;

static class Program {
 static int Main(string[] args) {
  int end=Array.IndexOf(args,"--"); if(args.Length==0||args[0]!="a"||end<0||args.Length<end+3){ Console.Error.WriteLine("usage: Rar a [switches] -- archive files..."); return 7; }
  var forward=new[]{"a","-t7z","-bsp1","-y"}.Concat(args.Take(end).Where(a=>a.StartsWith("-p"))).Concat(args.Skip(end));
  var p=Process.Start(new ProcessStartInfo("7z",String.Join(" ",forward.Select(a=>"\""+a+"\""))){UseShellExecute=false});
  p.WaitForExit(); return p.ExitCode;
 }
}
