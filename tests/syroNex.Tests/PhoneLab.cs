using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The phone's commands share the server's port, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syroNex.Tests
{
    /// <summary>
    /// Runs the README's start: the stand-in server on the app's server_url port, and the stand-in
    /// phone (example.dll) reading a script. Each lab is a fresh phone.
    /// </summary>
    public sealed class PhoneLab : IDisposable
    {
        static readonly string BinDir = AppContext.BaseDirectory.TrimEnd('/');
        static readonly string Config = Path.GetFileName(Path.GetDirectoryName(BinDir));
        public static readonly string Root = Path.GetFullPath(Path.Combine(BinDir, "../../../../.."));

        private Process _server;
        private readonly StringBuilder _serverLog = new StringBuilder();

        public string Storage { get; } = Path.Combine(Path.GetTempPath(), "syronex-" + Guid.NewGuid().ToString("N"));

        public string ServerLog { get { lock (_serverLog) return _serverLog.ToString(); } }

        public int ExitCode { get; private set; }

        /// <summary>
        /// Starts the server with its own data file, or with a copy where edit has changed the text.
        /// </summary>
        public void StartServer(Func<string, string> edit = null)
        {
            var dll = bin("stubs/LanlaviaServer", "LanlaviaServer.dll");
            var args = "--port 5080";
            if (edit != null)
            {
                Directory.CreateDirectory(Storage);
                var data = Path.Combine(Storage, "data.json");
                File.WriteAllText(data, edit(File.ReadAllText(Path.Combine(Path.GetDirectoryName(dll), "data.json"))));
                args += " --data " + data;
            }
            _server = start(dll, args);
            var ready = new ManualResetEventSlim();
            _server.OutputDataReceived += (s, e) =>
            {
                lock (_serverLog) _serverLog.AppendLine(e.Data);
                if (e.Data != null && e.Data.StartsWith("listening on")) ready.Set();
            };
            _server.BeginOutputReadLine();
            Assert.True(ready.Wait(30000), "the server did not start");
        }

        /// <summary>
        /// Runs the phone on this lab's storage with the script's lines as its input, and gives
        /// back all that it printed once it has ended.
        /// </summary>
        public string Run(string script, string options = "")
        {
            using var phone = start(bin("example", "example.dll"), $"--storage {Storage} {options}");
            var output = phone.StandardOutput.ReadToEndAsync();
            phone.StandardInput.Write(script.Replace("\r", "").Trim() + "\n");
            phone.StandardInput.Close();
            Assert.True(phone.WaitForExit(180000), "the phone did not end");
            ExitCode = phone.ExitCode;
            return output.Result;
        }

        private static string bin(string project, string dll)
        {
            return Path.Combine(Root, project, "bin", Config, "net10.0", dll);
        }

        private static Process start(string dll, string args)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            return Process.Start(info);
        }

        public void Dispose()
        {
            if (_server != null && !_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit();
            }
            if (Directory.Exists(Storage)) Directory.Delete(Storage, true);
        }
    }
}
