/* Stand-in for Windows' shell32.dll, which belongs to Explorer and can't be had here: ShellMenu
   calls SHChangeNotify to tell Explorer that associations changed, and nothing here listens, so it
   does nothing. Built into libshell32.so, where Mono finds it for DllImport("shell32.dll"). */
void SHChangeNotify(unsigned int eventId, unsigned int flags, void *item1, void *item2) {}
