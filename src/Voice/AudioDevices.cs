/*
 * Lists the active microphones and outputs through NAudio's MMDevice API for the pickers in the
 * settings and the tray, finds an output by id for Sounds, and opens the Windows pages for sound
 * devices and microphone privacy. Any failure of the device API gives an empty list or null, so
 * the callers fall back to the system default.
 */
using System.Diagnostics;
using NAudio.CoreAudioApi;
using Tyrypyry.Core;

namespace Tyrypyry.Voice;

/// Микрофоны и устройства вывода Windows.
public static class AudioDevices
{
    /// <summary>An endpoint: its MMDevice id (what settings store) and its friendly name.</summary>
    public sealed record Device(string Id, string Name);

    /// <summary>Active capture endpoints (microphones), in the order Windows lists them.</summary>
    public static List<Device> Inputs() => List(DataFlow.Capture);

    /// <summary>Active render endpoints (speakers, headphones).</summary>
    public static List<Device> Outputs() => List(DataFlow.Render);

    private static List<Device> List(DataFlow flow)
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            var result = new List<Device>();
            foreach (var d in enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active))
                using (d) result.Add(new Device(d.ID, d.FriendlyName));
            return result;
        }
        catch (Exception ex)
        {
            Log.Write($"звук: устройства не прочитаны: {ex.Message}");
            return [];
        }
    }

    /// <summary>
    /// The active output with this id; null for "" (the default output) or a device that is gone.
    /// The caller disposes it.
    /// </summary>
    public static MMDevice? OutputById(string id) => ById(id, DataFlow.Render);

    /// <summary>The active microphone with this id; null for "" or a device that is gone.</summary>
    public static MMDevice? InputById(string id) => ById(id, DataFlow.Capture);

    private static MMDevice? ById(string id, DataFlow flow)
    {
        if (string.IsNullOrEmpty(id)) return null;
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            var device = enumerator.GetDevice(id);
            if (device.DataFlow == flow && device.State == DeviceState.Active) return device;
            device.Dispose();
        }
        catch (Exception ex)
        {
            Log.Write($"звук: устройство {id} недоступно: {ex.Message}");
        }
        return null;
    }

    /// <summary>Параметры → Система → Звук.</summary>
    public static void OpenSoundSettings() => OpenUri("ms-settings:sound");

    /// <summary>Параметры → Конфиденциальность → Микрофон (доступ приложений к микрофону).</summary>
    public static void OpenMicrophonePrivacy() => OpenUri("ms-settings:privacy-microphone");

    private static void OpenUri(string uri)
    {
        try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); }
        catch (Exception ex) { Log.Write($"не открылось {uri}: {ex.Message}"); }
    }
}
