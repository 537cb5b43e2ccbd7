using System.Collections.Generic;

namespace WeldaVio.GarveTec_API
{
    /// <summary>
    /// A user dictionary of a profile: its key on the service, display name and words.
    /// </summary>
    [System.Serializable]
    public class AWDictionary
    {
        public string Key { get; private set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public List<string> Entries { get; private set; }

        public AWDictionary(string key)
        {
            Key = key;
            Entries = new List<string>();
        }
    }

    [System.Serializable]
    public class AWDictionaries : List<AWDictionary>
    {
    }
}
