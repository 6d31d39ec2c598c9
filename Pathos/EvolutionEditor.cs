namespace Pathos
{
    public sealed class EvolutionEditor : ManifestEditor<Evolution>
    {
        /// <summary>
        /// The entities are given from least to greatest, and each is marked with the evolution.
        /// </summary>
        public Evolution Add(params Entity[] EntityArray)
        {
            return New(R =>
            {
                foreach (var Entity in EntityArray)
                {
                    R.EntityList.Add(Entity);
                    Entity.Evolution = R;
                }
            });
        }
    }
}
