/*
 * Holds process-wide static sync state: upload and download counters per data kind, status flags
 * kept as "True"/"False" strings, and a helper that returns the roaming application data folder.
 */
using System;

namespace Mobile_Sync
{
    class clsGlobal
    {
        #region ""
        public static int intUpCon;
        public static int intUpCal;
        public static int intUpTas;
        public static int intUpNotes;

        public static int intDownCon;
        public static int intDownCal;
        public static int intDownTas;


        public static string selectedDatetime;
        public static string accountDetail;

        #endregion"";
        /// <summary>
        /// Flags are strings, not bools, so netStatus starts as "True" and the others as "False".
        /// </summary>
        public static string netStatus = Boolean.TrueString;
        public static string strStorageFull = Boolean.FalseString;
        public static string syncStatus = Boolean.FalseString;

        public static String downarraystring = String.Empty;

        public static string getSummaryFile()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Resets only the seven counters; the date, account and status strings keep their values.
        /// </summary>
        public static void clear()
        {
            intUpCon = 0;
            intUpCal = 0;
            intUpTas = 0;
            intUpNotes = 0;
            intDownCon = 0;
            intDownCal = 0;
            intDownTas = 0;
        }
    }
}
