using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Static registry from interface type to the classes implementing it, the class counterpart of
    /// PublicInterface: the first class registered for an interface is its default, and during the
    /// init phase a class whose full name settings.xml lists under DefaultPublicInterfaces becomes
    /// the default as soon as it is registered.
    /// </summary>
    public class ClassTypeImplementingInterface
    {
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Registers classType (which must implement T and have a public parameterless
        /// constructor) as a class CreateInstance&lt;T&gt; can create.
        /// </summary>
        public static bool Register<T>(Type classType)
        {
            ClassMap.Add(typeof(T), classType);

            if (IsInitPhase && PublicInterface.Defaults.Contains(classType.FullName))
            {
                ClassMap.SetDefValue(typeof(T), classType);
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// A new instance of the default class registered for T, or default(T) when none is.
        /// </summary>
        public static T CreateInstance<T>()
        {
            Type classType;
            if (!ClassMap.TryGetDefValue(typeof(T), out classType))
            {
                return default(T);
            }

            return (T)Activator.CreateInstance(classType);
        }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// While true, a class that settings.xml lists becomes the default when it is registered.
        /// </summary>
        public static bool IsInitPhase { get; set; }

        //////////////////////////////////////////////////////////////////////////

        private static MultiMapWithDefault<Type, Type> ClassMap = new MultiMapWithDefault<Type, Type>();
    }
}
