using System;
using System.Globalization;

namespace Mobile_Sync
{
    static class clsUtility
    {
        #region Constants
        public const string OP_ADD = "0";
        public const string OP_EDIT = "1";
        public const string OP_DELETE = "2";

        public const string XML_NODE_ACTION = "action";
        public const string XML_NODE_TID = "tid";
        public const string XML_NODE_TASK_SUBJECT = "subject";
        public const string XML_NODE_TASK_BODY = "desc";
        public const string XML_NODE_TASK_PRIORITY = "priority";
        public const string XML_NODE_TASK_STATUS = "status";
        public const string XML_NODE_TASK_DUEDATE = "duedate";
        public const string XML_NODE_TASK_REMINDERTIME = "remindertime";
        public const string XML_NODE_TASK_COMPLETED = "completed";
        public const string XML_NODE_TASK_REMINDERSET = "reminderset";
        #endregion

        /// <summary>
        /// Splits a summary line "date,uploaded,downloaded,count" into its parts
        /// </summary>
        public static string[] getArray(string value)
        {
            return value.Split(',');
        }

        /// <summary>
        /// The id that the panel knows this PC by
        /// </summary>
        public static string getUniqueDeviceID()
        {
            return Environment.MachineName + "-" + Environment.UserName;
        }

        /// <summary>
        /// Converts a panel date "MM/dd/yyyy hh:mm:ss tt" (or "MM/dd/yyyy"); an all day event starts
        /// at midnight and ends at the midnight after its last day
        /// </summary>
        public static DateTime convertToDateTime1(string value, bool allDay, string which)
        {
            DateTime date = DateTime.ParseExact(value.Trim(), new string[] { "MM/dd/yyyy hh:mm:ss tt", "MM/dd/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            if (allDay && date.TimeOfDay != TimeSpan.Zero)
                date = which == "EndDate" ? date.Date.AddDays(1) : date.Date;
            return date;
        }
    }
}
