/*
 * Builds the wizard window in-process on the shared test databases and answers its message boxes
 * on the test display with ProgramFixture.Click. community points Msfs.CommunityFolderPath at a
 * new temp folder for each test. The wizard's private controls and its import click handler are
 * reached by reflection through their names as strings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DalviVio.Core;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The first-run wizard's addon and navdata steps, with their dialogues answered on the test
    /// display.
    /// </summary>
    public class WizardTests
    {
        public WizardTests()
        {
            TestDatabase.Init();
            // A key is stored before any wizard is built.
            APIKeys.SaveBingKey("key");
        }

        private static T field<T>(ViewWizard wizard, string name)
        {
            return (T)typeof(ViewWizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
        }

        /// <summary>
        /// A community folder, with the addon in it when installed.
        /// </summary>
        private static string community(bool installed)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            if (installed)
            {
                // A folder with the addon's name inside the community folder counts as the addon
                // being installed.
                Directory.CreateDirectory(Path.Combine(folder, Msfs.AddonFolder));
            }
            Msfs.CommunityFolderPath = folder;
            return folder;
        }

        [Fact]
        public void AFailedAddonInstallGoesBackToTheCommunityStep()
        {
            string folder = community(false);
            // A file where the addon's folder goes: the copy fails in a folder that exists.
            File.WriteAllText(Path.Combine(folder, Msfs.AddonFolder), "");
            ViewWizard wizard = new ViewWizard(new Settings { FplFolder = folder, CommunityFolder = folder });
            // Waits for a window named OK and clicks its OK button, closing the message the failed
            // install shows.
            ProgramFixture.Click("OK", "OK");
            // Polls for up to 20 s until the title shows the community step again.
            ProgramFixture.WaitFor(() => field<Label>(wizard, "titleLabel").Text == "MSFS community folder", "the community step", 20);
        }

        [Fact]
        public void AFailedNavdataImportCanBeTriedAgain()
        {
            string folder = community(true);
            ViewWizard wizard = new ViewWizard(new Settings { FplFolder = folder, CommunityFolder = folder, NavdataImported = false });
            Button import = field<Button>(wizard, "importButton");
            // Calls the private click handler directly, with the arguments a button click would
            // pass.
            Action click = () => typeof(ViewWizard).GetMethod("importButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });

            // No simulator here for the reader to read: it exits with an error.
            click();
            ProgramFixture.Click("OK", "Error granting access on navdata reader");
            // The button being enabled again marks the end of the failed attempt.
            ProgramFixture.WaitFor(() => import.Enabled, "the failed import", 30);
            Assert.Equal("Failed", field<Label>(wizard, "percentLabel").Text);
            Assert.True(field<Button>(wizard, "yesButton").Enabled);
            Assert.False(new Settings().NavdataImported);

            string reader = Path.Combine(TestDatabase.Folder, "navdatareader", "navdatareader.exe");
            byte[] program = File.ReadAllBytes(reader);
            // Replaced by text so the reader cannot start at all; the finally block writes the
            // original bytes back.
            File.WriteAllText(reader, "not a program");
            try
            {
                click();
                // The button is disabled as soon as the import begins, before the failure is
                // reported.
                Assert.False(import.Enabled);
                ProgramFixture.Click("OK", "Error granting access on navdata reader");
                ProgramFixture.WaitFor(() => import.Enabled, "the reader that does not start", 30);
            }
            finally
            {
                File.WriteAllBytes(reader, program);
            }
        }
    }
}
