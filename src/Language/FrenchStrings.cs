/*
 * Supplies French text for the BaseLanguageStrings labels overridden here: patient details,
 * glucose statistics, record columns, paging words, meal periods, age and body units, and diabetes
 * types. Each property is expression-bodied and returns a fixed literal on each read, so the class
 * holds no state and any instance gives the same text.
 */
using System;

namespace TalvoDor.SmartGlyc.Language
{
    public class FrenchStrings : BaseLanguageStrings
    {
        #region PersonalInfo
        /// <summary>
        /// Labels for the patient header. Age returns the word only, while the age unit words come
        /// from AgeYear, AgeMonth and AgeDay further down.
        /// </summary>
        public override string AccountNumber => "Numéro de compte";

        public override string MedicalRecordNumber => "Numéro de dossier médical";
        public override string TypesOfDiabetes => "Types de Diabète";
        public override string QueryDate => "Date de Requête";

        public override string Name => "Nom";

        public override string Height => "Taille";

        public override string DailyMeasurements => "Mesures Quotidiennes";

        public override string Birthday => "Date de Naissance";

        public override string Weight => "Poids";

        public override string DailyExerciseTime => "Temps d'Exercice Quotidien";

        public override string Age => "Âge";

        #endregion PersonalInfo
        #region Stats

        public override string QueryRange => "Plage de Requête";
        public override string QueryDateTimeRange => "Plage de Date et Heure de Requête";

        public override string Statistics => "Statistiques";

        public override string NumberOfDetections => "Nombre de tests";

        public override string AverageNumberOfTestsPerDay => "Nombre moyen de tests quotidiens";

        public override string AverageValue => "Valeur Moyenne";

        public override string StandardDeviation => "Écart-Type";

        /// <summary>
        /// A1C stays untranslated, the same text as in the Chinese strings.
        /// </summary>
        public override string A1C => "A1C";

        public override string BloodSugarDistribution => "Pourcentage de distribution du glucose";

        public override string HighBloodSugarRatio => "Ratio de Glycémie Élevée";

        public override string LowBloodSugarRatio => "Ratio de Glycémie Basse";

        public override string WithinTargetRange => "Dans la Plage Cible";
        /// <summary>
        /// Returns the French term for a pie chart.
        /// </summary>
        public override string BloodGlucoseTestDistribution => "Diagramme circulaire";
        public override string NormalBloodSugar => "Normal";

        public override string HighBloodSugar => "Haut";

        public override string LowBloodSugar => "Bas";
        #endregion Stats

        #region DataRecord
        public override string Number => "Nombre";

        public override string DateTime => "Date et Heure";

        public override string BloodSugarValue => "Valeur";

        public override string Unit => "Unité";

        public override string Flag => "Indicateur";

        public override string Status => "Statut";

        public override string Note => "Note";



        #endregion DataRecord

        #region ListController

        /// <summary>
        /// CurrentPage and Page return the same word, "Page"; TotalPage returns "Total".
        /// </summary>
        public override string CurrentPage => "Page";

        public override string Page => "Page";

        public override string Pages => "Pages";

        public override string TotalPage => "Total";
        #endregion ListController

        #region UnitName

        public override string Times => "Fois";

        public override string Minute => "Minute";

        /// <summary>
        /// Meal periods pair a before and an after text for breakfast, lunch and dinner, and a
        /// before text for sleep.
        /// </summary>
        public override string BreakfastBeforce => "Avant le Petit-Déjeuner";

        public override string BreakfastAfter => "Après le Petit-Déjeuner";

        public override string LunchBeforce => "Avant le Déjeuner";

        public override string LunchAfter => "Après le Déjeuner";

        public override string DinnerBeforce => "Avant le Dîner";

        public override string DinnerAfter => "Après le Dîner";

        public override string SleepBeforce => "Avant le Sommeil";

        public override string NoFlag => "Aucune Étiquette";

        /// <summary>
        /// Age units are lower-case plural words, unlike the title-cased labels above.
        /// </summary>
        public override string AgeYear => "ans";

        public override string AgeMonth => "mois";

        public override string AgeDay => "jours";

        /// <summary>
        /// DiabeticType0 to DiabeticType5 map to none, type 1, type 2, gestational diabetes,
        /// hyperglycaemia and hypoglycaemia, in that order.
        /// </summary>
        public override string DiabeticType0 => "Aucun";

        public override string DiabeticType1 => "Diabète de Type 1";

        public override string DiabeticType2 => "Diabète de Type 2";

        public override string DiabeticType3 => "Diabète Gestationnel";

        public override string DiabeticType4 => "Hyperglycémie";

        public override string DiabeticType5 => "Hypoglycémie";

        /// <summary>
        /// Units are given as the abbreviations cm and kg, whereas the Chinese strings spell them
        /// out.
        /// </summary>
        public override string HeightUnit => "cm";

        public override string WeightUnit => "kg";
        #endregion UnitName
        public override string Settings => "Paramètres";



        /// <summary>
        /// Date and Time are separate labels, apart from the combined DateTime above.
        /// </summary>
        public override string Date => "Date";
        public override string Time => "Heure";
        /// <summary>
        /// Column headers for insulin, carbohydrate and device use a HeaderCell_ prefix in their
        /// property names.
        /// </summary>
        public override string HeaderCell_Insulin => "Insuline";
        public override string HeaderCell_Carb => "Glucides";
        public override string HeaderCell_Device => "Appareil";
        /// <summary>
        /// GlicemicIndex keeps its spelling as the member name; the text is the French for glycemic
        /// index.
        /// </summary>
        public override string GlicemicIndex => "Indice glycémique";
        public override string Period => "Période";
    }
}
