/*
 * Registers the slider with the SMath Studio plugin host. A "Controls" > "Slider" menu entry and
 * CreateNew both build a SliderRegion from the session profile, TagName and RegionType identify
 * it, and a context-menu "Settings..." entry opens its settings dialog. No clipboard formats are
 * supported, and the drag-and-drop file list stays null until Initialize sets it to an empty
 * array.
 */
using System;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;

namespace SliderRegion
{
	public class Implementer : IPluginCustomRegion
	{
#region Menu

		public MenuButton[] GetMenuItems(SessionProfile sessionProfile)
		{
            MenuButton button = new MenuButton("Controls");

            MenuButton newButton = new MenuButton("Slider", AddRegion);
			newButton.Behavior = MenuButtonBehavior.NotSaved;
            newButton.Icon = Graphics.Specifics.BitmapFromNativeImage(Resources.menu);
            button.AppendChild(newButton);

			return new MenuButton[]{button};
		}
        public RegionBase CreateNew(SessionProfile sessionProfile) {
            return new SliderRegion(sessionProfile);
        }

        public MenuButton[] GetContextMenuItems(MenuContext context)
		{
            MenuButton button = new MenuButton("Settings...", delegate(MenuButtonArgs args) {
                // The cast yields null for any other region, so the entry then does nothing.
                SliderRegion region = args.CurrentRegion as SliderRegion;
				if(region != null)
					region.SettingsDialog();
            });

			return new MenuButton[]{button};
		}

		#endregion

#region TagName
		public string TagName
		{
			get { return "slider"; }
		}
#endregion

#region DragAndDropFileTypes

		private DragAndDropFileType[] dragAndDropFileTypes;
		public DragAndDropFileType[] DragAndDropFileTypes
		{
			get { return this.dragAndDropFileTypes; }
		}

#endregion

#region SupportedClipboardFormats

		public string[] SupportedClipboardFormats
		{
			get { return new string[0]; }
		}

#endregion

#region IPlugin Members

		public void Initialize()
		{
			this.dragAndDropFileTypes = new DragAndDropFileType[0];
		}

		public void Dispose()
		{ }
		#endregion

		public Type RegionType
		{
			get { return typeof(SliderRegion); }
		}

		#region [ Menu item callbacks ]

		private void AddRegion(MenuButtonArgs args)
		{
			// The new region is handed back to the host through args.CurrentRegion.
			args.CurrentRegion = new SliderRegion(args.SessionProfile);
		}
		#endregion
	}
}
