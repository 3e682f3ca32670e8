/*
 * Finds added and edited notes in Outlook's default Notes folder and builds the XML sent for
 * syncing. findNotesAddEdit must run before getNotesString, because it fills
 * clsSetting.CurrentNoteList with "entryID<tab>operation" lines that getNotesString then reads.
 * clsSetting.LocalNoteList keeps one "entryID<tab>hash" line per known note and is saved through
 * clsSetting.Update, so changes can be detected across runs. Both phases report through
 * frmMain.objProgress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office;
using Microsoft.Office.Interop;
using System.Collections;
using System.Globalization;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;


namespace Mobile_Sync
{
    class clsNotes
    {

      #region Local variables
        MAPIFolder _fldNotes = null;   //Folder that holds the note information

        /// <summary>
        /// Outlook application object created in the constructor and shared by every folder read
        /// and entry-ID lookup below.
        /// </summary>
        _Application _outlookObj = null;




        /// <summary>
        /// Scratch holder that every lookup overwrites, getHashString included, so its value is
        /// only meaningful right after the assignment that precedes its use.
        /// </summary>
        NoteItem _newNote = null;

      #endregion

      #region Constructor
        public clsNotes()
        {
            _outlookObj = new Outlook.Application();
            _fldNotes = _outlookObj.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderNotes);

        }
      #endregion

      #region Generate Hash
        /// <summary>
        /// Gets the hash string and returns
        /// </summary>
        /// <param name="entryID">The entry id of notes item whose has string is required</param>
        /// <returns>The hash string of selected notes item</returns>
        private string getHashString(string entryID)
        {
            _newNote = _outlookObj.Session.GetItemFromID(entryID) as NoteItem;

            // Tab-joined fingerprint of body, creation time and subject; a change to any of these
            // three changes the string, while other note properties have no effect on it.
            string strCode = _newNote.Body + '\t' +
            _newNote.CreationTime.ToString() + '\t' +
            _newNote.Subject;

            // Returns the int hash as decimal text, e.g. "-1234567". findEditedRecords compares it
            // as text with the second field of a LocalNoteList line.
            return strCode.GetHashCode().ToString();

        }//end getHashString
      #endregion

      #region Return records which are changed
        /// <summary>
        /// Iterates through the added and edited entries and adds it in the xml string for syncing
        /// </summary>
        /// <returns>The xml string in which records are to be added to syncronize</returns>
        public string getNotesString()
        {


            string txt = string.Empty;
            string resultString;
            int totalCount = 0;
            int currCount = 0;
            StringBuilder strXml = null;

            try
            {
                resultString = string.Empty;
                var enumerator = clsSetting.CurrentNoteList.GetEnumerator();
                strXml = new StringBuilder();

                strXml.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                strXml.Append("<Root>");

                totalCount = clsSetting.CurrentNoteList.Count;

                while (enumerator.MoveNext())
                {
                    var str = enumerator.Current;
                    // results[0] is the entry ID and results[1] the operation code; a line without
                    // a tab throws here, and the outer catch then ends the whole loop.
                    var results = str.Split('\t');
                    resultString = results[0];
                    txt = results[1];

                    try
                    {
                    // An operation other than add or edit appends nothing, but the line is still
                    // counted below.
                    switch (txt)
                    {
                        case clsUtility.OP_ADD:
                            _newNote = _outlookObj.Session.GetItemFromID(resultString) as NoteItem;
                            // When CreationTime prints, in the current culture, as one of these
                            // fixed strings, txt is emptied, so an empty Date element is written
                            // instead of a date.
                            if(_newNote.CreationTime.ToString() == "1/1/01 12:00:00 AM" || _newNote.CreationTime.ToString() == "1/1/01 12:00:00 PM" || _newNote.CreationTime.ToString() == "1/01/01 12:00:00 AM" || _newNote.CreationTime.ToString() == "1/01/01 12:00:00 PM" || _newNote.CreationTime.ToString() == "1/1/4501 12:00:00 AM" || _newNote.CreationTime.ToString() =="01-01-4501 AM 12:00:00")

                            {
                                txt = "";
                            }
                            else
                            {
                                // Invariant culture with this pattern gives two-digit month/day,
                                // four-digit year and a 12-hour clock with AM/PM, whatever the
                                // machine's culture.
                                txt = _newNote.CreationTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
   
                            }
     
                            strXml.Append("<Notes>");
                            if(_newNote.Body != null)
                                strXml.Append("<Note>" + System.Security.SecurityElement.Escape(_newNote.Body.Replace("\r\n","")) + "</Note>");
                            if(_newNote.Subject !=null)
                                strXml.Append("<Title>" + System.Security.SecurityElement.Escape(_newNote.Subject) + "</Title>");
                            // txt is either empty or a formatted date at this point, so a Date
                            // element is always written.
                            if(txt !=null)
                                strXml.Append("<Date>" + txt + "</Date>");
                            // Mrid carries the entry ID as queued in CurrentNoteList, which the
                            // find methods store lowercased.
                            strXml.Append("<Mrid>" + resultString + "</Mrid>");
                            // Action 0 marks a new note; the edit branch writes 1 and is otherwise
                            // the same.
                            strXml.Append("<Action>0</Action>");
                            strXml.Append("</Notes>");
                            break;
                        case clsUtility.OP_EDIT:
                            _newNote = _outlookObj.Session.GetItemFromID(resultString) as NoteItem;
                            if(_newNote.CreationTime.ToString() == "1/1/01 12:00:00 AM" || _newNote.CreationTime.ToString() == "1/1/01 12:00:00 PM" || _newNote.CreationTime.ToString() == "1/01/01 12:00:00 AM" || _newNote.CreationTime.ToString() == "1/01/01 12:00:00 PM" || _newNote.CreationTime.ToString() == "1/1/4501 12:00:00 AM" || _newNote.CreationTime.ToString() == "01-01-4501 AM 12:00:00")
                            {
                                txt = "";
                            }
                            else
                            {
                                txt = _newNote.CreationTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
   
                            }

     
                               strXml.Append("<Notes>");
                               if(_newNote.Body != null)
                                strXml.Append("<Note>" + System.Security.SecurityElement.Escape(_newNote.Body.Replace("\r\n","")) + "</Note>");
                                if(_newNote.Subject !=null)
                                strXml.Append("<Title>" + System.Security.SecurityElement.Escape(_newNote.Subject) + "</Title>");
                                if(txt !=null)
                                 strXml.Append("<Date>" + txt + "</Date>");
                                strXml.Append("<Mrid>" + resultString + "</Mrid>");
                                strXml.Append("<Action>1</Action>");
                                strXml.Append("</Notes>");
     

                                break;



                    }
                    }
                    catch (System.Exception excep)
                    {
                        System.Diagnostics.Debug.WriteLine(excep.Message);
                    }
                    // Incremented once per queued line, whether or not its XML was written.
                    clsGlobal.intUpNotes ++;
                    currCount =currCount +1;    
                    frmMain.objProgress.increaseProgress("Uploading Notes...", totalCount, currCount);
                }
            }
            catch (System.Exception excep)
            {
                System.Diagnostics.Debug.WriteLine(excep.Message);

            }

            strXml.Append("</Root>");
            // Only the header and an empty Root remain when nothing was appended, including when
            // the loop failed before its first note; an empty string then tells the caller there
            // is nothing to upload.
            if (strXml.ToString() == @"<?xml version=""1.0"" encoding=""utf-8""?><Root></Root>")
            {
                return "";
            }
            else
            {
                return strXml.ToString();
            }

        }//end getNotesString

      #endregion

      #region Find Notes Added and Edited Records



        /// <summary>
        /// Added notes are found first, so their fresh hashes are already in LocalNoteList when
        /// findEditedRecords runs and they are not also queued as edits in the same pass.
        /// </summary>
        public void findNotesAddEdit()
        {
            frmMain.objProgress.increaseProgress("Preparing Notes...", 0, 0);
            findAddedRecord();
            findEditedRecords();
        }


        private void findAddedRecord()
        {
            ArrayList localList = new ArrayList();
            ArrayList outlookList = new ArrayList();
            var enumerator = clsSetting.LocalNoteList.GetEnumerator();

            using (enumerator)
            {
                try
                {
                    string[] results;

                    // Each folder item is cast to NoteItem; an item of another kind throws, and
                    // the catch below abandons the rest of this pass.
                    foreach (NoteItem note in _fldNotes.Items)
                    {

                        // IDs are lowercased on both sides so matching ignores case.
                        outlookList.Add(note.EntryID.ToLower());
                    }


                    while (enumerator.MoveNext())
                    {
                        // The whole stored line is lowercased; this has no effect on the numeric
                        // hash part.
                        string str = enumerator.Current.ToLower();
                        results = str.Split('\t');
                        localList.Add(results[0].ToLower());
                    }

                    // A hash is computed for every Outlook note, although only unknown IDs use it.
                    foreach (string entryID in outlookList)
                    {
                        string hashCode = getHashString(entryID);
                        if (!localList.Contains(entryID))
                        {
                            // Also skips a line that is already present, so rerunning does not
                            // queue a duplicate add.
                            if (!clsSetting.LocalNoteList.Contains(entryID + '\t' + hashCode))
                            {
                                clsSetting.LocalNoteList.Add(entryID + '\t' + hashCode);
                                clsSetting.CurrentNoteList.Add(entryID + '\t' + clsUtility.OP_ADD);
                                // Saved after each new note, so earlier additions persist even if
                                // a later note throws.
                                clsSetting.Update();
                            }
                        }

                    }
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Debug.WriteLine(exception.Message);

                }



            }



        }

        private void findEditedRecords()
        {
            // Changes are collected here and applied after enumeration, since altering
            // LocalNoteList while its enumerator is in use would break the loop.
            var flsRemove = new ArrayList();
            var flsAdd = new ArrayList();
            var outlookList = new ArrayList();

            var enumerator = clsSetting.LocalNoteList.GetEnumerator();
            using (enumerator)
            {
                try
                {

                    foreach (NoteItem note in _fldNotes.Items)
                    {
                        outlookList.Add(note.EntryID.ToLower());
                    }
                    while (enumerator.MoveNext())
                    {
                        string str = enumerator.Current.ToLower();
                        string[] results = str.Split('\t');

                        // Stored IDs that are no longer in Outlook are skipped and stay in
                        // LocalNoteList.
                        if (outlookList.IndexOf(results[0]) != -1)
                        {
                            int id = outlookList.IndexOf(results[0]);

                            var entryID = outlookList[id].ToString();
                            string code = getHashString(entryID);
                            // Example: stored "abc<tab>-123" and a new hash of "-456" queue
                            // removal of the old line, addition of "abc<tab>-456", and an edit
                            // entry for "abc".
                            if (results[1] != code)
                            {
                                flsRemove.Add(str);
                                flsAdd.Add(entryID + '\t' + code);

                                // Prevents a second edit entry when an edit for this ID is already
                                // queued.
                                if (!(clsSetting.CurrentNoteList.Contains(entryID + '\t' + clsUtility.OP_EDIT)))
                                {
                                    clsSetting.CurrentNoteList.Add(entryID + '\t' + clsUtility.OP_EDIT);
                                }
                            }
                        }
                    }

                    foreach (string result in flsRemove)
                    {
                        clsSetting.LocalNoteList.Remove(result);

                    }

                    foreach (string result in flsAdd)
                    {
                        clsSetting.LocalNoteList.Add(result);
                    }
                    // A single save covers all edits from this pass.
                    clsSetting.Update();
                }
                catch (System.Exception excep)
                {
                    System.Diagnostics.Debug.WriteLine(excep.Message);
                }
            }




        }  //end findEditedRecords

      #endregion

      #region return the number of notes in the notes folder
        /// <summary>
        /// this item get count of notes item
        /// </summary>
        /// <returns>ths number items in notes folder</returns>
        public int getNotesCount()
        {
            // Counts every item in the folder, as reported by Items.Count.
            return _fldNotes.Items.Count;
        }
      #endregion
    }
}
