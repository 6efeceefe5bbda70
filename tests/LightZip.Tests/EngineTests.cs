/*
 * Runs ArchiveEngine end to end against the 7-Zip console program that RuntimeFiles unpacks. xUnit
 * builds a new test-class instance for each test, so the Sample constructor lays out fresh inputs
 * and Dispose deletes them afterwards. The tests cover password round trips in ZIP and 7Z, the
 * parsed listing, integrity tests on good and damaged archives, two-step tar.gz extraction,
 * cancellation and the extension check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LightZip;
using Xunit;

// A file and a folder with a tree, made fresh for each test in a temporary folder with spaces in its name.
public abstract class Sample : IDisposable {
 // The engine as App builds it, on 7-Zip's console program that RuntimeFiles unpacks.
 internal static ArchiveEngine Engine () { return new ArchiveEngine(Path.Combine(RuntimeFiles.Prepare(),"7z.exe")); }
 /// <summary>
 /// The spaces in this name put a space in every path that reaches Quote, and the new Guid keeps
 /// each test's files apart.
 /// </summary>
 internal readonly string Root=Path.Combine(Path.GetTempPath(),"lightzip test "+Guid.NewGuid().ToString("N"));
 internal readonly string File1, Folder;
 protected Sample () {
  // Both inputs sit in "in", so storing each under its own name gives "a 文件.txt" and "sub
  // dir/inner/b.txt".
  Folder=Path.Combine(Root,"in","sub dir"); Directory.CreateDirectory(Path.Combine(Folder,"inner"));
  File.WriteAllText(Path.Combine(Folder,"inner","b.txt"),"second file");
  File1=Path.Combine(Root,"in","a 文件.txt"); File.WriteAllText(File1,"first file, 第一个");
 }
 /// <summary>
 /// Removes archives and extracted output along with the inputs.
 /// </summary>
 public void Dispose () { Directory.Delete(Root,true); }
 /// <summary>
 /// Expects both inputs at the top of the destination, with the folder under its own name.
 /// </summary>
 internal void AssertSameContent (string extracted) {
  Assert.Equal(File.ReadAllText(File1),File.ReadAllText(Path.Combine(extracted,"a 文件.txt")));
  Assert.Equal("second file",File.ReadAllText(Path.Combine(extracted,"sub dir","inner","b.txt")));
 }
 /// <summary>
 /// Blocks until the archive is written at level 9, with no progress callback.
 /// </summary>
 internal string Archive (string format, string password) { var a=Path.Combine(Root,"out put."+format); Engine().Compress(new[]{File1,Folder},a,format,9,password,CancellationToken.None,null).Wait(); return a; }
}

public class EngineTests : Sample {
 [Theory, InlineData("zip"), InlineData("7z")]
 public async Task CompressesAndExtractsWithPassword (string format) {
  // reported starts at -1, so the InRange check fails unless progress was reported at least once.
  var reported=-1; var archive=Path.Combine(Root,"out put."+format);
  await Engine().Compress(new[]{File1,Folder},archive,format,5,"pass word",CancellationToken.None,p=>reported=p);
  var dest=Path.Combine(Root,"new folder"); await Engine().Extract(archive,dest,"pass word",CancellationToken.None,null);
  AssertSameContent(dest); Assert.InRange(reported,0,100);
  // With an empty password Run passes no -p switch and closes stdin, so 7-Zip cannot prompt, exits
  // non-zero and Run throws IOException.
  await Assert.ThrowsAsync<IOException>(()=>Engine().Extract(archive,Path.Combine(Root,"no password"),"",CancellationToken.None,null));
 }

 [Fact]
 public async Task ListsEntriesWithSizes () {
  var rows=await Engine().List(Archive("7z",""),"",CancellationToken.None);
  // Folders are listed as entries of their own, and separators are normalised to '/' before
  // sorting.
  Assert.Equal(new[]{"a 文件.txt","sub dir","sub dir/inner","sub dir/inner/b.txt"},rows.Select(r=>r.Path.Replace('\\','/')).OrderBy(p=>p,StringComparer.Ordinal));
  // "second file" is 11 characters, so its Size is "11", and a folder's Attributes start with D.
  Assert.Equal("11",rows.Single(r=>r.Path.EndsWith("b.txt")).Size); Assert.StartsWith("D",rows.Single(r=>r.Path=="sub dir").Attributes);
 }

 [Fact]
 public async Task TestPassesOnlyOnGoodArchiveAndPassword () {
  var archive=Archive("zip","secret");
  await Engine().Test(archive,"secret",CancellationToken.None,null);
  await Assert.ThrowsAsync<IOException>(()=>Engine().Test(archive,"wrong",CancellationToken.None,null));
  // Changes every byte except the first and last 40, so the archive stays the same length but its
  // data no longer checks out.
  var bytes=File.ReadAllBytes(archive); for(int i=40;i<bytes.Length-40;i++)bytes[i]^=0x5A; File.WriteAllBytes(archive,bytes);
  await Assert.ThrowsAsync<IOException>(()=>Engine().Test(archive,"secret",CancellationToken.None,null));
 }

 [Theory, InlineData("tar.gz"), InlineData("tgz")]
 public async Task ExtractsGzippedTarToItsFiles (string extension) {
  var archive=Path.Combine(Root,"bundle."+extension);
  // -C stores the members relative to "in", giving the same layout that AssertSameContent expects.
  Process.Start(new ProcessStartInfo("tar","czf \""+archive+"\" -C \""+Path.Combine(Root,"in")+"\" \"a 文件.txt\" \"sub dir\""){UseShellExecute=false}).WaitForExit();
  var dest=Path.Combine(Root,"bundle"); await Engine().Extract(archive,dest,"",CancellationToken.None,null);
  // The intermediate tar goes to a temporary folder and must not be left in the destination.
  AssertSameContent(dest); Assert.Empty(Directory.GetFiles(dest,"*.tar"));
 }

 [Fact]
 public async Task CancelledRunThrows () {
  // The token is already cancelled, so the registered callback kills 7-Zip at once and Run throws
  // an OperationCanceledException.
  await Assert.ThrowsAnyAsync<OperationCanceledException>(()=>Engine().Compress(new[]{File1},Path.Combine(Root,"c.7z"),"7z",9,"",new CancellationToken(true),null));
 }

 [Fact]
 public void SupportsArchiveExtensionsInAnyCase () {
  // Only the last extension counts, so "a.tar.gz" passes by its .gz, and the comparison ignores
  // case.
  foreach(var p in new[]{"a.zip","a.7Z","a.rar","a.tar","a.tar.gz","A.TGZ",@"C:\x y\b.Gz"}) Assert.True(ArchiveEngine.Supported(p),p);
  // "zip" has no extension, and ".bak" and ".bz2" are not in the list.
  foreach(var p in new[]{"a.txt","a","zip","a.zip.bak","a.tar.bz2"}) Assert.False(ArchiveEngine.Supported(p),p);
 }
}
