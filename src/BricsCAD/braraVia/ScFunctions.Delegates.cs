/*
 * Declares two private void delegate types in the partial ScFunctions class, one taking no
 * arguments and one taking an int position.
 */
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = System.Exception;
using System;
using System.Web;
using System.Windows.Forms;
using braraVia.AutoCAD;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace braraVia
{
   public partial class ScFunctions : Teigha.Runtime.IExtensionApplication
   {
      private delegate void MethodInvoker1();
      private delegate void MethodInvoker2(int nPos);
   }
}
