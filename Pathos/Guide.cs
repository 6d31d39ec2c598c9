namespace Pathos
{
    /// <summary>
    /// One help subject: a title and its text.
    /// </summary>
    internal sealed class Guide
    {
        public Guide(string Title, string Text)
        {
            this.Title = Title;
            this.Text = Text;
        }

        public string Title { get; }
        public string Text { get; }
    }
}
