/*
 * Keeps an editable text together with a parallel list of per-character style flags, a caret or
 * selection, a laid-out position for each character, and an undo history. Step1edit applies keys
 * to the text, the flags and the caret, but it does not re-lay out. Step2 re-wraps the text into
 * lines of getNA columns and pages of getNT lines, applies any caret deferred through
 * setcursoripre, and records a history snapshot unless the change came from undo or redo. Caret
 * moves read placeLs, so until Step2 runs again they see the layout from the previous run.
 * InCertif supplies each character's column width and tracks a line-start flag that narrows some
 * characters to one column.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using static InCertif;

public class TextBank
{
    /// <summary>
    /// Index of the current state in the three history lists; tofore and tobefore move it, and
    /// Step2 appends after it.
    /// </summary>
    public int ptrtextsnow = 0;

    private MyForm par;

    /// <summary>
    /// placeLs[i] is the position of character i, and Step2 adds one more entry for the end of the
    /// text, so Count is text.Length + 1 after each Step2 and placeLs[_iL] is valid for any caret
    /// from 0 to the length.
    /// </summary>
    public List<TextPlace> placeLs = new List<TextPlace>();
    /// <summary>
    /// Column width of each character as returned by numsbycode, filled in text order by Step2.
    /// </summary>
    public List<int> wofi = new List<int>();
    /// <summary>
    /// First line number of each page, starting with 0.
    /// </summary>
    public List<int> pls = new List<int>();
    /// <summary>
    /// Style flags, one per character of _text; each edit removes and inserts entries at the same
    /// positions as the text, so the two stay aligned.
    /// </summary>
    public List<int> modifs = new List<int>();

    /// <summary>
    /// Undo history: these three lists grow and shrink together, and the constructor seeds the
    /// first state.
    /// </summary>
    public List<string> _textshence = new List<string>();
    public List<int> _cursorhence = new List<int>();
    public List<List<int>> _modifshence = new List<List<int>>();

    /// <summary>
    /// Style flags of the last copied or cut text, one per character of privateclipboard, so a
    /// paste of that same string can restore them.
    /// </summary>
    public List<int> intsclip = new List<int>();
    string privateclipboard = "";

    /// <summary>
    /// Column the caret aims for when moving between lines; the line moves leave it unchanged, so
    /// repeated moves keep the starting column.
    /// </summary>
    public int ixreal = 0;


    public string _text = "";
    /// <summary>
    /// Anchor of a drag selection, set by setidn and read by setiup.
    /// </summary>
    public int _idn = 0;
    /// <summary>
    /// The selection is the half-open range [_iL, _iR); equal values mean a caret with no
    /// selection.
    /// </summary>
    public int _iL = 0;
    public int _iR = 0;

    public int _iLpreset = -1;
    public bool ctrlvpressed = false;
    public bool ctrlzypressed = false;

    int stati = 0;

    /// <summary>
    /// Caret index that waits for the next Step2, because right after an edit placeLs still holds
    /// the old layout; -1 means none.
    /// </summary>
    int _iLpre = -1;
    /// <summary>
    /// Position of one character: A is its column within its line and Ttotal is its line number
    /// counted from the start of the text.
    /// </summary>
    public struct TextPlace
    {
        public int A;
        public int Ttotal;

        public TextPlace(int atf, int ttotaltf)
        {
            A = atf;
            Ttotal = ttotaltf;
        }
    }

    /// <summary>
    /// Start line of the last page plus one page of lines, so the count is rounded up to whole
    /// pages: with pls = {0, 20} and 20 lines per page it gives 40.
    /// </summary>
    public int totallines
    {
        get
        {
            return pls[pls.Count - 1] + par.getNT();
        }
    }

    /// <summary>
    /// Seeds the history with an empty state at caret 0, so Step2 can compare against
    /// _textshence[0] on its first run, and gives pls and placeLs the single entries that an empty
    /// text lays out to.
    /// </summary>
    public TextBank(MyForm partf)
    {
        par = partf;
        _textshence.Add("");
        _cursorhence.Add(0);
        _modifshence.Add(new List<int>());
        pls.Add(0);
        placeLs.Add(new TextPlace(0, 0));
    }

    /// <summary>
    /// Gives every character flag 0 and puts the caret at 0; setcursori runs before Step2 and reads
    /// placeLs[0], which exists for any layout.
    /// </summary>
    public void purgetext(string str)
    {
        text = str;
        modifs.Clear();
        for (int i = 0; i < _text.Length; i++)
        {
            modifs.Add(0);
        }
        setcursori(0);
        Step2();
    }

    public string text
    {
        get
        {
            return _text;
        }
        set
        {
            // Each assignment uses up one pending combochangeticket; with none pending it clears
            // par.filenameactive. tofore and tobefore write _text directly and so do neither.
            if (par.controlPanel.combochangeticket > 0)
            {
                par.controlPanel.combochangeticket--;
            }
            else
            {
                par.filenameactive = null;
            }
            _text = value;
        }
    }

    /// <summary>
    /// ic is compared with values equal to Keys codes: 16 and 17 are ShiftKey and ControlKey, '%'
    /// '&amp;' '\'' '(' are 37 to 40 (Left, Up, Right, Down), '.' is 46 (Delete) and '\b' is 8
    /// (Back).
    /// </summary>
    public void Step1edit(char ic)
    {
        // A negative value means a non-empty selection, which several cases require.
        int iucursori = getcursori();
        ctrlvpressed = false;
        if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
        {
            if (ic == 17 || ic == 16)
            { //control and shift
                return;
            }
            par.controlPanel.hideeffectbuttons();
            switch (ic)
            {
                // Only sets the flag that regionalreplace0 reads, and returns before the repaint.
                case 'V':
                    ctrlvpressed = true;
                    return;
                // Puts the selection on the system clipboard and also keeps its text and flags
                // privately, so a paste of exactly that text can get the flags back.
                case 'C':
                    if (iucursori < 0)
                    {
                        int bui = getiL();
                        string copyt = text.Substring(bui, getiR() - bui);
                        Clipboard.SetText(copyt);
                        privateclipboard = copyt;
                        intsclip.Clear();
                        intsclip = listcopy(bui, _iR, modifs);
                    }
                    return;
                // Shift selects redo, otherwise undo; ctrlzypressed stops the next Step2 from
                // recording the restored state as a new edit.
                case 'Z':
                    if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        tofore();
                    }
                    else
                    {
                        tobefore();
                    }
                    ctrlzypressed = true;
                    break;
                case 'X':
                    if (iucursori < 0)
                    {
                        int bui = getiL();
                        string copyt = text.Substring(bui, getiR() - bui);
                        Clipboard.SetText(copyt);
                        privateclipboard = copyt;
                        intsclip.Clear();
                        intsclip = listcopy(bui, _iR, modifs);
                        regionalremovefull(_iL, _iR);
                        setcursori(bui);
                    }
                    break;
                // Ctrl+Enter inserts a form feed, which Step2 turns into a page break; the caret
                // is deferred because placeLs has no entry yet for the new length.
                case '\r':
                    regionalreplace0("\f");
                    setcursoripre(_iL + 1);
                    break;
                // On a selection, B toggles bit 0 and S, D, F, G write 2, 4, 6, 8 into bits 1 to
                // 3; W clears all flags. The caret then collapses to the right end.
                case 'B':
                    if (iucursori < 0)
                    {
                        regionallysetmodi(1);
                        setcursori(_iR);
                    }
                    break;
                case 'S':
                    if (iucursori < 0)
                    {
                        regionallysetmodi(2);
                        setcursori(_iR);
                    }
                    break;
                case 'D':
                    if (iucursori < 0)
                    {
                        regionallysetmodi(4);
                        setcursori(_iR);
                    }
                    break;
                case 'F':
                    if (iucursori < 0)
                    {
                        regionallysetmodi(6);
                        setcursori(_iR);
                    }
                    break;
                case 'G':
                    if (iucursori < 0)
                    {
                        regionallysetmodi(8);
                        setcursori(_iR);
                    }
                    break;
                case 'W':
                    if (iucursori < 0)
                    {
                        regionallyresetmodi();
                        setcursori(_iR);
                    }
                    break;
                case 'E':
                    break;
                case 'T':
                    break;
                case 'U':
                    break;
                case 'Y':
                    break;
                default:
                    break;
            }

            // Column memory is read from the layout of the last Step2.
            ixreal = placeLs[_iL].A;
            par.textpanel.overpanel.Refresh();
        }
        else
        {
            par.controlPanel.hideeffectbuttons();
            // In vertical mode the arrows are rotated: up and down step through characters, left
            // goes to the next line and right to the previous one.
            bool imodevertical = false;
            if (par.menu_Mode_Vertical.Checked)
            {
                imodevertical = true;
            }
            switch (ic)
            {
                case '\r':
                    regionalreplace0("\n");
                    setcursoripre(_iL + 1);
                    break;
                case '\f':
                    regionalreplace0("\f");
                    setcursoripre(_iL + 1);
                    break;
                // Delete removes the selection, or else the character after the caret unless the
                // caret is at the end.
                case '.':
                    if (iucursori < 0)
                    {
                        regionalremovefull(_iL, _iR);
                        setcursori(_iL);
                    }
                    else if (iucursori < text.Length)
                    {
                        regionalremovefull(_iL, _iL + 1);
                    }
                    break;
                // Backspace removes the selection, or else the character before the caret unless
                // the caret is at 0.
                case '\b':
                    if (iucursori < 0)
                    {
                        regionalremovefull(_iL, _iR);
                        setcursori(_iL);
                    }
                    else if (iucursori > 0)
                    {
                        regionalremovefull(_iL - 1, _iL);
                        setcursori(iucursori - 1);
                    }
                    break;
                case '%':
                    if (imodevertical)
                    {
                        if (iucursori < 0)
                        {
                            setcursori(getiR());
                        }
                        else
                        {
                            // Returns early so ixreal keeps the target column instead of taking
                            // the landing column.
                            inc10cursori();
                            par.textpanel.overpanel.Refresh();
                            return;
                        }
                    }
                    else
                    {
                        adec(iucursori);
                    }
                    break;
                case '\'':
                    if (imodevertical)
                    {
                        if (iucursori < 0)
                        {
                            setcursori(getiL());
                        }
                        else
                        {
                            dec10cursori();
                            par.textpanel.overpanel.Refresh();
                            return;
                        }
                    }
                    else
                    {
                        ainc(iucursori);
                    }
                    break;
                case '&':
                    if (imodevertical)
                    {
                        adec(iucursori);
                    }
                    else
                    {
                        if (iucursori < 0)
                        {
                            setcursori(getiL());
                        }
                        else
                        {
                            dec10cursori();
                            par.textpanel.overpanel.Refresh();
                            return;
                        }
                    }
                    break;
                case '(':
                    if (imodevertical)
                    {
                        ainc(iucursori);
                    }
                    else
                    {
                        if (iucursori < 0)
                        {
                            setcursori(getiR());
                        }
                        else
                        {
                            inc10cursori();
                            par.textpanel.overpanel.Refresh();
                            return;
                        }
                    }
                    break;
            }

            ixreal = placeLs[_iL].A;
            par.textpanel.overpanel.Refresh();
        }
    }

    /// <summary>
    /// Replaces the selection with strtoadd and rebuilds flags at the same place: "abcd" with [1,
    /// 3) and "XY" gives "aXYd", removing two flags at 1 and inserting two. The new flags are 0
    /// unless this is a pending paste of exactly privateclipboard. Caret placement is left to the
    /// caller.
    /// </summary>
    public void regionalreplace0(string strtoadd)
    {
        text = _text.Substring(0, _iL) + strtoadd + _text.Substring(_iR);
        for (int i = _iL; i < _iR; i++)
        {
            modifs.RemoveAt(_iL);
        }
        int ipana = _iL + strtoadd.Length;
        // Requiring equal strings ensures intsclip has one flag per inserted character, since both
        // were taken from the same range.
        bool dastrs = (strtoadd == privateclipboard);
        if ((ctrlvpressed) & dastrs)
        {
            for (int i = _iL; i < ipana; i++)
            {
                modifs.Insert(i, intsclip[i - _iL]);
            }
            ctrlvpressed = false; //el a s-a proces
        }
        else
        {
            for (int i = _iL; i < ipana; i++)
            {
                modifs.Insert(_iL, 0);
            }
        }
    }
    /// <summary>
    /// Removes [L, R) from the text and the same number of flags at L.
    /// </summary>
    void regionalremovefull(int L, int R)
    {
        text = _text.Substring(0, L) + _text.Substring(R);
        for (int i = L; i < R; i++)
        {
            modifs.RemoveAt(L);
        }
    }

    /// <summary>
    /// Flag layout: bit 0 stands alone, bits 1 to 3 hold a value, and bits 4 and up are kept. f 0
    /// clears bits 0 to 3, f 1 toggles bit 0, and any other f clears bits 1 to 3 and XORs f in:
    /// flag 11 with f 4 keeps bit 0 and gives 1 ^ 4 = 5.
    /// </summary>
    public void regionallysetmodi(int f)
    {
        if (f == 0)
        {
            for (int i = _iL; i < _iR; i++)
            {
                modifs[i] = modifs[i] / 16 * 16;
            }
        }
        else if (f == 1)
        {
            for (int i = _iL; i < _iR; i++)
            {
                modifs[i] = modifs[i] ^ f;
            }
        }
        else
        {
            for (int i = _iL; i < _iR; i++)
            {
                int f0 = modifs[i];
                int f1 = f0 & 1;
                int f2 = f0 / 16 * 16;
                int f3 = (f1 | f2) ^ f;
                modifs[i] = f3;
            }
        }
    }

    void regionallyresetmodi()
    {
        for (int i = _iL; i < _iR; i++)
        {
            modifs[i] = 0;
        }
    }

    /// <summary>
    /// Rebuilds placeLs, wofi and pls from the whole text, with iA columns per line and iT lines
    /// per page.
    /// </summary>
    public void Step2()
    {
        //word bank
        int iA = par.getNA();
        int iT = par.getNT();
        placeLs = new List<TextPlace>();
        wofi = new List<int>();
        pls.Clear();
        pls.Add(0);
        int ilineino = 0;
        int iloc = 0;
        int ipai = 0;
        // True at the start and after each newline or form feed, kept through spaces; numsbycode
        // both reads and updates it.
        bool inmodelinetop = true;
        for (int i = 0; i < text.Length; i++)
        {
            char icaracteri = text[i];
            int width = numsbycode(ref inmodelinetop, icaracteri);
            wofi.Add(width);
            if (icaracteri == '\n')
            {
                placeLs.Add(new TextPlace(iloc, ilineino));
                iloc = 0;
                ilineino++;
                if ((ilineino - ipai) >= iT)
                {
                    ipai += iT;
                    pls.Add(ilineino);
                }
            }
            else if (icaracteri == '\f')
            {
                placeLs.Add(new TextPlace(iloc, ilineino));

                ilineino++;
                ipai = ilineino;
                pls.Add(ilineino);
                iloc = 0;
            }
            else if (iloc == iA && "}」』】］〕₎）｝｠〉›»＞≫｠〗〛]〙⁆,.;、。".IndexOf(icaracteri)>=0)
            {
                iloc = 0;
                ilineino++;
                placeLs[placeLs.Count - 1] = new TextPlace(iloc, ilineino);
                if ((ilineino - ipai) >= iT)
                {
                    ipai += iT;
                    pls.Add(ipai);
                }
                placeLs.Add(new TextPlace(1, ilineino));
                iloc = 1 + wofi[wofi.Count - 1];
            }
            else if ((iloc + 1) >= iA && "{「【『［〔₍（｛｟〈‹«＜≪〖〚[〘⁅".IndexOf(icaracteri) >= 0)
            {
                iloc = 0;
                ilineino++;
                if ((ilineino - ipai) >= iT)
                {
                    ipai += iT;
                    pls.Add(ipai);
                }
                placeLs.Add(new TextPlace(iloc, ilineino));
                iloc += wofi[wofi.Count - 1];
            }
            else
            {
                // Other characters wrap when their width would overrun iA: with iA 10, iloc 9 and
                // width 2 the character goes to column 0 of the next line.
                if ((iloc + wofi[wofi.Count - 1]) > iA)
                {
                    iloc = 0;
                    ilineino++;
                    if ((ilineino - ipai) >= iT)
                    {
                        ipai += iT;
                        pls.Add(ipai);
                    }
                }
                placeLs.Add(new TextPlace(iloc, ilineino));
                iloc += wofi[wofi.Count - 1];
            }
        }
        //forca ultimul element:
        placeLs.Add(new TextPlace(iloc, ilineino));

        // Applied here because placeLs now matches the edited text.
        if (_iLpre >= 0)
        {
            _iL = _iR = _iLpre;
            richtowardcursor();
            _iLpre = -1;
        }
        if (ctrlzypressed)
        {
            ctrlzypressed = false;
        }
        else
        {
            // A state is added only when text or flags differ from the current one, after dropping
            // the redo states: with three states and the pointer at 1, an edit removes index 2,
            // appends a new one there and moves the pointer to 2.
            if ((_textshence[ptrtextsnow] != _text) || (!equalf(_modifshence[ptrtextsnow], modifs)))
            {
                for (int i = _textshence.Count - 1; i > ptrtextsnow; i--)
                {
                    _textshence.RemoveAt(i);
                    _modifshence.RemoveAt(i);
                    _cursorhence.RemoveAt(i);
                }
                _textshence.Add(_text);
                // A copy, so later in-place edits of modifs leave the stored state unchanged.
                _modifshence.Add(copylist(modifs));
                _cursorhence.Add(getcursori());
                ptrtextsnow++;
            }
        }
    }
    /// <summary>
    /// Returns the caret index, or -1 while a selection is non-empty.
    /// </summary>
    public int getcursori()
    {
        if (_iL == _iR)
        {
            return _iL;
        }
        return -1;
    }

    public void setcursori(int i)
    {
        _iL = _iR = i;
        richtowardcursor();
    }
    public void setcursoripre(int i)
    {
        _iLpre = i;
    }
    /// <summary>
    /// Steps left, clamped at 0; inccursori clamps at text.Length.
    /// </summary>
    public void deccursori()
    {
        _iL--;
        if (_iL < 0)
        {
            _iL = 0;
        }
        _iR = _iL;
        richtowardcursor();
    }
    public void inccursori()
    {
        _iL++;
        if (_iL > text.Length)
        {
            _iL = text.Length;
        }
        _iR = _iL;
        richtowardcursor();
    }
    public void dec10cursori()
    {
        TextPlace intactpl = placeLs[_iL];
        int iPlace = _iL;
        for (; iPlace > 0; iPlace--)
        {
            TextPlace checkpl = placeLs[iPlace];
            if (checkpl.Ttotal != intactpl.Ttotal)
            {
                break;
            }
        }
        for (; iPlace > 0; iPlace--)
        {
            if (placeLs[iPlace].A <= ixreal)
            {
                break;
            }
        }
        _iR = _iL = iPlace;

        par.textpanel.richtowardcursornonreal();
    }
    public void inc10cursori()
    {
        TextPlace intactpl = placeLs[_iL];
        int iPlace = _iL + 1;
        int newitarget = 0;
        for (; iPlace <= text.Length; iPlace++)
        {
            TextPlace checkpl = placeLs[iPlace];
            if (checkpl.Ttotal != intactpl.Ttotal)
            {
                newitarget = checkpl.Ttotal;
                break;
            }
        }
        for (; iPlace <= text.Length; iPlace++)
        {
            TextPlace checkpl = placeLs[iPlace];

            if (checkpl.A > ixreal || checkpl.Ttotal != newitarget)
            {
                break;
            }
        }
        _iR = _iL = iPlace - 1;

        par.textpanel.richtowardcursornonreal();
    }

    /// <summary>
    /// With a selection, collapses to its left end; otherwise steps left. ainc mirrors this to the
    /// right.
    /// </summary>
    private void adec(int icursori)
    {
        if (icursori < 0)
        {
            setcursori(getiL());
        }
        else
        {
            deccursori();
        }
    }
    private void ainc(int icursori)
    {
        if (icursori < 0)
        {
            setcursori(getiR());
        }
        else
        {
            inccursori();
        }
    }

    /// <summary>
    /// Starts a drag: anchor and caret both at i. setiup then orders the two ends so _iL &lt;= _iR.
    /// </summary>
    public void setidn(int i)
    {
        _idn = _iR = _iL = i;
    }
    public void setiup(int iup)
    {
        if (_idn <= iup)
        {
            _iL = _idn;
            _iR = iup;
        }
        else
        {
            _iL = iup;
            _iR = _idn;
        }
        richtowardcursor();
    }
    public int getiL()
    {
        return _iL;
    }
    public int getiR()
    {
        return _iR;
    }

    /// <summary>
    /// Acts only for a caret: calls the text panel's richtowardcursornonreal and stores the caret
    /// column in ixreal.
    /// </summary>
    void richtowardcursor()
    {
        if (_iL == -1)
        {

        }
        else if (_iL == _iR)
        {
            par.textpanel.richtowardcursornonreal();
            ixreal = placeLs[_iL].A;
        }
    }

    /// <summary>
    /// Redo, writing _text directly to bypass the setter. The caret waits for the next Step2, since
    /// placeLs still matches the previous text. tobefore is the same for undo.
    /// </summary>
    public void tofore()
    {
        if (ptrtextsnow < _textshence.Count - 1)
        {
            ptrtextsnow++;
            _text = _textshence[ptrtextsnow];
            modifs = copylist(_modifshence[ptrtextsnow]);
            setcursoripre(_cursorhence[ptrtextsnow]);
        }
    }

    public void tobefore()
    {
        if (ptrtextsnow > 0)
        {
            ptrtextsnow--;
            _text = _textshence[ptrtextsnow];
            modifs = copylist(_modifshence[ptrtextsnow]);
            setcursoripre(_cursorhence[ptrtextsnow]);
        }
    }

    public List<int> copylist(List<int> ltf)
    {
        List<int> newlist = new List<int>();
        for (int i = 0; i < ltf.Count; i++)
        {
            newlist.Add(ltf[i]);
        }
        return newlist;
    }

    /// <summary>
    /// Copies intstf from the field _iL up to iRlim.
    /// </summary>
    private List<int> listcopy(int iL, int iRlim, List<int> intstf)
    {
        List<int> newlist = new List<int>();
        for (int i = _iL; i < iRlim; i++)
        {
            newlist.Add(intstf[i]);
        }
        return newlist;
    }

    bool equalf(List<int> a, List<int> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        for (int i = 0; i < a.Count; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Maps column iA on line iT to a text index by scanning in order. It returns the first
    /// position on that line whose column reaches iA; failing that, the position just before the
    /// next line's first, which ends line iT; failing both, the end of the text.
    /// </summary>
    public int getifromiAiTip(int iA, int iT, int ip)
    {
        int beta = placeLs.Count;
        for (int i = 0; i < beta; i++)
        {
            if (placeLs[i].Ttotal > iT)
            { //dc nu se afla pe tipa:
                return i - 1;
            }
            else
            if (placeLs[i].Ttotal == iT)
            {
                if (placeLs[i].A >= iA)
                {
                    return i;
                }
            }
        }
        return beta - 1;
    }
}
/// <summary>
/// Works out how many columns a character takes when laid out.
/// </summary>
public class InCertif
{
    /// <summary>
    /// Newline (10) and form feed (12) set the flag, space (32) and 12288 keep its value, and
    /// anything else clears it. Other codes below 32 are 0 wide. In several ranges from 9312 up,
    /// widths of 2 or 3 drop to 1 when the flag was set on entry.
    /// </summary>
    public static int numsbycode(ref bool modelinetoptf, char chr)
    {
        bool modlino = modelinetoptf;
        modelinetoptf = false;
        int dasi = chr;
        if (dasi < 9312)
        {
            if (dasi < 33)
            {
                if (dasi == 32)
                {
                    modelinetoptf = modlino;
                    return 1;
                }
                else
                {
                    if (dasi == 10 || dasi == 12)
                    {
                        modelinetoptf = true;
                    }
                    return 0;
                }
            }

            else if ((dasi < 8528) || dasi >= 8543)
            {
                return 1;
            }
            else if (dasi == 8530)
            { //mai mare
                return 4;
            }
            else
            {
                return 3;
            }
        }
        else if (dasi < 10102)
        {
            if (dasi < 9372)
            {
                // In runs of 20 codes, the first nine are 2 wide and the rest 3: 9312 gives 2,
                // 9321 gives 3, 9332 gives 2.
                int a = dasi - 9312;
                if (modlino) return 1;
                if ((a < 60) && (a % 20) < 9)
                {
                    return 2;
                }
                else return 3;
            }
            else
            {
                if (dasi < 9472)
                {
                    if (modlino) return 1;
                    if (dasi < 9451) return 2;
                    if (dasi < 9461) return 3;
                    if (dasi < 9470) return 2;
                    if (dasi < 9471) return 3;
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
        else if (dasi < 10132)
        {
            // The same in runs of 10: 10102 gives 2, 10111 gives 3.
            int a = dasi - 10102;
            if (modlino) return 1;
            if ((a % 10) < 9)
            {
                return 2;
            }
            else return 3;
        }

        else if (dasi < 13312)
        {
            if (dasi < 12800)
            {
                if (dasi == 12288)
                {
                    modelinetoptf = modlino;
                }
                return 1;
            }
            else if (dasi < 12871)
            {
                if (modlino) return 1;
                return 2;
            }
            else if (dasi < 12896)
            {
                if (modlino) return 1;
                return 3;
            }
            else if (dasi < 12977)
            {
                if (modlino && dasi >= 12928 && dasi < 12945) return 1;
                return 2;
            }
            else if (dasi < 12992)
            {
                if (modlino) return 1;
                return 3;
            }
            else if (dasi < 13056)
            {
                if (modlino && dasi < 12992 + 12) return 1;
                if (((dasi == 13005) || (dasi == 13007))) return 3;
                if (modlino && dasi >= 12992 + 16 && dasi < 13056 - 1) return 1;
                return 2;
            }
            else
            { //diverse cu exceptii...
                return specialcase(chr);
            }
        }
        else
        {//adica toatause...
            return 1;
        }
    }
    static string strs2 = "㌥㌦㌧㌨㌰㌱㌐㌔㌷㌿㍉㍋㍒㍕㍘㍙㍚㍛㍜㍝㍞㍟㍠㍡㍲㍳㍵㍶㍷㍺㍻㍼㍽㍾㎀㎁㎂㎃㎄㎅㎆㎇㎊㎋㎌㎍㎎㎏㎐㎕㎖㎗㎘㎙㎚㎛㎜㎝㎞㎡㎥㎩㎰㎱㎲㎳㎴㎵㎶㎷㎸㎹㎺㎻㎼㎽㎾㎿㏀㏁㏃㏄㏅㏈㏉㏊㏋㏌㏎㏏㏐㏑㏓㏔㏗㏚㏛㏜㏝㏠㏡㏢㏣㏤㏥㏦㏧㏨";
    /// <summary>
    /// Lists checked by specialcase: a character in strs3 is 3 wide, strs4 4, strs5 5, strs6 6.
    /// </summary>
    static string strs3 = "㌃㌅㌆㌉㌊㌋㌎㌏㌑㌘㌜㌝㌞㌢㌣㌤㌩㌪㌬㌯㌵㌸㌹㌺㌻㌼㌾㍀㍁㍂㍄㍅㍆㍎㍏㍐㍓㍗㍢㍣㍤㍥㍦㍧㍨㍩㍪㍫㍬㍭㍮㍯㍰㍱㍴㍸㍹㎈㎑㎒㎓㎔㎟㎠㎢㎣㎤㎦㎧㎪㎫㎬㎭㏇㏒㏕㏖㏙㏞㏟㏩㏪㏫㏬㏭㏮㏯㏰㏱㏲㏳㏴㏵㏶㏷㏸㏹㏺㏻㏼㏽㏾㏿";
    static string strs4 = "㌀㌁㌂㌄㌇㌈㌌㌍㍃㌒㌓㌛㌟㌡㌭㌳㌶㌽㍈㍊㍌㍍㍑㍔㍿㎉㎨㏂㏆㏍㏘";
    static string strs5 = "㌕㌗㌠㌚㌫㌮㌲㌙㌴㍇㍖㎮";
    static string strs6 = "㌖㎯";

    public InCertif()
    {

    }

    /// <summary>
    /// Checks the lists from strs3 upward and returns the first match; a character in none of them
    /// is 2 wide.
    /// </summary>
    private static int specialcase(char chr)
    {
        if (strs3.IndexOf(chr) >= 0) return 3;
        if (strs4.IndexOf(chr) >= 0) return 4;
        if (strs5.IndexOf(chr) >= 0) return 5;
        if (strs6.IndexOf(chr) >= 0) return 6;
        return 2;
    }
}
