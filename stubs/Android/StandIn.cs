// Stand-in for the phone's storage (not an Android API): DeviceFolder, the folder that stands for the phone, with
// the places in it for the app's private files, the camera's images, the address book and what the microphone hears.
// The library stand-ins in stubs/ read and write there.
using System;
using System.IO;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>The folder that stands for the phone (GARVIRIX_DEVICE, default ./device).</summary>
    public static class DeviceFolder
    {
        public static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("GARVIRIX_DEVICE") ?? "device");

        /// <summary>The app's private storage; created on first use.</summary>
        public static string Files => Directory.CreateDirectory(Path.Combine(Root, "files")).FullName;

        /// <summary>Image files the camera and the gallery offer.</summary>
        public static string DCIM => Path.Combine(Root, "DCIM");

        /// <summary>The address book.</summary>
        public static string Contacts => Path.Combine(Root, "contacts.json");

        /// <summary>What the microphone hears.</summary>
        public static string Microphone => Path.Combine(Root, "microphone.aac");
    }
}
