namespace BrimeTro
{
    /// <summary>
    /// 字集合
    /// </summary>
    public enum CharTableCode : byte
    {
        //
        // 概要:
        //     漢字
        Kanji = 66,
        //
        // 概要:
        //     英数
        Eisuu = 74,
        //
        // 概要:
        //     平仮名
        Hiragana = 48,
        //
        // 概要:
        //     片仮名
        Katakana = 49,
        //
        // 概要:
        //     モザイク A
        MosaicA = 50,
        //
        // 概要:
        //     モザイク B
        MosaicB = 51,
        //
        // 概要:
        //     モザイク C
        MosaicC = 52,
        //
        // 概要:
        //     モザイク D
        MosaicD = 53,
        //
        // 概要:
        //     比例表示 英数
        ProportionalEisuu = 54,
        //
        // 概要:
        //     比例表示 平仮名
        ProportionalHiragana = 55,
        //
        // 概要:
        //     比例表示片仮名
        ProportionalKatakana = 56,
        //
        // 概要:
        //     JIS X 0201 片仮名
        JISX0201Katakana = 73,
        //
        // 概要:
        //     JIS 互換漢字第 1 面
        JISCompatibleKanji1 = 57,
        //
        // 概要:
        //     JIS 互換漢字第 2 面
        JISCompatibleKanji2 = 58,
        //
        // 概要:
        //     追加記号
        Kigou = 59,

        //DRCS
        //
        // 概要:
        //     DRCS-0
        DRCS0 = 64,
        //
        // 概要:
        //     DRCS-1
        DRCS1 = 65,
        //
        // 概要:
        //     DRCS-2
        DRCS2 = 66,
        //
        // 概要:
        //     DRCS-3
        DRCS3 = 67,
        //
        // 概要:
        //     DRCS-4
        DRCS4 = 68,
        //
        // 概要:
        //     DRCS-5
        DRCS5 = 69,
        //
        // 概要:
        //     DRCS-6
        DRCS6 = 70,
        //
        // 概要:
        //     DRCS-7
        DRCS7 = 71,
        //
        // 概要:
        //     DRCS-8
        DRCS8 = 72,
        //
        // 概要:
        //     DRCS-9
        DRCS9 = 73,
        //
        // 概要:
        //     DRCS-A
        DRCSA = 74,
        //
        // 概要:
        //     DRCS-B
        DRCSB = 75,
        //
        // 概要:
        //     DRCS-C
        DRCSC = 76,
        //
        // 概要:
        //     DRCS-D
        DRCSD = 77,
        //
        // 概要:
        //     DRCS-E
        DRCSE = 78,
        //
        // 概要:
        //     DRCS-F
        DRCSF = 79,

        // マクロ
        //
        // 概要:
        //     マクロ
        MACRO = 112,

        /// <summary>
        /// NONE is 0 and sits apart from the final-byte values above it. Several members share a
        /// number: Kanji and DRCS2 are both 66, JISX0201Katakana and DRCS9 are both 73, Eisuu and
        /// DRCSA are both 74. Casting a byte back to this enum therefore cannot tell those pairs
        /// apart, and ToString may return either name.
        /// </summary>
        NONE = 0x0,
    }

    /// <summary>制御コード</summary>
    public enum ControlCode : byte
    {
        /// <summary>
        /// Values 0x00 to 0x20 and 0x7F are the C0 range plus space and delete. The 0x80 to 0x9D
        /// values are C1 codes that colour, size or decorate the text that follows.
        /// </summary>
        NUL = 0x00,
        BEL = 0x07,// 作業領域外で動作を表示させる
        APB = 0x08,// 1文字分後退させる
        APF = 0x09,//1文字分前進する
        APD = 0x0A,// 改行
        APU = 0x0B,
        CS = 0x0C,
        APR = 0x0D,
        LS1 = 0x0E,
        LS0 = 0x0F,
        PAPF = 0x16,
        CAN =0x18,
        SS2 =0x19,
        /// <summary>
        /// ESC is not meaningful alone; the decoder must read the following bytes to select a
        /// character set.
        /// </summary>
        ESC = 0x1B,// エスケープ。のちに続くバイトと組み合わせる
        APS = 0x1C,
        SS3 = 0x1D,
        RS = 0x1E,
        US = 0x1F,
        SP = 0x20,
        DEL = 0x7F,
        /// <summary>
        /// The eight foreground colour codes run consecutively from 0x80 to 0x87, so the colour
        /// index is the code minus 0x80.
        /// </summary>
        BKF = 0x80,// 色切替コード　BKF 黒
        RDF = 0x81,// 色切替コード　RDF 赤
        GRF = 0x82,// 色切替コード　GRF 緑
        YLF = 0x83,// 色切替コード　YLF 黃
        BLF = 0x84,// 色切替コード　BLF 青
        MGF = 0x85,// 色切替コード　MGF 紫
        CNF = 0x86,// 色切替コード　CNF 青緑
        WHF = 0x87,// 色切替コード　WHF 白
        SSZ = 0x88, // 文字サイズ切替コード
        MSZ = 0x89,// 文字サイズ切替コード
        NSZ = 0x8A, // 文字サイズ切替コード
        SZX = 0x8B,//?? not found.but used.
        /// <summary>
        /// COL takes parameter bytes after it, unlike the single-byte colour codes above.
        /// </summary>
        COL = 0x90,// 文字修飾コード 組み合わせには小色必要となる
        FLC = 0x91, // 文字修飾コード PLC将来用 点滅指定
        CDC = 0x92, // 文字修飾コード
        POL = 0x93,// 文字修飾コード
        WMM = 0x94, // 文字修飾コード
        /// <summary>
        /// This MACRO shares its name with CharTableCode.MACRO but is a different value (0x95
        /// versus 112). Qualify the enum type wherever both are in scope.
        /// </summary>
        MACRO = 0x95,// マクロ指定 文字コードMacroが来た時に判定
        HLC = 0x97, // 文字修飾コード
        RPC = 0x98, // 文字修飾コード
        SPL = 0x99,
        STL = 0x9A,
        /// <summary>
        /// Bytes after CSI are read as hexadecimal parameter data, not as displayable characters.
        /// </summary>
        CSI = 0x9B, // 文字修飾コード　CSIコードは不要であるためパラ部分の16進コードとして見る。
        TIME = 0x9D,
    }
}
