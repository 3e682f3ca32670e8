/*
 * Runs one sync pass between the device and a web server by calling named PHP endpoints through
 * clsHTTP. startSync checks the connection and fetches the server's sync settings, which
 * processForOptions reconciles with the local ones. It then uploads queued error entries and, for
 * each enabled kind (contacts, calendar, tasks, notes), scans local changes and uploads them. When
 * two-way sync is set, each upload sits between two downloads. Each download's payload is read
 * from the shared clsGlobal.downarraystring right after the call, and local change lists in
 * clsSetting are cleared and saved only after an upload reports success.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections;

namespace Mobile_Sync
{
   internal class clsSync
    {
       /// <summary>
       /// Returns false in three cases: when there is no connection (clsGlobal.netStatus becomes
       /// "False"), when the settings download fails, or when an exception reaches the catch below;
       /// otherwise it returns true.
       /// </summary>
       public bool startSync()
       {
           Boolean status = true;
           clsHTTP _objHttp = null;
           clsContact _objContact = null;
           clsCalendar _objCal = null;
           clsTask _objTask = null;
           clsNotes _objNotes = null;
           clsGlobal.syncStatus = "True";
           ArrayList calArray = new ArrayList();
           
           try
           {
               _objHttp = new clsHTTP();
               // IsConnected is static, so this check does not depend on the instance created just
               // above.
               if (!clsHTTP.IsConnected())
               {
                   clsGlobal.netStatus = "False";
                   status = false;
                   return status;
               }

               _objContact = new clsContact();
               _objCal = new clsCalendar();
               _objTask = new clsTask();
               _objNotes = new clsNotes();

               // processForOptions reads this call's result from clsGlobal.downarraystring, so it
               // has to run before any other HTTP call replaces that string.
               status=_objHttp.multiUploadDownload("downloadsyncwhat.php","","","","","","","","");
               if (!status) { status = false; return status; }
               Logger.LogMessage("After getting settings");
               processForOptions();

               // Sending the error list before any data sync lets entries queued by an earlier
               // failed run go out now; a failure here is swallowed and does not stop the sync.
               UploadErrorLog();
               // Indices 0 to 3 are the contact, calendar, task and notes flags, the same order
               // processForOptions writes into the settings XML; the array needs at least four
               // entries, and only "1" enables a kind.
               string[] syncOption = clsSetting.syncOptions;
               if (syncOption[0].Equals("1"))
               {
                   
                   _objContact.findContactAddEditDelete();
                   // synctype equal to bool.TrueString ("True") selects download, upload,
                   // download; any other value only uploads. The second download runs after local
                   // changes have been sent.
                   if(clsSetting.synctype == bool.TrueString)
                   {
                       // The calendar list is captured before any contact download and is handed
                       // to DeleteCalendarAddedbyContact only after the second download.
                       calArray = _objCal.GetCalendarList();
                       downloadContact();
                       uploadContact();
                       //after uploading the contact, calendar added by contact should be deleted.
                       downloadContact();
                       _objCal.DeleteCalendarAddedbyContact(calArray);
                       calArray.Clear();
                   }
                   else
                   {
                       uploadContact();
                   }
               }
               if (syncOption[1].Equals("1"))
               {
                   _objCal.findCalendarAddEditDelete();
                   if (clsSetting.synctype == bool.TrueString)
                   {
                       downloadCalendar();
                       uploadCalendar();
                       downloadCalendar();
                   }
                   else
                   {
                       uploadCalendar();    
                   }
               }
               if (syncOption[2].Equals("1"))
               {
                   _objTask.findTaskAddEditDelete();
                   if (clsSetting.synctype == bool.TrueString )
                   {
                       downloadTask();
                       uploadTask();
                       downloadTask();
                   }
                   else
                   {
                       uploadTask();
                   }
               }
               // Notes are upload-only whatever synctype is, and the local scan here is
               // findNotesAddEdit, not an add/edit/delete scan.
               if (syncOption[3].Equals("1"))
               {
                   _objNotes.findNotesAddEdit();
                   uploadNotes();
               }
               // Zero counts with this label make frmProgressbar show the text with an empty count
               // and a zero bar.
               frmMain.objProgress.increaseProgress("Downloading Details...", 0, 0);
               // Both closing calls send the current local time in the fixed invariant form
               // MM/dd/yyyy hh:mm:ss tt, and their return values are not checked.
               _objHttp.multiUploadDownload("downloadstatus.php", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),"","","","","","","");
               _objHttp.multiUploadDownload("lastsync.php", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), "", "", "", "", "", "","");
           }
           catch (Exception)
           {
               // Entries use the form "text###timestamp", which UploadErrorLog splits on "###" on
               // the next run.
               clsSetting.AddErrorList.Add("Sync Failed###" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture));
               clsSetting.Update();
               clsGlobal.syncStatus = "True";
               status = false;
           }
           return status;
       }
       /// <summary>
       /// Expects downarraystring as "options@webdate", with tab-separated flags before the '@'. If
       /// the web date is older than the local one, the local flags are uploaded as XML. If it is
       /// newer, the web flags and date replace the local ones. Equal dates change nothing. For
       /// example, "1\t0\t1\t1" before the '@' becomes the flags {"1","0","1","1"} when the web
       /// date wins.
       /// </summary>
       private void processForOptions()
       {
           string webdate = "";
           try
           {
               if (clsGlobal.downarraystring != "")
               {
                   string[] dateoptions = clsGlobal.downarraystring.Split('@');
                   string appdate = clsSetting.syncoptiondatetime;
                   // With no stored local timestamp, the current time stands in, so any earlier
                   // web date lets the local settings win.
                   if (clsSetting.syncoptiondatetime == "")
                       appdate = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

                   // A payload without '@' makes this index throw; the catch only logs it, and the
                   // buffer reset below is skipped.
                   webdate = dateoptions[1];
                   Logger.LogMessage("App Datetime=" + appdate);
                   Logger.LogMessage("Web Datetime=" + webdate);
                   if (Convert.ToDateTime(webdate, CultureInfo.InvariantCulture) < Convert.ToDateTime(appdate, CultureInfo.InvariantCulture))
                   {
                       //Local Date is greater than become the web datetime

                       Logger.LogMessage("Entered in Date Comparison");

                       /*Upload Local settings to Web*/
                       string[] syncoptions = clsSetting.syncOptions;
                       StringBuilder strXMLBuff = new StringBuilder();
                       strXMLBuff.Append("<?xml version='1.0' encoding='utf-8'?>");
                       strXMLBuff.Append("<Settings>");

                       strXMLBuff.Append("<Setting>");
                       strXMLBuff.Append("<Contact>"+syncoptions[0]+"</Contact>");
                       strXMLBuff.Append("<Event>" +syncoptions[1]+ "</Event>");
                       strXMLBuff.Append("<Task>" +syncoptions[2]+ "</Task>");
                       strXMLBuff.Append("<Notes>" +syncoptions[3]+ "</Notes>");
                       // The date sent is appdate, which is the current time when no local
                       // timestamp was stored.
                       strXMLBuff.Append("<Date>" + appdate + "</Date>");

                       strXMLBuff.Append("</Setting>");
                       
                       strXMLBuff.Append("</Settings>");
                       clsHTTP _objHttp = new clsHTTP();
                       // The upload result is only logged; nothing is retried or rolled back if it
                       // is false.
                       bool status = _objHttp.multiUploadDownload("uploadsyncwhat.php", "", "", "", "", "", "", "", strXMLBuff.ToString());
                       Logger.LogMessage("Local Settings Applied "+status);
                       Logger.LogMessage("Uploaded Settings XML:"+strXMLBuff.ToString());
                   }
                   else if (Convert.ToDateTime(webdate, CultureInfo.InvariantCulture) > Convert.ToDateTime(appdate, CultureInfo.InvariantCulture))
                   {
                       //Web Date is greater than become the Local datetime
                       Logger.LogMessage("Web Settings Applied= True");
                       /*Download Web Settings to Local*/
                       string[] syncoptions = dateoptions[0].Split('\t');
                       clsSetting.syncOptions = syncoptions;
                       clsSetting.syncoptiondatetime = webdate;
                   }
               }
               // Clears the shared buffer so the settings payload is not left behind for the data
               // downloads that follow.
               clsGlobal.downarraystring = "";
           }
           catch (Exception)
           {
               Logger.LogMessage("Exceptions occur in date comparions");              
           }
           // Sits outside the try, so settings are saved even when the comparison threw.
           clsSetting.Update();
       }
       /// <summary>
       /// Builds one &lt;Update&gt; element per queued "desc###date" entry, with action 0. The list
       /// is cleared and saved only when the upload returns true, so entries stay queued for the
       /// next run otherwise. An entry without "###" makes error[1] throw, and the empty catch
       /// leaves the whole list in place.
       /// </summary>
       private static void UploadErrorLog()
       {
           try
           {
               if (clsSetting.AddErrorList.Count > 0)
               {
                   StringBuilder strXMLBuff = new StringBuilder();
                   strXMLBuff.Append("<?xml version='1.0' encoding='utf-8'?>");
                   strXMLBuff.Append("<Updates>");
                   foreach (string errormsg in clsSetting.AddErrorList)
                   {
                       // '#' has no special meaning in a regular expression, so this splits on the
                       // literal "###".
                       string[] error = Regex.Split(errormsg,"###");
                       strXMLBuff.Append("<Update>");
                       strXMLBuff.Append("<Desc>" + error[0] + "</Desc>");
                       strXMLBuff.Append("<date>" + error[1] + "</date>");
                       strXMLBuff.Append("<action>0</action>");
                       strXMLBuff.Append("</Update>");
                   }
                   strXMLBuff.Append("</Updates>");
                   clsHTTP _objHttp = new clsHTTP();
                   if (_objHttp.multiUploadDownload("uploadupdates.php", "", "", "", "", "", "", "", strXMLBuff.ToString())){
                       clsSetting.AddErrorList.Clear();
                       clsSetting.Update();
                   }
               }
           }
           catch (Exception)
           {
               //Upload error msg failed
           }
       }

       /// <summary>
       /// An empty notes string means no upload, so status stays false and CurrentNoteList is kept;
       /// exceptions are only written to the debug output.
       /// </summary>
       private void uploadNotes()
       {
           bool status = false;
           clsNotes _objNotes = new clsNotes();
           clsHTTP _objHttp = new clsHTTP();
           try
           {
               string strNotes=_objNotes.getNotesString();
               if(strNotes!="")
               {
                   status = _objHttp.UploadContent(strNotes, "uploadnotes.php");
               }
               if (status)
               {
                   clsSetting.CurrentNoteList.Clear();
                   clsSetting.Update();

                   Logger.LogMessage("Notes Uploaded-"+strNotes);
               }
               
           }
           catch (Exception E)
           {
               Debug.WriteLine(E.Message);
           }
       }
       /// <summary>
       /// Same pattern as uploadNotes. Here both the status and the full payload are logged whether
       /// or not anything was sent.
       /// </summary>
       private void uploadContact()
       {
           bool status = false;
           clsContact _objContact = new clsContact();
           clsHTTP _objHttp = new clsHTTP();
           try
           {
               string strContact = _objContact.getContactString();
               if (strContact != "")
               {
                   status = _objHttp.UploadContent(strContact, "uploadcontact.php");
               }
               if (status)
               {
                   clsSetting.CurrentContactList.Clear();
                   clsSetting.Update();
               }
               Logger.LogMessage("Contact Uploaded =" + status);
               Logger.LogMessage("Contact Uploaded =" + strContact);
           }
           catch (Exception E )
           {
               Debug.WriteLine(E.Message);
           }
       }
       /// <summary>
       /// Unlike the upload methods it has no try/catch, so an exception from the download or from
       /// processContact reaches startSync's catch and fails the whole sync.
       /// </summary>
       private void downloadContact()
       {
           bool status=false;
           clsHTTP _objHttp = new clsHTTP();
           status=_objHttp.downloadData("downloaddata.php", "Contact");
           if (status)
           {
               clsContact _objContact = new clsContact();
               _objContact.processContact(clsGlobal.downarraystring);
               Logger.LogMessage("Downloaded Contact-" + clsGlobal.downarraystring);
           }
       }

       /// <summary>
       /// Sends pending calendar changes to uploadevent.php and clears CurrentCalendarList only on
       /// success; an empty string skips the upload.
       /// </summary>
       private void uploadCalendar()
       {
           bool status = false;
           clsCalendar _objCalendar = new clsCalendar();
           clsHTTP _objHttp = new clsHTTP();
           try
           {
               string strCalendar = _objCalendar.getCalendarString();
               if (strCalendar != "")
               {
                   status = _objHttp.UploadContent(strCalendar, "uploadevent.php");
               }
               if (status)
               {
                   clsSetting.CurrentCalendarList.Clear();
                   clsSetting.Update();
               }
               Logger.LogMessage("Calendar Uploaded =" + status);
               Logger.LogMessage("Calendar Uploaded =" + strCalendar);
           }
           catch (Exception E)
           {
               Debug.WriteLine(E.Message);
           }
       }

       /// <summary>
       /// Uses the "Event" type name on the shared downloaddata.php endpoint and passes the buffer
       /// to processCalendar; exceptions propagate to startSync.
       /// </summary>
       private void downloadCalendar()
       {
           bool status = false;
           clsHTTP _objHttp = new clsHTTP();
           status = _objHttp.downloadData("downloaddata.php", "Event");
           if (status)
           {
               Logger.LogMessage("Downloaded Calendar String -" + clsGlobal.downarraystring);
               clsCalendar _objCalendar = new clsCalendar();
               _objCalendar.processCalendar(clsGlobal.downarraystring);
           }
       }

       /// <summary>
       /// Sends pending task changes to uploadtask.php and clears CurrentTaskList only on success;
       /// an empty string skips the upload.
       /// </summary>
       private void uploadTask()
       {
           bool status = false;
           clsTask _objTask = new clsTask();
           clsHTTP _objHttp = new clsHTTP();
           try
           {
               string strTask = _objTask.getTaskString();
               if (strTask != "")
               {
                   status = _objHttp.UploadContent(strTask, "uploadtask.php");
               }
               if (status)
               {
                   clsSetting.CurrentTaskList.Clear();
                   clsSetting.Update();
               }
               Logger.LogMessage("Task Uploaded =" + status);
               Logger.LogMessage("Task Uploaded =" + strTask);
           }
           catch (Exception E)
           {
               Debug.WriteLine(E.Message);
           }
       }
       /// <summary>
       /// Uses the "Task" type name on downloaddata.php, and like the other downloads it lets
       /// exceptions propagate to startSync.
       /// </summary>
       private void downloadTask()
       {
           bool status = false;
           clsHTTP _objHttp = new clsHTTP();
           status = _objHttp.downloadData("downloaddata.php", "Task");
           if (status)
           {
               Logger.LogMessage("Task Downloaded-" + clsGlobal.downarraystring);
               clsTask _objTask = new clsTask();
               _objTask.processTask(clsGlobal.downarraystring);
           }
       }
    }
}
