namespace Pathos
{
    /// <summary>
    /// The group a skill belongs to, following what trains it.
    /// </summary>
    public enum SkillCategory
    {
        Weapon,
        Armour,
        Magic,
        Utility
    }
}
