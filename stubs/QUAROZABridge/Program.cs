/*
 * Stands in for QUAROZABridge.exe, the program inside the installer, which can't be had here. It
 * talks to the installer only the way MainWindow.xaml.cs expects: its arguments, the two
 * QUAROZA_ACTIVATE_* environment variables, its exit, and JSON files in the shared data folder. It
 * drives no controller screens, sets up neither the DJ app nor the driver and asks no licence
 * server: it never holds a licence and accepts no key, whatever its form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace QUAROZABridge
{
    /// <summary>One row of setup-result.json; the installer adds the full stop and the space.</summary>
    record Step(string Name, string Words, bool Ok);

    static class Program
    {
        /// <summary>
        /// The folder shared with the installer (MainWindow.Data), created by Write if missing.
        /// </summary>
        static string Data => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mirorix Technologies", "QUAROZA Bridge");

        static void Main(string[] args)
        {
            switch (args.Length == 0 ? null : args[0])
            {
                case "--setup":
                    Write("setup-result.json", new
                    {
                        Steps = new[]
                        {
                            Agreement(),
                            new Step("DJ app and driver", "This stand-in of the program set up nothing of the DJ app and the driver.", false)
                        }
                    });
                    break;
                case "--license":
                    Write("license-result.json", new { Ok = true, Activated = false, Words = "This computer is not activated." });
                    break;
                case "--activate":
                    string key = Environment.GetEnvironmentVariable("QUAROZA_ACTIVATE_KEY") ?? "";
                    string name = Environment.GetEnvironmentVariable("QUAROZA_ACTIVATE_NAME") ?? Environment.MachineName;
                    Write("license-result.json", new
                    {
                        Ok = true, Activated = false,
                        Words = key.Length == 0 ? "Enter your licence key to activate this computer."
                            : $"The key was not accepted for \"{name}\": this stand-in of the program activates no computer."
                    });
                    break;
                case "--quit":
                    foreach (var other in Process.GetProcessesByName("QUAROZABridge"))
                        using (other)
                            if (other.Id != Environment.ProcessId)
                                try { other.Kill(); } catch { /* already gone */ }
                    break;
                case null:
                    // What Finish starts: it stays running, driving nothing, until a --quit ends it.
                    Thread.Sleep(Timeout.Infinite);
                    break;
            }
        }

        /// <summary>
        /// Reports what agreement.json, written by the installer's RecordAgreement, says was
        /// accepted, or that no agreement is recorded.
        /// </summary>
        static Step Agreement()
        {
            string file = Path.Combine(Data, "agreement.json");
            if (!File.Exists(file)) return new Step("Licence agreement", "No agreement to the licence is recorded.", false);
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            return new Step("Licence agreement", $"The terms of {doc.RootElement.GetProperty("terms_version").GetString()}"
                + $" were accepted at {doc.RootElement.GetProperty("accepted_at").GetString()}.", true);
        }

        /// <summary>Writes value as camel-case JSON into the shared data folder.</summary>
        static void Write(string file, object value)
        {
            Directory.CreateDirectory(Data);
            File.WriteAllText(Path.Combine(Data, file), JsonSerializer.Serialize(value, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        }
    }
}
