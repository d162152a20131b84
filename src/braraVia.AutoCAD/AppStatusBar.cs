using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Die Statusleiste des Programms.
	/// </summary>
	public static class AppStatusBar
	{
		public static StatusBarText StatusText { get; } = new StatusBarText();
	}

	/// <summary>
	/// Ein Text in der Statusleiste (ein eigenes Element, das ohne Text verborgen ist).
	/// </summary>
	public class StatusBarText
	{
		private TrayItem _Item;

		public void Show(string strText)
		{
			if (_Item == null)
				Application.StatusBar.TrayItems.Add(_Item = new TrayItem());
			_Item.ToolTipText = strText;
			_Item.Visible = !string.IsNullOrEmpty(strText);
			Application.StatusBar.Update();
		}
	}
}
