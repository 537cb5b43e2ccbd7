/*
 * Sends profile-setting changes, dictionary lookups, OCR jobs and usage statistics to the remote
 * service for ApiRequests. Setting changes and lookups go through the shared SendRequest helper,
 * and each one is judged by the "status" field of the parsed response. An OCR job is three calls
 * in a fixed order: upload the file with its language, download the processed PDF by the returned
 * file id, then remove the server copy. Statistics events are built as JSON, stamped with Unix
 * milliseconds and posted form-encoded to STATS_URL. Every raw HTTP call reuses the shared cookie
 * jar and session id, and reports a WebException through TriggerConnectionError rather than
 * letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using com.calitha.goldparser;
using System.IO;
using WeldaVio.Dictionary;
using WeldaVio.Helpers;
using WeldaVio.GarveTec_API;
using WeldaVio.Predictions;

using WeldaVio.Configuration;

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        /// <summary>
        /// Changes one property of one profile on the server and returns true only when the
        /// response status is exactly "success". A null, missing or failed response gives false. A
        /// null value is sent as a JSON null.
        /// </summary>
        public bool SetProfileSetting(string profile, string action, string property, string prototype, dynamic value = null)
        {

            // Start and end events bracket the round trip. The end event fires before the response
            // is checked, so it fires on both success and failure.
            TriggerAPIRequestStart();

            //FIX for swedish language used in weldavio, 
            //but is called se-SE in the API request
            if (profile == "sv-SE")
            {
                profile = "se-SE";
            }

            JObject parameters = new JObject();
            JArray settings;
            JObject setting;

            // The server takes an array of settings, but this method always sends an array holding
            // a single entry.
            settings = new JArray();
            setting = new JObject();
            setting.Add("profile", profile);
            setting.Add("action", action);
            setting.Add("prototype", prototype);
            setting.Add("property", property);
            setting.Add("value", value);
            settings.Add(setting);

            parameters.Add("product", _product);
            parameters.Add("settings", settings);

            dynamic response = SendRequest("setProfileSettings", parameters);
            
            TriggerAPIRequestEnd();
            
            if (response != null && (string)response.status == "success")
                return true;
            return false;
            
        }

        /// <summary>
        /// Asks the server for the entry of one word in one language. It returns the response's
        /// data as a string on success, and null on any other status or on a null response.
        /// </summary>
        public string DictionaryLookup(string language, string word)
        {
            JObject parameters = new JObject();
            parameters.Add("language", language);
            parameters.Add("word", word);

            dynamic response = SendRequest("lookup", parameters);

            if (response != null && (string)response.status == "success")
                return (string)response.data;
            return null;
        }

        /// <summary>
        /// Uploads a local file for OCR in a single language and saves the processed PDF next to
        /// the source. The return value reflects only the upload's status. A failed download or
        /// delete does not change it.
        /// </summary>
        public bool OCRForSingleFile(string chosenLanguage, string filePath, string outputfile)
        {
            try
            {
                
                string OCRUrl = "https://ocr.textservice.example/ocr/ocrFile";

                HttpFormUpload uploader = new HttpFormUpload(OCRUrl);

                string result = "";

                // The upload carries the same cookie jar, application header and session id as the
                // other calls, so the server sees it as part of the current session.
                uploader.CookieContainer = _cookieJar;
                uploader.Headers.Add("GarveTec-Application", _application);
                uploader.Headers.Add("GarveTec-User-Session-ID", _configuration.SessionId);

                JObject parameters = new JObject();
                JArray languages = new JArray();

                // The languages parameter is an array that always holds just the chosen language,
                // sent as compact JSON in a form field named "parameters".
                languages.Add(chosenLanguage);

                parameters.Add("languages", languages);

                

                uploader.SetValue("parameters", parameters.ToString(Newtonsoft.Json.Formatting.None));

                uploader.AttachFile("file", filePath);

                result = "";

                // Submit performs the whole multipart upload. The response body is read in full as
                // UTF-8 text before it is parsed.
                using (HttpWebResponse webResponse = uploader.Submit())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = streamReader.ReadToEnd();
                        }
                    }
                }
                

                JObject resultJson = JObject.Parse((string)result);

                // On an error status the code and message are stored in the shared error fields.
                // Execution still continues into the download step below.
                if ((string)resultJson["status"] == "error")
                {
                    _errorCode = (string)resultJson["errorCode"];
                    _errorMessage = (string)resultJson["errorMessage"];

                }

                string docId="";
                // Any exception from the download or delete steps, other than a WebException
                // handled inside them, is caught here and only written to the console. It does not
                // affect the returned result.
                try
                {
                    // The upload's data field is taken as the file id that the download and
                    // removal requests use.
                    docId = (string)resultJson["data"];

                    JObject outPutPathParam = new JObject();

                    outPutPathParam.Add("fileId", docId);
                   
                    // The result is written next to the source as "<name>_OCRed.pdf", whatever the
                    // case of the source's extension, so it never overwrites the source.
                    SendOCRDownloadFileRequest(Path.ChangeExtension(filePath, null) + "_OCRed.pdf", outPutPathParam);


                    // Removal runs after the download, because the server copy must still exist to
                    // be fetched. It is attempted even when the download failed.
                    SendOCRDeleteFileRequest(outPutPathParam);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // Only an exact "success" status returns true. Any other value, including a
                // missing one, returns false.
                if ((string)resultJson["status"] == "success")
                    return true;
                return false;
            }
            catch (System.Net.WebException)
            {
                TriggerConnectionError();
                return false;
            }
        }

        /// <summary>
        /// Posts the file id to the removal endpoint and discards the response. With null
        /// parameters the POST is sent with no body.
        /// </summary>
        private void SendOCRDeleteFileRequest(JObject parameters = null)
        {
            //this method deletes the pdf file on the server.
            string Url = "https://ocr.textservice.example/ocr/removeFile";
            try
            {
                HttpWebRequest request = WebRequestFactory.CreateWebRequest(Url, _configuration.SessionId);
                request.Method = "POST";
                request.CookieContainer = _cookieJar; 
                request.ContentType = "application/x-www-form-urlencoded";

                if (parameters != null)
                {
                    string body;
                    // The JSON is escaped with Uri.EscapeDataString so that characters such as '&'
                    // or '=' cannot break the form encoding.
                    body = "parameters=" + Uri.EscapeDataString(parameters.ToString(Newtonsoft.Json.Formatting.None));
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentLength = data.LongLength;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // The request completes, and its connection is freed, only once the response is
                // fetched and closed.
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                TriggerConnectionError();
              
            }

        }


        /// <summary>
        /// Posts one keypress event whose times are offsets from the first press. For example,
        /// [1000, 1150, 1400] becomes start 1000 and keypresses [0, 150, 400]. The list must hold
        /// at least one time, because element 0 is read as the start.
        /// </summary>
        public void SendKeyPressStats(List<long> keypressTimes)
        {
            long start = keypressTimes[0];
            JArray keypresses = new JArray();
            foreach (long time in keypressTimes)
            {
                keypresses.Add(time - start);
            }

            JObject data = new JObject();
            data.Add("start", start);
            data.Add("keypresses", keypresses);

            JObject statsEvent = new JObject();
            statsEvent.Add("event", "keypress");
            statsEvent.Add("data", data);
	        // Subtracting the Unix epoch from UtcNow gives the current time in milliseconds since
	        // 1970, cut to a whole long.
	        statsEvent.Add("time", (long)((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds));

            try
            {
                HttpWebRequest request = WebRequestFactory.CreateWebRequest(STATS_URL, _configuration.SessionId);
                request.Method = "POST";
                request.CookieContainer = _cookieJar;
                request.ContentType = "application/x-www-form-urlencoded";

                string body = "data=" + Uri.EscapeDataString(statsEvent.ToString(Newtonsoft.Json.Formatting.None));
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.LongLength;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                TriggerConnectionError();
            }
            
        }

        /// <summary>
        /// Posts an insertPrediction event with the language, the chosen index, a short context and
        /// the list of offered predictions. The type argument decides whether speech-model or
        /// dictionary predictions are reported.
        /// </summary>
        public void SendWordPredictionStats(string textBeforePrediction, string language, PredictionResult predictionResult, PredictionType type, int index)
        {
            JObject data = new JObject();
            data.Add("language", language);
            data.Add("index", index);

            //get only the last three words of the text
            var splitted = textBeforePrediction.Split(Separators.AllSeparators).ToList();
            while (splitted.Count() > 3)
            {
                splitted.RemoveAt(0);
            }
            data.Add("text", string.Join(" ", splitted));

            JArray predictions = new JArray();

            if (type == PredictionType.SpeechModel)
            {
                foreach (var prediction in predictionResult.SpeechModelPredictions)
                {
                    JObject jsonPrediction = new JObject();
                    jsonPrediction.Add("word", prediction.Word);
                    // Spell-corrected predictions are tagged "s" and others "n". Only "s" entries
                    // carry the phoneticSpelling list.
                    jsonPrediction.Add("type", prediction.IsSpellCorrected ? "s" : "n");

                    if (prediction.IsSpellCorrected)
                    {
                        JArray spellings = new JArray();
                        foreach (var errorType in prediction.ErrorTypes)
                        {
                            // Each pair is written as "Error:Correct" taken from the prediction's
                            // ErrorTypes.
                            spellings.Add(errorType.Error + ":" + errorType.Correct);
                        }
                        jsonPrediction.Add("phoneticSpelling", spellings);
                    }
                    predictions.Add(jsonPrediction);

                }
            }
            else
            {
                // Dictionary predictions are plain words, each tagged "d", with no spelling
                // details.
                foreach (var prediction in predictionResult.DictionaryPredictions)
                {
                    JObject jsonPrediction = new JObject();
                    jsonPrediction.Add("word", prediction);
                    jsonPrediction.Add("type", "d");
                    predictions.Add(jsonPrediction);
                }
            }



            data.Add("predictions", predictions);

            JObject statsEvent = new JObject();
            statsEvent.Add("event", "insertPrediction");
            statsEvent.Add("data", data);
            statsEvent.Add("time", (long)((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds));

            try
            {
                HttpWebRequest request = WebRequestFactory.CreateWebRequest(STATS_URL, _configuration.SessionId);
                request.Method = "POST";
                request.CookieContainer = _cookieJar;
                request.ContentType = "application/x-www-form-urlencoded";

                string body = "data=" + Uri.EscapeDataString(statsEvent.ToString(Newtonsoft.Json.Formatting.None));
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.LongLength;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                TriggerConnectionError();
            }
            
        }

        /// <summary>
        /// Fetches the processed file by id and streams it to outputFilePath. It returns true once
        /// the copy finishes, and false on a WebException. Other errors, such as a failure to write
        /// the file, reach the caller.
        /// </summary>
        private bool SendOCRDownloadFileRequest(string outputFilePath, JObject parameters = null)
        {
            //this method load the file down from the server
            //and saves it locally to the harddisk
            //with the set path in the parametes
            string OCRUrl = "https://ocr.textservice.example/ocr/getFile";
            try
            {
                HttpWebRequest request = WebRequestFactory.CreateWebRequest(OCRUrl, _configuration.SessionId);
                request.Method = "POST";
                request.CookieContainer = _cookieJar;
                request.ContentType = "application/x-www-form-urlencoded";

                if (parameters != null)
                {
                    string body;
                    body = "parameters=" + Uri.EscapeDataString(parameters.ToString(Newtonsoft.Json.Formatting.None));
                    byte[] data = Encoding.UTF8.GetBytes(body);

                    request.ContentLength = data.LongLength;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                

                using (WebResponse response = (WebResponse)request.GetResponse())
                {
                    using (Stream input = response.GetResponseStream())
                    {
                        // File.Create replaces any existing file at this path. The body is copied
                        // in 8192-byte chunks until Read returns 0, so a large PDF is never held
                        // in memory whole.
                        using (Stream output = File.Create(outputFilePath))
                        {
                            byte[] buffer = new byte[8192];
                            int bytesRead;
                            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }

                return true;
            }
            catch (WebException)
            {
                TriggerConnectionError();
                return false;

            }

        }
    }
}
