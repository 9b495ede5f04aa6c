/*
 * Serves authenticated HTTP endpoints that list, read, create, update and delete patient rows in
 * the SQLite configuration database, each scoped to the account that created them. Actions resolve
 * the caller by matching User.Identity.Name against the user table, then filter patients on the
 * create column that holds that account's id. The first system_config row supplies the date
 * display format and the glucose unit. That format drives date reformatting when listing, the unit
 * drives limit conversion on single reads, and the same unit is stamped on every write. Create and
 * edit copy the same RequestInformation shape field by field onto a Patients row and refuse a name
 * already used by any patient in the table.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using TalvoDor.SmartGlyc.Database;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.BasicUtlis;

namespace TalvoDor.SmartGlyc.Controllers
{
    [ApiController]
    [Authorize]
    [Route("[controller]")]
    public partial class PatientsDataController : ControllerBase
    {
        private readonly ILogger<PatientsDataController> _logger;

        private byte[]? _ChartImage;
        private byte[]? _PieImage;
        private int? _PatientID;

        private RequestExportReport _Request = new RequestExportReport();
        private Patients _User = new Patients();

        private LanguageManager languageManager = LanguageManager.Instance;

        private ReportStatistics _ReportStatistics = new ReportStatistics();
        
        private SystemConfig _SysConfig = new SystemConfig();
        public PatientsDataController(ILogger<PatientsDataController> logger)
        {
            _logger = logger;
        }

        // 登入者的帳號 id
        private int? CallerId() => SQLiteUtlis.ConfigDBConnection
            .Query<User>("SELECT * FROM \"user\" WHERE username = ?", User.Identity?.Name).FirstOrDefault()?.Id;

        // 病患存在且由登入者建立
        private bool OwnsPatient(object? id) => SQLiteUtlis.ConfigDBConnection
            .Query<Patients>("SELECT * FROM \"patients\" WHERE id = ? AND \"create\" = ?", id, CallerId()).Any();

        /// <summary>
        /// Lists the caller's patients with BirthDate and CreateAt rewritten for display. It
        /// depends on the caller having a user row and on system_config holding at least one row,
        /// since both lookups are dereferenced with the null-forgiving operator.
        /// </summary>
        [HttpGet("all")]
        public IActionResult GetAllPatientsData()
        {
            string? authenticatedUsername = User.Identity?.Name;
            var authenticatedUsers = SQLiteUtlis.ConfigDBConnection
                .Query<User>("SELECT * FROM \"user\" WHERE username = ?", authenticatedUsername).FirstOrDefault();
            // Only patients whose create column equals the caller's id are returned, so two
            // accounts never see each other's lists through this action.
            var users = SQLiteUtlis.ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\" WHERE \"create\" = ?", authenticatedUsers!.Id);
            var systemConfig = SQLiteUtlis.ConfigDBConnection
                .Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            // Any DateFormat other than exactly "US" falls into the day-first branch. For example,
            // month 3 day 5 renders as 03-05 followed by the four-digit year under "US", and as
            // 05-03 otherwise.
            if (systemConfig!.DateFormat == "US")
            {
                foreach(var user in users)
                {
                    // DateTime.Parse reads the stored string with the current culture and throws
                    // FormatException on text it cannot parse, which fails the whole request.
                    // CreateAt keeps its 24-hour time after the date.
                    user.BirthDate = DateTime.Parse(user.BirthDate).ToString("MM-dd-yyyy");
                    user.CreateAt = DateTime.Parse(user.CreateAt).ToString("MM-dd-yyyy HH:mm:ss");
                }
            }
            else
            {
                foreach(var user in users)
                {
                    user.BirthDate = DateTime.Parse(user.BirthDate).ToString("dd-MM-yyyy");
                    user.CreateAt = DateTime.Parse(user.CreateAt).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }
            // The reformatting only changes the objects being serialized; nothing is written back,
            // so stored dates keep their original text.
            return Ok(users);
        }

        /// <summary>
        /// With an id, returns one owned patient with limits adjusted to the current system unit;
        /// without an id, returns every patient the caller created.
        /// </summary>
        [HttpGet("patients_data")]
        public IActionResult GetPatientsData([FromQuery] int? id)
        {
            if (id != null)
            {
                // The create = ? filter makes patients of other accounts look absent. If CallerId
                // yields null, the bound NULL never compares equal in SQL, so the lookup finds
                // nothing and the caller gets 404.
                var user = SQLiteUtlis.ConfigDBConnection
                    .Query<Patients>("SELECT * FROM \"patients\" WHERE id = ? AND \"create\" = ?", id, CallerId())
                    .FirstOrDefault();
                if (user == null)
                {
                    return NotFound("查詢不到該病患");
                }
                var SysConfig = SQLiteUtlis.ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
                // The limits are stored in the unit that was current when the row was last saved
                // (ConfigUnit). They are converted only when the system unit has changed since
                // then.
                if(SysConfig!.Unit != user!.ConfigUnit)
                {
                    // Each of the sixteen limit fields is passed through UnitConverter.Converter
                    // with the system unit first, the patient's stored unit second and the value
                    // third. Changing the argument order changes which way the conversion runs.
                    user!.BreakfastBeforeMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.BreakfastBeforeMaxLimit);
                    user!.BreakfastBeforeMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.BreakfastBeforeMinLimit);
                    user!.BreakfastAfterMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.BreakfastAfterMaxLimit);
                    user!.BreakfastAfterMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.BreakfastAfterMinLimit);
                    user!.LunchBeforeMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.LunchBeforeMaxLimit);
                    user!.LunchBeforeMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.LunchBeforeMinLimit);
                    user!.LunchAfterMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.LunchAfterMaxLimit);
                    user!.LunchAfterMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.LunchAfterMinLimit);
                    user!.DinnerBeforeMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.DinnerBeforeMaxLimit);
                    user!.DinnerBeforeMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.DinnerBeforeMinLimit);
                    user!.DinnerAfterMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.DinnerAfterMaxLimit);
                    user!.DinnerAfterMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.DinnerAfterMinLimit);
                    user!.NightMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.NightMaxLimit);
                    user!.NightMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.NightMinLimit);
                    user!.OverRangeMaxLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.OverRangeMaxLimit);
                    user!.OverRangeMinLimit = UnitConverter.Converter(SysConfig.Unit, user.ConfigUnit, user.OverRangeMinLimit);
                    // The converted values live only in the returned object; no Update follows, so
                    // the stored row keeps its original unit and numbers. Both returns send the
                    // same object.
                    return Ok(user);
                }
                return Ok(user);
            }
            // The id-less path returns raw rows with no unit conversion and no date reformatting,
            // unlike the "all" endpoint.
            var patientsData = SQLiteUtlis.ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\" WHERE \"create\" = ?", CallerId());
            return Ok(patientsData);
        }

        /// <summary>
        /// Deletes one owned patient together with every patients_meter_data row whose patient
        /// column matches the id. A missing id and a patient that is not found or not owned both
        /// produce 404.
        /// </summary>
        [HttpDelete("patients")]
        public IActionResult DeletePatients([FromQuery] int? id)
        {
            if (id != null)
            {
                var user = SQLiteUtlis.ConfigDBConnection
                    .Query<Patients>("SELECT * FROM \"patients\" WHERE id = ? AND \"create\" = ?", id, CallerId())
                    .FirstOrDefault();
                if (user == null)
                {
                    return NotFound("查詢不到該病患");
                }
                // Meter rows are fetched by the requested id before the patient row is removed.
                // Ownership was already proven by the lookup above, so only the caller's own
                // patient's readings are selected.
                var userImages = SQLiteUtlis.ConfigDBConnection
                    .Query<PatientsMeterData>("SELECT * FROM \"patients_meter_data\" WHERE patient = ?", id);
                // The patient row is deleted first and each meter row afterwards, one Delete per
                // row. No transaction wraps them, so a failure partway leaves the earlier
                // deletions in place.
                SQLiteUtlis.ConfigDBConnection.Delete(user!);
                foreach(var img in userImages)
                {
                    SQLiteUtlis.ConfigDBConnection.Delete(img!);
                }
                // The response body is the patient as it was read before deletion.
                return Ok(user);
            }
            return NotFound("查詢不到該病患");
        }

        /// <summary>
        /// Creates a patient owned by the caller from the request body. It returns 200 with a fixed
        /// message on success and 404 when the caller's id is not positive or the name is taken.
        /// </summary>
        [HttpPost("add_patients_data")]
        public IActionResult AddPatientsData([FromBody] RequestInformation request)
        {
            string? authenticatedUsername = User.Identity?.Name;
            var authenticatedUsers = SQLiteUtlis.ConfigDBConnection
                .Query<User>("SELECT * FROM \"user\" WHERE username = ?", authenticatedUsername).FirstOrDefault();
            // Accounts whose id is zero or negative are rejected before any patient data is read.
            if(authenticatedUsers!.Id <= 0)
            {
                return NotFound("錯誤使用者");
            }
            // The name check reads every patient in the table, not just the caller's. A name used
            // under any account therefore blocks creation, and the == comparison is exact and
            // case-sensitive.
            var allPatients = SQLiteUtlis.ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\"");
            
            if (!allPatients.Any(r => r.Name == request.Name))
            {
                var SysConfig = SQLiteUtlis.ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
                Patients patientsData = new Patients();
                patientsData.Name = request.Name;
                patientsData.BirthDate = request.BirthDate;
                patientsData.Height = request.Height;
                patientsData.Weight = request.Weight;
                patientsData.Email = request.Email;
                // Request and column names differ here: DiabetesType feeds IsDiabetic,
                // DailyMeasurements feeds MeasurementTimes, and DailyExercise feeds
                // ExerciseMinutes.
                patientsData.IsDiabetic = request.DiabetesType;
                patientsData.MeasurementTimes = request.DailyMeasurements;
                patientsData.ExerciseMinutes = request.DailyExercise;
                // Every meal slot in MealSettings is dereferenced directly. A request body that
                // leaves out any slot, or BloodSugarSettings, raises NullReferenceException
                // instead of a validation response.
                patientsData.BreakfastBeforeStartTime = request.MealSettings.BreakfastBefore.StartTime;
                patientsData.BreakfastBeforeEndTime = request.MealSettings.BreakfastBefore.EndTime;
                patientsData.BreakfastBeforeMaxLimit = request.MealSettings.BreakfastBefore.UpperLimit;
                patientsData.BreakfastBeforeMinLimit = request.MealSettings.BreakfastBefore.LowerLimit;
                patientsData.BreakfastAfterStartTime = request.MealSettings.BreakfastAfter.StartTime;
                patientsData.BreakfastAfterEndTime = request.MealSettings.BreakfastAfter.EndTime;
                patientsData.BreakfastAfterMaxLimit = request.MealSettings.BreakfastAfter.UpperLimit;
                patientsData.BreakfastAfterMinLimit = request.MealSettings.BreakfastAfter.LowerLimit;
                patientsData.LunchBeforeStartTime = request.MealSettings.LunchBefore.StartTime;
                patientsData.LunchBeforeEndTime = request.MealSettings.LunchBefore.EndTime;
                patientsData.LunchBeforeMaxLimit = request.MealSettings.LunchBefore.UpperLimit;
                patientsData.LunchBeforeMinLimit = request.MealSettings.LunchBefore.LowerLimit;
                patientsData.LunchAfterStartTime = request.MealSettings.LunchAfter.StartTime;
                patientsData.LunchAfterEndTime = request.MealSettings.LunchAfter.EndTime;
                patientsData.LunchAfterMaxLimit = request.MealSettings.LunchAfter.UpperLimit;
                patientsData.LunchAfterMinLimit = request.MealSettings.LunchAfter.LowerLimit;
                patientsData.DinnerBeforeStartTime = request.MealSettings.DinnerBefore.StartTime;
                patientsData.DinnerBeforeEndTime = request.MealSettings.DinnerBefore.EndTime;
                patientsData.DinnerBeforeMaxLimit = request.MealSettings.DinnerBefore.UpperLimit;
                patientsData.DinnerBeforeMinLimit = request.MealSettings.DinnerBefore.LowerLimit;
                patientsData.DinnerAfterStartTime = request.MealSettings.DinnerAfter.StartTime;
                patientsData.DinnerAfterEndTime = request.MealSettings.DinnerAfter.EndTime;
                patientsData.DinnerAfterMaxLimit = request.MealSettings.DinnerAfter.UpperLimit;
                patientsData.DinnerAfterMinLimit = request.MealSettings.DinnerAfter.LowerLimit;
                // The Bedtime slot of the request is stored in the Night columns.
                patientsData.NightStartTime = request.MealSettings.Bedtime.StartTime;
                patientsData.NightEndTime = request.MealSettings.Bedtime.EndTime;
                patientsData.NightMaxLimit = request.MealSettings.Bedtime.UpperLimit;
                patientsData.NightMinLimit = request.MealSettings.Bedtime.LowerLimit;
                // The overall blood sugar bounds go to the OverRange columns, separate from the
                // per-meal limits.
                patientsData.OverRangeMaxLimit = request.BloodSugarSettings.UpperLimit;
                patientsData.OverRangeMinLimit = request.BloodSugarSettings.LowerLimit;
                // The creator and last modifier both start as the caller. Create is the column
                // every read and ownership check filters on, so it must hold the owner's id.
                patientsData.Create = authenticatedUsers.Id;
                // Timestamps are stored as local time in sortable year-month-day text, which the
                // listing action later parses and reformats.
                patientsData.CreateAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                patientsData.ModificaAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                patientsData.Modifica = authenticatedUsers.Id;
                // The limits are saved exactly as submitted and tagged with the system unit
                // current at save time. GetPatientsData later uses that tag to decide whether to
                // convert.
                patientsData.ConfigUnit = SysConfig!.Unit;
                patientsData.Case = request.Case;
                SQLiteUtlis.ConfigDBConnection.Insert(patientsData);
                return Ok("新增成功");
            }
            // A duplicate name answers 404 with "name fail", not a conflict status.
            return NotFound("name fail");
        }

        /// <summary>
        /// Replaces an owned patient's data with the request body. The name may stay the same, or
        /// may change to one that no patient in the table uses.
        /// </summary>
        [HttpPost("patients_data")]
        public IActionResult PostPatientsData([FromQuery] int? id, [FromBody] RequestInformation request)
        {
            if(id != null)
            {
                string? authenticatedUsername = User.Identity?.Name;
                var authenticatedUsers = SQLiteUtlis.ConfigDBConnection
                    .Query<User>("SELECT * FROM \"user\" WHERE username = ?", authenticatedUsername).FirstOrDefault();
                // The owner lookup repeats the rule in CallerId. A missing user row leaves the id
                // null, the query matches nothing, and the caller gets 404.
                var user = SQLiteUtlis.ConfigDBConnection
                .Query<Patients>("SELECT * FROM \"patients\" WHERE id = ? AND \"create\" = ?", id, authenticatedUsers?.Id)
                .FirstOrDefault();
                if (user == null)
                {
                    return NotFound("找不到病患");
                }
                var SysConfig = SQLiteUtlis.ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
                // A new Patients object is filled instead of editing the loaded one. Every column,
                // including limits and times, is therefore overwritten from the request, and any
                // field the request leaves out is stored with its default.
                Patients patientsData = new Patients();
                // Every patient in the table is loaded for the rename uniqueness check below. The
                // same-name branch does not use this list.
                var allPatients = SQLiteUtlis.ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\"");

                // An unchanged name skips the uniqueness check, since the only match would be this
                // patient's own row.
                if (user!.Name == request.Name)
                {
                    patientsData.Name = user.Name;
                    patientsData.BirthDate = request.BirthDate;
                    patientsData.Height = request.Height;
                    patientsData.Weight = request.Weight;
                    patientsData.Email = request.Email;
                    patientsData.IsDiabetic = request.DiabetesType;
                    patientsData.MeasurementTimes = request.DailyMeasurements;
                    patientsData.ExerciseMinutes = request.DailyExercise;
                    patientsData.BreakfastBeforeStartTime = request.MealSettings.BreakfastBefore.StartTime;
                    patientsData.BreakfastBeforeEndTime = request.MealSettings.BreakfastBefore.EndTime;
                    patientsData.BreakfastBeforeMaxLimit = request.MealSettings.BreakfastBefore.UpperLimit;
                    patientsData.BreakfastBeforeMinLimit = request.MealSettings.BreakfastBefore.LowerLimit;
                    patientsData.BreakfastAfterStartTime = request.MealSettings.BreakfastAfter.StartTime;
                    patientsData.BreakfastAfterEndTime = request.MealSettings.BreakfastAfter.EndTime;
                    patientsData.BreakfastAfterMaxLimit = request.MealSettings.BreakfastAfter.UpperLimit;
                    patientsData.BreakfastAfterMinLimit = request.MealSettings.BreakfastAfter.LowerLimit;
                    patientsData.LunchBeforeStartTime = request.MealSettings.LunchBefore.StartTime;
                    patientsData.LunchBeforeEndTime = request.MealSettings.LunchBefore.EndTime;
                    patientsData.LunchBeforeMaxLimit = request.MealSettings.LunchBefore.UpperLimit;
                    patientsData.LunchBeforeMinLimit = request.MealSettings.LunchBefore.LowerLimit;
                    patientsData.LunchAfterStartTime = request.MealSettings.LunchAfter.StartTime;
                    patientsData.LunchAfterEndTime = request.MealSettings.LunchAfter.EndTime;
                    patientsData.LunchAfterMaxLimit = request.MealSettings.LunchAfter.UpperLimit;
                    patientsData.LunchAfterMinLimit = request.MealSettings.LunchAfter.LowerLimit;
                    patientsData.DinnerBeforeStartTime = request.MealSettings.DinnerBefore.StartTime;
                    patientsData.DinnerBeforeEndTime = request.MealSettings.DinnerBefore.EndTime;
                    patientsData.DinnerBeforeMaxLimit = request.MealSettings.DinnerBefore.UpperLimit;
                    patientsData.DinnerBeforeMinLimit = request.MealSettings.DinnerBefore.LowerLimit;
                    patientsData.DinnerAfterStartTime = request.MealSettings.DinnerAfter.StartTime;
                    patientsData.DinnerAfterEndTime = request.MealSettings.DinnerAfter.EndTime;
                    patientsData.DinnerAfterMaxLimit = request.MealSettings.DinnerAfter.UpperLimit;
                    patientsData.DinnerAfterMinLimit = request.MealSettings.DinnerAfter.LowerLimit;
                    patientsData.NightStartTime = request.MealSettings.Bedtime.StartTime;
                    patientsData.NightEndTime = request.MealSettings.Bedtime.EndTime;
                    patientsData.NightMaxLimit = request.MealSettings.Bedtime.UpperLimit;
                    patientsData.NightMinLimit = request.MealSettings.Bedtime.LowerLimit;
                    patientsData.OverRangeMaxLimit = request.BloodSugarSettings.UpperLimit;
                    patientsData.OverRangeMinLimit = request.BloodSugarSettings.LowerLimit;
                    // Copying the existing key makes Update target this patient's row rather than
                    // adding a new one.
                    patientsData.Id = user!.Id;
                    // The row matched create equal to the caller's id, so writing the caller's id
                    // keeps ownership unchanged.
                    patientsData.Create = authenticatedUsers!.Id;
                    // The original creation time is carried over; only ModificaAt and Modifica
                    // change to the current time and the caller.
                    patientsData.CreateAt = user!.CreateAt;
                    patientsData.ModificaAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    patientsData.Modifica = authenticatedUsers.Id;
                    // The unit tag is reset to the current system unit while the limits come
                    // straight from the request. The stored numbers are therefore read as being in
                    // the current unit from now on.
                    patientsData.ConfigUnit = SysConfig!.Unit;
                    patientsData.Case = request.Case;
                    SQLiteUtlis.ConfigDBConnection.Update(patientsData);
                    // The response body is the row as read before the update, so it shows the old
                    // values, not the ones just saved.
                    return Ok(user);
                }


                // A rename goes through only when no patient in any account has the new name. For
                // example, renaming to a name another account already uses ends in 404 with "name
                // fail".
                if (!allPatients.Any(r => r.Name == request.Name))
                {
                    patientsData.Name = request.Name;
                    patientsData.BirthDate = request.BirthDate;
                    patientsData.Height = request.Height;
                    patientsData.Weight = request.Weight;
                    patientsData.Email = request.Email;
                    patientsData.IsDiabetic = request.DiabetesType;
                    patientsData.MeasurementTimes = request.DailyMeasurements;
                    patientsData.ExerciseMinutes = request.DailyExercise;
                    patientsData.BreakfastBeforeStartTime = request.MealSettings.BreakfastBefore.StartTime;
                    patientsData.BreakfastBeforeEndTime = request.MealSettings.BreakfastBefore.EndTime;
                    patientsData.BreakfastBeforeMaxLimit = request.MealSettings.BreakfastBefore.UpperLimit;
                    patientsData.BreakfastBeforeMinLimit = request.MealSettings.BreakfastBefore.LowerLimit;
                    patientsData.BreakfastAfterStartTime = request.MealSettings.BreakfastAfter.StartTime;
                    patientsData.BreakfastAfterEndTime = request.MealSettings.BreakfastAfter.EndTime;
                    patientsData.BreakfastAfterMaxLimit = request.MealSettings.BreakfastAfter.UpperLimit;
                    patientsData.BreakfastAfterMinLimit = request.MealSettings.BreakfastAfter.LowerLimit;
                    patientsData.LunchBeforeStartTime = request.MealSettings.LunchBefore.StartTime;
                    patientsData.LunchBeforeEndTime = request.MealSettings.LunchBefore.EndTime;
                    patientsData.LunchBeforeMaxLimit = request.MealSettings.LunchBefore.UpperLimit;
                    patientsData.LunchBeforeMinLimit = request.MealSettings.LunchBefore.LowerLimit;
                    patientsData.LunchAfterStartTime = request.MealSettings.LunchAfter.StartTime;
                    patientsData.LunchAfterEndTime = request.MealSettings.LunchAfter.EndTime;
                    patientsData.LunchAfterMaxLimit = request.MealSettings.LunchAfter.UpperLimit;
                    patientsData.LunchAfterMinLimit = request.MealSettings.LunchAfter.LowerLimit;
                    patientsData.DinnerBeforeStartTime = request.MealSettings.DinnerBefore.StartTime;
                    patientsData.DinnerBeforeEndTime = request.MealSettings.DinnerBefore.EndTime;
                    patientsData.DinnerBeforeMaxLimit = request.MealSettings.DinnerBefore.UpperLimit;
                    patientsData.DinnerBeforeMinLimit = request.MealSettings.DinnerBefore.LowerLimit;
                    patientsData.DinnerAfterStartTime = request.MealSettings.DinnerAfter.StartTime;
                    patientsData.DinnerAfterEndTime = request.MealSettings.DinnerAfter.EndTime;
                    patientsData.DinnerAfterMaxLimit = request.MealSettings.DinnerAfter.UpperLimit;
                    patientsData.DinnerAfterMinLimit = request.MealSettings.DinnerAfter.LowerLimit;
                    patientsData.NightStartTime = request.MealSettings.Bedtime.StartTime;
                    patientsData.NightEndTime = request.MealSettings.Bedtime.EndTime;
                    patientsData.NightMaxLimit = request.MealSettings.Bedtime.UpperLimit;
                    patientsData.NightMinLimit = request.MealSettings.Bedtime.LowerLimit;
                    patientsData.OverRangeMaxLimit = request.BloodSugarSettings.UpperLimit;
                    patientsData.OverRangeMinLimit = request.BloodSugarSettings.LowerLimit;
                    // This branch matches the same-name branch except that the name comes from the
                    // request, so both branches must be edited together to keep them in step.
                    patientsData.Id = user!.Id;
                    patientsData.Create = authenticatedUsers!.Id;
                    patientsData.CreateAt = user!.CreateAt;
                    patientsData.ModificaAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    patientsData.Modifica = authenticatedUsers.Id;
                    patientsData.ConfigUnit = SysConfig!.Unit;
                    patientsData.Case = request.Case;
                    SQLiteUtlis.ConfigDBConnection.Update(patientsData);
                    return Ok(user);
                }
                // The name is taken elsewhere in the table; nothing is written.
                return NotFound("name fail");
                
            }
            // A request without an id query value is answered the same way as a patient that does
            // not exist.
            return NotFound("找不到病患");
        }
    }
}
