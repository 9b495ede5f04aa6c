using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models.Mobile;

namespace TalvoDor.SmartGlyc.Services
{
    /// <summary>
    /// Loads one patient for the mobile API.
    /// </summary>
    public class PatientHandler
    {
        public Patient Patient { get; }

        public PatientHandler(DataBaseHandler? database, string patientId)
        {
            Patient = ConfigDBConnection.Query<Patient>("SELECT * FROM \"patients\" WHERE id = ?", patientId).First();
        }

        /// <summary>
        /// Patients have no language of their own, so the stored system language is used.
        /// </summary>
        public BaseLanguageStrings GetPatientLanguageStrings()
        {
            LanguageManager.Instance.SetLanguage(DataBaseHandler.SystemConfig.Language);
            return LanguageManager.Instance.Current;
        }
    }
}
