using System.Collections.Generic;

namespace WeldaVio.GarveTec_API
{
    /// <summary>
    /// The user's profiles by profile name (a locale such as "da-DK").
    /// </summary>
    [System.Serializable]
    public class Profiles : Dictionary<string, Profile>
    {
    }
}
