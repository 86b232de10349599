// Working replacement of the RALNOFEN tools library: errors raised while composing and checking property groups.
using System;

namespace RALNOFEN.Parameters.Exceptions
{
    //A property group could not build its part; source is the group's path
    public class ParameterizedCompositionException : Exception
    {
        public readonly string source;

        public ParameterizedCompositionException(string message, string source) : base(message)
        {
            this.source = source;
        }
    }

    public class KeyMismatchException : Exception
    {
        public readonly string keyName;
        public readonly string keyPath;
        public readonly Type newType;
        public readonly Type oldType;

        public KeyMismatchException(string keyName, string keyPath, Type newType, Type oldType, string message) : base(message)
        {
            this.keyName = keyName;
            this.keyPath = keyPath;
            this.newType = newType;
            this.oldType = oldType;
        }
    }

    public class KeyEmptyException : Exception
    {
        public readonly string keyPath;

        public KeyEmptyException(string keyPath, string message) : base(message)
        {
            this.keyPath = keyPath;
        }
    }
}
