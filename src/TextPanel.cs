/*
 * Draws a text document held by a TextBank onto a grid of character cells, either as horizontal
 * rows or as vertical columns, with page frames, ruled lines, selection shading, underlines,
 * emphasis marks and a blinking cursor. A child OverPanel takes all painting and mouse input. Its
 * OnPaint calls onpaint, which draws through ContinuHoriz or ContinuVerti and then horizcommon or
 * verticommon, and its mouse handlers turn pixel positions into cell indices that set the
 * selection. A small TextBox (MyRich) kept near the cursor takes keyboard input, pushes each
 * change into the text bank and empties itself. Two Scroll controls placed on the parent form
 * drive ETshift and STshift, the scroll offsets shared by painting, hit-testing and textbox
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

public class TextPanel : Panel
{
    private Brush pagebrush;
    private Brush forebrush;
    /// <summary>
    /// Shared by forebrush and forepen, so normal glyphs and their underlines use the same colour.
    /// </summary>
    private static Color colorfore = Color.Black;
    private Brush reversebrush;
    /// <summary>
    /// Used for glyphs inside the selection, which are drawn over the darkbrush shading so they
    /// stay readable.
    /// </summary>
    private static Color colorreverse = Color.White;
    private Brush darkbrush;
    private Pen framepen;
    private Pen linepen;
    private Pen columnpen;
    private Pen forepen;
    private Pen reversepen;
    private Font smallfont = new Font("ＭＳ ゴシック", 9);
    private Pen cursorpen;
    public string fontname;
    public Font fontA;
    public Font fontB;
    public Font font4fA;
    public Font font4fB;
    public const float screennecessity = 1.016f;
    public float fsizeA;
    public float fsizeB;
    public float fsize4fA;
    public float fsize4fB;
    public float _IA;

    /// <summary>
    /// Pixel pitch of one cell along a line: x in horizontal mode, y in vertical mode. ITstat is
    /// the pitch between lines, so line T starts at T * 36 pixels.
    /// </summary>
    public const float IAstat = 20f;
    public const float ITstat = 36f;

    /// <summary>
    /// Margin in pixels subtracted from the scroll base in setETshift and setSTshift, and added
    /// twice to logicalTsize in resize.
    /// </summary>
    public int Tbase = 3;

    /// <summary>
    /// Point size parsed by setfsize; setfontdesign and setfontprint scale it into fsizeA and
    /// fsizeB.
    /// </summary>
    public float F = 14;
    /// <summary>
    /// Offset of the cell grid from the panel edge in the along-line direction. Painting translates
    /// by it, getiA subtracts it, and resize adds it twice to the panel's cross size.
    /// </summary>
    public float Abase = 23;
    public float xstr;

    /// <summary>
    /// Set by finishsize as fixed fractions of fsizeA; these offsets place glyphs, underlines and
    /// design grid lines around each cell centre.
    /// </summary>
    public float centershiftW;
    public float centershiftEE;
    public float centershiftN;
    public float centershiftNN;
    public float centershiftSS;
    public float centershiftNNN;
    public float centershiftSSS;
    public float centershiftWWW;
    public float centershiftEEE;

    public OverPanel overpanel;

    public MyRich rich;
    public Scroll vscr;
    public Scroll hscr;

    private Timer timer;
    public TextBank textbank;
    public MyForm par;

    private bool cursoron;

    private int totallinesprev = 0;

    /// <summary>
    /// Holds the wheel delta only while a wheel handler runs; each handler sets it back to 0.
    /// </summary>
    public int delta = 0;
    /// <summary>
    /// Pixel offset of the first visible line in horizontal mode. STshift is the x position from
    /// which vertical-mode lines run leftwards.
    /// </summary>
    public int ETshift = 0;
    public int STshift = 0;

    /// <summary>
    /// Visible and full extents along the line direction; resize compares them to decide whether a
    /// scrollbar is needed.
    /// </summary>
    private int practicalTsize = 0;
    private int logicalTsize = 0;
    /// <summary>
    /// Page index handed to getifromiAiTip when a mouse position is turned into a text index.
    /// </summary>
    private int _presentpage = 0;
    /// <summary>
    /// True between a mouse press and release on the overpanel; OnMouseMove changes the selection
    /// only while it is set.
    /// </summary>
    public bool nowdown = false;

    public TextPanel(MyForm partf, Control.ControlCollection controlstf, TextBank textbanktf)
    {
        framepen = new Pen(Color.Orange);
        linepen = new Pen(Color.Bisque);
        columnpen = new Pen(Color.Yellow);
        smallfont = new Font("ＭＳ ゴシック", 9);
        pagebrush = new SolidBrush(Color.FromArgb(255, 50, 50, 255));
        cursorpen = new Pen(Color.Black, 1);
        forebrush = new SolidBrush(colorfore);
        forepen = new Pen(colorfore);
        darkbrush = new SolidBrush(Color.DarkGray);
        reversebrush = new SolidBrush(colorreverse);
        reversepen = new Pen(colorreverse);

        fontname = "ＭＳ ゴシック";

        // Fixed sizes based on 14 points, independent of F: 14 * 4 * 0.254 = 14.224 and 14 * 7.2 *
        // 0.254 = 25.6032.
        fsize4fA = 14f * 4 * 0.254f;
        fsize4fB = 14f * 7.2f * 0.254f;

        vscr = new Scroll();
        hscr = new Scroll();

        hscr.setinverse(true);

        cursoron = true;

        par = partf;
        Abase = 23;
        xstr = Abase - 1f;
        textbank = textbanktf;
        BorderStyle = BorderStyle.Fixed3D;
        // The overpanel covers this panel and does all of its drawing; resize keeps its size equal
        // to this panel's size.
        overpanel = new OverPanel(this);
        overpanel.Location = new Point(2, 0);
        controlstf.Add(this);
        Controls.Add(overpanel);

        // The scrollbars belong to the parent form, so resize positions them in form coordinates,
        // outside this panel.
        par.Controls.Add(vscr);
        par.Controls.Add(hscr);

        // Each change of scroll base recomputes the matching shift before repainting, so painting
        // and placement of the textbox use the new offset.
        vscr.BaseChangedAnyway += (o, e) =>
        {
            setETshift();
            overpanel.Refresh();
            richtowardcursornonreal();
            Refresh();
        };
        hscr.BaseChangedAnyway += (o, e) =>
        {
            setSTshift();
            overpanel.Refresh();
            richtowardcursornonreal();
            Refresh();
        };

        // Both wheel handlers are attached to the panel itself, so one wheel turn moves both
        // scrollbars; hidden scrollbars are clamped the same way.
        hscr.MouseWheel += new MouseEventHandler(hscrMouseWheel);
        vscr.MouseWheel += new MouseEventHandler(vscrMouseWheel);
        MouseWheel += new MouseEventHandler(vscrMouseWheel);
        MouseWheel += new MouseEventHandler(hscrMouseWheel);

        // Must come before the MyRich constructor, which reads font4fA. fsizeA is still 0 here, so
        // setfontname builds only font4fA; fontA and fontB wait for finishsize.
        setfsize("14");
        setfontname("ＭＳ ゴシック");
        rich = new MyRich(this);
        rich.Text = "";

        rich.Select(0, 0);
        rich.Select();
        Controls.Add(rich);
        resize();

        // Every 500 ms cursoron is flipped and the panel is refreshed, which repaints the child
        // overpanel and makes the cursor blink.
        timer = new Timer();
        timer.Interval = 500;
        timer.Tick += (o, e) =>
        {
            cursoron = !cursoron;
            Refresh();
        };
        timer.Start();
    }

    public void onpaint(PaintEventArgs e)
    {
        // Step2 runs before totallines is read, so a change in line count that it causes triggers
        // resize during this same paint.
        textbank.Step2();
        if (textbank.totallines != totallinesprev)
        {
            totallinesprev = textbank.totallines;
            resize();
        }

        Graphics g = e.Graphics;

        if (!par.menu_Mode_Vertical.Checked)
        {
            // Shifting by Abase to the right and ETshift upward lets content be drawn at line *
            // ITstat; only the pixel band from ETshift to ETshift + Height is requested.
            g.TranslateTransform(Abase, -(ETshift));
            ContinuHoriz(g, ETshift, ETshift + Height);
            // A cursor index of -1 means no cursor. The bar sits on the left edge of the cursor
            // cell, inset by 1 pixel at each end: with A = 3 and Ttotal = 2 it runs at x = 60 from
            // y = 73 to 107.
            if (textbank.getcursori() >= 0 && cursoron)
            {
                float xx = textbank.placeLs[textbank.getcursori()].A * IAstat;
                float yy = textbank.placeLs[textbank.getcursori()].Ttotal;
                g.DrawLine(cursorpen, xx, yy * ITstat + 1, xx, (yy + 1) * ITstat - 1);
            }
        }
        else
        {
            // In vertical mode line T covers x from -(T + 1) * 36 to -T * 36 after this shift, so
            // lines advance leftwards from STshift and the visible band is STshift - Width to
            // STshift.
            g.TranslateTransform(STshift, Abase);
            ContinuVerti(g, STshift - Width, STshift);
            if (textbank.getcursori() >= 0 && cursoron)
            {
                float xx = textbank.placeLs[textbank.getcursori()].A * IAstat;
                float yy = textbank.placeLs[textbank.getcursori()].Ttotal;
                // The same cursor, turned into a horizontal bar across the line's column at the
                // top edge of the cell.
                g.DrawLine(cursorpen, -((yy + 1) * ITstat - 1), xx, -(yy * ITstat + 1), xx);
            }
        }
        par.Invalidate();
    }

    /// <summary>
    /// Measures one character with a typographic format inside a 100 by 100 box and returns the
    /// width of its only measured range in pixels. Glyphs and marks are centred in their cells with
    /// it.
    /// </summary>
    private static float getGraphicWidth(Graphics g, char chr, Font font)
    {
        String str = chr.ToString();
        StringFormat fmt = StringFormat.GenericTypographic;
        CharacterRange[] range = { new CharacterRange(0, 1) };
        fmt.SetMeasurableCharacterRanges(range);
        Region[] rs = g.MeasureCharacterRanges(str, font,
            new Rectangle(0, 0, 100, 100), fmt);
        RectangleF bounds = rs[0].GetBounds(g);
        rs[0].Dispose();
        return bounds.Width;
    }

    /// <summary>
    /// Moves the input textbox to the cursor cell. With no anchor (_iL == -1) it goes to y = -30,
    /// fully above the panel, since it is 30 pixels high; with a non-empty selection it stays where
    /// it is.
    /// </summary>
    public void richtowardcursornonreal()
    {
        if (textbank._iL == -1)
        {
            rich.Location = new Point(0, -30);
        }
        else if (textbank._iL == textbank._iR)
        {
            int T = textbank.placeLs[textbank._iL].Ttotal;
            int A = textbank.placeLs[textbank._iL].A;
            // Horizontal example: A = 2, T = 1, fsizeA = 14.224, ETshift = 0 gives lwidth 11.948,
            // x = 50 + 23 - 11.948 - 3 = 58 and y = 54 - 7.112 - 2 = 44 after truncation.
            float lwidth = fsizeA * 0.84f;
            if (par.menu_Mode_Vertical.Checked)
            {
                rich.Location = new Point((int)(STshift - (T + 0.5f) * ITstat - 21), (int)((A + 0.5f) * IAstat + Abase - lwidth - 1));
            }
            else
            {
                rich.Location = new Point((int)((A + 0.5f) * IAstat + Abase - lwidth - 3), (int)((T + 0.5f) * ITstat - ETshift - centershiftN - 2));
            }
        }
    }

    /// <summary>
    /// Resets F to 14 and rebuilds the fonts from the current fsizeA and fsizeB; it does not
    /// recompute those sizes from F.
    /// </summary>
    public void setsizesLS()
    {
        setfsize("14");
        finishsize();
    }

    /// <summary>
    /// float.Parse uses the current culture and throws on text that is not a number, leaving F
    /// unchanged.
    /// </summary>
    public void setfsize(string str)
    {
        F = float.Parse(str);
    }

    /// <summary>
    /// font4fA, the textbox font, is rebuilt on every call; fontA and fontB are rebuilt only once
    /// some size setter has made fsizeA positive.
    /// </summary>
    public void setfontname(string fontnametf)
    {
        fontname = fontnametf;
        font4fA = new Font(fontname, fsize4fA);
        if (fsizeA > 0f)
        {
            finishsize();
        }
    }

    /// <summary>
    /// Uses the fixed 14-point sizes from the constructor whatever F is.
    /// </summary>
    public void prepsizeconti()
    {
        fsizeA = fsize4fA;
        fsizeB = fsize4fB;
        finishsize();
    }

    /// <summary>
    /// With F = 14 this gives fsizeA = 7.112 and fsizeB = 12.8016; setfontprint below gives twice
    /// these.
    /// </summary>
    public void setfontdesign()
    {
        fsizeA = F * 2f * 0.254f;
        fsizeB = F * 3.6f * 0.254f;
        finishsize();
    }

    public void setfontprint()
    {
        fsizeA = F * 4f * 0.254f;
        fsizeB = F * 7.2f * 0.254f;
        finishsize();
    }

    /// <summary>
    /// fontB draws the emphasis marks and fontA draws the text; every centershift value scales with
    /// fsizeA, for example centershiftN = 7.112 when fsizeA is 14.224.
    /// </summary>
    public void finishsize()
    {
        fontA = new Font(fontname, fsizeA);
        fontB = new Font(fontname, fsizeB);

        centershiftN = fsizeA * 0.5f;
        centershiftNN = fsizeA * 1.4f;
        centershiftSS = fsizeA * 0.9f;
        centershiftSSS = fsizeA * 1.2f;
        centershiftNNN = fsizeA * 1.3f;
        centershiftW = fsizeA * 1.2f;
        centershiftEE = fsizeA * 0.5f;
        centershiftWWW = fsizeA * 1.3f;
        centershiftEEE = fsizeA * 1.2f;
    }

    private void setSTshift()
    {
        STshift = Width - 6 - Tbase + hscr.getbase();
    }
    /// <summary>
    /// ETshift is updated only outside design mode; with no design menu item, or with it checked,
    /// the old value stays.
    /// </summary>
    private void setETshift()
    {
        if (par.menu_Mode_Design == null)
        {
        }
        else if (par.menu_Mode_Design.Checked)
        {
        }
        else
        {
            ETshift = vscr.getbase() - Tbase;
        }
    }

    /// <summary>
    /// Both shifts depend on Width or Height and the scroll bases, so they are recomputed after any
    /// size change.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        setETshift();
        setSTshift();
    }

    /// <summary>
    /// After the text bank is replaced, the textbox is emptied and focused again so typing goes on
    /// into the new text.
    /// </summary>
    public void callpurgetext(string str)
    {
        textbank.purgetext(str);
        rich.Text = "";
        rich.Select(0, 0);
        rich.Select();
        Refresh();
    }

    /// <summary>
    /// Integer arithmetic moves 3/5 of the wheel delta: delta 120 scrolls 72 pixels up. The upper
    /// clamp comes first, so when whole is less than view the base ends at 0.
    /// </summary>
    public void vscrMouseWheel(object o, MouseEventArgs e)
    {
        if (!par.menu_Mode_Design.Checked)
        {
            delta = e.Delta;
            int val0 = vscr.getbase() - delta * 3 / 5;
            if (val0 > vscr.getwhole() - vscr.getview())
            {
                val0 = vscr.getwhole() - vscr.getview();
            }
            if (val0 < 0)
            {
                val0 = 0;
            }
            vscr.setbase(val0);
            delta = 0;
        }
    }

    /// <summary>
    /// Same as the vertical handler but with no design-mode check.
    /// </summary>
    public void hscrMouseWheel(object o, MouseEventArgs e)
    {
        delta = e.Delta;
        int val0 = hscr.getbase() - delta * 3 / 5;
        if (val0 > hscr.getwhole() - hscr.getview())
        {
            val0 = hscr.getwhole() - hscr.getview();
        }
        if (val0 < 0)
        {
            val0 = 0;
        }
        hscr.setbase(val0);
        delta = 0;
    }

    /// <summary>
    /// Does nothing when the design menu item is missing or checked. Example: 40 lines give
    /// logicalTsize = 40 * 36 + 6 + 6 = 1452 pixels.
    /// </summary>
    public void resize()
    {
        if (par.menu_Mode_Design == null)
        {
        }
        else if (par.menu_Mode_Design.Checked)
        {
        }
        else
        {
            logicalTsize = (int)((textbank.totallines) * ITstat + Tbase * 2 + 6);
            int tmpvalue;

            if (par.menu_Mode_Vertical.Checked)
            {
                // Vertical mode: the cross size is fixed by the cell count, and the width is the
                // full content width or is clipped to the form width less 4 with the horizontal
                // scrollbar shown.
                practicalTsize = par.ClientRectangle.Width - 4;
                vscr.Hide();
                Height = tmpvalue = (int)(IAstat * par.getNA() + Abase * 2 + 4);
                overpanel.Height = tmpvalue;
                if (logicalTsize <= practicalTsize)
                {
                    Width = tmpvalue = logicalTsize;
                    overpanel.Width = tmpvalue;
                    hscr.Hide();
                    // When everything fits, the base is reset to 0 and STshift is recomputed
                    // directly so drawing starts at the right edge again.
                    hscr.setbase(0);
                    setSTshift();
                }
                else
                {
                    Width = tmpvalue = practicalTsize;
                    overpanel.Width = tmpvalue;
                    hscr.Show();
                    hscr.SetBounds(2, getidealscrAverti(), practicalTsize - 20, 20);
                    hscr.setview(practicalTsize);
                    hscr.setwhole(logicalTsize);
                }

                int idealheight = getidealformAverti();

                par.minimulwidth = 100;
                par.minimulheight = idealheight;
                // In vertical mode the form's client height is forced to exactly the ideal height,
                // larger or smaller.
                if (par.ClientSize.Height != idealheight)
                {
                    par.ClientSize = new Size(par.ClientSize.Width, idealheight);
                }
            }
            else
            {
                // Horizontal mode: the visible height is the form's client height less 57 pixels
                // left for the controls above the panel.
                practicalTsize = par.ClientRectangle.Height - 55 - 2;

                hscr.Hide();
                Width = tmpvalue = (int)(IAstat * par.getNA() + Abase * 2 + 4);
                overpanel.Width = tmpvalue;
                if (logicalTsize <= practicalTsize)
                {
                    Height = tmpvalue = logicalTsize;
                    overpanel.Height = tmpvalue;
                    vscr.Hide();
                    vscr.setbase(0);
                    setETshift();
                }
                else
                {
                    Height = tmpvalue = practicalTsize;
                    overpanel.Height = tmpvalue;
                    vscr.Show();
                    vscr.SetBounds(getidealscrAhoriz(), 58, 20, practicalTsize - 20);
                    vscr.setview(practicalTsize);
                    vscr.setwhole(logicalTsize);
                }

                int idealwidth = getidealformAhoriz();

                par.minimulheight = 100;
                par.minimulwidth = idealwidth;
                // In horizontal mode the form is only widened, never narrowed.
                if (par.ClientSize.Width < idealwidth)
                {
                    par.ClientSize = new Size(idealwidth, par.ClientSize.Height);
                }
            }
            Invalidate();
            overpanel.Refresh();
            Refresh();
        }
    }

    /// <summary>
    /// The 21 pixels leave room for the 20-pixel scrollbar placed beside or below the panel.
    /// </summary>
    public int getidealformAhoriz()
    {
        return getidealscrAhoriz() + 21;
    }
    public int getidealformAverti()
    {
        return getidealscrAverti() + 21;
    }

    /// <summary>
    /// With NA = 40 this is 2 + 800 + 46 + 2 = 850, so the ideal form width is 871;
    /// getidealscrAverti gives 55 + 800 + 46 + 4 = 905.
    /// </summary>
    public int getidealscrAhoriz()
    {
        return (int)(2 + IAstat * par.getNA() + Abase * 2 + 2);
    }

    public int getidealscrAverti()
    {
        return (int)(55 + IAstat * par.getNA() + Abase * 2 + 4);
    }

    public int presentpage
    {
        get
        {
            return _presentpage;
        }
        set
        {
            _presentpage = value;
        }
    }

    /// <summary>
    /// yceiling and yfloor are the visible pixel band. They become line indices, widened by twice
    /// the mark width above and once below so marks reaching into neighbouring lines still draw:
    /// yceiling 360 with a mark width of 14 gives ytop = 332 / 36 = 9.22.
    /// </summary>
    public void ContinuHoriz(Graphics g, int yceiling, int yfloor)
    {
        int na = par.getNA();
        float IA = IAstat;
        float IT = ITstat;
        float markwidth = getGraphicWidth(g, '﹅', fontA);
        float ytop = (yceiling - 2f * markwidth) / IT;
        float ybottom = (yfloor + markwidth) / IT;
        float ystart = 0f;
        float yend = textbank.totallines;
        if (ystart < ytop)
        {
            ystart = ytop;
        }
        if (yend > ybottom)
        {
            yend = ybottom;
        }
        // Column separators run from ystart to yend, which is the visible band clipped to the
        // document's lines.
        for (int iA = 0; iA <= par.getNA(); iA++)
        {
            g.DrawLine(columnpen, IA * iA, IT * ystart, IA * iA, IT * yend);
        }
        // pls holds the first line of each page in ascending order; the loop skips pages above the
        // band and stops at the first page below it.
        for (int ipage = 0; ipage < textbank.pls.Count; ipage++)
        {
            int linetop = textbank.pls[ipage];
            int linebottom = textbank.pls[ipage] + par.getNT();
            int linenext = linebottom;
            if (linebottom < ytop)
            {
                continue;
            }
            if (linetop > ybottom)
            {
                break;
            }
            // ratio is the page's real length over NT. A short page gets a slanted left edge: a
            // next page 10 lines on with NT = 20 gives ratio 0.5 and left = 11, a full page gives
            // left = 2.
            double ratio = 1;
            if (ipage < textbank.pls.Count - 1)
            {
                linenext = textbank.pls[ipage + 1];
                ratio = (double)(textbank.pls[ipage + 1] - textbank.pls[ipage]) / par.getNT();
            }
            int outerleft = 20;
            int innerleft = 2;
            int outerright = 20;
            int innerright = 2;
            int left = (int)(outerleft * (1 - ratio) + innerleft * ratio);
            int right = (int)(outerright * (1 - ratio) + innerright * ratio);
            // The last page keeps ratio 1, draws a full-width bottom rule and rules only up to its
            // nominal bottom.
            if (ipage == textbank.pls.Count - 1)
            {
                left = innerleft;
                linenext = linebottom;
                g.DrawLine(framepen, -innerleft, IT * linebottom, IA * na + outerright, IT * linebottom);
            }
            else
            {
                g.DrawLine(framepen, IA * na + right, IT * linebottom, IA * na + outerright, IT * linebottom);
            }
            g.DrawLine(framepen, -outerleft, IT * linetop, IA * na + innerright, IT * linetop);
            g.DrawLine(framepen, IA * na + innerright, IT * linetop, IA * na + outerright, IT * linebottom);
            g.DrawLine(framepen, -outerleft, IT * linetop, -left, IT * linenext);
            g.DrawString((ipage + 1).ToString(), smallfont, pagebrush, -16f, IT * linetop + 5f);
            for (int line = linetop + 1; line < linenext; line++)
            {
                g.DrawLine(linepen, 0f, IT * line, IA * na, IT * line);
            }
        }
        // Selection shading covers indices from getiL up to but not including getiR; wofi gives
        // each character's width in cells.
        for (int isel = textbank.getiL(); isel < textbank.getiR(); isel++)
        {
            int selwidth = (int)(textbank.wofi[isel] * IA);
            TextBank.TextPlace np = textbank.placeLs[isel];
            g.FillRectangle(darkbrush, np.A * IA, np.Ttotal * IT, selwidth, IT);
        }
        horizcommon(g, 0, IA, IT, ytop, ybottom);
    }

    /// <summary>
    /// xeast and xwest are the visible x range in translated coordinates. The page loop and
    /// verticommon treat xe and xw as the lowest and highest line indices to draw.
    /// </summary>
    public void ContinuVerti(Graphics g, int xeast, int xwest)
    {
        int na = par.getNA();
        float IA = IAstat;
        float IT = ITstat;
        float markwidth = getGraphicWidth(g, '﹅', fontA);
        float xe = (xeast - 2f * markwidth) / IT;
        float xw = (xwest + markwidth) / IT;
        float xfar = textbank.totallines;
        float xnear = 0f;
        if (xnear > -xe)
        {
            xnear = -xe;
        }
        if (xfar < -xw)
        {
            xfar = -xw;
        }
        for (int iA = 0; iA <= na; iA++)
        {
            g.DrawLine(columnpen, -(IT * xfar), IA * iA, -IT * xnear, IA * iA);
        }
        for (int ipage = 0; ipage < textbank.pls.Count; ipage++)
        {
            int linetop = textbank.pls[ipage];
            int linebottom = textbank.pls[ipage] + par.getNT();
            int linenext = linebottom;
            if (linebottom < xe)
            {
                continue;
            }
            if (linetop > xw)
            {
                break;
            }
            double ratio = 1;
            if (ipage < textbank.pls.Count - 1)
            {
                linenext = textbank.pls[ipage + 1];
                ratio = (double)(textbank.pls[ipage + 1] - textbank.pls[ipage]) / par.getNT();
            }
            int outertop = 20;
            int innertop = 2;
            int outerbottom = 20;
            int innerbottom = 2;
            int top = (int)(outertop * (1 - ratio) + innertop * ratio);
            int bottom = (int)(outerbottom * (1 - ratio) + innerbottom * ratio);
            if (ipage == textbank.pls.Count - 1)
            {
                top = innertop;
                linenext = linebottom;
                g.DrawLine(framepen, -(IT * linebottom), -innertop, -(IT * linebottom), IA * na + outerbottom);
            }
            else
            {
                g.DrawLine(framepen, -(IT * linebottom), IA * na + bottom, -(IT * linebottom), IA * na + outerbottom);
            }
            g.DrawLine(framepen, -(IT * linetop), -outertop, -(IT * linetop), IA * na + innerbottom);
            g.DrawLine(framepen, -(IT * linetop), IA * na + innerbottom, -(IT * linebottom), IA * na + outerbottom);
            g.DrawLine(framepen, -(IT * linetop), -outertop, -(IT * linenext), -top);
            g.DrawString((ipage + 1).ToString(), smallfont, pagebrush, -(IT * linetop + 19f), -16f);
            for (int line = linetop + 1; line < linenext; line++)
            {
                g.DrawLine(linepen, -(IT * line), 0f, -(IT * line), IA * na);
            }
        }
        for (int isel = textbank.getiL(); isel < textbank.getiR(); isel++)
        {
            int selwidth = (int)(textbank.wofi[isel] * IA);
            TextBank.TextPlace np = textbank.placeLs[isel];
            // Line Ttotal covers x from -(Ttotal + 1) * IT, so the shade is one line wide and
            // selwidth pixels tall.
            g.FillRectangle(darkbrush, -((np.Ttotal + 1) * IT), np.A * IA, IT, selwidth);
        }
        // The "edit" mode keeps verticommon from applying the design-mode bag shift.
        verticommon(g, 0, IA, IT, xe, xw, "edit");
    }

    /// <summary>
    /// Double-buffered surface on which every TextPanel drawing and mouse event happens; its
    /// OnPaint hands straight to onpaint.
    /// </summary>
    public class OverPanel : Panel
    {
        private TextPanel par;
        public OverPanel(TextPanel partf)
        {
            par = partf;
            DoubleBuffered = true;
            BackColor = Color.Beige;
            Cursor = par.par.cursorhoriz;
        }

        /// <summary>
        /// Adding 0.5 and truncating snaps to the nearest cell boundary: e.X = 58 gives 35 / 20 +
        /// 0.5 = 2.25, so iA = 2. Negative results are clamped to 0.
        /// </summary>
        private int getiA(MouseEventArgs e)
        {
            int iA;
            if (par.par.menu_Mode_Vertical.Checked)
            {
                iA = (int)(0.5 + (e.Y - par.Abase) / IAstat);
            }
            else
            {
                iA = (int)(0.5 + (e.X - par.Abase) / IAstat);
            }
            if (iA < 0)
            {
                iA = 0;
            }

            return iA;
        }

        /// <summary>
        /// Truncates to the line under the pointer: e.Y = 100 with ETshift 200 gives 300 / 36 =
        /// 8.33, so iT = 8. Vertical mode counts leftwards from STshift.
        /// </summary>
        private int getiT(MouseEventArgs e)
        {
            int iT;
            if (par.par.menu_Mode_Vertical.Checked)
            {
                iT = (int)((par.STshift - e.X) / ITstat);
            }
            else
            {
                iT = (int)((e.Y + par.ETshift) / ITstat);
            }
            if (iT < 0)
            {
                iT = 0;
            }
            return iT;
        }

        /// <summary>
        /// setidn sets the selection anchor; later moves extend the selection from it through
        /// setiup.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int iA = getiA(e);
            int iT = getiT(e);
            int i = par.par.textbank.getifromiAiTip(iA, iT, par.presentpage);
            par.par.textbank.setidn(i);
            par.nowdown = true;
            par.overpanel.Refresh();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!par.nowdown)
            {
                return;
            }
            int iA = getiA(e);
            int iT = getiT(e);
            int i = par.par.textbank.getifromiAiTip(iA, iT, par.presentpage);
            par.par.textbank.setiup(i);
            par.overpanel.Refresh();
        }
        /// <summary>
        /// OnMouseMove runs first, while nowdown is still true, so the release point becomes the
        /// selection end.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            OnMouseMove(e);
            par.nowdown = false;
            par.rich.Text = "";
            par.rich.Select(0, 0);
            par.rich.Select();
            // Effect buttons show for a non-empty selection and hide for an empty one; when _iL is
            // greater than _iR neither call is made.
            if (par.par.textbank._iL < par.par.textbank._iR)
            {
                par.par.controlPanel.showeffectbuttons();
            }
            if (par.par.textbank._iL == par.par.textbank._iR)
            {
                par.par.controlPanel.hideeffectbuttons();
            }
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            par.onpaint(e);
        }
    }

    /// <summary>
    /// Text box that takes keyboard input; its text is moved into the text bank on each change and
    /// then cleared.
    /// </summary>
    public class MyRich : TextBox
    {
        private TextPanel tpanel;

        /// <summary>
        /// Sets the cursor index to -1 and shows a message asking for a paste position and Ctrl-V.
        /// </summary>
        public void addclipboard()
        {
            Multiline = true;
            tpanel.textbank.setcursori(-1);
            MessageBox.Show("貼付け位置を指定し、続いて ctrl-V してください！！！");
        }
        /// <summary>
        /// Passes the key code, cast to char, to Step1edit before the normal key handling, without
        /// calling the base method.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            tpanel.textbank.Step1edit((char)e.KeyCode);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Suppresses Ctrl-C and Ctrl-X so the box does not copy or cut its own short content.
            e.SuppressKeyPress = e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.X);
            base.OnKeyDown(e);
        }

        private List<int> li = new List<int>();
        public MyRich(TextPanel tpaneltf)
        {
            tpanel = tpaneltf;
            Multiline = true;
            Size = new Size(260, 30);
            WordWrap = false;
            Font = tpaneltf.font4fA;
            TextChanged += (o, e) =>
            {
                tpanel.par.edited = true;
                int selstart = this.SelectionStart;
                // The check on SelectionStart stops recursion: setting Text to "" below raises
                // TextChanged again with the caret at 0, which does nothing.
                if (selstart > 0)
                {
                    string sel = Text;

                    string cpedsel = tocp(sel);

                    // A lone newline becomes an empty replacement, so Enter alone only removes the
                    // selected region.
                    if (cpedsel == "\n")
                    {
                        cpedsel = "";
                    }
                    tpanel.textbank.regionalreplace0(cpedsel);
                    // The cursor goes just past the inserted text: typing "ab" puts it at _iL + 2.
                    tpanel.textbank.setcursoripre(tpanel.textbank._iL + cpedsel.Length);
                    Text = "";
                    tpanel.overpanel.Refresh();
                }
            };
        }

        /// <summary>
        /// Drops every carriage return, so "\r\n" becomes "\n" and text indices match the text
        /// bank.
        /// </summary>
        public string tocp(string str)
        {
            string myvalue = "";
            for (int i = 0; i < str.Length; i++)
            {
                char chr = str[i];
                if (chr == '\r')
                {
                    continue;
                }
                myvalue += chr;
            }
            return myvalue;
        }
    }
    /// <summary>
    /// Draws every glyph whose line lies in [ycc, yff), relative to line0, using the given cell
    /// pitches. Because it stops at the first line at or past yff, placeLs must be in ascending
    /// line order.
    /// </summary>
    private void horizcommon(Graphics g, int line0, float IA, float IT, float ycc, float yff)
    {
        for (int isrc = 0; isrc < textbank.text.Length; isrc++)
        {
            String mychr = textbank.text.Substring(isrc, 1);
            if (mychr == "\n" || mychr == "\f")
            {
                continue;
            }
            TextBank.TextPlace np = textbank.placeLs[isrc];
            if (np.Ttotal < ycc)
            {
                continue;
            }
            if (np.Ttotal >= yff)
            {
                break;
            }
            // Each glyph is centred across its wofi cells. Example: A = 3, wofi 1, IA 20 puts the
            // centre at 70; a width of 14 with fsizeA 14.224 gives dx = 6.72 + 2.845 = 9.565, so x
            // = 60.4.
            float fs = getGraphicWidth(g, mychr[0], fontA);
            float dx = fs * 0.48f + fsizeA * 0.2f;
            int i = np.Ttotal - line0;

            Brush brush = forebrush;
            Pen pen = forepen;
            if (isrc >= textbank.getiL() && isrc < textbank.getiR())
            {
                brush = reversebrush;
                pen = reversepen;
            }
            float dy = 0.5f * fsizeA;
            g.DrawString(mychr, fontA, brush,
                IA * (np.A + (textbank.wofi[isrc] * 0.5f)) - dx, (i + 0.5f) * IT - dy);

            // Bit 1 of modifs draws an underline centershiftSS below the line centre across one
            // cell.
            if ((textbank.modifs[isrc] & 1) > 0)
            {
                g.DrawLine(pen, np.A * IA, (i + 0.5f) * IT + centershiftSS, (np.A + 1) * IA, (i + 0.5f) * IT + centershiftSS);
            }
            // Bits 2 to 8 choose the mark: 4, 6 and 8 each give their own symbol, and any other
            // non-zero value (2, 10, 12 or 14) gives the default one, drawn in fontB 2.1 * fsizeA
            // above the centre.
            int j = textbank.modifs[isrc] & 14;
            if (j > 0)
            {
                string str = "﹅";
                float shift = fsizeA * 2.1f;
                if (j == 4)
                {
                    str = "﹆";
                }
                else if (j == 6)
                {
                    str = "•";
                }
                else if (j == 8)
                {
                    str = "◦";
                }
                float w0 = getGraphicWidth(g, str[0], fontA);
                float dx2 = w0 * 0.8f + fsizeA * 0.5f;
                g.DrawString(str, fontB, brush,
                        IA * (np.A + (textbank.wofi[isrc] * 0.5f)) - dx2, (i + 0.5f) * IT - shift);
            }
        }
    }

    /// <summary>
    /// Draws one 1-based page at design scale: cell pitches come from getSA and getST times nfold.
    /// A page past the last shows a message and draws nothing.
    /// </summary>
    public void DesignHoriz(Graphics g, int page, int nfold)
    {
        decimal dIA = par.getSA();
        decimal dIT = par.getST();
        float IA = (float)(dIA * nfold);
        float IT = (float)(dIT * nfold);
        if (page > textbank.pls.Count)
        {
            MessageBox.Show("最終は" + textbank.pls.Count.ToString() + "ページです。");
            return;
        }
        int line0 = textbank.pls[page - 1];
        // The last page has no next start, so it shows at most 100 lines from line0.
        int line0r = line0 + 100;
        if (page < textbank.pls.Count)
        {
            line0r = textbank.pls[page];
        }

        float width = par.getNA() * IA;
        Pen pen = new Pen(par.linecolor);
        // Each line gets rules above and below its centre with separators between inner cells; the
        // loop below adds the two outer borders at iA = 0 and iA = NA.
        for (int iT = 0; iT < par.getNT(); iT++)
        {
            g.DrawLine(pen, 0, (iT + 0.5f) * IT + centershiftSSS, width, (iT + 0.5f) * IT + centershiftSSS);
            g.DrawLine(pen, 0, (iT + 0.5f) * IT - centershiftNNN, width, (iT + 0.5f) * IT - centershiftNNN);
            for (int iA = 1; iA < par.getNA(); iA++)
            {
                float scrxmm = iA * IA;

                g.DrawLine(pen, scrxmm, (iT + 0.5f) * IT - centershiftNNN, scrxmm, (iT + 0.5f) * IT + centershiftSSS);
            }
        }
        for (int iA = 0; iA <= par.getNA(); iA += par.getNA())
        {
            float scrxmm = iA * IA;
            float yh = par.getNT();
            g.DrawLine(pen, scrxmm, 0.5f * IT - centershiftNNN, scrxmm, (yh - 1 + 0.5f) * IT + centershiftSSS);
        }
        pen.Dispose();
        // Passing the page's first line as line0 puts that line in row 0 of the page.
        horizcommon(g, textbank.pls[page - 1], IA, IT, line0, line0r);
    }

    /// <summary>
    /// Vertical version of DesignHoriz; strmode is handed to verticommon, where any value other
    /// than "edit" applies the bag shift.
    /// </summary>
    public void DesignVerti(Graphics g, int page, int nfold, string strmode)
    {
        decimal dIA = par.getSA();
        decimal dIT = par.getST();
        float IA = (float)(dIA * nfold);
        float IT = (float)(dIT * nfold);
        if (page > textbank.pls.Count)
        {
            MessageBox.Show("最終は" + textbank.pls.Count.ToString() + "ページです。");
            return;
        }
        int line0 = textbank.pls[page - 1];
        int line0r = line0 + 100;
        if (page < textbank.pls.Count)
        {
            line0r = textbank.pls[page];
        }

        // Moves the origin to the page's right edge so lines run leftwards at -(i + 0.5) * IT.
        g.TranslateTransform(IT * par.getNT(), 0);
        Pen pen = new Pen(par.linecolor);
        float width = par.getNA() * IA;
        for (int iT = 0; iT < par.getNT(); iT++)
        {
            int i = iT;
            if (par.menu_Mode_Bag.Checked)
            {
                if (i < par.getNT() / 2)
                {
                    i--;
                }
            }
            g.DrawLine(pen, -(i + 0.5f) * IT - centershiftWWW, 0, -(i + 0.5f) * IT - centershiftWWW, width);
            g.DrawLine(pen, -(i + 0.5f) * IT + centershiftEEE, 0, -(i + 0.5f) * IT + centershiftEEE, width);

            for (int iA = 1; iA < par.getNA(); iA++)
            {
                float fixwidth = iA * IA;
                g.DrawLine(pen, -(i + 0.5f) * IT - centershiftWWW, fixwidth, -(i + 0.5f) * IT + centershiftEEE, fixwidth);
            }
        }

        for (int iA = 0; iA <= par.getNA(); iA += par.getNA())
        {
            float fixwidth = iA * IA;
            float x = 0;
            // In bag mode the outer borders reach one slot further right to cover the shifted
            // first line.
            if (par.menu_Mode_Bag.Checked)
            {
                x--;
            }
            g.DrawLine(pen, -(par.getNT() - 1 + 0.5f) * IT - centershiftWWW, fixwidth, -(0.5f + x) * IT + centershiftEEE, fixwidth);
        }
        pen.Dispose();
        verticommon(g, textbank.pls[page - 1], IA, IT, line0, line0r, strmode);
    }
    /// <summary>
    /// Vertical counterpart of horizcommon: same line filter and selection colours, but glyphs use
    /// a vertical string format and sit left of each line centre by centershiftW.
    /// </summary>
    private void verticommon
        (Graphics g, int line0, float IA, float IT, float xe, float xw, string strmode)
    {
        StringFormat sfmt = new StringFormat();
        sfmt.FormatFlags = StringFormatFlags.DirectionVertical;
        for (int isrc = 0; isrc < textbank.text.Length; isrc++)
        {
            String mychr = textbank.text.Substring(isrc, 1);
            if (mychr == "\n" || mychr == "\f")
            {
                continue;
            }
            TextBank.TextPlace np = textbank.placeLs[isrc];
            if (np.Ttotal < xe)
            {
                continue;
            }
            if (np.Ttotal >= xw)
            {
                break;
            }
            float dx = getGraphicWidth(g, mychr[0], fontA);
            float dx2 = dx / 2;
            int i = np.Ttotal - line0;
            // Gives glyphs the same bag-mode slot shift as the grid lines of DesignVerti, except
            // when painting in edit mode.
            if (strmode != "edit")
            {
                if (par.menu_Mode_Bag.Checked)
                {
                    if (i < par.getNT() / 2)
                    {
                        i--;
                    }
                }
            }
            Brush brush = forebrush;
            Pen pen = forepen;
            if (isrc >= textbank.getiL() && isrc < textbank.getiR())
            {
                brush = reversebrush;
                pen = reversepen;
            }
            float wid = fsizeA * 0.2f;
            g.DrawString(mychr, fontA, brush,
                -(i + 0.5f) * IT - centershiftW,
                (np.A + (textbank.wofi[isrc] * 0.5f)) * IA - dx2 - wid, sfmt);
            // Bit 1 of modifs draws a side line centershiftEE right of the line centre, along one
            // cell, 1 pixel lower.
            if ((textbank.modifs[isrc] & 1) > 0)
            {
                g.DrawLine(pen, -((i + 0.5f) * IT - centershiftEE), np.A * IA + 1, -((i + 0.5f) * IT - centershiftEE), (np.A + 1) * IA + 1);
            }

            int j = textbank.modifs[isrc] & 14;
            if (j > 0)
            {
                string str = "﹅";
                if (j == 4)
                {
                    str = "﹆";
                }
                else if (j == 6)
                {
                    str = "•";
                }
                else if (j == 8)
                {
                    str = "◦";
                }
                // Marks are drawn in fontB without the vertical format, 1.2 * fsizeA above the
                // cell centre and shifted left by the mark width over 1.8.
                float plusdis = 1.2f * fsizeA;
                float dx0 = getGraphicWidth(g, str[0], fontA);
                g.DrawString(str, fontB, brush,
                        -(i + 0.5f) * IT - (dx0 / 1.8f),
                        (np.A + (textbank.wofi[isrc] * 0.5f)) * IA - plusdis);
            }
        }
        sfmt.Dispose();
    }
}
