/*
 * Settings the program reads and writes: culture and identity strings, prediction display flags,
 * and whether two editing notices are shown.
 */
namespace WeldaVio.Configuration
{
    public interface IConfiguration
    {
        string CultureCode { get; set; }
        string SessionId { get; set; }
        string MachineId { get; set; }
        string ProfileName { get; set; }

        bool PredictionsFixed { get; set; }
        bool DictionaryPredictionsVisible { get; set; }

        bool ShowEditPDFNotice { get; set; }
        bool ShowEditMultilineFormFieldNotice { get; set; }

    }
}
