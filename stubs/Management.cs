// Stand-in for WMI (System.Management), which this machine lacks: only what WaterMark.cs calls.
// Win32_DesktopMonitor gives one monitor whose PixelsPerXLogicalInch is the logical DPI that
// System.Drawing reports for the screen; any other class has no instances.
using System.Collections.Generic;
using System.Drawing;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            if (className == "Win32_DesktopMonitor")
            {
                using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
                {
                    ManagementObject monitor = new ManagementObject();
                    monitor.Properties["PixelsPerXLogicalInch"] = new PropertyData((int)screen.DpiX);
                    instances.Add(monitor);
                }
            }
            return instances;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        public PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
