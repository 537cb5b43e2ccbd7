using WeldaVio.Core;

namespace WeldaVio.Tests
{
    /// <summary>
    /// The program's service as the program creates it, with portable settings in the test folder.
    /// </summary>
    public static class TestService
    {
        private static WeldaVioService _service;

        public static WeldaVioService Create()
        {
            if (_service == null)
            {
                var data = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data");
                if (System.IO.Directory.Exists(data))
                    System.IO.Directory.Delete(data, true);
                ConfigurationManager.InstantiateConfiguration(ConfigurationManager.ConfigurationType.Portable);
                _service = new WeldaVioService(isPortable: true, isSolmerix: false);
            }
            return _service;
        }
    }
}
