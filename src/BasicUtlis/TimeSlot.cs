namespace TalvoDor.SmartGlyc.BasicUtlis
{
    /// <summary>
    /// A day slot given as "HH:mm" bounds, compared with a reading's hhmm time (07:05 is 705).
    /// </summary>
    public static class TimeSlot
    {
        /// <summary>
        /// Both bounds are inclusive. A slot whose start is later than its end, such as a night
        /// slot from 22:00 to 06:00, runs across midnight.
        /// </summary>
        public static bool Contains(int time, string start, string end)
        {
            int from = int.Parse(start.Replace(":", ""));
            int to = int.Parse(end.Replace(":", ""));
            return from <= to ? time >= from && time <= to : time >= from || time <= to;
        }
    }
}
