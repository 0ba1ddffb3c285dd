using System.Reflection;

namespace Tests
{
    static class Programs
    {
        /// <summary>Runs a program's private Main as the program joins it.</summary>
        public static void Main(string assembly, string program, params string[] args)
        {
            Assembly.Load(assembly).GetType(program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }
    }
}
