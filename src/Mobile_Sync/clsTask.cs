/*
 * Keeps the default Outlook Tasks folder in step with a mobile device through three tab-separated
 * lists on clsSetting. LocalTaskList pairs each known entry ID with a hash of its fields,
 * CurrentTaskList queues entry IDs with an add, edit or delete action, and
 * PoomUploadAcknoledgeList records tid, mrid and action for rows received from the device. For
 * upload, findTaskAddEditDelete compares the folder with LocalTaskList to fill CurrentTaskList,
 * and getTaskString turns that queue into a tasks XML string. For download, processTask reads a
 * TASK table from XML and applies each row through updateTask, addTask or deleteTask, which also
 * refresh LocalTaskList and the acknowledgement list; it then posts the acknowledgements over
 * HTTP. Every method reuses the single _newTask field for the item it works on, so a call such as
 * getHashString replaces whatever item the caller held there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security;
using Microsoft.Win32;
using System.Collections;
using System.Xml.XPath;

namespace Mobile_Sync
{
	/// <summary>
	/// Each instance opens its own Outlook application object in the constructor, while the
	/// clsSetting lists it reads and writes are shared static state; methods that change those
	/// lists call clsSetting.Update afterwards.
	/// </summary>
	class clsTask
	{
        /// <summary>
        /// Default Tasks folder of the Outlook session, resolved once in the constructor; the add,
        /// edit and delete scans walk its Items and new tasks are created in it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder _fldTask = null;
        /// <summary>
        /// Outlook application object whose Session resolves entry IDs through GetItemFromID for
        /// hashing, exporting, updating and deleting.
        /// </summary>
        private Microsoft.Office.Interop.Outlook._Application _outlookObj = null;
        /// <summary>
        /// Task item currently being read or written; it is shared by every method and overwritten
        /// by each lookup, so its value only holds right after the call that assigned it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.TaskItem _newTask = null;
       

        #region Constructor / Destructor
        /// <summary>
        /// Must succeed before any other member is used, since every method relies on the
        /// application object and the folder set here.
        /// </summary>
        public clsTask()
        {
            // Instantiate the objects
            this._outlookObj = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            // The scans enumerate only this folder, so tasks kept in other folders are never
            // queued, although GetItemFromID elsewhere can still open any item by its ID.
            this._fldTask = this._outlookObj.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
        }
        #endregion

        #region public functions

        /// <summary>
        /// find the hash string for the changes in the task
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        private string getHashString(string entryID)
        {
            string content = string.Empty;
            // Cast with as: if the ID resolves to an item that is not a TaskItem, _newTask becomes
            // null and the next line throws, which the callers' catch blocks handle.
            _newTask = this._outlookObj.Session.GetItemFromID(entryID, null) as Microsoft.Office.Interop.Outlook.TaskItem;
            // Fields are joined with tabs in a fixed order, with ReminderSet entering as 0 or 1;
            // the fingerprint changes whenever any of these fields changes.
            content = _newTask.Body + '\t' + _newTask.DueDate.ToString() + '\t' + _newTask.Importance + '\t' + _newTask.Status.ToString() + '\t' + _newTask.Subject + '\t' + System.Convert.ToInt32(_newTask.ReminderSet) + '\t' + _newTask.ReminderTime.ToString() + '\t';
            content = content + _newTask.Categories + '\t' + _newTask.Sensitivity.ToString();

            // Returns the string's GetHashCode as decimal text, for example "-1523408711";
            // findEditedRecords compares this text with the value stored after the tab in
            // LocalTaskList, so a different value counts as an edit.
            return (content.GetHashCode().ToString());
        }
        /// <summary>
        /// purpose of this function it is to get the XML String of the changed tasks from the current task list
        /// Date: 05/03/2010
        /// LastMofify: 27/12/2011
        /// </summary>
        /// <returns></returns>
        public string getTaskString()
        {
            // Per-row output values, filled by the add and edit branches before the task element
            // is written.
            string dueDate = string.Empty;
            string remindTime = string.Empty;
            string taskStatus = string.Empty;
            string completed = string.Empty;
            string priority = string.Empty;

            // Sensitivity code written to the XML: 3 for normal, 4 for personal, 1 for private and
            // 2 for confidential, set by the switches below.
            int sensivity = 3;
            // total and current feed the progress bar; current counts every processed row,
            // including deletes and rows whose lookup failed.
            int total = 0;
            int current = 0;

            StringBuilder sbXMLResult = null;

            try
            {
                // CurrentTaskList holds entries "entryID\taction" queued by findAddedRecord,
                // findEditedRecords and findDeletedRecord; this method only reads them and removes
                // none.
                IEnumerator rows = clsSetting.CurrentTaskList.GetEnumerator();

                sbXMLResult = new StringBuilder();

                // Declaration and root go first so the empty check at the end can compare the
                // result with exactly this prefix plus the closing tag.
                sbXMLResult.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sbXMLResult.Append("<tasks>");

                total = clsSetting.CurrentTaskList.Count;

                while (rows.MoveNext())
                {
                    // find the last change
                    string row = "";
                    row = (string)rows.Current;
                    // Only the first two tab fields are used; an entry without a tab makes data[1]
                    // throw outside the inner try, so the outer catch ends the loop for all
                    // remaining entries.
                    string[] data = row.Split('\t');
                    string entryID = data[0];
                    string action = data[1];

                    try
                    {
                    // An action matching none of the cases writes no element but still counts
                    // toward progress and intUpTas.
                    switch (action)
                    {
                        case clsUtility.OP_ADD:
                            // The task is re-read from Outlook by entry ID, so the exported values
                            // are the current ones rather than those seen when it was hashed.
                            _newTask = this._outlookObj.Session.GetItemFromID(entryID, null) as Microsoft.Office.Interop.Outlook.TaskItem;

                            // A due date in year 4501, or whose current-culture text equals one of
                            // the listed literals, counts as no date and is exported as an empty
                            // element; addTask and updateTask store 1 January 4501 for an empty
                            // incoming date, so such dates come back out empty.
                            if (this._newTask.DueDate.Year != 4501 && this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/1/01 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/1/01 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/01/01 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/01/01 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.DueDate.ToString() != "01-01-4501 AM 12:00:00")
                            {
                                // Invariant culture keeps the format fixed whatever the system
                                // settings, e.g. 3 March 2010 at 2:05 PM becomes "03/03/2010
                                // 02:05:00 PM".
                                dueDate = this._newTask.DueDate.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                dueDate = "";
                            }

                            // Same no-date test and output format as the due date, applied to the
                            // reminder time.
                            if (this._newTask.ReminderTime.Year != 4501 && this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/1/01 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/1/01 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/01/01 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/01/01 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "01-01-4501 AM 12:00:00")
                            {
                                remindTime = this._newTask.ReminderTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                remindTime = "";
                            }

                            // Sent as "1" or "0", the form addTask and updateTask read back, where
                            // only "1" marks a task complete.
                            if (this._newTask.Complete == true)
                            {
                                completed = "1";
                            }
                            else
                            {
                                completed = "0";
                            }

                            // Status text matches the upper-cased strings that addTask and
                            // updateTask accept, e.g. olTaskInProgress is sent as "In Progress"
                            // and read back as "IN PROGRESS".
                            switch (this._newTask.Status)
                            {
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete:
                                    taskStatus = "Completed";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred:
                                    taskStatus = "Deferred";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress:
                                    taskStatus = "In Progress";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted:
                                    taskStatus = "Not Started";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting:
                                    taskStatus = "Waiting";
                                    break;
                            }

                            switch (this._newTask.Sensitivity)
                            {
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal:
                                    sensivity = 3;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal:
                                    sensivity = 4;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate:
                                    sensivity = 1;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential:
                                    sensivity = 2;
                                    break;
                            }

                            // Priority words are the same case-sensitive strings that addTask and
                            // updateTask match on download.
                            switch (this._newTask.Importance)
                            {
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh:
                                    priority = "High";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow:
                                    priority = "Low";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal:
                                    priority = "Normal";
                                    break;
                            }

                            // Child elements follow a fixed order; text taken from the task passes
                            // through SecurityElement.Escape so &, <, >, quotes and apostrophes
                            // become entities, while computed values are appended as they are.
                            sbXMLResult.Append("<task>");

                            if (_newTask.Body != null)
                            {
                                // CRLF pairs are removed before escaping, so a body of "a\r\nb" is
                                // sent as "ab".
                                sbXMLResult.Append("<desc>" + SecurityElement.Escape(this._newTask.Body.Replace("\r\n", "")) + "</desc>");
                            }
                            if (dueDate != null)
                            {
                                sbXMLResult.Append("<duedate>" + dueDate + "</duedate>");
                            }
                            if (priority != null)
                            {
                                sbXMLResult.Append("<priority>" + priority + "</priority>");
                            }
                            if (completed != null)
                            {
                                sbXMLResult.Append("<completed>" + completed + "</completed>");
                            }
                            if (_newTask.Subject != null)
                            {
                                sbXMLResult.Append("<subject>" + SecurityElement.Escape(this._newTask.Subject) + "</subject>");
                            }
                            if (Convert.ToInt32(_newTask.ReminderSet).ToString() != null)
                            {
                                // Sent as "1" or "0"; on download addTask and updateTask treat any
                                // value other than "0" as a set reminder.
                                sbXMLResult.Append("<reminderset>" + Convert.ToInt32(_newTask.ReminderSet).ToString() + "</reminderset>");
                            }
                            if (remindTime != null)
                            {
                                sbXMLResult.Append("<remindertime>" + remindTime + "</remindertime>");
                            }
                            if (_newTask.Categories != null)
                            {
                                sbXMLResult.Append("<category>" + SecurityElement.Escape(this._newTask.Categories) + "</category>");
                            }
                            if (sensivity.ToString() != null)
                            {
                                sbXMLResult.Append("<sensitivity>" + sensivity.ToString() + "</sensitivity>");
                            }
                            if (taskStatus != null)
                            {
                                sbXMLResult.Append("<status>" + taskStatus + "</status>");
                            }

                            // The mrid is the entry ID as queued in CurrentTaskList, which the
                            // scans store lowercased; processTask later uses an incoming mrid to
                            // find the task for edits and deletes.
                            sbXMLResult.Append("<mrid>" + entryID + "</mrid>");
                            sbXMLResult.Append("<action>" + clsUtility.OP_ADD + "</action>");
                            sbXMLResult.Append("</task>");
                            break;
                        case clsUtility.OP_EDIT:
                            // Edit rows are exported with the same fields and rules as add rows;
                            // only the action element differs.
                            _newTask = this._outlookObj.Session.GetItemFromID(entryID, null) as Microsoft.Office.Interop.Outlook.TaskItem;

                            if (this._newTask.DueDate.Year != 4501 && this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/1/01 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/1/01 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/01/01 12:00:00 AM" && this._newTask.DueDate.ToString() != "1/01/01 12:00:00 PM" &&
                               this._newTask.DueDate.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.DueDate.ToString() != "01-01-4501 AM 12:00:00")
                            {
                                dueDate = this._newTask.DueDate.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                dueDate = "";
                            }

                            if (this._newTask.ReminderTime.Year != 4501 && this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/1/01 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/1/01 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/01/01 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "1/01/01 12:00:00 PM" &&
                               this._newTask.ReminderTime.ToString() != "1/1/4501 12:00:00 AM" && this._newTask.ReminderTime.ToString() != "01-01-4501 AM 12:00:00")
                            {
                                remindTime = this._newTask.ReminderTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                remindTime = "";
                            }

                            if (this._newTask.Complete == true)
                            {
                                completed = "1";
                            }
                            else
                            {
                                completed = "0";
                            }

                            switch (this._newTask.Status)
                            {
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete:
                                    taskStatus = "Completed";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred:
                                    taskStatus = "Deferred";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress:
                                    taskStatus = "In Progress";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted:
                                    taskStatus = "Not Started";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting:
                                    taskStatus = "Waiting";
                                    break;
                            }

                            switch (this._newTask.Sensitivity)
                            {
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal:
                                    sensivity = 3;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal:
                                    sensivity = 4;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate:
                                    sensivity = 1;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential:
                                    sensivity = 2;
                                    break;
                            }

                            switch (this._newTask.Importance)
                            {
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh:
                                    priority = "High";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow:
                                    priority = "Low";
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal:
                                    priority = "Normal";
                                    break;
                            }

                            sbXMLResult.Append("<task>");

                            if (_newTask.Body != null)
                            {
                                sbXMLResult.Append("<desc>" + SecurityElement.Escape(this._newTask.Body.Replace("\r\n", "")) + "</desc>");
                            }
                            if (dueDate != null)
                            {
                                sbXMLResult.Append("<duedate>" + dueDate + "</duedate>");
                            }
                            if (priority != null)
                            {
                                sbXMLResult.Append("<priority>" + priority + "</priority>");
                            }
                            if (completed != null)
                            {
                                sbXMLResult.Append("<completed>" + completed + "</completed>");
                            }
                            if (_newTask.Subject != null)
                            {
                                sbXMLResult.Append("<subject>" + SecurityElement.Escape(this._newTask.Subject) + "</subject>");
                            }
                            if (Convert.ToInt32(_newTask.ReminderSet).ToString() != null)
                            {
                                sbXMLResult.Append("<reminderset>" + Convert.ToInt32(_newTask.ReminderSet).ToString() + "</reminderset>");
                            }
                            if (remindTime != null)
                            {
                                sbXMLResult.Append("<remindertime>" + remindTime + "</remindertime>");
                            }
                            if (_newTask.Categories != null)
                            {
                                sbXMLResult.Append("<category>" + SecurityElement.Escape(this._newTask.Categories) + "</category>");
                            }
                            if (sensivity.ToString() != null)
                            {
                                sbXMLResult.Append("<sensitivity>" + sensivity.ToString() + "</sensitivity>");
                            }
                            if (taskStatus != null)
                            {
                                sbXMLResult.Append("<status>" + taskStatus + "</status>");
                            }

                            sbXMLResult.Append("<mrid>" + entryID + "</mrid>");
                            // Carries OP_EDIT unchanged; processTask switches on the same
                            // constants when rows come back.
                            sbXMLResult.Append("<action>" + clsUtility.OP_EDIT + "</action>");
                            sbXMLResult.Append("</task>");
                            break;
                        // A deleted task no longer exists in Outlook, so only its entry ID and
                        // action are sent and no lookup is attempted.
                        case clsUtility.OP_DELETE:
                            sbXMLResult.Append("<task>");
                            sbXMLResult.Append("<mrid>" + entryID + "</mrid>");
                            sbXMLResult.Append("<action>" + clsUtility.OP_DELETE + "</action>");
                            sbXMLResult.Append("</task>");
                            break;
                        default:
                            break;
                    }
                    }
                    catch (Exception eX)
                    {
                        // A failing entry, such as an ID Outlook can no longer resolve, is logged
                        // and skipped, and the loop continues with the next one.
                        System.Diagnostics.Debug.WriteLine(eX.Message);
                    }

                    // Counted for every entry reached, whatever its action or outcome.
                    clsGlobal.intUpTas++;
                    current = current + 1;
                    // Reports current of total, e.g. the third of eight entries shows 3 of 8.
                    frmMain.objProgress.increaseProgress("Uploading Task...", total, current);
                }
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.Message);
            }

            // The closing tag is added even after an outer failure, so a partial list still ends
            // with </tasks>.
            sbXMLResult.Append("</tasks>");

            // When no task element was written, for example with an empty queue or only unknown
            // actions, an empty string is returned instead of an empty document.
            if (sbXMLResult.ToString() == "<?xml version=\"1.0\" encoding=\"utf-8\"?><tasks></tasks>")
            {
                return ("");
            }
            else
            {
                return (sbXMLResult.ToString());
            }
        }

        /// <summary>
        /// this function is to add, edit or remove the tasks received from the mobile as XML
        /// and then acknowledges the processed tasks
        /// </summary>
        /// <param name="strXMLArray"></param>
        public void processTask(string strXMLArray)
        {
            // i counts rows handled and total is the row count, both only for the progress bar.
            int i = 0;
            int total = 0;
            try
            {
                clsXML objTask = new clsXML();
                DataSet dsTask = objTask.ConvertXMLToDataSet(strXMLArray);
                // Rows come from the table named TASK; if the XML yields no such table, table is
                // null, the next line throws and the outer catch jumps straight to sending
                // acknowledgements.
                DataTable table = dsTask.Tables["TASK"];
                total = table.Rows.Count;
                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        // Only edit and delete actions are handled; rows with any other action are
                        // skipped without an acknowledgement.
                        switch (row[clsUtility.XML_NODE_ACTION].ToString())
                        {
                            case clsUtility.OP_EDIT:
                                // edit
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        // updateTask adds the task itself when the mrid is not
                                        // found in the folder, and records the acknowledgement on
                                        // success.
                                        updateTask(row);
                                    }
                                    else
                                    {
                                        if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_SUBJECT))
                                        {
                                            // intDownTas counts only tasks created on this path;
                                            // updates, and adds made inside updateTask, are not
                                            // counted here.
                                            clsGlobal.intDownTas++;
                                            addTask(row);
                                        }
                                        else
                                        {
                                            // With no subject column there is nothing to create,
                                            // so the row is acknowledged with an empty mrid, e.g.
                                            // tid 7 gives "7", an empty field and the action,
                                            // joined by tabs.
                                            clsSetting.PoomUploadAcknoledgeList.Add(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_SUBJECT))
                                    {
                                        clsGlobal.intDownTas++;
                                        addTask(row);
                                    }
                                    else
                                    {
                                        clsSetting.PoomUploadAcknoledgeList.Add(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString());
                                    }
                                }
                                break;
                            case clsUtility.OP_DELETE:
                                //delete
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        // deleteTask also drops the matching LocalTaskList entry,
                                        // so the next findDeletedRecord does not report this task
                                        // back to the device as deleted.
                                        deleteTask(row["mrid"].ToString());
                                        if (!(clsSetting.PoomUploadAcknoledgeList.Contains(row[clsUtility.XML_NODE_TID].ToString() + '\t' + row["mrid"].ToString() + '\t' + row[clsUtility.XML_NODE_ACTION].ToString())))
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row[clsUtility.XML_NODE_TID].ToString() + '\t' + row["mrid"].ToString() + '\t' + row[clsUtility.XML_NODE_ACTION].ToString());
                                        }

                                    }
                                    else
                                    {
                                        // A delete without an mrid refers to nothing in Outlook
                                        // and is only acknowledged.
                                        if (!clsSetting.PoomUploadAcknoledgeList.Contains(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString()))
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (!clsSetting.PoomUploadAcknoledgeList.Contains(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString()))
                                    {
                                        clsSetting.PoomUploadAcknoledgeList.Add(row[clsUtility.XML_NODE_TID].ToString() + '\t' + "" + '\t' + row[clsUtility.XML_NODE_ACTION].ToString());
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception eX)
                    {
                        // A failing row is logged and the loop moves on; it gets no
                        // acknowledgement unless a called method already added one.
                        System.Diagnostics.Debug.WriteLine(eX.ToString());
                    }
                    i++;
                    // Progress advances for every row, including skipped and failed ones.
                    frmMain.objProgress.increaseProgress("Downloading Task...", total, i);
                }
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.ToString());
            }

            // The XML is built from the whole list, so entries kept from an earlier unconfirmed
            // post are sent again with the new ones.
            string acknoledgeXML = ackXML();
            
            clsHTTP objHTTP = new clsHTTP();
            // Posts the acknowledgement XML to ackdata.php through clsHTTP.acknoledgePoom, whose
            // result decides whether the list is cleared.
            bool ackPoomBoolean = objHTTP.acknoledgePoom("ackdata.php", acknoledgeXML);

            if (ackPoomBoolean == true)
            {
                // Only a confirmed post clears the list and clsGlobal.downarraystring; otherwise
                // both are kept for the next call.
                clsSetting.PoomUploadAcknoledgeList.Clear();
                clsGlobal.downarraystring = "";
            }
            // Called whether or not the post succeeded.
            clsSetting.Update();
        }

        /// <summary>
        /// Each "tid\tmrid\taction" entry becomes a TASK element with TID, MRID and ACTION
        /// children, e.g. "7\tabc\tX" gives
        /// &lt;TASK&gt;&lt;TID&gt;7&lt;/TID&gt;&lt;MRID&gt;abc&lt;/MRID&gt;&lt;ACTION&gt;X&lt;/ACTION&gt;&lt;/TASK&gt;;
        /// an empty list still yields the declaration and an empty TASKS root.
        /// </summary>
        private string ackXML()
        {
            StringBuilder strBuild = new StringBuilder();
            strBuild.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            strBuild.Append("<TASKS>");
            
            foreach (string log in clsSetting.PoomUploadAcknoledgeList)
            {
                // Every entry this class adds has three tab-separated fields, in the order tid,
                // mrid, action.
                string[] ackLog = log.Split('\t');
                strBuild.Append("<TASK>");
                strBuild.Append("<TID>" + ackLog[0] + "</TID>");
                strBuild.Append("<MRID>" + ackLog[1] + "</MRID>");
                strBuild.Append("<ACTION>" + ackLog[2] + "</ACTION>");
                strBuild.Append("</TASK>");
            }

            strBuild.Append("</TASKS>");
           
            return strBuild.ToString();
        }

        #region Outlook thing

        /// <summary>
        /// to check if the id of the task exists in the outlook
        /// </summary>
        /// <param name="row">row data from the mobile</param>
        /// <returns></returns>
        private bool isExists(DataRow row)
        {
            bool result = false;
            string entryID = string.Empty;

            // The row must have an mrid column; processTask only reaches updateTask for rows that
            // have one.
            entryID = row["mrid"].ToString();

            try
            {
                // Scans the folder instead of calling GetItemFromID, comparing entry IDs
                // case-insensitively by lowercasing both sides; the first match returns true at
                // once.
                foreach (Microsoft.Office.Interop.Outlook.TaskItem task in this._fldTask.Items.OfType<Microsoft.Office.Interop.Outlook.TaskItem>())
                {
                    if (entryID.ToLower() == task.EntryID.ToLower())
                    {
                        result = true;
                        return result;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when no task matched or when the scan threw, so any failure also reports
            // false and makes updateTask create a new task.
            return result;
        }
        /// <summary>
        /// clear the meaning of clear is make everything into blank so that we begin modifying it
        /// </summary>
        /// <param name="row"></param>
        private void doBlank(DataRow row)
        {
            // Direct cast, so an item that is not a TaskItem throws here and updateTask's catch
            // returns false.
            _newTask = (Microsoft.Office.Interop.Outlook.TaskItem)this._outlookObj.Session.GetItemFromID(row["mrid"].ToString(), null);

            // Fields are reset before the incoming values are applied, so any field whose column
            // is missing from the row ends up blank or default instead of keeping its old value;
            // Status is not reset, and nothing is saved until updateTask calls Save.
            _newTask.Body = "";
            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
            _newTask.Complete = false;
            _newTask.Subject = "";
            _newTask.ReminderSet = false;
            // Both dates default to the moment of the call and keep that value unless the row
            // carries the matching column.
            _newTask.DueDate = DateTime.Now;
            _newTask.ReminderTime = DateTime.Now;
            _newTask.Categories = "";
            _newTask.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal;
        }
        /// <summary>
        /// modify the task
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>

        public bool updateTask(DataRow row)
        {
            bool result = true;
            try
            {
                // An mrid not found in the folder is treated as a new task, and the result is true
                // whatever addTask returns.
                if (!isExists(row))
                {
                    addTask(row);
                    return true;
                }

                // The hash is taken before doBlank changes the item, because LocalTaskList stores
                // the hash as last seen and that exact "id\thash" string must be removed below.
                string lastHash = getHashString(row["mrid"].ToString());
               
                doBlank(row);
                

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_BODY))
                {
                    _newTask.Body = row["desc"].ToString();
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_PRIORITY))
                {
                    // Matching is case-sensitive; any other value leaves the olNormal set by
                    // doBlank.
                    switch (row["priority"].ToString())
                    {
                        case "High":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                            break;
                        case "Normal":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                            break;
                        case "Low":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                            break;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_STATUS))
                {
                    // Compared upper-cased, so "In Progress" and "IN PROGRESS" both match; an
                    // unknown value keeps the status the task already had.
                    switch (row["status"].ToString().ToUpper())
                    {
                        case "NOT STARTED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted;
                            break;
                        case "IN PROGRESS":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress;
                            break;
                        case "WAITING":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting;
                            break;
                        case "COMPLETED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete;
                            break;
                        case "DEFERRED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred;
                            break;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_SUBJECT))
                {
                    _newTask.Subject = row["subject"].ToString();
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_DUEDATE))
                {
                    // An empty date is stored as 1 January 4501, which getTaskString later exports
                    // as an empty date; any other text is parsed by clsUtility.convertToDateTime1.
                    if (row[clsUtility.XML_NODE_TASK_DUEDATE].ToString() == "")
                    {
                        _newTask.DueDate = new DateTime(4501, 1, 1);
                    }
                    else
                    {
                        _newTask.DueDate = clsUtility.convertToDateTime1(row[clsUtility.XML_NODE_TASK_DUEDATE].ToString(), false, "");
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_REMINDERTIME))
                {
                    if (row[clsUtility.XML_NODE_TASK_REMINDERTIME].ToString() == "")
                    {
                        _newTask.ReminderTime = new DateTime(4501, 1, 1);
                    }
                    else
                    {
                        _newTask.ReminderTime = clsUtility.convertToDateTime1(row[clsUtility.XML_NODE_TASK_REMINDERTIME].ToString(),false,"");
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_COMPLETED))
                {
                    // Only "1" marks the task complete; "0", an empty value or any other text
                    // clears it.
                    if (row[clsUtility.XML_NODE_TASK_COMPLETED].ToString() == "1")
                    {
                        _newTask.Complete = true;
                    }
                    else
                    {
                        _newTask.Complete = false;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_REMINDERSET))
                {
                    // Only "0" turns the reminder off; any other text, including an empty one,
                    // turns it on.
                    if (row[clsUtility.XML_NODE_TASK_REMINDERSET].ToString() == "0")
                    {
                        _newTask.ReminderSet = false;
                    }
                    else
                    {
                        _newTask.ReminderSet = true;
                    }
                }

                // Save has to come before the new hash, because getHashString re-reads the item
                // from Outlook by entry ID.
                _newTask.Save();
                
                // Replaces the old fingerprint with the new one so findEditedRecords does not
                // report this device change back as an Outlook edit, e.g. "abc\t111" is removed
                // and "abc\t222" added.
                if (clsSetting.LocalTaskList.Contains(_newTask.EntryID.ToLower() + '\t' + lastHash))
                {
                    clsSetting.LocalTaskList.Remove(_newTask.EntryID.ToLower() + '\t' + lastHash);
                }
                // This call reassigns _newTask to a fresh copy of the same item, so the EntryID
                // used on the next lines does not change.
                string latestHash = getHashString(_newTask.EntryID);
                clsSetting.LocalTaskList.Add(_newTask.EntryID.ToLower() + '\t' + latestHash);

                // The acknowledgement repeats the row's own tid, mrid and action, and is added
                // once only.
                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString()))
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString());
                }

                // Persists the changed lists after each successful update instead of waiting for
                // processTask.
                clsSetting.Update(); 
            }
            catch (Exception eX)
            {
                // Any failure returns false without an acknowledgement, so the device gets none
                // for this row from here.
                System.Diagnostics.Debug.WriteLine(eX.Message);
                result = false;
            }

            return result;
        }
        /// <summary>
        /// add a task 
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>

        public bool addTask(DataRow row)
        {
            bool result = true;                                  
            try
            {
                // Creates an unsaved task in the default Tasks folder; fields without a column in
                // the row keep Outlook's defaults for a new item.
                _newTask = (Microsoft.Office.Interop.Outlook.TaskItem)this._fldTask.Items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem);
                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_BODY))
                {
                    _newTask.Body = row[clsUtility.XML_NODE_TASK_BODY].ToString();
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_PRIORITY))
                {
                    // Same case-sensitive priority words as updateTask; an unmatched value keeps
                    // the new item's default importance.
                    switch (row["priority"].ToString())
                    {
                        case "High":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                            break;
                        case "Normal":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                            break;
                        case "Low":
                            _newTask.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                            break;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_STATUS))
                {
                    switch (row["status"].ToString().ToUpper())
                    {
                        case "NOT STARTED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted;
                            break;
                        case "IN PROGRESS":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress;
                            break;
                        case "WAITING":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting;
                            break;
                        case "COMPLETED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete;
                            break;
                        case "DEFERRED":
                            _newTask.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred;
                            break;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_SUBJECT))
                {
                    _newTask.Subject = row[clsUtility.XML_NODE_TASK_SUBJECT].ToString();
                }

                // Same date rules as updateTask: empty text becomes 1 January 4501, other text
                // goes through clsUtility.convertToDateTime1.
                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_DUEDATE))
                {
                    if (row[clsUtility.XML_NODE_TASK_DUEDATE].ToString() == "")
                    {
                        _newTask.DueDate = new DateTime(4501, 1, 1);
                    }
                    else
                    {
                        _newTask.DueDate = clsUtility.convertToDateTime1(row[clsUtility.XML_NODE_TASK_DUEDATE].ToString(),false, "");
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_REMINDERTIME))
                {
                    if (row[clsUtility.XML_NODE_TASK_REMINDERTIME].ToString() == "")
                    {
                        _newTask.ReminderTime = new DateTime(4501, 1, 1);
                    }
                    else
                    {
                        _newTask.ReminderTime = clsUtility.convertToDateTime1(row[clsUtility.XML_NODE_TASK_REMINDERTIME].ToString(),false, "");
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_COMPLETED))
                {
                    if (row[clsUtility.XML_NODE_TASK_COMPLETED].ToString() == "1")
                    {
                        _newTask.Complete = true;
                    }
                    else
                    {
                        _newTask.Complete = false;
                    }
                }

                if (row.Table.Columns.Contains(clsUtility.XML_NODE_TASK_REMINDERSET))
                {
                    if (row[clsUtility.XML_NODE_TASK_REMINDERSET].ToString() == "0")
                    {
                        _newTask.ReminderSet = false;
                    }
                    else
                    {
                        _newTask.ReminderSet = true;
                    }
                }

                // The entry ID is read only after Save, because Outlook assigns it to a new item
                // when it is saved.
                _newTask.Save();
                string hashString = getHashString(_newTask.EntryID);
                // Records the new task with its hash, so the next findAddedRecord does not send it
                // back to the device as a task created in Outlook.
                clsSetting.LocalTaskList.Add(_newTask.EntryID.ToLower() + '\t' + hashString);

                // The acknowledgement carries OP_ADD and the new lowercased entry ID, also for
                // edit rows that processTask routed here, which ties the device's tid to the
                // Outlook task.
                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + _newTask.EntryID.ToLower() + '\t' + clsUtility.OP_ADD))
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + _newTask.EntryID.ToLower() + '\t' + clsUtility.OP_ADD);
                    
                    clsSetting.Update();
                }
                
            }
            catch (Exception)
            {
                // On failure the row is still acknowledged as an add but with an empty mrid, e.g.
                // tid 7 gives "7", an empty field and OP_ADD; the method returns false.
                result = false;

                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + "" + '\t' + clsUtility.OP_ADD))
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + "" + '\t' + clsUtility.OP_ADD);
                    
                    clsSetting.Update();
                }
            }
            return result;

        }

        /// <summary>
        /// function to delete a task
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        public bool deleteTask(string entryID)
        {
            bool result = true;
            string record = "";
            try
            {
                // Direct cast: an item that is not a TaskItem throws and is reported as false,
                // like an ID Outlook cannot resolve.
                _newTask = (Microsoft.Office.Interop.Outlook.TaskItem)this._outlookObj.Session.GetItemFromID(entryID, null);
                _newTask.Delete();
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.Message);
                result = false;
            }
            finally
            {
                // Runs whether or not the Outlook delete succeeded, so the local fingerprint is
                // dropped in both cases.
                string[] data;
                foreach (string vLocalList in clsSetting.LocalTaskList)
                {
                    data = vLocalList.Split('\t');
                    // The comparison is case-sensitive against the lowercased IDs stored in
                    // LocalTaskList, so entryID has to be lowercase to match; if several entries
                    // match, the last one is the one removed.
                    if (data[0] == entryID)
                    {
                        record = vLocalList;
                    }
                }

                if (clsSetting.LocalTaskList.Contains(record))
                {
                    clsSetting.LocalTaskList.Remove(record);
                    clsSetting.Update();
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// intended for outlook usage
        /// return the total count of task items you have 
        /// </summary>
        /// <returns></returns>
        public int getTaskCount()
        {
            // Counts every item in the folder, including any that are not TaskItem, while the
            // scans filter with OfType<TaskItem> and may see fewer.
            return (this._fldTask.Items.Count);
        }

        /// <summary>
        /// set current added,edited and delete array list
        /// </summary> 
        public void findTaskAddEditDelete()
        {
            #region Check who is added
            // Progress is shown with zero totals while the folder is compared.
            frmMain.objProgress.increaseProgress("Preparing Task...", 0, 0);
            // Adds run first so new tasks already carry a fresh hash when findEditedRecords runs,
            // and are not queued a second time as edits.
            findAddedRecord();
            #endregion

            #region Check who is edited
            findEditedRecords();
            #endregion

            #region Check who is deleted
            // Deletes run last, against LocalTaskList as the first two steps left it.
            findDeletedRecord();
            #endregion 
        }

        /// <summary>
        /// find Added Record by making comparison between task list against local task list
        /// </summary>
        private void findAddedRecord()
        {
            // localList holds the lowercased IDs already known; InOutLookList holds the lowercased
            // IDs of every TaskItem now in the folder.
            ArrayList localList = new ArrayList();
            ArrayList InOutLookList = new ArrayList();

            try
            {
                foreach (string row in clsSetting.LocalTaskList)
                {
                    string[] data;

                    data = row.ToLower().Split('\t');
                    localList.Add(data[0].ToLower());
                }
                foreach (Microsoft.Office.Interop.Outlook.TaskItem task in this._fldTask.Items.OfType<Microsoft.Office.Interop.Outlook.TaskItem>())
                {
                    InOutLookList.Add(task.EntryID.ToLower());
                }
                foreach (string tasks in InOutLookList)
                {
                    // The hash is computed for every folder task, known or not, so each item is
                    // opened once here.
                    string hash = getHashString(tasks);
                    // An ID missing from LocalTaskList is new in Outlook: it gets a fingerprint
                    // entry and an OP_ADD entry in CurrentTaskList, e.g. "abc\t111" plus "abc"
                    // with OP_ADD.
                    if (!localList.Contains(tasks))
                    {
                        if (!clsSetting.LocalTaskList.Contains(tasks + '\t' + hash))
                        {
                            clsSetting.LocalTaskList.Add(tasks + '\t' + hash);
                            clsSetting.CurrentTaskList.Add(tasks + '\t' + clsUtility.OP_ADD);
                            
                            // Update is called after each new task rather than once at the end of
                            // the scan.
                            clsSetting.Update();
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.Message);
            }
        }

        private void findDeletedRecord()
        {
            // localList and InOutlookList hold lowercased IDs; idDeleted collects positions in
            // localList that are no longer in the folder.
            ArrayList localList = new ArrayList();
            ArrayList InOutlookList = new ArrayList();
            ArrayList idDeleted = new ArrayList();

            try
            {
                foreach (string localData in clsSetting.LocalTaskList)
                {
                    string[] data;
                    data = localData.ToLower().Split('\t');
                    localList.Add(data[0].ToLower());
                }
                foreach (Microsoft.Office.Interop.Outlook.TaskItem taskItem in _fldTask.Items.OfType<Microsoft.Office.Interop.Outlook.TaskItem>())
                {
                    InOutlookList.Add(taskItem.EntryID.ToLower());
                }
                // localList was built in LocalTaskList order, so index i here is also that entry's
                // index in LocalTaskList.
                for (int i = 0; i < localList.Count; i++)
                {
                    // A known ID no longer in the folder was deleted in Outlook; it is queued as
                    // OP_DELETE once, whatever the number of runs.
                    if (!InOutlookList.Contains(localList[i]))
                    {
                        idDeleted.Add(i);
                        string currentEntryID = localList[i].ToString();
                        if (!(clsSetting.CurrentTaskList.Contains(currentEntryID + '\t' + clsUtility.OP_DELETE)))
                        {
                            clsSetting.CurrentTaskList.Add(currentEntryID + '\t' + clsUtility.OP_DELETE);                        
                        }
                    }
                }
                // Removal goes from the highest index down so earlier removals do not shift
                // positions still to be removed, e.g. indexes 1 and 4 are removed as 4, then 1.
                for (int i = idDeleted.Count - 1; i >= 0; i--)
                {
                    clsSetting.LocalTaskList.RemoveAt(Convert.ToInt16(idDeleted[i]));
                }
                clsSetting.Update();
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.Message);
            }
        }

        /// <summary>
        /// find edited records
        /// </summary>
        private void findEditedRecords()
        {
            ArrayList processedList = new ArrayList();
            ArrayList tempList = new ArrayList();
            ArrayList InOutlookList = new ArrayList();

            try
            {
                //current id
                
                foreach (Microsoft.Office.Interop.Outlook.TaskItem task in this._fldTask.Items.OfType<Microsoft.Office.Interop.Outlook.TaskItem>())
                {
                    InOutlookList.Add(task.EntryID.ToLower());
                }

                foreach (string localData in clsSetting.LocalTaskList)
                {
                    string[] data;
                    string currentHashString;
                    data = localData.ToLower().Split('\t');
                    // IndexOf on the lowercased IDs; -1 means the task is gone from the folder,
                    // which findDeletedRecord handles instead.
                    int index = InOutlookList.IndexOf(data[0]);
                    if (index != -1)
                    {
                        string currentEntryID = InOutlookList[index].ToString();
                        currentHashString = getHashString(currentEntryID);
                        // A different hash means the task changed in Outlook since its fingerprint
                        // was last recorded.
                        if (data[1] != currentHashString)
                        {
                            // Old entries and their replacements are collected and applied after
                            // the loop, so LocalTaskList is not changed while it is being
                            // enumerated.
                            processedList.Add(localData.ToLower());
                            tempList.Add(currentEntryID + '\t' + currentHashString);
                            // The edit is not queued again while CurrentTaskList already holds it
                            // for this entry ID.
                            if (!(clsSetting.CurrentTaskList.Contains(currentEntryID + '\t' + clsUtility.OP_EDIT)))
                            {
                                clsSetting.CurrentTaskList.Add(currentEntryID + '\t' + clsUtility.OP_EDIT);
                            }
                        }
                    }

                }
                // Example: a stored "abc\t111" whose task now hashes to 222 is removed here and
                // "abc\t222" added below, leaving one entry per task.
                foreach (string entry in processedList)
                {
                    clsSetting.LocalTaskList.Remove(entry);
                }
                foreach (string entry in tempList)
                {
                    clsSetting.LocalTaskList.Add(entry);
                }
                // Called once after all replacements, even when nothing changed.
                clsSetting.Update();
            }
            catch (Exception eX)
            {
                System.Diagnostics.Debug.WriteLine(eX.Message);
            }
        } 
        #endregion
	}
}
