// Stand-in for the sound level meter that the pod calibration reads over HTTP (its remote interface), on port 80 of an address on this machine,
// hearing what the engine plays as a meter on a coupler would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using RALNOFEN.Audio.Visualization;
using RALNOFEN.Mathematics;
using UnityEngine;

namespace StandIn.Server
{
    // Answers, behind Basic credentials (401 otherwise), the requests the program's SoundLevelMeter sends:
    //   PUT  /Remote/Commands/LoadTemplateCommand  {"Value": template}
    //   PUT  /Remote/Setup   {"Parameters": [{"Name", "Value"}...]}        -> kept (Setup)
    //   POST /Remote/Setup   {"ValueDomain": true, "Parameters": [{"Name"}...]}
    //                        -> {"Parameters": [{"Name", "Value", "ValueDomain": [third-octave band labels]}...]}
    //   POST /Remote/Data    {"Parameters": [{"Name": "CPBLACZF(100ms)" | "LACF(100ms)"}]}
    //                        -> {"Parameters": [{"Name", "Value": level*100 per band | broadband level*100}]}
    //   PUT  /Remote/Commands/PauseContinue, /Remote/Commands/Reset
    public sealed class LevelMeter : IDisposable
    {
        // The third-octave bands it measures, as it labels them.
        private static readonly string[] bands =
        {
            "12.5 Hz", "16 Hz", "20 Hz", "25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz", "100 Hz", "125 Hz",
            "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz", "1 kHz", "1.25 kHz",
            "1.6 kHz", "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz", "12.5 kHz",
            "16 kHz", "20 kHz"
        };

        // The engine's output it reads at a time (0.74 s), and the room's noise it reads where less sounds (dB SPL).
        private const int Window = 32768;
        private const double RoomNoise = 30;

        private readonly string address;
        private readonly string authorization;
        private HttpListener listener;

        public LevelMeter(string address, string userName, string password)
        {
            this.address = address;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            Setup["LACZeqLowerFrequency"] = bands[0];
            Setup["LACZeqHigherFrequency"] = bands[bands.Length - 1];
        }

        // The level it reads (dB SPL) for an output of RMS 1: a band reads Sensitivity + 20 log10(the band's RMS).
        public double Sensitivity { get; set; }

        // The setup parameters as last set, by name.
        public ConcurrentDictionary<string, string> Setup { get; } = new ConcurrentDictionary<string, string>();

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://{address}:80/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose() => Stop();

        private async Task Serve()
        {
            HttpListener serving = listener;
            while (serving.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await serving.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            object body = new Dictionary<string, object>();
            try
            {
                JsonElement json;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    json = JsonDocument.Parse(text.Length == 0 ? "{}" : text).RootElement.Clone();
                }
                if (request.Headers["Authorization"] != authorization)
                {
                    status = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Remote\"");
                }
                else
                {
                    switch (request.HttpMethod + " " + request.Url.AbsolutePath)
                    {
                        case "PUT /Remote/Commands/LoadTemplateCommand":
                            json.GetProperty("Value").GetString();
                            break;
                        case "PUT /Remote/Setup":
                            foreach (JsonElement parameter in json.GetProperty("Parameters").EnumerateArray())
                            {
                                Setup[parameter.GetProperty("Name").GetString()] = parameter.GetProperty("Value").ToString();
                            }
                            break;
                        case "POST /Remote/Setup":
                            bool domain = json.TryGetProperty("ValueDomain", out JsonElement d) && d.GetBoolean();
                            body = Parameters(json, name => SetupParameter(name, domain));
                            break;
                        case "POST /Remote/Data":
                            body = Parameters(json, DataParameter);
                            break;
                        case "PUT /Remote/Commands/PauseContinue":
                        case "PUT /Remote/Commands/Reset":
                            break;
                        default:
                            status = 404;
                            break;
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is ArgumentException)
            {
                status = 400;
                body = new Dictionary<string, object> { ["Error"] = e.Message };
            }
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Dictionary<string, object> Parameters(JsonElement json, Func<string, Dictionary<string, object>> answer)
        {
            return new Dictionary<string, object>
            {
                ["Parameters"] = json.GetProperty("Parameters").EnumerateArray()
                    .Select(p => answer(p.GetProperty("Name").GetString())).ToList()
            };
        }

        private Dictionary<string, object> SetupParameter(string name, bool domain)
        {
            if (!Setup.TryGetValue(name, out string value))
            {
                throw new KeyNotFoundException("Unknown parameter " + name);
            }
            Dictionary<string, object> parameter = new Dictionary<string, object> { ["Name"] = name, ["Value"] = value };
            if (domain && name.EndsWith("Frequency"))
            {
                parameter["ValueDomain"] = bands;
            }
            return parameter;
        }

        private Dictionary<string, object> DataParameter(string name)
        {
            switch (name)
            {
                case "CPBLACZF(100ms)":
                    // Third-octave bands about 1 kHz * 2^(i/3)
                    return new Dictionary<string, object> { ["Name"] = name, ["Value"] = Levels(Enumerable.Range(-19, bands.Length)
                        .Select(i => (1000 * Math.Pow(2, (i - 0.5) / 3), 1000 * Math.Pow(2, (i + 0.5) / 3))).ToArray()) };
                case "LACF(100ms)":
                    return new Dictionary<string, object> { ["Name"] = name, ["Value"] = Levels((0, double.MaxValue))[0] };
                default:
                    throw new KeyNotFoundException("Unknown data " + name);
            }
        }

        // The levels (dB SPL * 100) between the edges of each band (Hz), in the last of the output of both channels.
        private int[] Levels(params (double lower, double upper)[] edges)
        {
            float[] left = new float[Window];
            float[] right = new float[Window];
            AudioListener.GetOutputData(left, 0);
            AudioListener.GetOutputData(right, 1);
            Complex64[] spectrum = left.Zip(right, (l, r) => (Complex64)(l + r)).ToArray();
            Fourier.Forward(spectrum);
            return edges.Select(band =>
            {
                // The band's mean square from its bins, of positive and negative frequency
                double meanSquare = Enumerable.Range(0, Window)
                    .Where(k =>
                    {
                        double frequency = Math.Abs(FrequencyDomain.GetComplexSampleFrequency(Window, k, AudioSettings.outputSampleRate));
                        return frequency >= band.lower && frequency < band.upper;
                    })
                    .Sum(k => spectrum[k].MagnitudeSquared) / ((double)Window * Window);
                return (int)Math.Round(Math.Max(RoomNoise, Sensitivity + 10 * Math.Log10(meanSquare)) * 100);
            }).ToArray();
        }
    }
}
