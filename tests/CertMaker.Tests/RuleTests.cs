using System;
using System.Linq;
using Xunit;
using Place = TextBank.TextPlace;

// The rules the jobs rest on, on a MyForm as Main builds it (26 characters a line, 20 lines a page).
public class RuleTests
{
    static void WithForm(Action<MyForm> test)
    {
        var f = new MyForm();
        try { test(f); }
        finally { f.edited = false; f.Dispose(); }
    }

    static TextBank Layout(MyForm f, string text)
    {
        f.textbank.text = text;
        // One mark per character keeps modifs as long as text.
        f.textbank.modifs = text.Select(c => 0).ToList();
        f.textbank.Step2();
        return f.textbank;
    }

    static string A(int n) => new string('a', n);

    [Fact]
    public void Step2_wraps_at_the_line_length_by_width()
    {
        WithForm(f =>
        {
            Assert.Equal(new Place(25, 0), Layout(f, A(27)).placeLs[25]);
            Assert.Equal(new Place(0, 1), Layout(f, A(27)).placeLs[26]);
            Assert.Equal(new Place(0, 1), Layout(f, A(25) + "①").placeLs[25]);
            Assert.Equal(new Place(2, 1), Layout(f, A(25) + "①").placeLs[26]);
        });
    }

    [Fact]
    public void Step2_keeps_closing_punctuation_off_the_line_start_and_moves_opening_brackets_down()
    {
        WithForm(f =>
        {
            TextBank t = Layout(f, A(26) + "。b");
            Assert.Equal(new Place(24, 0), t.placeLs[24]);
            Assert.Equal(new Place(0, 1), t.placeLs[25]);
            Assert.Equal(new Place(1, 1), t.placeLs[26]);
            Assert.Equal(new Place(2, 1), t.placeLs[27]);
            Assert.Equal(new Place(0, 1), Layout(f, A(26) + "b").placeLs[26]);
            // "「" in the last column moves to the next line; at column 24 it stays.
            Assert.Equal(new Place(0, 1), Layout(f, A(25) + "「").placeLs[25]);
            Assert.Equal(new Place(24, 0), Layout(f, A(24) + "「").placeLs[24]);
        });
    }

    [Fact]
    public void Step2_starts_a_page_at_a_form_feed_and_every_20_lines()
    {
        WithForm(f =>
        {
            TextBank t = Layout(f, "a\fb");
            Assert.Equal(new[] { 0, 1 }, t.pls);
            Assert.Equal(new Place(0, 1), t.placeLs[2]);
            Assert.Equal(new[] { 0, 20 }, Layout(f, string.Concat(Enumerable.Repeat("a\n", 20)) + "b").pls);
            Assert.Equal(new[] { 0, 20 }, Layout(f, A(26 * 20 + 1)).pls);
            Assert.Equal(new[] { 0 }, Layout(f, A(26 * 20)).pls);
        });
    }

    [Fact]
    public void Numsbycode_gives_the_cell_widths()
    {
        Func<char, bool, int> width = (c, linetop) => InCertif.numsbycode(ref linetop, c);
        Assert.Equal(1, width('あ', false));
        Assert.Equal(0, width('\n', false));
        Assert.Equal(2, width('①', false));
        Assert.Equal(3, width('⑩', false));
        // At the line top "①" takes one cell; a full-width space keeps the top, other characters
        // clear it, a form feed sets it.
        Assert.Equal(1, width('①', true));
        Assert.Equal(2, width('⑴', false));
        Assert.Equal(4, width('⅒', false));
        Assert.Equal(3, width('⅓', false));
        Assert.Equal(2, width('㈠', false));
        Assert.Equal(2, width('㌔', false));
        Assert.Equal(3, width('㌃', false));
        Assert.Equal(4, width('㌀', false));
        Assert.Equal(5, width('㌕', false));
        Assert.Equal(6, width('㌖', false));
        bool top = true;
        InCertif.numsbycode(ref top, '　');
        Assert.True(top);
        InCertif.numsbycode(ref top, 'あ');
        Assert.False(top);
        InCertif.numsbycode(ref top, '\f');
        Assert.True(top);
    }

    [Fact]
    public void Line_length_and_lines_per_page_cap_each_other()
    {
        WithForm(f =>
        {
            ControlPanel c = f.controlPanel;
            // 30 a line caps the page at 13 lines; 20 lines allows 26; asking for 26 lines pulls
            // the line back to 20.
            c.comboNT.SelectedItem = "30";
            Assert.Equal(13, f.getNA());
            Assert.Equal("13", c.comboNA.Text);
            c.comboNA.SelectedItem = "20";
            Assert.Equal(26, f.getNT());
            c.comboNT.SelectedItem = "22";
            Assert.Equal(20, f.getNA());
            c.comboNA.SelectedItem = "26";
            Assert.Equal(20, f.getNT());
            Assert.Equal("20", c.comboNT.Text);
            c.comboNT.SelectedItem = "";
            Assert.Equal(20, f.getNT());
            Assert.Equal("20", c.comboNT.Text);
        });
    }

    [Fact]
    public void Marks_replace_each_other_keep_the_underline_and_clear()
    {
        WithForm(f =>
        {
            TextBank t = Layout(f, "ab");
            t.setidn(0);
            t.setiup(2);
            // Each mark replaces the one before, except 1, which is added to it (4 then 1 gives 5,
            // 6 then 1 gives 7) and taken off again (7 then 1 gives 6); 0 clears both characters.
            int[] steps = { 2, 4, 1, 6, 1, 0 };
            string[] marks = { "22", "44", "55", "77", "66", "00" };
            for (int i = 0; i < steps.Length; i++)
            {
                t.regionallysetmodi(steps[i]);
                Assert.Equal(marks[i], string.Concat(t.modifs));
            }
        });
    }
}
