namespace ObriTo
{
    /// <summary>
    /// The window that keeps the open video chat windows by machine id (the suite's main window);
    /// a chat window takes itself out of it when it closes.
    /// </summary>
    public interface IVideoChatWindowOwner
    {
        void RemoveideoChatobjectsFromdict(string key);
    }
}
