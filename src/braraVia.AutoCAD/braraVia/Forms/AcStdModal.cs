using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia.Forms
{
	/// <summary>
	/// Dialog im Programm: modal über dem Hauptfenster des Programms.
	/// </summary>
	public class AcStdModal : StdModal
	{
		public new DialogResult ShowDialog()
		{
			return Application.ShowModalDialog(this);
		}
	}
}
