namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What is done with the message of an e-mail note.
    /// </summary>
    public enum MessageNoteState
    {
        Save
    }
}
