/*
 * Adapts the application's Properties.Settings.Default to IConfiguration. Getters read through,
 * and each setter assigns the value and calls Default.Save at once. Profiles and UserInfo are kept
 * as JSON strings and converted on each access. Each Profiles get therefore returns a new object,
 * and edits to it are lost until the property is assigned again. The constructor probes the
 * per-user config file and deletes it if it cannot be read.
 */
using WeldaVio.GarveTec_API;
using Newtonsoft.Json;
using System.Configuration;
using System.IO;
using static WeldaVio.Properties.Settings;

namespace WeldaVio.Core
{
    public class SettingsConfiguration : IConfiguration
    {
        public string SessionId
        {
            get
            {
                return Default.SessionId;
            }
            set
            {
                Default.SessionId = value;
                Default.Save();
            }
        }

        public string MachineId
        {
            get
            {
                return Default.MachineId;
            }
            set
            {
                Default.MachineId = value;
                Default.Save();
            }
        }

        public string ProfileName
        {
            get
            {
                string profileName = Default.ProfileName;
                // A null ProfileName reads back as "".
                return (profileName == null ? "" : profileName);
            }
            set
            {
                Default.ProfileName = value;
                Default.Save();
            }
        }

        public Profiles Profiles
        {
            get
            {
                // A setting that is unset or empty reads back as a fresh empty Profiles.
                if (string.IsNullOrEmpty(Default.Profiles))
                    return new Profiles();

                try
                {
                    return JsonConvert.DeserializeObject<Profiles>(Default.Profiles);
                }
                catch
                {
                    return new Profiles();
                }
            }
            set
            {
                // A null value stored here reads back as a new empty Profiles, not as null.
                if (value == null)
                    Default.Profiles = null;
                else
                    Default.Profiles = JsonConvert.SerializeObject(value);

                Default.Save();
            }
        }

        public UserInfo UserInfo
        {
            get
            {
                // Unlike Profiles, an empty or malformed UserInfo reads back as null.
                if (string.IsNullOrEmpty(Default.UserInfo))
                    return null;

                try
                {
                    return JsonConvert.DeserializeObject<UserInfo>(Default.UserInfo);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                    Default.UserInfo = null;
                else
                    Default.UserInfo = JsonConvert.SerializeObject(value);

                Default.Save();
            }
        }

        public bool DictionaryPredictionsVisible
        {
            get
            {
                return Default.DictionaryPredictionsVisible;
            }
            set
            {
                Default.DictionaryPredictionsVisible = value;
                Default.Save();
            }
        }

        public System.DateTime UpdateRemindDate
        {
            get
            {
                return Default.UpdateRemindDate;
            }
            set
            {
                Default.UpdateRemindDate = value;
                Default.Save();
            }
        }

        public SettingsConfiguration()
        {
            try
            {
                // The returned object is discarded. Opening it forces the roaming and local user
                // config files to be parsed, which surfaces a ConfigurationErrorsException.
                System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                // ex.Filename names the unreadable file. Deleting it lets Settings start from
                // defaults, and File.Exists returns false if Filename is null.
                if (File.Exists(ex.Filename))
                    File.Delete(ex.Filename);
            }
        }

        public void Save()
        {
            Default.Save();
        }
    }
}
