using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public static class CrossPlatformSavePicker
{
    // macOS: native bridge. Returned C string is freed with Marshal.FreeHGlobal.
    [DllImport("MacFileBrowser", EntryPoint = "SaveMacFileDialog")]
    private static extern IntPtr SaveMacFileDialog(
        string title, string defaultName, string allowedExtension);

    /// <summary>
    /// Shows the native macOS save dialog and hands a stream to the chosen file (or null if cancelled).
    /// </summary>
    public static void SaveFile(
        string title,
        string defaultName,
        string extension,
        Action<Stream> onStreamReady)
    {
        // Strips a leading dot so ".csv" and "csv" both reach the native dialog as "csv". A null
        // extension becomes an empty one.
        extension = (extension ?? "").TrimStart('.');
        string path = SaveMacFilePicker(title, defaultName, extension);
        // A cancelled or failed dialog passes null to the callback. Otherwise File.Create
        // truncates any existing file and the callback owns the stream.
        onStreamReady?.Invoke(string.IsNullOrEmpty(path) ? null : File.Create(path));
    }

    private static string SaveMacFilePicker(string title, string defaultName, string extension)
    {
        try
        {
            IntPtr ptr = SaveMacFileDialog(title, defaultName, extension); // extension without dot (e.g. "csv")
            if (ptr != IntPtr.Zero)
            {
                // The string must be copied out before the native buffer is released.
                string path = Marshal.PtrToStringAnsi(ptr);
                Marshal.FreeHGlobal(ptr);
                return path;
            }
        }
        catch (DllNotFoundException ex)
        {
            Debug.LogError(
                $"[CrossPlatformSavePicker] macOS plugin missing: {ex.Message}. " +
                "Build MacFileBrowser.bundle via Assets/Plugins/macOS/build_macos_plugin.sh and make sure it " +
                "is placed in Assets/Plugins/macOS/.");
        }
        // Reached both when the user cancels (null pointer) and when the plugin is missing.
        return null;
    }
}
