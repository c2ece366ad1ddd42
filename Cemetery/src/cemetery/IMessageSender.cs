namespace cemetery
{
    /// <summary>
    /// The sender of the "STT" message that carries dictated words to the notes popups.
    /// </summary>
    public interface IMessageSender
    {
    }
}
