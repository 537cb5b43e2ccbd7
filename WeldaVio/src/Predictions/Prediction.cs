/*
 * Produces word predictions for typed text, from a native library when dictionary files for the
 * language are available offline and from a web service otherwise. GetPredictions picks the path;
 * both send the text, the user's dictionary words and the enabled error-type transforms, then turn
 * a JSON answer with a "dictionary" word list and a "speechModel" list of words with transforms
 * into a PredictionResult. Network failures raise OnConnectionError, and failures give a null
 * result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using WeldaVio.Helpers;
using WeldaVio.GarveTec_API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVio.Predictions
{
    public class PredictionResult
    {
        public string Text { get; set; }
        public string LastWord { get; private set; }
        public List<string> DictionaryPredictions { get; private set; }
        public List<Prediction> SpeechModelPredictions { get; private set; }

        public PredictionResult(string text)
        {
            Text = text;
            LastWord = text.Split(GarveTec_API.Separators.AllSeparators.Where(sep => sep != '?').ToArray()).Last();
            DictionaryPredictions = new List<string>();
            SpeechModelPredictions = new List<Prediction>();
        }

        /// <summary>
        /// Runs the one-argument constructor for Text and LastWord, then uses the caller's lists in
        /// place of the empty ones.
        /// </summary>
        public PredictionResult(string text, List<Prediction> speechModelPredictions, List<string> dictionaryPredictions) : this(text)
        {
            DictionaryPredictions = dictionaryPredictions;
            SpeechModelPredictions = speechModelPredictions;
        }
    }

    public class PredictionManager
    {
        const string PREDICTIONS_PATH = "/prediction/getPredictions";
        const int VERSION = 6;  // Change this in native code as well! (MAIN_VERSION)

        private WeldaVioService _service;

        [DllImport("Prediction\\prediction.dll")]
        static extern void InitializePrediction();
        [DllImport("Prediction\\prediction.dll")]
        public static extern void UnmapPrediction();
        [DllImport("Prediction\\prediction.dll")]
        static extern IntPtr GetPredictions(string text, string transforms, string userDictionary, string language, string datFilePath, byte jsonEncode);
        [DllImport("Prediction\\prediction.dll")]
        static extern void FreePredictions(IntPtr predictions);
        private CookieContainer _cookieJar = new CookieContainer();
        /// <summary>
        /// Key under which OnConnectionError handlers are stored in Events.
        /// </summary>
        static readonly object EventOnConnectionError = new object();
        private EventHandlerList Events = new EventHandlerList();

        public PredictionManager(WeldaVioService service)
        {
            _service = service;
        }

        public void Initialize()
        {
            InitializePrediction();
            // After the native setup, sends one online request with empty text for da-DK; its
            // result is discarded, and a network failure here raises OnConnectionError.
            OnlineGetPredictions("", "da-DK", null, null);
        }

        public PredictionResult GetPredictions(string text, string language, List<string> dictionaryEntries = null, ErrorTypes errorTypes = null)
        {
            // Languages listed in OfflineDictionaries go to the native library, any other to the
            // web service; both paths can return null.
            if (WeldaVioService.OfflineContentManager.OfflineDictionaries.Contains(language))
                return OfflineGetPredictions(text, language, dictionaryEntries, errorTypes);
            else
                return OnlineGetPredictions(text, language, dictionaryEntries, errorTypes);
        }

        private PredictionResult OfflineGetPredictions(string text, string language, List<string> dictionaryEntries, ErrorTypes errorTypes)
        {
            string userDictionary = "";
            if (dictionaryEntries != null)
                userDictionary = string.Join(",", dictionaryEntries);

            string transforms = "";
            if (errorTypes != null)
            {
                foreach (var et in errorTypes)
                {
                    if (et.Enabled)
                    {
                        // Only enabled error types are sent, comma-separated with no leading
                        // comma: enabled A and C give "A,C".
                        if (transforms != "")
                            transforms += ",";
                        transforms += et.ToString();
                    }
                }
            }

            // The data path is the language's subfolder of the dictionaries folder with a trailing
            // backslash; the final 1 requests a JSON answer.
            IntPtr jsonPtr = GetPredictions(text, transforms, userDictionary, language, Path.Combine(WeldaVioService.OfflineContentManager.DictionariesFolder, language) + @"\", 1 /* json encode */);
            // The native string is copied into a managed string before FreePredictions releases
            // the native buffer, so these two lines must stay in this order.
            var json = Marshal.PtrToStringAnsi(jsonPtr);
            FreePredictions(jsonPtr);
            // A null pointer or empty answer means no result.
            if (String.IsNullOrEmpty(json))
                return null;

            PredictionResult pr = new PredictionResult(text);

            var data = JObject.Parse(json);
            var dictionary = (JArray)data["dictionary"];
            var speechModel = (JArray)data["speechModel"];

            foreach (var dw in dictionary)
            {
                string entry = (string)dw;
                pr.DictionaryPredictions.Add(entry);
            }

            foreach (JObject smw in speechModel)
            {
                // The errorTypes parameter is not needed after the native call, so it is reused to
                // collect each prediction's own transforms.
                errorTypes = new ErrorTypes();
                var transforming = (JArray)smw["transforms"];
                foreach (var t in transforming)
                {
                    // Each transform arrives as "first:second" and becomes an enabled ErrorType
                    // built from the two parts.
                    string[] parts = ((string)t).Split(':');
                    errorTypes.Add(new ErrorType(parts[0], parts[1], true));
                }
                // Offline answers carry no spell-corrected flag, so a prediction counts as
                // spell-corrected when it has at least one transform.
                pr.SpeechModelPredictions.Add(new Prediction((string)smw["word"], errorTypes, errorTypes.Count() > 0));
            }

            return pr;
        }

        private PredictionResult OnlineGetPredictions(string text, string language, List<string> dictionaryEntries, ErrorTypes errorTypes)
        {
            // The machine id goes along as the MID cookie on every request.
            _cookieJar.Add(new Uri("https://wordservice.example"), new Cookie("MID", _service.Configuration.MachineId, "/", "wordservice.example"));

            // Construct a JSON object with the data
            JArray dictionaryArray = new JArray();
            if (dictionaryEntries != null)
            {
                foreach (var w in dictionaryEntries)
                    dictionaryArray.Add(w);
            }
            JArray transformsArray = new JArray();
            if (errorTypes != null)
            {
                foreach (var et in errorTypes)
                {
                    if (et.Enabled)
                    {
                        var t = et.ToString();
                        transformsArray.Add(t);
                    }
                }
            }
            // Request body: version, language, text, user dictionary words, enabled transforms and
            // useCustomTransforms set to true.
            var d = new JObject();
            d.Add("version", VERSION);
            d.Add("language", language);
            d.Add("text", text);
            d.Add("userDictionary", dictionaryArray);
            d.Add("useCustomTransforms", true);
            d.Add("transforms", transformsArray);

            var response = "";

            try
            {
                string url = "https://services.wordservice.example" + PREDICTIONS_PATH;
                HttpWebRequest httpWebRequest = WebRequestFactory.CreateWebRequest(url, _service.Configuration.SessionId);
                httpWebRequest.Method = "POST";
                httpWebRequest.CookieContainer = _cookieJar;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                // Write the construct JSON object as HTTP parameter
                if (d != null)
                {
                    // form urlencode JSON string, as per http://stackoverflow.com/a/1114768
                    string postData = "parameters=" + Uri.EscapeDataString(d.ToString(Formatting.None));
                    // The compact JSON is URL-escaped and sent as the form field "parameters";
                    // ContentLength is its UTF-8 byte count and is set before the request stream
                    // is opened.
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    httpWebRequest.ContentLength = byteArray.Length;
                    using (Stream postStream = httpWebRequest.GetRequestStream())
                    {
                        // Add the post data to the web request
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                }

                // Get response
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (var responseReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    response = responseReader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                // A network error raises OnConnectionError and yields null instead of throwing.
                TriggerConnectionError();
                return null;
            }

            var responseObject = JObject.Parse(response);
            // A reply with status "error" gives null; otherwise the word lists are read from its
            // "data" object.
            if ((string)responseObject["status"] == "error")
                return null;

            PredictionResult pr = new PredictionResult(text);

            var dictionary = (JArray)responseObject["data"]["dictionary"];
            var speechModel = (JArray)responseObject["data"]["speechModel"];

            foreach (var dw in dictionary)
            {
                string entry = (string)dw;
                pr.DictionaryPredictions.Add(entry);
            }

            foreach (JObject smw in speechModel)
            {
                errorTypes = new ErrorTypes();
                var transforming = (JArray)smw["transforms"];
                foreach (var t in transforming)
                {
                    string[] parts = ((string)t).Split(':');
                    errorTypes.Add(new ErrorType(parts[0], parts[1], true));
                }
                // Here the spell-corrected flag comes from each word's isSpellCorrected field.
                pr.SpeechModelPredictions.Add(new Prediction((string)smw["word"], errorTypes, (bool)smw["isSpellCorrected"]));
            }

            return pr;
        }

        private void TriggerConnectionError()
        {
            // Events holds all handlers added under the key as one delegate, so each subscriber is
            // called; with none, nothing happens.
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnConnectionError];
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// Handlers live in the Events list under EventOnConnectionError rather than in a delegate
        /// field.
        /// </summary>
        public event EventHandler<EventArgs> OnConnectionError
        {
          add   { Events.AddHandler(EventOnConnectionError, value); }
          remove{ Events.RemoveHandler(EventOnConnectionError, value); }
        }
    }
}
