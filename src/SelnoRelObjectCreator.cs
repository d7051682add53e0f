using System;

namespace EvneDor
{
    /// <summary>
    /// Creates the object that a reply's "$classname" names, by the class's full name.
    /// </summary>
    public static class SelnoRelObjectCreator
    {
        /// <summary>
        /// Searches every loaded assembly, so a game's own classes are found too; null when no
        /// class has that name.
        /// </summary>
        public static object CreateObject(string classname)
        {
            if (string.IsNullOrEmpty(classname)) return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(classname);
                if (type != null && !type.IsAbstract) return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
