namespace Cards.Common
{
    /// <summary>
    /// Order matters: Center is the first member, so it is the default value.
    /// </summary>
    public enum TextAlignment
    {
        // Zusammenfassung:
        //     Specifies that text is center-aligned.
        Center,
        // Zusammenfassung:
        //     Specifies that text is left-aligned.
        Left,
        // Zusammenfassung:
        //     Specifies that text is right-aligned.
        Right,
        // Zusammenfassung:
        //     Specifies that text is justified.
        Justify
    }
}
