/*
 * Drives the options, profile setting and counter selection dialogs through their controls and
 * checks what is saved and read back. Controls are found by name and buttons are clicked in code.
 * A private method that may show a modal message is invoked by reflection while a timer closes any
 * modal form it finds. The counter manager test resets the manager's cached static instance so
 * that each access rebuilds it under a different environment variable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace LorbeVan.CLProfiler.Tests
{
    public class SettingsDialogTests
    {
        /// <summary>
        /// Searches the whole control tree and takes the first match; a missing name throws because
        /// the returned array is empty.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Returns whether a modal form appeared while the named non-public instance method ran
        /// with the path as its only argument.
        /// </summary>
        private static bool ShowsMessage(object target, string method, string path)
        {
            bool shown = false;
            // A Windows Forms timer ticks on the UI thread, which keeps pumping messages while a
            // modal dialog is open, so the tick can close the dialog and let the invoked method
            // return.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Modal)
                        {
                            shown = true;
                            form.Close();
                            // Only the first modal form found is closed per tick; another would be
                            // closed on a later tick.
                            break;
                        }
                    }
                };
                timer.Start();
                target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { path });
            }
            return shown;
        }

        [Fact]
        public void OptionsOkSavesSettingsThatLoadReadsBack()
        {
            using (OptionsWindow options = new OptionsWindow())
            {
                options.Show();
                Find<NumericUpDown>(options, "maxAPIsUpDown").Value = 4321;
                Find<RadioButton>(options, "traceModeTimeoutRadioButton").Checked = true;
                Find<Button>(options, "okayButton").PerformClick();
            }

            // Overwriting the in-memory values before Load proves the asserted values come from
            // what the OK click saved, not from leftover state.
            GlobalSettings.Instance.TraceOptions.MaxAPICalls = 1;
            GlobalSettings.Instance.TraceOptions.Mode = GlobalSettings.APITraceOptions.APITraceMode.Normal;
            GlobalSettings.Instance.Load();

            // The u suffix matches an unsigned field.
            Assert.Equal(4321u, GlobalSettings.Instance.TraceOptions.MaxAPICalls);
            Assert.Equal(GlobalSettings.APITraceOptions.APITraceMode.TimeOut, GlobalSettings.Instance.TraceOptions.Mode);

            // a counter selection that cannot be saved is reported
            string missing = Path.Combine(Path.GetTempPath(), "clp-missing-" + Guid.NewGuid().ToString("N"), "c.csl");
            // The random parent folder is never created, so saving into it fails and a message is
            // expected.
            Assert.True(ShowsMessage(new CounterSelectionWindow(), "SaveCounterFile", missing));

            // the selection count starts again when the tree is cleared and filled anew
            using (SelectableTreeView tree = new SelectableTreeView())
            {
                // The inner AddNode returns the parent node "All", under which "A" is added and
                // checked, so one item is selected before Clear.
                tree.SetCheckState(tree.AddNode(tree.AddNode("All"), "A"), true);
                tree.Clear();
                tree.AddNode(tree.AddNode("All"), "A");
                // Zero shows that Clear reset the count and that re-adding the same nodes does not
                // bring back the old check.
                Assert.Equal(0, tree.NumSelected);
            }
        }

        [Fact]
        public void ProfileSettingSavesAndReloadsCustomSettingPerProjectAndPlatform()
        {
            string folder = Path.Combine(Path.GetTempPath(), "clp-ps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string project = Path.Combine(folder, "demo.vcxproj");
            ProfileSetting.ProfileSettingData original = new ProfileSetting.ProfileSettingData();
            original.ApplicationPath = "/bin/true";
            original.WorkingDirectory = folder;
            // The value holds a second equals sign, which the reload must keep as part of the
            // variable.
            original.EnvVariableList.Add("OPTS=-a=1");

            using (ProfileSetting dialog = new ProfileSetting())
            {
                // "Win32Debug" is the configuration key the edited setting is stored under, in a
                // file named after the project.
                dialog.LoadDialogData(project, original, "Win32Debug", string.Empty);
                dialog.Show();
                Find<ComboBox>(dialog, "cmdLineArgComboBox").Text = "-n 5";
                Find<Button>(dialog, "okayButton").PerformClick();
            }
            Assert.True(File.Exists(project + ".profsetdata.xml"));

            ProfileSetting.ProfileSettingData reloaded;
            using (ProfileSetting dialog = new ProfileSetting())
            {
                // With the original not selected, the dialog is expected to hand back the saved
                // custom setting instead of the data passed in.
                dialog.OriginalSelected = false;
                dialog.LoadDialogData(project, original, "Win32Debug", string.Empty);
                dialog.GetProfileSetting(out reloaded);
            }
            Assert.Equal("-n 5", reloaded.CommandlineArgument);
            Assert.Equal(new[] { "OPTS=-a=1" }, reloaded.EnvVariableList);

            using (ProfileSetting dialog = new ProfileSetting())
            {
                dialog.OriginalSelected = false;
                dialog.LoadDialogData(project, original, "x64Debug", string.Empty);
                dialog.GetProfileSetting(out reloaded);
            }
            // Nothing was saved under "x64Debug", so its argument stays empty.
            Assert.Equal(string.Empty, reloaded.CommandlineArgument);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HardwareFamilyVariableChoosesTheCounterSetAndWithoutItOrADriverTheDefaultApplies()
        {
            // The private static field holds the cached manager; setting it to null makes the next
            // Instance access build a new one.
            FieldInfo instance = typeof(CounterManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            int index;
            try
            {
                // With the family variable set, that family's counter names are present and the
                // default set's "ALUBusy" is absent.
                Environment.SetEnvironmentVariable("APPProfilerHardwareFamily", "SouthernIslands");
                instance.SetValue(null, null);
                Assert.True(CounterManager.Instance.GetHWCounterIndexFromName("SALUBusy", out index));
                Assert.False(CounterManager.Instance.GetHWCounterIndexFromName("ALUBusy", out index));

                Environment.SetEnvironmentVariable("APPProfilerHardwareFamily", null);
                instance.SetValue(null, null);
                // Without the variable the default set is expected, holding "ALUBusy" but not
                // "SALUBusy".
                Assert.True(CounterManager.Instance.GetHWCounterIndexFromName("ALUBusy", out index));
                Assert.False(CounterManager.Instance.GetHWCounterIndexFromName("SALUBusy", out index));
            }
            finally
            {
                // Resetting in finally keeps a failed assertion from leaving the variable or a
                // family-specific manager behind for other tests.
                Environment.SetEnvironmentVariable("APPProfilerHardwareFamily", null);
                instance.SetValue(null, null);
            }
        }
    }
}
