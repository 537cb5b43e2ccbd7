/*
 * Sends account-recovery and profile-copy requests to the remote API. Each method builds a JSON
 * parameter object, passes it with a named action to SendRequest, and returns true only when a
 * non-null result reports status "success".
 */
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVio.GarveTec_API
{
	public partial class ApiRequests
	{
		public bool ForgotUsername(string email, string cultureCode)
		{
			var p = new JObject();
			p.Add("email", email);
			p.Add("locale", cultureCode);
			var result = SendRequest("forgotUsername", p, null);
			// A null result yields false without reading status. Otherwise, only the exact string
			// "success" counts as success.
			return (result != null) && ((string)result.status == "success");
		}

		public bool ForgotPassword(string email, string cultureCode)
		{
			var p = new JObject();
			p.Add("email", email);
			p.Add("locale", cultureCode);
			var result = SendRequest("forgotPassword", p, null);
			return (result != null) && ((string)result.status == "success");
		}

		public bool ForgotUsernameOrPassword(string email, string cultureCode)
		{
			var p = new JObject();
			p.Add("email", email);
			p.Add("locale", cultureCode);
			var result = SendRequest("forgotUsernameOrPassword", p, null);
			return (result != null) && ((string)result.status == "success");
		}

		public bool CopyProfile(string profileName, string sourceProfileName)
		{
			var p = new JObject();
			p.Add("name", profileName);
			p.Add("sourceProfile", sourceProfileName);
			// The instance's _product value is sent along with both profile names.
			p.Add("product", _product);
			var result = SendRequest("copyProfile", p, null);
			return (result != null) && ((string)result.status == "success");
		}
	}
}
