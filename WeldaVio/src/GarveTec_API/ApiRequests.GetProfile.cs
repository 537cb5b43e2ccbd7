/*
 * Fetches a profile's settings from the server and turns them into a Profile. GetProfile sends a
 * getProfileSettings request carrying the _product field and the profile name through SendRequest.
 * On a "success" status it copies the word-prediction, read-aloud, error-type and dictionary
 * settings from the response's data object into a new Profile; on any other result it returns
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using System.Xml.XPath;

using Newtonsoft.Json; //JsonConvert
using Newtonsoft.Json.Linq; //JObject

using WeldaVio.DictMorphology;


namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        /*******=============== FUNCTIONS =============== *******/

        // Function to create a Profile instance from a profile's name
        public Profile GetProfile(string profileName)
        {
            // The name "sv-SE" is sent as "se-SE", so both names request the same profile
            // settings.
            if (profileName == "sv-SE") profileName = "se-SE";

            Profile profile = new Profile();
            JObject parameters = new JObject();
            parameters.Add("product", _product);
            parameters.Add("profile", profileName);
            dynamic resultObj = SendRequest("getProfileSettings", parameters);
            // A null result or any status other than "success" skips to return null, so callers
            // must handle null.
            if (resultObj != null && (string)resultObj.status == "success")
            {
                profile.WordPredictions = (bool)resultObj.data.wordPredictions;   //Bool
                profile.WordPredictionsLanguage = (string)resultObj.data.wordPredictionsLanguage;   //String
                profile.WordPredictionsContextIndependent = (bool)resultObj.data.wordPredictionsContextIndependent;   //Bool

                //Read aloud parameters
                profile.ReaderVoice = (string)resultObj.data.readerVoice; 
                profile.ReadLetters = (string)resultObj.data.readLetters;
                profile.ReadWords = (bool)resultObj.data.readWords;
                profile.ReadSentences = (bool)resultObj.data.readSentences;
                profile.ScreenReader = (bool)resultObj.data.screenReader;
                profile.ProsodyRate = (int)resultObj.data.prosodyRate;

                // Each property name must have the form "type:set", e.g. "spelling:basic": true
                // gives ErrorType("spelling", "basic", true); a name without a colon makes
                // typeAndSet[1] throw, and text after a second colon is dropped.
                foreach (JProperty row in ((IEnumerable)resultObj.data.defaultErrorTypes))
                {
                    string[] typeAndSet = ((JProperty)row).Name.Split(':');
                    profile.DefaultErrorTypes.Add(new ErrorType(typeAndSet[0], typeAndSet[1], (bool)(((JProperty)row).Value)));
                }

                foreach (JProperty row in ((IEnumerable)resultObj.data.customErrorTypes))
                {
                    string[] typeAndSet = ((JProperty)row).Name.Split(':');
                    profile.CustomErrorTypes.Add(new ErrorType(typeAndSet[0], typeAndSet[1], (bool)(((JProperty)row).Value)));
                }

                foreach (JProperty row in ((IEnumerable)resultObj.data.dictionaries))
                {
                    // The property name goes to the constructor, and a later "name" element inside
                    // the object overwrites dict.Name.
                    AWDictionary dict = new AWDictionary(row.Name);
                    foreach (dynamic content in (IEnumerable<JToken>)row.Value)
                    {
                        string element = content.Name;
                        dynamic value = content.Value;

                        if (element == "name")
                        {
                            dict.Name = value.ToString();
                        }
                        else if (element == "enabled")
                        {
                            // "True" (the ToString form of a JSON boolean) and the string "true"
                            // both match; any other value, such as "False" or "1", disables the
                            // dictionary.
                            if (((string)value.ToString()).Contains("rue"))
                            {
                                dict.Enabled = true;
                            }
                            else
                            {
                                dict.Enabled = false;
                            }
                        }
                        else if (element == "entries")
                        {
                            JArray dictEntries = value;
                            // Each array item is converted to string.
                            foreach (string entry in dictEntries)
                            {
                                dict.Entries.Add(entry);
                            }
                        }
                    }
                    // Elements other than name, enabled and entries are ignored, and the
                    // dictionary is added only after all its elements are read.
                    profile.Dictionaries.Add(dict);
                }
                return profile;
            }
            return null;
        }
    }
}
