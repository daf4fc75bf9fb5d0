/*
 * Sets up the main editing window and connects its panels, dialogs, printing and saved settings.
 * The constructor creates the control panels, the text bank, the text panel and the menus, in that
 * order; then it builds the design panel and finally turns design mode off, which runs the mode
 * handler and switches to the editing layout. Menu handlers share state with the other panels
 * through the static theMyForm reference and through papersize, printername, linecolor and the
 * edited flag. The File menu reads and writes a comma- and semicolon-delimited file format and
 * plain text. It also keeps the printer, paper size and orientation in current-user registry keys
 * and pages print jobs. The Mode, Font and Color menus switch layouts and redraw the panels.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;


/// <summary>
/// Main window, and the shared hub that other panels reach through theMyForm. Several fields are
/// public so those panels can read menu check states and layout limits.
/// </summary>
public class MyForm : Form
{
    //===========================================================================
    private MenuStrip mainMenu;

    /// <summary>
    /// Orientation text read from the registry in doMenuFile and passed to bool.Parse in
    /// doMenuMode, so it must hold a bool.ToString value such as "True" or "False".
    /// </summary>
    private string strlandscapefinit;
    /// <summary>
    /// When checked, the paper size items show PaperSize.ToString() instead of the bare paper name.
    /// </summary>
    public ToolStripMenuItem menu_File_Precise;
    public ToolStripMenuItem menu_File_Printer;
    /// <summary>
    /// When checked, the paper width and height are swapped in paperwidthmm/paperheightmm, and
    /// printing uses landscape.
    /// </summary>
    public  ToolStripMenuItem menu_File_Swapdir;
    public ToolStripMenuItem menu_Mode;
    public ToolStripMenuItem menu_Mode_Design;
    public ToolStripMenuItem menu_Mode_Vertical;
    /// <summary>
    /// Created only when vertical writing is switched on and removed from the menu again when it is
    /// switched off, so it can be null; callers check for that.
    /// </summary>
    public ToolStripMenuItem menu_Mode_Bag;
    public ToolStripMenuItem menu_Font;
    public ToolStripMenuItem menu_Color;

    /// <summary>
    /// Values stored by setSAST and returned by getSA/getST with no conversion.
    /// </summary>
    decimal SA;
    decimal ST;
    public int getNT()
    {
        return _NT;
    }

    public int getNA()
    {
        return _NA;
    }

    public decimal getSA()
    {
        return SA;
    }

    public decimal getST()
    {
        return ST;
    }

    /// <summary>
    /// Assigned in the constructor; setNANT goes through this reference rather than this.
    /// </summary>
    public static MyForm theMyForm;

    //===========================================================================
    public TextBank textbank;
    /// <summary>
    /// Created after the menus are built, so menu handlers that can run earlier check it for null.
    /// </summary>
    public DesignPanel panele;
    public TextPanel textpanel;
    public ControlPanel controlPanel; // テキストコントロールパネル
    public ControlPanel2 controlPanel2; // ヘッド状態コントロールパネル
    private EndPanel endpanel;
    /// <summary>
    /// Last path used; it seeds the file dialogs. open, openplane and saveplane update it, but save
    /// does not.
    /// </summary>
    private string filename;
    const string titlesuffix="楽しい内容証明";
    /// <summary>
    /// Set together with _NT only through setNANT, which also reflows the text.
    /// </summary>
    private int _NA = 0;
    private int _NT = 0;

    /// <summary>
    /// I-beam style cursors drawn in the constructor; the overlay panel switches between them when
    /// the writing direction changes.
    /// </summary>
    public Cursor cursorvert;
    public Cursor cursorhoriz;
    /// <summary>
    /// Each of the three keys stores a single value named "string".
    /// </summary>
    RegistryKey regprintername;
    RegistryKey regpapersize;
    RegistryKey reglandscapef;

    //--------------------------------------------------------------------------->
    public void setNANT(int NAtf, int NTtf)
    {
        // Stores both values, then reruns textbank.Step2 so the text is laid out again with them.
        _NA = NAtf;
        _NT = NTtf;
	
        // The control panels are created before textbank, so calls that arrive before the
        // constructor assigns textbank skip the reflow.
        if (theMyForm.textbank != null)
        {
            theMyForm.textbank.Step2();
        }
    }

    /// <summary>
    /// prdefo and psdefo are the fallbacks used when the registry holds no value. psdefo has the
    /// same shape as PaperSize.ToString(), so it can be compared with that string directly.
    /// </summary>
    string prdefo;
    string printernametoset;
    string psdefo;
    string strpapersizetoset;

    /// <summary>
    /// Lets OnActivated do its sizing work only on the first activation.
    /// </summary>
    private int activationsleft = 1;

    //--------------------------------------------------------------------------->
    public int minimulwidth = 0;
    public int minimulheight = 0;

    //--------------------------------------------------------------------------->
    private void Renderer()
    {
        textpanel.DesignHoriz(null, 2, 4);

        textpanel.ContinuHoriz(null, 1  , 1);

        textpanel.DesignHoriz(null, 2, 4);
    }

    public void setSAST(decimal SAtf, decimal STtf)
    {
        SA = SAtf;
        ST = STtf;
    }

    /// <summary>
    /// Width and height are in hundredths of an inch (827 x 1169 is A4). The setter redraws the
    /// design panel only in design mode. The null check covers assignments made while the File menu
    /// is still being built, before the Mode menu exists.
    /// </summary>
    private PaperSize _papersize = new PaperSize("A4", 827, 1169);
    public PaperSize papersize
    {
        get { return _papersize; }
        set
        {
            _papersize = value;
            if (menu_Mode_Design != null && menu_Mode_Design.Checked)
            {
                panele.onsizechanged();
                panele.Invalidate();
            }
        }
    }

    private bool hascap = false;
    /// <summary>
    /// Converts hundredths of an inch to millimetres: 827 * 0.254 gives about 210.06 mm. When the
    /// orientation is swapped, the height is returned instead (1169 gives about 296.9 mm).
    /// </summary>
    public float paperwidthmm
    {
        get
        {
            if (!menu_File_Swapdir.Checked)
                return _papersize.Width * 0.254f;
            else
                return _papersize.Height * 0.254f;
        }
    }

    /// <summary>
    /// Mirror of paperwidthmm: returns the height unless the orientation is swapped.
    /// </summary>
    public float paperheightmm
    {
        get
        {
            if (!menu_File_Swapdir.Checked)
                return _papersize.Height * 0.254f;
            else
                return _papersize.Width * 0.254f;
        }
    }

    //--------------------------------------------------------------------------->
    void on_menu_File_Precise_CheckedChanged(object o, EventArgs e)
    {
        this.Cursor = Cursors.WaitCursor;

        foreach (ToolStripMenuItem item1 in menu_File_Printer.DropDownItems)
        {
            bool bprd = false;
            // if boxitem1 = chosen printer
            PrinterSettings pps1 = (PrinterSettings)hsettingbyitempr[item1];
            string ppsname1 = pps1.PrinterName;
            if (ppsname1 == printername)
            {
                bprd = true;
            }

            foreach (ToolStripMenuItem item in item1.DropDownItems)
            {
                PaperSize ppsz = (PaperSize)hsizebyitempp[item];
                string ppsnov = ppsz.PaperName;
                string ppsnox = ppsz.ToString();

                // Only a checked item under the current printer changes papersize. If several
                // paper items are checked under it, the last one visited wins.
                if (bprd && item.Checked)
                    papersize = ppsz;

                if (menu_File_Precise.Checked)
                {
                    ppsnov = ppsnox;
                }
                item.Text = ppsnov;
            }
        }

        this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Lookup tables filled in doMenuFile: printer item to PrinterSettings, paper item to its
    /// parent printer item, and paper item to PaperSize.
    /// </summary>
    Hashtable hsettingbyitempr = new Hashtable();
    Hashtable hitemprbyitempp = new Hashtable();
    Hashtable hsizebyitempp = new Hashtable();
    string printername = "";

    /// <summary>
    /// Takes the printer name from the clicked item's text and unchecks every other printer;
    /// CheckOnClick has already toggled the clicked one. The first checked paper item under it then
    /// becomes papersize. If none is checked, papersize stays as it was.
    /// </summary>
    private void Eachprinter_Click(object sender, EventArgs e)
    {
        ToolStripMenuItem xitem = (ToolStripMenuItem)sender;
        printername = xitem.Text;
        foreach (ToolStripMenuItem item in menu_File_Printer.DropDownItems)
        {
            if (item != xitem)
                item.Checked = false;
        }

        foreach (ToolStripMenuItem item in xitem.DropDownItems)
        {
            if (item.Checked)
            {
                papersize = (PaperSize)hsizebyitempp[item];
                break;
            }
        }
    }
    /// <summary>
    /// Checked by open, openplane and Dispose before they replace or drop the text. Successful
    /// loads and saves reset it to false.
    /// </summary>
    public bool edited = false;


    /// <summary>
    /// Path read by parsebytes; an empty value makes parsebytes return an empty string.
    /// </summary>
    public string filenameactive = "";

    /// <summary>
    /// Loads a file written by save. It offers to save pending edits, reads the whole file with the
    /// system default encoding and rejects text whose header doesn't match. It then splits the
    /// header fields and applies them to the menus, combos and panels before reflowing.
    /// </summary>
    private void open(object o, EventArgs e)
    {
	    if (edited)
	    {
		    DialogBoxCheckRetain dbcr = new DialogBoxCheckRetain("ここまでの編集は保存しますか？");
		    DialogResult result0 = dbcr.ShowDialog();
            if (result0 == DialogResult.OK)
            {
                save(null, null);
            }
	    }
    	
        OpenFileDialog dlg = new OpenFileDialog();

        dlg.FileName = filename;
        dlg.Filter = "jct files (*.jct)|*.jct|txt files (*.txt)|*.txt|All files (*.*)|*.*";
        dlg.FilterIndex = 1;
        dlg.RestoreDirectory = true;
        DialogResult result = dlg.ShowDialog();
        // Test result.
        if (result == DialogResult.OK)
        {
            filename = dlg.FileName;
            // FileShare.None makes opening fail while another process holds the file.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader reader = new StreamReader(stream, Encoding.Default);
            strlenstat = reader.ReadToEnd();
            stream.Close();

            //--------------------------------------------------------

            if (!Regex.IsMatch(strlenstat, @"^;([^,;]*,){12};(\d\d+,)*;"))
            {
                MessageBox.Show("jctファイルではありません。");
                return;
            }
            textbank.setcursori(0);

            string strlen = strlenstat;
            // iconti starts on the leading ';'. Each nexts call reads from just past iconti up to
            // the next comma and leaves iconti on that comma.
            iconti = 0;
            string strfont = nexts(strlen);
            string strcolor = nexts(strlen);
            string strvertical = nexts(strlen);
            string strbag = nexts(strlen);
            string strswap = nexts(strlen);
            string strNA = nexts(strlen);
            string strNT = nexts(strlen);
            string strSF = nexts(strlen);
            string strSA = nexts(strlen);
            string strST = nexts(strlen);
            string strL = nexts(strlen);
            string strT = nexts(strlen);

            // After the twelfth field, iconti sits on the comma right before ";", so this call
            // returns the empty text between them. The next call then reads the run-length
            // modifier list up to the following ';'.
            nextt(strlen);
            string strmodifs = nextt(strlen);

            List<int> modifs = modifsfromstr(strmodifs);
            // Everything after the semicolon that ends the modifier list is page text, semicolons
            // included.
            string strpage = strlen.Substring(iconti + 1);

            fontselect(strfont);
            // The saved color name is looked up in hashc, the table of named colors built in the
            // constructor.
            linecolor = (Color)hashc[strcolor];
            // Setting Vertical first matters: its CheckedChanged handler creates menu_Mode_Bag,
            // which the next line needs.
            menu_Mode_Vertical.Checked = (strvertical == "True");
            if (strbag == "True" && menu_Mode_Bag != null)
                menu_Mode_Bag.Checked = true;
            menu_File_Swapdir.Checked = (strswap == "True");
            controlPanel.comboNA.SelectedItem = strNA;
            controlPanel.comboNT.SelectedItem = strNT;
            controlPanel2.comboSF.SelectedItem = strSF;
            controlPanel2.comboSA.SelectedItem = strSA;
            controlPanel2.comboST.SelectedItem = strST;
            // float.Parse uses the current culture, as does the ToString call in save that wrote
            // the value.
            panele.Lmm = float.Parse(strL);
            panele.Tmm = float.Parse(strT);
            textbank.text = strpage;
            textbank.modifs = modifs;
            if(!menu_Mode_Design.Checked)
                textpanel.prepsizeconti();
            else
                textpanel.setfontdesign();
            setColor();
            textbank.Step2();
            textpanel.Refresh();
            panele.Refresh();

            edited = false;
        }
    }

    string strlenstat = "";

    /// <summary>
    /// For ";Arial,Red," with iconti = 0, this returns "Arial" and moves iconti to 6; the next call
    /// returns "Red".
    /// </summary>
    string nexts(string strlen)
    {
        int i = strlen.IndexOf(",", iconti + 1);
        string str = strlen.Substring(iconti + 1, i - iconti - 1);
        iconti = i;
        return str;
    }

    /// <summary>
    /// Same as nexts, but stops at the next ';'.
    /// </summary>
    string nextt(string strlen)
    {
        int i = strlen.IndexOf(";", iconti + 1);
        string str = strlen.Substring(iconti + 1, i - iconti - 1);
        iconti = i;
        return str;
    }
    /// <summary>
    /// Read position shared by nexts and nextt; it always points at the last delimiter consumed.
    /// </summary>
    int iconti;

    /// <summary>
    /// Sets the text panel font name and checks only the font item whose text matches. If none
    /// matches, all font items end up unchecked.
    /// </summary>
    private void fontselect(string str)
    {
        textpanel.fontname = str;
        foreach (ToolStripMenuItem item1 in menu_Font.DropDownItems)
        {
            item1.Checked = (item1.Text == str);
        }
    }

    /// <summary>
    /// Run-length encodes the per-character modifier list. Each run becomes its value followed by
    /// the index where the run ends, then a comma. For example, [0,0,1,1,1] gives "02,15,". An
    /// empty list gives "00,", and a list starting with a non-zero value begins with a zero-length
    /// "00," run.
    /// </summary>
    static string strfrommodifs(List<int> mods)
    {
        string str = "";
        int imod = 0;
        for (int i = 0; i < mods.Count; i++)
        {
            if (mods[i] != imod)
            {
                str = str + imod.ToString() + i.ToString() + ",";
                imod = mods[i];
            }
        }
        str = str + imod.ToString() + mods.Count.ToString() + ",";
        return str;
    }

    /// <summary>
    /// Decodes strfrommodifs output. The first character of each entry is the value, and the rest
    /// up to the comma is the exclusive end index. For "02,15,", the first entry adds 0 for indexes
    /// 0 and 1, and the second adds 1 for indexes 2 to 4. An empty string yields an empty list.
    /// </summary>
    static List<int> modifsfromstr(string str)
    {
        List<int> mods = new List<int>();
        int ifrom = 0, icount = 0, inext = 0;
        while (inext < str.Length)
        {
            inext = str.IndexOf(",", ifrom) + 1;
            string smod = str.Substring(ifrom, 1);
            string send = str.Substring(ifrom + 1, inext - ifrom - 2);
            // icount carries over between entries, so each run fills from the previous end up to
            // its own end. A zero-length run adds nothing.
            for (int iend = int.Parse(send); icount < iend; icount++)
                mods.Add(int.Parse(smod));
            ifrom = inext;
        }
        return mods;
    }

    /// <summary>
    /// Builds the header in the same field order that open reads, followed by the modifier runs and
    /// the raw text. It then writes the result with the system default encoding. Nothing is written
    /// unless the dialog returns OK.
    /// </summary>
    private void save(object o, EventArgs e)
    {
        string strfont = textpanel.fontname;
        string strcolorfull = linecolor.ToString();
        // Color.ToString() produces text like "Color [DarkGreen]"; the name between the brackets
        // is the key that open looks up in hashc.
        int ifirst = strcolorfull.IndexOf("[");
        int ilast = strcolorfull.IndexOf("]");
        string strcolor = strcolorfull.Substring(ifirst + 1, ilast - ifirst - 1);
        string strvertical = menu_Mode_Vertical.Checked.ToString();
        string strswap = menu_File_Swapdir.Checked.ToString();
        string strbag = "False";

        // ToString on SelectedItem requires each combo to have a selection.
        string strNA = controlPanel.comboNA.SelectedItem.ToString();
        string strNT = controlPanel.comboNT.SelectedItem.ToString();
        string strSF = controlPanel2.comboSF.SelectedItem.ToString();
        string strSA = controlPanel2.comboSA.SelectedItem.ToString();
        string strST = controlPanel2.comboST.SelectedItem.ToString();

        string strL = panele.Lmm.ToString();
        string strT = panele.Tmm.ToString();


        if (menu_Mode_Bag != null && menu_Mode_Bag.Checked)
            strbag = "True";

        string strmodifs = strfrommodifs(textbank.modifs);

        string  strpage = textbank.text;
        // Leading ';' plus ten comma-terminated fields; st1 adds L and T to make the twelve fields
        // that open's pattern expects.
        string st0 = ";"+strfont + "," + strcolor + "," + strvertical + "," + strbag + "," + strswap + "," + strNA + "," + strNT + "," + strSF + "," + strSA + "," + strST + ",";
        string st1 = strL + "," + strT + ",;" + strmodifs + ";" + strpage;

        strlenstat = st0 + st1;

        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.FileName = filename;
        saveFileDialog1.Filter = "jct files (*.jct)|*.jct|txt files (*.txt)|*.txt|All files (*.*)|*.*";
        saveFileDialog1.FilterIndex = 1;
        saveFileDialog1.RestoreDirectory = true;
        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
            using (FileStream stream = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Flush pushes buffered text into the stream before the stream is closed.
                StreamWriter writer = new StreamWriter(stream, Encoding.Default);

                writer.Write(strlenstat);
                writer.Flush();
                stream.Close();
            }
            edited = false;
        }
    }

    /// <summary>
    /// Loads plain text without touching the font, color or mode settings. Line breaks are
    /// normalized to "\n", and every character gets modifier 0.
    /// </summary>
    private void openplane(object o, EventArgs e)
    {
	    if (edited)
	    {
		    DialogBoxCheckRetain dbcr = new DialogBoxCheckRetain("ここまでの編集は保存しますか？");
		    DialogResult result0 = dbcr.ShowDialog();
            if (result0 == DialogResult.OK)
            {
                save(null, null);
            }
	    }
    	
        OpenFileDialog dlg = new OpenFileDialog();

        dlg.FileName = filename;
        dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
        dlg.FilterIndex = 1;
        dlg.RestoreDirectory = true;
        DialogResult result = dlg.ShowDialog();
        // Test result.
        if (result == DialogResult.OK)
        {
            filename = dlg.FileName;
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
            StreamReader reader = new StreamReader(stream, Encoding.Default);
            strlenstat = reader.ReadToEnd();
            stream.Close();

            // CRLF is replaced first; otherwise each pair would become two newlines.
            string temp0 = strlenstat.Replace("\r\n", "\n");
            string temp = temp0.Replace("\r", "\n");

            //--------------------------------------------------------

            textbank.setcursori(0);

            // The modifier list must have one entry per character of text.
            List<int> modifs = new List<int>();
            for (int i = 0; i < temp.Length; i++)
                modifs.Add(0);

            textbank.text = temp;
            textbank.modifs = modifs;

            textbank.Step2();

            textpanel.Refresh();
            panele.Refresh();

            edited = false;
        }
    }


    /// <summary>
    /// Writes only the raw text with the system default encoding, so the modifiers and layout
    /// settings are not kept.
    /// </summary>
    private void saveplane(object o, EventArgs e)
    {
        string strpage = textbank.text;

        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.FileName = filename;
        saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
        saveFileDialog1.FilterIndex = 1;
        saveFileDialog1.RestoreDirectory = true;
        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
            filename = saveFileDialog1.FileName;
            using (FileStream stream = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                StreamWriter writer = new StreamWriter(stream, Encoding.Default);
                writer.Write(strpage);
                writer.Flush();
                stream.Close();
            }
            edited = false;
        }
    }


    /// <summary>
    /// Builds the File menu. It restores the printer, paper and orientation from the registry and
    /// adds one submenu per installed printer, each listing its paper sizes. It also wires
    /// printing, where local page counters are captured by both the Print handler and the PrintPage
    /// handler.
    /// </summary>
    private void doMenuFile(ToolStripMenuItem menu)
    {

        int pagefirstprint;
            
        menu.addItem("開く(&O)", open);
        menu.addItem("名前をつけて保存(&S)", save);
        menu.addItem("プレーン開く(&Q)", openplane);
        menu.addItem("プレーン名前をつけて保存(&P)", saveplane);
        menu.addItem(new ToolStripSeparator());
        menu_File_Precise = menu.addItem("紙サイズの詳細表示");
        menu_File_Printer = menu.addItem("プリンタと紙サイズ");
        // A single PrintDocument is reused for every print run.
        PrintDocument thePrintDocument = new PrintDocument();
        thePrintDocument.PrinterSettings = new PrinterSettings();
        thePrintDocument.PrintController = new StandardPrintController();
        prdefo = "Microsoft Print to PDF";
        // GetValue returns the supplied default when the value is absent.
        printernametoset = (string)regprintername.GetValue("string", prdefo);
        psdefo = "[PaperSize A4 Kind=A4 Height=1169 Width=827]";
        strpapersizetoset = (string)regpapersize.GetValue("string", psdefo);
        strlandscapefinit = (string)reglandscapef.GetValue("string", "false");

        // Each installed printer gets a checkable item with its own PrinterSettings. The item
        // whose name matches the saved printer is checked and becomes printername.
        foreach (string prn in PrinterSettings.InstalledPrinters)
        {
            ToolStripMenuItem menu1 = menu_File_Printer.addItem(prn);
            menu1.CheckOnClick = true;
            menu1.Click += Eachprinter_Click;

            PrinterSettings ppsm = new PrinterSettings();
            hsettingbyitempr.Add(menu1, ppsm);

            ppsm.PrinterName = prn;

            if (prn == printernametoset)
            {
                menu1.Checked = true;
                printername = prn;
            }

            PrinterSettings.PaperSizeCollection ppsc = ppsm.PaperSizes;
            foreach (PaperSize ps in ppsc)
            {
                string pspx = ps.ToString();
                string pspv = ps.PaperName;
                ToolStripMenuItem menu2 = menu1.addItem(pspv);
                menu2.CheckOnClick = true;
                if (menu_File_Precise.Checked)
                    pspv = pspx;
                hitemprbyitempp.Add(menu2, menu1);

                hsizebyitempp.Add(menu2, ps);

                // Makes this paper size current and the only checked item under its printer. It
                // then calls Eachprinter_Click on the parent item, which selects that printer,
                // unchecks the others and re-picks the first checked paper (this one). Finally it
                // checks the parent.
                menu2.Click += (object sender, EventArgs e) =>
                {
                    ToolStripMenuItem item = (ToolStripMenuItem)sender;
                    papersize = (PaperSize)hsizebyitempp[item];
                    ToolStripMenuItem xitem = (ToolStripMenuItem)hitemprbyitempp[item];
                    foreach (ToolStripMenuItem item1 in xitem.DropDownItems)
                    {
                        if (item1 != item) item1.Checked = false;
                    }
                    item.Checked = true;
                    Eachprinter_Click(xitem, null);
                    xitem.Checked = true;
                };
                // Checks the saved paper size by comparing ToString text; the same size can end up
                // checked under more than one printer. The call at the end of the printer setup
                // applies only the one under printername.
                if (pspx == strpapersizetoset)
                {
                    menu2.Checked = true;
                }
            }
        }

        menu_File_Precise.CheckedChanged += new EventHandler(on_menu_File_Precise_CheckedChanged);
        menu_File_Precise.CheckOnClick = true;

        on_menu_File_Precise_CheckedChanged(menu_File_Precise, null);

        // Created after the printer items; toggling it redraws the design panel when that mode is
        // active.
        menu_File_Swapdir = menu.addItem("紙の縦横入替／そのまま");
        menu_File_Swapdir.CheckOnClick = true;
        menu_File_Swapdir.CheckedChanged += (object o, EventArgs e) =>
        {
            if (menu_Mode_Design.Checked && panele != null)
            {
                panele.onsizechanged();
                panele.Invalidate();
            }
        };


        menu.addItem(new ToolStripSeparator());

        int pagelasttoprint = 0;
        int pagenowprint = 0;

        // Copies the printer, paper and orientation into the document and saves them to the
        // registry. It then asks for a page range, which int.Parse reads, so non-numeric input
        // throws. After Print finishes, the screen fonts are restored because PrintPage switched
        // the text panel to print fonts.
        menu.addItem("印刷", null, (object o, EventArgs e) =>
        {
            thePrintDocument.PrinterSettings.PrinterName = printername;
            thePrintDocument.DefaultPageSettings.PaperSize = papersize;
            thePrintDocument.DefaultPageSettings.Landscape = menu_File_Swapdir.Checked;

            regprintername.SetValue("string", printername);
            regpapersize.SetValue("string", papersize.ToString());
            reglandscapef.SetValue("string", menu_File_Swapdir.Checked.ToString());

            DialogBoxPages xx = new DialogBoxPages(this);
            xx.ShowDialog();

            pagefirstprint = int.Parse(xx.tbfirst.Text);
            pagelasttoprint = int.Parse(xx.tblast.Text);
            pagenowprint = pagefirstprint;

            thePrintDocument.Print();
            if (!menu_Mode_Design.Checked)
                textpanel.setsizesLS();
            else
                textpanel.setfontdesign();
        });

        // Prints the page pagenowprint, offset by the margins at the same scale of 4 given to the
        // design calls. HasMorePages stays true until pagelasttoprint is reached, so a range of 2
        // to 4 prints pages 2, 3 and 4.
        thePrintDocument.PrintPage += (object o, System.Drawing.Printing.PrintPageEventArgs e) =>
        {
            System.Drawing.Graphics graph = e.Graphics;
            graph.ResetTransform();
            graph.TranslateTransform(panele.Lmm * 4, panele.Tmm * 4);
            textpanel.setfontprint();
            if (!menu_Mode_Vertical.Checked)
            {
                textpanel.DesignHoriz(graph, pagenowprint, 4);
            }
            else
            {
                textpanel.DesignVerti(graph, pagenowprint, 4,"print");
            }

            if (pagenowprint < pagelasttoprint)
            {
                e.HasMorePages = true;
                pagenowprint++;
            }
            else
            {
                e.HasMorePages = false;
            }
        };

        // Goes through the Dispose override, which saves settings and offers to save edits.
        menu.addItem("終了(&E)", (object o, EventArgs e) =>
        {
            Dispose(true);
        });
    }

    public Color linecolor = Color.DarkGreen;

    /// <summary>
    /// Builds the Mode menu. The design item starts checked before its handler is attached, so no
    /// switch runs here; the constructor's final uncheck triggers the first switch. Also restores
    /// the orientation from the registry and wires vertical writing.
    /// </summary>
    private void doMenuMode(ToolStripMenuItem menu)
    {
        menu_Mode_Design = menu.addItem("デザイン／編集");
        menu_Mode_Design.CheckOnClick = true;
        menu_Mode_Design.Checked = true;
        menu_Mode_Design.CheckedChanged += (object o, EventArgs e) =>
        {
            // Switches to editing: hides the design controls, shows the text panel and scrollbars,
            // and sizes them.
            if (!menu_Mode_Design.Checked)
            {
                controlPanel2.Visible = false;
                textpanel.Visible = true;
                textpanel.hscr.Visible = true;
                textpanel.vscr.Visible = true;
                if (panele != null)
                {
                    panele.Visible = false;
                }

                textpanel.setsizesLS();

                textpanel.rich.Select();
                textpanel.Location = new System.Drawing.Point(0, 55);
                textpanel.overpanel.Visible = true;

                // File, Mode and Font occupy slots 0 to 2. Slot 3 holds either the color menu
                // (design) or the page-break item (editing), so whatever is there is removed
                // before the new one is added.
                if (mainMenu.Items.Count > 3)
                {
                    mainMenu.Items.RemoveAt(3);
                }
                mainMenu.addItem("改ページ", (object oo, EventArgs ee) =>
                {
                    // A page break is a form-feed character inserted at the cursor; the cursor
                    // then moves past it.
                    textbank.regionalreplace0("\f");

                    textbank.setcursoripre(textbank._iL + 1);
                    textpanel.overpanel.Refresh();
                    textpanel.Refresh();

                    textpanel.rich.Select();
                });
                textpanel.richtowardcursornonreal();
                textpanel.prepsizeconti();
                textpanel.resize();
                // Puts the resize grip 36 pixels from the right and 60 from the bottom of the
                // window; OnSizeChanged uses the same offsets.
                endpanel.Location = new Point(Size.Width - 16 - 20, Size.Height - 60);
                textpanel.overpanel.Refresh();
            }
            else
            {
                controlPanel2.Visible = true;
                textpanel.Visible = false;
                textpanel.hscr.Visible = false;
                textpanel.vscr.Visible = false;

                textpanel.setfontdesign();

                // Skipped while the design panel does not exist yet.
                if (panele == null) return;
                panele.Visible = true;
                if (mainMenu.Items.Count > 3)
                {
                    mainMenu.Items.RemoveAt(3);
                }
                mainMenu.Items.Add(menu_Color);
                panele.onsizechanged();
                panele.Invalidate();
            }
        };


        textpanel.Visible = false;
        textpanel.hscr.Visible = textpanel.vscr.Visible = false;

        // Setting this runs the Swapdir handler, which does nothing here because panele is still
        // null.
        menu_File_Swapdir.Checked = bool.Parse(strlandscapefinit);
        // This is item 1 of the Mode menu. Turning it on appends a new bag-binding item at index
        // 2, and turning it off removes index 2. Each switch to vertical therefore creates a fresh
        // item and handler.
        menu_Mode_Vertical = menu.addItem("縦書き／横書き");
        menu_Mode_Vertical.CheckOnClick = true;
        menu_Mode_Vertical.CheckedChanged += (object o, EventArgs e) =>
        {
            if (menu_Mode_Vertical.Checked)
            {
                textpanel.overpanel.Cursor = cursorvert;
                controlPanel.prepcombovertical();
                menu_Mode_Bag = menu.addItem("袋綴じ／単純綴じ");
                menu_Mode_Bag.CheckOnClick = true;
                menu_Mode_Bag.CheckedChanged += (object oo, EventArgs ee) =>
                {
                    panele.Refresh();
                };

                textpanel.overpanel.Refresh();
                textpanel.Refresh();
            }
            else
            {
                textpanel.overpanel.Cursor = cursorhoriz;
                controlPanel.prepcombohorizontal();
                menu.DropDownItems.RemoveAt(2);
                textpanel.overpanel.Refresh();
                textpanel.Refresh();
            }
            textpanel.richtowardcursornonreal();
            textpanel.rich.Select();
            textpanel.resize();
            panele.onsizechanged();
            panele.Invalidate();
        };
    }

    /// <summary>
    /// Lists two particular families first when they are installed, followed by every other family
    /// with a regular style. This keeps those two at the top, and DropDownItems[0] is what the
    /// constructor selects by default.
    /// </summary>
    private void doMenuFont(ToolStripMenuItem menu)
    {
        InstalledFontCollection ifc = new InstalledFontCollection();
        FontFamily[] ff = ifc.Families;
        foreach (FontFamily family in ff)
        {
            if (family.Name == "ＭＳ ゴシック")
            { menu.addItem(family.Name); break; }
        }

        foreach (FontFamily family in ff)
        {
            if (family.Name == "ＭＳ 明朝")
            { menu.addItem(family.Name); break; }
        }

        foreach (FontFamily family in ff)
        {
            if (family.IsStyleAvailable(FontStyle.Regular))
            {
                if (family.Name != "ＭＳ ゴシック" && family.Name != "ＭＳ 明朝")
                    menu.addItem(family.Name);
            }
        }

        foreach (ToolStripMenuItem itemo in menu.DropDownItems)
        {
            // Makes font choice exclusive: checking one item unchecks the rest and applies that
            // family to the text panel before redrawing.
            itemo.CheckedChanged += (object o, EventArgs e) =>
            {
                if (itemo.Checked)
                {
                    foreach (ToolStripMenuItem item1 in menu_Font.DropDownItems)
                    {
                        if (item1 != itemo) item1.Checked = false;
                    }
                    string famly = ((ToolStripMenuItem)o).Text;
                    textpanel.setfontname(famly);
                    textpanel.Refresh();
                    panele.Refresh();
                    Invalidate();
                }
            };
            // Font items do not toggle themselves; a click only checks an unchecked item, so
            // clicking the current font changes nothing.
            itemo.Click += (object o, EventArgs e) =>
            {
                ToolStripMenuItem bit = (ToolStripMenuItem)o;
                bool b = bit.Checked;
                if (!b) bit.Checked = true;
            };
        }
    }

    /// <summary>
    /// Deferred LINQ query over Color's public static properties; it is re-enumerated each time it
    /// is iterated.
    /// </summary>
    IEnumerable<Color> colors;
    /// <summary>
    /// Color name to Color, used when loading files and handling color clicks.
    /// </summary>
    Hashtable hashc = new Hashtable();

    private void doMenuColor(ToolStripMenuItem menu, Color linecolor)
    {
        foreach (Color color in colors)
        {
            ToolStripMenuItem menuitem = menu.addItem(color.Name, colorselector);
            menuitem.CheckOnClick = true;
            menuitem.Checked = (color == linecolor);
        }
    }


    /// <summary>
    /// The order of steps matters: control panels and the text bank come before the text panel, the
    /// File menu before the Mode menu (Mode reads menu_File_Swapdir and strlandscapefinit), and the
    /// design panel after the menus. Unchecking the design item at the end switches into the
    /// editing layout.
    /// </summary>
    public MyForm()
    {
        //今使用可能な色をハッシュを作る
        Type type = typeof(Color);
        PropertyInfo[] propertyInfoList = type.GetProperties(BindingFlags.Public | BindingFlags.Static);
        colors = (from prop in propertyInfoList select Color.FromName(prop.Name));
        foreach (Color c in colors)
        {
            // Color names from static properties are unique, so Add does not hit duplicate keys.
            hashc.Add(c.Name, c);
        }

        menu_Color = new ToolStripMenuItem("罫色(&C)");
        ToolStripMenuItem menuitem;
        foreach (Color color in colors)
        {
            menuitem = menu_Color.addItem(color.Name, colorselector);
            menuitem.CheckOnClick = true;
        }

        // Checks the item matching the default linecolor.
        setColor();

        // Draws two 32-pixel cursors with capped lines: a vertical one for horizontal writing and
        // a horizontal one for vertical writing.
        int cursorsize = 32;
        Bitmap bitmap = new Bitmap(cursorsize, cursorsize);
        Graphics g = Graphics.FromImage(bitmap);
        g.Clear(Color.Transparent);
        g.DrawLine(Pens.Black, 16, 1, 16, 30);
        g.DrawLine(Pens.Black, 12, 1, 20, 1);
        g.DrawLine(Pens.Black, 12, 30, 20, 30);
        cursorhoriz = new Cursor(bitmap.GetHicon());

        bitmap = new Bitmap(cursorsize, cursorsize);
        g = Graphics.FromImage(bitmap);
        g.Clear(Color.Transparent);
        g.DrawLine(Pens.Black, 1, 16, 30, 16);
        g.DrawLine(Pens.Black, 1, 12, 1, 20);
        g.DrawLine(Pens.Black, 30, 12, 30, 20);
        cursorvert = new Cursor(bitmap.GetHicon());

        theMyForm = this;
        filename = "";
        endpanel = new EndPanel();
        endpanel.Cursor = Cursors.SizeNWSE;
        // CreateSubKey opens the key if it already exists.
        regprintername = Registry.CurrentUser.CreateSubKey(@"Software\LANBENIA\Certify\Printername");
        regpapersize = Registry.CurrentUser.CreateSubKey(@"Software\LANBENIA\Certify\Papersize");
        reglandscapef = Registry.CurrentUser.CreateSubKey(@"Software\LANBENIA\Certify\Landscapef");

        BackColor = Color.AliceBlue;
        Controls.Add(controlPanel = new ControlPanel(this));
        Controls.Add(controlPanel2 = new ControlPanel2(this));
        textbank = new TextBank(this);

        controlPanel.SetBounds(0, 25, 760, 30);
        controlPanel2.SetBounds(0, 55, 760, 30);
        
        textpanel = new TextPanel(this, Controls, textbank);

        Text = titlesuffix;
        mainMenu = new MenuStrip();

        Controls.Add(mainMenu);

        doMenuFile(mainMenu.addItem("ファイル(&F)"));
        doMenuMode(mainMenu.addItem("モード(&M)"));
        doMenuFont(menu_Font = mainMenu.addItem("フォント(&N)"));

        textpanel.textbank.setcursori(0);

        endpanel.Size = new Size(20, 20);
        endpanel.par = this;
        Controls.Add(endpanel);


        panele = new DesignPanel(this);
        panele.Location = new System.Drawing.Point(2, 85);
        Controls.Add(panele);
        panele.create();

        panele.onsizechanged();

        // Checking the first font fires its CheckedChanged handler; panele already exists at this
        // point, so that handler can refresh it.
        if (menu_Font.DropDownItems.Count > 0)
        {
            ((ToolStripMenuItem)menu_Font.DropDownItems[0]).Checked = true;
            textpanel.fontname = menu_Font.DropDownItems[0].Text;
        }

        this.ClientSize = new Size(591, 680);
        textpanel.setfsize(controlPanel2.comboSF.SelectedItem.ToString());
        textpanel.prepsizeconti();

        // Fires the mode handler into the editing branch. Only three top-level menus exist at this
        // point, so nothing is removed before the page-break item is added.
        menu_Mode_Design.Checked = false;
    }

    //===========================================================================
    protected override void OnActivated(EventArgs e)
    {
        // Runs once, on first activation, after the form has a real size. With F = 10, fsizeB =
        // 18.288 and fsizeA = 10.16.
        if (activationsleft > 0)
        {
            textpanel.fsizeB = textpanel.F * 7.2f * 0.254f;
            textpanel.fsizeA = textpanel.F * 0.254f * 4;
            textpanel.finishsize();

            textpanel.resize();
            textpanel.overpanel.Invalidate();

            activationsleft--;
        }
    }

    //--------------------------------------------------------------------------->
    protected override void OnSizeChanged(EventArgs e)
    {
        // Keeps the text panel sized to the window and the resize grip at the bottom-right corner.
        base.OnSizeChanged(e);
        textpanel.resize();
        endpanel.Location = new Point(Size.Width - 16 - 20, Size.Height - 60);
    }

    /// <summary>
    /// Reads filenameactive as UTF-8. If the file can't be opened, it shows a message and returns
    /// the current text unchanged. The first three bytes are checked for the UTF-8 byte order mark
    /// to set hascap. For files shorter than three bytes, ReadByte returns -1, which casts to 0xFF
    /// and so never matches.
    /// </summary>
    public string parsebytes(object o, EventArgs e)
    {
        if (filenameactive == "")
            return "";

        FileStream stream;
	    try {
		    stream = new FileStream(filenameactive, FileMode.Open, FileAccess.Read, FileShare.None);
	    }
	    catch {
		    System.Windows.Forms.MessageBox.Show("ファイルがありませんでした。");
		    return textbank.text;
	    }

	    byte[] bytesarray_BOM = new byte[3];

	    for (int i = 0; i < 3;i++)
	    {
		    bytesarray_BOM[i] = (byte)stream.ReadByte();
	    }

	    if(bytesarray_BOM[0] == 0xef && bytesarray_BOM[1] == 0xbb && bytesarray_BOM[2] == 0xbf)
	    {
		    hascap = true;
	    }

	    // Rewinds so the reader sees the whole file; StreamReader handles the byte order mark
	    // itself.
	    stream.Position = 0;

	    Encoding enctypefdefault = null;
	    // enctypef is set to "UTF-8" just above, so the switch selects Encoding.UTF8.
	    string enctypef = "UTF-8";
	    switch (enctypef)
	    {
	    case "UTF-8":
		    enctypefdefault = Encoding.UTF8;
		    break;
	    case "UTF-8(BOM)":
		    enctypefdefault = Encoding.UTF8;
		    break;
	    case "ANSI":
		    enctypefdefault = Encoding.Default;
		    break;
	    case "UTF-7":
		    enctypefdefault = Encoding.UTF7;
		    break;
	    case "UTF-32":
		    enctypefdefault = Encoding.UTF32;
		    break;
	    case "Unicode":
		    enctypefdefault = Encoding.Unicode;
		    break;
	    case "BE_Unicode":
		    enctypefdefault = Encoding.BigEndianUnicode;
		    break;
	    }

	    StreamReader reader = new StreamReader(stream, enctypefdefault);

	    string strall = reader.ReadToEnd();
	    reader.Close();

	    stream.Close();

        return strall;
    }

    /// <summary>
    /// Runs on close and from the Exit item. It saves the printer, paper size and orientation to
    /// the registry, and offers to save pending edits before the base class disposes the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        textpanel.rich.Dispose();

        string pn = printername;
        string ps = papersize.ToString();

        string lft = menu_File_Swapdir.Checked.ToString();
        regprintername.SetValue("string", pn);
        regpapersize.SetValue("string", ps);
        reglandscapef.SetValue("string", lft);

	    if (edited)
	    {
		    DialogBoxCheckRetain dbcr = new DialogBoxCheckRetain("ここまでの編集は保存しますか？");
		    DialogResult result0 = dbcr.ShowDialog();
            if (result0 == DialogResult.OK)
            {
                save(null, null);
            }
	    }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Syncs the color menu checks with linecolor. ToString on a menu item returns its text, which
    /// is the color name key in hashc.
    /// </summary>
    private void setColor()
    {
        foreach (ToolStripMenuItem menuitem1 in menu_Color.DropDownItems)
        {
            menuitem1.Checked = (Color)hashc[menuitem1.ToString()] == linecolor;
        }
    }

    /// <summary>
    /// Makes the clicked color the only checked one, sets it as linecolor and redraws the design
    /// panel.
    /// </summary>
    private void colorselector(object o, EventArgs e)
    {
        foreach (ToolStripMenuItem menuitem1 in menu_Color.DropDownItems)
        {
            menuitem1.Checked = (menuitem1 == (ToolStripMenuItem)o);
        }
        string namecolor = ((ToolStripMenuItem)o).ToString();
        linecolor = (Color)hashc[namecolor];
        panele.Invalidate();
    }

    [STAThread]
    private static void Main()
    {
        Application.Run(new MyForm());
    }

    /// <summary>
    /// Corner grip that resizes the owning form by dragging.
    /// </summary>
    private class EndPanel : Panel
    {
        public MyForm par;

        //===========================================================================
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int cx = 20, cy = 20;
            g.FillRectangle(graybrush, cx - 20, cy - 20, 20, 20);
            // Draws diagonal lines from (20-i, 18) to (18, 20-i) for i = 3, 7, ..., 39; the longer
            // ones are clipped by the 20-pixel panel.
            for (int i = 3; i < 40; i += 4) g.DrawLine(blackPen, cx - i, cy - 2, cx - 2, cy - i);
        }

        //===========================================================================
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Records the press point inside the grip; later moves are measured from it.
            moving = true;
            mx = e.X;
            my = e.Y;
        }

        private Pen blackPen = new Pen(Color.DarkGray);
        private Brush graybrush = new SolidBrush(Color.LightGray);

        private int mx, my;
        private bool moving = false;

        //===========================================================================
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (moving)
            {
                // The grip moves with the corner on every resize, so the offset from the press
                // point is the growth. Pressing at (5,5) and moving to (15,8) adds 10 to the width
                // and 3 to the height.
                int width = par.ClientSize.Width + e.X - mx;
                int height = par.ClientSize.Height + e.Y - my;

                // In editing mode, the size cannot shrink below the minimums, and in vertical
                // writing the height is held at exactly minimulheight. Design mode is not limited.
                if (!par.menu_Mode_Design.Checked)
                {
                    if (width < par.minimulwidth)
                    {
                        width = par.minimulwidth;
                    }
                    if (height < par.minimulheight)
                    {
                        height = par.minimulheight;
                    }
                    if (par.menu_Mode_Vertical.Checked && height > par.minimulheight)
                    {
                        height = par.minimulheight;
                    }
                }

                par.ClientSize = new System.Drawing.Size(width, height);
            }
        }

        //===========================================================================
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Applies the last position before the drag ends.
            OnMouseMove(e);
            moving = false;
        }

        //===========================================================================
    }

    //--------------------------------------------------------------------------->
}
