/*
 * Tests ShellMenu's context-menu verbs under the current user's Software\Classes keys, and
 * UpdateService reading the latest version from JSON fetched from the LIGHTZIP_UPDATE_URL setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LightZip;
using Microsoft.Win32;
using Xunit;

public class SystemTests {
 [Fact]
 public void ShellMenuInstallsAndRemovesVerbs () {
  ShellMenu.Install(); Assert.True(ShellMenu.Installed);
  // Each expected command is the quoted program path and a space, then the switches and a quoted
  // "%1".
  string exe="\""+typeof(ShellMenu).Assembly.Location+"\" ", icon="\""+Path.Combine(RuntimeFiles.Prepare(),"app.ico")+"\"";
  Assert.True(File.Exists(icon.Trim('"')));
  foreach(var target in new[]{"*","Directory"}) {
   using(var k=Registry.CurrentUser.OpenSubKey(@"Software\Classes\"+target+@"\shell\LightZip")) { Assert.Equal("",k.GetValue("SubCommands")); Assert.Equal(icon,k.GetValue("Icon")); }
   // Each pair splits at '|' into the subkey name and its expected switches.
   foreach(var child in new[]{"01zip|--compress --quick","02seven|--compress --7z --quick","03rar|--compress --rar","04open|--compress"}.Select(c=>c.Split('|')))
    using(var c=Registry.CurrentUser.OpenSubKey(@"Software\Classes\"+target+@"\shell\LightZip\shell\"+child[0]+@"\command")) Assert.Equal(exe+child[1]+" \"%1\"",c.GetValue(""));
  }
  // Every archive extension gets one extract verb.
  foreach(var ext in new[]{"zip","7z","rar","tar","gz","tgz"})
   using(var c=Registry.CurrentUser.OpenSubKey(@"Software\Classes\SystemFileAssociations\."+ext+@"\shell\LightZip\command")) Assert.Equal(exe+"--extract --quick \"%1\"",c.GetValue(""));
  ShellMenu.Remove(); Assert.False(ShellMenu.Installed);
  Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\Directory\shell\LightZip"));
  Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\SystemFileAssociations\.tgz\shell\LightZip"));
 }

 // A one-request HTTP server on 127.0.0.1 standing in for the update server.
 static async Task<Version> LatestServed (string body) {
  // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
  var listener=new TcpListener(IPAddress.Loopback,0); listener.Start();
  // The finally block stops the listener and clears the variable even when a check throws.
  try {
   Environment.SetEnvironmentVariable("LIGHTZIP_UPDATE_URL","http://127.0.0.1:"+((IPEndPoint)listener.LocalEndpoint).Port+"/updates.json");
   // Reads one chunk of the request without parsing it and answers with a Content-Length counted
   // in UTF-8 bytes.
   var serve=Task.Run(async()=>{ using(var c=await listener.AcceptTcpClientAsync()) using(var s=c.GetStream()) { var b=new byte[4096]; await s.ReadAsync(b,0,b.Length); var r=Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: "+Encoding.UTF8.GetByteCount(body)+"\r\nConnection: close\r\n\r\n"+body); await s.WriteAsync(r,0,r.Length); } });
   // Latest is started before serve is awaited, so the client connects while the server waits.
   var latest=UpdateService.Latest(); await serve; return await latest;
  } finally { listener.Stop(); Environment.SetEnvironmentVariable("LIGHTZIP_UPDATE_URL",null); }
 }

 [Fact]
 public async Task UpdateCheckReadsVersionFromSetting () {
  Assert.Equal(new Version(1,3,0),await LatestServed("{\"version\":\"1.3.0\"}"));
  // Both a missing version and an unparsable one must give InvalidDataException.
  await Assert.ThrowsAsync<InvalidDataException>(()=>LatestServed("{\"name\":\"LightZip\"}"));
  await Assert.ThrowsAsync<InvalidDataException>(()=>LatestServed("{\"version\":\"new\"}"));
 }
}
