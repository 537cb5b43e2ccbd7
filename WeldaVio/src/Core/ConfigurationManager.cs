/*
 * Holds the single IConfiguration that the rest of the program reads through the static
 * Configuration property. The property stays null until InstantiateConfiguration has run, and each
 * later call replaces the instance.
 */
namespace WeldaVio.Core
{
    public static class ConfigurationManager
    {
        public static IConfiguration Configuration { get; private set; }

        public static void InstantiateConfiguration(ConfigurationType configurationType)
        {
            // Any value other than Standard, including Portable or an undefined cast, selects the
            // file-based PortableConfiguration.
            if (configurationType == ConfigurationType.Standard)
                Configuration = new SettingsConfiguration();
            else
                Configuration = new PortableConfiguration();
        }

        public enum ConfigurationType
        {
            Standard, 
            Portable,
            /// <summary>
            /// Dynamic has the same underlying value as Standard, so passing it selects
            /// SettingsConfiguration.
            /// </summary>
            Dynamic = Standard
        }
    }
}
