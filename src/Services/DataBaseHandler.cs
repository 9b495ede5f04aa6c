/*
 * Reads patients and readings from the configuration database and judges each reading against the
 * patient's meal slots. Slots builds the ordered slot list with limits converted to the system
 * unit. PatientsMeterResults_GetData puts each reading from PatientsMeterData_GetData into the
 * first slot that holds its clock time and rates it TooHigh, TooLow or Normal. The warning methods
 * (free-type readings, connection gaps, the down prognosis) build on those reads over windows
 * counted back from Now, so their results move with the wall clock. The class has no fields, and
 * each call queries the database again, including SystemConfig on every access.
 */
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using TalvoDor.SmartGlyc.Models.Mobile;
using TalvoDor.SmartGlyc.Responses.Mobile;

namespace TalvoDor.SmartGlyc.Services
{
    /// <summary>
    /// The mobile API's reads and writes of patients, their readings (patients_meter_data) and their devices.
    /// Times are Unix milliseconds, values in the system unit.
    /// </summary>
    public class DataBaseHandler
    {
        /// <summary>
        /// ToUnixTimeMilliseconds does not depend on the time zone, so this compares directly with
        /// the stored millisecond timestamps.
        /// </summary>
        private static long Now => DateTimeOffset.Now.ToUnixTimeMilliseconds();

        /// <summary>
        /// Takes the first system_config row; First throws InvalidOperationException when the table
        /// is empty.
        /// </summary>
        public static SystemConfig SystemConfig => ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").First();

        /// <summary>
        /// First throws when no patient has that id.
        /// </summary>
        public static Patients GetPatient(string patientId) => ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\" WHERE id = ?", patientId).First();

        /// <summary>
        /// The reading's value in the given unit, null when its text is no number.
        /// </summary>
        public static double? SystemValue(PatientsMeterData d, string unit) => double.TryParse(d.Value, out double v) ? UnitConverter.Converter(unit, d.Unit, v) : null;

        /// <summary>
        /// The patient's meal slots in the order ReportDataController.Get tries them, limits in the system unit;
        /// NoFlag ends the list with the whole day and the over-range limits.
        /// </summary>
        public static List<(string Flag, string Start, string End, double Min, double Max)> Slots(Patients p)
        {
            // Read once so the local function does not query system_config again for each of the
            // 16 conversions.
            var unit = SystemConfig.Unit;
            // Converts a stored limit from the patient's ConfigUnit into the system unit, with the
            // same argument order SystemValue uses: the system unit, then the value's own unit.
            double C(double v) => UnitConverter.Converter(unit, p.ConfigUnit, v);
            // Order matters: PatientsMeterResults_GetData takes the first slot whose window holds
            // a time, and GetThresholdsAsync reads slots by index 0 to 7, so inserting or
            // reordering entries changes both. NoFlag comes last, so any earlier window wins where
            // it overlaps.
            return new()
            {
                ("BreakfastBefore", p.BreakfastBeforeStartTime, p.BreakfastBeforeEndTime, C(p.BreakfastBeforeMinLimit), C(p.BreakfastBeforeMaxLimit)),
                ("BreakfastAfter", p.BreakfastAfterStartTime, p.BreakfastAfterEndTime, C(p.BreakfastAfterMinLimit), C(p.BreakfastAfterMaxLimit)),
                ("LunchBefore", p.LunchBeforeStartTime, p.LunchBeforeEndTime, C(p.LunchBeforeMinLimit), C(p.LunchBeforeMaxLimit)),
                ("LunchAfter", p.LunchAfterStartTime, p.LunchAfterEndTime, C(p.LunchAfterMinLimit), C(p.LunchAfterMaxLimit)),
                ("DinnerBefore", p.DinnerBeforeStartTime, p.DinnerBeforeEndTime, C(p.DinnerBeforeMinLimit), C(p.DinnerBeforeMaxLimit)),
                ("DinnerAfter", p.DinnerAfterStartTime, p.DinnerAfterEndTime, C(p.DinnerAfterMinLimit), C(p.DinnerAfterMaxLimit)),
                ("Night", p.NightStartTime, p.NightEndTime, C(p.NightMinLimit), C(p.NightMaxLimit)),
                ("NoFlag", "00:00", "23:59", C(p.OverRangeMinLimit), C(p.OverRangeMaxLimit)),
            };
        }

        /// <summary>
        /// Loads every reading of the patient, then filters the span in memory with both bounds
        /// inclusive. The ascending sort is what the gap detection and the newest-reading lookup
        /// depend on.
        /// </summary>
        public List<PatientsMeterData> PatientsMeterData_GetData(string patientId, long start, long end)
        {
            return ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE patient = ?", patientId)
                .Where(d => d.ReadingTimestamp >= start && d.ReadingTimestamp <= end).OrderBy(d => d.ReadingTimestamp).ToList();
        }

        /// <summary>
        /// Each reading of the span in the first slot whose window (hhmm, both ends inclusive) holds its time,
        /// judged against that slot's limits as ReportDataController.Get does.
        /// </summary>
        public List<ReportDataDTO> PatientsMeterResults_GetData(string patientId, long start, long end)
        {
            // The patient and slots are loaded once per call, not once per reading; an unknown id
            // throws here, before any reading is read.
            var slots = Slots(GetPatient(patientId));
            var unit = SystemConfig.Unit;
            return PatientsMeterData_GetData(patientId, start, end).Select(d =>
            {
                // Clock time as hhmm: 7:05 gives 7 * 100 + 5 = 705, and 23:59 gives 2359, the end
                // of the NoFlag window.
                int time = d.Houre * 100 + d.Minute;
                // First throws if no slot's window holds the time.
                var slot = slots.First(s => TimeSlot.Contains(time, s.Start, s.End));
                // Settings shows the slot's limits in the system unit as min~max, for example
                // 70~130.
                var result = new ReportDataDTO { ID = d.Id, Datetime = d.ReadingDateTimeString, Unit = unit, Flag = slot.Flag, Note = d.Note, Settings = $"{slot.Min}~{slot.Max}" };
                // A reading whose text is not a number is still listed with its slot, but Value
                // and Status stay unset.
                if (SystemValue(d, unit) is double value)
                {
                    result.Value = value;
                    // Values on a bound count as normal: with limits 70~130, 130 is Normal, 130.5
                    // is TooHigh and 69.9 is TooLow.
                    result.Status = value > slot.Max ? "TooHigh" : value < slot.Min ? "TooLow" : "Normal";
                }
                return result;
            }).ToList();
        }

        /// <summary>
        /// The devices that sent the patient's readings of the span, with how many each sent.
        /// </summary>
        public Dictionary<string, int> PatientsMeterSensorInfo_GetData(long start, long end, string patientId, string? deviceId)
        {
            // Readings with no device id are counted under the empty key. For example, three
            // readings from one device and one without give that device 3 and the empty key 1.
            return PatientsMeterData_GetData(patientId, start, end).GroupBy(d => d.DeviceId ?? "").ToDictionary(g => g.Key, g => g.Count());
        }

        public Task<Patient?> PatientsGlucoseData_GetPatientFromDevice(string? deviceId)
        {
            // The patient is found through the devices join, and FirstOrDefault gives null for an
            // unknown device. The work runs synchronously and the Task is already completed.
            return Task.FromResult(ConfigDBConnection.Query<Patient>("SELECT p.* FROM patients p JOIN devices d ON d.patient = p.id WHERE d.id = ?", deviceId!).FirstOrDefault());
        }

        /// <summary>
        /// Stores the readings (one per patient and minute, as AddLogs allows) and records each device as its patient's.
        /// </summary>
        public Task<bool> SaveBulkMeterData(List<PatientsMeterData> data)
        {
            foreach (var d in data)
            {
                // Skips a reading when the patient already has one in the same year, month, day,
                // hour and minute, so a resent batch adds nothing. Because earlier items are
                // inserted first, a duplicate later in the same list is skipped too.
                if (ConfigDBConnection.Table<PatientsMeterData>().Count(x => x.Patient == d.Patient && x.Year == d.Year && x.Month == d.Month && x.Day == d.Day && x.Houre == d.Houre && x.Minute == d.Minute) == 0)
                {
                    ConfigDBConnection.Insert(d);
                }
                if (d.DeviceId != null)
                {
                    // This also runs for a skipped duplicate. INSERT OR REPLACE on the device id
                    // makes the patient of the latest reading the device's owner.
                    ConfigDBConnection.Query<Device>("INSERT OR REPLACE INTO devices (id, patient) VALUES (?, ?)", d.DeviceId, d.Patient);
                }
            }
            // The result is true in every case; nothing in the loop produces false.
            return Task.FromResult(true);
        }

        public Task<bool> UpdatePatientBloodGlucoseAVG(string? patientId)
        {
            var patient = ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\" WHERE id = ?", patientId!).FirstOrDefault();
            var unit = SystemConfig.Unit;
            // Averages over all of the patient's readings, not just a span, in the system unit;
            // OfType<double> drops the readings whose text is not a number.
            var values = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE patient = ?", patientId!).Select(d => SystemValue(d, unit)).OfType<double>().ToList();
            // With no numeric reading, Average on the empty list would throw, so the stored
            // average is left unchanged and false is returned.
            if (patient == null || values.Count == 0)
            {
                return Task.FromResult(false);
            }
            patient.BloodGlucoseAvg = values.Average();
            // True only when the update changed a row.
            return Task.FromResult(ConfigDBConnection.Update(patient) > 0);
        }

        /// <summary>
        /// Deletes the patient's readings ("logs") older than the retention.
        /// </summary>
        public Task DeleteOldLogsAsync(string patientId)
        {
            // The cutoff is the calendar date the retention period back; the time of day is
            // ignored.
            var oldest = DateTime.Now.AddDays(-Constants.LOGS_RETENTION_DAYS);
            // Dates are packed as year * 10000 + month * 100 + day. Month 3, day 2 gives ...0302,
            // which sorts before month 4, day 1 at ...0401, so the packed numbers order like the
            // dates. Readings on the cutoff day are kept.
            ConfigDBConnection.Query<PatientsMeterData>("DELETE FROM patients_meter_data WHERE patient = ? AND (year * 10000 + month * 100 + day) < ?", patientId, oldest.Year * 10000 + oldest.Month * 100 + oldest.Day);
            return Task.CompletedTask;
        }

        public Task<Thresholds> GetThresholdsAsync(string patientId)
        {
            var slots = Slots(GetPatient(patientId));
            // Indexes follow the order of Slots: 0 to 6 are the meal windows and Night, which
            // becomes Bedtime here.
            RequestInformationMealSettingsBody Body(int i) => new() { StartTime = slots[i].Start, EndTime = slots[i].End, LowerLimit = slots[i].Min, UpperLimit = slots[i].Max };
            return Task.FromResult(new Thresholds
            {
                BloodSugarSettings = new RequestInformationBloodSugarSettings { LowerLimit = slots[7].Min, UpperLimit = slots[7].Max },
                MealSettings = new RequestInformationMealSettings { BreakfastBefore = Body(0), BreakfastAfter = Body(1), LunchBefore = Body(2), LunchAfter = Body(3), DinnerBefore = Body(4), DinnerAfter = Body(5), Bedtime = Body(6) }
            });
        }

        public Task<List<ReportDataDTO>> GetFreeTypeDataAsync(string patientId)
        {
            // Looks back 24 hours (86,400,000 ms) and keeps only out-of-range NoFlag readings;
            // readings without a numeric value have no Status and drop out.
            return Task.FromResult(PatientsMeterResults_GetData(patientId, Now - 24 * 60 * 60000L, Now).Where(r => r.Flag == "NoFlag" && (r.Status is "TooHigh" or "TooLow")).ToList());
        }

        /// <summary>
        /// The pauses longer than CONNECTION_DOWN_MINUTES between consecutive readings of the last MAX_SUPPORTED_MINUTES_DIFF minutes.
        /// </summary>
        public Task<List<ConnectionDown>> GetConnectionDownDataAsync(string patientId)
        {
            // The window reaches back MAX_SUPPORTED_MINUTES_DIFF minutes in milliseconds; a value
            // of 60 would reach back 3,600,000 ms.
            var data = PatientsMeterData_GetData(patientId, Now - Constants.MAX_SUPPORTED_MINUTES_DIFF * 60000L, Now);
            // Zip pairs each reading with the next one in time order, so fewer than two readings
            // give an empty list. A gap of exactly CONNECTION_DOWN_MINUTES is not reported.
            return Task.FromResult(data.Zip(data.Skip(1)).Where(p => p.Second.ReadingTimestamp - p.First.ReadingTimestamp > Constants.CONNECTION_DOWN_MINUTES * 60000L)
                .Select(p => new ConnectionDown { StartTimestamp = p.First.ReadingTimestamp, EndTimestamp = p.Second.ReadingTimestamp }).ToList());
        }

        public static Task<ConnectionDownPrognosis?> GetConnectionDownPrognosisAsync(string patientId)
        {
            // Reads all of the patient's readings through an unbounded span; with the ascending
            // sort, the last one is the newest.
            var newest = new DataBaseHandler().PatientsMeterData_GetData(patientId, long.MinValue, long.MaxValue).LastOrDefault();
            // Counts whole minutes, truncated, so 5.9 minutes since the last reading counts as 5.
            // A patient with no readings gets 0.
            long minutes = newest == null ? 0 : (Now - newest.ReadingTimestamp) / 60000;
            // Null unless the silence is strictly longer than CONNECTION_DOWN_MINUTES.
            return Task.FromResult(minutes > Constants.CONNECTION_DOWN_MINUTES ? new ConnectionDownPrognosis { DownSinceTimestamp = newest!.ReadingTimestamp, Minutes = minutes } : null);
        }
    }
}
