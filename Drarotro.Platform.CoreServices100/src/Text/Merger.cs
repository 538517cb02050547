using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Drarotro.Platform.CoreServices100.Text
{
    /// <summary>
    /// Merges two HTML texts word by word: the shortest edit script between them is found with
    /// middle snakes (divide and conquer), and the result marks deleted words with &lt;del&gt; and
    /// inserted words with &lt;ins&gt;, keeping tags and whitespace outside the marks.
    /// </summary>
    [Guid(Guids.Merger)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMerger))]
    [ComVisible(true)]
    public class Merger : IMerger
    {
        [ComVisible(false)]
        private WordsCollection _original = new WordsCollection();

        [ComVisible(false)]
        private WordsCollection _modified = new WordsCollection();

        #region IMerger Members

        [ComVisible(true)]
        public string Original
        {
            // Null is parsed as empty text, giving no words.
            set { _original = HtmlTextParser.parse(value ?? string.Empty); }
        }

        [ComVisible(true)]
        public string Modified
        {
            set { _modified = HtmlTextParser.parse(value ?? string.Empty); }
        }

        [ComVisible(true)]
        public int WordsInOriginalFile
        {
            get { return _original.Count; }
        }

        [ComVisible(true)]
        public int WordsInModifiedFile
        {
            get { return _modified.Count; }
        }

        [ComVisible(true)]
        public string Merge()
        {
            // Steps come out in text order, so appending them in turn rebuilds the merged text.
            var script = new List<KeyValuePair<SequenceStatus, Sequence>>();
            FindScript(new Sequence(0, _original.Count), new Sequence(0, _modified.Count), script);

            var sb = new StringBuilder();
            foreach (var step in script)
            {
                switch (step.Key)
                {
                    case SequenceStatus.NoChange:
                        for (int i = step.Value.StartIndex; i < step.Value.EndIndex; i++)
                        {
                            // Unchanged runs are indexed in the modified words, so their markup
                            // and whitespace come from the modified text.
                            sb.Append(_modified[i]);
                        }
                        break;
                    case SequenceStatus.Deleted:
                        WriteMarked(sb, _original, step.Value, "del", true);
                        break;
                    case SequenceStatus.Inserted:
                        WriteMarked(sb, _modified, step.Value, "ins", false);
                        break;
                }
            }

            return sb.ToString();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Appends the edit script of src against des in order (unchanged runs by their place in the
        /// modified words): for more than one edit the middle snake splits the problem in two,
        /// otherwise the one edit is placed after the common head.
        /// </summary>
        private void FindScript(Sequence src, Sequence des, List<KeyValuePair<SequenceStatus, Sequence>> script)
        {
            int n = src.EndIndex - src.StartIndex;
            int m = des.EndIndex - des.StartIndex;

            // With one side empty the other side is wholly deleted or inserted; Add drops the
            // empty step, so two empty sides add nothing.
            if (n == 0 || m == 0)
            {
                Add(script, SequenceStatus.Deleted, src.StartIndex, src.EndIndex);
                Add(script, SequenceStatus.Inserted, des.StartIndex, des.EndIndex);
                return;
            }

            MiddleSnake snake = FindMiddleSnake(src, des);

            // SES_Length is the edit count D; above 1 the part before the middle snake is solved
            // first, then the snake, then the part after it.
            if (snake.SES_Length > 1)
            {
                FindScript(new Sequence(src.StartIndex, snake.Source.StartIndex), new Sequence(des.StartIndex, snake.Destination.StartIndex), script);
                Add(script, SequenceStatus.NoChange, snake.Destination.StartIndex, snake.Destination.EndIndex);
                FindScript(new Sequence(snake.Source.EndIndex, src.EndIndex), new Sequence(snake.Destination.EndIndex, des.EndIndex), script);
                return;
            }

            // With D at most 1 the runs share a head, differ by at most one word, then share the
            // rest. E.g. "a b c" against "a x b c" gives head 1, insert "x", then "b c" unchanged;
            // with n equal to m, D is 0 and the head is the whole run.
            int head = 0;
            while (head < n && head < m && _original[src.StartIndex + head].SameText(_modified[des.StartIndex + head]))
            {
                head++;
            }

            Add(script, SequenceStatus.NoChange, des.StartIndex, des.StartIndex + head);
            if (n > m)
            {
                // The tail after the deleted word is listed by its place in the modified words, as
                // every unchanged run is.
                Add(script, SequenceStatus.Deleted, src.StartIndex + head, src.StartIndex + head + 1);
                Add(script, SequenceStatus.NoChange, des.StartIndex + head, des.EndIndex);
            }
            else if (m > n)
            {
                Add(script, SequenceStatus.Inserted, des.StartIndex + head, des.StartIndex + head + 1);
                Add(script, SequenceStatus.NoChange, des.StartIndex + head + 1, des.EndIndex);
            }
        }

        /// <summary>
        /// Runs the forward and the reverse search of the O(ND) difference method together until
        /// they overlap; the snake where they meet lies in the middle of a shortest edit script.
        /// </summary>
        private MiddleSnake FindMiddleSnake(Sequence src, Sequence des)
        {
            int n = src.EndIndex - src.StartIndex;
            int m = des.EndIndex - des.StartIndex;
            // Forward diagonal k meets reverse diagonal delta - k; the parity of delta decides
            // which pass can detect the overlap.
            int delta = n - m;
            // An odd delta means an odd D, found after a forward step; an even one is found after
            // a reverse step.
            bool odd = (delta & 1) != 0;
            // D never exceeds n + m, so half of that, rounded up, bounds the rounds; e.g. n = 3, m
            // = 4 gives max 4.
            int max = (n + m + 1) / 2;
            // offset maps diagonals -max-1..max+1, which the k - 1 and k + 1 reads reach, to
            // indexes 0..2*max+2.
            int offset = max + 1;
            var forward = new int[2 * offset + 1];
            var reverse = new int[2 * offset + 1];
            var snake = new MiddleSnake();

            for (int d = 0; d <= max; d++)
            {
                for (int k = -d; k <= d; k += 2)
                {
                    // Take the further-reaching neighbour: from diagonal k + 1 by a step down (an
                    // insertion), else from k - 1 by a step right (a deletion).
                    int x = (k == -d || (k != d && forward[offset + k - 1] < forward[offset + k + 1]))
                        ? forward[offset + k + 1]
                        : forward[offset + k - 1] + 1;
                    int y = x - k;
                    int startX = x, startY = y;
                    // Follow the diagonal while words match; startX and startY keep where this
                    // snake began.
                    while (x < n && y < m && _original[src.StartIndex + x].SameText(_modified[des.StartIndex + y]))
                    {
                        x++;
                        y++;
                    }
                    forward[offset + k] = x;

                    int kr = delta - k;
                    // Only reverse diagonals reached at d - 1 are filled, hence the range; the
                    // paths overlap when their x values together cover n.
                    if (odd && kr >= -(d - 1) && kr <= d - 1 && x + reverse[offset + kr] >= n)
                    {
                        // The snake returned is the forward one just extended, with edit count 2d
                        // - 1.
                        SetSnake(snake, src, des, startX, startY, x, y, 2 * d - 1);
                        return snake;
                    }
                }

                for (int k = -d; k <= d; k += 2)
                {
                    int x = (k == -d || (k != d && reverse[offset + k - 1] < reverse[offset + k + 1]))
                        ? reverse[offset + k + 1]
                        : reverse[offset + k - 1] + 1;
                    int y = x - k;
                    int startX = x, startY = y;
                    // Reverse x and y count words back from the ends of the runs.
                    while (x < n && y < m && _original[src.EndIndex - x - 1].SameText(_modified[des.EndIndex - y - 1]))
                    {
                        x++;
                        y++;
                    }
                    reverse[offset + k] = x;

                    int kf = delta - k;
                    if (!odd && kf >= -d && kf <= d && x + forward[offset + kf] >= n)
                    {
                        // Reverse coordinates are turned back into positions from the start; the
                        // edit count is 2d.
                        SetSnake(snake, src, des, n - x, m - y, n - startX, m - startY, 2 * d);
                        return snake;
                    }
                }
            }

            throw new InvalidOperationException("No middle snake found.");
        }

        private static void SetSnake(MiddleSnake snake, Sequence src, Sequence des, int fromX, int fromY, int toX, int toY, int sesLength)
        {
            snake.Source = new Sequence(src.StartIndex + fromX, src.StartIndex + toX);
            snake.Destination = new Sequence(des.StartIndex + fromY, des.StartIndex + toY);
            snake.SES_Length = sesLength;
        }

        private static void Add(List<KeyValuePair<SequenceStatus, Sequence>> script, SequenceStatus status, int start, int end)
        {
            // Empty runs are dropped, so the script holds only non-empty steps.
            if (end > start)
            {
                script.Add(new KeyValuePair<SequenceStatus, Sequence>(status, new Sequence(start, end)));
            }
        }

        /// <summary>
        /// Wraps each run of changed words once in the mark. A tag in a prefix closes the mark
        /// first, and the last suffix goes after it, so the markup stays well formed. Deleted words
        /// drop their tags: the modified text's markup is the one written.
        /// </summary>
        private static void WriteMarked(StringBuilder sb, WordsCollection words, Sequence run, string mark, bool dropTags)
        {
            bool open = false;
            string pending = string.Empty;

            for (int i = run.StartIndex; i < run.EndIndex; i++)
            {
                Word word = words[i];
                // A word with empty text also closes the mark, so a mark never spans it.
                if (open && (word.Text.Length == 0 || word.Prefix.Contains("<")))
                {
                    sb.Append("</" + mark + ">");
                    open = false;
                }
                // The previous suffix is written only now: between two marked words it stays
                // inside the mark, before a closing it goes outside.
                sb.Append(pending).Append(dropTags ? Regex.Replace(word.Prefix, "<[^>]*>", string.Empty) : word.Prefix);
                if (word.Text.Length > 0)
                {
                    if (!open)
                    {
                        sb.Append("<" + mark + ">");
                        open = true;
                    }
                    sb.Append(word.Text);
                }
                pending = word.Suffix;
            }

            if (open)
            {
                sb.Append("</" + mark + ">");
            }
            sb.Append(pending);
        }

        #endregion
    }
}
