/*
 * Declares a COM contract that takes two texts through write-only properties, reports their word
 * counts and returns a merged string from Merge.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.Text
{
    [ComVisible(true)]
    [Guid(Guids.IMerger)]
    public interface IMerger
    {
        [ComVisible(true)]
        string Original { set; }

        [ComVisible(true)]
        string Modified { set; }

        [ComVisible(true)]
        int WordsInOriginalFile { get; }

        [ComVisible(true)]
        int WordsInModifiedFile { get; }

        [ComVisible(true)]
        string Merge();
    }
}
