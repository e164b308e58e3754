/*
 * Adds a slider region to the host. GetMenuItems builds a "Controls" menu whose "Slider" entry
 * places a new SliderRegion as the current region, and CreateNew returns a fresh SliderRegion for
 * the given session. The context menu offers "Settings..." for a SliderRegion. TagName gives the
 * region's tag as "slider". Dependences and DragAndDropFileTypes return null until Initialize has
 * filled them.
 */
using System;
using SMath.Control;
using SMath.Manager;
using System.Windows.Forms;
using SMath.Math.Numeric;
using System.Drawing;

namespace SliderRegion
{
    public class Implementer: IPluginCustomRegion
    {
        public MenuButton[] GetMenuItems(SessionProfile sessionProfile)
        {
            MenuButton mb = new MenuButton("Controls");
            MenuButton ab = new MenuButton("Slider", AddRegion);
            ab.Behavior = MenuButtonBehavior.NoCheck;
            ab.Icon = Resources.menu;
            mb.AppendChild(ab);
            return new MenuButton[] { mb };
        }

        private void AddRegion(MenuButtonArgs args)
        {
            args.CurrentRegion = new SliderRegion(args.SessionProfile);
        }

        public RegionBase CreateNew(SessionProfile sessionProfile)
        {
            return new SliderRegion(sessionProfile);
        }

        public MenuButton[] GetContextMenuItems(MenuContext context)
        {
            MenuButton mb = new MenuButton("Settings...", delegate(MenuButtonArgs args)
            {
                SliderRegion c = args.CurrentRegion as SliderRegion;
                // The as-cast yields null for any other kind of region, so the context entry does
                // nothing unless the current region is a SliderRegion.
                if (c != null)
                {
                    c.SettingsDialog();
                }
            });
            return new MenuButton[] { mb };
        }
        public string TagName { get { return "slider"; } }

        public DragAndDropFileType[] DragAndDropFileTypes
        {
            get { return _DragAndDropFileTypes; }
        }

        public string[] SupportedClipboardFormats
        {
            // No clipboard formats are supported; each read returns a new empty array.
            get { return new string[] { }; }
        }

        public void Initialize()
        {
            // Fills the arrays behind Dependences and DragAndDropFileTypes; the drag-and-drop list
            // stays empty.
            _Dependences = new AssemblyInfo[] { 
                new AssemblyInfo("SMath Studio", new Version(0, 98), new Guid("a37cba83-b69c-4c71-9992-55ff666763bd"))
            };
            _DragAndDropFileTypes = new DragAndDropFileType[] { };
        }

        AssemblyInfo[] _Dependences;
        public AssemblyInfo[] Dependences { get { return _Dependences; } }

        public void Dispose()
        {
        }

        DragAndDropFileType[] _DragAndDropFileTypes;
    }
}
