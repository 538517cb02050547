/*
 * Checks that Merger compares two HTML texts word by word and returns the modified text, with
 * removed words in del and added words in ins, while tags, entities and punctuation pass through
 * unchanged.
 */
using Drarotro.Platform.CoreServices100.Text;
using Xunit;

namespace Tests.CoreServices
{
    public class MergerTests
    {
        private static string Merge(string original, string modified)
        {
            // Builds a fresh Merger for each call so no state is carried between assertions.
            return new Merger { Original = original, Modified = modified }.Merge();
        }

        [Fact]
        public void Merge_MarksChangedInsertedAndDeletedWordsKeepingTags()
        {
            Assert.Equal("<p>The <del>quick</del> <ins>slow</ins> brown <b><ins>big</ins> fox <del>jumps</del> </b> high</p>",
                Merge("<p>The quick brown <b>fox</b> jumps high</p>", "<p>The slow brown <b>big fox</b> high</p>"));
        }

        [Fact]
        public void Merge_EdgeCasesAndCounts()
        {
            var merger = new Merger { Original = "<i>one</i> two three", Modified = "" };

            // Only words are counted, not the i tags around them.
            Assert.Equal(3, merger.WordsInOriginalFile);
            Assert.Equal(0, merger.WordsInModifiedFile);
            // Every word is deleted. "one" gets its own del because the closing i tag splits it
            // from "two three", which share one del.
            Assert.Equal("<del>one</del> <del>two three</del>", merger.Merge());
            Assert.Equal("<ins>new words</ins>", Merge("", "new words"));
            Assert.Equal("<p>a&nbsp;b, c.</p> ", Merge("<p>a&nbsp;b, c.</p> ", "<p>a&nbsp;b, c.</p> "));
            // When every word changes, one del block comes first and one ins block follows with no
            // space between them.
            Assert.Equal("<del>a b</del><ins>c d</ins>", Merge("a b", "c d"));
            Assert.Equal("x <ins>y</ins> z", Merge("x z", "x y z"));
        }
    }
}
