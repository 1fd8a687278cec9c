/*
 * Produces a per-device identifier once per process and caches it in a static field. It reads a
 * platform-specific hardware or OS identifier, salts and hashes it, and prefixes a letter for the
 * platform. Manager sends this value with its licence requests.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Once.UserBase;

public class MachineId
{
    private static string MACHINE_ID = ""; // unique identification generated for the device - this is salted!

    public static string Get(string salt = "Once.Salt")
    {
        // Once a value is cached it is returned as is, so passing a different salt on a later call
        // has no effect.
        if (!String.IsNullOrEmpty(MachineId.MACHINE_ID)) return MachineId.MACHINE_ID;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.FileName = "ioreg";
                proc.StartInfo.Arguments = "-d2 -c IOPlatformExpertDevice";
                proc.Start();
                // Takes the text between the IOPlatformUUID key and the next quote in the ioreg
                // output; if the key is missing, indexing [1] throws and the catch sets the fixed
                // fallback.
                MachineId.MACHINE_ID = "M:" + HashString(proc.StandardOutput.ReadToEnd().Split(new string[] { "\"IOPlatformUUID\" = \"" }, StringSplitOptions.None)[1].Split(new string[] { "\"" }, StringSplitOptions.None)[0].Trim(), salt);
                proc.WaitForExit();
            }
            catch
            {
                MachineId.MACHINE_ID = "macOS";
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {
                Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        FileName = "powershell",
                        Arguments = "-Command \"(Get-ItemProperty -Path 'HKLM:\\SOFTWARE\\Microsoft\\Cryptography').MachineGuid\""
                    }
                };
                proc.Start();
                string data = proc.StandardOutput.ReadToEnd().Trim();
                // If PowerShell prints nothing, HashString returns empty and the ID is just the
                // prefix, which is still cached.
                MachineId.MACHINE_ID = "W:" + HashString(data, salt);
                proc.WaitForExit();
            }
            catch
            {
                MachineId.MACHINE_ID = "Windows";
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            string homeFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string machineId = "";

            var paths = new List<string> { "/etc/machine-id", "/var/lib/dbus/machine-id" };

            foreach (var p in paths)
            {
                if (File.Exists(p))
                {
                    machineId = File.ReadAllText(p);
                    break;
                }
            }

            // The home folder is mixed in, so two user accounts on one machine get different IDs;
            // if neither machine-id file exists, only the folder is hashed.
            MachineId.MACHINE_ID = "L:" + HashString(homeFolder + " @ " + machineId, salt);
        }
        else
        {
            MachineId.MACHINE_ID = "?? Computer";
        }

        return MachineId.MACHINE_ID;
    }

    private static string HashString(string text, string salt = "")
    {
        if (String.IsNullOrEmpty(text)) return String.Empty;

        // Returns the SHA-256 of text plus salt as 64 lowercase hex characters, with the
        // BitConverter dashes removed.
        return BitConverter.ToString(SHA256.HashData(Encoding.UTF8.GetBytes(text + salt))).Replace("-", String.Empty).ToLower();
    }
}
