/*
 * Drives the editor's main form end to end against a generated test ROM, one job per test. Each
 * test gets a fresh Driver and ROM file from the fields, because xUnit builds a new class instance
 * per test and calls Dispose after it. Tests act through Driver calls (Click, Select, Do, Get) and
 * then check control state, officer records and the messages the Driver collects. The assembly
 * attribute below runs all tests one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DoaEditor.Tests
{
    /// <summary>
    /// One test for each job of the editor, each through a shown MainForm under Xvfb.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Created anew for every test and disposed in Dispose, so no form state carries between
        /// tests.
        /// </summary>
        readonly Driver d = new Driver();
        /// <summary>
        /// A new ROM file path per test; Dispose deletes it, so a test may edit or reopen it
        /// freely.
        /// </summary>
        readonly string rom = TestRom.Write();

        public void Dispose()
        {
            d.Dispose();
            File.Delete(rom);
        }

        /// <summary>
        /// Names come back in the list box's current order, so callers can check sorting as well as
        /// content.
        /// </summary>
        string[] ListNames()
        {
            return d.Get<ListBox>("offList").Items.Cast<Officer>().Select(o => o.Name).ToArray();
        }

        [Fact]
        public void OpenRom_ListsEveryOfficerByNameAndCountsFreeSpace()
        {
            // Held open for reading only, as a read-only file would be, so only reading is allowed.
            using (new FileStream(rom, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                d.Click("openROMToolStripMenuItem", rom);
            }

            // After an open, the list must be in current-culture name order.
            Assert.Equal(TestRom.Names.OrderBy(n => n, StringComparer.CurrentCulture), ListNames());
            d.Select("Ofc50");
            // The free-space label must show exactly TestRom.FreeBytes for the unedited ROM.
            Assert.Equal("Total Space left: " + TestRom.FreeBytes, d.Get<Label>("nameSize").Text);
            // An empty Messages list means the open raised no message.
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void SelectOfficer_ShowsRecordAndLocksFixedOfficers()
        {
            d.Click("openROMToolStripMenuItem", rom);

            d.Select("Zhang Fei");
            // The text boxes must show the record's name and its STR, INT and AGI values 15, 25
            // and 35.
            Assert.Equal(new[] { "Zhang Fei", "15", "25", "35" }, new[] { "nameText", "strText", "intText", "agiText" }.Select(f => d.Get<TextBox>(f).Text));
            // Each combo's selected item is a Code, and its Byte must equal the matching byte of
            // Zhang Fei's record.
            Assert.Equal(new byte[] { 2, 5, 0x41, 1, 1, 0, 5, 6 },
                new[] { "region", "sprite", "spriteC", "enemyDP", "enemySold", "allySold", "highTac", "portBG" }.Select(f => ((Code)d.Get<ComboBox>(f).SelectedItem).Byte));
            Assert.Equal(new[] { "05", "06", "07", "10", "11", "12" }, d.Get<ComboBox[]>("portVals").Select(c => c.SelectedItem));
            Assert.Equal("Current officer's Hex Value: 06", d.Get<Label>("hexLocation").Text);
            // Zhang Fei starts on the unAnShaAble list and off the unBilletable list.
            Assert.True(d.Get<CheckBox>("unAnShaAbleCheckBox").Checked);
            Assert.False(d.Get<CheckBox>("unBilletableCheckBox").Checked);
            Assert.True(d.Get<Button>("savebtn").Enabled);

            // Ofc3 and Ofc161 are fixed officers: both lose the save button and both list
            // checkboxes.
            foreach (string name in new[] { "Ofc3", "Ofc161" })
            {
                d.Select(name);
                Assert.False(d.Get<Button>("savebtn").Enabled);
                Assert.False(d.Get<CheckBox>("unAnShaAbleCheckBox").Enabled || d.Get<CheckBox>("unBilletableCheckBox").Enabled);
            }
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void SelectOfficer_DrawsPortraitOverItsBackground()
        {
            d.Click("openROMToolStripMenuItem", rom);
            d.Do(() => d.Get<ComboBox[]>("portVals")[0].SelectedIndex = 1);
            d.Select("Zhang Fei");

            var boxes = d.Get<PictureBox[]>("portraitBoxes");
            Assert.All(boxes, b => Assert.True(b.Visible && b.Image != null));
            // Zhang Fei's portBG byte is 6, whose background's top-left pixel must be HotPink.
            Assert.Equal(Color.HotPink.ToArgb(), ((Bitmap)boxes[0].BackgroundImage).GetPixel(0, 0).ToArgb());

            // Background index 0 must clear the portrait images while keeping a background on
            // every box.
            d.Do(() => d.Get<ComboBox>("portBG").SelectedIndex = 0);
            Assert.All(boxes, b => Assert.True(b.Visible && b.Image == null && b.BackgroundImage != null));
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void SelectOfficer_ShowsSpriteOrHidesItWithoutFile()
        {
            d.Click("openROMToolStripMenuItem", rom);
            var box = d.Get<PictureBox>("spriteBox");
            d.Do(() => d.Get<ComboBox>("spriteC").SelectedIndex = 1);

            d.Select("Zhang Fei");
            Assert.True(box.Visible);
            // A shown sprite is 16 by 16 pixels.
            Assert.Equal(new Size(16, 16), box.Image.Size);

            d.Select("Ofc9");
            // Ofc9's sprite has no file, so the box is hidden rather than left blank.
            Assert.False(box.Visible);
            // Sprite code 0x05, Zhang Fei's sprite byte, has a file and brings the box back.
            d.Do(() => d.Get<ComboBox>("sprite").SelectedItem = new Code(0x05, null));
            Assert.True(box.Visible);
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void SaveOfficer_MovesLaterPointersAndEditsRestrictionLists()
        {
            d.Click("openROMToolStripMenuItem", rom);
            var officers = d.Get<ArrayList>("officers");
            // A record's address is Point_Pointer as the high byte and Pointer as the low byte;
            // for example 0x12 and 0x34 give 0x1234.
            Func<int, int> address = i => ((Officer)officers[i]).Point_Pointer << 8 | ((Officer)officers[i]).Pointer;
            // Record 31 follows the edited record 30 and 195 is the last of the 196 records, so
            // both must move.
            int next = address(31), last = address(195);

            var o = d.Select("Ofc30");
            // The new name is five characters longer, so every later pointer moves by 5 and free
            // space drops by 5.
            d.Get<TextBox>("nameText").Text = "Ofc30 Long";
            d.Get<TextBox>("strText").Text = "200";
            d.Get<CheckBox>("unAnShaAbleCheckBox").Checked = true;
            d.Get<CheckBox>("unBilletableCheckBox").Checked = false;
            d.Click("savebtn");

            Assert.Equal("Ofc30 Long", o.Name);
            Assert.Equal(200, o.STR);
            Assert.Equal(new[] { next + 5, last + 5 }, new[] { address(31), address(195) });
            Assert.Equal(TestRom.FreeBytes - 5, d.Get<int>("numSpaces"));
            Assert.Equal(new byte[] { 6, 0, 0, 0, 0, 0, 0, 32 }, d.Get<List<byte>>("unAnShaAbleOfficers"));
            Assert.Equal(new byte[] { 22, 0, 0, 0, 0, 0, 0 }, d.Get<List<byte>>("unBilletableOfficers"));
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void SaveOfficer_RefusesBadNameOrStatAndWorksOnlyOnASelectedOfficer()
        {
            // Saving before any ROM is open must do nothing and raise no message.
            d.Click("savebtn");
            d.Click("openROMToolStripMenuItem", rom);
            var o = d.Select("Ofc30");

            d.Get<TextBox>("nameText").Text = "Ofc_30";
            d.Click("savebtn");
            // Appending FreeBytes + 1 characters needs one byte more than the free space holds.
            d.Get<TextBox>("nameText").Text = "Ofc30" + new string('a', TestRom.FreeBytes + 1);
            d.Click("savebtn");
            d.Get<TextBox>("nameText").Text = "Ofc30";
            // 256 and an empty field are both refused as too big for the STR byte.
            d.Get<TextBox>("strText").Text = "256";
            d.Click("savebtn");
            d.Get<TextBox>("strText").Text = "";
            d.Click("savebtn");
            d.Get<TextBox>("strText").Text = "41";
            // Re-sorting leaves no officer selected, so this last save changes nothing and raises
            // no message.
            d.Click("sortByHexMenuItem");
            d.Click("savebtn");

            Assert.Equal(4, d.Messages.Count);
            Assert.Contains("invalid characters", d.Messages[0]);
            Assert.Contains("Name is too long", d.Messages[1]);
            Assert.Contains("STR size is too big", d.Messages[2]);
            Assert.Contains("STR size is too big", d.Messages[3]);
            // Every refused save leaves the record and free space untouched: 40 is Ofc30's
            // unchanged STR.
            Assert.Equal(new object[] { "Ofc30", 40, TestRom.FreeBytes }, new object[] { o.Name, o.STR, d.Get<int>("numSpaces") });
        }

        [Fact]
        public void ExportRom_WritesSameBytesUneditedAndSavedValuesAfterEdit()
        {
            string same = rom + ".same", edited = rom + ".edited";
            d.Click("openROMToolStripMenuItem", rom);
            // Exporting without edits must reproduce the ROM byte for byte.
            d.Click("outputToROMMenuItem", same);
            Assert.Equal(File.ReadAllBytes(rom), File.ReadAllBytes(same));

            d.Select("Ofc30");
            d.Get<TextBox>("nameText").Text = "Ofc30 Longer";
            d.Get<TextBox>("agiText").Text = "7";
            d.Get<CheckBox>("unAnShaAbleCheckBox").Checked = true;
            d.Click("savebtn");
            d.Click("outputToROMMenuItem", edited);
            // Reopening the exported file proves the edits were written, not just held in memory.
            d.Click("openROMToolStripMenuItem", edited);

            // Both sides are sorted the same way, so the check ignores list order.
            var names = TestRom.Names.Select(n => n == "Ofc30" ? "Ofc30 Longer" : n).OrderBy(n => n).ToArray();
            Assert.Equal(names, ListNames().OrderBy(n => n).ToArray());
            var o = d.Select("Ofc30 Longer");
            Assert.Equal(7, o.AGI);
            Assert.True(d.Get<CheckBox>("unAnShaAbleCheckBox").Checked);
            // Each export reports success; the first two characters of each message are skipped.
            Assert.Equal(new[] { "ROM written successfully.", "ROM written successfully." }, d.Messages.Select(m => m.Substring(2)));
            File.Delete(same);
            File.Delete(edited);
        }

        [Fact]
        public void SortMenus_OrderListBySlotThenByName()
        {
            d.Click("openROMToolStripMenuItem", rom);

            d.Click("sortByHexMenuItem");
            // Hex sort restores the slot order that TestRom.Names is written in.
            Assert.Equal(TestRom.Names, ListNames());
            d.Click("sortByNameMenuItem");
            Assert.Equal(TestRom.Names.OrderBy(n => n, StringComparer.CurrentCulture), ListNames());
        }

        [Fact]
        public void OpenSecondRom_HoldsOnlyWhatOneOpenGives()
        {
            var boxes = new[] { "region", "sprite", "spriteC", "enemyDP", "enemySold", "allySold", "highTac", "portBG" };
            d.Click("openROMToolStripMenuItem", rom);
            d.Select("Zhang Fei");
            // Combo item counts after one open are the baseline for the second open.
            var counts = boxes.Select(b => d.Get<ComboBox>(b).Items.Count).ToArray();

            d.Click("openROMToolStripMenuItem", rom);

            // Opening again must replace the 196 officers and combo items, not add to them.
            Assert.Equal(196, ListNames().Length);
            Assert.Equal(counts, boxes.Select(b => d.Get<ComboBox>(b).Items.Count));
            Assert.Empty(d.Messages);
        }

        [Fact]
        public void About_ShowsVersion()
        {
            d.Click("aboutMenuItem");

            // About raises exactly one message, which begins with the version text.
            Assert.Single(d.Messages);
            Assert.StartsWith("About DoaE: Destiny of an Editor Version 0.94", d.Messages[0]);
        }

        [Fact]
        public void Exit_EndsTheProgram()
        {
            // Application.Run blocks until the form closes, so both timers tick on its message
            // loop.
            bool timedOut = false;
            using (var exit = new Timer { Interval = 100 })
            using (var guard = new Timer { Interval = 10000 })
            {
                // The exit timer stops itself so the exit item is clicked only once.
                exit.Tick += (s, e) => { exit.Stop(); d.Click("exitToolStripMenuItem"); };
                // If the exit click fails to end the program within ten seconds, the guard closes
                // the form and marks the test as timed out.
                guard.Tick += (s, e) => { timedOut = true; d.Form.Close(); };
                exit.Start();
                guard.Start();
                Application.Run(d.Form);
            }

            Assert.False(timedOut);
            // A form closed by the exit item must end up disposed.
            Assert.True(d.Form.IsDisposed);
        }
    }
}
