using BrimeTro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIns.Tests
{
    public class JIS8DecoderTests
    {
        [Fact]
        public void DecodesKanjiAlphanumericsHiraganaKatakanaAndADesignatedSet()
        {
            byte[] text =
            {
                0x30, 0x21,             // kanji pair in G0
                0x0e, 0x41, 0x42,       // LS1, alphanumerics
                0xa2,                   // hiragana through GR
                0x1d, 0x22,             // SS3, katakana
                0x1b, 0x28, 0x36,       // ESC: G0 takes the proportional alphanumerics
                0x0f, 0x43,             // LS0, alphanumerics through the new G0
            };

            Assert.Equal("亜ABあアC", new JIS8Decoder().Decode(text));
        }

        [Fact]
        public void UnknownEscapeSequenceAndDrcsDesignationGiveNoText()
        {
            byte[] text =
            {
                0x1b, 0x21, 0x21, 0x21, 0x21,   // unknown ESC sequence, four bytes consumed
                0x0e, 0x41,                     // LS1, alphanumerics
                0x1b, 0x28, 0x20, 0x40,         // ESC: G0 takes DRCS-0
                0x0f, 0x41,                     // LS0, a byte through DRCS-0
            };

            Assert.Equal("A", new JIS8Decoder().Decode(text));
        }
    }
}
