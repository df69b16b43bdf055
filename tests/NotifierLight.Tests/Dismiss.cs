using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace NotifierLight.Tests
{
    /// <summary>
    /// Closes the program's message boxes, as a user clicking OK would, while it is not disposed.
    /// </summary>
    class Dismiss : IDisposable
    {
        volatile bool fDone;

        public static Dismiss MessageBoxes()
        {
            var d = new Dismiss();
            new Thread(() =>
            {
                while (!d.fDone)
                {
                    Thread.Sleep(200);
                    foreach (var box in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.GetType().Name == "MessageBoxForm"))
                        box.BeginInvoke((MethodInvoker)box.Close);
                }
            }) { IsBackground = true }.Start();
            return d;
        }

        public void Dispose()
        {
            fDone = true;
        }
    }
}
