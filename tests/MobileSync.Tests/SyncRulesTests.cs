using System;
using System.IO;
using Mobile_Sync;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MobileSync.Tests
{
    public class SyncRulesTests : SyncTestBase
    {
        public SyncRulesTests()
        {
            login();
        }

        [Fact]
        public void TheNewerSettingWinsAndTheKindsSwitchedOffAreSkipped()
        {
            Phone phone = new Phone();
            clsSetting.syncoptiondatetime = "01/01/2020 10:00:00 AM";
            phone.Upload("uploadsyncwhat.php", "<Settings><Setting><Contact>0</Contact><Event>1</Event><Task>1</Task><Notes>1</Notes><Date>" +
                DateTime.Now.ToString(DateFormat) + "</Date></Setting></Settings>");
            add<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts, Outlook.OlItemType.olContactItem, c => c.FirstName = "Ann");
            Assert.True(sync());
            Assert.Equal(new[] { "0", "1", "1", "1", "1" }, clsSetting.syncOptions);
            Assert.Empty(phone.Download("Contact"));

            clsSetting.syncOptions = new[] { "1", "0", "1", "1", "1" };
            clsSetting.syncoptiondatetime = DateTime.Now.AddMinutes(1).ToString(DateFormat);
            Assert.True(sync());
            Assert.Equal("1", panel.Accounts[0].Settings["Contactlog"]);
            Assert.Equal("0", panel.Accounts[0].Settings["Eventlog"]);
            Assert.Single(phone.Download("Contact"));
        }

        [Fact]
        public void AFailedSyncIsRecordedAndUploadedAtTheNextSync()
        {
            string contacts = Path.Combine(Outlook._NameSpace.StoreFolder, "Contacts.xml");
            Directory.CreateDirectory(Outlook._NameSpace.StoreFolder);
            File.WriteAllText(contacts, "not a store");
            sync();
            Assert.StartsWith("Sync Failed###", Assert.Single(clsSetting.AddErrorList));
            Assert.Empty(panel.Accounts[0].Updates);

            File.Delete(contacts);
            Assert.True(sync());
            Assert.Empty(clsSetting.AddErrorList);
            Assert.StartsWith("Sync Failed ", Assert.Single(panel.Accounts[0].Updates));
        }

        [Fact]
        public void AnEmptyDownloadIsNothingToApply()
        {
            Assert.False(new clsHTTP().downloadData("downloaddata.php", "Event"));
            Assert.Equal("", clsGlobal.downarraystring);
        }
    }
}
