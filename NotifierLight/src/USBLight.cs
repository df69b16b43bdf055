using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using HidSharp;

namespace NotifierLight
{
    /// <summary>
    /// The USB HID notifier lamp: one feature report sets its colour.
    /// </summary>
    class USBLight : USBDeviceBase
    {
        /// <summary>
        /// The lamp's USB ids; these are placeholders to set to the lamp's own.
        /// </summary>
        public const int VendorId = 0x16C0;
        public const int ProductId = 0x05DF;

        /// <summary>
        /// Feature report layout: report id, then red, green and blue, one byte each.
        /// </summary>
        public const byte ColorReportId = 0x01;

        public USBLight(HidDevice aDevice) : base(aDevice, "USB Notifier Light")
        {
        }

        public override void DoSetColor(Color color)
        {
            WriteFeatureData(new byte[] { ColorReportId, color.R, color.G, color.B });
        }
    }

    /// <summary>
    /// Lists the USB lamps plugged in, through HidSharp.
    /// </summary>
    class USBLightFactory : IDeviceFactory
    {
        private readonly Dictionary<string, USBLight> fDevices = new Dictionary<string, USBLight>();

        public IEnumerable<IDevice> DiscoverDevices()
        {
            IEnumerable<HidDevice> found;
            try
            {
                found = DeviceList.Local.GetHidDevices(USBLight.VendorId, USBLight.ProductId).ToList();
            }
            catch
            {
                // No HID access on this system: no USB lamp.
                found = new HidDevice[0];
            }
            // The same lamp stays the same object, so its connection and settings are kept.
            lock (fDevices)
                return found.Select(d =>
                {
                    USBLight light;
                    if (!fDevices.TryGetValue(d.DevicePath, out light))
                        fDevices[d.DevicePath] = light = new USBLight(d);
                    return light;
                }).ToList();
        }

        public IDevice GetDeviceById(string id)
        {
            return DiscoverDevices().FirstOrDefault(d => d.Id == id);
        }
    }
}
