namespace Drarotro.Platform.CoreServices100.Text
{
    /// <summary>
    /// One word of parsed HTML. Tags, whitespace and &amp;nbsp; travel in the prefix or suffix,
    /// so words compare by their text alone and write back as prefix + word + suffix.
    /// </summary>
    internal class Word
    {
        public Word(string word, string prefix, string suffix)
        {
            Text = word;
            Prefix = prefix;
            Suffix = suffix;
        }

        public string Text { get; }

        public string Prefix { get; }

        public string Suffix { get; }

        public bool SameText(Word other)
        {
            return string.Equals(Text, other.Text, System.StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return Prefix + Text + Suffix;
        }
    }
}
