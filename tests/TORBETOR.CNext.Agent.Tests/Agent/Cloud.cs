using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.Tests.IoTClient;

namespace TORBETOR.CNext.Agent.Tests.Agent
{
    /// <summary>
    /// The CloudStandIn program on a mosquitto of its own, with a copy of its sample state; commands
    /// are typed on its input and what it prints is read line by line.
    /// </summary>
    public sealed class Cloud : IDisposable
    {
        private readonly Mosquitto _broker = new Mosquitto();
        private readonly string _state = Path.GetTempFileName();
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly Process _process;

        public Cloud()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // Its sync dates put back, so that a "sync" command's now is later than them on any clock.
            File.WriteAllText(_state, File.ReadAllText(Path.Combine(folder, "cloud-state.json")).Replace("2026-01-01", "2000-01-01"));
            _process = Process.Start(new ProcessStartInfo("mono", $"CloudStandIn.exe {_state} ws://{Link}/mqtt")
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            _process.OutputDataReceived += (s, e) => _lines.Add(e.Data ?? "");
            _process.BeginOutputReadLine();
            WaitFor("Commands:");
        }

        public string Link => "127.0.0.1:" + _broker.WebSocketPort;

        public void Type(string command) => _process.StandardInput.WriteLine(command);

        /// <summary>The next printed line holding every text; the lines before it are passed over.</summary>
        public string WaitFor(params string[] texts)
        {
            while (_lines.TryTake(out var line, 10000))
            {
                if (texts.All(line.Contains)) return line;
            }

            throw new TimeoutException("The cloud printed no line with " + string.Join(" and ", texts));
        }

        /// <summary>The JSON of the next message received on a topic ending with this.</summary>
        public JObject Received(string topic)
        {
            var line = WaitFor("<- ", topic + ": ");
            return JObject.Parse(line.Substring(line.IndexOf(topic + ": ", StringComparison.Ordinal) + topic.Length + 2));
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }

            _broker.Dispose();
            File.Delete(_state);
        }
    }
}
