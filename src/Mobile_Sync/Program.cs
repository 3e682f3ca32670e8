/*
 * Starts the Windows Forms main window only when no other process holds the named "MobileSync"
 * mutex. It keeps that window in a public static field for other code to reach, and disposes the
 * mutex once the message loop ends.
 */
using System;
using System.Windows.Forms;

using System.Threading;
using Mobile_Sync;



namespace Mobile_Sync
{
    static class Program
    {

        public static frmMain MainForm;

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
        [STAThread]
        static void Main()
        {
            
                bool flag;

                   Mutex m = new Mutex(true, "MobileSync", out flag);
                   try
                   {
                     // flag is true only when this call created the mutex and took ownership; a
                     // second launch sees false and exits without opening a window.
                     if (flag)
                     {
                       Application.EnableVisualStyles();
                       Application.SetCompatibleTextRenderingDefault(false);
                        startApp();
                       
                     }
                 }
                 finally
                 {
                     if (m != null)
                     {
                         m.Dispose();
                     }
                 }
            


        }

        private static void startApp()
        {
            MainForm = new frmMain();
            Application.Run(MainForm);
        }

        public static void endApp()
        {
            Application.Exit();
         
        }

    }
}
