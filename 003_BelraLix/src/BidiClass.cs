namespace BelraLix
{
    /// <summary>
    /// Bidi_Class (UAX #9), in the order of the UAX #9 table of bidirectional character types.
    /// UniTextBidiBurst keeps one bit per class in a 32-bit mask, so every value stays below 32,
    /// and the blob stores these values.
    /// </summary>
    internal enum BidiClass : byte
    {
        LeftToRight = 0,
        RightToLeft = 1,
        ArabicLetter = 2,
        EuropeanNumber = 3,
        EuropeanSeparator = 4,
        EuropeanTerminator = 5,
        ArabicNumber = 6,
        CommonSeparator = 7,
        NonspacingMark = 8,
        BoundaryNeutral = 9,
        ParagraphSeparator = 10,
        SegmentSeparator = 11,
        WhiteSpace = 12,
        OtherNeutral = 13,
        LeftToRightEmbedding = 14,
        LeftToRightOverride = 15,
        RightToLeftEmbedding = 16,
        RightToLeftOverride = 17,
        PopDirectionalFormat = 18,
        LeftToRightIsolate = 19,
        RightToLeftIsolate = 20,
        FirstStrongIsolate = 21,
        PopDirectionalIsolate = 22,
    }
}
