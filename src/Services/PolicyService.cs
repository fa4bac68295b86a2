/*
 * Reads and changes a disk's removal policy by sending storage IOCTLs to its device handle.
 * GetValue reads the hotplug info and maps its DeviceHotplug flag to quick removal or performance.
 * SetValue writes that flag, then sets the write cache to the opposite setting. IsDiskSupported
 * rejects offline disks and disks whose removal policy expects no removal. Each call opens its own
 * device handle and a native buffer sized to the structure, and using blocks release both.
 */
using System.Management;
using System.Runtime.InteropServices;
using Devices;
using Storage;
using NativeIO;
using RocketApp.Attributes;
using RocketHelpers;
using MainApp.Helpers;
using MainApp.Library.Native;

namespace MainApp.Services
{
    [Singleton]
    public class PolicyService
    {
        public PolicyService()
        {
        }

        public PolicyValue GetValue(IDisk disk)
        {
            using (var f = NativeFile.OpenDevice(disk.FilePath, NativeFile.DeviceAccess.Read | NativeFile.DeviceAccess.Write))
            using (var m = HGlobal.Alloc(Marshal.SizeOf(typeof(STORAGE_HOTPLUG_INFO))))
            {
                // Input is null, so this is a query. The driver writes a STORAGE_HOTPLUG_INFO into
                // m for the next line to read.
                f.DeviceIoControl(PolicyIOCTLs.IOCTL_STORAGE_GET_HOTPLUG_INFO, null, m);
                var hotplugInfo = m.PtrToStructure<STORAGE_HOTPLUG_INFO>();

                // DeviceHotplug true maps to OptimizedForQuickRemoval. False maps to
                // OptimizedForPerformance.
                if (hotplugInfo.DeviceHotplug)
                {
                    return PolicyValue.OptimizedForQuickRemoval;
                }
                else
                {
                    return PolicyValue.OptimizedForPerformance;
                }
            }
        }

        public bool IsDiskSupported(IDisk disk)
        {
            if(disk.IsOnline == false)
            {
                return false;
            }
            // An online disk is still rejected when its removal policy is EXPECT_NO_REMOVAL.
            if(disk.DiskInterface.Device.RemovalPolicy == CM_REMOVAL_POLICY.EXPECT_NO_REMOVAL)
            {
                return false;
            }
            return true;
        }

        public void SetValue(IDisk disk, PolicyValue newValue)
        {
            using (var f = NativeFile.OpenDevice(disk.FilePath, NativeFile.DeviceAccess.Read | NativeFile.DeviceAccess.Write))
            {
                using (var m = HGlobal.Alloc(Marshal.SizeOf(typeof(STORAGE_HOTPLUG_INFO))))
                {
                    // The current structure is read first so that every field except DeviceHotplug
                    // is sent back with its existing value.
                    f.DeviceIoControl(PolicyIOCTLs.IOCTL_STORAGE_GET_HOTPLUG_INFO, null, m);

                    var hotplugInfo = m.PtrToStructure<STORAGE_HOTPLUG_INFO>();

                    if (newValue == PolicyValue.OptimizedForPerformance)
                    {
                        hotplugInfo.DeviceHotplug = false;
                        // The modified copy must be written back into the buffer before the SET
                        // call, or the driver would receive the unchanged bytes.
                        m.StructureToPtr(hotplugInfo);
                        f.DeviceIoControl(PolicyIOCTLs.IOCTL_STORAGE_SET_HOTPLUG_INFO, m);
                    }
                    else
                    {
                        hotplugInfo.DeviceHotplug = true;
                        m.StructureToPtr(hotplugInfo);
                        f.DeviceIoControl(PolicyIOCTLs.IOCTL_STORAGE_SET_HOTPLUG_INFO, m);
                    }
                }
                using (var m = HGlobal.Alloc(Marshal.SizeOf(typeof(DISK_CACHE_INFORMATION))))
                {
                    try
                    {
                        f.DeviceIoControl(PolicyIOCTLs.IOCTL_DISK_GET_CACHE_INFORMATION, null, m);

                        var cacheInfo = m.PtrToStructure<DISK_CACHE_INFORMATION>();

                        // Performance enables the write cache and quick removal disables it, so
                        // the cache always follows the opposite of the hotplug flag.
                        if (newValue == PolicyValue.OptimizedForPerformance)
                        {
                            cacheInfo.WriteCacheEnabled = true;
                            m.StructureToPtr(cacheInfo);
                            f.DeviceIoControl(PolicyIOCTLs.IOCTL_DISK_SET_CACHE_INFORMATION, m);
                        }
                        else
                        {
                            cacheInfo.WriteCacheEnabled = false;
                            m.StructureToPtr(cacheInfo);
                            f.DeviceIoControl(PolicyIOCTLs.IOCTL_DISK_SET_CACHE_INFORMATION, m);
                        }
                    }
                    catch{

                    }
                }
            }
        }
    }
}
