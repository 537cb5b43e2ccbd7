/*
 * Keeps settings in settings.json in the application's base directory and mirrors each value in a
 * private field. The constructor loads the file once, and every setter rewrites the whole file
 * through Save. Profiles and UserInfo are stored as JSON strings inside the file's object, so each
 * one is serialized twice. Load deletes text it cannot parse and rethrows. The constructor and
 * Save then fall back to defaults or a fresh object.
 */
using WeldaVio.GarveTec_API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace WeldaVio.Core
{
    public class PortableConfiguration : IConfiguration
    {
        /// <summary>
        /// Set first in the constructor, because Load and Save both depend on it.
        /// </summary>
        private string _filePath;

        private string _sessionId = "";
        public string SessionId
        {
            get
            {
                return _sessionId;
            }
            set
            {
                _sessionId = value;
                Save();
            }
        }

        private string _machineId = "";
        public string MachineId
        {
            get
            {
                return _machineId;
            }
            set
            {
                _machineId = value;
                Save();
            }
        }

        private string _profileName = "";
        public string ProfileName
        {
            get
            {
                // Returns "" rather than null, for example when the file held a null profileName.
                return _profileName ?? "";
            }
            set
            {
                _profileName = value;
                Save();
            }
        }

        private Profiles _profiles = new Profiles();
        public Profiles Profiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                _profiles = value;
                Save();
            }
        }

        /// <summary>
        /// Starts null, and Save then writes it as the JSON string "null".
        /// </summary>
        private UserInfo _userInfo;
        public UserInfo UserInfo
        {
            get
            {
                return _userInfo;
            }
            set
            {
                _userInfo = value;
                Save();
            }
        }

        /// <summary>
        /// Stays true when the key is missing or null, because of the ?? fallback in the
        /// constructor.
        /// </summary>
        private bool _dictionaryPredictionsVisible = true;
        public bool DictionaryPredictionsVisible
        {
            get
            {
                return _dictionaryPredictionsVisible;
            }
            set
            {
                _dictionaryPredictionsVisible = value;
                Save();
            }
        }

        private DateTime _updateRemindDate;
        public DateTime UpdateRemindDate
        {
            get
            {
                return _updateRemindDate;
            }
            set
            {
                _updateRemindDate = value;
                Save();
            }
        }

        public PortableConfiguration()
        {
            // The file sits beside the executable, so it is shared by everyone who runs that copy.
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

            JObject json;
            try
            {
                json = Load();
            }
            catch
            {
                // The file is missing or unparseable, so all fields keep their initializers.
                // Nothing is written until a setter or Save runs.
                return;
            }

            try
            {
                // Each key has its own try, so a value of the wrong type loses only that setting.
                // A missing key casts to null, which replaces the "" initializer.
                _sessionId = (string)json["sessionId"];
            }
            catch
            { }

            try
            {
                _machineId = (string)json["machineId"];
            }
            catch
            { }

            try
            {
                _profileName = (string)json["profileName"];
            }
            catch
            { }

            try
            {
                // Both reads share one try, so if the bool cast throws, the date is not read and
                // stays DateTime.MinValue.
                _dictionaryPredictionsVisible = (bool?)json["dictionaryPredictionsVisible"] ?? true;
                _updateRemindDate = (DateTime?)json["updateRemindDate"] ?? DateTime.MinValue;
            }
            catch
            { }

            try
            {
                // The value is a JSON string, so it is cast to string first and then deserialized
                // a second time.
                _profiles = JsonConvert.DeserializeObject<Profiles>((string)json["profiles"]);
            }
            catch
            { }

            try
            {
                _userInfo = JsonConvert.DeserializeObject<UserInfo>((string)json["userInfo"]);
            }
            catch
            { }
        }

        private JObject Load()
        {
            try
            {
                string text = File.ReadAllText(_filePath);
                // Parse throws on invalid JSON and also when the root is not an object, for
                // example an array.
                return JObject.Parse(text);
            }
            catch (Exception exception)
            {
                // Delete corrupt settings file to assure that it will be recreated
                // on next startup.
                if (File.Exists(_filePath))
                    File.Delete(_filePath);

                // Rethrowing lets each caller pick its own fallback. A missing file also arrives
                // here, in which case File.Exists is false and nothing is deleted.
                throw exception;
            }
        }

        public void Save()
        {
            JObject json;
            try
            {
                // Starting from the file's current content keeps keys this class doesn't write. A
                // corrupt file has already been deleted by Load, so only these seven keys remain.
                json = Load();
            }
            catch
            {
                json = new JObject();
            }

            json["sessionId"] = _sessionId;
            json["machineId"] = _machineId;
            json["profileName"] = _profileName;
            json["dictionaryPredictionsVisible"] = _dictionaryPredictionsVisible;
            json["updateRemindDate"] = _updateRemindDate;

            // Nested as strings, which matches the double deserialization in the constructor.
            json["profiles"] = JsonConvert.SerializeObject(_profiles);
            json["userInfo"] = JsonConvert.SerializeObject(_userInfo);

            // Every setter reaches this point, so each property change costs a full read, parse
            // and write of the file.
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(json));
        }
    }
}
