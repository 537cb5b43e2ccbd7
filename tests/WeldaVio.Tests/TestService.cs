using System.IO;
using System.Net;
using WeldaVio.Core;
using WeldaVio.Stubs.Server;

namespace WeldaVio.Tests
{
    /// <summary>
    /// The program's service as the program creates it, with portable settings in the test
    /// folder, and the web-service stand-in on a free loopback port as the HTTP proxy of all
    /// requests.
    /// </summary>
    public static class TestService
    {
        private static WeldaVioService _service;
        public static StubServer Server { get; private set; }

        public static WeldaVioService Create()
        {
            if (_service == null)
            {
                var data = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data");
                if (Directory.Exists(data))
                    Directory.Delete(data, true);
                File.Delete(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "settings.json"));

                Server = new StubServer();
                int port = Server.Start(0);
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);

                ConfigurationManager.InstantiateConfiguration(ConfigurationManager.ConfigurationType.Portable);
                _service = new WeldaVioService(isPortable: true, isSolmerix: false);
            }
            return _service;
        }

        /// <summary>Signs the stand-in's test account in through the program's client.</summary>
        public static GarveTec_API.UserInfo Login()
        {
            return Create().ApiRequests.Login("tester", "tester-password");
        }
    }
}
