/*
 * Tests of SourceForm2's text search. They set the search box, click Find, Next and Prev, and
 * check the RichTextBox selection after each click. They also check that loading the source leaves
 * its text, and so the match positions, exactly as given.
 */
using System.Windows.Forms;
using Xunit;

namespace DbView.Tests
{
    public class SourceFormTests
    {
        [Fact]
        public void Find_SelectsTheFirstMatch_NextAndPrevMoveBetweenMatches()
        {
            Ui.Run(() =>
            {
                // Matches of "abc" start at 0, 7 and 14, and the one at 14 is "ABC", so the search
                // ignores case.
                using (SourceForm2 form = new SourceForm2("dbo.Proc", "abc xx abc yy ABC", ""))
                {
                    form.Show();
                    RichTextBox source = Ui.Find<RichTextBox>(form, "theSource");
                    Ui.Find<TextBox>(form, "textSearch").Text = "abc";
                    Button find = Ui.Find<Button>(form, "btnFind"), next = Ui.Find<Button>(form, "btnNext"), prev = Ui.Find<Button>(form, "btnPrev");

                    find.PerformClick();
                    Assert.Equal(0, source.SelectionStart);
                    Assert.Equal(3, source.SelectionLength);
                    next.PerformClick();
                    Assert.Equal(7, source.SelectionStart);
                    next.PerformClick();
                    Assert.Equal(14, source.SelectionStart);
                    // Next after the last match wraps around to the first one.
                    next.PerformClick();
                    Assert.Equal(0, source.SelectionStart);
                    // From 0, two Nexts reach 14, and Prev goes back to 7.
                    next.PerformClick();
                    next.PerformClick();
                    prev.PerformClick();
                    Assert.Equal(7, source.SelectionStart);

                    // The caret put at the start with nothing selected: Next takes the match there.
                    source.Select(0, 0);
                    next.PerformClick();
                    Assert.Equal(0, source.SelectionStart);
                    Assert.Equal(3, source.SelectionLength);

                    // No match: the caret stays where it was with nothing selected, and Next does
                    // not move it.
                    Ui.Find<TextBox>(form, "textSearch").Text = "zzz";
                    find.PerformClick();
                    int caret = source.SelectionStart;
                    Assert.Equal(0, source.SelectionLength);
                    next.PerformClick();
                    Assert.Equal(caret, source.SelectionStart);
                    Assert.Equal(0, source.SelectionLength);
                }
            });
        }

        [Fact]
        public void Find_KeepsBackslashesBracesAndAccentsOfTheSource()
        {
            Ui.Run(() =>
            {
                // Backslashes and braces are RTF control characters and é is outside ASCII, so
                // comparing Text shows the source was loaded as plain text.
                const string text = "select '\\b{x}' -- caf\u00e9 abc\nand abc";
                using (SourceForm2 form = new SourceForm2("dbo.Proc", text, ""))
                {
                    form.Show();
                    RichTextBox source = Ui.Find<RichTextBox>(form, "theSource");
                    Ui.Find<TextBox>(form, "textSearch").Text = "abc";
                    Ui.Find<Button>(form, "btnFind").PerformClick();
                    Assert.Equal(text, source.Text);
                    // The selection begins at the first "abc", the one after the accented word.
                    Assert.Equal(text.IndexOf("abc"), source.SelectionStart);
                }
            });
        }
    }
}
