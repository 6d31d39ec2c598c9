// Stand-in for Inv.Assert of the Inv framework: checks that throw when a condition the code relies on fails.
namespace Inv
{
  public sealed class AssertException : Exception
  {
    public AssertException(string Message)
      : base(Message)
    {
    }
  }

  public static class Assert
  {
    // The guarded checks (if (Assert.IsEnabled) ...) are off, as in a release build; the unguarded calls always check.
    public static bool IsEnabled = false;

    public static void Check(bool Condition, string Message)
    {
      if (!Condition)
        throw new AssertException(Message);
    }
    public static void CheckNotNull(object Value, string Message)
    {
      if (Value == null)
        throw new AssertException(Message);
    }
    public static void CheckNull(object Value, string Message)
    {
      if (Value != null)
        throw new AssertException(Message);
    }
    public static void Fail(string Message)
    {
      throw new AssertException(Message);
    }
  }
}
