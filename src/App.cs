/*
 * Builds a WPF window from an embedded XAML resource, keeps the chosen input paths in an
 * observable collection bound to the file list, and drives an archive engine to compress, extract,
 * test or list archives. Main handles the shell menu switches without any window; otherwise Load
 * wires every control and then applies the command-line switches. The extracting and busy flags
 * are shared state: Mode switches between the two modes and clears the list, SetBusy locks the
 * inputs, and Refresh recomputes button states from the list and busy. Work is the single path to
 * the engine: it reads the inputs, creates the cancellation source, awaits the engine, and always
 * restores the window afterwards.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace LightZip {
public class App {
    Window window;
    ObservableCollection<InputFile> files = new ObservableCollection<InputFile>();
    /// <summary>
    /// The engine path is fixed when the App instance is built, by joining the directory returned
    /// from RuntimeFiles.Prepare with 7z.exe; because Main constructs App inside its try block, a
    /// failure here ends in Main's message box.
    /// </summary>
    ArchiveEngine engine = new ArchiveEngine(Path.Combine(RuntimeFiles.Prepare(), "7z.exe"));
    /// <summary>
    /// Selects the mode; Add, Browse, the format handler and SetBusy all branch on it.
    /// </summary>
    bool extracting;
    /// <summary>
    /// True from SetBusy(true) to SetBusy(false) inside Work; Mode, drops, the Delete key and
    /// closing all check it.
    /// </summary>
    bool busy;
    /// <summary>
    /// Non-null only while Work runs; the Closing handler calls Cancel on it when busy, which
    /// depends on Work having set it.
    /// </summary>
    CancellationTokenSource cancel;
    /// <summary>
    /// Holds the full destination path of the last successful extract or compress, for the
    /// OpenOutput button.
    /// </summary>
    string output;
    /// <summary>
    /// Looks up a named element in the loaded window; the as-cast yields null for a missing name or
    /// a different type, and window must be assigned before any call.
    /// </summary>
    T C<T>(string name) where T : class { return window.FindName(name) as T; }
    /// <summary>
    /// The menu switches act and return before any window exists; Run blocks until the window
    /// closes, and any exception from setup or the run is shown in a message box.
    /// </summary>
    [STAThread] public static void Main(string[] args) {
        try {
            if (args.Contains("--install-menu")) { ShellMenu.Install(); return; }
            if (args.Contains("--remove-menu")) { ShellMenu.Remove(); return; }
            var app = new Application(); var m = new App(); m.Load(args); app.Run(m.window);
        } catch (Exception ex) {
            MessageBox.Show(ex.Message, Localizer.Translate("轻压"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    /// <summary>
    /// Maps the combo index 0, 1 or 2 to zip, 7z or rar, so the combo's items must keep that order
    /// and one of them must be selected.
    /// </summary>
    string FormatName { get { return new[] { "zip", "7z", "rar" }[C<ComboBox>("Format").SelectedIndex]; } }
    /// <summary>
    /// The chosen Rar.exe path is passed to RarEngine.SetPath; cancelling the dialog leaves the
    /// engine setting and the status unchanged.
    /// </summary>
    void ChooseRar() {
        var d = new OpenFileDialog();
        d.Title = Localizer.Translate("选择 WinRAR 的 Rar.exe");
        d.Filter = Localizer.Translate("RAR 压缩引擎|Rar.exe");
        if (d.ShowDialog(window) == true) {
            RarEngine.SetPath(d.FileName);
            C<TextBlock>("Status").Text = Localizer.Translate("RAR 引擎已连接");
        }
    }
    /// <summary>
    /// The XAML resource goes through Localizer.LocalizeXaml before parsing, and all handlers are
    /// attached before the arguments are applied, so Mode and Add find a fully wired window.
    /// </summary>
    void Load(string[] args) {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Main.xaml"))
        using (Stream x = Localizer.LocalizeXaml(s)) {
            window = (Window)XamlReader.Load(x);
        }
        // OnLoad reads the whole icon while the stream is open, so disposing the stream afterwards
        // is allowed.
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("app.ico")) window.Icon = BitmapFrame.Create(s, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        // Binding the list box to the collection makes every Add, Remove and Clear show up in the
        // list without further code.
        C<PasswordBox>("Password").MaxLength = 256; C<ListBox>("Files").ItemsSource = files;
        C<Button>("Website").Click += delegate { Process.Start("https://the49.example/"); };
        C<Button>("DownloadPage").Click += async delegate { await CheckUpdates(); };
        C<Button>("RarSetup").Click += delegate { try { ChooseRar(); } catch (Exception ex) { Error(ex); } };
        C<Button>("Compress").Click += delegate { Mode(false); }; C<Button>("Extract").Click += delegate { Mode(true); };
        // Multiselect is off in extract mode because Add keeps only one archive at a time there.
        C<Button>("AddFiles").Click += delegate { var d = new OpenFileDialog(); d.Multiselect = !extracting; d.Filter = extracting ? Localizer.Translate("压缩文件|*.zip;*.7z;*.rar;*.tar;*.gz;*.tgz|所有文件|*.*") : Localizer.Translate("所有文件|*.*"); if (d.ShowDialog(window) == true) Add(d.FileNames); };
        C<Button>("AddFolder").Click += delegate { using (var d = new System.Windows.Forms.FolderBrowserDialog()) { d.Description = Localizer.Translate("选择待压缩的文件夹"); if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) Add(new[] { d.SelectedPath }); } };
        C<Button>("Clear").Click += delegate { files.Clear(); Refresh(); };
        C<Button>("Browse").Click += delegate {
            // In extract mode the user picks a parent folder and the destination becomes a new,
            // uniquely numbered folder named after the first archive, or after a fixed localized
            // name if the list is empty; in compress mode a save dialog filtered to the current
            // format is prefilled with the current file name.
            if (extracting) { using (var d = new System.Windows.Forms.FolderBrowserDialog()) { d.Description = Localizer.Translate("选择解压位置（轻压会在其中创建新文件夹）"); if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) C<TextBox>("Destination").Text = Unique(Path.Combine(d.SelectedPath, ArchiveName(files.Count > 0 ? files[0].FullPath : Localizer.Translate("解压文件"))), true); } }
            else { var d = new SaveFileDialog(); d.Filter = FormatName.ToUpperInvariant() + Localizer.Translate(" 压缩包|*.") + FormatName; d.FileName = Path.GetFileName(C<TextBox>("Destination").Text); if (d.ShowDialog(window) == true) C<TextBox>("Destination").Text = d.FileName; }
        };
        // The RAR engine button shows only when compressing to rar; with files listed, the
        // destination's extension is swapped and made unique, e.g. "docs.zip" becomes "docs.7z",
        // or "docs (2).7z" if that name is taken.
        C<ComboBox>("Format").SelectionChanged += delegate { C<Button>("RarSetup").Visibility = !extracting && FormatName == "rar" ? Visibility.Visible : Visibility.Collapsed; if (!extracting && files.Count > 0) { C<TextBox>("Destination").Text = Unique(Path.ChangeExtension(C<TextBox>("Destination").Text, FormatName), false); } };
        C<Button>("Start").Click += async delegate { await Work(extracting ? "extract" : "compress"); };
        C<Button>("Test").Click += async delegate { await Work("test"); };
        C<Button>("Contents").Click += async delegate { await Work("list"); };
        // Only signals the token; Work's catch for OperationCanceledException writes the final
        // status.
        C<Button>("Cancel").Click += delegate { if (cancel != null) cancel.Cancel(); C<TextBlock>("Status").Text = Localizer.Translate("正在取消…"); };
        // A folder is opened directly, while a file is opened with /select so Explorer highlights
        // it inside its folder.
        C<Button>("OpenOutput").Click += delegate { if (output != null) { if (Directory.Exists(output)) Process.Start("explorer.exe", ArchiveEngine.Quote(output)); else Process.Start("explorer.exe", "/select," + ArchiveEngine.Quote(output)); } };
        // When the menu is installed, Yes reinstalls, No removes and Cancel does nothing; when it
        // is not, it is installed directly, and the button text is refreshed in every case.
        C<Button>("Shell").Click += delegate { try { if (ShellMenu.Installed) { var result = MessageBox.Show(window, Localizer.Translate("是否更新轻压的右键图标与快捷压缩入口？\n选择“否”将移除右键菜单。"), Localizer.Translate("轻压 · The49.net"), MessageBoxButton.YesNoCancel); if (result == MessageBoxResult.Yes) ShellMenu.Install(); else if (result == MessageBoxResult.No) ShellMenu.Remove(); } else ShellMenu.Install(); RefreshMenu(); } catch (Exception ex) { Error(ex); } };
        window.DragOver += delegate(object s, DragEventArgs e) { e.Effects = busy || !e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.None : DragDropEffects.Copy; e.Handled = true; };
        // Dropping one supported archive onto an empty list first switches to extract mode; for
        // example "a.zip" dropped into an empty compress window is opened for extraction, while
        // the same file dropped next to other items is added for compression.
        window.Drop += delegate(object s, DragEventArgs e) { if (busy || !e.Data.GetDataPresent(DataFormats.FileDrop)) return; var p = (string[])e.Data.GetData(DataFormats.FileDrop); if (files.Count == 0 && p.Length == 1 && ArchiveEngine.Supported(p[0])) Mode(true); Add(p); };
        // Closing during work is refused and cancellation is requested; the user has to close
        // again once Work has finished.
        window.Closing += delegate(object s, System.ComponentModel.CancelEventArgs e) { if (busy) { e.Cancel = true; cancel.Cancel(); C<TextBlock>("Status").Text = Localizer.Translate("正在取消，请稍后关闭。"); } };
        // Delete removes an entry only while the list holds keyboard focus, so Delete typed in the
        // destination or password box is unaffected.
        window.PreviewKeyDown += delegate(object s, System.Windows.Input.KeyEventArgs e) { if (e.Key == System.Windows.Input.Key.Delete && !busy && C<ListBox>("Files").IsKeyboardFocusWithin) { var f = C<ListBox>("Files").SelectedItem as InputFile; if (f != null) { files.Remove(f); Refresh(); } } };
        // Mode runs first because it clears the list; the format switches and Add then act in the
        // mode that was chosen.
        Mode(args.Contains("--extract"));
        if (args.Contains("--7z")) C<ComboBox>("Format").SelectedIndex = 1;
        if (args.Contains("--rar")) C<ComboBox>("Format").SelectedIndex = 2;
        // Arguments starting with "--" are switches; of the rest, only paths that exist as a file
        // or folder are added, and anything else is ignored.
        Add(args.Where(p => !p.StartsWith("--") && (File.Exists(p) || Directory.Exists(p))).ToArray());
        RefreshMenu();
        // Starts the job after the first render, using the destination that Add computed from the
        // arguments.
        if (args.Contains("--quick")) window.ContentRendered += async delegate { await Work(extracting ? "extract" : "compress"); };
        // Renders the window into a 96 dpi PNG sized to the content plus its margins, writes it to
        // the operations folder two levels above the base directory under a name built from
        // Localizer.Lang, then closes.
        if (args.Contains("--snapshot")) window.ContentRendered += delegate { var content=(FrameworkElement)window.Content; var bitmap=new RenderTargetBitmap((int)(content.ActualWidth+content.Margin.Left+content.Margin.Right),(int)(content.ActualHeight+content.Margin.Top+content.Margin.Bottom),96,96,System.Windows.Media.PixelFormats.Pbgra32); bitmap.Render(window); var encoder=new System.Windows.Media.Imaging.PngBitmapEncoder(); encoder.Frames.Add(BitmapFrame.Create(bitmap)); using(var file=File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"..","..","operations","ui-"+Localizer.Lang+".png"))) encoder.Save(file); window.Close(); };
    }
    /// <summary>
    /// The button is disabled while checking so repeated clicks cannot start overlapping checks;
    /// the finally block restores it on every path.
    /// </summary>
    async Task CheckUpdates() {
        var button = C<Button>("DownloadPage"); button.IsEnabled = false; button.Content = Localizer.Translate("正在检查更新…");
        try {
            var latest = await UpdateService.Latest();
            // System.Version compares field by field, so 1.2.10 counts as newer than 1.2.9; both
            // outcomes still offer the download page.
            string text = Localizer.Translate("当前版本：") + Localizer.Version + "\n" + Localizer.Translate("最新版本：") + latest + "\n\n" + (latest > new Version(Localizer.Version) ? Localizer.Translate("有新版本可用。打开下载页更新？") : Localizer.Translate("已是最新版本。打开下载页？"));
            if (MessageBox.Show(window, text, Localizer.Translate("下载与更新"), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes) Process.Start(Localizer.Page);
        } catch {
            // Any failure from the lookup, including an unparsable current version, ends here with
            // the same offer of the download page.
            if (MessageBox.Show(window, Localizer.Translate("无法检查更新，请确认网络连接。打开下载页？"), Localizer.Translate("下载与更新"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) Process.Start(Localizer.Page);
        } finally { button.IsEnabled = true; button.Content = Localizer.Translate("下载与更新"); }
    }
    void RefreshMenu() { C<Button>("Shell").Content = ShellMenu.Installed ? Localizer.Translate("已启用 · 管理右键菜单") : Localizer.Translate("启用右键菜单"); C<Button>("Shell").ToolTip = Localizer.Translate("Windows 11：在“显示更多选项”中使用。"); }
    void Mode(bool extract) {
        // Ignored while busy; clearing the list and password keeps items chosen for one mode from
        // carrying into the other.
        if (busy) return; extracting = extract; files.Clear(); C<PasswordBox>("Password").Clear();
        // The active mode's button gets the #146B59 fill with white text, the other the #E9EEF3
        // fill with black text.
        C<Button>("Compress").Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(extract ? "#E9EEF3" : "#146B59"));
        C<Button>("Compress").Foreground = extract ? Brushes.Black : Brushes.White;
        C<Button>("Extract").Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(extract ? "#146B59" : "#E9EEF3"));
        C<Button>("Extract").Foreground = extract ? Brushes.White : Brushes.Black;
        // Format, level and folder input only apply to compression, so they are disabled in
        // extract mode.
        C<StackPanel>("FormatPanel").IsEnabled = !extract; C<StackPanel>("LevelPanel").IsEnabled = !extract; C<Button>("AddFolder").IsEnabled = !extract;
        C<TextBlock>("DestinationLabel").Text = extract ? Localizer.Translate("解压到（新文件夹）") : Localizer.Translate("保存为");
        C<Button>("Start").Content = extract ? Localizer.Translate("开始解压") : Localizer.Translate("开始压缩");
        C<TextBox>("Destination").Text = "";
        Refresh();
    }
    /// <summary>
    /// Removes ".tar.gz" as one seven-character suffix; any other name loses only its last
    /// extension, so "b.tgz" gives "b" and "c.tar" gives "c".
    /// </summary>
    static string ArchiveName(string path) { var n = Path.GetFileName(path); if (n.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase)) return n.Substring(0, n.Length - 7); return Path.GetFileNameWithoutExtension(n); }
    /// <summary>
    /// Returns the path unchanged when nothing exists there; otherwise a number from 2 upward is
    /// added, before the extension for a file ("docs.zip" to "docs (2).zip") and after the whole
    /// name for a folder ("v1.0" to "v1.0 (2)").
    /// </summary>
    static string Unique(string path, bool folder) {
        if (!File.Exists(path) && !Directory.Exists(path)) return path;
        string dir = Path.GetDirectoryName(path), name = folder ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path), ext = folder ? "" : Path.GetExtension(path);
        // The loop has no upper limit and ends at the first name with neither a file nor a folder.
        for (int i = 2; ; ) { string p = Path.Combine(dir, name + " (" + (i++) + ")" + ext); if (!File.Exists(p) && !Directory.Exists(p)) return p; }
    }
    /// <summary>
    /// In extract mode each valid archive clears the list, so only the last valid path survives;
    /// invalid paths set a status message and are skipped, and duplicates are matched without
    /// regard to case.
    /// </summary>
    void Add(string[] paths) {
        try {
            foreach (string raw in paths) {
                // GetFullPath throws on malformed paths; the catch below reports it, and items
                // added before that point stay in the list.
                string p = Path.GetFullPath(raw);
                if (extracting) { if (!File.Exists(p) || !ArchiveEngine.Supported(p)) { C<TextBlock>("Status").Text = Localizer.Translate("请选择 ZIP、7Z、RAR、TAR、GZ 或 TGZ 压缩包。"); continue; } files.Clear(); }
                // Trimming the trailing backslash makes "C:\data\" show as "data".
                if (!files.Any(f => string.Equals(f.FullPath, p, StringComparison.OrdinalIgnoreCase))) files.Add(new InputFile { Name = Path.GetFileName(p.TrimEnd('\\')), FullPath = p });
            }
            // The destination is rebuilt from the first item. Extracting gives a folder named
            // after the archive, for example "a.tar.gz" becomes "a"; compressing a single item
            // uses its name plus the format, e.g. "docs.zip", and several items use a fixed
            // localized name. A drive root has no parent folder, so its destination goes inside it.
            if (files.Count > 0) { string first = files[0].FullPath, dir = Path.GetDirectoryName(first) ?? first; C<TextBox>("Destination").Text = Unique(Path.Combine(dir, extracting ? ArchiveName(first) : (files.Count == 1 ? files[0].Name : Localizer.Translate("归档")) + "." + FormatName), extracting); }
            Refresh();
        } catch (Exception ex) { Error(ex); }
    }
    /// <summary>
    /// Recomputes visibility and enabled states from the list and busy; Add, Clear, Delete, Mode
    /// and SetBusy all call it after changing either.
    /// </summary>
    void Refresh() {
        C<TextBlock>("Empty").Visibility = files.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        C<TextBlock>("Selection").Text = extracting ? Localizer.Translate("待解压文件") : Localizer.Translate("待压缩文件");
        C<TextBlock>("Count").Text = files.Count == 0 ? "" : files.Count + Localizer.Translate(" 个项目 · 选中后按 Delete 移除");
        C<Button>("Start").IsEnabled = files.Count > 0 && !busy;
        // Contents and Test need exactly one supported archive, in either mode.
        bool archive = files.Count == 1 && ArchiveEngine.Supported(files[0].FullPath);
        C<Button>("Contents").IsEnabled = archive && !busy; C<Button>("Test").IsEnabled = archive && !busy;
    }
    /// <summary>
    /// Locks every input while work runs; AddFolder, Format and Level also stay disabled in extract
    /// mode, and OpenOutput is always hidden here so that Work's finally block can decide whether
    /// to show it again.
    /// </summary>
    void SetBusy(bool value) {
        busy = value;
        foreach (string n in new[] { "Compress", "Extract", "AddFiles", "Clear", "Browse", "Shell" }) C<Button>(n).IsEnabled = !value;
        C<Button>("AddFolder").IsEnabled = !value && !extracting; C<TextBox>("Destination").IsEnabled = !value;
        C<ComboBox>("Format").IsEnabled = !value && !extracting; C<ComboBox>("Level").IsEnabled = !value && !extracting; C<PasswordBox>("Password").IsEnabled = !value;
        C<Button>("Cancel").Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        C<Button>("OpenOutput").Visibility = Visibility.Collapsed; Refresh();
    }
    /// <summary>
    /// Sets a failure status and shows the exception message in a warning box owned by the window.
    /// </summary>
    void Error(Exception ex) { C<TextBlock>("Status").Text = Localizer.Translate("操作未完成"); MessageBox.Show(window, ex.Message, Localizer.Translate("轻压"), MessageBoxButton.OK, MessageBoxImage.Warning); }
    async Task Work(string action) {
        if (busy || files.Count == 0) return;
        // RAR compression needs RarEngine.Find to locate Rar.exe; the check runs before SetBusy,
        // so an early return leaves nothing to undo.
        if (action == "compress" && FormatName=="rar" && RarEngine.Find()==null) {
            MessageBox.Show(window, Localizer.Translate("RAR 压缩需要 WinRAR 引擎。请安装 WinRAR，或点击“选择 RAR 引擎”指定 Rar.exe。\nRAR 解压无需安装。WinRAR 获取地址：www.rarlab.com"), Localizer.Translate("RAR 压缩"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        cancel = new CancellationTokenSource(); SetBusy(true); C<ProgressBar>("Progress").Value = 0; C<ProgressBar>("Progress").IsIndeterminate = true;
        C<TextBlock>("Status").Text = action == "list" ? Localizer.Translate("正在读取目录…") : action == "test" ? Localizer.Translate("正在检查…") : extracting ? Localizer.Translate("正在解压…") : Localizer.Translate("正在压缩…");
        var sw = Stopwatch.StartNew();
        // The inputs are read on the UI thread before the first await, so the job uses the values
        // shown when it started.
        string dest = C<TextBox>("Destination").Text, password = C<PasswordBox>("Password").Password, format = FormatName;
        // Level choices 0, 1 and 2 become 1, 5 and 9 for the engine.
        int level = new[] { 1, 5, 9 }[C<ComboBox>("Level").SelectedIndex]; string[] items = files.Select(f => f.FullPath).ToArray(); bool success = false;
                // The engine may report progress from another thread, so each update is posted to
                // the dispatcher; the first report turns off the indeterminate bar, e.g. 42 shows
                // as the action's label plus " · 42%".
                Action<int> progress = delegate(int p) { window.Dispatcher.BeginInvoke((Action)delegate { C<ProgressBar>("Progress").IsIndeterminate = false; C<ProgressBar>("Progress").Value = p; C<TextBlock>("Status").Text = (action == "compress" ? Localizer.Translate("正在压缩") : action == "extract" ? Localizer.Translate("正在解压") : Localizer.Translate("正在检查")) + " · " + p + "%"; }); };
        try {
            // The rows are shown in a modal read-only grid whose columns bind to properties named
            // Path and Size; ShowDialog blocks until it closes, while the main window stays busy.
            if (action == "list") { var rows=await engine.List(items[0],password,cancel.Token); var grid=new DataGrid{ItemsSource=rows,IsReadOnly=true,AutoGenerateColumns=false,Margin=new System.Windows.Thickness(20)}; grid.Columns.Add(new DataGridTextColumn{Header=Localizer.Translate("文件路径"),Binding=new System.Windows.Data.Binding("Path"),Width=new DataGridLength(1,DataGridLengthUnitType.Star)}); grid.Columns.Add(new DataGridTextColumn{Header=Localizer.Translate("大小 / 字节"),Binding=new System.Windows.Data.Binding("Size"),Width=130}); var dialog=new Window{Title=Localizer.Translate("压缩包内容 · ")+files[0].Name,Owner=window,Width=760,Height=500,WindowStartupLocation=WindowStartupLocation.CenterOwner,Content=grid,FontFamily=window.FontFamily}; dialog.ShowDialog(); }
            else if (action == "test") await engine.Test(items[0], password, cancel.Token, progress);
            else if (action == "compress") await engine.Compress(items, dest, format, level, password, cancel.Token, progress);
            else await engine.Extract(items[0], dest, password, cancel.Token, progress);
            // Elapsed time has one decimal place, e.g. 3.46 seconds shows as "3.5". The finally
            // block below then clears the busy state, shows OpenOutput only after a successful
            // extract or compress, and disposes the token source.
            success = true; C<TextBlock>("Status").Text = (action == "test" ? Localizer.Translate("完整性检查通过") : action == "list" ? Localizer.Translate("目录已读取") : Localizer.Translate("已完成")) + " · " + sw.Elapsed.TotalSeconds.ToString("0.0") + Localizer.Translate(" 秒"); C<ProgressBar>("Progress").Value = 100;
            // Only extract and compress produce something to open, so test and list leave the
            // previous output untouched.
            if (action == "extract" || action == "compress") output = Path.GetFullPath(dest);
        } catch (OperationCanceledException) { C<TextBlock>("Status").Text = Localizer.Translate("已取消 · 原文件保持完整"); }
        catch (Exception ex) { Error(ex); }
        finally { C<ProgressBar>("Progress").IsIndeterminate = false; SetBusy(false); C<Button>("OpenOutput").Visibility = success && output != null && (action == "extract" || action == "compress") ? Visibility.Visible : Visibility.Collapsed; cancel.Dispose(); cancel = null; }
    }
}
}
