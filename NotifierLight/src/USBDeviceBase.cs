using System;
using HidSharp;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;

namespace NotifierLight
{
    /// <summary>
    /// Base class for USB devices based on a HID class
    /// </summary>
    abstract class USBDeviceBase : IDevice
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(USBDeviceBase));

        /// <summary>
        ///  The connection status of this device
        /// </summary>
        protected bool Connected { get => fConnected; private set => fConnected = value; }

        bool fConnected;

        /// <summary>
        /// The cryptic name of this device. Use the Text-Element for a 
        /// descriptive text.
        /// </summary>
        [Description("Type/Product name of this device")]
        public string Type { get => fType; protected set => fType = value; }

        string fType;


        /// <summary>
        /// The Manufacturer of this Device
        /// </summary>
        [Description("Who produced this device?")]
        public string Manufacturer
        {
            get
            {
                return fDevice.Manufacturer;
            }
        }


        /// <summary>
        /// The device ID of this device
        /// </summary>
        [Description("Device path of this device")]
        public string Id
        {
            get
            {
                return fDevice.DevicePath;
            }
        }

        string fText;

        [Category("Appearance"), Description("Set a individual text for the device"), Browsable(true)]
        public string Text { get => fText; set => fText = value; }


        #region --- declarations ---

        HidDevice fDevice;
        HidStream fStream;

        object fLock = new object();

        #endregion

        protected USBDeviceBase(HidDevice aDevice, string aName)
        {
            log4net.Config.XmlConfigurator.Configure();
            fDevice = aDevice;
            Type = aName;
        }


        public virtual bool Connect()
        {
            if (Connected) return false;
            try
            {
                fStream = fDevice.Open();
                Connected = true;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Writes data to the USB device from std IO
        /// </summary>
        /// <param name="data">Data to be written</param>
        protected void Write(Byte[] data)
        {
            try
            {
                // Write errors are swallowed, so callers get no failure signal.
                fStream.Write(data);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the actual color mode of the device, or -1 if it
        /// could not be read.
        /// </summary>
        /// <returns></returns>
        public int GetMode()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                Byte[] trbuf = new Byte[2];
                // The first byte selects feature report 4, and the device fills in the mode at
                // index 1.
                trbuf[0] = 0x04;
                fStream.GetFeature(trbuf);
                return trbuf[1];
            }
            catch
            {
                // This also covers a stream that was never opened.
                return -1;
            }
        }

        /// <summary>
        /// Writes data to the USB device through a std HID channel.
        /// </summary>
        /// <param name="data">data</param>
        protected void WriteFeatureData(byte[] data)
        {
            // Feature reports must be exactly MaxFeatureReportLength bytes, so shorter data is
            // zero-padded and longer data is truncated. For example, 3 bytes with a maximum of 9
            // are sent as 9 bytes, the last 6 zero.
            if (data.Length != fDevice.MaxFeatureReportLength)
            {
                byte[] buf = new byte[fDevice.MaxFeatureReportLength];
                Array.Copy(data, buf, Math.Min(data.Length, fDevice.MaxFeatureReportLength));
                data = buf;
            }

            try
            {
                Debug.WriteLine("Try SetFeature");
                log.Debug(" - Try SetFeature");
                fStream.SetFeature(data);
                System.Threading.Thread.Sleep(20);
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception exp)
            {
                // Up to three reconnect attempts, 500 ms apart. The loop stops at the first
                // successful send. If all three fail, the data is dropped without an exception.
                for (int n = 0; n < 3; n++)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(500);
                        Debug.WriteLine(exp.Message);
                        Debug.WriteLine(exp.GetType().Name);
                        Debug.WriteLine("Retry SetFeature");
                        log.Debug(" - Retry SetFeature");
                        fStream.Close();
                        // Connect() returns false while Connected is true, so the flag must be
                        // cleared first or the stream would not be reopened.
                        Connected = false;
                        Connect();
                        fStream.SetFeature(data);
                        break;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Shut the device down
        /// </summary>
        public virtual void Disconnect()
        {
            if (!Connected) return;
            try
            {
                lock (fLock)
                {
                    // The light is switched off before the stream closes. The lock keeps a
                    // concurrent SetColor from running between these steps. If DoSetColor throws,
                    // the stream stays open and Connected stays true.
                    DoSetColor(Color.Black);
                    fStream.Close();
                    Connected = false;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the color of the LED
        /// </summary>
        /// <param name="c">Color to be shown</param>
        public void SetColor(Color c)
        {
            lock (fLock)
            {
                // Colours set while disconnected are ignored and not queued.
                if (Connected)
                {
                    DoSetColor(c);
                    log.Debug("Color: " + c.ToString());
                }
            }
        }

        public abstract void DoSetColor(Color color);
    }
}
