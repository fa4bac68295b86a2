using NativeIO;

namespace MainApp.Library.Native
{
    // IOCTL control codes used for the drive's removal policy
    public static class PolicyIOCTLs
    {
        // For getting and setting the hard drive's cache options (write back and read cache)
        public static readonly int IOCTL_DISK_GET_CACHE_INFORMATION = Ioctl.CTL_CODE(FILE_DEVICE.DISK, 0x0035, METHOD.BUFFERED, FILE.READ_ACCESS);
        /// <summary>
        /// Setting requires a handle opened with both read and write access. The GET code above
        /// needs read access only.
        /// </summary>
        public static readonly int IOCTL_DISK_SET_CACHE_INFORMATION = Ioctl.CTL_CODE(FILE_DEVICE.DISK, 0x0036, METHOD.BUFFERED, FILE.READ_ACCESS | FILE.WRITE_ACCESS);


        // For getting and setting the hard drive's cache settings
        public static readonly int IOCTL_DISK_GET_CACHE_SETTING = Ioctl.CTL_CODE(FILE_DEVICE.DISK, 0x0038, METHOD.BUFFERED, FILE.READ_ACCESS);
        public static readonly int IOCTL_DISK_SET_CACHE_SETTING = Ioctl.CTL_CODE(FILE_DEVICE.DISK, 0x0039, METHOD.BUFFERED, FILE.READ_ACCESS | FILE.WRITE_ACCESS);

        /// <summary>
        /// ANY_ACCESS lets hot-plug info be read through a handle opened without read or write
        /// rights, unlike the SET code below.
        /// </summary>
        public static readonly int IOCTL_STORAGE_GET_HOTPLUG_INFO = Ioctl.CTL_CODE(FILE_DEVICE.MASS_STORAGE, 0x0305, METHOD.BUFFERED, FILE.ANY_ACCESS);
        public static readonly int IOCTL_STORAGE_SET_HOTPLUG_INFO = Ioctl.CTL_CODE(FILE_DEVICE.MASS_STORAGE, 0x0306, METHOD.BUFFERED, FILE.READ_ACCESS | FILE.WRITE_ACCESS);

    }
}
