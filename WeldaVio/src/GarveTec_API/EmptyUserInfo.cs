/*
 * Supplies a user record with blank identity fields, zero OCR request counts and a license marked
 * expired.
 */
namespace WeldaVio.GarveTec_API
{
	using System;
	using System.ServiceModel;

	public class EmptyUserInfo : UserInfo
	{
		public EmptyUserInfo() : base("", "", "")
		{
			Username = "";
			Name = "";
			Email = "";
			OCRRequests = new UserOCRRequests(0, 0);
			AWLicenseInfo = new LicenseInfo("", "", "", DateTime.Now, true, "expired");
		}
	}
}
