using System;
using System.Linq;
using System.Windows.Forms;
using SMath.Controls;

namespace Example
{
    /// <summary>Does the host's part: loads the plug-in into the stand-in's worksheet window.</summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var plugin = new SliderRegion.Implementer();
            plugin.Initialize();
            if (args.Length == 2 && args[0] == "--viewer")
                Application.Run(new ViewerWindow(plugin, args[1]));
            else
                Application.Run(new WorksheetWindow(plugin, args.FirstOrDefault()));
        }
    }
}
