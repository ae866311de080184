// Stand-in for Windows Explorer's part in overlay badges: it creates the four overlay classes of
// the extension, asks each once for its icon file, then for each path given asks them in
// turn whether to show their badge and prints the first badge that applies.
//   mono bin/ExplorerHost.exe <path>...
// prints one line per path: "<path>: <icon file name>" or "<path>: none".
using System;
using System.IO;
using LogicNP.EZShellExtensions;
using Symeza.Sync;

namespace ExplorerHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var overlays = new OverlayIconExtension[] { new ProomExt1(), new ProomExt2(), new ProomExt3(), new ProomExt4() };
            var icons = new string[overlays.Length];
            for (int i = 0; i < overlays.Length; i++)
            {
                // A handler without an icon is left out, as Explorer does.
                if (!overlays[i].GetOverlayInfo(out icons[i]))
                {
                    icons[i] = null;
                }
            }

            foreach (var arg in args)
            {
                string path = Path.GetFullPath(arg);
                string badge = "none";
                for (int i = 0; i < overlays.Length; i++)
                {
                    if (icons[i] != null && overlays[i].IsMemberOf(path, 0))
                    {
                        badge = Path.GetFileName(icons[i]);
                        break;
                    }
                }
                Console.WriteLine("{0}: {1}", path, badge);
            }
        }
    }
}
