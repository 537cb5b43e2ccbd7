using System.Net.Http;
using WeldaVio.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
    }
}
