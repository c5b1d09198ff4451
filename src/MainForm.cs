/*
 * Loads a ROM into memory, splits its officer records apart by way of a pointer table, edits one
 * officer at a time and writes everything back on export. Opening a file clears all state.
 * parseAllOfficers then derives record addresses from the pointer bytes and parses each record
 * through the lookup tables, after which assignPointers stores each officer's pointer bytes.
 * Saving an officer updates its Officer object and, when the name changes length, shifts the
 * pointers of every later record. Export rebuilds the record area, the pointer table and two
 * restriction lists inside the same buffer before writing it out.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;

namespace DoaEditor
{
    public class MainForm : Form
    {
        #region const members
        const String Version = "0.94";
        /// <summary>
        /// ROM offset of officer 0's record; parsing uses it as the first address and export starts
        /// rewriting records here.
        /// </summary>
        const int startPoint = 0x32800;
        /// <summary>
        /// ROM offset of an 8-entry list of pointer-table indices; PopulateOfficerRestrictions
        /// reads it, export writes it back, and a 0 entry counts as free.
        /// </summary>
        const int unAnShaAbleStartPoint = 0x3BC5C;
        /// <summary>
        /// ROM offset of the matching 7-entry list used by the Unbilletable check box, with the
        /// same layout and the same meaning of 0.
        /// </summary>
        const int unBilletableStartPoint = 0x39580;

        /// <summary>
        /// Filled with the selected officer's HexPointerValue, its index in the pointer table.
        /// </summary>
        const String hexLocFormatString = "Current officer's Hex Value: {0}";
        #endregion

        #region members
        MenuStrip menuStrip1;
        ToolStripMenuItem fileToolStripMenuItem;
        ToolStripMenuItem openROMToolStripMenuItem;
        ToolStripMenuItem outputToROMMenuItem;
        ToolStripMenuItem exitToolStripMenuItem;
        ToolStripMenuItem editToolStripMenuItem;
        ToolStripMenuItem sortByNameMenuItem;
        ToolStripMenuItem sortByHexMenuItem;
        ToolStripMenuItem helpMenuItem;
        ToolStripMenuItem aboutMenuItem;
        ListBox offList = new ListBox();

        System.ComponentModel.IContainer components;

        #region form controls
        CheckBox unAnShaAbleCheckBox = new CheckBox();
        CheckBox unBilletableCheckBox = new CheckBox();
        TextBox nameText = new TextBox();
        TextBox strText = new TextBox();
        TextBox intText = new TextBox();
        TextBox agiText = new TextBox();

        ComboBox region = new ComboBox();
        ComboBox sprite = new ComboBox();
        ComboBox spriteC = new ComboBox();
        ComboBox enemyDP = new ComboBox();
        ComboBox enemySold = new ComboBox();
        ComboBox allySold = new ComboBox();
        ComboBox highTac = new ComboBox();
        /// <summary>
        /// Six boxes, one per portrait byte, each listing 00 to FF so that the selected index
        /// equals the byte value.
        /// </summary>
        ComboBox[] portVals = new ComboBox[6];
        ComboBox portBG = new ComboBox();

        

        PictureBox spriteBox = new PictureBox();
        /// <summary>
        /// One picture box and one bitmap per portrait byte; displayPortrait loads one image file
        /// into each.
        /// </summary>
        PictureBox[] portraitBoxes = new PictureBox[6];
        Bitmap spriteimg = new Bitmap(16, 16);
        Bitmap[] portraitImgs = new Bitmap[6];

        Label hexLocation = new Label();
        Label nameSize = new Label();
        Label saved = new Label();
        Button savebtn = new Button();
        Button outbtn = new Button();

        /// <summary>
        /// Thirteen captions built from actLabel in initializeOtherForms.
        /// </summary>
        Label[] labels;
        #endregion
        /// <summary>
        /// Caption order follows the field rows from top to bottom; the last entry is placed
        /// separately beside portBG.
        /// </summary>
        String[] actLabel =
        {
            "Name:",
            "STR:",
            "INT:",
            "AGI:",
            "Region:",
            "Sprite:",
            "Sprite Color(EAP):",
            "Enemy AC:",
            "Enemy Soldiers:",
            "Ally Soldiers:",
            "Highest Tactic:",
            "Portrait Values:",
            "Portrait BG:"
        };

        /// <summary>
        /// Indexed by portBG.SelectedIndex to pick a background file name, so the order must match
        /// the codes 0 to 9 that populateList adds to portBG; index 0 also hides the portrait
        /// tiles.
        /// </summary>
        readonly String[] portBackgrounds = new String[]
            {
                "no_portrait",
                "light_blue",
                "dark_blue",
                "green",
                "purple",
                "gray",
                "hot_pink",
                "rust_orange",
                "clown_barf",
                "white"
            };
        /// <summary>
        /// Sprite codes used by the loaded officers, collected in parseOfficer and listed first in
        /// the sprite box.
        /// </summary>
        ArrayList spriteList = new ArrayList();
        ArrayList spriteCList = new ArrayList();
        /// <summary>
        /// dpList and soldList collect the distinct codes met while parsing; soldList fills both
        /// soldier boxes.
        /// </summary>
        ArrayList dpList = new ArrayList();
        ArrayList soldList = new ArrayList();

        /// <summary>
        /// Maps an officer's index to how many extra consecutive pointer-table entries repeat its
        /// pointer; loadPointers fills it, and updateOfficerPointers writes the repeats back.
        /// </summary>
        Hashtable dupetable = new Hashtable();
        /// <summary>
        /// Each officer's position in the pointer table, counted so that the byte at 0x32613 is
        /// index 3; each Officer keeps its value as HexPointerValue.
        /// </summary>
        int[] offIndices = new int[197];
        /// <summary>
        /// The loaded ROM; export edits this buffer in place and writes it out whole.
        /// </summary>
        byte[] entireRom;

        /// <summary>
        /// Contents of the two restriction lists, kept at 8 and 7 entries because export writes
        /// exactly that many.
        /// </summary>
        List<Byte> unAnShaAbleOfficers = new List<byte>();
        List<Byte> unBilletableOfficers = new List<byte>();

        /// <summary>
        /// Officers in ROM order; offList holds a sorted view of the same objects, and every use of
        /// an index such as 161 depends on this order.
        /// </summary>
        ArrayList officers = new ArrayList();

        ArrayList junkAfterOffs = new ArrayList(); // List of bytes between the offsets and officers, section to end of rom

        Hashtable alphatable; // Hashtable of bytes to formatted text (Example: A4 = 'A')
        Hashtable regiontable; // Hashtable of Regions
        Hashtable dptable;// Hashtable of Demon Spear / Demon Armor
        Hashtable soldiertable; // Hashtable of Soldier Types
        Hashtable tactictable; // Hashtable of tactics
        Hashtable pbgtable; // Hashtable of Portrait BGs
        Hashtable revalphatable; // Reverse letter lookup, 'A' = A4
        Hashtable aptable; // Sprite Color Table for EAP
        Hashtable spritetable; // Sprite Code Table

        /// <summary>
        /// Free bytes counted from the double zero after the last record; a longer name spends from
        /// it and a shorter one gives bytes back.
        /// </summary>
        int numSpaces = 0;

        /// <summary>
        /// Pointer-table entries that follow the officers' entries, up to 0x32700: low bytes here,
        /// and the matching high bytes, 0x100 further on, in nonOffPointsmk2.
        /// </summary>
        ArrayList nonOffPoints = new ArrayList();
        ArrayList nonOffPointsmk2 = new ArrayList();

        byte speshulbyte;
        #endregion

        /// <summary>
        /// setupTables must run before any ROM is parsed, since parseOfficer and populateList look
        /// up every field in those tables.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            Width = 640;
            Height = 510;

            setupTables();
            initializeMenus();
            initializeHandlers();
            initializeList();
            initializeOtherForms();
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the File, Edit and Help menus; their click handlers are attached later in
        /// initializeHandlers.
        /// </summary>
        void initializeMenus()
        {
            menuStrip1 = new MenuStrip();
            // file menu
            fileToolStripMenuItem = new ToolStripMenuItem("File");
            openROMToolStripMenuItem = new ToolStripMenuItem("Open ROM");
            outputToROMMenuItem = new ToolStripMenuItem("Export to ROM");
            exitToolStripMenuItem = new ToolStripMenuItem("Exit");

            // edit menu
            editToolStripMenuItem = new ToolStripMenuItem("Edit");
            sortByHexMenuItem = new ToolStripMenuItem("Sort by Order of Appearance");
            sortByNameMenuItem = new ToolStripMenuItem("Sort by Name of Officer");

            // help menu
            helpMenuItem = new ToolStripMenuItem("Help");
            aboutMenuItem = new ToolStripMenuItem("About Destiny of an Editor");

            // adds to main menu strip
            menuStrip1.Items.Add(fileToolStripMenuItem);
            menuStrip1.Items.Add(editToolStripMenuItem);
            menuStrip1.Items.Add(helpMenuItem);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(792, 24);
            menuStrip1.TabIndex = 0;
            menuStrip1.Text = "menuStrip1";
            this.MainMenuStrip = menuStrip1;
            this.Controls.Add(menuStrip1);
            // Adds sub-menus to main menus
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { openROMToolStripMenuItem, outputToROMMenuItem, exitToolStripMenuItem });
            editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { sortByHexMenuItem, sortByNameMenuItem });
            helpMenuItem.DropDownItems.Add(aboutMenuItem);

            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            // 
            // openROMToolStripMenuItem
            // 
            this.openROMToolStripMenuItem.Name = "openROMToolStripMenuItem";
            this.openROMToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            // 
            // outputToROMMenuItem
            // 
            this.outputToROMMenuItem.Name = "outputToROMMenuItem";
            this.outputToROMMenuItem.Size = new System.Drawing.Size(132, 22);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            // 
            // sortByHexMenuItem
            // 
            this.sortByHexMenuItem.Name = "sortByHexMenuItem";
            this.sortByHexMenuItem.Size = new System.Drawing.Size(132, 22);

            // 
            // sortByNameMenuItem
            // 
            this.sortByNameMenuItem.Name = "sortByNameMenuItem";
            this.sortByNameMenuItem.Size = new System.Drawing.Size(132, 22);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(35, 20);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Size = new System.Drawing.Size(132, 22);
        }

        /// <summary>
        /// One sprite handler serves both the sprite and the color box, since the image path is
        /// built from both selections.
        /// </summary>
        void initializeHandlers()
        {
            // Sets up event handlers for the menus
            openROMToolStripMenuItem.Click += new EventHandler(this.openROM_Click);
            outputToROMMenuItem.Click += new EventHandler(this.export_Click);
            exitToolStripMenuItem.Click += new EventHandler(this.exit_Click);
            sortByHexMenuItem.Click += new EventHandler(this.sortByHex_Click);
            sortByNameMenuItem.Click += new EventHandler(this.sortByName_Click);
            aboutMenuItem.Click += new EventHandler(this.about_Click);

            // Sets up event handler for the offlist
            offList.SelectedIndexChanged += new EventHandler(this.list_SelectedIndexChanged);

            // Sets up event handler for the save button
            savebtn.Click += new EventHandler(this.savebtn_Click);

            // sprite changing event
            sprite.SelectedIndexChanged += new EventHandler(this.sprite_SelectedIndexChanged);
            spriteC.SelectedIndexChanged += new EventHandler(this.sprite_SelectedIndexChanged);
        }

        /// <summary>
        /// Only an existing file chosen with OK is loaded; cancelling leaves the current ROM and
        /// edits untouched.
        /// </summary>
        private void openROM_Click(Object sender, EventArgs e)
        {
            String path = "";
            OpenFileDialog fd = new OpenFileDialog();
            if (fd.ShowDialog().Equals(DialogResult.OK))
            {
                path = fd.FileName;
                if (File.Exists(path))
                {
                    openROMFile(path);
                }
            }
        }

        public void exit_Click(Object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Resets every list and control first, so data from a second file never mixes with the
        /// first; any exception while reading or parsing is caught and shown in a message box.
        /// </summary>
        public void openROMFile(string path)
        {
            clearAllValues();
            var inputstream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                BinaryReader br = new BinaryReader(inputstream);
                // ReadBytes returns fewer bytes when the file is shorter than 0x40010, so a later
                // index past the end throws and lands in the catch below.
                entireRom = br.ReadBytes(0x40010);
                parseAllOfficers(entireRom);
                // Must follow parseAllOfficers, because it assigns pointer bytes to the Officer
                // objects that call creates.
                assignPointers(entireRom);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while reading the ROM file." + Environment.NewLine + ex.Message);
            }
            finally
            {
                inputstream.Close();
            }
        }

        /// <summary>
        /// Each record runs from its own address to one byte before the next record's address. For
        /// example, addresses 0x32800 and 0x32821 give 0x21 - 1 = 0x20 bytes; the byte just before
        /// the next record is left out.
        /// </summary>
        private void parseAllOfficers(byte[] entRom)
        {
            int[] pointers = loadPointers();
            ArrayList listofoffs = new ArrayList();
            int arrloc = pointers[0];
            int oldloc = 0;

            // Generates all officers
            for (int i = 0; i < pointers.Length - 1; i++)
            {
                oldloc = arrloc;
                arrloc = pointers[i + 1];
                // Record 161's bytes begin 5 bytes after its derived address; export leaves the
                // same 5-byte gap.
                if (i == 161)
                {
                    oldloc += 5;
                }
                ArrayList a = new ArrayList();
                for (int j = 0; j < arrloc - oldloc - 1; j++)
                {
                    a.Add(entRom[oldloc + j]);
                }
                // Fewer than 20 bytes leaves no room for the fixed fields parseOfficer reads; the
                // record is still kept, and parseOfficer's catch turns it into an empty Officer.
                if (a.Count < 20)
                {
                    MessageBox.Show("Error in officer pointers." + Environment.NewLine + "Officer " + i + Environment.NewLine + "with pointers at " + oldloc + Environment.NewLine + "and " + arrloc);
                }
                listofoffs.Add(a);
            }

            // Generates the ROM after the last officer
            bool b = false;
            // Copies the bytes after the last record into junkAfterOffs until two zeros in a row
            // appear; the first of those zeros is removed again and numSpaces counts from the
            // second to 0x33EE0. For example, zeros at 0x33E00 and 0x33E01 give 0x33EE0 - 0x33E01
            // = 223. Without a double zero every byte is kept and numSpaces stays 0.
            for (int i = arrloc; i < 0x33EE0; i++)
            {
                byte curbyte = entireRom[i];
                if (curbyte == 0)
                {
                    if (b)
                    {
                        junkAfterOffs.RemoveAt(junkAfterOffs.Count - 1);
                        numSpaces += 0x33EE0 - i;
                        break;
                    }
                    else
                    {
                        b = true;
                        junkAfterOffs.Add(curbyte);
                    }
                }
                else
                {
                    b = false;
                    junkAfterOffs.Add(curbyte);
                }
            }
            // Officer i is parsed with index i, which parseOfficer uses to look up offIndices and
            // dupetable.
            for (int i = 0; i < listofoffs.Count; i++)
            {
                officers.Add(parseOfficer((ArrayList)listofoffs[i], i));
            }
            // The list and boxes are filled here, before assignPointers has set any pointer bytes.
            populateList();
            PopulateOfficerRestrictions(entRom);
        }

        /// <summary>
        /// Derives 197 record addresses from single bytes of the table starting at 0x32613. Each
        /// byte is compared with the one before: an equal byte counts as a repeat for the previous
        /// officer, otherwise the difference, taken mod 256, is added to the previous address. For
        /// example, 0xF0 followed by 0x12 gives 0x12 - 0xF0 = -222, plus 256 = 34, so the address
        /// advances by 0x22. Consecutive addresses must therefore differ by 1 to 255.
        /// </summary>
        int[] loadPointers()
        {
            int[] pointersLocal = new int[197];
            int top = 3;
            int bot = 0x32613;
            int arrind = 2;
            // The first difference is taken against 17 (0x11).
            byte prevbyte = 17;
            // Officers 0 and 1 have fixed addresses and indices; the table scan starts with
            // officer 2 at index 3.
            offIndices[0] = 0;
            offIndices[1] = 2;
            pointersLocal[0] = startPoint;
            pointersLocal[1] = 0x32821;
            while (bot < 0x326EA && arrind < pointersLocal.Length)
            {
                byte temp = entireRom[bot];

                int tempdiff = temp - prevbyte;
                // A repeated byte derives no address; it adds one repeat for the officer just
                // derived and still advances the table index top.
                if (tempdiff == 0)
                {
                    bot++;
                    prevbyte = temp;
                    if (dupetable.Contains(arrind - 1))
                    {
                        dupetable[arrind - 1] = (int)dupetable[arrind - 1] + 1;
                        top++;
                    }
                    else
                    {
                        dupetable.Add(arrind - 1, 1);
                        top++;
                    }
                    continue;
                }
                // A negative difference means the low byte rolled past 0xFF, so 256 is added to
                // get the forward step.
                if (tempdiff < 0)
                {
                    tempdiff += 256;
                }
                tempdiff += pointersLocal[arrind - 1];
                pointersLocal[arrind] = tempdiff;
                // After officer 161's entry the following table byte is skipped, and officer 161's
                // recorded index is the position of that skipped byte.
                if (arrind == 161)
                {
                    speshulbyte = entireRom[bot];
                    bot++;
                    top++;
                }
                offIndices[arrind] = top;

                top++;
                arrind++;
                bot++;
                prevbyte = temp;
            }
            return pointersLocal;
        }

        /// <summary>
        /// Reads the fixed fields at offsets 0 to 19 and the name from offset 20 on. A byte missing
        /// from most lookup tables is added with a placeholder label, so that the lookup right
        /// after succeeds and the value can appear in the combo boxes. Any exception, such as from
        /// a record that is too short, shows a message and returns an empty Officer instead.
        /// </summary>
        Officer parseOfficer(ArrayList input, int arrloc)
        {
            try
            {
                Officer o = new Officer(this);

                o.HexPointerValue = offIndices[arrloc].ToString("X2");

                // HexPointerMaxValue is the last table index the officer occupies; with 2 repeats,
                // an index of 1A gives 1C.
                if (dupetable.ContainsKey(arrloc))
                {
                    o.HexPointerMaxValue = (int.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber) + (int)dupetable[arrloc]).ToString("X2");
                }
                else
                {
                    o.HexPointerMaxValue = o.HexPointerValue;
                }
                // Offsets 0 STR, 1 INT, 2 region, 3 sprite, 4 sprite color, 5 dptable code, 6
                // enemy soldiers, 7 ally soldiers, 8 highest tactic, 9 AGI, 10 to 15 portrait, 16
                // background, and 17 to 19 kept as they are.
                o.STR = (byte)input[0];
                o.INT = (byte)input[1];
                if (!regiontable.Contains((byte)input[2]))
                {
                    regiontable.Add(((byte)input[2]), "Unknown Region - value " + (((byte)input[2]).ToString("X2")));
                }
                Code c = new Code(((byte)input[2]), regiontable[(byte)input[2]].ToString());
                // Region codes are added to the region box here as they are met, not in
                // populateList.
                if (!region.Items.Contains(c))
                {
                    region.Items.Add(c);
                }
                o.RERegion = c;

                if (!spritetable.Contains((byte)input[3]))
                {
                    spritetable.Add(((byte)input[3]), (((byte)input[3]).ToString("X2")));
                }
                // An unknown sprite code is labelled with its own hex text.
                o.Sprite = new Code(((byte)input[3]), spritetable[(byte)input[3]].ToString());
                if (!spriteList.Contains(o.Sprite))
                {
                    spriteList.Add(o.Sprite);
                }
                byte ap = ((byte)input[4]);
                if (!aptable.Contains(ap))
                {
                    // Unknown color codes are labelled with their decimal value, unlike the hex
                    // labels used for the other fields.
                    aptable.Add(ap, "Unk- " + Convert.ToInt16(ap));
                }
                String color = aptable[ap].ToString();
                o.SpriteColor_AP = new Code(ap, color);

                if (!dptable.Contains(((byte)input[5])))
                {
                    dptable.Add((byte)input[5], "Unk - " + (((byte)input[5]).ToString("X2")));
                }
                Code cd = new Code(((byte)input[5]), dptable[(byte)input[5]].ToString());
                o.Enemy_DP = cd;
                if (!dpList.Contains(cd))
                {
                    dpList.Add(cd);
                }

                // Unknown soldier codes get a placeholder label but are not added to soldiertable,
                // so each later lookup of that code builds the label again.
                Code e;
                if (soldiertable.ContainsKey((byte)input[6]))
                {
                    e = new Code((byte)input[6], (soldiertable[(byte)input[6]].ToString()));
                }
                else
                {
                    e = new Code((byte)input[6], ("Unknown - hex " + ((byte)input[6]).ToString("X2")));
                }
                if (!soldList.Contains(e))
                {
                    soldList.Add(e);
                }
                o.Soldiers_As_Enemy = e;



                if (soldiertable.ContainsKey((byte)input[7]))
                {
                    e = new Code((byte)input[7], (soldiertable[(byte)input[7]].ToString()));
                }
                else
                {
                    e = new Code((byte)input[7], ("Unknown - hex " + ((byte)input[7]).ToString("X2")));
                }
                if (!soldList.Contains(e))
                {
                    soldList.Add(e);
                }
                o.Soldiers_As_Ally = e;


                if (!tactictable.Contains(((byte)input[8])))
                {
                    tactictable.Add(((byte)input[8]), ("Unk - " + ((byte)input[8]).ToString("X2")));
                    // A new tactic code goes straight into highTac, since populateList only adds
                    // codes 0 to 0x1F.
                    highTac.Items.Add(new Code((byte)input[8], tactictable[(byte)input[8]].ToString()));
                }
                o.HighestTactic = new Code((byte)input[8], tactictable[(byte)input[8]].ToString());

                o.AGI = (byte)input[9];

                byte[] portraitbytes = new byte[6];
                for (int i = 0; i < 6; i++)
                {
                    portraitbytes[i] = (byte)input[10 + i];
                }
                o.Portrait = portraitbytes;

                // A background byte missing from the table falls back to its low four bits; for
                // example 0x23 becomes 0x03. If that value is missing too, the lookup throws and
                // the catch returns an empty Officer.
                if (pbgtable.ContainsKey((byte)input[16]))
                {
                    o.Portrait_BG = new Code(((byte)input[16]), (pbgtable[(byte)input[16]].ToString()));
                }
                else
                {
                    byte temp = Convert.ToByte(((byte)input[16]) % 0x10);
                    o.Portrait_BG = new Code(temp, (pbgtable[temp].ToString()));
                }
                byte[] unknownBytes = new byte[3];
                for (int i = 0; i < 3; i++)
                {
                    unknownBytes[i] = (byte)input[17 + i];
                }

                o.UnknownBytes = unknownBytes;

                // Each name byte maps through alphatable, with ? for unknown bytes; a 0xFF byte is
                // followed by an extra _ in the text.
                String nametemp = "";

                for (int i = 20; i < input.Count; i++)
                {
                    nametemp += convLetter((byte)input[i]);
                    if ((byte)input[i] == 0xFF)
                    {
                        nametemp += "_";
                    }
                }
                o.Name = nametemp;

                return o;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while parsing officer information." + Environment.NewLine + ex.Message);
                return (new Officer(this));
            }
        }

        string convLetter(byte input)
        {
            if (alphatable.ContainsKey(input))
            {
                return alphatable[input].ToString();
            }
            else
            {
                return "?";
            }
        }

        void initializeList()
        {
            offList.Name = "offList";
            offList.Size = new System.Drawing.Size(200, 430);
            offList.Location = new System.Drawing.Point(20, 40);
            this.Controls.Add(offList);
        }

        /// <summary>
        /// The table files are opened by relative path, so they are looked up in the current
        /// working directory; a file that fails to load leaves its table partly or wholly empty
        /// after an error message.
        /// </summary>
        void setupTables()
        {
            alphatable = parseHexTable("doaetable.tbl", true);
            regiontable = parseHexTable("regiontable.tbl", true);
            dptable = parseHexTable("dptable.tbl", true);
            soldiertable = parseHexTable("soldtable.tbl", true);
            tactictable = parseHexTable("tactable.tbl", true);
            pbgtable = parseHexTable("pbgtable.tbl", true);
            revalphatable = parseHexTable("revdoaetable.tbl", false);
            aptable = parseHexTable("aptable.tbl", true);
            spritetable = parseHexTable("spritetable.tbl", true);
        }

        /// <summary>
        /// Each line has the form key=text. With isHex the first two characters are parsed as a hex
        /// byte key; otherwise all text before = is a string key. A malformed line or a duplicate
        /// key throws, and the entries read before it are kept.
        /// </summary>
        Hashtable parseHexTable(string filename, bool isHex)
        {
            Hashtable h = new Hashtable();
            var inputstream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                StreamReader sr = new StreamReader(inputstream);
                while (!sr.EndOfStream)
                {
                    if (isHex)
                    {
                        String line = sr.ReadLine();
                        String b = line.Substring(0, 2);
                        String letter = line.Substring(line.IndexOf('=') + 1);
                        byte bVal = (byte.Parse(b, System.Globalization.NumberStyles.HexNumber));
                        h.Add(bVal, letter);
                    }
                    else
                    {
                        String line = sr.ReadLine();
                        String b = line.Substring(0, line.IndexOf('='));
                        String letter = line.Substring(line.IndexOf('=') + 1);
                        h.Add(b, letter);
                    }
                }
                sr.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                inputstream.Close();
            }
            return h;
        }

        /// <summary>
        /// Sorts a copy of the officers for the list box, so the officers list itself stays in ROM
        /// order. Tactic codes 0 to 0x1F and background codes 0 to 9 must each have a table entry,
        /// or the lookup throws and loading ends with an error message.
        /// </summary>
        void populateList()
        {
            ArrayList al = new ArrayList();
            for (int i = 0; i < officers.Count; i++)
            {
                al.Add(officers[i]);
            }
            al.Sort();
            for (int i = 0; i < al.Count; i++)
            {
                offList.Items.Add(al[i]);
            }
            spriteList.Sort();
            foreach (object o in spriteList)
            {
                sprite.Items.Add(o);
            }
            spriteCList.Sort();
            foreach (object o in spriteCList)
            {
                spriteC.Items.Add(o);
            }
            // The enemy AC box lists every dptable code, including placeholders added while
            // parsing.
            al = new ArrayList();
            foreach (Object o in dptable.Keys)
            {
                byte b = Convert.ToByte(o);
                String s = dptable[b].ToString();
                al.Add(new Code(b, s));
            }
            al.Sort();
            for (int i = 0; i < al.Count; i++)
            {
                enemyDP.Items.Add(al[i]);
            }

            soldList.Sort();
            foreach (object o in soldList)
            {
                enemySold.Items.Add(o);
                allySold.Items.Add(o);
            }

            for (int i = 0; i < 0x20; i++)
            {
                byte b = Convert.ToByte(i);
                highTac.Items.Add(new Code(b, tactictable[b].ToString()));
            }

            for (int i = 0; i < 10; i++)
            {
                byte b = Convert.ToByte(i);
                portBG.Items.Add(new Code(b, pbgtable[b].ToString()));
            }

            // Every color code in aptable is appended to spriteC, including placeholders from
            // parsing.
            al = new ArrayList();
            foreach (object o in aptable.Keys)
            {
                byte b = Convert.ToByte(o);
                String s = aptable[b].ToString();
                al.Add(new Code(b, s));
            }
            al.Sort();
            for (int i = 0; i < al.Count; i++)
            {
                spriteC.Items.Add(al[i]);
            }

            al = new ArrayList();
            foreach (object o in spritetable.Keys)
            {
                byte b = Convert.ToByte(o);
                String s = spritetable[b].ToString();
                al.Add(new Code(b, s));
            }
            al.Sort();
            // spriteList already added the codes the officers use.
            for (int i = 0; i < al.Count; i++)
            {
                if (!sprite.Items.Contains(al[i]))
                {
                    sprite.Items.Add(al[i]);
                }
            }

        }

        /// <summary>
        /// Creates, sizes and places the edit controls; the rows are 30 pixels apart from y 50, in
        /// line with the caption labels that start at y 55.
        /// </summary>
        void initializeOtherForms()
        {
            // Some widths
            nameText.Width = 100;
            strText.Width = 30;
            intText.Width = 30;
            agiText.Width = 30;
            region.Width = 150;
            sprite.Width = 200;
            spriteC.Width = 200;
            enemyDP.Width = 50;
            enemySold.Width = 150;
            allySold.Width = 150;
            highTac.Width = 200;
            for (int i = 0; i < 6; i++)
            {
                // portrait values 
                portVals[i] = new ComboBox();
                portVals[i].Width = 40;
                for (int j = 0; j < 256; j++)
                {
                    portVals[i].Items.Add(j.ToString("X2"));
                }
                // The handler is attached only after this first selection, so no portrait is drawn
                // while the form is built.
                portVals[i].SelectedIndex = 0;
                portVals[i].SelectedIndexChanged += new EventHandler(portVal_SelectedIndexChanged);
                portVals[i].AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            }


            // portrait BG
            portBG.SelectedIndexChanged += new EventHandler(portVal_SelectedIndexChanged);
            portBG.Width = 200;
            // Misc Items
            hexLocation.Width = 400;
            nameSize.Width = 400;
            saved.Width = 50;
            // Set initial values
            hexLocation.Text = String.Empty;
            nameSize.Text = "Total Space left: " + numSpaces.ToString();
            savebtn.Text = "Save current officer";
            spriteBox.Size = new Size(16, 16);
            spriteBox.Image = spriteimg;
            unAnShaAbleCheckBox.Text = "Un-An Sha-Able";
            unAnShaAbleCheckBox.Enabled = false;
            unBilletableCheckBox.Text = "Unbilletable";
            unBilletableCheckBox.Enabled = false;

            for (int i = 0; i < 6; i++)
            {
                portraitBoxes[i] = new PictureBox();
                portraitBoxes[i].Size = new Size(16, 16);
                portraitImgs[i] = new Bitmap(48, 8);
                portraitBoxes[i].Image = portraitImgs[i];
            }
            // Location of label/box
            unAnShaAbleCheckBox.Location = new System.Drawing.Point(450, 50);
            unBilletableCheckBox.Location = new System.Drawing.Point(450, 70);
            nameText.Location = new System.Drawing.Point(330, 50);
            strText.Location = new System.Drawing.Point(330, 80);
            intText.Location = new System.Drawing.Point(330, 110);
            agiText.Location = new System.Drawing.Point(330, 140);
            region.Location = new System.Drawing.Point(330, 170);
            sprite.Location = new System.Drawing.Point(370, 200);
            spriteC.Location = new System.Drawing.Point(370, 230);
            enemyDP.Location = new System.Drawing.Point(370, 260);
            enemySold.Location = new System.Drawing.Point(370, 290);
            allySold.Location = new System.Drawing.Point(370, 320);
            highTac.Location = new System.Drawing.Point(370, 350);
            // The six portrait boxes form two rows of three, in byte order.
            for (int i = 0; i < 3; i++)
            {
                portVals[i].Location = new System.Drawing.Point(370 + (i * 45), 380);
                portVals[i + 3].Location = new System.Drawing.Point(370 + (i * 45), 408);
            }
            portBG.Location = new System.Drawing.Point(370, 440);
            hexLocation.Location = new System.Drawing.Point(450, 95);
            nameSize.Location = new System.Drawing.Point(450, 30);
            saved.Location = new System.Drawing.Point(450, 150);
            savebtn.Location = new System.Drawing.Point(450, 120);
            spriteBox.Location = new System.Drawing.Point(520, 150);
            for (int i = 0; i < 6; i++)
            {
                // The six tiles stack vertically, 8 pixels apart.
                portraitBoxes[i].Location = new System.Drawing.Point(510, 380 + (i * 8));
            }



            // Add controls
            this.Controls.Add(unAnShaAbleCheckBox);
            this.Controls.Add(unBilletableCheckBox);
            this.Controls.Add(nameText);
            this.Controls.Add(strText);
            this.Controls.Add(intText);
            this.Controls.Add(agiText);
            this.Controls.Add(region);
            this.Controls.Add(sprite);
            this.Controls.Add(spriteC);
            this.Controls.Add(enemyDP);
            this.Controls.Add(enemySold);
            this.Controls.Add(allySold);
            this.Controls.Add(highTac);
            for (int i = 0; i < 6; i++)
            {
                this.Controls.Add(portVals[i]);
            }
            this.Controls.Add(portBG);

            this.Controls.Add(hexLocation);
            this.Controls.Add(nameSize);
            this.Controls.Add(saved);
            this.Controls.Add(savebtn);
            this.Controls.Add(spriteBox);
            for (int i = 0; i < 6; i++)
            {
                this.Controls.Add(portraitBoxes[i]);
            }

            // Other labels
            labels = new Label[13];
            // Twelve captions follow the 30-pixel rows; the thirteenth, for the background, sits
            // at y 445 next to portBG at 440.
            for (int i = 0; i < 12; i++)
            {
                Label l = new Label();
                l.Text = actLabel[i];
                l.Location = new Point(270, 55 + (i * 30));
                labels[i] = l;
                this.Controls.Add(l);
            }

            Label auxlabel = new Label();
            auxlabel.Text = actLabel[12];
            auxlabel.Location = new Point(270, 445);
            labels[12] = auxlabel;
            this.Controls.Add(auxlabel);
        }





        /// <summary>
        /// Copies the two restriction lists from the ROM; each entry is a pointer-table index
        /// matched against an officer's index range, and 0 counts as a free entry.
        /// </summary>
        private void PopulateOfficerRestrictions(byte[] entireRom)
        {
            for (int i = 0; i < 8; i++)
            {
                unAnShaAbleOfficers.Add(entireRom[unAnShaAbleStartPoint + i]);
            }
            for (int i = 0; i < 7; i++)
            {
                unBilletableOfficers.Add(entireRom[unBilletableStartPoint + i]);
            }
        }

        /// <summary>
        /// Copies the selected officer into every control. The portrait handlers are detached while
        /// the six values and the background are set, then the portrait is drawn once by the direct
        /// call.
        /// </summary>
        private void list_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (offList.SelectedItem != null)
            {
                Officer o = (Officer)offList.SelectedItem;
                nameText.Text = o.Name;

                strText.Text = o.STR.ToString();
                intText.Text = o.INT.ToString();
                agiText.Text = o.AGI.ToString();
                region.SelectedItem = o.RERegion;
                // Detaching with a new delegate works because delegates with the same target and
                // method compare equal. Both handlers stay off while the two selections are set, and
                // the sprite is drawn once by the direct call below, even when neither index changed.
                sprite.SelectedIndexChanged -= new EventHandler(sprite_SelectedIndexChanged);
                sprite.SelectedItem = o.Sprite;

                sprite.SelectedIndexChanged += new EventHandler(sprite_SelectedIndexChanged);
                spriteC.SelectedIndexChanged -= new EventHandler(sprite_SelectedIndexChanged);
                spriteC.SelectedItem = o.SpriteColor_AP;
                spriteC.SelectedIndexChanged += new EventHandler(sprite_SelectedIndexChanged);
                sprite_SelectedIndexChanged(this, null);
                enemyDP.SelectedItem = o.Enemy_DP;
                enemySold.SelectedItem = o.Soldiers_As_Enemy;
                allySold.SelectedItem = o.Soldiers_As_Ally;
                highTac.SelectedItem = o.HighestTactic;

                byte[] porTemp = o.Portrait;
                if (porTemp.Length < 6)
                {
                    MessageBox.Show("This officer has an invalid portrait declaration.");
                }
                portBG.SelectedIndexChanged -= new EventHandler(portVal_SelectedIndexChanged);
                portBG.SelectedItem = o.Portrait_BG;
                portBG.SelectedIndexChanged += new EventHandler(portVal_SelectedIndexChanged);
                for (int i = 0; i < 6; i++)
                {
                    portVals[i].SelectedIndexChanged -= new EventHandler(portVal_SelectedIndexChanged);
                    portVals[i].SelectedItem = porTemp[i].ToString("X2");
                    portVals[i].SelectedIndexChanged += new EventHandler(portVal_SelectedIndexChanged);
                }
                portVal_SelectedIndexChanged(this, null);

                hexLocation.Text = String.Format(hexLocFormatString, o.HexPointerValue);
                nameSize.Text = "Total Space left: " + numSpaces.ToString();
                saved.Text = "";

                const byte ZERO = 0;
                unAnShaAbleCheckBox.Checked = ListContainsByteRange(unAnShaAbleOfficers, o);
                unBilletableCheckBox.Checked = ListContainsByteRange(unBilletableOfficers, o);
                // A check box can be changed only when the officer is already listed or the list
                // still has a free 0 entry to take.
                unAnShaAbleCheckBox.Enabled = unAnShaAbleCheckBox.Checked || unAnShaAbleOfficers.Contains(ZERO);
                unBilletableCheckBox.Enabled = unBilletableCheckBox.Checked || unBilletableOfficers.Contains(ZERO);
                // Officers at ROM positions 0 to 3 and 161 cannot be saved and are always shown as
                // unrestricted.
                if (officers.IndexOf(o) < 4 || officers.IndexOf(o) == 161)
                {
                    savebtn.Enabled = false;
                    unAnShaAbleCheckBox.Checked = false;
                    unAnShaAbleCheckBox.Enabled = false;
                    unBilletableCheckBox.Checked = false;
                    unBilletableCheckBox.Enabled = false;
                }
                else
                {
                    savebtn.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Frees the previous bitmap before loading the new file, and sizes the box to the image.
        /// </summary>
        void displaySprite(String path)
        {
            if (spriteimg != null)
            {
                spriteimg.Dispose();
            }
            spriteimg = new Bitmap(path);
            spriteBox.ClientSize = spriteimg.Size;
            spriteBox.Image = spriteimg;
            spriteBox.Show();
        }

        /// <summary>
        /// Frees the current bitmap and hides the box instead of drawing an empty image.
        /// </summary>
        void displayBlankSprite()
        {
            if (spriteimg != null)
            {
                spriteimg.Dispose();
            }
            spriteBox.Hide();
        }

        /// <summary>
        /// Expects 12 hex characters, two per tile; tile i loads the portraits file named after its
        /// pair, so 0A1B2C3D4E5F loads output0A_8x8.png, then output1B_8x8.png and so on. If any
        /// file fails to load, all tiles are hidden and the rest are not loaded.
        /// </summary>
        void displayPortrait(String portVals)
        {

            for (int i = 0; i < 6; i++)
            {
                string portTemp = portVals.Substring(i * 2, 2);
                if (portraitImgs[i] != null)
                {
                    portraitImgs[i].Dispose();
                }
                if (portraitBoxes[i].BackgroundImage != null)
                {
                    portraitBoxes[i].BackgroundImage.Dispose();
                }

                string pPath = Application.StartupPath + "/portraits/output" + portTemp + "_8x8.png";
                try
                {
                    portraitImgs[i] = new Bitmap(pPath);

                }
                catch (Exception)
                {
                    MessageBox.Show("Error loading portrait image: " + pPath);
                    displayBlankPortrait();
                    return;
                }
                portraitBoxes[i].ClientSize = portraitImgs[i].Size;
                // Background 0 shows only the background image, without the tile; the background
                // below is set in both cases.
                if (portBG.SelectedIndex == 0)
                {
                    portraitBoxes[i].Image = null;
                }
                else
                {
                    portraitBoxes[i].Image = portraitImgs[i];
                }
                portraitBoxes[i].BackgroundImage = SelectBackgroundImage();
                portraitBoxes[i].Show();
            }

        }

        /// <summary>
        /// Each call loads a new bitmap, which displayPortrait disposes when that tile is drawn
        /// again.
        /// </summary>
        System.Drawing.Image SelectBackgroundImage()
        {
            string backgroundPath = Application.StartupPath + "/portraits/" + portBackgrounds[portBG.SelectedIndex] + ".png";
            return new Bitmap(backgroundPath);
        }
        
            
        void displayBlankPortrait()
        {
            for (int i = 0; i < 6; i++)
            {
                if (portraitImgs[i] != null)
                {
                    portraitImgs[i].Dispose();
                }
                portraitBoxes[i].Hide();
            }
        }

        /// <summary>
        /// Validates every text field first and reports all errors together; nothing changes unless
        /// all checks pass. Then it copies the controls into the selected Officer and updates the
        /// two restriction lists.
        /// </summary>
        private void savebtn_Click(object sender, EventArgs e)
        {
            String errorMsg = "";
            Officer o = (Officer)(offList.SelectedItem);
            // Nothing is selected before a ROM is opened, or once a sort has refilled the list.
            if (o == null)
            {
                return;
            }
            if (!checkName(nameText.Text))
            {
                errorMsg += "Name contains invalid characters.\nValid characters are aA-zZ, 1-9 and ,/*'";
            }
            if (!byteCheck(strText.Text))
            {
                errorMsg += "STR size is too big.\n";
            }
            if (!byteCheck(intText.Text))
            {
                errorMsg += "INT size is too big.\n";
            }
            if (!byteCheck(agiText.Text))
            {
                errorMsg += "AGI size is too big.\n";
            }
            // A longer name takes its bytes from the free space before 0x33EE0.
            if (nameText.Text.Length - o.Name.Length > numSpaces)
            {
                // For example, with numSpaces at 3, a name going from 5 to 9 characters needs 4
                // more bytes and is refused.
                errorMsg += "Name is too long for the space left.\n";
            }

            if (!errorMsg.Equals(""))
            {
                MessageBox.Show(errorMsg);
                return;
            }

            // Pointers must shift while o.Name still holds the old name, since the length
            // difference gives the shift.
            if (nameText.Text.Length != o.Name.Length)
            {
                updateOfficerPoints(o, o.Name, nameText.Text);
            }
            o.Name = nameText.Text;
            o.STR = int.Parse(strText.Text);
            o.INT = int.Parse(intText.Text);
            o.AGI = int.Parse(agiText.Text);
            o.RERegion = (Code)region.SelectedItem;
            o.Sprite = (Code)sprite.SelectedItem;
            o.SpriteColor_AP = (Code)spriteC.SelectedItem;
            o.Enemy_DP = (Code)enemyDP.SelectedItem;
            o.Soldiers_As_Enemy = (Code)enemySold.SelectedItem;
            o.Soldiers_As_Ally = (Code)allySold.SelectedItem;
            o.HighestTactic = (Code)highTac.SelectedItem;

            byte[] portBytes = new byte[6];
            string[] portConv = new string[6];
            for (int i = 0; i < 6; i++)
            {
                // Each box holds the X2 text, which is converted back to a byte here.
                portConv[i] = portVals[i].SelectedItem.ToString();
                try
                {
                    portBytes[i] = Convert.ToByte(portConv[i], 16);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error during save - portraits - " + ex.Message);
                }
            }
            o.Portrait = portBytes;
            o.Portrait_BG = (Code)portBG.SelectedItem;

            const byte ZERO = 0;
            if (unAnShaAbleCheckBox.Checked)
            {
                // Adding replaces the first free 0 entry and appends the officer's first table
                // index at the end; with index 1A, 05 00 00 00 00 00 00 00 becomes 05 00 00 00 00
                // 00 00 1A.
                if (!ListContainsByteRange(unAnShaAbleOfficers, o))
                {
                    if (unAnShaAbleOfficers.Contains(ZERO))
                    {
                        unAnShaAbleOfficers.Remove(ZERO);
                        unAnShaAbleOfficers.Add(Byte.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber));
                    }
                    else
                    {
                        MessageBox.Show("Unable to update An-Sha immune list; list was full.");
                        unAnShaAbleCheckBox.Checked = false;
                    }
                }
            }
            else
            {
                // Removing clears every index in the officer's range, then pads with 0 back to 8
                // entries.
                if (ListContainsByteRange(unAnShaAbleOfficers, o))
                {
                    RemoveByteRangeFromList(unAnShaAbleOfficers, o, 8);
                }
            }

            if (unBilletableCheckBox.Checked)
            {
                if (!ListContainsByteRange(unBilletableOfficers, o))
                {
                    if (unBilletableOfficers.Contains(ZERO))
                    {
                        unBilletableOfficers.Remove(ZERO);
                        unBilletableOfficers.Add(Byte.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber));
                    }
                    else
                    {
                        MessageBox.Show("Unable to update Billeting-forbidden list; list was full.");
                        unBilletableCheckBox.Checked = false;
                    }
                }
            }
            else
            {
                if (ListContainsByteRange(unBilletableOfficers, o))
                {
                    RemoveByteRangeFromList(unBilletableOfficers, o, 7);
                }
            }

            saved.Text = "Saved.";
        }

        /// <summary>
        /// Every character must be a key in revalphatable, the same table charToByte reads; an
        /// empty name passes.
        /// </summary>
        bool checkName(String name)
        {
            for (int i = 0; i < name.Length; i++)
            {
                String temp = name[i].ToString();
                if (!revalphatable.Contains(temp))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the stored pointer of every record after the edited one by the change in name
        /// length, then moves the non-officer pointers the same way, and spends numSpaces. Each
        /// pointer is a low byte with a separate high byte; a low byte that passes 0xFF or drops
        /// below 0 wraps and carries into the high byte. For example, low byte 0xFE plus 3 gives
        /// 0x01 and the high byte goes up by 1.
        /// </summary>
        void updateOfficerPoints(Officer o, String oldname, String newname)
        {
            int diff = newname.Length - oldname.Length;
            int whereOff = officers.IndexOf(o);
            if (whereOff > 161)
            {
                whereOff++;
            }
            // Only records after the edited one move; the edited record keeps its address.
            for (int i = whereOff + 1; i < officers.Count; i++)
            {
                Officer curOff = (Officer)officers[i];
                int cur = curOff.Pointer;
                cur += diff;
                if (cur > 0xFF)
                {
                    cur -= 0x100;
                    int cur2 = curOff.Point_Pointer;
                    cur2++;
                    // Convert.ToByte throws if the high byte would leave the range 0 to 255.
                    curOff.Point_Pointer = Convert.ToByte(cur2);
                }
                if (cur < 0)
                {
                    cur += 0x100;
                    int cur2 = curOff.Point_Pointer;
                    cur2--;
                    curOff.Point_Pointer = Convert.ToByte(cur2);
                }
                curOff.Pointer = Convert.ToByte(cur);
            }
            int start = (whereOff + 1) - officers.Count;
            if (start <= 0)
            {
                start = 0;
            }
            for (int i = start; i < nonOffPoints.Count; i++)
            {
                int ct1 = (byte)nonOffPoints[i];
                ct1 += diff;
                if (ct1 > 0xFF)
                {
                    ct1 -= 0x100;
                    int ct2 = (byte)nonOffPointsmk2[i];
                    ct2 += 1;
                    nonOffPointsmk2[i] = Convert.ToByte(ct2);
                }
                if (ct1 < 0)
                {
                    ct1 += 0x100;
                    int ct2 = (byte)nonOffPointsmk2[i];
                    ct2 -= 1;
                    nonOffPointsmk2[i] = Convert.ToByte(ct2);
                }
                nonOffPoints[i] = Convert.ToByte(ct1);
            }
            numSpaces -= diff;
        }

        /// <summary>
        /// Stats are stored in one byte each, hence the range 0-255. Text that is not a number fails.
        /// </summary>
        bool byteCheck(String input)
        {
            int s;
            return (int.TryParse(input, out s) && s <= 255 && s >= 0);
        }

        /// <summary>
        /// Returns an empty string when the input is exactly six two-digit hex values, otherwise
        /// the message to show.
        /// </summary>
        string chexHex(string input)
        {
            if (input.Length != 12)
            {
                return ("Please enter portrait values in hex format.\nThere need to be 6 distinct hex values.");
            }
            String[] o = new String[6];
            for (int i = 0; i < 6; i++)
            {
                o[i] = input.Substring(i * 2, 2);
                try
                {
                    Convert.ToByte(o[i], 16);
                }
                catch
                {
                    return ("Please format the inputs for portrait values properly.\nThey need to be hex values, like 1A, D3, or 28.");
                }
            }
            return "";
        }

        /// <summary>
        /// The lookup tables read from files are not reset here, so placeholder codes added while
        /// parsing one ROM remain when the next is loaded.
        /// </summary>
        void clearAllValues()
        {
            officers.Clear();
            offList.Items.Clear();
            strText.Clear();
            officers.Clear();
            dupetable.Clear();
            junkAfterOffs.Clear();
            nonOffPoints.Clear();
            nonOffPointsmk2.Clear();
            numSpaces = 0;
            spriteList.Clear();
            dpList.Clear();
            soldList.Clear();
            enemyDP.Items.Clear();
            enemySold.Items.Clear();
            allySold.Items.Clear();
            hexLocation.Text = String.Empty;
            highTac.Items.Clear();
            intText.Clear();
            junkAfterOffs.Clear();
            nameText.Clear();
            // The portrait values are reset while portBG still has its selection, since each
            // reset redraws with the selected background.
            for (int i = 0; i < 6; i++)
            {
                portVals[i].SelectedIndex = 0;
            }
            portBG.Items.Clear();
            unAnShaAbleOfficers.Clear();
            unBilletableOfficers.Clear();
            displayBlankPortrait();
            region.Items.Clear();
            savebtn.Enabled = false;
            saved.Text = String.Empty;
            sprite.Items.Clear();
            spriteC.Items.Clear();
            strText.Clear();
            agiText.Clear();
        }

        /// <summary>
        /// The reverse table maps a character to its hex code as text, parsed here with base 16; a
        /// character missing from the table throws.
        /// </summary>
        public byte charToByte(char c)
        {
            String cString = c.ToString();
            String h = revalphatable[cString].ToString();
            return Convert.ToByte(h, 16);
        }

        /// <summary>
        /// Rewrites entireRom in place and then saves it. Records are written back to back from
        /// startPoint, so a renamed officer moves all later records, which updateOfficerPoints has
        /// already matched in the stored pointers. The area after the last record gets
        /// junkAfterOffs and then zeros up to 0x33EE0.
        /// </summary>
        private void export_Click(Object sender, EventArgs e)
        {
            String outpath = "";
            SaveFileDialog sfd = new SaveFileDialog();
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                outpath = sfd.FileName;
                if (entireRom != null)
                {
                    int cur = startPoint;
                    for (int i = 0; i < 161; i++)
                    {
                        byte[] temparr = ((Officer)officers[i]).ToBytes();
                        for (int j = 0; j < temparr.Length; j++)
                        {
                            entireRom[cur + j] = temparr[j];
                        }
                        cur += temparr.Length;
                    }
                    // Leaves the 5 bytes before officer 161's record untouched, just as
                    // parseAllOfficers skips them.
                    cur += 5;
                    for (int i = 161; i < officers.Count; i++)
                    {
                        byte[] temparr = ((Officer)officers[i]).ToBytes();
                        for (int j = 0; j < temparr.Length; j++)
                        {
                            entireRom[cur + j] = temparr[j];
                        }
                        cur += temparr.Length;
                    }
                    for (int i = 0; i < junkAfterOffs.Count; i++)
                    {
                        entireRom[cur + i] = (byte)junkAfterOffs[i];
                    }
                    cur += junkAfterOffs.Count;
                    // Zero-filling to 0x33EE0 also clears bytes left over from longer records when
                    // names got shorter.
                    for (int i = cur; i < 0x33EE0; i++)
                    {
                        entireRom[i] = 0;
                    }
                    // The pointer table and the restriction lists come last; the lists must still
                    // hold 8 and 7 entries.
                    updateOfficerPointers();
                    for (int i = 0; i < 8; i++)
                    {
                        entireRom[unAnShaAbleStartPoint + i] = unAnShaAbleOfficers[i];
                    }
                    for (int i = 0; i < 7; i++)
                    {
                        entireRom[unBilletableStartPoint + i] = unBilletableOfficers[i];
                    }
                }
                // With no ROM loaded, entireRom is null, so Write throws, the error is shown, and
                // the newly created file is left empty.
                var outputStream = new FileStream(outpath, FileMode.Create);
                try
                {
                    BinaryWriter bw = new BinaryWriter(outputStream);
                    bw.Write(entireRom);
                    MessageBox.Show("ROM written successfully.");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error during writing; to wit,\n" + ex.ToString());
                }
                finally
                {
                    outputStream.Close();
                }
            }
        }

        /// <summary>
        /// Joins the six selected X2 values into the 12-character string that displayPortrait
        /// splits; it also runs when the background changes.
        /// </summary>
        void portVal_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // With no background selected, as before an officer is shown, there is nothing to draw.
            if (portBG.SelectedIndex < 0)
            {
                return;
            }
            String porString = String.Empty;
            for (int i = 0; i < 6; i++)
            {
                porString += portVals[i].SelectedItem.ToString();
            }
            displayPortrait(porString);
        }

        /// <summary>
        /// Sorting only reorders offList, and the officers list keeps ROM order; clearing the items
        /// drops the selection, so the fields keep the last officer shown.
        /// </summary>
        void sortByName_Click(object sender, EventArgs e)
        {
            ArrayList al = new ArrayList();
            foreach (object o in offList.Items)
            {
                al.Add(o);
            }
            al.Sort(new NameComparer());
            offList.Items.Clear();
            for (int i = 0; i < al.Count; i++)
            {
                offList.Items.Add(al[i]);
            }
        }

        /// <summary>
        /// Same as sortByName_Click, but ordered by HexComparer.
        /// </summary>
        void sortByHex_Click(object sender, EventArgs e)
        {
            ArrayList al = new ArrayList();
            foreach (object o in offList.Items)
            {
                al.Add(o);
            }
            al.Sort(new HexComparer());
            offList.Items.Clear();
            for (int i = 0; i < al.Count; i++)
            {
                offList.Items.Add(al[i]);
            }
        }

        /// <summary>
        /// Format puts the version at {0} and a line break at each {1}.
        /// </summary>
        void about_Click(object sender, EventArgs e)
        {
            const String message = "Destiny of an Editor Version {0}.{1}"
                + "Created by Calvezo (www.calvezo.example){1}"
                + "The latest stable version is available at www.calvezo.example and www.romhacking.net.{1}"
                + "Beta versions are available on the www.fanforum.example forums.{1}"
                + "Many thanks to Alex and the other FanForum forum members for testing and advice.{1}"
                + "Thanks to Alex and Starfall (of the GameFAQs forums) for finding interesting pieces of data.";
            MessageBox.Show(String.Format(message, Version, Environment.NewLine), "About DoaE");
        }

        /// <summary>
        /// Writes the pointer table from 0x32613, starting with officer 2, with the low byte at
        /// each entry and the high byte 0x100 after it. An officer with repeats gets that many
        /// extra copies right after its entry; for example, dupetable[5] = 2 fills three entries.
        /// </summary>
        void updateOfficerPointers()
        {
            int cur = 0x32613;
            for (int i = 2; i < officers.Count; i++)
            {
                Officer o = (Officer)officers[i];
                entireRom[cur] = o.Pointer;
                entireRom[cur + 0x100] = o.Point_Pointer;
                cur++;
                // From officer 161 on, the repeat count is read under the previous officer's
                // index.
                if (i < 161)
                {
                    if (dupetable.ContainsKey(i))
                    {
                        int dupecount = (int)dupetable[i];
                        for (int j = 0; j < dupecount; j++)
                        {
                            entireRom[cur] = o.Pointer;
                            entireRom[cur + 0x100] = o.Point_Pointer;
                            cur++;
                        }
                    }
                }
                else
                {
                    if (dupetable.Contains(i - 1))
                    {
                        int dupecount = (int)dupetable[i - 1];
                        for (int j = 0; j < dupecount; j++)
                        {
                            entireRom[cur] = o.Pointer;
                            entireRom[cur + 0x100] = o.Point_Pointer;
                            cur++;
                        }
                    }
                }
            }
            // The non-officer pointers are written directly after the last officer entry and its
            // repeats.
            for (int i = 0; i < nonOffPoints.Count; i++)
            {
                entireRom[cur] = (byte)nonOffPoints[i];
                entireRom[cur + 0x100] = (byte)nonOffPointsmk2[i];
                cur++;
            }
        }

        /// <summary>
        /// Builds sprites/&lt;color folder&gt;/&lt;sprite byte&gt;.gif under the startup path; for
        /// example, color 0x45 and sprite 0x1C give sprites/BW/1C.gif. A missing file hides the
        /// sprite instead of failing.
        /// </summary>
        void sprite_SelectedIndexChanged(Object Sender, EventArgs e)
        {
            // No sprite is selected until an officer is shown.
            if (sprite.SelectedItem == null)
            {
                return;
            }
            string path = Application.StartupPath + "/sprites/" + GetSelectedSpriteColor() + "/" + ((Code)sprite.SelectedItem).Byte.ToString("X2") + ".gif"; 
            try
            {
                if (File.Exists(path))
                {
                    displaySprite(path);
                }
                else
                {
                    displayBlankSprite();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure loading selected sprite " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the color byte to a folder by range: 0x00-0x13, 0x40-0x53, 0x80-0x93 and 0xC0-0xD3,
        /// each 0x14 codes at the start of a 0x40 block. Any other code, or no selection, gives an
        /// empty folder name.
        /// </summary>
        private string GetSelectedSpriteColor()
        {
           if (spriteC.SelectedItem != null)
           {
               Code selection = spriteC.SelectedItem as Code;
               byte colorByte = selection.Byte;
               if (colorByte <= 0x13)
               {
                   return "RW";
               }
               if (colorByte >= 0x40 && colorByte <= 0x53)
               {
                   return "BW";
               }
               if (colorByte >= 0x80 && colorByte <= 0x93)
               {
                   return "GB";
               }
               if (colorByte >= 0xC0 && colorByte <= 0xD3)
               {
                   return "GP";
               }
           }
            return string.Empty;
        }

        /// <summary>
        /// Tests every table index the officer occupies, from HexPointerValue to HexPointerMaxValue
        /// inclusive; for example, 1A to 1C tests 1A, 1B and 1C.
        /// </summary>
        private bool ListContainsByteRange(List<byte> list, Officer o)
        {
            int range = int.Parse(o.HexPointerMaxValue, System.Globalization.NumberStyles.HexNumber) - int.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber);
            byte initialValue = byte.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber);

            for (byte i = initialValue; i <= initialValue + range; ++i)
            {
                if (list.Contains(i))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// List.Remove drops one occurrence per index, and the zero padding afterwards restores
        /// maxCount entries so that export can write them all.
        /// </summary>
        private void RemoveByteRangeFromList(List<byte> list, Officer o, int maxCount)
        {
            int range = int.Parse(o.HexPointerMaxValue, System.Globalization.NumberStyles.HexNumber) - int.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber);
            byte initialValue = byte.Parse(o.HexPointerValue, System.Globalization.NumberStyles.HexNumber);

            for (byte i = initialValue; i <= initialValue + range; ++i)
            {
                if (list.Contains(i))
                {
                    list.Remove(i);
                }
            }

            while (list.Count < maxCount)
            {
                list.Add(0);
            }
        }

        /// <summary>
        /// Reads officer pointers from 0x32612, starting with officer 1, taking each low byte and
        /// the high byte 0x100 later. A low byte equal to the one before is a repeat and is
        /// skipped, in the same way loadPointers counts repeats. Officer 0 gets no pointer bytes
        /// here.
        /// </summary>
        private void assignPointers(byte[] rom)
        {
            int romLoc = 0x32612;
            int romLoc2 = romLoc + 0x100;
            int curOff = 1;
            byte prev = 0;
            while (romLoc < 0x326EA && curOff < officers.Count)
            {

                byte curByte = rom[romLoc];
                byte curByte2 = rom[romLoc2];
                if (curByte.Equals(prev))
                {
                    romLoc++;
                    romLoc2 = romLoc + 0x100;
                    prev = curByte;
                    continue;
                }
                
                Officer o = (Officer)officers[curOff];
                curOff++;
                o.Pointer = curByte;
                o.Point_Pointer = curByte2;
                romLoc++;
                romLoc2 = romLoc + 0x100;
                prev = curByte;
            }
            // Entries left before 0x32700 are kept so that updateOfficerPointers can write them
            // back after the officer entries.
            for (int i = romLoc; i < 0x32700; i++)
            {
                nonOffPoints.Add(rom[i]);
                nonOffPointsmk2.Add(rom[i + 0x100]);
            }
        }

        /// <summary>
        /// A missing or unreadable icon file is ignored, and the form keeps its default icon.
        /// </summary>
        void InitializeComponent()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Destiny of an Editor";
            this.Name = "MainForm";
            try
            {
                this.Icon = new System.Drawing.Icon("icon2.ico", 16, 16);
            }
            catch
            {

            }
        }
    }
}
