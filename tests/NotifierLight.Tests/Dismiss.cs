using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace NotifierLight.Tests
{
    /// <summary>
    /// Closes the program's dialogs, as a user would, while it is not disposed: the message boxes,
    /// or the windows of a title after an action of the user's on them.
    /// </summary>
    class Dismiss : IDisposable
    {
        volatile bool fDone;

        public static Dismiss MessageBoxes(Action<Form> action = null)
        {
            return Forms(f => f.GetType().Name == "MessageBoxForm", action);
        }

        public static Dismiss Forms(Func<Form, bool> match, Action<Form> action)
        {
            var d = new Dismiss();
            new Thread(() =>
            {
                while (!d.fDone)
                {
                    Thread.Sleep(200);
                    if (d.fDone) break;
                    foreach (var form in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.Visible && match(f)))
                        form.BeginInvoke((MethodInvoker)(() =>
                        {
                            if (action != null) action(form);
                            form.Close();
                        }));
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
