/*
 * Decodes an 8-bit byte string built from switchable G0–G3 character sets into a .NET string.
 * Decode reads the bytes from a queue one at a time. Shift codes choose which set is invoked into
 * GL or GR, and ESC sequences redesignate G0–G3 to tables looked up by their final byte.
 * Parameterized control codes have their argument bytes skipped, and graphic bytes go to the table
 * in GL (0x21–0x7e) or GR (0xa1–0xfe, high bit cleared). Every table appends to one static
 * StringBuilder in CharTable, which Decode resets first and reads at the end.
 */
using System;
using System.Collections.Generic; 
using System.Linq; 
using System.Text;

namespace BrimeTro
{
    public class JIS8Decoder
    {
        #region CharTables
        /// <summary>
        /// Base for the per-set decoders; its static part holds the registry of tables keyed by
        /// designation final byte and the single output buffer that subclasses write to through
        /// Append.
        /// </summary>
        abstract internal class CharTable
        {
            /// <summary>
            /// Maps each supported CharTableCode to a table; codes missing here fall back to
            /// defaultTable.
            /// </summary>
            private static readonly Dictionary<CharTableCode, CharTable> dictionary;
            private static readonly CharTable defaultTable;
            /// <summary>
            /// Static, so one buffer is shared by every table and every JIS8Decoder instance;
            /// Initialize must run before a decode and GetResult after it.
            /// </summary>
            private static StringBuilder output;
            /// <summary>
            /// Receives one 7-bit graphic byte (GR bytes arrive with the high bit already cleared)
            /// and appends any resulting text.
            /// </summary>
            abstract internal void ProcessInput(byte b);

            /// <summary>
            /// Each key gets its own table object, so the pending-byte buffer of the KanjiTable for
            /// Kanji is separate from the ones for JISCompatibleKanji1 and JISCompatibleKanji2.
            /// </summary>
            static CharTable()
            {
                dictionary = new Dictionary<CharTableCode, CharTable>();
                defaultTable = new NotImplementedTable();
                output = new StringBuilder();

                // G0
                dictionary[CharTableCode.Kanji] = new KanjiTable();
                dictionary[CharTableCode.Eisuu] = new EisuuTable();

                // G1
                dictionary[CharTableCode.Hiragana] = new HiraganaTable();
                dictionary[CharTableCode.Katakana] = new KatakanaTable();

                // G0 / G1
                dictionary[CharTableCode.JISCompatibleKanji1] = new KanjiTable();
                dictionary[CharTableCode.JISCompatibleKanji2] = new KanjiTable();
                dictionary[CharTableCode.ProportionalEisuu] = new EisuuTable();
                dictionary[CharTableCode.ProportionalHiragana] = new HiraganaTable();
                dictionary[CharTableCode.ProportionalKatakana] = new KatakanaTable();
            }

            /// <summary>
            /// Returns the registered table for a designation, or the no-op table for a code with
            /// no entry, so a designation never leaves a G set null.
            /// </summary>
            internal static CharTable LookUpGSetTable(CharTableCode code)
            {
                if (dictionary.ContainsKey(code))
                {
                    return dictionary[code];
                }
                return defaultTable;
            }

            /// <summary>
            /// Returns the no-op table for every code, so a set designated as DRCS drops all its
            /// bytes.
            /// </summary>
            internal static CharTable LookUpDRCSTable(CharTableCode code)
            {
                return defaultTable;
            }

            /// <summary>
            /// Replaces the buffer rather than appending to it; Decode calls this first so text
            /// from an earlier call is not carried into the new result.
            /// </summary>
            internal static void Initialize()
            {
                output = new StringBuilder();
            }

            internal static void Append(string str)
            {
                output.Append(str);
            }

            internal static string GetResult()
            {
                return output.ToString();
            }

            /// <summary>
            /// True when the byte equals a defined CharTableCode value; the ESC handlers use it to
            /// decide whether the last byte read ends a designation sequence.
            /// </summary>
            internal static bool IsFinalByte(byte code)
            {
                return Enum.IsDefined(typeof(CharTableCode), code);
            }
        }

        /// <summary>
        /// Two-byte set: the first byte is held in buf until its partner arrives, then the pair is
        /// decoded as one character.
        /// </summary>
        internal class KanjiTable : CharTable
        {
            /// <summary>
            /// Code page 51932 is EUC-JP, which needs both bytes of a pair to have the high bit
            /// set; both .NET Framework and Mono serve it.
            /// </summary>
            private readonly Encoding encEncoding = Encoding.GetEncoding(51932);
            /// <summary>
            /// buf[0] == 0 means no lead byte is waiting; a stored byte always has its high bit
            /// set, so a held lead byte is never zero.
            /// </summary>
            private byte[] buf = new byte[2];

            internal override void ProcessInput(byte b)
            {
                // A zero byte is skipped without disturbing a half-read pair.
                if (b == 0) // Null
                {
                    return;
                }

                if (buf[0] == 0)
                {
                    // Setting the high bit moves the 7-bit value into the range EUC-JP expects,
                    // e.g. 0x30 becomes 0xB0.
                    buf[0] = (byte)(b | 0x80);
                }
                else
                {
                    buf[1] = (byte)(b | 0x80);
                    // Example: input 0x30 then 0x21 becomes 0xB0 0xA1, which is decoded as one
                    // EUC-JP character.
                    Append(encEncoding.GetString(buf));
                    // Clearing both bytes makes the next input a lead byte again.
                    buf[0] = 0;
                    buf[1] = 0;
                }
            }
        }

        /// <summary>
        /// Passes each byte through as the char with the same code, e.g. 0x41 gives 'A'.
        /// </summary>
        internal class EisuuTable : CharTable
        {
            internal override void ProcessInput(byte b)
            {
                Append(new string((char)b, 1));
            }
        }

        internal class KatakanaTable : CharTable
        {
            // ascii code 0x77 - 0x7f
            private static string[] ARIBKatakana =
                new string[]{
                "ヽ",
                "ヾ",
                "ー",
                "。",
                "「",
                "」",
                "、",
                "・",
            };

            internal override void ProcessInput(byte b)
            {
                // Codes 0x21–0x76 map linearly to 0x30a0 + (b - 0x20), so 0x22 gives U+30A2.
                if (b > 0x20 && b < 0x77)
                {
                    char c = (char)(0x30a0 + (b - 0x20));
                    Append(new string(c, 1));
                }
                else if (b >= 0x77 && b < 0x7f)
                {
                    // Codes 0x77–0x7e index the eight entries, 0x77 giving index 0; 0x20, 0x7f and
                    // any other value produce no output.
                    Append(ARIBKatakana[b - 0x77]);
                }
            }
        }

        internal class HiraganaTable : CharTable
        {
            // ascii code 0x74 - 0x7f
            private static string[] ARIBHiragana =
                new string[]{
                "　",
                "　",
                "　",
                "ゝ",
                "ゞ",
                "ー",
                "。",
                "「",
                "」",
                "、",
                "・",
            };

            internal override void ProcessInput(byte b)
            {
                // Codes 0x21–0x73 map to U+3041–U+3093; e.g. 0x21 gives 0x3040 + 1 = U+3041.
                if (b > 0x20 && b < 0x74)
                {
                    char c = (char)(0x3040 + (b - 0x20));
                    Append(new string(c, 1));
                }
                else if (b >= 0x74 && b < 0x7f)
                {
                    // Codes 0x74–0x7e index the eleven entries, 0x74 giving index 0; the first
                    // three entries are full-width spaces.
                    Append(ARIBHiragana[b - 0x74]);
                }
            }
        }

        /// <summary>
        /// Fallback for unknown or DRCS designations: every byte is discarded.
        /// </summary>
        internal class NotImplementedTable : CharTable
        {
            internal override void ProcessInput(byte b)
            {
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// Holds the undecoded input for the current Decode call; the ESC and parameter-skipping
        /// helpers dequeue from it directly, so bytes they consume never reach the main loop.
        /// </summary>
        private Queue<byte> jis8input;
        /// <summary>
        /// GL and GR each point at one of G0–G3; they are not reset between Decode calls, so shift
        /// and designation state carries over on the same instance.
        /// </summary>
        private CharTable GR;
        private CharTable GL;
        private CharTable G0;
        private CharTable G1;
        private CharTable G2;
        private CharTable G3;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Starts with G0 as Kanji, G1 as Eisuu, G2 as Hiragana and G3 as Katakana, with G0 invoked
        /// into GL and G2 into GR.
        /// </summary>
        public JIS8Decoder()
        {
            this.G0 = CharTable.LookUpGSetTable(CharTableCode.Kanji);
            this.G1 = CharTable.LookUpGSetTable(CharTableCode.Eisuu);
            this.G2 = CharTable.LookUpGSetTable(CharTableCode.Hiragana);
            this.G3 = CharTable.LookUpGSetTable(CharTableCode.Katakana);
            this.GL = this.G0;
            this.GR = this.G2;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Decodes the whole buffer and returns the text; an empty buffer yields an empty string.
        /// </summary>
        public string Decode(byte[] buf)
        {
            CharTable.Initialize();
            jis8input = new Queue<byte>(buf);

            while (jis8input.Count > 0)
            {
                byte b = jis8input.Dequeue();

                // Control Signs
                if (b == (byte)ControlCode.LS0)
                {
                    // Locking shifts change GL until the next shift, unlike the single shifts
                    // below.
                    GL = G0;
                }
                else if (b == (byte)ControlCode.LS1)
                {
                    GL = G1;
                }
                else if (b == (byte)ControlCode.SS2)
                {
                    // SS2 and SS3 borrow G2 or G3 for the next byte only; GL itself is left
                    // unchanged.
                    HandleSingleShift(G2);
                }
                else if (b == (byte)ControlCode.SS3)
                {
                    HandleSingleShift(G3);
                }
                else if (b == (byte)ControlCode.ESC)
                {
                    HandleESC();
                }
                else if (b == (byte)ControlCode.APR) // CR
                {
                    // APR becomes Environment.NewLine, so line breaks in the output follow the
                    // platform.
                    CharTable.Append(Environment.NewLine);
                }
                // GL
                else if (b > 0x20 && b < 0x7f)
                {
                    // Control checks come first, so only bytes that are not shift, ESC or APR
                    // codes reach the GL and GR ranges.
                    GL.ProcessInput(b);
                }
                // GR
                else if (b > 0xa0 && b < 0xff)
                {
                    // GR bytes 0xa1–0xfe are masked to 0x21–0x7e before the table sees them, e.g.
                    // 0xb1 becomes 0x31.
                    GR.ProcessInput((byte)(b & 0x7f));
                }
                else if (Enum.IsDefined(typeof(ControlCode), b))
                {
                    // Remaining bytes, such as 0x20, 0x7f, 0xa0 and 0xff, are dropped unless they
                    // are ControlCode values, whose parameters are then skipped.
                    IgnoreControlCommand((ControlCode)b);
                }
            }

            return CharTable.GetResult();
        }

        /// <summary>
        /// Reads one byte and decodes it: a GL-range byte uses the shifted set, a GR-range byte
        /// still uses the current GR, and any other byte, control codes included, is consumed with
        /// no output.
        /// </summary>
        private void HandleSingleShift(CharTable tempGL)
        {
            if (jis8input.Count > 0)
            {
                byte b = jis8input.Dequeue();

                // GL
                if (b > 0x20 && b < 0x7f)
                {
                    tempGL.ProcessInput(b);
                }
                // GR
                else if (b > 0xa0 && b < 0xff)
                {
                    GR.ProcessInput((byte)(b & 0x7f));
                }
            }
        }

        /// <summary>
        /// Discards n parameter bytes; returns false if the input ends first, after discarding
        /// whatever was left.
        /// </summary>
        private bool SkipParameter(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (jis8input.Count > 0)
                {
                    jis8input.Dequeue();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Skips a one-byte parameter, or two bytes when the first is 0x20; e.g. 0x20 0x41 consumes
        /// both, while 0x41 alone consumes one.
        /// </summary>
        private bool SkipParameterVarLength()
        {
            if (jis8input.Count > 0)
            {
                byte b = jis8input.Dequeue();
                if (b == 0x20)
                {
                    if (jis8input.Count > 0)
                    {
                        jis8input.Dequeue();
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Consumes bytes up to and including the first whose high nibble is 4, 5 or 6 (0x40–0x6f);
        /// e.g. 0x35 0x3b 0x53 stops after 0x53, whose nibble is 5.
        /// </summary>
        private bool SkipParameterCSI()
        {
            while (jis8input.Count > 0)
            {
                byte b = jis8input.Dequeue();
                b = (byte)((b & 0xf0) >> 4);
                if (b >= 4 && b <= 6)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Skips the fixed or variable parameter bytes after a parameterized control code so they
        /// are not decoded as text; returns false for codes without parameters or when input runs
        /// out.
        /// </summary>
        private bool IgnoreControlCommand(ControlCode c)
        {
            switch (c)
            {
                // Format Effector Commands
                case ControlCode.PAPF:
                    return SkipParameter(1);
                case ControlCode.APS:
                    return SkipParameter(2);
                case ControlCode.SZX:
                    return SkipParameter(1);
                case ControlCode.COL:
                    return SkipParameterVarLength();
                case ControlCode.FLC:
                    return SkipParameter(1);
                case ControlCode.CDC:
                    return SkipParameterVarLength();
                case ControlCode.POL:
                    return SkipParameter(1);
                case ControlCode.WMM:
                    return SkipParameter(1);
                case ControlCode.HLC:
                    return SkipParameter(1);
                case ControlCode.RPC:
                    return SkipParameter(1);
                case ControlCode.CSI:
                    return SkipParameterCSI();

                // Prefixed Commands
                case ControlCode.TIME:
                    return SkipParameter(2);
                // Control Commands without Argument
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tries the sequence as 1, 2, 3 and then 4 bytes, reading one more byte only when the
        /// shorter form did not match. Bytes read for a sequence that never matches are not put
        /// back, so up to four bytes after ESC are consumed.
        /// </summary>
        private void HandleESC()
        {
            byte c0 = 0;
            byte c1 = 0;
            byte c2 = 0;
            byte c3 = 0;
            if (jis8input.Count > 0)
            {
                c0 = jis8input.Dequeue();
                if (HandleESC(c0))
                {
                    return;
                }
                else if (jis8input.Count > 0)
                {
                    c1 = jis8input.Dequeue();
                    if (HandleESC(c0, c1))
                    {
                        return;
                    }
                    else if (jis8input.Count > 0)
                    {
                        c2 = jis8input.Dequeue();
                        if (HandleESC(c0, c1, c2))
                        {
                            return;
                        }
                        else if (jis8input.Count > 0)
                        {
                            c3 = jis8input.Dequeue();
                            if (HandleESC(c0, c1, c2, c3))
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        // Locking Shift
        private bool HandleESC(byte c0)
        {
            // ESC plus one byte is a locking shift: LS2 and LS3 change GL, while LS1R, LS2R and
            // LS3R change GR.
            if (c0 == 0x6e) // LS2
            {
                GL = G2;
                return true;
            }
            else if (c0 == 0x6f) // LS3
            {
                GL = G3;
                return true;
            }
            else if (c0 == 0x7e) // LS1R
            {
                GR = G1;
                return true;
            }
            else if (c0 == 0x7d) // LS2R
            {
                GR = G2;
                return true;
            }
            else if (c0 == 0x7c) // LS3R
            {
                GR = G3;
                return true;
            }
            else
            {
                return false;
            }
        }

        // Designation of Coded Character Sets
        // GSet
        private bool HandleESC(byte c0, byte c1)
        {
            // Single-byte designation: c0 picks the target set (0x28–0x2b for G0–G3, 0x24 for G0)
            // and c1, a CharTableCode, picks the table.
            if (CharTable.IsFinalByte(c1))
            {
                if (c0 == 0x28) // G0 SET to G0
                {
                    G0 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x29) // G1 SET to G0
                {
                    G1 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x2a) // G2 SET to G0
                {
                    G2 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x2b) // G3 SET to G0
                {
                    G3 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
                else if (c0 == 0x24) // G0 SET to G0
                {
                    G0 = CharTable.LookUpGSetTable((CharTableCode)c1);
                    return true;
                }
            }

            return false;
        }

        // GSet 2 Bytes
        private bool HandleESC(byte c0, byte c1, byte c2)
        {
            // Three-byte forms: 0x24 followed by 0x29–0x2b designates a table into G1–G3, and
            // 0x28–0x2b followed by 0x20 designates a DRCS, which resolves to the no-op table.
            if (CharTable.IsFinalByte(c2))
            {
                if (c0 == 0x24 && c1 == 0x29) // G1 2-bytes SET to G0
                {
                    G1 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2a) // G2 2-bytes SET to G0
                {
                    G2 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x24 && c1 == 0x2b) // G3 2-bytes SET to G0
                {
                    G3 = CharTable.LookUpGSetTable((CharTableCode)c2);
                    return true;
                }
                // DRCS
                else if (c0 == 0x28 && c1 == 0x20) // G0 2-bytes DRCS SET to G0
                {
                    G0 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x29 && c1 == 0x20) // G1 2-bytes DRCS SET to G0
                {
                    G1 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x2a && c1 == 0x20) // G2 2-bytes DRCS SET to G0
                {
                    G2 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
                else if (c0 == 0x2b && c1 == 0x20) // G3 2-bytes DRCS SET to G0
                {
                    G3 = CharTable.LookUpDRCSTable((CharTableCode)c2);
                    return true;
                }
            }

            return false;
        }

        private bool HandleESC(byte c0, byte c1, byte c2, byte c3)
        {
            // DRCS
            if (CharTable.IsFinalByte(c3))
            {
                // Four-byte DRCS designations (0x24, target, 0x20, final byte) always resolve to
                // the no-op table.
                if (c0 == 0x24 && c1 == 0x28 && c2 == 0x20) // G0 SET to DRCS0
                {
                    G0 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;

                }
                else if (c0 == 0x24 && c1 == 0x29 && c2 == 0x20) // G1 SET to DRCS0
                {
                    G1 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;

                }
                else if (c0 == 0x24 && c1 == 0x2a && c2 == 0x20) // G2 SET to DRCS0
                {
                    G2 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;

                }
                else if (c0 == 0x24 && c1 == 0x2b && c2 == 0x20) // G3 SET to DRCS0
                {
                    G3 = CharTable.LookUpDRCSTable((CharTableCode)c3);
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
