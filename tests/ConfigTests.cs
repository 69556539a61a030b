/*
 * Checks how Config stores accounts and the rootpath, and how ConfigAccount reads an account's
 * XML. Config.Instance and every new Config read and write one saved file, so a freshly made
 * Config shows what was saved. Deleting that file sends the next Config back to the embedded
 * default.
 */
using System;
using System.Xml;
using Pelvoto.AzureUtility.Core;
using Xunit;

// Config and BlobHelper are shared instances over one saved file and one emulator.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvoto.AzureUtility.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void AccountIsAddedEditedListedAndDeleted()
        {
            string name = "account" + Guid.NewGuid().ToString("N");

            Config.Instance.UpsertAccount(name, "Zmlyc3Q=", false, true);
            // A second upsert under the same name replaces the key and both flags instead of
            // adding another account.
            Config.Instance.UpsertAccount(name, "c2Vjb25k", true, false);

            ConfigAccount account = Config.Instance.GetAccount(name);
            Assert.Equal("c2Vjb25k", account.SharedKey);
            Assert.True(account.Local);
            Assert.False(account.Enabled);
            Assert.Single(Config.Instance.ListAccounts(), listed => listed.AccountName == name);
            // A fresh Config reads the saved file, so this shows that UpsertAccount saved the
            // change.
            Assert.Equal("c2Vjb25k", new Config().GetAccount(name).SharedKey);

            Config.Instance.DeleteAccount(name);
            Assert.Null(Config.Instance.GetAccount(name));
            Assert.Null(new Config().GetAccount(name));
        }

        [Fact]
        public void RootpathSavedThroughInstanceIsReadByANewConfig()
        {
            // With no saved file, as on first run, a new Config starts from the embedded default.
            new Config().Delete();
            Assert.Equal(string.Empty, new Config().Rootpath);
            Assert.Empty(new Config().ListAccounts());

            Config.Instance.Rootpath = @"c:\data\";
            Assert.Equal(@"c:\data\", new Config().Rootpath);
        }

        [Fact]
        public void ConfigAccountRulesForEnabledAndLocal()
        {
            XmlDocument doc = new XmlDocument();
            // With no enabled element, an account counts as enabled.
            doc.LoadXml("<account id='a'><sharedkey>k</sharedkey><local>True</local></account>");
            ConfigAccount account = new ConfigAccount(doc.DocumentElement);
            Assert.True(account.Enabled);
            Assert.True(account.Local);

            // Here local reads "yes" as false, and an enabled element of False disables the
            // account.
            doc.LoadXml("<account id='a'><sharedkey>k</sharedkey><local>yes</local><enabled>False</enabled></account>");
            account = new ConfigAccount(doc.DocumentElement);
            Assert.False(account.Enabled);
            Assert.False(account.Local);
        }
    }
}
