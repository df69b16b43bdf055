/*
 * Plugin factory whose sequences mirror the average screen color onto a device. Start launches a
 * background thread that loops capture-then-set, and it returns the thread's Abort as the way to
 * stop it.
 */
using System;
using System.Threading;
using System.Drawing;

namespace PlugIn_Ambi
{
    class AmbilightFactory : NotifierLight.ILightSequenceFactory, NotifierLight.IPluginMetadata
    {
        public NotifierLight.LightSequence CreateSequence()
        {
            return new Ambilight();
        }

        string NotifierLight.IPluginMetadata.Name { get { return "Ambilight"; } }
        string NotifierLight.IPluginMetadata.Description { get { return "Shows the average screen color on the LED device"; } }
        string NotifierLight.IPluginMetadata.Author { get { return "Alex Example"; } }
        string NotifierLight.IPluginMetadata.Version { get { return "0.1.3.3.7"; } }


        private class Ambilight : NotifierLight.LightSequence
        {
            public override NotifierLight.StopSequenceDelegate Start(NotifierLight.IDevice targetDevice)
            {
                Thread ambiLightThread = new Thread(ThreadProc);
                // Being a background thread, a running sequence never keeps the process alive.
                ambiLightThread.IsBackground = true;
                ambiLightThread.Start(targetDevice);
                // Calling the returned delegate aborts the thread, which is the loop's only
                // planned exit.
                return ambiLightThread.Abort;
            }

            void ThreadProc(object state)
            {
                NotifierLight.IDevice targetDevice = (NotifierLight.IDevice)state;

                while (true)
                {
                    // There is no delay between passes, so each capture's duration paces the
                    // updates.
                    System.Drawing.Color average = NotifierLight.ScreenCapture.GetAverageColor();
                    targetDevice.SetColor(average);
                }
            }

            public override string Name
            {
                get { return "Ambilight"; }
            }
        }
    }
}
