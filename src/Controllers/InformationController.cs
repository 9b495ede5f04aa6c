/*
 * Saves the signed-in user's profile from the request body onto their own user row. The caller is
 * found by the name on their authenticated identity, not by anything in the body. The row is
 * loaded, every profile, meal-window and limit field is overwritten from the request, and the
 * system's current unit is stamped on it before the whole row is written back.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;

namespace TalvoDor.SmartGlyc.Controllers
{
    /// <summary>
    /// The signed-in user's own information, with the meal windows and limits their reports use.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("[controller]")]
    public class InformationController : ControllerBase
    {
        [HttpPost]
        public IActionResult PostInformation([FromBody] RequestInformation request)
        {
            // The name comes from the Name claim of the caller's token, which
            // AuthModule.CreateToken sets to the username, so a caller can only change their own
            // row.
            string? authenticatedUsername = User.Identity?.Name;
            // The username is passed as a parameter, so SQLite matches it exactly.
            var user = SQLiteUtlis.ConfigDBConnection
                .Query<User>("SELECT * FROM \"user\" WHERE username = ?", authenticatedUsername).FirstOrDefault();
            // Only the first system_config row is read; ConfigDBConnection.Open seeds one if the
            // table is empty. Its unit is stamped on the user at the end.
            var SysConfig = SQLiteUtlis.ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            user!.Name = request.Name;
            user.BirthDate = request.BirthDate;
            user.Height = request.Height;
            user.Weight = request.Weight;
            user.Email = request.Email;
            // The request's DiabetesType is stored in IsDiabetic.
            user.IsDiabetic = request.DiabetesType;
            user.MeasurementTimes = request.DailyMeasurements;
            user.ExerciseMinutes = request.DailyExercise;
            // Each meal window in the request becomes four flat columns on the row: start time,
            // end time, upper limit and lower limit.
            user.BreakfastBeforeStartTime = request.MealSettings.BreakfastBefore.StartTime;
            user.BreakfastBeforeEndTime = request.MealSettings.BreakfastBefore.EndTime;
            user.BreakfastBeforeMaxLimit = request.MealSettings.BreakfastBefore.UpperLimit;
            user.BreakfastBeforeMinLimit = request.MealSettings.BreakfastBefore.LowerLimit;
            user.BreakfastAfterStartTime = request.MealSettings.BreakfastAfter.StartTime;
            user.BreakfastAfterEndTime = request.MealSettings.BreakfastAfter.EndTime;
            user.BreakfastAfterMaxLimit = request.MealSettings.BreakfastAfter.UpperLimit;
            user.BreakfastAfterMinLimit = request.MealSettings.BreakfastAfter.LowerLimit;
            user.LunchBeforeStartTime = request.MealSettings.LunchBefore.StartTime;
            user.LunchBeforeEndTime = request.MealSettings.LunchBefore.EndTime;
            user.LunchBeforeMaxLimit = request.MealSettings.LunchBefore.UpperLimit;
            user.LunchBeforeMinLimit = request.MealSettings.LunchBefore.LowerLimit;
            user.LunchAfterStartTime = request.MealSettings.LunchAfter.StartTime;
            user.LunchAfterEndTime = request.MealSettings.LunchAfter.EndTime;
            user.LunchAfterMaxLimit = request.MealSettings.LunchAfter.UpperLimit;
            user.LunchAfterMinLimit = request.MealSettings.LunchAfter.LowerLimit;
            user.DinnerBeforeStartTime = request.MealSettings.DinnerBefore.StartTime;
            user.DinnerBeforeEndTime = request.MealSettings.DinnerBefore.EndTime;
            user.DinnerBeforeMaxLimit = request.MealSettings.DinnerBefore.UpperLimit;
            user.DinnerBeforeMinLimit = request.MealSettings.DinnerBefore.LowerLimit;
            user.DinnerAfterStartTime = request.MealSettings.DinnerAfter.StartTime;
            user.DinnerAfterEndTime = request.MealSettings.DinnerAfter.EndTime;
            user.DinnerAfterMaxLimit = request.MealSettings.DinnerAfter.UpperLimit;
            user.DinnerAfterMinLimit = request.MealSettings.DinnerAfter.LowerLimit;
            // The request's Bedtime window is stored in the Night columns.
            user.NightStartTime = request.MealSettings.Bedtime.StartTime;
            user.NightEndTime = request.MealSettings.Bedtime.EndTime;
            user.NightMaxLimit = request.MealSettings.Bedtime.UpperLimit;
            user.NightMinLimit = request.MealSettings.Bedtime.LowerLimit;
            // The overall blood-sugar limits are stored apart from the per-meal limits, as the
            // over-range bounds.
            user.OverRangeMaxLimit = request.BloodSugarSettings.UpperLimit;
            user.OverRangeMinLimit = request.BloodSugarSettings.LowerLimit;
            // The limits just saved are tagged with the unit the system uses now, so later readers
            // know which unit they are in.
            user.ConfigUnit = SysConfig!.Unit;
            // Update writes every column of the row by its primary key. Fields the request does
            // not touch keep the values loaded above.
            SQLiteUtlis.ConfigDBConnection.Update(user);
            return Ok("success");
        }
    }
}
