using System;
using System.Windows.Forms;

namespace SCServerumzug
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Serverumzug schließt sich schon im Konstruktor bei einer Einzelplatzinstallation
            Serverumzug form = new Serverumzug();
            if (!form.IsDisposed) Application.Run(form);
        }
    }
}
