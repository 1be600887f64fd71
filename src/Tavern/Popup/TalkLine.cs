namespace Tavern.Popup
{
    public enum TalkLineType { Default, Advice, Quest, Finish }

    /// <summary>
    /// One line of a Talk; Step(now) gives the index of the line that follows it.
    /// </summary>
    public interface ITalkLine
    {
        TalkLineType Type { get; }
        string Text { get; }
        int HeroID { get; }
        string RivalID { get; }
        bool CanStep { get; }
        int Step(int now);
        TagAt[] TagAt { get; }
    }

    /// <summary>
    /// Positions of a name's colour tags in a line's text (the misspelt OpneGT is the callers' name).
    /// </summary>
    public struct TagAt
    {
        public int OpenLT, OpneGT, CloseLT, CloseGT;
    }
}
