/*
 * Drives a networked sound level meter over HTTP with Basic-authenticated JSON requests and
 * averages its readings into decibel values. Connect must run first: it loads a template, sets
 * third-octave bands and the channel, and then GetFrequencies fills the sorted frequencyValues
 * list. The tone and narrow-band queries look up a band index in that list. All requests go
 * through Put or Post, which turn a callback-based request into an awaitable task. Public methods
 * catch their own exceptions and report failure as false, NaN, int.MaxValue or an empty array
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Web.Utility;
using RALNOFEN.MonoBehaviours.Core;
using RALNOFEN.Utility;
using UnityEngine.Networking;
using System.IO;
using LightJson.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using LightJson;
using System.Collections;
using System.Linq;

namespace Integrations.SLM
{
    
    public class SoundLevelMeter
    {
        private readonly string ipAddress;
        /// <summary>
        /// Sent with every request; it holds only the Basic authorization header built in the
        /// constructor.
        /// </summary>
        private readonly IDictionary<string, string> headers;
        /// <summary>
        /// JSON body sent with the Reset command; built once because it never changes.
        /// </summary>
        private readonly string confirmBody;
        /// <summary>
        /// When false, LogDebug writes nothing, the other log methods write only to the Unity
        /// console, and no LocalLogger is ever created.
        /// </summary>
        private readonly bool exhaustiveLogging;
        private LocalLogger _logger;
        private LocalLogger Logger
        {
            get
            {
                // Created on first use, so no log file is opened unless a write to it happens,
                // which requires exhaustiveLogging.
                _logger ??= new LocalLogger("PodLogs", "SLM");
                return _logger;
            }
        }

        /// <summary>
        /// Band frequencies in ascending order, filled by GetFrequencies; the index
        /// GetIndexOfBestFit picks here is also used to index the device's band array.
        /// </summary>
        private readonly List<FrequencyValue> frequencyValues = new List<FrequencyValue>();
        
        /// <summary>
        /// Holds a band label and its numeric frequency in Hz.
        /// </summary>
        struct FrequencyValue
        {
            public double frequency;

            public string label;

            /// <summary>
            /// Parses labels such as "63 Hz" or "1.25 kHz", giving 63 and 1250; invariant culture
            /// means the decimal separator must be '.'.
            /// </summary>
            public FrequencyValue(string label)
            {
                this.label = label;
                if (label.EndsWith(" Hz"))
                {
                    frequency = double.Parse(label.Substring(0, label.Length - 3), System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
                // Checked after " Hz" because a " kHz" label does not end with " Hz" (the
                // character before "Hz" is 'k', not a space), so each branch matches only its own
                // suffix.
                if (label.EndsWith(" kHz"))
                {
                    frequency = 1000d * double.Parse(label.Substring(0, label.Length - 4), System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
                // Any other suffix throws; in GetFrequencies the throw is caught there and makes
                // it return false.
                throw new Exception("Unable to pase Frequency Label: " + label);
            }
        }

        public SoundLevelMeter(string ipAddress, string userName, string password, bool exhaustiveLogging)
        {
            this.ipAddress = ipAddress;
            this.exhaustiveLogging = exhaustiveLogging;
            // Basic auth encodes "user:password" as UTF-8 and then Base64.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            headers = new Dictionary<string, string>() { { "authorization", "Basic " + credentials}  };
            // Produces a QueryUser array holding one QueryAnswer of "Yes".
            confirmBody = new JsonObject()
            {
                { "QueryUser", new JsonArray() {new JsonObject() {{"QueryAnswer","Yes"}}}}
            }.ToString();

            
            LogDebug("SLM Instantiated for ip " + ipAddress);
        }

        
        /// <summary>
        /// Runs three steps in order, template, parameters, then frequencies, and stops at the
        /// first failure. Returns true only when all three succeed. Cancellation returns false
        /// without logging.
        /// </summary>
        public async Task<bool> Connect(string channel, CancellationToken cancellationToken)
        {
            try
            {
                LogDebug("SLM connecting to channel " + channel);


                //Load Template
                UnityWebRequest wr = await Put(
                    "/Remote/Commands/LoadTemplateCommand",
                    new JsonObject() { { "Value", @"\CPB" } }.ToString(),
                    cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    // A 400 reply to LoadTemplate is not treated as failure; the code waits five
                    // seconds and goes on. Any other error aborts the connect.
                    if (wr.responseCode == 400)
                    {
                        LogWarning("Connect SLM technically responded with error code 400, but it often completes anyway. Waiting.");
                        // This delay is not passed the cancellation token, so cancelling cannot
                        // shorten it.
                        await Task.Delay(5000);
                    }
                    else
                    {
                        LogWarning("Connect LoadTemplateCommand Error: " + wr.error);
                        return false;
                    }
                }

                //Set Standard Parameters
                bool success = await SetParams(
                    new JsonArray()
                    {
                        new JsonObject()
                        {
                            {"Name", "CPBBandwidth"},
                            {"Value", "ThirdOctaves"}
                        },
                        new JsonObject()
                        {
                            { "Name", "ChannelUsed"},
                            { "Value", channel}
                        }
                    },
                    cancellationToken
                );
                
                if (!success)
                {
                    return false;
                }

                // Must follow SetParams, since the band list read here is used by every later
                // index lookup.
                success = await GetFrequencies(cancellationToken);

                if (!success)
                {
                    return false;
                }
                
                LogDebug("Connection Success");
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "Connecting to SLM");
            }

            return false;
        }

        
        /// <summary>
        /// Sends the given name/value pairs to /Remote/Setup in one PUT. Only the HTTP result is
        /// checked, not the response body.
        /// </summary>
        private async Task<bool> SetParams(JsonArray parameters, CancellationToken cancellationToken)
        {
            try
            {
                UnityWebRequest wr = await Put("/Remote/Setup", new JsonObject() { {"Parameters", parameters}}.ToString(), cancellationToken);

                if(wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("SetParams PUT Setup Command Error: " + wr.error);
                    return false;
                }
                else
                {
                    LogDebug("SetParams Success");
                    return true;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch(Exception e)
            {
                LogException(e, "SetParams");
            }

            return false;
        }
        
        /// <summary>
        /// Reads the allowed values of the lower and upper band-limit parameters and merges them
        /// into frequencyValues. The list is cleared first, so a failure leaves it empty or partly
        /// filled, not holding the old bands.
        /// </summary>
        private async Task<bool> GetFrequencies(CancellationToken cancellationToken)
        {
            try
            {
                frequencyValues.Clear();

                
                UnityWebRequest wr = await Post("/Remote/Setup", new JsonObject()
                {
                    {"ValueDomain", true},
                    {"EnumAsInt", false},
                    {
                        "Parameters", new JsonArray()
                        {
                            new JsonObject() { {"Name", "LACZeqLowerFrequency"} },
                            new JsonObject() { {"Name", "LACZeqHigherFrequency"} }
                        }
                    }
                }.ToString(), cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetFrequencies POST Setup Command Error: " + wr.error);
                    return false;
                }

                var response = (JsonObject) JsonReader.Parse(new StringReader(wr.downloadHandler.text));
                // Casting to JsonObject throws if the reply is not a JSON object; the outer catch
                // turns that into false.
                if (!response.ContainsKey("Parameters"))
                {
                    LogWarning("GetFrequencies POST Setup Command Error: No Data Received");
                    return false;
                }

                JsonObject parameterResponseLower = null;
                JsonObject parameterResponseHigher = null;

                // Unknown parameter names are only logged. Both expected names must be seen, or
                // the method fails below.
                foreach (var parameter in response["Parameters"].AsJsonArray)
                {
                    JsonObject jsonParameter = (JsonObject) parameter;
                    if (jsonParameter["Name"] == "LACZeqLowerFrequency")
                    {
                        parameterResponseLower = jsonParameter;
                    }
                    else if (jsonParameter["Name"] == "LACZeqHigherFrequency")
                    {
                        parameterResponseHigher = jsonParameter;
                    }
                    else
                    {
                        LogWarning(string.Format("GetFrequencies POST Setup Command Error: Received unexpected parameter {0}", jsonParameter["Name"]));
                    }
                }

                if (parameterResponseLower == null || parameterResponseHigher == null)
                {
                    LogError("GetFrequencies POST Setup Command Error: Failed to receive all expected frequency data.");
                    return false;
                }
                
                HashSet<string> addedFrequencyLabels = new HashSet<string>();

                // Every lower-domain label is added, even if the lower list repeats itself. Only
                // the upper list is de-duplicated against what is already present.
                foreach (var lowEndValue in parameterResponseLower["ValueDomain"].AsJsonArray)
                {
                    string value = (string) lowEndValue;
                    frequencyValues.Add(new FrequencyValue(value));
                    addedFrequencyLabels.Add(value);
                }
                
                foreach (var highEndValue in parameterResponseHigher["ValueDomain"].AsJsonArray)
                {
                    string value = (string) highEndValue;
                    // HashSet.Add returns false for a label already taken from the lower list, so
                    // overlapping values such as "1 kHz" in both lists appear once.
                    if (addedFrequencyLabels.Add(value))
                    {
                        frequencyValues.Add(new FrequencyValue(value));
                    }
                }

                // Sorting by parsed frequency, not by label, puts "800 Hz" before "1 kHz".
                // GetIndexOfBestFit depends on this ascending order.
                frequencyValues.Sort((x, y) => x.frequency.CompareTo(y.frequency));

                LogDebug("GetFrequencies success.");
                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "Retrieving frequencies");
            }

            return false;
        }
        
        /// <summary>
        /// Asks /Remote/Data for one named value and returns it as an int. int.MaxValue is the
        /// failure result, so callers compare against it.
        /// </summary>
        private async Task<int> GetIntData(string name, CancellationToken cancellationToken)
        {
            try
            {
                UnityWebRequest wr = await Post(
                    "/Remote/Data",
                    new JsonObject() {
                        {"Value", true},
                        {"Parameters", new JsonArray()
                            {
                                new JsonObject() { {"Name", name} }
                            }
                        }
                    }.ToString(),
                    cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntData POST Data Command Error: " + wr.error);
                    return int.MaxValue;
                }
                
                var response = (JsonObject) JsonReader.Parse(new StringReader(wr.downloadHandler.text));
                if (!response.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntData POST Data Command Error: No Data Received");
                    return int.MaxValue;
                }

                // Only the first entry of Parameters is read; the request asks for just one name.
                JsonObject parameterResponse = (JsonObject) response["Parameters"].AsJsonArray[0];

                if (!parameterResponse.ContainsKey("Value"))
                {
                    LogWarning("GetIntData POST Data Command Error: Expected Int, Received No Value");
                    return int.MaxValue;
                }

                if (!parameterResponse["Value"].IsInteger)
                {
                    LogWarning(string.Format("GetIntData POST Data Command Error: Expected Int received {0}", parameterResponse["Value"].Type));
                    return int.MaxValue;
                }

                LogDebug("GetIntData \"" + name + "\" success.");
                
                return parameterResponse["Value"].AsInteger;
                
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "GetIntData \"" + name + "\"");
            }

            return int.MaxValue;
        }
        
        /// <summary>
        /// Same request as GetIntData, but expects Value to be an array and copies it element by
        /// element. An empty array signals failure.
        /// </summary>
        private async Task<int[]> GetIntArrayData(string name, CancellationToken cancellationToken)
        {
            try
            {
                UnityWebRequest wr = await Post(
                    "/Remote/Data",
                    new JsonObject() {
                        {"Value", true},
                        {"Parameters", new JsonArray()
                            {
                                new JsonObject() { {"Name", name} }
                            }
                        }
                    }.ToString(),
                    cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntArrayData POST Data Command Error: " + wr.error);
                    return Array.Empty<int>();
                }
                
                var response = (JsonObject) JsonReader.Parse(new StringReader(wr.downloadHandler.text));
                if (!response.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: No Data Received");
                    return Array.Empty<int>();
                }

                JsonObject parameterResponse = (JsonObject) response["Parameters"].AsJsonArray[0];

                if (!parameterResponse.ContainsKey("Value"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: Expected Int, Received No Value");
                    return Array.Empty<int>();
                }

                if (!parameterResponse["Value"].IsJsonArray)
                {
                    LogWarning(string.Format("GetIntArrayData POST Data Command Error: Expected Int received {0}", parameterResponse["Value"].Type));
                    return Array.Empty<int>();
                }

                JsonArray data = parameterResponse["Value"].AsJsonArray;
                
                // Sized to the JSON array's length. A successful but empty reply also yields
                // length zero, which callers treat the same as failure.
                int[] intData = new int[data.Count];

                for (int i = 0; i < data.Count; i++)
                {
                    intData[i] = data[i].AsInteger;
                }
                
                LogDebug("GetIntArrayData \"" + name + "\" success.");
                return intData;
                
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "GetIntArrayData \"" + name + "\"");
            }

            return Array.Empty<int>();
        }

        /// <summary>
        /// Returns the index of the band closest to the frequency by ratio, not by difference. It
        /// scans up to the first band at or above the target. Example: with bands 1000 and 1250 and
        /// a target of 1100, the scan stops at index 1. Then 1100/1000 = 1.1 is compared with
        /// 1250/1100 ≈ 1.136, so index 0 wins. Ties go to the lower band.
        /// </summary>
        private int GetIndexOfBestFit(double frequency)
        {
            int rightIndex = 0;
            for (; rightIndex < frequencyValues.Count; rightIndex++)
            {
                if (frequencyValues[rightIndex].frequency == frequency)
                {
                    // An exact match returns at once, before any ratio comparison.
                    return rightIndex;
                }

                if (frequencyValues[rightIndex].frequency > frequency)
                {
                    break;
                }
            }

            if (frequencyValues.Count > 0)
            {
                // Targets below the first band clamp to index 0.
                if (rightIndex == 0)
                {
                    return 0;
                }

                // Targets above the last band clamp to the last index.
                if (rightIndex == frequencyValues.Count)
                {
                    return rightIndex - 1;
                }
            }

            if ((frequency / frequencyValues[rightIndex - 1].frequency)
                <= (frequencyValues[rightIndex].frequency / frequency))
            {
                return rightIndex - 1;
            }

            return rightIndex;
        }
        

        /// <summary>
        /// Polls the meter about once a second and averages the chosen band's readings in dB. The
        /// loop runs ceil(duration) times, so a duration of 2.5 gives three polls and a duration of
        /// 0 gives none, which returns NaN.
        /// </summary>
        public async Task<double> GetToneLevel(double frequency, double duration, CancellationToken cancellationToken)
        {
            try
            {
                int index = GetIndexOfBestFit(frequency);
                List<double> lastMeasurements = new List<double>();

                double totalWaitTime = 0;
                while (totalWaitTime < duration)
                {
                    // The delay comes before each poll, so the first reading is taken about a
                    // second after the call. A cancelled token throws here and the method returns
                    // NaN.
                    await Task.Delay(1000, cancellationToken);
                    totalWaitTime++;
                    int[] data = await GetIntArrayData("CPBLACZF(100ms)", cancellationToken);
                    if(data.Length > 0)
                    {
                        // Raw values are divided by 100, so a reading of 7345 becomes 73.45 dB.
                        // Failed polls, which return an empty array, are skipped and do not count
                        // toward the average.
                        lastMeasurements.Add(data[index] / 100d);
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                // An arithmetic mean of the dB values, taken over the successful polls only.
                var average = lastMeasurements.Average();
                Log($"Tone {frequency} Hz: {average} dB");

                return average;

            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, $"GetToneLevel {frequency} Hz {duration} s");
            }

            return double.NaN;
        }
        


        /// <summary>
        /// Sends PauseContinue with an empty JSON object; the same command both pauses and resumes.
        /// </summary>
        private async Task<bool> ToggleRecording(CancellationToken cancellationToken)
        {
            try
            {
                UnityWebRequest wr = await Put("/Remote/Commands/PauseContinue", "{}", cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ToggleRecording PUT PauseContinue command error: " + wr.error);
                    return false;
                }

                return true;

            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "ToggleRecording");
            }

            return false;
        }

        private async Task<bool> ResetRecording(CancellationToken cancellationToken)
        {
            try
            {
                // Carries confirmBody so the Reset request arrives with its "Yes" answer.
                UnityWebRequest wr = await Put("/Remote/Commands/Reset", confirmBody, cancellationToken);

                if (wr.result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ResetRecording PUT PauseContinue command error: " + wr.error);
                    return false;
                }

                return true;
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "ResetRecording");
            }

            return false;
        }
        


        
        /// <summary>
        /// Returns false only when the reset reports failure or an unexpected exception occurs.
        /// Cancellation falls through to true.
        /// </summary>
        public async Task<bool> CleanUpRecording(CancellationToken cancellationToken)
        {
            try
            {
                if (!await ResetRecording(cancellationToken))
                {
                    return false;
                }
            }
            catch(TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, "CleanUpRecording");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the third-octave band nearest the geometric centre of the range, not the whole
        /// range. Example: 891 and 1122 give sqrt(999702) ≈ 999.85, which picks the 1000 Hz band if
        /// that band exists. Polling and averaging match GetToneLevel.
        /// </summary>
        public async Task<double> GetNarrowBandLevel(double lowerFrequency, double upperFrequency ,double duration, CancellationToken cancellationToken)
        {
            try
            {
                double studyFrequency = Math.Sqrt(lowerFrequency * upperFrequency);
                int index = GetIndexOfBestFit(studyFrequency);

                List<double> lastMeasurements = new List<double>();

                double totalWaitTime = 0;
                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);
                    totalWaitTime++;
                    int[] data = await GetIntArrayData("CPBLACZF(100ms)", cancellationToken);
                    if (data.Length > 0)
                    {
                        lastMeasurements.Add(data[index] / 100d);
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                var average = lastMeasurements.Average();
                Log($"NarrowBand {lowerFrequency} Hz to {upperFrequency} Hz: {average} dB");
                
                return average;
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, $"GetNarrowBandLevel {lowerFrequency} Hz to {upperFrequency} Hz {duration}s");
            }

            return double.NaN;
        }

        /// <summary>
        /// Polls the broadband level once per second for ceil(duration) rounds and averages the
        /// results. It does not use the band list, so it does not depend on GetFrequencies.
        /// </summary>
        public async Task<double> GetBroadBandLevel(double duration, CancellationToken cancellationToken)
        {
            try
            {
                List<double> lastMeasurements = new List<double>();

                double totalWaitTime = 0;
                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);
                    totalWaitTime++;
                    int data = await GetIntData("LACF(100ms)", cancellationToken);
                    // int.MaxValue is GetIntData's failure result and is left out of the average.
                    if (data != int.MaxValue)
                    {
                        lastMeasurements.Add(data / 100d);
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                var average = lastMeasurements.Average();
                Log($"BroadBand: {average} dB");

                return average;
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                LogException(e, $"GetBroadBandLevel {duration} s");
            }

            return double.NaN;
        }

        /// <summary>
        /// Starts a PUT and returns a task that completes with the UnityWebRequest when the Rest
        /// callback fires. Callers check wr.result, because the callback's completed flag is
        /// ignored.
        /// </summary>
        private Task<UnityWebRequest> Put(string endpoint, string body, CancellationToken cancellationToken)
        {
            TaskCompletionSource<UnityWebRequest> webRequestCompleted = new TaskCompletionSource<UnityWebRequest>();
            
            // Plain HTTP; the endpoint must start with '/' because no separator is inserted.
            string fullAddress = "http://" + ipAddress + endpoint;
            
            if(exhaustiveLogging)
            {
                LogDebug("PUT '" + fullAddress + "' '" + body + "'");
            }

            RALNOFEN.Web.Utility.Rest.PutRequest(
                url: fullAddress,
                headers: headers,
                data: body,
                completionAction: (UnityWebRequest uwr, bool completed) => webRequestCompleted.SetResult(uwr),
                timeoutSeconds: 0);
            
            // The continuation passes the request through. It is tied to the token, so a
            // cancellation before the reply arrives cancels the returned task and the caller's
            // await throws. The request itself is not aborted.
            return webRequestCompleted.Task.ContinueWith(
                completedTask => completedTask.GetAwaiter().GetResult(),
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Same as Put but issues a POST; the two are kept in step line for line.
        /// </summary>
        private Task<UnityWebRequest> Post(string endpoint, string body, CancellationToken cancellationToken)
        {
            TaskCompletionSource<UnityWebRequest> webRequestCompleted = new TaskCompletionSource<UnityWebRequest>();

            string fullAddress = "http://" + ipAddress + endpoint;

            if(exhaustiveLogging)
            {
                LogDebug("POST '" + fullAddress + "' '" + body + "'");
            }

            RALNOFEN.Web.Utility.Rest.PostRequest(
                url: fullAddress,
                headers: headers,
                data: body,
                completionAction: (UnityWebRequest uwr, bool completed) => webRequestCompleted.SetResult(uwr),
                timeoutSeconds: 0);

            return webRequestCompleted.Task.ContinueWith(
                completedTask => completedTask.GetAwaiter().GetResult(),
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }



        /// <summary>
        /// Writes only to the local log file and never to the Unity console. It does nothing unless
        /// exhaustiveLogging is set.
        /// </summary>
        private void LogDebug(string line)
        {
            if (!exhaustiveLogging)
            {
                return;
            }

            // Each entry gets a timestamp, and embedded newlines are indented four spaces so
            // continuation lines stay under their entry.
            Logger.PushLine(string.Format("[{0:MM/dd/yyyy HH:mm:ss K}] {1}", DateTime.Now, line.Replace("\n", "\n    ")));
        }

        /// <summary>
        /// Always writes to the Unity console with an "SLM: " prefix; it also writes to the file
        /// only when exhaustiveLogging is set.
        /// </summary>
        private void Log(string line)
        {
            Debug.Log("SLM: " + line);
            
            

            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine(string.Format("[{0:MM/dd/yyyy HH:mm:ss K}] {1}", DateTime.Now, line.Replace("\n", "\n    ")));
        }

        private void LogWarning(string line)
        {
            Debug.LogWarning("SLM: " + line);
            
            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine(string.Format("[{0:MM/dd/yyyy HH:mm:ss K}] {1}", DateTime.Now, line.Replace("\n", "\n    ")));
        }

        private void LogError(string line)
        {
            Debug.LogError("SLM: " + line);
            
            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine(string.Format("[{0:MM/dd/yyyy HH:mm:ss K}] {1}", DateTime.Now, line.Replace("\n", "\n    ")));
        }

        /// <summary>
        /// Always logs the full exception as a Unity warning. The file entry is written only with
        /// exhaustiveLogging, and it holds Message, Source and StackTrace, each only when it is
        /// non-empty.
        /// </summary>
        private void LogException(Exception ex, string context)
        {
            Debug.LogWarning(string.Format("SLM Exception caught for context {0}: {1}", context, ex));

            if (!exhaustiveLogging)
            {
                return;
            }

            List<string> lines = new List<string>
            {
                string.Format("[{0:MM/dd/yyyy HH:mm:ss K}] Exception caught for context: {1}", DateTime.Now, context),
            };
            
            if(!string.IsNullOrEmpty(ex.Message))
            {
                lines.Add("  Message:");
                lines.Add(IndentString(ex.Message));
            }
            if (!string.IsNullOrEmpty(ex.Source))
            {
                lines.Add("  Source:");
                lines.Add(IndentString(ex.Source));
            }
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                lines.Add("  Trace:");
                lines.Add(IndentString(ex.StackTrace));
            }

            Logger.PushLines(lines.ToArray());
        }

        /// <summary>
        /// Indents the first line and every line after a '\n' by four spaces.
        /// </summary>
        private static string IndentString(string input)
        {
            return "    " + input.Replace("\n", "\n    ");
        }
        
    }
    
}
