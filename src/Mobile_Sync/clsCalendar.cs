/*
 * Detects what changed in the default Outlook calendar since the last sync, serialises those
 * changes as XML for upload, and applies calendar changes received as XML back into Outlook.
 * Change detection compares each appointment's lower-cased EntryID and content hash against
 * clsSetting.LocalCalendarList, and queues "entryid\taction" entries in
 * clsSetting.CurrentCalendarList. getCalendarString then reads that queue to build the upload
 * payload. processCalendar applies incoming edit and delete rows through addCalendar,
 * updateCalendar and deleteCalendar, records each result in clsSetting.PoomUploadAcknoledgeList
 * and posts those entries back as an acknowledgement. Every method works through one Outlook
 * session and one shared scratch appointment field.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Data;
namespace Mobile_Sync
{
    /// <summary>
    /// Three tab-separated lists in clsSetting hold the sync state: LocalCalendarList stores
    /// "entryid\thash" baselines, CurrentCalendarList stores "entryid\toperation" entries waiting
    /// for upload, and PoomUploadAcknoledgeList stores "tid\tmrid\toperation" results for the
    /// server. Most methods change one or more of these lists and then call clsSetting.Update to
    /// save them.
    /// </summary>
    class clsCalendar
    {
        /// <summary>
        /// Default calendar folder, resolved once in the constructor. Every scan, count and insert
        /// goes through its Items collection.
        /// </summary>
        Outlook.MAPIFolder _fldCalendar = null;
        /// <summary>
        /// Outlook application object. Its Session resolves EntryIDs to items through
        /// GetItemFromID.
        /// </summary>
        Outlook._Application _outlookObj = null;
        /// <summary>
        /// Scratch appointment that nearly every method reassigns, getHashString included. After
        /// any call it points at whatever item that call last loaded, so callers reload it by
        /// EntryID before use.
        /// </summary>
        Outlook.AppointmentItem _newCalendar = null;

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public clsCalendar()
        {
            // Creates the Outlook application object. Each later method depends on this object and
            // on the folder below.
            _outlookObj = new Outlook.ApplicationClass();
            // Only the session's default calendar folder is synced. Other calendar folders are
            // never scanned.
            _fldCalendar = _outlookObj.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);

        }
        #endregion

        #region hash
        /// <summary>
        /// This method is used to create the hash string for each calendar item dynamically.
        /// </summary>
        /// <returns>Hash String</returns> 
        private String getHashString(String entryID)
        {
            // Loads the item by EntryID into the shared field, which replaces whatever item the
            // caller had stored there.
            _newCalendar = _outlookObj.Session.GetItemFromID(entryID, null) as Outlook.AppointmentItem;
            // Joins the synced fields with tab separators: body, start, end, all-day flag as 0/1,
            // categories, location, subject, reminder flag as 0/1, reminder minutes and
            // sensitivity. Dates use the current culture with the given pattern. A change to any
            // property outside this list leaves the hash unchanged, so that change is never seen
            // as an edit.
            String ret = _newCalendar.Body + '\t' + _newCalendar.Start.ToString("MM/dd/yyyy hh:mm:ss tt") + '\t' +
                _newCalendar.End.ToString("MM/dd/yyyy hh:mm:ss tt") + '\t' + Convert.ToInt32(_newCalendar.AllDayEvent) + '\t' + _newCalendar.Categories + '\t' +
                _newCalendar.Location + '\t' + _newCalendar.Subject + '\t' + Convert.ToInt32(_newCalendar.ReminderSet) + '\t' +
                _newCalendar.ReminderMinutesBeforeStart + '\t' + _newCalendar.Sensitivity;
            // Returns String.GetHashCode of the joined text as decimal text, which may be
            // negative, for example "-1234567". findEditedRecords compares this text with the
            // value stored after the tab in LocalCalendarList.
            return ret.GetHashCode().ToString();

        }
        #endregion

        #region find added, edited, deleted
        /// <summary>
        /// Find the added, edited and deleted calendars
        /// </summary>
        public void findCalendarAddEditDelete()
        {
            // The three scans run in a fixed order. Added items get a baseline hash first, so
            // findEditedRecords computes the same hash for them and does not also flag them as
            // edits. Deletions are checked last, against the list as it stands after the other two
            // scans.
            frmMain.objProgress.increaseProgress("Preparing Calendar...", 0, 0);

            //Find the added records
            findAddedRecord();
            //Find the edited records
            findEditedRecords();
            //Find the deleted records
            findDeletedRecord();

        }

        /// <summary>
        /// Queues an add for each calendar item whose EntryID has no LocalCalendarList entry. It
        /// also records the item's current hash as its baseline there.
        /// </summary>
        private void findAddedRecord()
        {
            ArrayList localList = new ArrayList();
            ArrayList eventid = new ArrayList();

            try
            {
                // Keeps only the EntryID part of each "entryid\thash" entry, lower-cased, so IDs
                // compare without regard to case.
                foreach (string strTemp in clsSetting.LocalCalendarList)
                {
                    string st = strTemp.ToLower();
                    String[] temp = st.Split('\t');
                    localList.Add(temp[0].ToLower());
                }
                // The foreach casts every folder item to AppointmentItem. An item of another type
                // throws, and the catch below ends the whole scan.
                foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
                {
                    eventid.Add(item.EntryID.ToLower());
                }
                // IDs are copied from the folder first and hashed afterwards. getHashString
                // reloads each item by ID.
                foreach (String recEntryid in eventid)
                {
                    // The hash is computed for every item, including ones already known, although
                    // it is only stored for new IDs.
                    string hashCode = getHashString(recEntryid);
                    // Example: if the folder holds IDs a and b and LocalCalendarList holds only
                    // "a\t<hash>", then b is new. It gets "b\t<hash>" in LocalCalendarList and
                    // "b\t" plus OP_ADD in CurrentCalendarList.
                    if (localList.Contains(recEntryid) == false)
                    {
                        if (clsSetting.LocalCalendarList.Contains(recEntryid + '\t' + hashCode) == false)
                        {
                            clsSetting.LocalCalendarList.Add(recEntryid + '\t' + hashCode);
                            clsSetting.CurrentCalendarList.Add(recEntryid + '\t' + clsUtility.OP_ADD);
                            // Settings are saved after each new item, so items already queued stay
                            // recorded even if a later item throws.
                            clsSetting.Update();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Queues a delete for each LocalCalendarList entry whose EntryID no longer exists in the
        /// calendar folder. It then drops those entries from LocalCalendarList.
        /// </summary>
        private void findDeletedRecord()
        {
            ArrayList localList = new ArrayList();
            ArrayList eventid = new ArrayList();
            ArrayList recIndex = new ArrayList();
            try
            {
                foreach (string strTemp in clsSetting.LocalCalendarList)
                {
                    string st = strTemp.ToLower();
                    String[] temp = st.Split('\t');
                    // localList is built in the same order as LocalCalendarList with one element
                    // per entry, so an index in one list points to the same record in the other.
                    localList.Add(temp[0].ToLower());
                }
                foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
                {
                    eventid.Add(item.EntryID.ToLower());
                }


                // The stored IDs are already lower case and the folder IDs were lower-cased, so a
                // missing match means the item was removed from Outlook.
                for (int exrec = 0; exrec < localList.Count; exrec++)
                {
                    if (eventid.Contains(localList[exrec]) == false)
                    {
                        recIndex.Add(exrec);
                        string delRec = localList[exrec].ToString();
                        // The Contains check stops the same delete from being queued twice if a
                        // scan runs again before upload.
                        if (clsSetting.CurrentCalendarList.Contains(delRec + '\t' + clsUtility.OP_DELETE) == false)
                        {
                            clsSetting.CurrentCalendarList.Add(delRec + '\t' + clsUtility.OP_DELETE);
                            clsSetting.Update();
                        }
                    }
                }

                // Indices are removed from the highest down, so earlier indices stay valid.
                // Example: with recorded indices 1 and 3, index 3 is removed first. Removing 1
                // first would shift the old entry 3 to index 2.
                for (int ex = (recIndex.Count - 1); ex >= 0; ex--)
                {
                    clsSetting.LocalCalendarList.RemoveAt(Convert.ToInt16(recIndex[ex]));
                }
                clsSetting.Update();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Flags items whose current hash differs from their stored baseline. It queues an edit for
        /// each such item and replaces the baseline with the new hash.
        /// </summary>
        private void findEditedRecords()
        {
            ArrayList localList = new ArrayList();
            ArrayList eventid = new ArrayList();
            ArrayList deleteRec = new ArrayList();
            ArrayList addRec = new ArrayList();

            try
            {
                foreach (string strTemp in clsSetting.LocalCalendarList)
                {
                    string st = strTemp.ToLower();
                    String[] temp = st.Split('\t');
                    localList.Add(temp[0].ToLower());
                }
                foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
                {
                    eventid.Add(item.EntryID.ToLower());
                }


                // Walks every baseline entry. tempHash[0] is the lower-cased EntryID and
                // tempHash[1] the stored hash.
                foreach (String recHashValue in clsSetting.LocalCalendarList)
                {
                    string strrecHashValue = recHashValue.ToLower();
                    String[] tempHash = strrecHashValue.Split('\t');
                    // Entries whose item no longer exists are skipped here. findDeletedRecord
                    // deals with them.
                    if (eventid.IndexOf(tempHash[0]) != -1)
                    {
                        int recIndex = eventid.IndexOf(tempHash[0]);
                        string temp = eventid[recIndex].ToString();
                        string newHash = getHashString(temp);
                        // Lower-casing does not alter the hash text, which holds only digits and
                        // possibly a minus sign, so the compare is exact.
                        if (tempHash[1] != newHash)
                        {
                            deleteRec.Add(strrecHashValue);
                            addRec.Add(temp + '\t' + newHash);

                            // An item edited again before upload keeps a single edit entry. No
                            // Update call happens here because the save at the end covers these
                            // additions.
                            if (clsSetting.CurrentCalendarList.Contains(temp + '\t' + clsUtility.OP_EDIT) == false)
                            {
                                clsSetting.CurrentCalendarList.Add(temp + '\t' + clsUtility.OP_EDIT);
                            }

                        }
                    }

                }

                // Replacements are collected and applied after the loop so that LocalCalendarList
                // is not altered while it is being enumerated. The old "id\toldhash" entry is
                // removed and "id\tnewhash" is appended.
                foreach (string strTemp in deleteRec)
                {
                    clsSetting.LocalCalendarList.Remove(strTemp);
                }

                foreach (string strTemp in addRec)
                {
                    clsSetting.LocalCalendarList.Add(strTemp);
                }

                clsSetting.Update();

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }
        #endregion

        #region XML
        /// <summary>
        /// This method is used to prepre the XML data for upload.
        /// </summary>
        /// <returns>Prepared XML data</returns> 
        public String getCalendarString()
        {
            // sensitivity is declared once for the whole loop, so each add or edit branch sets it
            // before it is written out.
            int sensitivity = 3; int totalCount = 0; int count = 0;
            String xmlString = String.Empty;

            StringBuilder add_Edit_Delete_Sb = null;
            add_Edit_Delete_Sb = new StringBuilder();
            // The header and root element are written up front. The closing tag is appended after
            // the loop, and the result is then compared with the empty document.
            add_Edit_Delete_Sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            add_Edit_Delete_Sb.Append("<events>");
            try
            {
                // Each queued "entryid\taction" entry becomes one event element. An action that
                // matches none of the three cases adds nothing, but it still counts toward
                // progress.
                foreach (String strTemp in clsSetting.CurrentCalendarList)
                {
                    String[] temp = strTemp.Split('\t');
                    String entryID = temp[0];
                    String action = temp[1];
                    totalCount = clsSetting.CurrentCalendarList.Count;
                    // A per-entry try means an item that cannot be loaded, for example one removed
                    // after it was queued, does not stop the remaining entries from being written.
                    try
                    {
                    switch (action)
                    {
                        case clsUtility.OP_ADD: //Add
                            _newCalendar = _outlookObj.Session.GetItemFromID(entryID, null) as Outlook.AppointmentItem;
                            // Outlook sensitivity is mapped to the wire codes Normal 3, Personal
                            // 4, Private 1 and Confidential 2. addCalendar and updateCalendar map
                            // these codes back, and also accept 5 as Private.
                            switch (_newCalendar.Sensitivity)
                            {
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal: //normal
                                    sensitivity = 3;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal: //Personal
                                    sensitivity = 4;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate: //Private
                                    sensitivity = 1;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential: //Confidential
                                    sensitivity = 2;
                                    break;
                            }
                            add_Edit_Delete_Sb.Append("<event>");
                            // Line breaks are stripped from the body before SecurityElement.Escape
                            // replaces XML-special characters, so the description is sent as one
                            // line.
                            if (_newCalendar.Body != null)
                            {
                                add_Edit_Delete_Sb.Append("<desc>" + SecurityElement.Escape(_newCalendar.Body.Replace("\r\n", "")) + "</desc>");
                            }
                            if (_newCalendar.Start.ToString() != null)
                            {
                                // Dates are written with the invariant culture in month/day/year
                                // 12-hour form with an AM/PM marker. This output does not depend
                                // on the machine's regional settings.
                                add_Edit_Delete_Sb.Append("<startdate>" + _newCalendar.Start.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "</startdate>");
                            }
                            if (_newCalendar.End.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<enddate>" + _newCalendar.End.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "</enddate>");
                            }
                            if (Convert.ToInt32(_newCalendar.AllDayEvent).ToString() != null)
                            {
                                // The all-day and reminder flags are sent as 0 or 1. addCalendar
                                // reads "0" as false and any other value as true.
                                add_Edit_Delete_Sb.Append("<alldayevent>" + Convert.ToInt32(_newCalendar.AllDayEvent).ToString() + "</alldayevent>");
                            }
                            if (_newCalendar.Categories != null)
                            {
                                add_Edit_Delete_Sb.Append("<category>" + SecurityElement.Escape(_newCalendar.Categories) + "</category>");
                            }
                            if (_newCalendar.Location != null)
                            {
                                add_Edit_Delete_Sb.Append("<location>" + SecurityElement.Escape(_newCalendar.Location) + "</location>");
                            }
                            if (_newCalendar.Subject != null)
                            {
                                add_Edit_Delete_Sb.Append("<subject>" + SecurityElement.Escape(_newCalendar.Subject) + "</subject>");
                            }
                            if (Convert.ToInt32(_newCalendar.ReminderSet).ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<reminderset>" + Convert.ToInt32(_newCalendar.ReminderSet).ToString() + "</reminderset>");
                            }
                            if (_newCalendar.ReminderMinutesBeforeStart.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<remindersetbeforestart>" + _newCalendar.ReminderMinutesBeforeStart.ToString() + "</remindersetbeforestart>");
                            }
                            if (sensitivity.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<sensitivity>" + sensitivity + "</sensitivity>");
                            }
                            // mrid carries the EntryID exactly as it was queued, which is lower
                            // case for entries made by the scans.
                            add_Edit_Delete_Sb.Append("<mrid>" + entryID + "</mrid>");
                            // The numeric action element is 0 for add, 1 for edit and 2 for
                            // delete, whatever text the clsUtility operation constants hold.
                            add_Edit_Delete_Sb.Append("<action>0</action>");
                            add_Edit_Delete_Sb.Append("</event>");
                            break;
                        case clsUtility.OP_EDIT: //Edit
                            _newCalendar = _outlookObj.Session.GetItemFromID(entryID, null) as Outlook.AppointmentItem;
                            switch (_newCalendar.Sensitivity)
                            {
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal: //normal
                                    sensitivity = 3;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal: //Personal
                                    sensitivity = 4;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate: //Private
                                    sensitivity = 1;
                                    break;
                                case Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential: //Confidential
                                    sensitivity = 2;
                                    break;
                            }
                            add_Edit_Delete_Sb.Append("<event>");
                            if (_newCalendar.Body != null)
                            {
                                add_Edit_Delete_Sb.Append("<desc>" + SecurityElement.Escape(_newCalendar.Body.Replace("\r\n", "")) + "</desc>");
                            }
                            if (_newCalendar.Start.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<startdate>" + _newCalendar.Start.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "</startdate>");
                            }
                            if (_newCalendar.End.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<enddate>" + _newCalendar.End.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "</enddate>");
                            }
                            if (Convert.ToInt32(_newCalendar.AllDayEvent).ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<alldayevent>" + Convert.ToInt32(_newCalendar.AllDayEvent).ToString() + "</alldayevent>");
                            }
                            if (_newCalendar.Categories != null)
                            {
                                add_Edit_Delete_Sb.Append("<category>" + SecurityElement.Escape(_newCalendar.Categories) + "</category>");
                            }
                            if (_newCalendar.Location != null)
                            {
                                add_Edit_Delete_Sb.Append("<location>" + SecurityElement.Escape(_newCalendar.Location) + "</location>");
                            }
                            if (_newCalendar.Subject != null)
                            {
                                add_Edit_Delete_Sb.Append("<subject>" + SecurityElement.Escape(_newCalendar.Subject) + "</subject>");
                            }
                            if (Convert.ToInt32(_newCalendar.ReminderSet).ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<reminderset>" + Convert.ToInt32(_newCalendar.ReminderSet).ToString() + "</reminderset>");
                            }
                            if (_newCalendar.ReminderMinutesBeforeStart.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<remindersetbeforestart>" + _newCalendar.ReminderMinutesBeforeStart.ToString() + "</remindersetbeforestart>");
                            }
                            if (sensitivity.ToString() != null)
                            {
                                add_Edit_Delete_Sb.Append("<sensitivity>" + sensitivity + "</sensitivity>");
                            }
                            add_Edit_Delete_Sb.Append("<mrid>" + entryID + "</mrid>");
                            add_Edit_Delete_Sb.Append("<action>1</action>");
                            add_Edit_Delete_Sb.Append("</event>");
                            break;
                        // A delete sends only the ID and action, because the Outlook item no
                        // longer exists to read from.
                        case clsUtility.OP_DELETE: //Delete
                            add_Edit_Delete_Sb.Append("<event>");
                            add_Edit_Delete_Sb.Append("<mrid>" + entryID + "</mrid>");
                            add_Edit_Delete_Sb.Append("<action>2</action>");
                            add_Edit_Delete_Sb.Append("</event>");
                            break;
                    }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                    // The upload counter and progress advance once per queued entry, including
                    // entries whose item failed to load.
                    clsGlobal.intUpCal++;
                    count++;
                    frmMain.objProgress.increaseProgress("Uploading Calendar...", totalCount, count);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            add_Edit_Delete_Sb.Append("</events>");
            // When no events were appended, an empty string is returned instead of a document with
            // an empty root.
            if (add_Edit_Delete_Sb.ToString() == "<?xml version=\"1.0\" encoding=\"utf-8\"?><events></events>")
            {
                xmlString = "";
            }
            else
            {
                xmlString = add_Edit_Delete_Sb.ToString();
            }
            return xmlString;
        }
        #endregion XML

        #region process calendar
        /// <summary>
        /// This method is used to parse the XML and apply the data according to the XML action.
        /// </summary>
        /// <param name="strXMLArray">strXMLArray as string</param>
        /// <returns>void</returns> 
        public void processCalendar(String strXMLArray)
        {
            // count and totalCount drive progress reporting for the download pass.
            int count = 0;
            int totalCount = 0;
            try
            {
                clsXML xml = new clsXML();
                // The incoming XML is turned into a DataSet. Each event element becomes a row of
                // the "event" table, and its child elements become columns.
                DataSet retds = xml.ConvertXMLToDataSet(strXMLArray);
                // If the payload has no event elements, table is null, the next line throws, and
                // the outer catch skips both processing and acknowledgement.
                DataTable table = retds.Tables["event"];
                totalCount = table.Rows.Count;
                foreach (DataRow row in table.Rows)
                {
                    try
                    {

                        // Only edit and delete actions are handled. Rows with any other action are
                        // counted for progress and then ignored.
                        switch (row["action"].ToString())
                        {
                            case clsUtility.OP_EDIT:
                                // An edit row with a non-empty mrid updates that Outlook item. A
                                // row with no mrid column, or an empty one, is treated as a new
                                // appointment created on the server.
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        updateCalendar(row);
                                    }
                                    else
                                    {
                                        // The download counter is increased only for rows that
                                        // create items. Updates are not counted.
                                        clsGlobal.intDownCal++;
                                        addCalendar(row);
                                    }
                                }
                                else
                                {
                                    clsGlobal.intDownCal++;
                                    addCalendar(row);
                                }
                                break;
                            // A delete row with a non-empty mrid removes the item. The row is
                            // acknowledged either way, so the server stops sending it.
                            case clsUtility.OP_DELETE:
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        deleteCalendar(row["mrid"].ToString());
                                        // The acknowledgement key is "tid\tmrid\taction". The
                                        // Contains check keeps a repeated row from adding a
                                        // duplicate entry.
                                        if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString()) == false)
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        // Without an item ID, the acknowledgement carries an empty
                                        // mrid between the tabs.
                                        if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + "" + '\t' + row["action"].ToString()) == false)
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + "" + '\t' + row["action"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + "" + '\t' + row["action"].ToString()) == false)
                                    {
                                        clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + "" + '\t' + row["action"].ToString());
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    count++;
                    frmMain.objProgress.increaseProgress("Downloading Calendar...", totalCount, count);
                }
                // The acknowledgement covers every entry gathered so far, including entries left
                // over from earlier runs whose post did not succeed.
                String recXML = ackXML();
                clsHTTP objClsHTTP = new clsHTTP();
                // The acknowledgement list is cleared only when the server confirms receipt. On
                // failure the entries stay in the list, and the next run sends them again.
                bool statusCode = objClsHTTP.acknoledgePoom("ackdata.php", recXML);
                if (statusCode == true)
                {
                    clsSetting.PoomUploadAcknoledgeList.Clear();
                    clsGlobal.downarraystring = "";
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            // Settings are saved even after an exception, which keeps the acknowledgement and
            // baseline changes made so far.
            clsSetting.Update();
        }

        /// <summary>
        /// Builds the acknowledgement document from PoomUploadAcknoledgeList. Each
        /// "tid\tmrid\taction" entry becomes an event element with TID, MRID and ACTION children.
        /// </summary>
        private String ackXML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<events>");
            // An empty list still yields a valid document with an empty events root.
            foreach (String str in clsSetting.PoomUploadAcknoledgeList)
            {
                String[] temp = str.Split('\t');
                sb.Append("<event>");
                sb.Append("<TID>" + temp[0] + "</TID>");
                sb.Append("<MRID>" + temp[1] + "</MRID>");
                sb.Append("<ACTION>" + temp[2] + "</ACTION>");
                sb.Append("</event>");
            }
            sb.Append("</events>");
            return sb.ToString();
        }
        #endregion

        #region add, edit, delete
        #region add
        /// <summary>
        ///  Method to add calendar...
        /// </summary>
        /// <param name="row"> calendar DataRow </param>
        /// <returns>True or False</returns>
        public bool addCalendar(DataRow row)
        {
            // Creates an Outlook appointment from a downloaded row. Only fields whose columns
            // exist in the row are set, and the rest keep Outlook's defaults for a new item.
            bool statusBool = true;
            // The item is created before the try block. A failure here is not caught in this
            // method, so no failed-add acknowledgement is recorded for it.
            _newCalendar = (Outlook.AppointmentItem)_fldCalendar.Items.Add(Outlook.OlItemType.olAppointmentItem);
            try
            {
                if (row.Table.Columns.Contains("desc"))
                {
                    _newCalendar.Body = row["desc"].ToString();
                }

                // alldayevent is applied before the dates because convertToDateTime1 receives the
                // item's AllDayEvent value when it converts them.
                if (row.Table.Columns.Contains("alldayevent"))
                {
                    if (row["alldayevent"].ToString() == "0")
                    {
                        _newCalendar.AllDayEvent = false;
                    }
                    else
                    {
                        _newCalendar.AllDayEvent = true;
                    }
                }
                // An empty startdate falls back to the current time. A missing startdate column
                // leaves the new item's default start unchanged.
                if (row.Table.Columns.Contains("startdate"))
                {
                    if (row["startdate"].ToString() == "")
                    {
                        _newCalendar.Start = DateTime.Now;
                    }
                    else
                    {
                        _newCalendar.Start = clsUtility.convertToDateTime1(row["startdate"].ToString(), _newCalendar.AllDayEvent, "");
                    }
                }
                if (row.Table.Columns.Contains("enddate"))
                {
                    if (row["enddate"].ToString() == "")
                    {
                        _newCalendar.End = DateTime.Now;
                    }
                    else
                    {
                        // The end date passes "EndDate" as the third argument where the start date
                        // passes an empty string. Converting an end date may therefore depend on
                        // this value.
                        _newCalendar.End = clsUtility.convertToDateTime1(row["enddate"].ToString(), _newCalendar.AllDayEvent, "EndDate");
                    }
                }
                if (row.Table.Columns.Contains("category"))
                {
                    _newCalendar.Categories = row["category"].ToString();
                }
                if (row.Table.Columns.Contains("location"))
                {
                    _newCalendar.Location = row["location"].ToString();
                }
                if (row.Table.Columns.Contains("subject"))
                {
                    _newCalendar.Subject = row["subject"].ToString();
                }
                // reminderset is applied before the minutes because the minutes step below reads
                // ReminderSet. When the column is absent, that step sees the new item's default
                // reminder setting.
                if (row.Table.Columns.Contains("reminderset"))
                {
                    if (row["reminderset"].ToString() == "0")
                    {
                        _newCalendar.ReminderSet = false;
                    }
                    else
                    {
                        _newCalendar.ReminderSet = true;
                    }
                }
                // With no reminder set, the minutes are forced to 0 whatever the row says.
                // Otherwise the text must parse as an Int32, or the catch records a failed add.
                if (row.Table.Columns.Contains("remindersetbeforestart"))
                {
                    if (_newCalendar.ReminderSet == false)
                    {
                        _newCalendar.ReminderMinutesBeforeStart = 0;
                    }
                    else
                    {
                        _newCalendar.ReminderMinutesBeforeStart = Convert.ToInt32(row["remindersetbeforestart"].ToString());
                    }
                }

                if (row.Table.Columns.Contains("sensitivity"))
                {
                    switch (row["sensitivity"].ToString())
                    {
                        case "3":
                            _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal;
                            break;
                        case "4":
                            _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal;
                            break;
                        case "1":
                        // Codes 1 and 5 both become Private. Unknown codes leave Outlook's default
                        // sensitivity in place.
                        case "5":
                            _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate;
                            break;
                        case "2":
                            _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential;
                            break;
                    }
                }
                // The item is saved before its EntryID is read and hashed.
                _newCalendar.Save();

                // getHashString reloads the item by ID into the shared field. That is the same
                // appointment, so later EntryID reads still refer to it.
                String hashCode = getHashString(_newCalendar.EntryID);
                // Recording the baseline hash right away means the next scan sees this
                // server-created item as neither added nor edited, so it is not uploaded back.
                clsSetting.LocalCalendarList.Add(_newCalendar.EntryID.ToLower() + '\t' + hashCode);
                // The acknowledgement always uses OP_ADD as its action and the new lower-cased
                // EntryID as its mrid, even when the row arrived as an edit. This tells the server
                // which local ID now matches its tid.
                if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + _newCalendar.EntryID.ToLower() + '\t' + clsUtility.OP_ADD) == false)
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + _newCalendar.EntryID.ToLower() + '\t' + clsUtility.OP_ADD);
                    clsSetting.Update();
                }
            }
            catch (Exception e)
            {
                // On failure, the add is acknowledged with an empty mrid and false is returned.
                // The item may already exist unsaved or partly filled in.
                statusBool = false;
                if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + "" + '\t' + clsUtility.OP_ADD) == false)
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + "" + '\t' + clsUtility.OP_ADD);
                    clsSetting.Update();
                }
            }
            return statusBool;
        }
        #endregion

        #region isexit
        /// <summary>
        /// IsExists?
        /// </summary>
        /// <param name="row">DataRow from XML</param>
        /// <returns>true or false on IsExist or not</returns>
        private bool isExists(DataRow row)
        {
            // Reports whether any calendar item's EntryID equals the row's mrid, ignoring case, by
            // scanning the whole folder.
            bool statusBool = false;
            String temp = String.Empty;
            temp = row["mrid"].ToString();
            // The scan returns at the first match. If nothing matches, the loop ends and false is
            // returned.
            foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
            {
                if (item.EntryID.ToLower() == temp.ToLower())
                {
                    statusBool = true;
                    return statusBool;
                }
            }
            return statusBool;
        }
        #endregion

        /// <summary>
        /// Clears the editable fields of the item named by the row's mrid and saves it. A field
        /// left out of the incoming row therefore ends up empty instead of keeping its old value.
        /// </summary>
        private void doBlank(DataRow row)
        {

            // Start and End are not reset. The update then keeps the old dates unless the row
            // supplies new ones.
            _newCalendar = _outlookObj.Session.GetItemFromID(row["mrid"].ToString(), null) as Outlook.AppointmentItem;
            _newCalendar.Body = "";
            _newCalendar.AllDayEvent = false;
            _newCalendar.Categories = "";
            _newCalendar.Location = "";
            _newCalendar.Subject = "";
            _newCalendar.ReminderSet = false;
            _newCalendar.ReminderMinutesBeforeStart = 0;
            _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal;
            _newCalendar.Save();
        }
        #region edit
        /// <summary>
        /// Edit Method.. 
        /// </summary>
        /// <param name="row">DataRow from XML</param>
        /// <returns>True or False based on the status</returns>
        public bool updateCalendar(DataRow row)
        {
            // Applies a downloaded edit to an existing item. An mrid that no longer exists in the
            // folder is passed on to addCalendar instead.
            bool statusBool = true;
            String hashCode = "";
            try
            {
                // In this branch true is returned whatever addCalendar reports.
                if (isExists(row) == false)
                {
                    addCalendar(row);
                    return true;
                }
                else
                {
                    // The old hash must be taken before doBlank and the new values change the
                    // item. It is the key for the baseline entry that is replaced below.
                    hashCode = getHashString(row["mrid"].ToString());
                    doBlank(row);
                    // The item is fetched again after doBlank, because getHashString and doBlank
                    // both reassign the shared field.
                    _newCalendar = _outlookObj.Session.GetItemFromID(row["mrid"].ToString(), null) as Outlook.AppointmentItem;
                    if (row.Table.Columns.Contains("desc"))
                    {
                        _newCalendar.Body = row["desc"].ToString();
                    }
                    if (row.Table.Columns.Contains("alldayevent"))
                    {
                        if (row["alldayevent"].ToString() == "0")
                        {
                            _newCalendar.AllDayEvent = false;
                        }
                        else
                        {
                            _newCalendar.AllDayEvent = true;
                        }
                    }
                    if (row.Table.Columns.Contains("startdate"))
                    {
                        if (row["startdate"].ToString() == "")
                        {
                            _newCalendar.Start = DateTime.Now;
                        }
                        else
                        {
                            _newCalendar.Start = clsUtility.convertToDateTime1(row["startdate"].ToString(), _newCalendar.AllDayEvent, "");
                        }
                    }
                    if (row.Table.Columns.Contains("enddate"))
                    {
                        if (row["enddate"].ToString() == "")
                        {
                            _newCalendar.End = DateTime.Now;
                        }
                        else
                        {
                            _newCalendar.End = clsUtility.convertToDateTime1(row["enddate"].ToString(), _newCalendar.AllDayEvent, "EndDate");
                        }
                    }
                    if (row.Table.Columns.Contains("category"))
                    {
                        _newCalendar.Categories = row["category"].ToString();
                    }
                    if (row.Table.Columns.Contains("location"))
                    {
                        _newCalendar.Location = row["location"].ToString();
                    }
                    if (row.Table.Columns.Contains("subject"))
                    {
                        _newCalendar.Subject = row["subject"].ToString();
                    }
                    if (row.Table.Columns.Contains("reminderset"))
                    {
                        if (row["reminderset"].ToString() == "0")
                        {
                            _newCalendar.ReminderSet = false;
                        }
                        else
                        {
                            _newCalendar.ReminderSet = true;
                        }
                    }
                    if (row.Table.Columns.Contains("remindersetbeforestart"))
                    {
                        if (_newCalendar.ReminderSet == false)
                        {
                            _newCalendar.ReminderMinutesBeforeStart = 0;
                        }
                        else
                        {
                            _newCalendar.ReminderMinutesBeforeStart = Convert.ToInt32(row["remindersetbeforestart"].ToString());
                        }
                    }

                    if (row.Table.Columns.Contains("sensitivity"))
                    {
                        switch (row["sensitivity"].ToString())
                        {
                            case "3":
                                _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olNormal;
                                break;
                            case "4":
                                _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olPersonal;
                                break;
                            case "1":
                            case "5":
                                _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate;
                                break;
                            case "2":
                                _newCalendar.Sensitivity = Microsoft.Office.Interop.Outlook.OlSensitivity.olConfidential;
                                break;
                        }
                    }
                    _newCalendar.Save();

                    // The baseline is swapped from the old hash to the post-update hash, so the
                    // server's own change is not detected locally as an edit and sent back.
                    if (clsSetting.LocalCalendarList.Contains(_newCalendar.EntryID.ToLower() + '\t' + hashCode) == true)
                    {
                        clsSetting.LocalCalendarList.Remove(_newCalendar.EntryID.ToLower() + '\t' + hashCode);
                    }
                    String hash = getHashString(_newCalendar.EntryID);
                    clsSetting.LocalCalendarList.Add(_newCalendar.EntryID.ToLower() + '\t' + hash);
                    // The acknowledgement repeats the row's tid, mrid and action as received.
                    if (clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString()) == false)
                    {
                        clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + '\t' + row["mrid"].ToString() + '\t' + row["action"].ToString());
                    }
                    clsSetting.Update();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                statusBool = false;
            }
            return statusBool;
        }
        #endregion
        #region Delete
        /// <summary>
        /// Delete Method...
        /// </summary>
        /// <param name="recID"> Record ID </param>
        /// <returns> True or False based on the status </returns>
        public bool deleteCalendar(String recID)
        {
            // Deletes the Outlook item with the given EntryID and drops its baseline from
            // LocalCalendarList.
            bool statusBool = true;
            string strDelete = string.Empty;
            try
            {
                // A failed lookup or delete is logged, and false is returned.
                _newCalendar = _outlookObj.Session.GetItemFromID(recID, null) as Outlook.AppointmentItem;
                _newCalendar.Delete();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                statusBool = false;
            }
            finally
            {
                // The finally block runs even when the delete fails, so the baseline entry is
                // removed either way.
                foreach (String temp in clsSetting.LocalCalendarList)
                {
                    String[] arr = temp.Split('\t');
                    // The ID is compared exactly, including case, with the stored lower-case IDs.
                    // If several entries match, only the last one found is removed.
                    if (arr[0] == recID)
                    {
                        strDelete = temp;
                    }
                }
                if (clsSetting.LocalCalendarList.Contains(strDelete) == true)
                {
                    clsSetting.LocalCalendarList.Remove(strDelete);
                    clsSetting.Update();
                }
            }
            return statusBool;
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns the number of items in the default calendar folder, whatever their item type.
        /// </summary>
        public Int32 getCalendarCount()
        {
            return _fldCalendar.Items.Count;
        }

        #region DeleteCalendarAddedbyContact
        /// <summary>
        /// Deletes every calendar item whose lower-cased EntryID is not in deleteList. The list
        /// therefore names the items to keep, and it must hold lower-case IDs to match.
        /// </summary>
        public void DeleteCalendarAddedbyContact(ArrayList deleteList)
        {
            ArrayList eventid = new ArrayList();
            ArrayList deleteCalendar = new ArrayList();
            try
            {
                // All IDs are gathered before any delete, so the folder is not changed while it is
                // being enumerated.
                foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
                {
                    eventid.Add(item.EntryID.ToLower());
                }
                foreach (String st in eventid)
                {
                    if (deleteList.Contains(st) == false)
                    {
                        // IDs are taken only once each, so no item is deleted twice.
                        if (deleteCalendar.Contains(st) == false)
                        {
                            deleteCalendar.Add(st);
                        }
                    }
                }
                foreach (String st in deleteCalendar)
                {
                    // Each delete has its own try, so one item that cannot be loaded or deleted
                    // does not stop the rest.
                    try
                    {
                        _newCalendar = _outlookObj.Session.GetItemFromID(st, null) as Outlook.AppointmentItem;
                        _newCalendar.Delete();
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }
        #endregion


        #region GetCalendarList
        /// <summary>
        /// Returns the lower-cased EntryIDs of every item in the default calendar folder, in folder
        /// order. This is the same form the scans compare against.
        /// </summary>
        public ArrayList GetCalendarList()
        {
            ArrayList eventid = new ArrayList();
            foreach (Outlook.AppointmentItem item in _fldCalendar.Items)
            {
                eventid.Add(item.EntryID.ToLower());
            }
            return eventid;
        }
        #endregion

    }
}
