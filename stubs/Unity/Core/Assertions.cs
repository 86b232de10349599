// Stand-in for the Unity engine: UnityEngine.Assertions.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                // A failure throws InvalidOperationException, where Unity's Assert uses
                // AssertionException.
                throw new System.InvalidOperationException(message ?? "Assertion failed: value was false.");
            }
        }

        public static void IsNotNull(object value, string message = null)
        {
            IsTrue(value != null && !(value is Object o && !o), message ?? "Assertion failed: value was null.");
        }
    }
}
