using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// One test a job of the program, each through MyForm as Main runs it.
public class JobTests
{
    [Fact]
    public void Start_opens_edit_mode_on_a_26_by_20_grid()
    {
        var f = H.NewForm();
        H.Run(f, () =>
        {
            Assert.Equal(new[] { "ファイル(&F)", "モード(&M)", "フォント(&N)", "改ページ" },
                f.Controls.OfType<MenuStrip>().Single().Items.Cast<ToolStripItem>().Select(x => x.Text));
            Assert.False(f.menu_Mode_Design.Checked);
            Assert.True(f.textpanel.Visible);
            Assert.False(f.controlPanel2.Visible);
            Assert.Equal("26", f.controlPanel.comboNA.Text);
            Assert.Equal("20", f.controlPanel.comboNT.Text);
            Assert.Equal(26, f.getNA());
            Assert.Equal(20, f.getNT());
            Assert.Equal(new[] { 0 }, f.textbank.pls);
        });
    }

    [Fact]
    public void Edit_types_breaks_lines_moves_and_deletes()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Type(f, "あいう"),
            () => H.Key(f, Keys.Enter),
            () => H.Type(f, "えお"),
            () =>
            {
                Assert.Equal("あいう\nえお", f.textbank.text);
                Assert.Equal(6, f.textbank.getcursori());
                H.Key(f, Keys.Up);
                Assert.Equal(2, f.textbank.getcursori());
                H.Key(f, Keys.Right);
                H.Key(f, Keys.Down);
                Assert.Equal(6, f.textbank.getcursori());
                H.Key(f, Keys.Left);
                H.Key(f, Keys.Back);
                Assert.Equal("あいう\nお", f.textbank.text);
                H.Key(f, Keys.Delete);
                Assert.Equal("あいう\n", f.textbank.text);
                Assert.Equal(new TextBank.TextPlace(0, 1), f.textbank.placeLs[4]);
            });
    }

    [Fact]
    public void Page_break_from_the_menu_and_ctrl_enter()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Focus(f),
            () => H.Type(f, "a"),
            () => H.Item(f, "改ページ").PerformClick(),
            () => H.Type(f, "b"),
            () => H.X("key ctrl+Return"),
            () => H.Type(f, "c"),
            () =>
            {
                Assert.Equal("a\fb\fc", f.textbank.text);
                Assert.Equal(new[] { 0, 1, 2 }, f.textbank.pls);
                Assert.Equal(2, f.textbank.placeLs[4].Ttotal);
            });
    }

    [Fact]
    public void Select_with_the_mouse_and_mark()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Focus(f),
            () => H.Type(f, "abcdef"),
            () => H.X("mousemove " + H.Screen(f.textpanel.overpanel, 25, 15) + " mousedown 1 mousemove "
                + H.Screen(f.textpanel.overpanel, 45, 15) + " mousemove " + H.Screen(f.textpanel.overpanel, 83, 15) + " mouseup 1"),
            () =>
            {
                Assert.Equal(0, f.textbank.getiL());
                Assert.Equal(3, f.textbank.getiR());
                Assert.True(f.controlPanel.buttoneffects.All(b => b.Visible));
                f.controlPanel.buttoneffects[1].PerformClick();
                Assert.Equal("222000", H.Marks(f));
                H.Select(f, 1, 4);
            },
            () => H.X("key ctrl+b"),
            () => { Assert.Equal("233100", H.Marks(f)); H.Select(f, 1, 4); },
            () => H.X("key ctrl+g"),
            () => { Assert.Equal("299900", H.Marks(f)); H.Select(f, 0, 2); },
            () => H.X("key ctrl+w"),
            () => Assert.Equal("009900", H.Marks(f)));
    }

    [Fact]
    public void Copy_cut_and_paste_keep_the_marks()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Focus(f),
            () => H.X("type abcdef"),
            () => H.Select(f, 0, 3),
            () => H.X("key ctrl+s"),
            () => H.Select(f, 0, 3),
            () => H.X("key ctrl+c"),
            () => { Assert.Equal("abc", Clipboard.GetText()); f.textbank.setcursori(6); },
            () => H.X("key ctrl+v"),
            () =>
            {
                Assert.Equal("abcdefabc", f.textbank.text);
                Assert.Equal("222000222", H.Marks(f));
                H.Select(f, 3, 6);
            },
            () => H.X("key ctrl+x"),
            () => { Assert.Equal("abcabc", f.textbank.text); f.textbank.setcursori(0); },
            () => H.X("key ctrl+v"),
            () => { Assert.Equal("defabcabc", f.textbank.text); Assert.Equal("000222222", H.Marks(f)); Clipboard.SetText("xy"); },
            () => H.X("key ctrl+v"),
            () => { Assert.Equal("defxyabcabc", f.textbank.text); Assert.Equal("00000222222", H.Marks(f)); });
    }

    [Fact]
    public void Undo_and_redo_step_through_text_and_marks()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Focus(f),
            () => H.X("type ab"),
            () => { H.Select(f, 0, 2); H.X("key ctrl+d"); },
            () => { Assert.Equal("44", H.Marks(f)); H.X("key ctrl+z"); },
            () => { Assert.Equal("ab", f.textbank.text); Assert.Equal("00", H.Marks(f)); H.X("key ctrl+z"); },
            () => { Assert.Equal("a", f.textbank.text); H.X("key ctrl+shift+z"); },
            () => H.X("key ctrl+shift+z"),
            () => { Assert.Equal("ab", f.textbank.text); Assert.Equal("44", H.Marks(f)); },
            () =>
            {
                // a shorter text loaded over it: undo, then redo to it, puts the cursor where the load put it
                f.textpanel.callpurgetext("x");
                f.textbank.tobefore();
                f.textbank.Step2();
                f.textbank.tofore();
                f.textbank.Step2();
                Assert.Equal(0, f.textbank.getcursori());
            });
    }

    [Fact]
    public void Grid_size_combos_rewrap_the_text()
    {
        var f = H.NewForm();
        H.Run(f,
            () => H.Type(f, new string('a', 60)),
            () =>
            {
                f.controlPanel.comboNA.SelectedItem = "10";
                f.controlPanel.comboNT.SelectedItem = "4";
            },
            () =>
            {
                Assert.Equal(10, f.getNA());
                Assert.Equal(4, f.getNT());
                Assert.Equal(new TextBank.TextPlace(0, 1), f.textbank.placeLs[10]);
                Assert.Equal(new[] { 0, 4 }, f.textbank.pls);
            });
    }

    [Fact]
    public void Vertical_writing_and_bag_binding()
    {
        var f = H.NewForm();
        ToolStripMenuItem mode = H.Item(f, "モード(&M)");
        H.Run(f,
            () => H.Item(f, "モード(&M)", "縦書き／横書き").PerformClick(),
            () =>
            {
                Assert.True(f.menu_Mode_Vertical.Checked);
                Assert.Equal("26", f.controlPanel.comboNT.Items[0]);
                Assert.Equal("20", f.controlPanel.comboNA.Items[0]);
                Assert.Equal(20, f.getNA());
                Assert.Equal(26, f.getNT());
                Assert.Equal(26 * f.panele.STmm, f.panele.whiteWmm, 3);
                H.Item(f, "モード(&M)", "袋綴じ／単純綴じ").PerformClick();
                Assert.Equal(27 * f.panele.STmm, f.panele.whiteWmm, 3);
                f.menu_Mode_Vertical.PerformClick();
            },
            () =>
            {
                Assert.False(f.menu_Mode_Vertical.Checked);
                Assert.Equal(2, mode.DropDownItems.Count);
                Assert.Equal("40", f.controlPanel.comboNT.Items[0]);
            });
    }

    [Fact]
    public void Design_mode_lays_the_page_out_in_mm()
    {
        var f = H.NewForm();
        System.Collections.Generic.List<string> past = null, white = null;
        float left = 0;
        H.Run(f,
            () => H.Type(f, "あいう"),
            () => H.Item(f, "モード(&M)", "デザイン／編集").PerformClick(),
            () =>
            {
                Assert.True(f.panele.Visible);
                Assert.True(f.controlPanel2.Visible);
                Assert.False(f.textpanel.Visible);
                H.Item(f, "罫色(&C)", "Red").PerformClick();
                Assert.Equal(Color.Red, f.linecolor);
                f.controlPanel2.comboSF.SelectedItem = "20";
                Assert.Equal(20f, f.textpanel.F);
                f.controlPanel2.comboSA.SelectedItem = "9";
                Assert.Equal(9m, f.getSA());
                Assert.Equal(26 * 9f, f.panele.whiteWmm, 3);
                left = f.panele.Lmm;
                H.X("search --name CertMakerTest windowfocus");
                H.X("mousemove " + H.Screen(f.panele, 10, (int)f.panele.Tpixel + 100) + " mousemove " + H.Screen(f.panele, 12, (int)f.panele.Tpixel + 100));
            },
            () => H.X("mousedown 1"),
            () => H.X("mousemove_relative 30 0"),
            () => H.X("mousemove_relative 30 0"),
            () => H.X("mouseup 1"),
            () =>
            {
                Assert.Equal(left + 2f, f.panele.Lmm, 3);
                // the design view's call for a page past the last one (Mono repaints under a message box, so not from paint)
                past = H.Answer("OK");
                f.textpanel.DesignHoriz(Graphics.FromImage(new Bitmap(10, 10)), 3, 2);
                Assert.Equal("最終は1ページです。", past.Single());
                white = H.Answer("OK");
                H.X("mousemove " + H.Screen(f.panele, (int)f.panele.Lpixel + 40, (int)f.panele.Tpixel + 40) + " click 1");
            },
            () => { },
            () => Assert.Equal("編集は「モード：デザイン／編集」チェック解除状態で可能です！！！", white.Single()));
    }

    [Fact]
    public void Font_menu_sets_the_drawing_font()
    {
        var f = H.NewForm();
        H.Run(f, () =>
        {
            H.Item(f, "フォント(&N)", "IPAGothic").PerformClick();
            Assert.Equal("IPAGothic", f.textpanel.fontname);
            Assert.Equal("IPAGothic", f.textpanel.fontA.Name);
            Assert.Single(H.Item(f, "フォント(&N)").DropDownItems.Cast<ToolStripMenuItem>(), x => x.Checked);
        });
    }

    [Fact]
    public void Save_and_open_a_jct_document()
    {
        string path = Path.Combine(Path.GetTempPath(), "certmaker-test.jct");
        File.Delete(path);
        var f = H.NewForm();
        H.Run(f,
            () => H.Type(f, "ab①cd"),
            () =>
            {
                H.Item(f, "フォント(&N)", "IPAPGothic").PerformClick();
                f.menu_Color.getItem("Blue").PerformClick();
                f.menu_Mode_Vertical.PerformClick();
                f.menu_Mode_Bag.PerformClick();
                f.menu_File_Swapdir.PerformClick();
                f.controlPanel.comboNA.SelectedItem = "15";
                f.controlPanel.comboNT.SelectedItem = "12";
                f.controlPanel2.comboSF.SelectedItem = "12";
                f.controlPanel2.comboSA.SelectedItem = "7";
                f.controlPanel2.comboST.SelectedItem = "12";
                f.panele.Lmm = 20.5f;
                f.panele.Tmm = 30f;
                f.textbank.modifs = new System.Collections.Generic.List<int> { 3, 3, 0, 9, 9 };
                H.Answer("Save", path);
                H.Item(f, "ファイル(&F)", "名前をつけて保存(&S)").PerformClick();
            });
        Assert.Equal(";IPAPGothic,Blue,True,True,True,15,12,12,7,12,20.5,30,;00,32,03,95,;ab①cd", File.ReadAllText(path));

        string txt = Path.Combine(Path.GetTempPath(), "certmaker-letter.txt");
        var g = H.NewForm();
        System.Collections.Generic.List<string> asked = null, notjct = null;
        H.Run(g,
            () => H.Type(g, "x"),
            () =>
            {
                asked = H.Answer("保存しない");
                H.Answer("Open", path);
                H.Item(g, "ファイル(&F)", "開く(&O)").PerformClick();
                Assert.Equal(new[] { "DialogBoxCheckRetain" }, asked);
                Assert.Equal("ab①cd", g.textbank.text);
                Assert.Equal("33099", H.Marks(g));
                Assert.Equal("IPAPGothic", g.textpanel.fontname);
                Assert.Equal(Color.Blue, g.linecolor);
                Assert.True(g.menu_Mode_Vertical.Checked);
                Assert.True(g.menu_Mode_Bag.Checked);
                Assert.True(g.menu_File_Swapdir.Checked);
                Assert.Equal(15, g.getNA());
                Assert.Equal(12, g.getNT());
                Assert.Equal("12", g.controlPanel2.comboSF.Text);
                Assert.Equal(7m, g.getSA());
                Assert.Equal(12m, g.getST());
                Assert.Equal(20.5f, g.panele.Lmm);
                Assert.Equal(30f, g.panele.Tmm);
                Assert.False(g.edited);
                File.WriteAllText(txt, "拝啓,");
                notjct = H.Answer("OK");
                H.Answer("Open", txt);
                H.Item(g, "ファイル(&F)", "開く(&O)").PerformClick();
                Assert.Equal(new[] { "jctファイルではありません。" }, notjct);
                Assert.Equal("ab①cd", g.textbank.text);
            });

        // bag binding kept from a horizontal page, opened where vertical writing was never chosen
        File.WriteAllText(path, ";IPAGothic,Blue,False,True,False,26,20,14,7,12,20,30,;02,;ab");
        var h = H.NewForm();
        H.Run(h, () =>
        {
            H.Answer("Open", path);
            H.Item(h, "ファイル(&F)", "開く(&O)").PerformClick();
            Assert.Equal("ab", h.textbank.text);
            Assert.False(h.menu_Mode_Vertical.Checked);
        });
    }

    [Fact]
    public void Plain_text_open_and_save()
    {
        string src = Path.Combine(Path.GetTempPath(), "certmaker-in.txt");
        string dst = Path.Combine(Path.GetTempPath(), "certmaker-out.txt");
        File.WriteAllText(src, "拝啓\n本文\f敬具", new UTF8Encoding(false));
        File.Delete(dst);
        var f = H.NewForm();
        H.Run(f,
            () =>
            {
                H.Answer("Open", src);
                H.Item(f, "ファイル(&F)", "プレーン開く(&Q)").PerformClick();
            },
            () =>
            {
                Assert.Equal("拝啓\n本文\f敬具", f.textbank.text);
                Assert.Equal(new[] { 0, 2 }, f.textbank.pls);
                H.Type(f, "前文");
                H.Answer("Save", dst);
                H.Item(f, "ファイル(&F)", "プレーン名前をつけて保存(&P)").PerformClick();
            });
        Assert.Equal("前文拝啓\n本文\f敬具", File.ReadAllText(dst));
    }

    // Needs the PDF printer of the README (cups + printer-driver-cups-pdf); .ci/run sets it up.
    [Fact]
    public void Printer_paper_and_orientation_are_in_force_at_the_next_start()
    {
        var f = H.NewForm();
        H.Run(f, () =>
        {
            H.Item(f, "ファイル(&F)", "プリンタと紙サイズ", "PDF", "8x10").PerformClick();
            f.menu_File_Swapdir.PerformClick();
            H.Item(f, "ファイル(&F)", "終了(&E)").PerformClick();
        });
        var g = new MyForm { Text = "CertMakerTest" };
        H.Run(g, () =>
        {
            Assert.Equal("8x10", g.papersize.PaperName);
            Assert.True(H.Item(g, "ファイル(&F)", "プリンタと紙サイズ", "PDF").Checked);
            Assert.True(H.Item(g, "ファイル(&F)", "プリンタと紙サイズ", "PDF", "8x10").Checked);
            Assert.True(g.menu_File_Swapdir.Checked);
            Assert.Equal(g.papersize.Height * 0.254f, g.paperwidthmm);
            g.menu_File_Swapdir.PerformClick();
            Assert.Equal(g.papersize.Width * 0.254f, g.paperwidthmm);
            Assert.Equal(g.papersize.Height * 0.254f, g.paperheightmm);
            H.Item(g, "ファイル(&F)", "プリンタと紙サイズ", "PDF", "A4").PerformClick();
            H.Item(g, "ファイル(&F)", "紙サイズの詳細表示").PerformClick();
            Assert.Equal("A4", g.papersize.PaperName);
        });
    }

    // Needs the PDF printer of the README (cups + printer-driver-cups-pdf); .ci/run sets it up.
    [Fact]
    public void Print_draws_every_page_of_the_range_on_the_chosen_printer()
    {
        string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
        var f = H.NewForm();
        System.Collections.Generic.List<string> asked = null;
        H.Run(f,
            () => H.Type(f, "一\f二"),
            () =>
            {
                H.Item(f, "ファイル(&F)", "プリンタと紙サイズ", "PDF", "A4").PerformClick();
                asked = H.Answer("OK");
                H.Item(f, "ファイル(&F)", "印刷").PerformClick();
            });
        Assert.Equal(new[] { "DialogBoxPages" }, asked);
        string pdf = null;
        for (int i = 0; i < 120 && pdf == null; i++, System.Threading.Thread.Sleep(500))
            pdf = Directory.Exists(dir) ? Directory.GetFiles(dir).Except(before).FirstOrDefault() : null;
        Assert.NotNull(pdf);
        System.Threading.Thread.Sleep(1000);
        Assert.Contains("Pages:           2", H.Output("pdfinfo", pdf));
        // each page starts from the same corner: the grid's top left stands where it stands on page 1
        string png = Path.Combine(Path.GetTempPath(), "certmaker-print");
        H.Output("pdftoppm", "-r 20 -png " + pdf + " " + png);
        Assert.Equal(H.TopLeftInk(png + "-1.png"), H.TopLeftInk(png + "-2.png"));
    }

    [Fact]
    public void Exit_asks_to_save_and_the_grip_and_wheel_work()
    {
        var f = H.NewForm();
        System.Collections.Generic.List<string> asked = null;
        int width = 0;
        H.Run(f,
            () => H.Focus(f),
            () => H.Type(f, string.Concat(Enumerable.Repeat("行\n", 60))),
            () =>
            {
                Assert.True(f.textpanel.vscr.Visible);
                width = f.ClientSize.Width;
                H.X("mousemove " + H.Screen(f.textpanel.overpanel, 100, 100) + " click 5 click 5");
            },
            () =>
            {
                Assert.True(f.textpanel.vscr.getbase() > 0);
                // the scroll bar's thumb and arrows keep one painter each however often they move or resize
                var paint = typeof(Control).GetField("PaintEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var events = typeof(System.ComponentModel.Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (Control part in f.textpanel.vscr.Controls)
                    Assert.Single(((System.ComponentModel.EventHandlerList)events.GetValue(part))[paint].GetInvocationList());
                H.X("mousemove " + H.Screen(f.Controls.OfType<Panel>().First(p => p.Cursor == Cursors.SizeNWSE), 10, 17)); // below the scroll bar
            },
            () => H.X("mousedown 1"),
            () => H.X("mousemove_relative 20 5"),
            () => H.X("mousemove_relative 20 5"),
            () => H.X("mouseup 1"),
            () =>
            {
                Assert.Equal(width + 40, f.ClientSize.Width);
                asked = H.Answer("保存しない");
                H.Item(f, "ファイル(&F)", "終了(&E)").PerformClick();
            });
        Assert.Equal(new[] { "DialogBoxCheckRetain" }, asked);
        Assert.True(f.IsDisposed);
    }
}
