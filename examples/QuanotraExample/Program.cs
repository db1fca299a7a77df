/*
 * Runs the driver's steps once, in a fixed order, and lists each step's result in a window. A
 * second copy of the program only activates the running instance and exits. The same title
 * constant goes to QuanotraInstance and to the form's Text. FormaRezultate answers
 * QuanotraInstance.MessageID by restoring and activating itself.
 */
using System;
using System.Windows.Forms;
using Quanotra;

namespace QuanotraExample
{
    /// <summary>
    /// Exemplu: foloseste driverul asa cum il foloseste un program de vanzare
    /// </summary>
    static class Program
    {
        private const string eventName = "QuanotraExample";
        private const string windowTitle = "QuanotraExample";

        [STAThread]
        static void Main(string[] args)
        {
            // The using block spans Application.Run, so the instance is disposed only after the
            // window closes.
            using (QuanotraInstance instance = new QuanotraInstance(eventName, windowTitle))
            {
                if (instance.IsRunning)
                {
                    instance.Activate();
                    return;
                }

                QuanotraDrv drv = new QuanotraDrv();
                ListBox rezultate = new ListBox();
                rezultate.Dock = DockStyle.Fill;

                // Return values are listed without checks, so a false result never stops the later
                // steps.
                rezultate.Items.Add("IncarcaSetari: " + drv.IncarcaSetari());
                // A command-line argument replaces Fisier before the file is read; otherwise its
                // current value is used.
                if (args.Length > 0)
                    drv.Fisier = args[0];
                rezultate.Items.Add("AddFisierLaComenzi(" + drv.Fisier + "): " + drv.AddFisierLaComenzi());
                rezultate.Items.Add("TestComm: " + drv.TestComm());
                rezultate.Items.Add("GetIdSerial: [" + drv.GetIdSerial() + "]");
                rezultate.Items.Add("TrimiteComenzi: " + drv.TrimiteComenzi());

                FormaRezultate forma = new FormaRezultate();
                forma.Text = windowTitle;
                forma.Width = 600;
                forma.Controls.Add(rezultate);
                Application.Run(forma);
            }
        }
    }

    /// <summary>
    /// Fereastra cu rezultatele; o a doua copie a programului o aduce in fata
    /// </summary>
    class FormaRezultate : Form
    {
        protected override void WndProc(ref Message m)
        {
            // Only this message restores and activates the window, and base.WndProc still runs for
            // every message.
            if (m.Msg == QuanotraInstance.MessageID)
            {
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                Activate();
            }
            base.WndProc(ref m);
        }
    }
}
