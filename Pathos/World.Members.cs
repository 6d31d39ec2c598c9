namespace Pathos
{
    public sealed partial class World
    {
        /// <summary>
        /// The site names; the indexer gives the site of a name.
        /// </summary>
        public IEnumerable<string> Keys => SiteList.Select(S => S.Name);
        public Site this[string Name] => GetSite(Name);
    }
}
