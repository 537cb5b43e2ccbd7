/*
 * Requests the profile settings for the current product and returns the names of the profiles the
 * reply's data holds, or null when the request fails.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {

        public List<string> GetProfiles()
        {
            List<string> languages = new List<string>();
            JObject obj = new JObject();
            obj.Add("product", _product);
            var cont = SendRequest("getProfileSettings", obj);
            if(cont != null && (string)cont.status == "success") 
            {
                foreach(JProperty prop in cont.data)
                {
                    string lang = prop.Name;
                    // The key se-SE becomes sv-SE, the culture name for Swedish; all other keys
                    // pass through unchanged.
                    if(lang == "se-SE") 
                    {
                        lang = "sv-SE";
                    }
                    languages.Add(lang);
                }
                return languages;
            }
            else{
                // Callers must check for null, which marks failure and differs from an empty list.
                return null;
            }
        }
    }
        
        
    }
