/*
 * Adds and removes per-user Explorer context menu entries under HKCU\Software\Classes. Install
 * builds a cascading submenu with four child commands for every file and every folder, plus a
 * single extract verb for six archive extensions. Each command runs this executable with its flags
 * followed by the quoted clicked path. Remove deletes the same key trees. Both then broadcast an
 * association change so Explorer refreshes.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace LightZip
{
    public static class ShellMenu
    {
        public static bool Installed
        {
            // Only the all-files key is checked, so folder or extension keys existing alone still
            // read as not installed.
            get { using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Classes\*\shell\" + Verb)) return k != null; }
        }

        private static string Icon
        {
            // Evaluated on every access, so each key written calls RuntimeFiles.Prepare again.
            get { return ArchiveEngine.Quote(Path.Combine(RuntimeFiles.Prepare(), "app.ico")); }
        }

        private const string Verb = "LightZip";

        private static void Write(string target, string label, string args)
        {
            var key = @"Software\Classes\" + target + @"\shell\" + Verb;
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("", label);
                k.SetValue("Icon", Icon);
                k.SetValue("MultiSelectModel", "Single");
            }
            using (var c = Registry.CurrentUser.CreateSubKey(key + @"\command"))
            {
                // Explorer replaces %1 with the selected path, giving for example: quoted exe
                // path, then --extract --quick "C:\a.zip".
                c.SetValue("", ArchiveEngine.Quote(Assembly.GetExecutingAssembly().Location) + " " + args + " \"%1\"");
            }
        }

        private static void Cascade(string target)
        {
            var root = @"Software\Classes\" + target + @"\shell\" + Verb;
            using (var k = Registry.CurrentUser.CreateSubKey(root))
            {
                // A MUIVerb with an empty SubCommands value makes Explorer read the child items
                // from the nested shell key below.
                k.SetValue("MUIVerb", Localizer.Translate("轻压 · The49.net"));
                k.SetValue("Icon", Icon);
                k.SetValue("SubCommands", "");
                k.SetValue("MultiSelectModel", "Single");
                // Drops any direct command left under this verb key; false suppresses the error
                // when none exists.
                k.DeleteSubKeyTree("command", false);
            }
            // Numeric prefixes make the child key names sort in this menu order.
            Child(root, "01zip", Localizer.Translate("压缩为 ZIP"), "--compress --quick");
            Child(root, "02seven", Localizer.Translate("压缩为 7Z"), "--compress --7z --quick");
            Child(root, "03rar", Localizer.Translate("压缩为 RAR（需 WinRAR）"), "--compress --rar");
            Child(root, "04open", Localizer.Translate("打开轻压…"), "--compress");
        }

        private static void Child(string root, string id, string title, string args)
        {
            using (var k = Registry.CurrentUser.CreateSubKey(root + @"\shell\" + id))
            {
                k.SetValue("MUIVerb", title);
                k.SetValue("Icon", Icon);
                k.SetValue("MultiSelectModel", "Single");
            }
            using (var c = Registry.CurrentUser.CreateSubKey(root + @"\shell\" + id + @"\command"))
            {
                c.SetValue("", ArchiveEngine.Quote(Assembly.GetExecutingAssembly().Location) + " " + args + " \"%1\"");
            }
        }

        public static void Install()
        {
            Cascade("*");
            Cascade("Directory");
            // SystemFileAssociations attaches the verb whichever program owns each extension.
            foreach (var ext in new[] { "zip", "7z", "rar", "tar", "gz", "tgz" })
                Write(@"SystemFileAssociations\." + ext, Localizer.Translate("The49.net · 解压到新文件夹"), "--extract --quick");
            Notify();
        }

        public static void Remove()
        {
            // This list must match Install's targets, or keys it wrote are left behind; false
            // tolerates keys that are already absent.
            foreach (var key in new[] { "*", "Directory", @"SystemFileAssociations\.zip", @"SystemFileAssociations\.7z",
                        @"SystemFileAssociations\.rar", @"SystemFileAssociations\.tar", @"SystemFileAssociations\.gz", @"SystemFileAssociations\.tgz" })
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + key + @"\shell\" + Verb, false);
            Notify();
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern void SHChangeNotify(uint eventId, uint flags, nint item1, nint item2);

        private static void Notify()
        {
            const uint SHCNE_ASSOCCHANGED = 0x08000000;
            // With zero flags and null items, this asks the shell to reload association data.
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
        }
    }
}
