// Working replacement of the RALNOFEN tools library: the script language's built-in functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Scripting.Types;

namespace RALNOFEN.Scripting.Info
{
    public static class BuiltIns
    {
        //typeof(IList) in a parameter list stands for any list, typeof(object) for its element
        public static readonly List<BuiltIn> All = new List<BuiltIn>();
        private static readonly System.Random random = new System.Random();

        static BuiltIns()
        {
            Add("Abs", typeof(int), a => System.Math.Abs((int)a[0]), typeof(int));
            Add("Abs", typeof(double), a => System.Math.Abs((double)a[0]), typeof(double));
            Add("Min", typeof(int), a => System.Math.Min((int)a[0], (int)a[1]), typeof(int), typeof(int));
            Add("Min", typeof(double), a => System.Math.Min((double)a[0], (double)a[1]), typeof(double), typeof(double));
            Add("Max", typeof(int), a => System.Math.Max((int)a[0], (int)a[1]), typeof(int), typeof(int));
            Add("Max", typeof(double), a => System.Math.Max((double)a[0], (double)a[1]), typeof(double), typeof(double));
            Add("Round", typeof(int), a => (int)System.Math.Round((double)a[0], MidpointRounding.AwayFromZero), typeof(double));
            Add("Random", typeof(int), a => RandomRange((int)a[0], (int)a[1]), typeof(int), typeof(int));
            Add("Count", typeof(int), a => ((IList)a[0]).Count, typeof(IList));
            Add("Add", typeof(void), a => ((IList)a[0]).Add(a[1]), typeof(IList), typeof(object));
        }

        private static int RandomRange(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return random.Next(min, max);
        }

        private static void Add(string name, Type returnType, Func<object[], object> body, params Type[] parameters)
        {
            All.Add(new BuiltIn { name = name, returnType = returnType, parameters = parameters, body = body });
        }

        //Exact match first, then with int to double widening
        public static BuiltIn Find(string name, List<Type> argumentTypes)
        {
            List<BuiltIn> candidates = All.Where(b => b.name == name && b.parameters.Length == argumentTypes.Count).ToList();
            return candidates.FirstOrDefault(b => Matches(b, argumentTypes, false)) ?? candidates.FirstOrDefault(b => Matches(b, argumentTypes, true));
        }

        private static bool Matches(BuiltIn builtIn, List<Type> argumentTypes, bool widen)
        {
            for (int i = 0; i < argumentTypes.Count; i++)
            {
                Type wanted = builtIn.parameters[i];
                Type given = argumentTypes[i];
                if (wanted == typeof(IList))
                {
                    if (!ScriptTypes.IsList(given))
                    {
                        return false;
                    }
                }
                else if (wanted == typeof(object))
                {
                    if (given == typeof(void) || (i > 0 && builtIn.parameters[0] == typeof(IList) && !Assignable(ScriptTypes.ElementType(argumentTypes[0]), given, widen)))
                    {
                        return false;
                    }
                }
                else if (!Assignable(wanted, given, widen))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Assignable(Type wanted, Type given, bool widen)
        {
            return wanted == given || (widen && wanted == typeof(double) && given == typeof(int));
        }

        public static bool Exists(string name)
        {
            return All.Any(b => b.name == name);
        }
    }
}
