/*
 * Tests RAR creation through RarEngine and its refusals of a bad engine, password or program path.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LightZip;
using Xunit;

public class RarTests : Sample {
 [Fact]
 public async Task CompressesToRarThroughChosenEngine () {
  // SetPath records the Rar.exe next to the test assembly, which Find then returns to
  // ArchiveEngine.Compress.
  RarEngine.SetPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Rar.exe")); Assert.NotNull(RarEngine.Find());
  var archive=Path.Combine(Root,"out put.rar"); var reported=-1;
  await Engine().Compress(new[]{File1,Folder},archive,"rar",5,"pass word",CancellationToken.None,p=>reported=p);
  var dest=Path.Combine(Root,"from rar"); await Engine().Extract(archive,dest,"pass word",CancellationToken.None,null);
  AssertSameContent(dest); Assert.InRange(reported,0,100);
 }

 [Fact]
 public async Task RarEngineRefusesBadEngineOrPassword () {
  Assert.Throws<IOException>(()=>RarEngine.SetPath(File1));
  var rar=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Rar.exe");
  // A password containing a double quote must be refused.
  await Assert.ThrowsAsync<IOException>(()=>RarEngine.Compress(rar,new[]{File1},Path.Combine(Root,"q.rar"),Root,5,"a\"b",CancellationToken.None,null));
  await Assert.ThrowsAsync<IOException>(()=>RarEngine.Compress(Path.Combine(Root,"Rar.exe"),new[]{File1},Path.Combine(Root,"m.rar"),Root,5,"",CancellationToken.None,null));
  // No archive may be left behind by the refused call.
  Assert.False(File.Exists(Path.Combine(Root,"q.rar")));
 }
}
