/*
 * Holds the app's helpers for locating and running a command-line Rar.exe, unpacking embedded
 * runtime files into a per-version local folder, translating UI text and XAML, and fetching the
 * latest version number. RarEngine.SetPath stores a user-chosen Rar.exe path in a text file that
 * Find checks before its other lookups, and Compress runs whatever executable it is given.
 * RuntimeFiles and the per-version folder and mutex names depend on Localizer.Version, and nearly
 * every user-facing error message passes through Localizer.Translate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LightZip {
public static class RarEngine {
 /// <summary>
 /// Per-user config file read by Find and written by SetPath.
 /// </summary>
 static string Config { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "The49","LightZip","rar-path.txt"); } }
 /// <summary>
 /// Accepts only an existing file whose name is rar.exe in any letter case.
 /// </summary>
 public static void SetPath(string path) { if(!File.Exists(path)||!string.Equals(Path.GetFileName(path),"rar.exe",StringComparison.OrdinalIgnoreCase)) throw new IOException(Localizer.Translate("请选择 WinRAR 自带的 Rar.exe。")); Directory.CreateDirectory(Path.GetDirectoryName(Config)); File.WriteAllText(Config,path,System.Text.Encoding.UTF8); }
 /// <summary>
 /// Lookup order is the saved path, then the WinRAR folder under each Program Files directory, then
 /// the App Paths registry entry under the current user and then the local machine; null when none
 /// exists.
 /// </summary>
 public static string Find () { if(File.Exists(Config)){ string c=File.ReadAllText(Config,System.Text.Encoding.UTF8).Trim(); if(File.Exists(c))return c; }
  foreach(var b in new[]{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}){ var p=Path.Combine(b,"WinRAR","Rar.exe"); if(File.Exists(p))return p; }
  // The registry default value points at WinRAR.exe, possibly quoted, so the quotes are trimmed
  // and Rar.exe is looked for in that same directory.
  foreach(var root in new[]{Microsoft.Win32.Registry.CurrentUser,Microsoft.Win32.Registry.LocalMachine}) using(var k=root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\WinRAR.exe")){ var s=(k==null?null:k.GetValue("")as string); if(!String.IsNullOrEmpty(s)){ s=Path.Combine(Path.GetDirectoryName(s.Trim('"')),"Rar.exe"); if(File.Exists(s))return s; } }
  return null;
 }
 public static async Task Compress (string executable, string[] inputs, string destination, string cwd, int level, string password, CancellationToken token, Action<int> progress) {
  if(String.IsNullOrEmpty(executable)||!File.Exists(executable))throw new IOException(Localizer.Translate("RAR 压缩需要本机 WinRAR。安装后重启轻压，或点击“选择 RAR 引擎”指定 Rar.exe。RAR 解压无需安装 WinRAR。"));
  // Each argument is wrapped in double quotes on the command line, so a quote inside the password
  // would split it.
  if(password.Contains("\""))throw new IOException(Localizer.Translate("RAR 压缩密码不能包含英文双引号，请更换密码或选择 7Z 格式。"));
  // Level 1 maps to -m1, 5 to -m3, and any other value to -m5, so level 9 gives -m5. Thread count
  // is at least 1.
  var args=new List<string>{"a","-r","-ma5","-m"+(level==1?1:level==5?3:5),"-mt"+Math.Max(1,Environment.ProcessorCount),"-y"};
  // The -- switch ends option parsing, so a destination or input starting with a dash is read as a
  // file name.
  if(password.Length>0)args.Add("-p"+password); args.Add("--"); args.Add(destination); args.AddRange(inputs);
  var p=new Process{StartInfo=new ProcessStartInfo(executable,String.Join(" ",args.Select(a=>"\""+a+"\"")))
     {WorkingDirectory=cwd,UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true,RedirectStandardError=true,RedirectStandardInput=true}};
  using(p) {
   // Closing stdin means any prompt from Rar.exe reads end of input instead of hanging.
   p.Start(); p.StandardInput.Close();
   // The process can exit between the check and Kill, so any exception from the kill is swallowed.
   using(token.Register(delegate{try{if(!p.HasExited)p.Kill();}catch{}})) {
    var err=p.StandardError.ReadToEndAsync(); var buffer=new char[2048]; int n;
    // Every percentage token in each output chunk is reported, capped at 100, so "45%" reports 45.
    while((n=await p.StandardOutput.ReadAsync(buffer,0,buffer.Length))>0) { var chunk=new string(buffer,0,n); foreach(System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(chunk,@"(\d{1,3})%")) if(progress!=null)progress(Math.Min(100,int.Parse(m.Groups[1].Value))); }
    // Cancellation is checked before the exit code, so a killed process raises
    // OperationCanceledException rather than the exit-code error.
    await Task.Run(delegate{p.WaitForExit();}); var error=await err; token.ThrowIfCancellationRequested();
    if(p.ExitCode!=0)throw new IOException(Localizer.Translate("RAR 压缩未完成（")+p.ExitCode+Localizer.Translate("），请检查文件、磁盘空间与 RAR 引擎。\n")+error);
   }
  }
 }
}
public static class RuntimeFiles {
 public static string Prepare () {
  string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"The49","LightZip","runtime-" + Localizer.Version);
  // A named mutex per version keeps concurrent instances in the session from extracting into the
  // same folder at once. An abandoned mutex still counts as acquired, and a 30-second wait failure
  // raises IOException.
  using(Mutex mutex = new Mutex(false,"Local\\The49.LightZip.Runtime." + Localizer.Version)) {
   bool locked = false;
   try{ try{ locked = mutex.WaitOne(30000); } catch(AbandonedMutexException){ locked = true; } if(!locked)throw new IOException(Localizer.Translate("轻压正在准备运行文件，请稍后重试。"));
   Directory.CreateDirectory(folder);
   using(var input=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("runtime.zip"))
   using(var archive=new ZipArchive(input,ZipArchiveMode.Read))
    foreach(ZipArchiveEntry entry in archive.Entries) {
     // Only entries with no directory part are accepted, so every write stays directly inside the
     // runtime folder.
     if(entry.FullName != Path.GetFileName(entry.FullName)) throw new InvalidDataException(Localizer.Translate("运行文件无效。"));
     byte[] content; using(var s=entry.Open()) using(var memory=new MemoryStream()){ s.CopyTo(memory); content=memory.ToArray(); }
     string output=Path.Combine(folder,entry.FullName);
     bool same=false;
     // Hashing the existing file against the embedded bytes skips rewriting files that already
     // match.
     if(File.Exists(output)) using(var sha=System.Security.Cryptography.SHA256.Create()) using(var s=File.OpenRead(output)) same=Convert.ToBase64String(sha.ComputeHash(s))==Convert.ToBase64String(sha.ComputeHash(content));
     if(!same) {
      // Content goes to a uniquely named temporary file first, then replaces or is moved to the
      // target, and the finally block removes the temporary file if it is left behind.
      string temporary=output + "." + Guid.NewGuid().ToString("N") + ".tmp";
      try{ File.WriteAllBytes(temporary,content); if(File.Exists(output))File.Replace(temporary,output,null); else File.Move(temporary,output); } finally { if(File.Exists(temporary))File.Delete(temporary); }
     }
    }
   } finally { if(locked) mutex.ReleaseMutex(); }
  }
  return folder;
 }
}
public static class Localizer {
 public const string Version = "1.2.0";
 /// <summary>
 /// Loaded once when the type initializes, so a missing or malformed strings.json fails on first
 /// use of Localizer.
 /// </summary>
 static Dictionary<string,string[]> strings = Load();
 static Dictionary<string,string[]> Load () { using(var s=typeof(Localizer).Assembly.GetManifestResourceStream("strings.json")) using(var r=new StreamReader(s)) return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string,string[]>>(r.ReadToEnd()); }
 public static readonly string Lang = "zh";
 /// <summary>
 /// With Lang fixed to "zh", the text comes back unchanged. Otherwise column 0 serves "en", column
 /// 1 serves any other language, and unknown keys pass through untranslated.
 /// </summary>
 public static string Translate (string text) { if(Lang=="zh")return text; string[] row; return strings.TryGetValue(text,out row)?row[Lang=="en"?0:1]:text; }
 /// <summary>
 /// A null resolver stops the parser from loading external resources. Only Text, Title, Content and
 /// ToolTip attributes are translated, and the result is re-encoded as UTF-8.
 /// </summary>
 public static Stream LocalizeXaml(Stream source) { var document=new System.Xml.XmlDocument(); document.XmlResolver=null; document.Load(source); foreach(System.Xml.XmlNode node in document.SelectNodes("//*")) foreach(System.Xml.XmlAttribute a in node.Attributes) if(a.LocalName=="Text"||a.LocalName=="Title"||a.LocalName=="Content"||a.LocalName=="ToolTip")a.Value=Translate(a.Value); return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(document.OuterXml)); }
 public static string Page { get { return "https://lightzip.example/" + (Lang=="zh"?"" : Lang+"/"); } }
}
public static class UpdateService {
 /// <summary>
 /// An environment variable can override the update address. The request times out after 10
 /// seconds.
 /// </summary>
 public static async Task<Version> Latest () { using(var client=new System.Net.Http.HttpClient()) { client.Timeout=TimeSpan.FromSeconds(10); string json=await client.GetStringAsync(Environment.GetEnvironmentVariable("LIGHTZIP_UPDATE_URL")??"https://lightzip.example/updates.json"); var value=new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
  Version version;
  // A missing or unparsable "version" field raises InvalidDataException. A value like "1.2.0"
  // parses successfully.
  if(!value.ContainsKey("version")||!Version.TryParse(Convert.ToString(value["version"]),out version))throw new InvalidDataException(Localizer.Translate("更新信息无效，请打开下载页。"));
  return version; } }
}

}
