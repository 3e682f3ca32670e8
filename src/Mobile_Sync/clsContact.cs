/*
 * Two-way contact sync between the Outlook default Contacts folder and a remote service, using
 * tab-separated string lists held in clsSetting as state between runs. findContactAddEditDelete
 * must run before getContactString: it compares the folder against LocalContactList, a stored list
 * of "entryid<TAB>hash" pairs. It queues "id<TAB>operation" entries in CurrentContactList, which
 * getContactString then turns into upload XML. processContact takes download XML, applies edits
 * and deletes through updateContact, addContact and deleteContact, and records
 * "tid<TAB>mrid<TAB>action" entries in PoomUploadAcknoledgeList. ackXML sends those entries back
 * to the server. Each apply step also rewrites the stored hash so that the next scan does not
 * report the downloaded change as a local edit.
 */
using System;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Mobile_Sync
{
    /// <summary>
    /// Every method shares the _newContact field as a scratch reference and rebinds it without
    /// saving the previous value, so calls on one instance must not overlap. Any method that calls
    /// getHashString or doBlank leaves _newContact pointing at whichever item those looked up.
    /// </summary>
    class clsContact
    {
        /// <summary>
        /// The default Contacts folder of the session, resolved once in the constructor. It is used
        /// for adding items, counting them and scanning them.
        /// </summary>
        private Outlook.MAPIFolder _fldContact;
        /// <summary>
        /// The Outlook application COM object. Its Session resolves entry IDs to items through
        /// GetItemFromID.
        /// </summary>
        private Outlook._Application _outlookObj;
        /// <summary>
        /// Scratch reference to the contact currently being read or written. Each method overwrites
        /// it, and it is not cleared afterwards.
        /// </summary>
        Outlook.ContactItem _newContact;
        
        /// <summary>
        /// Creates the Outlook Application COM object and looks up the default Contacts folder
        /// right away. If Outlook cannot be started, construction throws and no instance exists.
        /// </summary>
        public clsContact()
        {
            _outlookObj = new Outlook.Application();
            _fldContact = (_outlookObj.Session).GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
        }

        /// <summary>
        /// SecurityElement.Escape replaces the five XML special characters &lt;, &gt;, &amp;, " and
        /// ' with entities, so "A&amp;B" becomes "A&amp;amp;B". Callers test string properties for
        /// null before calling it.
        /// </summary>
        private static string xmlEscape(string value)
        {
            return SecurityElement.Escape(value);
        }

        #region getHashString
        /// <summary>
        /// Fingerprints a contact for change detection. It fetches the item by entry ID, joins the
        /// synced fields with tabs and returns the string's GetHashCode as decimal text. As a side
        /// effect, _newContact is left bound to the fetched item. addContact relies on this right
        /// after Save, when it reads _newContact.EntryID.
        /// </summary>
        private string getHashString(string entryID)
        {
            _newContact = (_outlookObj.Session).GetItemFromID(entryID, Type.Missing) as Outlook.ContactItem;

            // The field order here is part of the fingerprint: reordering, adding or removing a
            // field changes every hash and makes findEditedRecords flag all contacts as edited on
            // the next scan. The empty-string slot keeps a fixed position in the sequence.
            // Birthday and Anniversary use the current culture's default ToString, so the text
            // depends on the machine's regional settings.
            string allEntryString = _newContact.FirstName + "\t" + _newContact.MiddleName + "\t" + _newContact.NickName + "\t" + _newContact.LastName + "\t" + _newContact.Title + "\t" +
                           _newContact.CompanyName + "\t" + _newContact.Email1Address + "\t" + _newContact.Categories + "\t" +
                           _newContact.JobTitle + "\t" + _newContact.WebPage + "\t" + _newContact.BusinessTelephoneNumber + "\t" + _newContact.MobileTelephoneNumber + "\t" +
                           _newContact.HomeTelephoneNumber + "\t" + _newContact.PagerNumber + "\t" + _newContact.BusinessFaxNumber + "\t" + _newContact.Body + "\t" + "" + "\t" +
                           _newContact.BusinessAddressCountry + "\t" + _newContact.BusinessAddressCity + "\t" +
                           _newContact.BusinessAddressPostalCode + "\t" + _newContact.BusinessAddressState + "\t" +
                           _newContact.BusinessAddressStreet + "\t" + _newContact.HomeAddressCountry + "\t" + _newContact.HomeAddressCity + "\t" + _newContact.HomeAddressPostalCode + "\t" +
                           _newContact.HomeAddressState + "\t" + _newContact.HomeAddressStreet + "\t" + _newContact.Department + "\t" + _newContact.FileAs + "\t" +
                           _newContact.IMAddress + "\t" + _newContact.OfficeLocation + "\t" + _newContact.CarTelephoneNumber + "\t" +
                           _newContact.HomeFaxNumber + "\t" + _newContact.CompanyMainTelephoneNumber + "\t" + _newContact.Business2TelephoneNumber + "\t" +
                           _newContact.Home2TelephoneNumber + "\t" + _newContact.RadioTelephoneNumber + "\t" + _newContact.Email2Address + "\t" +
                           _newContact.Email3Address + "\t" + _newContact.AssistantName + "\t" + _newContact.AssistantTelephoneNumber + "\t" +
                           _newContact.ManagerName + "\t" + _newContact.CustomerID + "\t" + _newContact.Birthday.ToString() + "\t" + _newContact.Anniversary.ToString() + "\t" +
                           _newContact.Spouse + "\t" + _newContact.Children + "\t" + _newContact.Suffix + "\t" + _newContact.OtherAddressCountry + "\t" + 
                           _newContact.OtherAddressCity + "\t" + _newContact.OtherAddressPostalCode + "\t" + _newContact.OtherAddressState + "\t" + _newContact.OtherAddressStreet;

            // Only the 32-bit hash is stored, not the joined text. Two different contents that
            // share a hash would look unchanged.
            return allEntryString.GetHashCode().ToString();
        }
        #endregion

        /// <summary>
        /// copy contact from outlook to xml string
        /// </summary>
        #region getContactString
        public string getContactString()
        {
            // Builds the upload XML from CurrentContactList. Adds and edits read the live Outlook
            // item and write every non-null field. Deletes write only the entry ID and action
            // code. The method returns an empty string when no contact element was added, so
            // callers can skip an upload with nothing in it. CurrentContactList itself is left
            // unchanged here.
            string id = "";
            string flag = "";
            string Bdate = "";
            string Adate = "";
            string returnvalue = "";
            int arraysize = 0;
            int count = 0;
            StringBuilder sb = null;
            try
            {

                // The enumerator runs over the shared list directly, so the list must not change
                // while this loop runs.
                IEnumerator en = clsSetting.CurrentContactList.GetEnumerator();
                sb = new StringBuilder();
                // The XML declaration goes in first, and the final empty check at the end compares
                // against this exact prefix.
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sb.Append("<contacts>");
                // Captured once as the total for the progress bar. count is the running position
                // passed with it.
                arraysize = clsSetting.CurrentContactList.Count;
                while (en.MoveNext())
                {
                    string temparray = (string)en.Current;
                    // Each entry must hold a tab, for example "00ab...<TAB>flag". An entry without
                    // one makes tempstring[1] throw outside the inner try. That ends the whole
                    // loop through the outer catch, and the XML is closed with whatever contacts
                    // were gathered up to then.
                    string[] tempstring = temparray.Split('\t');
                    id = tempstring[0];
                    flag = tempstring[1];

                    // A failure on one entry, such as an ID that no longer resolves or a
                    // non-contact item that makes the cast yield null, is swallowed here so the
                    // loop can continue with the next entry.
                    try
                    {
                        switch (flag)
                        {
                            //is added
                            case clsUtility.OP_ADD:
                                // The as-cast yields null for an item that is not a ContactItem.
                                // The next property read then throws into the per-entry catch, and
                                // this entry is skipped.
                                _newContact = (_outlookObj.Session).GetItemFromID(id, Type.Missing) as Outlook.ContactItem;

                                // Outlook represents an unset date as 1 January 4501. That year,
                                // or a current-culture rendering equal to one of the listed
                                // strings, is treated as no date and produces no DOB element.
                                if (_newContact.Birthday.Year == 4501 ||
                                _newContact.Birthday.ToString() == "1/1/4501 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/1/4501 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "1/1/01 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/1/01 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "1/01/01 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/01/01 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "01/01/01 00:00:00")
                                {
                                    Bdate = "";
                                }
                                else
                                {
                                    // Real dates are sent in a fixed culture-independent form: 25
                                    // December 1980 becomes "12/25/1980" whatever the machine's
                                    // regional settings.
                                    Bdate = _newContact.Birthday.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                }

                                if (_newContact.Anniversary.Year == 4501 ||
                                _newContact.Anniversary.ToString() == "1/1/4501 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/1/4501 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "1/1/01 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/1/01 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "1/01/01 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/01/01 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "01/01/01 00:00:00")
                                {
                                    Adate = "";
                                }
                                else
                                {
                                    Adate = _newContact.Anniversary.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                }

                                // Elements are written only for non-null properties. A field
                                // Outlook reports as empty text still produces an empty element,
                                // but a null one is omitted entirely.
                                sb.Append("<contact>");
                                if (_newContact.FirstName != null)
                                    sb.Append("<FirstName>" + xmlEscape(_newContact.FirstName) + "</FirstName>");
                                if (_newContact.MiddleName != null)
                                    sb.Append("<MiddleName>" + xmlEscape(_newContact.MiddleName) + "</MiddleName>");
                                if (_newContact.NickName != null)
                                    sb.Append("<NickName>" + xmlEscape(_newContact.NickName) + "</NickName>");
                                if (_newContact.LastName != null)
                                    sb.Append("<LastName>" + xmlEscape(_newContact.LastName) + "</LastName>");
                                if (_newContact.Title != null)
                                    sb.Append("<Title>" + xmlEscape(_newContact.Title) + "</Title>");
                                if (_newContact.CompanyName != null)
                                    sb.Append("<CompanyName>" + xmlEscape(_newContact.CompanyName) + "</CompanyName>");
                                if (_newContact.Categories != null)
                                    sb.Append("<Category>" + xmlEscape(_newContact.Categories) + "</Category>");
                                if (_newContact.JobTitle != null)
                                    sb.Append("<JobTitle>" + xmlEscape(_newContact.JobTitle) + "</JobTitle>");
                                if (_newContact.WebPage != null)
                                    sb.Append("<WebPage>" + xmlEscape(_newContact.WebPage) + "</WebPage>");
                                if (_newContact.BusinessTelephoneNumber != null)
                                    sb.Append("<WorkTel>" + xmlEscape(_newContact.BusinessTelephoneNumber) + "</WorkTel>");
                                if (_newContact.MobileTelephoneNumber != null)
                                    sb.Append("<MobileTel>" + xmlEscape(_newContact.MobileTelephoneNumber) + "</MobileTel>");
                                if (_newContact.HomeTelephoneNumber != null)
                                    sb.Append("<HomeTel>" + xmlEscape(_newContact.HomeTelephoneNumber) + "</HomeTel>");
                                if (_newContact.PagerNumber != null)
                                    sb.Append("<Pager>" + xmlEscape(_newContact.PagerNumber) + "</Pager>");
                                if (_newContact.BusinessFaxNumber != null)
                                    sb.Append("<WorkFax>" + xmlEscape(_newContact.BusinessFaxNumber) + "</WorkFax>");
                                if (_newContact.Body != null)
                                    sb.Append("<Body>" + xmlEscape(_newContact.Body) + "</Body>");
                                if (_newContact.BusinessAddressCountry != null)
                                    sb.Append("<WorkCountry>" + xmlEscape(_newContact.BusinessAddressCountry) + "</WorkCountry>");
                                if (_newContact.BusinessAddressCity != null)
                                    sb.Append("<WorkCity>" + xmlEscape(_newContact.BusinessAddressCity) + "</WorkCity>");
                                if (_newContact.BusinessAddressPostalCode != null)
                                    sb.Append("<WorkPostalCode>" + xmlEscape(_newContact.BusinessAddressPostalCode) + "</WorkPostalCode>");
                                if (_newContact.BusinessAddressState != null)
                                    sb.Append("<WorkState>" + xmlEscape(_newContact.BusinessAddressState) + "</WorkState>");
                                if (_newContact.BusinessAddressStreet != null)
                                    sb.Append("<WorkStreet>" + xmlEscape(_newContact.BusinessAddressStreet) + "</WorkStreet>");
                                if (_newContact.HomeAddressCountry != null)
                                    sb.Append("<HomeCountry>" + xmlEscape(_newContact.HomeAddressCountry) + "</HomeCountry>");
                                if (_newContact.HomeAddressCity != null)
                                    sb.Append("<HomeCity>" + xmlEscape(_newContact.HomeAddressCity) + "</HomeCity>");
                                if (_newContact.HomeAddressPostalCode != null)
                                    sb.Append("<HomePostalCode>" + xmlEscape(_newContact.HomeAddressPostalCode) + "</HomePostalCode>");
                                if (_newContact.HomeAddressState != null)
                                    sb.Append("<HomeState>" + xmlEscape(_newContact.HomeAddressState) + "</HomeState>");
                                if (_newContact.HomeAddressStreet != null)
                                    sb.Append("<HomeStreet>" + xmlEscape(_newContact.HomeAddressStreet) + "</HomeStreet>");
                                if (_newContact.Department != null)
                                    sb.Append("<Department>" + xmlEscape(_newContact.Department) + "</Department>");
                                if (_newContact.FileAs != null)
                                    sb.Append("<FileAs>" + xmlEscape(_newContact.FileAs) + "</FileAs>");
                                if (_newContact.IMAddress != null)
                                    sb.Append("<IM>" + xmlEscape(_newContact.IMAddress) + "</IM>");
                                if (_newContact.OfficeLocation != null)
                                    sb.Append("<OfficeLocation>" + xmlEscape(_newContact.OfficeLocation) + "</OfficeLocation>");
                                if (_newContact.CarTelephoneNumber != null)
                                    sb.Append("<CarTel>" + xmlEscape(_newContact.CarTelephoneNumber) + "</CarTel>");
                                if (_newContact.HomeFaxNumber != null)
                                    sb.Append("<HomeFax>" + xmlEscape(_newContact.HomeFaxNumber) + "</HomeFax>");
                                if (_newContact.CompanyMainTelephoneNumber != null)
                                    sb.Append("<CompanyTel>" + xmlEscape(_newContact.CompanyMainTelephoneNumber) + "</CompanyTel>");
                                if (_newContact.Business2TelephoneNumber != null)
                                    sb.Append("<Work2Tel>" + xmlEscape(_newContact.Business2TelephoneNumber) + "</Work2Tel>");
                                if (_newContact.Home2TelephoneNumber != null)
                                    sb.Append("<Home2Tel>" + xmlEscape(_newContact.Home2TelephoneNumber) + "</Home2Tel>");
                                if (_newContact.RadioTelephoneNumber != null)
                                    sb.Append("<RadioTel>" + xmlEscape(_newContact.RadioTelephoneNumber) + "</RadioTel>");
                                if (_newContact.Email1Address != null)
                                    sb.Append("<Email>" + xmlEscape(_newContact.Email1Address) + "</Email>");
                                if (_newContact.Email2Address != null)
                                    sb.Append("<Email2>" + xmlEscape(_newContact.Email2Address) + "</Email2>");
                                if (_newContact.Email3Address != null)
                                    sb.Append("<Email3>" + xmlEscape(_newContact.Email3Address) + "</Email3>");
                                if (_newContact.AssistantName != null)
                                    sb.Append("<Assistant>" + xmlEscape(_newContact.AssistantName) + "</Assistant>");
                                if (_newContact.AssistantTelephoneNumber != null)
                                    sb.Append("<AssistantTel>" + xmlEscape(_newContact.AssistantTelephoneNumber) + "</AssistantTel>");
                                if (_newContact.ManagerName != null)
                                    sb.Append("<Manager>" + xmlEscape(_newContact.ManagerName) + "</Manager>");
                                if (_newContact.CustomerID != null)
                                    sb.Append("<CustomerID>" + xmlEscape(_newContact.CustomerID) + "</CustomerID>");
                                // Bdate and Adate are reassigned for every add or edit before they
                                // are read here, so a value from a previous contact cannot leak
                                // into this one.
                                if (Bdate != "")
                                    sb.Append("<DOB>" + xmlEscape(Bdate) + "</DOB>");
                                if (Adate != "")
                                    sb.Append("<Anniversary>" + xmlEscape(Adate) + "</Anniversary>");
                                if (_newContact.Spouse != null)
                                    sb.Append("<Spouse>" + xmlEscape(_newContact.Spouse) + "</Spouse>");
                                if (_newContact.Children != null)
                                    sb.Append("<Children>" + xmlEscape(_newContact.Children) + "</Children>");
                                if (_newContact.Suffix != null)
                                    sb.Append("<Suffix>" + xmlEscape(_newContact.Suffix) + "</Suffix>");
                                if (_newContact.OtherAddressCountry != null)
                                    sb.Append("<OtherCountry>" + xmlEscape(_newContact.OtherAddressCountry) + "</OtherCountry>");
                                if (_newContact.OtherAddressCity != null)
                                    sb.Append("<OtherCity>" + xmlEscape(_newContact.OtherAddressCity) + "</OtherCity>");
                                if (_newContact.OtherAddressPostalCode != null)
                                    sb.Append("<OtherPostalCode>" + xmlEscape(_newContact.OtherAddressPostalCode) + "</OtherPostalCode>");
                                if (_newContact.OtherAddressState != null)
                                    sb.Append("<OtherState>" + xmlEscape(_newContact.OtherAddressState) + "</OtherState>");
                                if (_newContact.OtherAddressStreet != null)
                                    sb.Append("<OtherStreet>" + xmlEscape(_newContact.OtherAddressStreet) + "</OtherStreet>");
                                // mrid carries the Outlook entry ID exactly as stored in the queue
                                // entry, which is lowercase when the entry was queued by the find
                                // methods below.
                                sb.Append("<mrid>" + xmlEscape(id) + "</mrid>");
                                // The action code 0 marks a new contact. The edit branch writes 1
                                // and the delete branch writes 2.
                                sb.Append("<action>0</action>");
                                sb.Append("</contact>");
                                break;

                            //is modified
                            case clsUtility.OP_EDIT:
                                // Same field mapping as the add branch. The two branches differ
                                // only in the action code, so a new field must be added to both.
                                _newContact = (_outlookObj.Session).GetItemFromID(id, Type.Missing) as Outlook.ContactItem;
                                if (_newContact.Birthday.Year == 4501 ||
                                _newContact.Birthday.ToString() == "1/1/4501 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/1/4501 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "1/1/01 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/1/01 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "1/01/01 12:00:00 AM" ||
                                _newContact.Birthday.ToString() == "1/01/01 12:00:00 PM" ||
                                _newContact.Birthday.ToString() == "01/01/01 00:00:00")
                                {
                                    Bdate = "";
                                }
                                else
                                {
                                    Bdate = _newContact.Birthday.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                }

                                if (_newContact.Anniversary.Year == 4501 ||
                                _newContact.Anniversary.ToString() == "1/1/4501 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/1/4501 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "1/1/01 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/1/01 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "1/01/01 12:00:00 AM" ||
                                _newContact.Anniversary.ToString() == "1/01/01 12:00:00 PM" ||
                                _newContact.Anniversary.ToString() == "01/01/01 00:00:00")
                                {
                                    Adate = "";
                                }
                                else
                                {
                                    Adate = _newContact.Anniversary.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                }

                                sb.Append("<contact>");
                                if (_newContact.FirstName != null)
                                    sb.Append("<FirstName>" + xmlEscape(_newContact.FirstName) + "</FirstName>");
                                if (_newContact.MiddleName != null)
                                    sb.Append("<MiddleName>" + xmlEscape(_newContact.MiddleName) + "</MiddleName>");
                                if (_newContact.NickName != null)
                                    sb.Append("<NickName>" + xmlEscape(_newContact.NickName) + "</NickName>");
                                if (_newContact.LastName != null)
                                    sb.Append("<LastName>" + xmlEscape(_newContact.LastName) + "</LastName>");
                                if (_newContact.Title != null)
                                    sb.Append("<Title>" + xmlEscape(_newContact.Title) + "</Title>");
                                if (_newContact.CompanyName != null)
                                    sb.Append("<CompanyName>" + xmlEscape(_newContact.CompanyName) + "</CompanyName>");
                                if (_newContact.Categories != null)
                                    sb.Append("<Category>" + xmlEscape(_newContact.Categories) + "</Category>");
                                if (_newContact.JobTitle != null)
                                    sb.Append("<JobTitle>" + xmlEscape(_newContact.JobTitle) + "</JobTitle>");
                                if (_newContact.WebPage != null)
                                    sb.Append("<WebPage>" + xmlEscape(_newContact.WebPage) + "</WebPage>");
                                if (_newContact.BusinessTelephoneNumber != null)
                                    sb.Append("<WorkTel>" + xmlEscape(_newContact.BusinessTelephoneNumber) + "</WorkTel>");
                                if (_newContact.MobileTelephoneNumber != null)
                                    sb.Append("<MobileTel>" + xmlEscape(_newContact.MobileTelephoneNumber) + "</MobileTel>");
                                if (_newContact.HomeTelephoneNumber != null)
                                    sb.Append("<HomeTel>" + xmlEscape(_newContact.HomeTelephoneNumber) + "</HomeTel>");
                                if (_newContact.PagerNumber != null)
                                    sb.Append("<Pager>" + xmlEscape(_newContact.PagerNumber) + "</Pager>");
                                if (_newContact.BusinessFaxNumber != null)
                                    sb.Append("<WorkFax>" + xmlEscape(_newContact.BusinessFaxNumber) + "</WorkFax>");
                                if (_newContact.Body != null)
                                    sb.Append("<Body>" + xmlEscape(_newContact.Body) + "</Body>");
                                if (_newContact.BusinessAddressCountry != null)
                                    sb.Append("<WorkCountry>" + xmlEscape(_newContact.BusinessAddressCountry) + "</WorkCountry>");
                                if (_newContact.BusinessAddressCity != null)
                                    sb.Append("<WorkCity>" + xmlEscape(_newContact.BusinessAddressCity) + "</WorkCity>");
                                if (_newContact.BusinessAddressPostalCode != null)
                                    sb.Append("<WorkPostalCode>" + xmlEscape(_newContact.BusinessAddressPostalCode) + "</WorkPostalCode>");
                                if (_newContact.BusinessAddressState != null)
                                    sb.Append("<WorkState>" + xmlEscape(_newContact.BusinessAddressState) + "</WorkState>");
                                if (_newContact.BusinessAddressStreet != null)
                                    sb.Append("<WorkStreet>" + xmlEscape(_newContact.BusinessAddressStreet) + "</WorkStreet>");
                                if (_newContact.HomeAddressCountry != null)
                                    sb.Append("<HomeCountry>" + xmlEscape(_newContact.HomeAddressCountry) + "</HomeCountry>");
                                if (_newContact.HomeAddressCity != null)
                                    sb.Append("<HomeCity>" + xmlEscape(_newContact.HomeAddressCity) + "</HomeCity>");
                                if (_newContact.HomeAddressPostalCode != null)
                                    sb.Append("<HomePostalCode>" + xmlEscape(_newContact.HomeAddressPostalCode) + "</HomePostalCode>");
                                if (_newContact.HomeAddressState != null)
                                    sb.Append("<HomeState>" + xmlEscape(_newContact.HomeAddressState) + "</HomeState>");
                                if (_newContact.HomeAddressStreet != null)
                                    sb.Append("<HomeStreet>" + xmlEscape(_newContact.HomeAddressStreet) + "</HomeStreet>");
                                if (_newContact.Department != null)
                                    sb.Append("<Department>" + xmlEscape(_newContact.Department) + "</Department>");
                                if (_newContact.FileAs != null)
                                    sb.Append("<FileAs>" + xmlEscape(_newContact.FileAs) + "</FileAs>");
                                if (_newContact.IMAddress != null)
                                    sb.Append("<IM>" + xmlEscape(_newContact.IMAddress) + "</IM>");
                                if (_newContact.OfficeLocation != null)
                                    sb.Append("<OfficeLocation>" + xmlEscape(_newContact.OfficeLocation) + "</OfficeLocation>");
                                if (_newContact.CarTelephoneNumber != null)
                                    sb.Append("<CarTel>" + xmlEscape(_newContact.CarTelephoneNumber) + "</CarTel>");
                                if (_newContact.HomeFaxNumber != null)
                                    sb.Append("<HomeFax>" + xmlEscape(_newContact.HomeFaxNumber) + "</HomeFax>");
                                if (_newContact.CompanyMainTelephoneNumber != null)
                                    sb.Append("<CompanyTel>" + xmlEscape(_newContact.CompanyMainTelephoneNumber) + "</CompanyTel>");
                                if (_newContact.Business2TelephoneNumber != null)
                                    sb.Append("<Work2Tel>" + xmlEscape(_newContact.Business2TelephoneNumber) + "</Work2Tel>");
                                if (_newContact.Home2TelephoneNumber != null)
                                    sb.Append("<Home2Tel>" + xmlEscape(_newContact.Home2TelephoneNumber) + "</Home2Tel>");
                                if (_newContact.RadioTelephoneNumber != null)
                                    sb.Append("<RadioTel>" + xmlEscape(_newContact.RadioTelephoneNumber) + "</RadioTel>");
                                if (_newContact.Email1Address != null)
                                    sb.Append("<Email>" + xmlEscape(_newContact.Email1Address) + "</Email>");
                                if (_newContact.Email2Address != null)
                                    sb.Append("<Email2>" + xmlEscape(_newContact.Email2Address) + "</Email2>");
                                if (_newContact.Email3Address != null)
                                    sb.Append("<Email3>" + xmlEscape(_newContact.Email3Address) + "</Email3>");
                                if (_newContact.AssistantName != null)
                                    sb.Append("<Assistant>" + xmlEscape(_newContact.AssistantName) + "</Assistant>");
                                if (_newContact.AssistantTelephoneNumber != null)
                                    sb.Append("<AssistantTel>" + xmlEscape(_newContact.AssistantTelephoneNumber) + "</AssistantTel>");
                                if (_newContact.ManagerName != null)
                                    sb.Append("<Manager>" + xmlEscape(_newContact.ManagerName) + "</Manager>");
                                if (_newContact.CustomerID != null)
                                    sb.Append("<CustomerID>" + xmlEscape(_newContact.CustomerID) + "</CustomerID>");
                                if (Bdate != "")
                                    sb.Append("<DOB>" + xmlEscape(Bdate) + "</DOB>");
                                if (Adate != "")
                                    sb.Append("<Anniversary>" + xmlEscape(Adate) + "</Anniversary>");
                                if (_newContact.Spouse != null)
                                    sb.Append("<Spouse>" + xmlEscape(_newContact.Spouse) + "</Spouse>");
                                if (_newContact.Children != null)
                                    sb.Append("<Children>" + xmlEscape(_newContact.Children) + "</Children>");
                                if (_newContact.Suffix != null)
                                    sb.Append("<Suffix>" + xmlEscape(_newContact.Suffix) + "</Suffix>");
                                if (_newContact.OtherAddressCountry != null)
                                    sb.Append("<OtherCountry>" + xmlEscape(_newContact.OtherAddressCountry) + "</OtherCountry>");
                                if (_newContact.OtherAddressCity != null)
                                    sb.Append("<OtherCity>" + xmlEscape(_newContact.OtherAddressCity) + "</OtherCity>");
                                if (_newContact.OtherAddressPostalCode != null)
                                    sb.Append("<OtherPostalCode>" + xmlEscape(_newContact.OtherAddressPostalCode) + "</OtherPostalCode>");
                                if (_newContact.OtherAddressState != null)
                                    sb.Append("<OtherState>" + xmlEscape(_newContact.OtherAddressState) + "</OtherState>");
                                if (_newContact.OtherAddressStreet != null)
                                    sb.Append("<OtherStreet>" + xmlEscape(_newContact.OtherAddressStreet) + "</OtherStreet>");
                                sb.Append("<mrid>" + xmlEscape(id) + "</mrid>");
                                // Action 1 tells the receiver this mrid already exists on its side
                                // and should be updated.
                                sb.Append("<action>1</action>");
                                sb.Append("</contact>");
                                break;

                            //is deleted
                            case clsUtility.OP_DELETE:
                                // Deleted contacts are no longer in Outlook, so only the ID and
                                // the action code can be sent.
                                sb.Append("<contact>");
                                sb.Append("<mrid>" + xmlEscape(id) + "</mrid>");
                                sb.Append("<action>2</action>");
                                sb.Append("</contact>");
                                break;

                        }//end switch
                    }//end try
                    catch (System.Exception exx) { }
                    // Both counters advance even when the entry failed in the inner catch, so
                    // intUpCon counts attempted entries, not successful ones.
                    clsGlobal.intUpCon++;
                    count++;
                    // The progress bar reports position count out of arraysize, for example 3 of
                    // 10 after the third entry.
                    frmMain.objProgress.increaseProgress("Uploading Contact...", arraysize, count);

                }//end while
            }//end try                                            

            catch (System.Exception ex) { }
            // The closing tag is added even after an outer failure, so any non-empty return value
            // is well-formed at the top level.
            sb.Append("</contacts>");
            // Equal to the header and root only when no contact element was written, for example
            // an empty queue or one where every entry failed before its opening tag.
            if (sb.ToString() == "<?xml version=\"1.0\" encoding=\"utf-8\"?><contacts></contacts>")
            {
                returnvalue = "";
            }
            else
            {
                returnvalue = sb.ToString();
            }
            return returnvalue;
        }
        #endregion

        /// <summary>
        /// process contact from xml string to outlook
        /// </summary>
        #region processContact
        public void processContact(string strXMLArray)
        {
            // Applies one batch of downloaded contacts to Outlook and then acknowledges it. Each
            // row is handled according to its action column, and acknowledgements build up in
            // PoomUploadAcknoledgeList. After the loop they are posted, and the list is cleared
            // only if the post succeeds. A failed post keeps them for a later retry. Settings are
            // saved in every case.
            int count = 0;
            int arraysize = 0;
            try
            {
                clsXML xmlObj = new clsXML();
                // clsXML converts the XML text into a DataSet. Each repeated contact element is
                // expected to become a row, and each child element a column.
                DataSet ds = xmlObj.ConvertXMLToDataSet(strXMLArray);
                // The table name must match the element name found in the downloaded data. If
                // there is no such table, dt is null and the next line throws into the outer
                // catch, so nothing is applied or acknowledged.
                DataTable dt = ds.Tables["CONTACT"];
                arraysize = dt.Rows.Count;
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // Column values are read with ToString, and a DBNull value becomes an
                        // empty string. A row without an action or tid column throws into the
                        // per-row catch and gets no acknowledgement.
                        switch (row["action"].ToString())
                        {
                            case clsUtility.OP_EDIT://Update
                                // A row with a non-empty mrid refers to an existing Outlook
                                // contact and is updated. Without an mrid it is treated as new,
                                // provided it carries a FirstName column.
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        updateContact(row);
                                    }
                                    else
                                    {
                                        // The FirstName column check is per table, not per row:
                                        // once any row in the batch has that element, every row
                                        // has the column, possibly with an empty value.
                                        if (row.Table.Columns.Contains("FirstName"))
                                        {
                                            clsGlobal.intDownCon++;
                                            addContact(row);
                                        }
                                        else
                                        {
                                            // A row that can be neither updated nor added is still
                                            // acknowledged, with an empty mrid, so the server does
                                            // not keep resending it.
                                            clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.Table.Columns.Contains("FirstName"))
                                    {
                                        clsGlobal.intDownCon++;
                                        addContact(row);
                                    }
                                    else
                                    {
                                        clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString());
                                    }
                                }
                                break;
                            // Rows whose action equals OP_ADD are ignored: they are neither
                            // applied nor acknowledged.
                            case clsUtility.OP_ADD://Add
                                break;
                            case clsUtility.OP_DELETE://Delete
                                // A delete with an mrid removes the Outlook item and also its
                                // LocalContactList entry, so the next scan does not report it back
                                // as a local delete.
                                if (row.Table.Columns.Contains("mrid"))
                                {
                                    if (row["mrid"].ToString() != "")
                                    {
                                        deleteContact(row["mrid"].ToString());
                                        // The contains check stops the same tid, mrid and action
                                        // triple from being acknowledged twice if the server
                                        // repeats it.
                                        if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + row["mrid"].ToString() + "\t" + row["action"].ToString()))
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + row["mrid"].ToString() + "\t" + row["action"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString()))
                                        {
                                            clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    // A delete without an mrid has nothing to delete locally, but
                                    // it is still acknowledged so the server can drop it.
                                    if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString()))
                                    {
                                        clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + "" + "\t" + row["action"].ToString());
                                    }
                                }
                                break;
                        }//end switch   
                    }//end try

                    catch (System.Exception exx)
                    {

                    }//end catch

                    // Progress advances for every row, including rows that failed.
                    count++;
                    frmMain.objProgress.increaseProgress("Downloading Contact...", arraysize, count);
                }//end foreach

                // The acknowledgement payload is built from the whole pending list. That can
                // include entries left over from an earlier batch whose post failed.
                string returnBuffer = ackXML();

                clsHTTP httpObj = new clsHTTP();
                // acknoledgePoom sends the payload to the "ackdata.php" endpoint. The returned
                // flag decides whether the pending acknowledgements may be discarded.
                bool response = httpObj.acknoledgePoom("ackdata.php", returnBuffer);
                if (response)
                {
                    // The list is cleared only after a successful post, so an unsent
                    // acknowledgement survives to the next run.
                    clsSetting.PoomUploadAcknoledgeList.Clear();
                    clsGlobal.downarraystring = "";
                }
            }

            catch (System.Exception ex)
            {
                // On a batch-level failure the stored download string is reset, but pending
                // acknowledgements are kept.
                clsGlobal.downarraystring = "";
            }//end catch

            // Persists LocalContactList and the acknowledgement list whatever happened above.
            clsSetting.Update();
        }
        #endregion

        #region ackXML
        /// <summary>
        /// Serialises every pending acknowledgement as TID, MRID and ACTION elements. For example,
        /// "T7&lt;TAB&gt;&lt;TAB&gt;X" gives TID "T7", an empty MRID and ACTION "X". Every entry
        /// added in this file has exactly two tabs, so Split always yields three parts and ack[2]
        /// exists.
        /// </summary>
        private string ackXML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version='1.0' encoding='utf-8'?>");
            sb.Append("<contacts>");
            foreach (string temp in clsSetting.PoomUploadAcknoledgeList)
            {
                // Split keeps empty parts, so an empty middle field still gives a three-element
                // array.
                string[] ack = temp.Split(new char[] { '\t' });

                sb.Append("<contact>");
                // Values are escaped because a tid or mrid comes from downloaded data and may
                // contain XML special characters.
                sb.Append("<TID>" + xmlEscape(ack[0]) + "</TID>");
                sb.Append("<MRID>" + xmlEscape(ack[1]) + "</MRID>");
                sb.Append("<ACTION>" + xmlEscape(ack[2]) + "</ACTION>");
                sb.Append("</contact>");
            }
            sb.Append("</contacts>");
            return sb.ToString();
        }
        #endregion

        #region addContact
        /// <summary>
        /// Creates a new item in the default Contacts folder and copies each column the table has
        /// into it. Columns that are absent leave the Outlook field untouched. On success, the
        /// method records a hash in LocalContactList and an acknowledgement pairing the server tid
        /// with the new entry ID. On failure, it acknowledges with an empty entry ID and returns
        /// false.
        /// </summary>
        public bool addContact(DataRow row)
        {
            bool returnvalue = true;
            // The item is created outside the try. A failure here propagates to the caller, and no
            // failure acknowledgement is written.
            _newContact = _fldContact.Items.Add(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;

            try
            {
                // FirstName also sets FileAs, so the contact is filed under its first name
                // whatever last name arrives.
                if (row.Table.Columns.Contains("FirstName"))
                {
                    _newContact.FirstName = row["FirstName"].ToString();
                    _newContact.FileAs = row["FirstName"].ToString();
                }

                if (row.Table.Columns.Contains("MiddleName"))
                {
                    _newContact.MiddleName = row["MiddleName"].ToString();
                }

                if (row.Table.Columns.Contains("LastName"))
                {
                    _newContact.LastName = row["LastName"].ToString();
                }

                if (row.Table.Columns.Contains("NickName"))
                {
                    _newContact.NickName = row["NickName"].ToString();
                }
                if (row.Table.Columns.Contains("Suffix"))
                {
                    _newContact.Suffix = row["Suffix"].ToString();
                }
                if (row.Table.Columns.Contains("CompanyName"))
                {
                    _newContact.CompanyName = row["CompanyName"].ToString();
                }

                if (row.Table.Columns.Contains("JobTitle"))
                {
                    _newContact.JobTitle = row["JobTitle"].ToString();
                }
                if (row.Table.Columns.Contains("Title"))
                {
                    _newContact.Title = row["Title"].ToString();
                }

                if (row.Table.Columns.Contains("Email"))
                {
                    _newContact.Email1Address = row["Email"].ToString();
                }
                if (row.Table.Columns.Contains("Category"))
                {
                    _newContact.Categories = row["Category"].ToString();
                }

                // Uri parsing in RelativeOrAbsolute mode accepts both full and relative forms.
                // Text that Uri still rejects leaves WebPage unset, without failing the whole
                // contact.
                if (row.Table.Columns.Contains("WebPage"))
                {
                    try
                    {
                        Uri validUrl = new Uri(row["WebPage"].ToString(), UriKind.RelativeOrAbsolute);
                        _newContact.WebPage = validUrl.ToString();
                    }
                    catch (System.Exception ex)
                    {

                    }//end catch
                }

                if (row.Table.Columns.Contains("WorkTel"))
                {
                    _newContact.BusinessTelephoneNumber = row["WorkTel"].ToString();
                }

                if (row.Table.Columns.Contains("MobileTel"))
                {
                    _newContact.MobileTelephoneNumber = row["MobileTel"].ToString();
                }

                if (row.Table.Columns.Contains("HomeTel"))
                {
                    _newContact.HomeTelephoneNumber = row["HomeTel"].ToString();
                }

                if (row.Table.Columns.Contains("Pager"))
                {
                    _newContact.PagerNumber = row["Pager"].ToString();
                }

                if (row.Table.Columns.Contains("WorkFax"))
                {
                    _newContact.BusinessFaxNumber = row["WorkFax"].ToString();
                }

                if (row.Table.Columns.Contains("Body"))
                {
                    _newContact.Body = row["Body"].ToString();
                }

                if (row.Table.Columns.Contains("WorkCountry"))
                {
                    _newContact.BusinessAddressCountry = row["WorkCountry"].ToString();
                }

                if (row.Table.Columns.Contains("WorkCity"))
                {
                    _newContact.BusinessAddressCity = row["WorkCity"].ToString();
                }

                if (row.Table.Columns.Contains("WorkPostalCode"))
                {
                    _newContact.BusinessAddressPostalCode = row["WorkPostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("WorkState"))
                {
                    _newContact.BusinessAddressState = row["WorkState"].ToString();
                }
                // The extra address line is merged into the street field: WorkStreet "12 Main St"
                // with WorkExtra "Suite 4" becomes "12 Main St, Suite 4". WorkExtra is ignored
                // when the table has no WorkStreet column.
                String WorkExtra = "";
                if (row.Table.Columns.Contains("WorkExtra"))
                {
                    WorkExtra = row["WorkExtra"].ToString();
                }
                if (row.Table.Columns.Contains("WorkStreet"))
                {
                    _newContact.BusinessAddressStreet = row["WorkStreet"].ToString() + (WorkExtra != "" ? ", " + WorkExtra : "");
                }

                if (row.Table.Columns.Contains("HomeCountry"))
                {
                    _newContact.HomeAddressCountry = row["HomeCountry"].ToString();
                }

                if (row.Table.Columns.Contains("HomeCity"))
                {
                    _newContact.HomeAddressCity = row["HomeCity"].ToString();
                }

                if (row.Table.Columns.Contains("HomePostalCode"))
                {
                    _newContact.HomeAddressPostalCode = row["HomePostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("HomeState"))
                {
                    _newContact.HomeAddressState = row["HomeState"].ToString();
                }
                String HomeExtra = "";
                if (row.Table.Columns.Contains("HomeExtra"))
                {
                    HomeExtra = row["HomeExtra"].ToString();
                }
                if (row.Table.Columns.Contains("HomeStreet"))
                {
                    _newContact.HomeAddressStreet = row["HomeStreet"].ToString() + (HomeExtra != "" ? ", " + HomeExtra : "");
                }

                if (row.Table.Columns.Contains("Department"))
                {
                    _newContact.Department = row["Department"].ToString();
                }

                if (row.Table.Columns.Contains("IM"))
                {
                    _newContact.IMAddress = row["IM"].ToString();
                }

                if (row.Table.Columns.Contains("OfficeLocation"))
                {
                    _newContact.OfficeLocation = row["OfficeLocation"].ToString();
                }

                if (row.Table.Columns.Contains("CarTel"))
                {
                    _newContact.CarTelephoneNumber = row["CarTel"].ToString();
                }

                if (row.Table.Columns.Contains("HomeFax"))
                {
                    _newContact.HomeFaxNumber = row["HomeFax"].ToString();
                }

                if (row.Table.Columns.Contains("CompanyTel"))
                {
                    _newContact.CompanyMainTelephoneNumber = row["CompanyTel"].ToString();
                }

                if (row.Table.Columns.Contains("Work2Tel"))
                {
                    _newContact.Business2TelephoneNumber = row["Work2Tel"].ToString();
                }

                if (row.Table.Columns.Contains("Home2Tel"))
                {
                    _newContact.Home2TelephoneNumber = row["Home2Tel"].ToString();
                }

                if (row.Table.Columns.Contains("RadioTel"))
                {
                    _newContact.RadioTelephoneNumber = row["RadioTel"].ToString();
                }

                if (row.Table.Columns.Contains("Email2"))
                {
                    _newContact.Email2Address = row["Email2"].ToString();
                }

                if (row.Table.Columns.Contains("Email3"))
                {
                    _newContact.Email3Address = row["Email3"].ToString();
                }

                if (row.Table.Columns.Contains("Assistant"))
                {
                    _newContact.AssistantName = row["Assistant"].ToString();
                }

                if (row.Table.Columns.Contains("AssistantTel"))
                {
                    _newContact.AssistantTelephoneNumber = row["AssistantTel"].ToString();
                }

                if (row.Table.Columns.Contains("Manager"))
                {
                    _newContact.ManagerName = row["Manager"].ToString();
                }

                if (row.Table.Columns.Contains("CustomerID"))
                {
                    _newContact.CustomerID = row["CustomerID"].ToString();
                }

                // Date errors are caught separately, so an unparseable date leaves that date unset
                // while the remaining fields are still copied and the contact is saved.
                try
                {
                    if (row.Table.Columns.Contains("DOB"))
                    {
                        if (row["DOB"].ToString() == "")
                        {
                            // An empty date is written as 1 January 4501, the value Outlook uses
                            // for no date.
                            _newContact.Birthday = new DateTime(4501, 1, 1);
                        }
                        else
                        {
                            // Non-empty dates are converted by clsUtility.convertToDateTime1. A
                            // failure there skips the rest of this inner block, including
                            // Anniversary.
                            _newContact.Birthday = clsUtility.convertToDateTime1(row["DOB"].ToString(), false, "");
                        }
                    }

                    if (row.Table.Columns.Contains("Anniversary"))
                    {
                        if (row["Anniversary"].ToString() == "")
                        {
                            _newContact.Anniversary = new DateTime(4501, 1, 1);
                        }
                        else
                        {
                            _newContact.Anniversary = clsUtility.convertToDateTime1(row["Anniversary"].ToString(), false, "");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                if (row.Table.Columns.Contains("Spouse"))
                {
                    _newContact.Spouse = row["Spouse"].ToString();
                }

                if (row.Table.Columns.Contains("Children"))
                {
                    _newContact.Children = row["Children"].ToString();
                }

                if (row.Table.Columns.Contains("OtherCountry"))
                {
                    _newContact.OtherAddressCountry = row["OtherCountry"].ToString();
                }

                if (row.Table.Columns.Contains("OtherCity"))
                {
                    _newContact.OtherAddressCity = row["OtherCity"].ToString();
                }

                if (row.Table.Columns.Contains("OtherPostalCode"))
                {
                    _newContact.OtherAddressPostalCode = row["OtherPostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("OtherState"))
                {
                    _newContact.OtherAddressState = row["OtherState"].ToString();
                }

                if (row.Table.Columns.Contains("OtherStreet"))
                {
                    _newContact.OtherAddressStreet = row["OtherStreet"].ToString();
                }

                // The item gets its EntryID only once it is saved, so Save must come before the
                // hash and the acknowledgement, which both use that ID.
                _newContact.Save();
                // getHashString fetches the saved item again and rebinds _newContact to it. The
                // hash stored next matches what findEditedRecords will compute, so this download
                // is not seen as a local edit.
                string hash = getHashString(_newContact.EntryID);
                // Entry IDs are stored lowercase in LocalContactList, and the find methods compare
                // in that case.
                clsSetting.LocalContactList.Add(_newContact.EntryID.ToLower() + "\t" + hash);

                // The acknowledgement always carries OP_ADD, even when the row arrived as an edit
                // without an mrid. It gives the server the new entry ID for its tid.
                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + _newContact.EntryID.ToLower() + "\t" + clsUtility.OP_ADD))
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + _newContact.EntryID.ToLower() + "\t" + clsUtility.OP_ADD);
                    clsSetting.Update();
                }
            }//end try
            catch (System.Exception ex)
            {
                // On failure the acknowledgement has an empty entry ID, so the server learns the
                // tid was processed but has no Outlook ID to record.
                returnvalue = false;
                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + "" + "\t" + clsUtility.OP_ADD))
                {
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + "" + "\t" + clsUtility.OP_ADD);
                    clsSetting.Update();
                }
            }//end catch

            return returnvalue;
        }
        #endregion

        #region deleteContact
        /// <summary>
        /// Deletes the Outlook item with the given entry ID and then drops its LocalContactList
        /// record. The record is dropped even when the delete fails, so a contact that could not be
        /// deleted is no longer tracked and will later be picked up as a new local addition.
        /// Returns false only when the Outlook delete threw.
        /// </summary>
        public bool deleteContact(string entryID)
        {
            bool returnvalue = true;
            string oriEntry = string.Empty;
            try
            {
                // An ID that does not resolve, or one whose item is not a contact, makes
                // GetItemFromID or Delete throw into the catch. The cast gives null, so Delete is
                // called on null.
                _newContact = (_outlookObj.Session).GetItemFromID(entryID, Type.Missing) as Outlook.ContactItem;
                _newContact.Delete();
            }//end try
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
                returnvalue = false;
            }
            finally
            {
                // The search runs in finally, so the local record is looked up whether or not the
                // Outlook delete worked.
                foreach (string temp in clsSetting.LocalContactList)
                {
                    string[] oriTemp = temp.Split(new char[] { '\t' });
                    // The match is exact and case-sensitive against the stored lowercase IDs, so
                    // an entryID sent in another case finds no record. When several records match,
                    // the last one wins.
                    if (oriTemp[0] == entryID)
                    {
                        oriEntry = temp;
                    }
                }
                // Contains guards the Remove, and Update runs only when a record was actually
                // removed.
                if (clsSetting.LocalContactList.Contains(oriEntry))
                {
                    clsSetting.LocalContactList.Remove(oriEntry);
                    clsSetting.Update();
                }
            }//end finally
            return returnvalue;
        }
        #endregion

        #region isExists
        /// <summary>
        /// Checks whether any item in the Contacts folder has the row's mrid as its entry ID,
        /// ignoring case. The scan walks every item, so cost grows with the folder size.
        /// </summary>
        private bool isExists(DataRow row)
        {
            bool returnvalue = false;
            string MRID = string.Empty;

            //Check for MRID
            MRID = row["mrid"].ToString();
            //Find For Existing Item
            try
            {
                // The foreach casts every folder item to ContactItem. Any exception during the
                // scan is swallowed, and the method then returns false.
                foreach (Outlook.ContactItem _tempContact in _fldContact.Items)
                {
                    // Both sides are lowercased, so an mrid that differs only in case still counts
                    // as a match.
                    if (MRID.ToLower() == _tempContact.EntryID.ToLower())
                    {
                        returnvalue = true;
                        return returnvalue;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }

            return returnvalue;
        }
        #endregion

        #region doBlank
        /// <summary>
        /// Empties every synced field of the contact named by mrid and saves it. The update that
        /// follows therefore acts as a full replacement: any field not present in the downloaded
        /// row ends up empty rather than keeping its old value.
        /// </summary>
        private void doBlank(DataRow row)
        {
            _newContact = (_outlookObj.Session).GetItemFromID(row["mrid"].ToString(), Type.Missing) as Outlook.ContactItem;

            _newContact.FirstName = "";
            _newContact.MiddleName = "";
            _newContact.NickName = "";
            _newContact.LastName = "";
            _newContact.Title = "";
            _newContact.CompanyName = "";
            _newContact.Email1Address = "";

            _newContact.Categories = "";
            _newContact.JobTitle = "";
            _newContact.WebPage = "";
            _newContact.BusinessTelephoneNumber = "";
            _newContact.MobileTelephoneNumber = "";
            _newContact.HomeTelephoneNumber = "";
            _newContact.PagerNumber = "";
            _newContact.BusinessFaxNumber = "";
            _newContact.Body = "";

            _newContact.BusinessAddressCountry = "";
            _newContact.BusinessAddressCity = "";
            _newContact.BusinessAddressPostalCode = "";
            _newContact.BusinessAddressState = "";
            _newContact.BusinessAddressStreet = "";

            _newContact.HomeAddressCountry = "";
            _newContact.HomeAddressCity = "";
            _newContact.HomeAddressPostalCode = "";
            _newContact.HomeAddressState = "";
            _newContact.HomeAddressStreet = "";
            _newContact.Department = "";
            _newContact.FileAs = "";
            _newContact.IMAddress = "";
            _newContact.OfficeLocation = "";
            _newContact.CarTelephoneNumber = "";
            _newContact.HomeFaxNumber = "";
            _newContact.CompanyMainTelephoneNumber = "";
            _newContact.Business2TelephoneNumber = "";
            _newContact.Home2TelephoneNumber = "";
            _newContact.RadioTelephoneNumber = "";
            _newContact.Email2Address = "";
            _newContact.Email3Address = "";
            _newContact.AssistantName = "";
            _newContact.AssistantTelephoneNumber = "";
            _newContact.ManagerName = "";
            _newContact.CustomerID = "";
            // Dates are reset to 1 January 4501, which Outlook treats as no date.
            _newContact.Birthday = new DateTime(4501, 1, 1);
            _newContact.Anniversary = new DateTime(4501, 1, 1);
            _newContact.Spouse = "";
            _newContact.Children = "";
            _newContact.Suffix = "";
            _newContact.OtherAddressCountry = "";
            _newContact.OtherAddressCity = "";
            _newContact.OtherAddressPostalCode = "";
            _newContact.OtherAddressState = "";
            _newContact.OtherAddressStreet = "";
            // The emptied state is saved at once, before the new values are applied and saved a
            // second time.
            _newContact.Save();
        }
        #endregion

        #region updateContact
        /// <summary>
        /// Replaces an existing contact with the row's contents, or adds the row as a new contact
        /// when the mrid is not in the folder. After saving, it swaps the contact's
        /// LocalContactList hash for the new one and acknowledges the row with its own tid, mrid
        /// and action. Returns false only when an exception reaches the catch.
        /// </summary>
        private bool updateContact(DataRow row)
        {
            bool returnvalue = true;
            string hash = string.Empty;
            try
            {
                // An mrid unknown to Outlook, for example because the contact was deleted locally,
                // is turned into a fresh add.
                if (!(isExists(row)))
                {
                    addContact(row);
                    // Returns true whatever addContact reported. The add records its own
                    // acknowledgement with the new entry ID.
                    return true;
                }

                // The hash of the contact as it stands now must be taken before doBlank changes
                // it. That value is the key of the existing LocalContactList record removed
                // further down.
                hash = getHashString(row["mrid"].ToString());
                doBlank(row);
                // The item is fetched again after doBlank's save, so the new values are written to
                // a fresh reference to the same entry ID.
                _newContact = (_outlookObj.Session).GetItemFromID(row["mrid"].ToString(), Type.Missing) as Outlook.ContactItem;

                // Only columns present in the table are written. Because doBlank has already
                // emptied everything, missing columns leave empty fields.
                if (row.Table.Columns.Contains("FirstName"))
                {
                    _newContact.FirstName = row["FirstName"].ToString();
                    _newContact.FileAs = row["FirstName"].ToString();
                }

                if (row.Table.Columns.Contains("MiddleName"))
                {
                    _newContact.MiddleName = row["MiddleName"].ToString();
                }

                if (row.Table.Columns.Contains("LastName"))
                {
                    _newContact.LastName = row["LastName"].ToString();
                }

                if (row.Table.Columns.Contains("NickName"))
                {
                    _newContact.NickName = row["NickName"].ToString();
                }

                if (row.Table.Columns.Contains("Suffix"))
                {
                    _newContact.Suffix = row["Suffix"].ToString();
                }

                if (row.Table.Columns.Contains("CompanyName"))
                {
                    _newContact.CompanyName = row["CompanyName"].ToString();
                }

                if (row.Table.Columns.Contains("JobTitle"))
                {
                    _newContact.JobTitle = row["JobTitle"].ToString();
                }

                if (row.Table.Columns.Contains("Title"))
                {
                    _newContact.Title = row["Title"].ToString();
                }

                if (row.Table.Columns.Contains("Email"))
                {
                    _newContact.Email1Address = row["Email"].ToString();
                }

                if (row.Table.Columns.Contains("Category"))
                {
                    _newContact.Categories = row["Category"].ToString();
                }

                if (row.Table.Columns.Contains("WebPage"))
                {
                    try
                    {
                        // As in addContact, a WebPage value that Uri rejects leaves the field
                        // empty, since doBlank has already cleared it.
                        Uri validUrl = new Uri(row["WebPage"].ToString(), UriKind.RelativeOrAbsolute);
                        _newContact.WebPage = validUrl.ToString();
                    }
                    catch (System.Exception ex)
                    {
                    }
                }

                if (row.Table.Columns.Contains("WorkTel"))
                {
                    _newContact.BusinessTelephoneNumber = row["WorkTel"].ToString();
                }

                if (row.Table.Columns.Contains("MobileTel"))
                {
                    _newContact.MobileTelephoneNumber = row["MobileTel"].ToString();
                }

                if (row.Table.Columns.Contains("HomeTel"))
                {
                    _newContact.HomeTelephoneNumber = row["HomeTel"].ToString();
                }

                if (row.Table.Columns.Contains("Pager"))
                {
                    _newContact.PagerNumber = row["Pager"].ToString();
                }

                if (row.Table.Columns.Contains("WorkFax"))
                {
                    _newContact.BusinessFaxNumber = row["WorkFax"].ToString();
                }

                if (row.Table.Columns.Contains("Body"))
                {
                    _newContact.Body = row["Body"].ToString();
                }

                if (row.Table.Columns.Contains("WorkCountry"))
                {
                    _newContact.BusinessAddressCountry = row["WorkCountry"].ToString();
                }

                if (row.Table.Columns.Contains("WorkCity"))
                {
                    _newContact.BusinessAddressCity = row["WorkCity"].ToString();
                }

                if (row.Table.Columns.Contains("WorkPostalCode"))
                {
                    _newContact.BusinessAddressPostalCode = row["WorkPostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("WorkState"))
                {
                    _newContact.BusinessAddressState = row["WorkState"].ToString();
                }
                String WorkExtra = "";
                if (row.Table.Columns.Contains("WorkExtra"))
                {
                    WorkExtra = row["WorkExtra"].ToString();
                }

                // WorkExtra is joined to the street with ", " only when it is non-empty, and only
                // if the WorkStreet column exists.
                if (row.Table.Columns.Contains("WorkStreet"))
                {
                    _newContact.BusinessAddressStreet = row["WorkStreet"].ToString() + (WorkExtra != "" ? ", " + WorkExtra : "");
                }

                if (row.Table.Columns.Contains("HomeCountry"))
                {
                    _newContact.HomeAddressCountry = row["HomeCountry"].ToString();
                }

                if (row.Table.Columns.Contains("HomeCity"))
                {
                    _newContact.HomeAddressCity = row["HomeCity"].ToString();
                }

                if (row.Table.Columns.Contains("HomePostalCode"))
                {
                    _newContact.HomeAddressPostalCode = row["HomePostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("HomeState"))
                {
                    _newContact.HomeAddressState = row["HomeState"].ToString();
                }
                String HomeExtra = "";
                if (row.Table.Columns.Contains("HomeExtra"))
                {
                    HomeExtra = row["HomeExtra"].ToString();
                }
                if (row.Table.Columns.Contains("HomeStreet"))
                {
                    _newContact.HomeAddressStreet = row["HomeStreet"].ToString() + (HomeExtra != "" ? ", " + HomeExtra : "");
                }
                if (row.Table.Columns.Contains("Department"))
                {
                    _newContact.Department = row["Department"].ToString();
                }
                if (row.Table.Columns.Contains("IM"))
                {
                    _newContact.IMAddress = row["IM"].ToString();
                }

                if (row.Table.Columns.Contains("OfficeLocation"))
                {
                    _newContact.OfficeLocation = row["OfficeLocation"].ToString();
                }

                if (row.Table.Columns.Contains("CarTel"))
                {
                    _newContact.CarTelephoneNumber = row["CarTel"].ToString();
                }

                if (row.Table.Columns.Contains("HomeFax"))
                {
                    _newContact.HomeFaxNumber = row["HomeFax"].ToString();
                }

                if (row.Table.Columns.Contains("CompanyTel"))
                {
                    _newContact.CompanyMainTelephoneNumber = row["CompanyTel"].ToString();
                }

                if (row.Table.Columns.Contains("Work2Tel"))
                {
                    _newContact.Business2TelephoneNumber = row["Work2Tel"].ToString();
                }

                if (row.Table.Columns.Contains("Home2Tel"))
                {
                    _newContact.Home2TelephoneNumber = row["Home2Tel"].ToString();
                }

                if (row.Table.Columns.Contains("RadioTel"))
                {
                    _newContact.RadioTelephoneNumber = row["RadioTel"].ToString();
                }

                if (row.Table.Columns.Contains("Email2"))
                {
                    _newContact.Email2Address = row["Email2"].ToString();
                }

                if (row.Table.Columns.Contains("Email3"))
                {
                    _newContact.Email3Address = row["Email3"].ToString();
                }

                if (row.Table.Columns.Contains("Assistant"))
                {
                    _newContact.AssistantName = row["Assistant"].ToString();
                }

                if (row.Table.Columns.Contains("AssistantTel"))
                {
                    _newContact.AssistantTelephoneNumber = row["AssistantTel"].ToString();
                }

                if (row.Table.Columns.Contains("Manager"))
                {
                    _newContact.ManagerName = row["Manager"].ToString();
                }

                if (row.Table.Columns.Contains("CustomerID"))
                {
                    _newContact.CustomerID = row["CustomerID"].ToString();
                }

                try
                {
                    if (row.Table.Columns.Contains("DOB"))
                    {
                        if (row["DOB"].ToString() == "")
                        {
                            // An empty DOB stores Outlook's no-date value instead of leaving the
                            // blanked value in place.
                            _newContact.Birthday = new DateTime(4501, 1, 1);
                        }
                        else
                        {
                            _newContact.Birthday = clsUtility.convertToDateTime1(row["DOB"].ToString(), false, "");
                        }
                    }

                    if (row.Table.Columns.Contains("Anniversary"))
                    {
                        if (row["Anniversary"].ToString() == "")
                        {
                            _newContact.Anniversary = new DateTime(4501, 1, 1);
                        }
                        else
                        {
                            _newContact.Anniversary = clsUtility.convertToDateTime1(row["Anniversary"].ToString(), false, "");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                if (row.Table.Columns.Contains("Spouse"))
                {
                    _newContact.Spouse = row["Spouse"].ToString();
                }

                if (row.Table.Columns.Contains("Children"))
                {
                    _newContact.Children = row["Children"].ToString();
                }

                if (row.Table.Columns.Contains("OtherCountry"))
                {
                    _newContact.OtherAddressCountry = row["OtherCountry"].ToString();
                }

                if (row.Table.Columns.Contains("OtherCity"))
                {
                    _newContact.OtherAddressCity = row["OtherCity"].ToString();
                }

                if (row.Table.Columns.Contains("OtherPostalCode"))
                {
                    _newContact.OtherAddressPostalCode = row["OtherPostalCode"].ToString();
                }

                if (row.Table.Columns.Contains("OtherState"))
                {
                    _newContact.OtherAddressState = row["OtherState"].ToString();
                }

                if (row.Table.Columns.Contains("OtherStreet"))
                {
                    _newContact.OtherAddressStreet = row["OtherStreet"].ToString();
                }

                // After this save the contact holds only the downloaded values. Its entry ID is
                // unchanged, so the existing LocalContactList key still applies.
                _newContact.Save();
                // The old record is removed by exact text. If the stored entry used a different
                // hash, for example because the contact had changed since the last scan, that
                // record stays and the new one is added beside it.
                if (clsSetting.LocalContactList.Contains(_newContact.EntryID.ToLower() + "\t" + hash))
                {
                    clsSetting.LocalContactList.Remove(_newContact.EntryID.ToLower() + "\t" + hash);
                }
                // Recomputing the hash after Save keeps the stored fingerprint equal to what the
                // next findEditedRecords will compute, so this downloaded change is not uploaded
                // back as a local edit.
                hash = getHashString(_newContact.EntryID);
                clsSetting.LocalContactList.Add(_newContact.EntryID.ToLower() + "\t" + hash);

                // Duplicate triples are skipped, so a row the server repeats is acknowledged only
                // once.
                if (!clsSetting.PoomUploadAcknoledgeList.Contains(row["tid"].ToString() + "\t" + row["mrid"].ToString() + "\t" + row["action"].ToString()))
                    clsSetting.PoomUploadAcknoledgeList.Add(row["tid"].ToString() + "\t" + row["mrid"].ToString() + "\t" + row["action"].ToString());
                // Settings are saved after every successful update, so a crash part way through a
                // batch keeps the work already done.
                clsSetting.Update();
            }//end try
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
                returnvalue = false;
            }//end catch
            return returnvalue;
        }
        #endregion

        #region getContactCount
        /// <summary>
        /// Counts all items in the default Contacts folder, including items that are not
        /// ContactItem and that the sync methods skip.
        /// </summary>
        public int getContactCount()
        {
            return _fldContact.Items.Count;
        }
        #endregion

        #region findContactAddEditDelete

        /// <summary>
        /// Runs the three detection passes that fill CurrentContactList for getContactString. The
        /// order matters: findAddedRecord first stores hashes for new contacts, so
        /// findEditedRecords finds them unchanged and does not queue them as edits too.
        /// findDeletedRecord runs last and sees the list after both.
        /// </summary>
        public void findContactAddEditDelete()
        {
            //update UI
            frmMain.objProgress.increaseProgress("Preparing Contact...", 0, 0);
            // A progress total of 0 of 0 shows the preparing message before the passes start.
            findAddedRecord();
            findEditedRecords();
            findDeletedRecord();
        }

        #region findAddedRecord
        /// <summary>
        /// Queues an OP_ADD for each Outlook contact whose lowercase entry ID has no
        /// LocalContactList record, and records its current hash so later passes treat it as known.
        /// </summary>
        private void findAddedRecord()
        {

            System.Collections.ArrayList localList = new System.Collections.ArrayList();
            System.Collections.ArrayList outlookList = new System.Collections.ArrayList();
            try
            {
                // OfType keeps only ContactItem objects, so distribution lists and other item
                // types in the folder are never queued.
                foreach (Outlook.ContactItem contact in _fldContact.Items.OfType<Outlook.ContactItem>())
                {
                    outlookList.Add(contact.EntryID.ToLower());
                }

                // The set of known IDs is built from the first tab-separated part of each local
                // record, lowercased.
                IEnumerator en = clsSetting.LocalContactList.GetEnumerator();
                while (en.MoveNext())
                {
                    string tempLA = ((string)en.Current).ToLower();
                    string[] temparray = tempLA.Split(new char[] { '\t' });

                    localList.Add(temparray[0].ToLower());
                }//end while

                IEnumerator en1 = outlookList.GetEnumerator();
                while (en1.MoveNext())
                {
                    string newEntryID = (string)en1.Current;
                    // The hash is computed for every Outlook contact, including ones already
                    // known, before the membership test.
                    string newHash = getHashString(newEntryID);
                    // Contains on the ArrayList is a linear search, so this pass grows with the
                    // product of the Outlook and local counts.
                    if (!localList.Contains(newEntryID))
                    {
                        // This guard stops a second identical record from being added if the same
                        // ID and hash are already present.
                        if (!clsSetting.LocalContactList.Contains(newEntryID + "\t" + newHash))
                        {
                            clsSetting.LocalContactList.Add(newEntryID + "\t" + newHash);
                            // The queue entry has the "id<TAB>operation" form that
                            // getContactString splits.
                            clsSetting.CurrentContactList.Add(newEntryID + "\t" + clsUtility.OP_ADD);
                            // Settings are saved after each new contact, not once at the end.
                            clsSetting.Update();
                        }
                    }
                }//end while
            }//end try
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }//end catch
        }
        #endregion

        #region findEditedRecords
        /// <summary>
        /// Queues an OP_EDIT for each known contact whose current hash differs from its stored one,
        /// and swaps in the new hash. For example, "00ab&lt;TAB&gt;123" with current hash "456" is
        /// replaced by "00ab&lt;TAB&gt;456", and "00ab&lt;TAB&gt;" plus OP_EDIT is queued once.
        /// </summary>
        private void findEditedRecords()
        {
            System.Collections.ArrayList tempAL = new System.Collections.ArrayList();
            System.Collections.ArrayList newArray = new System.Collections.ArrayList();
            System.Collections.ArrayList outlookList = new System.Collections.ArrayList();

            try
            {
                // Only ContactItem objects are listed, so a known ID whose item is now some other
                // type is treated here as absent.
                foreach (Outlook.ContactItem contact in _fldContact.Items.OfType<Outlook.ContactItem>())
                {
                    outlookList.Add(contact.EntryID.ToLower());
                }

                IEnumerator en = clsSetting.LocalContactList.GetEnumerator();
                while (en.MoveNext())
                {
                    // The record is lowercased before splitting. The Remove further down matches
                    // only because records written by this class are already lowercase.
                    string tempLA = ((string)en.Current).ToLower();
                    string[] temparray = tempLA.Split(new char[] { '\t' });
                    // A local record with no matching Outlook contact is skipped here and left for
                    // findDeletedRecord.
                    if (outlookList.IndexOf(temparray[0]) != -1)
                    {
                        int index = outlookList.IndexOf(temparray[0]);
                        string currEntryID = outlookList[index].ToString();
                        string newHash = getHashString(currEntryID);
                        // Any difference in the hash text counts as an edit, including one caused
                        // only by a different culture rendering of a date.
                        if (temparray[1] != newHash)
                        {
                            // Removals and additions are collected and applied after the loop,
                            // because changing LocalContactList while its enumerator is active
                            // would invalidate it.
                            tempAL.Add(tempLA); //delete from local list
                            newArray.Add(currEntryID + "\t" + newHash); //add into local list
                            if (!clsSetting.CurrentContactList.Contains(currEntryID + "\t" + clsUtility.OP_EDIT)) //add into currentlist
                            {
                                clsSetting.CurrentContactList.Add(currEntryID + "\t" + clsUtility.OP_EDIT);
                            }
                        }
                    }//end if                            
                }//end while

                // The old records are removed first, then the new ones are appended, so each
                // changed contact ends up at the end of the list.
                IEnumerator en1 = tempAL.GetEnumerator();
                while (en1.MoveNext())
                {
                    string tempS = (string)en1.Current;
                    clsSetting.LocalContactList.Remove(tempS);
                }//end while

                // The new records carry the fresh hashes, so the same change is not detected again
                // on the next scan.
                IEnumerator en2 = newArray.GetEnumerator();
                while (en2.MoveNext())
                {
                    string tempS = (string)en2.Current;
                    clsSetting.LocalContactList.Add(tempS);
                }//end while                

                // A single save covers all the changes made in this pass.
                clsSetting.Update();

            }//end try
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }//end catch
        }
        #endregion

        #region findDeletedRecord
        /// <summary>
        /// Queues an OP_DELETE for each local record whose ID is no longer among the folder's
        /// contacts, then removes those records. Records that already have a queued delete are left
        /// in LocalContactList, and they are checked again on the next scan.
        /// </summary>
        private void findDeletedRecord()
        {
            System.Collections.ArrayList localList = new System.Collections.ArrayList();
            System.Collections.ArrayList idDeleted = new System.Collections.ArrayList();
            System.Collections.ArrayList outlookList = new System.Collections.ArrayList();
            try
            {
                // Only ContactItem objects are listed, so an item whose type changed is reported
                // as deleted.
                foreach (Outlook.ContactItem contact in _fldContact.Items.OfType<Outlook.ContactItem>())
                {
                    outlookList.Add(contact.EntryID.ToLower());
                }

                IEnumerator en = clsSetting.LocalContactList.GetEnumerator();
                while (en.MoveNext())
                {
                    string tempLA = ((string)en.Current).ToLower();
                    string[] temparray = tempLA.Split(new char[] { '\t' });
                    localList.Add(temparray[0].ToLower());
                }//end while                

                // localList holds one ID per LocalContactList record in the same order, so index i
                // here is the same index in LocalContactList.
                for (int i = 0; i < localList.Count; i++)
                {
                    if (!outlookList.Contains(localList[i]))
                    {
                        // A delete that is already queued is not queued again, and its index is
                        // not recorded, so that record is not removed below.
                        if (!clsSetting.CurrentContactList.Contains(localList[i].ToString() + "\t" + clsUtility.OP_DELETE))
                        {
                            clsSetting.CurrentContactList.Add(localList[i].ToString() + "\t" + clsUtility.OP_DELETE);
                            // The index is stored boxed in the ArrayList and converted back when
                            // the record is removed.
                            idDeleted.Add(i);
                        }
                    }
                }
                // Removing from the highest index down keeps the earlier indices valid. With
                // recorded indices 1 and 4, index 4 goes first, and 1 still points at the same
                // record.
                for (int i = idDeleted.Count - 1; i >= 0; i--)
                {
                    clsSetting.LocalContactList.RemoveAt(Convert.ToInt16(idDeleted[i]));
                }
                // The removals and queued deletes are saved together once the pass ends.
                clsSetting.Update();
            }//end try
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }//end catch
        }
        #endregion
        #endregion
    }
}
