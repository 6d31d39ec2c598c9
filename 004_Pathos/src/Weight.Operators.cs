namespace Pathos
{
    public readonly partial struct Weight
    {
        public static Weight operator *(int t1, Weight t2) => t2 * t1;
    }
}
