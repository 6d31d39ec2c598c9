namespace Pathos
{
    public sealed class RumourEditor : ManifestEditor<Rumour>
    {
        public Rumour Add(string Message, bool Truth)
        {
            return New(R =>
            {
                R.Message = Message;
                R.Truth = Truth;
            });
        }
    }
}
