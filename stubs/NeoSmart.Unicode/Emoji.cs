// Stand-in for NeoSmart.Unicode: Emoji.Basic, the basic emoji (single code points of the Unicode
// emoticon and symbol blocks), each as its code-point sequence.
using System.Collections.Generic;
using System.Linq;

namespace NeoSmart.Unicode
{
    public struct UnicodeSequence
    {
        readonly int[] codepoints;
        public UnicodeSequence(params int[] codepoints) { this.codepoints = codepoints; }
        public string AsString => string.Concat(codepoints.Select(char.ConvertFromUtf32));
    }

    public struct SingleEmoji
    {
        public UnicodeSequence Sequence { get; }
        public SingleEmoji(UnicodeSequence sequence) { Sequence = sequence; }
    }

    public static class Emoji
    {
        // Emoticons U+1F600..U+1F64F and a row of common symbols.
        public static IEnumerable<SingleEmoji> Basic { get; } = Enumerable.Range(0x1F600, 0x50)
            .Concat(new[] { 0x1F44D, 0x1F44E, 0x1F44F, 0x1F64F, 0x1F389, 0x1F4A1, 0x2764, 0x2B50 })
            .Select(c => new SingleEmoji(new UnicodeSequence(c))).ToList();
    }
}
