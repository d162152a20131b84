using System;
using System.Runtime.InteropServices;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Sucht ein laufendes COM-Objekt; wo es keine laufenden Objekte gibt (Mono), wird eines erzeugt.
	/// </summary>
	public static class Marshal2
	{
		public static object GetActiveObject(string strProgId)
		{
			try
			{
				return Marshal.GetActiveObject(strProgId);
			}
			catch (NotImplementedException)
			{
				return Microsoft.VisualBasic.Interaction.CreateObject(strProgId);
			}
		}
	}
}
