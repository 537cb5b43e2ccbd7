/*
 * Defines the settings surface that both SettingsConfiguration and PortableConfiguration
 * implement. In both, each property setter also persists the value at once.
 */
using WeldaVio.GarveTec_API;

namespace WeldaVio.Core
{
    public interface IConfiguration
    {
        string MachineId { get; set; }
        string ProfileName { get; set; }
        Profiles Profiles { get; set; }
        string SessionId { get; set; }
        UserInfo UserInfo { get; set; }
        bool DictionaryPredictionsVisible { get; set; }
        System.DateTime UpdateRemindDate { get; set; }

        void Save();
    }
}
