// Plain stand-in for the Unity engine (not Unity's code): Debug writes to standard output.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { System.Console.WriteLine(message); }
        public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
    }
}
