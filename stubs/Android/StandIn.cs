// Stand-in for the phone itself (not an Android API): the device folder that stands for the phone's
// storage, and the native UI (dialogs, toasts, pickers, prompts) that the text screen shows.
// The library stand-ins in stubs/ call these; the text screen prints them and the user's `tap` answers them.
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
