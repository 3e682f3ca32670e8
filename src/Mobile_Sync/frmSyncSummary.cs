/*
 * Shows a per-item sync summary for one chosen sync time, reading the counts back from a summary
 * XML log that clsXML creates and appends to. On load the form takes clsGlobal.selectedDatetime
 * and asks clsXML.XMLLogReader for every logged entry as an "item,datetime,n,n,n" string. It keeps
 * the entries that match that time, fills one grid row each for contacts, calendar, tasks and
 * notes, and then clears the shared selected time. clsXML builds the log path from
 * clsGlobal.getSummaryFile() plus a fixed relative path and creates the file with an empty Root if
 * it is absent. It appends one DateTime group of four child elements per sync, lists logged dates
 * with the most recently appended first, and turns a contact XML string into a DataSet.
 */
#region using

using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace Mobile_Sync
{
    /// <summary>
    /// Read-only dialog; all data is loaded once in the Load handler, so the grid reflects the log
    /// and the shared selection as they were when the form opened.
    /// </summary>
    public class frmSyncSummary : System.Windows.Forms.Form
    {
        #region Private Fields

        private DataTable dt;
        private System.Windows.Forms.DataGridView dataGridView1;
        
        /// <summary>
        /// Copy of the shared selected time, compared as exact text against the second field of
        /// each log record.
        /// </summary>
        private string strSelectedDateTime = "";

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Contructor

        public frmSyncSummary()
        {
            InitializeComponent();
        }

        #endregion

        #region Private method

        /// <summary>
        /// Matching record fields map as field 2 to Upload, field 3 to Download and field 4 to
        /// Before Sync, and After Sync is field 4 plus field 3; e.g. "Contact,t,3,5,20" shows 3, 5,
        /// 20 and 25.
        /// </summary>
        private void frmSyncSummary_Load(object sender, System.EventArgs e)
        {
            string strContact = "Contact";
            string strCalendar = "Calendar";
            string strTask = "Task";
            string strNotes = "Notes";

            // Defaults of "0" give an item with no matching record a row of zeros instead of an
            // empty row.
            string strBContCount = "0";
            string strBCalCount = "0";
            string strBTaskCount = "0";
            string strBNotesCount = "0";
            
            string strAContCount = "0";
            string strACalCount = "0";
            string strATaskCount = "0";
            string strANotesCount = "0";
            string strUpContCount = "0";
            string strUpCalCount = "0";
            string strUpTaskCount = "0";
            // After-sync totals are computed as numbers, unlike the other cells, which are copied
            // as text.
            int intAfContCount = 0;
            int intAfCalCount = 0;
            int intAfTaskCount = 0;
            int intAfNotesCount = 0;
            int rd = 0;
            ArrayList arrLogInfo = new ArrayList();
            label2.Text = clsSetting.username + ":";
            strSelectedDateTime = clsGlobal.selectedDatetime;
            clsXML obj = new clsXML();
            arrLogInfo = obj.XMLLogReader();
            foreach (string strLinfo in arrLogInfo)
            {
                // Records from XMLLogReader are comma-joined, so the date text must contain no
                // comma or the field indexes shift.
                string[] strArray = strLinfo.Split(',');
                // If several records share the selected time for the same item, the last one read
                // wins.
                if (strArray[1] == strSelectedDateTime)
                {
                    switch (strArray[0])
                    {
                        case "Contact":
                            strBContCount = strArray[2];
                            strUpContCount = strArray[3];
                            strAContCount = strArray[4];
                            // Convert.ToInt32 throws FormatException on non-numeric text, which is
                            // not caught here and would abort loading the form.
                            intAfContCount = Convert.ToInt32(strAContCount) + Convert.ToInt32(strUpContCount);
                            break;
                        case "Calendar":
                            strBCalCount = strArray[2];
                            strUpCalCount = strArray[3];
                            strACalCount = strArray[4];
                            intAfCalCount = Convert.ToInt32(strACalCount) + Convert.ToInt32(strUpCalCount);
                            break;
                        case "Task":
                            strBTaskCount = strArray[2];
                            strUpTaskCount = strArray[3];
                            strATaskCount = strArray[4];
                            intAfTaskCount = Convert.ToInt32(strATaskCount) + Convert.ToInt32(strUpTaskCount);
                            break;
                        case "Notes":
                            strBNotesCount = strArray[2];
                            strANotesCount = strArray[4];
                            // Notes have no download count, so After Sync is just the stored
                            // count.
                            intAfNotesCount = Convert.ToInt32(strANotesCount);
                            break;
                    }
                }
            }
            // for the contact summary value
            rd = dataGridView1.Rows.Add();
            dataGridView1.Rows[rd].Cells[0].Value = strContact;
            dataGridView1.Rows[rd].Cells[1].Value = strBContCount;
            dataGridView1.Rows[rd].Cells[2].Value = strUpContCount;
            dataGridView1.Rows[rd].Cells[3].Value = strAContCount;
            dataGridView1.Rows[rd].Cells[4].Value = intAfContCount.ToString();
            // for the Celendar summary value
            rd = dataGridView1.Rows.Add();
            dataGridView1.Rows[rd].Cells[0].Value = strCalendar;
            dataGridView1.Rows[rd].Cells[1].Value = strBCalCount;
            dataGridView1.Rows[rd].Cells[2].Value = strUpCalCount;
            dataGridView1.Rows[rd].Cells[3].Value = strACalCount;
            dataGridView1.Rows[rd].Cells[4].Value = intAfCalCount.ToString();
            // for the Task summary value
            rd = dataGridView1.Rows.Add();
            dataGridView1.Rows[rd].Cells[0].Value = strTask;
            dataGridView1.Rows[rd].Cells[1].Value = strBTaskCount;
            dataGridView1.Rows[rd].Cells[2].Value = strUpTaskCount;
            dataGridView1.Rows[rd].Cells[3].Value = strATaskCount;
            dataGridView1.Rows[rd].Cells[4].Value = intAfTaskCount;
            // for the Notes summary value
            rd = dataGridView1.Rows.Add();
            dataGridView1.Rows[rd].Cells[0].Value = strNotes;
            dataGridView1.Rows[rd].Cells[1].Value = strBNotesCount;
            // Download for notes is always shown as "0", matching the constant 0 that appendXml
            // writes for notes.
            dataGridView1.Rows[rd].Cells[2].Value = "0";
            dataGridView1.Rows[rd].Cells[3].Value = strANotesCount;
            dataGridView1.Rows[rd].Cells[4].Value = intAfNotesCount.ToString();
            // Clears the shared selection after it has been used, so a later opening depends on a
            // new selection being set.
            clsGlobal.selectedDatetime = "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the five columns added here, in this order, are what Cells[0] to
        /// Cells[4] in the Load handler refer to.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSyncSummary));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column5});
            this.dataGridView1.Location = new System.Drawing.Point(15, 34);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(473, 212);
            this.dataGridView1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "Sync details for";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(87, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 12);
            this.label2.TabIndex = 2;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Items";
            this.Column1.Name = "Column1";
            this.Column1.Width = 80;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Upload";
            this.Column2.Name = "Column2";
            this.Column2.Width = 80;
            // 
            // Column3
            // 
            this.Column3.HeaderText = "Download";
            this.Column3.Name = "Column3";
            this.Column3.Width = 80;
            // 
            // Column4
            // 
            this.Column4.HeaderText = "Before Sync";
            this.Column4.Name = "Column4";
            this.Column4.Width = 90;
            // 
            // Column5
            // 
            this.Column5.HeaderText = "After Sync";
            this.Column5.Name = "Column5";
            // 
            // frmSyncSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(503, 267);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dataGridView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSyncSummary";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sync Summary";
            this.Load += new System.EventHandler(this.frmSyncSummary_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
    /// <summary>
    /// Owns the summary log file: creates it, appends one group per sync, reads entries and dates
    /// back, and parses contact XML into a DataSet.
    /// </summary>
    class clsXML
    {
        /// <summary>
        /// Set in createLogXML only when the file is first created, and replaced by a fresh
        /// document on every appendXml call.
        /// </summary>
        private System.Xml.XmlDocument xmlDoc;
        /// <summary>
        /// Name of the most recent element seen; XMLLogReader uses it to decide which item a text
        /// node belongs to.
        /// </summary>
        private string strChild = null;
        /// <summary>
        /// Relative part of the log path, appended to clsGlobal.getSummaryFile() by every method
        /// here.
        /// </summary>
        private string strXmlPath = "/PC Sync/summary.xml";
        /// <summary>
        /// Creating the file in the constructor means the readers find at least an empty Root even
        /// before the first sync.
        /// </summary>
        public clsXML()
        {
            createLogXML();
        }

        /// <summary>
        /// Does nothing if the file already exists; any exception, such as a missing folder, is
        /// swallowed and leaves no file.
        /// </summary>
        public void createLogXML()
        {
            try
            {   
                string strpath = clsGlobal.getSummaryFile() + strXmlPath;
                if (!File.Exists(strpath))
                {
                    using (XmlTextWriter writer = new XmlTextWriter(strpath, System.Text.Encoding.UTF8))
                    {
                        //Use automatic indentation for readability.
                        writer.Formatting = System.Xml.Formatting.Indented;
                        // Writes the XML declaration as a processing instruction before the root.
                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                        // Write the root element
                        writer.WriteStartElement("Root");
                        // Closing the writer ends the open Root element, so the file holds an
                        // empty root that appendXml can add to.
                        writer.Close();
                        xmlDoc = new XmlDocument();
                        xmlDoc.Load(strpath);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Walks the file node by node: an element records its name, and the next text node under
        /// Contact, Calendar, Task or Notes is rejoined with that name in front.
        /// </summary>
        public ArrayList XMLLogReader()
        {
            string[] LogInfo;
            string strpath = clsGlobal.getSummaryFile() + strXmlPath;
            XmlTextReader reader = new XmlTextReader(strpath);
            ArrayList arrayLog = new ArrayList();
            try
            {
                while (reader.Read())
                {

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            strChild = reader.Name;
                            break;

                        case XmlNodeType.Text:
                            switch (strChild)
                            {
                                case "Contact":
                                    // The first four entries of clsUtility.getArray's result are
                                    // used; fewer entries throw, and the catch below stops
                                    // reading, keeping the records gathered so far.
                                    LogInfo = clsUtility.getArray(reader.Value);
                                    arrayLog.Add("Contact," + LogInfo[0] + "," + LogInfo[1] + "," + LogInfo[2] + "," + LogInfo[3]);
                                    break;
                                case "Calendar":
                                    LogInfo = clsUtility.getArray(reader.Value);
                                    arrayLog.Add("Calendar," + LogInfo[0] + "," + LogInfo[1] + "," + LogInfo[2] + "," + LogInfo[3]);
                                    break;
                                case "Task":
                                    LogInfo = clsUtility.getArray(reader.Value);
                                    arrayLog.Add("Task," + LogInfo[0] + "," + LogInfo[1] + "," + LogInfo[2] + "," + LogInfo[3]);
                                    break;
                                case "Notes":
                                    LogInfo = clsUtility.getArray(reader.Value);
                                    arrayLog.Add("Notes," + LogInfo[0] + "," + LogInfo[1] + "," + LogInfo[2] + "," + LogInfo[3]);
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }
            // Closed after the catch, so the reader is released whether or not reading failed.
            reader.Close();
            return arrayLog;

        }
        /// <summary>
        /// Only Contact entries are used, one per sync group, and a date is added only when it
        /// differs from the one just before it. E.g. dates A, A, B give [A, B], reversed to [B, A].
        /// </summary>
        public ArrayList XMLDateReader()
        {
            // Local variable that hides the field, so this method leaves the shared element name
            // untouched.
            string strChild = null;
            string[] strArray;
            string strPre2 = string.Empty;
            string strpath = clsGlobal.getSummaryFile() + strXmlPath;
            XmlTextReader reader = new XmlTextReader(strpath);
            ArrayList arrayDate = new ArrayList();
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            strChild = reader.Name;
                            break;
                        case XmlNodeType.Text:
                            switch (strChild)
                            {
                                case "Contact":
                                    strArray = clsUtility.getArray(reader.Value);
                                    if (strArray[0] != strPre2)
                                    {
                                        arrayDate.Add(strArray[0]);
                                        strPre2 = strArray[0];
                                    }
                                    break;
                            }
                            break;

                    }
                }
                reader.Close();
                // Reversal happens only on success; after an exception the partial list is
                // returned in file order.
                arrayDate.Reverse();
            }
            catch (Exception ex) { reader.Close(); Debug.WriteLine(ex.Message); }
            return arrayDate;
        }
        /// <summary>
        /// Loads the whole file, adds a DateTime group and saves it back. Each text is
        /// "dt,upload,download,count", taking the upload and download numbers from the clsGlobal
        /// counters and the count from the arguments.
        /// </summary>
        public void appendXml(string dt, int conCount, int calCount, int tasCount, int notCount)
        {
            xmlDoc = new XmlDocument();
            string strpath = clsGlobal.getSummaryFile() + strXmlPath;
            try
            {
                // If the file is missing or unreadable, the exception is logged and nothing is
                // written.
                xmlDoc.Load(strpath);
                System.Xml.XmlNode DocElement;
                System.Xml.XmlElement dtElement, contactElement, calendarElement, taskElement, notesElement;
                System.Xml.XmlText txtConInfo, txtCalInfo, txtTasInfo, txtNotInfo;

                DocElement = xmlDoc.DocumentElement;
                dtElement = xmlDoc.CreateElement("DateTime");
                contactElement = xmlDoc.CreateElement("Contact");
                calendarElement = xmlDoc.CreateElement("Calendar");
                taskElement = xmlDoc.CreateElement("Task");
                notesElement = xmlDoc.CreateElement("Notes");

                // The text passed to CreateTextNode is replaced at once by the Value set on the
                // next line.
                txtConInfo = xmlDoc.CreateTextNode("Contact");
                txtConInfo.Value = dt + "," + clsGlobal.intUpCon + "," + clsGlobal.intDownCon + "," + conCount;
                txtCalInfo = xmlDoc.CreateTextNode("Calendar");
                txtCalInfo.Value = dt + "," + clsGlobal.intUpCal + "," + clsGlobal.intDownCal + "," + calCount;
                txtTasInfo = xmlDoc.CreateTextNode("Task");
                txtTasInfo.Value = dt + "," + clsGlobal.intUpTas + "," + clsGlobal.intDownTas + "," + tasCount;
                txtNotInfo = xmlDoc.CreateTextNode("Notes");
                // Notes carry a fixed download of 0, which the summary form relies on.
                txtNotInfo.Value = dt + "," + clsGlobal.intUpNotes + ",0," + notCount;

                // Each group gets exactly one Contact child, which is what XMLDateReader counts as
                // one sync date.
                DocElement.AppendChild(dtElement);
                dtElement.AppendChild(contactElement);
                contactElement.AppendChild(txtConInfo);
                dtElement.AppendChild(calendarElement);
                calendarElement.AppendChild(txtCalInfo);
                dtElement.AppendChild(taskElement);
                taskElement.AppendChild(txtTasInfo);
                dtElement.AppendChild(notesElement);
                notesElement.AppendChild(txtNotInfo);
                xmlDoc.Save(strpath);
            }
            catch (Exception ex) { Debug.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Returns null on any parse failure, so callers must check the result.
        /// </summary>
        public DataSet ConvertXMLToDataSet(string xmlData)
        {
            StringReader stream = null;
            XmlTextReader reader = null;
            string strxmlformat = "";
            try
            {
                // An empty result from formatString means no closing Contact tag was found, and
                // the input is then parsed unchanged.
                strxmlformat = formatString(xmlData);

                if (strxmlformat != "")
                {
                    xmlData = strxmlformat;
                }
                DataSet xmlDS = new DataSet();
                stream = new StringReader(xmlData);
                reader = new XmlTextReader(stream);
                // A null XmlResolver stops the reader from fetching external resources such as
                // DTDs.
                reader.XmlResolver = null;
                xmlDS.ReadXml(reader);
                return xmlDS;
            }
            catch (Exception e) 
            {
                Debug.WriteLine(e.Message);
                return null; 
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Keeps the text through the last closing Contact tag and appends a closing Contacts tag.
        /// E.g. length 100 with the tag at 80: clen = 20 and newlen = 100 - 20 + 10 = 90, which is
        /// 80 plus the tag's 10 characters.
        /// </summary>
        private string formatString(string xmlData)
        {
           int Cind;
           string strChangeXml="";

            Cind = xmlData.LastIndexOf("</Contact>");

            if (Cind != -1)
            {
                int clen = xmlData.Length - Cind;
                int newlen = xmlData.Length - clen + 10;
                string strPreXml = xmlData.Substring(0, newlen);

                strChangeXml = strPreXml + "</Contacts>";
            }
            else
            {
                strChangeXml="";
            }

            return strChangeXml;
        }

    }
}
