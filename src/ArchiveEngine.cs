using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LightZip {
/// <summary>
/// Runs 7-Zip's console program for ZIP and 7Z and for every extraction; RAR creation is handed on
/// to RarEngine.
/// </summary>
public class ArchiveEngine {
 readonly string executable;
 public ArchiveEngine (string executable) { this.executable=executable; }
 public static string Quote (string value) { return "\"" + value + "\""; }
 public static bool Supported (string path) { return new[]{".zip",".7z",".rar",".tar",".gz",".tgz"}.Contains(Path.GetExtension(path).ToLowerInvariant()); }
 public Task Compress (string[] inputs, string destination, string format, int level, string password, CancellationToken token, Action<int> progress) {
  // Rar.exe keeps a path as it is given, so it runs in the first input's folder and every input
  // there is given by its own name; a drive root, having no parent folder, runs in itself.
  if(format=="rar") { string cwd=Path.GetDirectoryName(inputs[0])??inputs[0]; return RarEngine.Compress(RarEngine.Find(),inputs.Select(i=>Path.GetDirectoryName(i)==cwd?Path.GetFileName(i):i).ToArray(),destination,cwd,level,password,token,progress); }
  // 7-Zip stores each input under its own name, a folder with its tree.
  return Run("a",password,new[]{"-t"+format,"-mx="+level,"--",destination}.Concat(inputs),token,progress);
 }
 /// <summary>
 /// A .tar.gz or .tgz is unpacked in two steps: the tar inside it goes to a temporary folder, then
 /// the tar's files go to the destination.
 /// </summary>
 public async Task Extract (string archive, string destination, string password, CancellationToken token, Action<int> progress) {
  if(!Regex.IsMatch(archive,@"\.(tgz|tar\.gz)$",RegexOptions.IgnoreCase)) { await Run("x",password,new[]{"-o"+destination,"--",archive},token,progress); return; }
  string temporary=Path.Combine(Path.GetTempPath(),"LightZip-"+Guid.NewGuid().ToString("N"));
  try { await Run("x",password,new[]{"-o"+temporary,"--",archive},token,progress); foreach(string tar in Directory.GetFiles(temporary)) await Run("x","",new[]{"-o"+destination,"--",tar},token,progress); }
  finally { if(Directory.Exists(temporary))Directory.Delete(temporary,true); }
 }
 public Task Test (string archive, string password, CancellationToken token, Action<int> progress) { return Run("t",password,new[]{"--",archive},token,progress); }
 /// <summary>
 /// The technical listing gives the archive's own properties first, then a line of dashes, then
 /// a block of "Name = value" lines for each item, starting with its Path.
 /// </summary>
 public async Task<List<Entry>> List (string archive, string password, CancellationToken token) {
  string listing=await Run("l",password,new[]{"-slt","--",archive},token,null); var rows=new List<Entry>();
  foreach(string line in listing.Substring(listing.IndexOf("\n----------")+1).Split('\n').Select(l=>l.TrimEnd('\r'))) {
   if(line.StartsWith("Path = "))rows.Add(new Entry{Path=line.Substring(7)});
   else if(rows.Count>0&&line.StartsWith("Size = "))rows[rows.Count-1].Size=line.Substring(7);
   else if(rows.Count>0&&line.StartsWith("Attributes = "))rows[rows.Count-1].Attributes=line.Substring(13);
  }
  return rows;
 }
 /// <summary>
 /// Runs 7-Zip as RarEngine runs Rar.exe: stdin closed, so a password prompt fails at once; every
 /// "NN%" of its progress reported; cancellation kills it. Returns its standard output.
 /// </summary>
 async Task<string> Run (string command, string password, IEnumerable<string> args, CancellationToken token, Action<int> progress) {
  var all=new[]{command,"-bsp1","-sccUTF-8","-y"}.Concat(password.Length>0?new[]{"-p"+password}:new string[0]).Concat(args);
  var p=new Process{StartInfo=new ProcessStartInfo(executable,String.Join(" ",all.Select(Quote)))
     {UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true,RedirectStandardError=true,RedirectStandardInput=true,StandardOutputEncoding=Encoding.UTF8,StandardErrorEncoding=Encoding.UTF8}};
  using(p) {
   p.Start(); p.StandardInput.Close();
   using(token.Register(delegate{try{if(!p.HasExited)p.Kill();}catch{}})) {
    var err=p.StandardError.ReadToEndAsync(); var buffer=new char[2048]; var output=new StringBuilder(); int n;
    while((n=await p.StandardOutput.ReadAsync(buffer,0,buffer.Length))>0) { var chunk=new string(buffer,0,n); output.Append(chunk); if(progress!=null) foreach(Match m in Regex.Matches(chunk,@"(\d{1,3})%")) progress(Math.Min(100,int.Parse(m.Groups[1].Value))); }
    await Task.Run(delegate{p.WaitForExit();}); var error=await err; token.ThrowIfCancellationRequested();
    if(p.ExitCode!=0)throw new IOException(Localizer.Translate("7-Zip 未完成（")+p.ExitCode+Localizer.Translate("），请检查压缩包、密码与磁盘空间。\n")+error);
    return output.ToString();
   }
  }
 }
}
}
