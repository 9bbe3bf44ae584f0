using System;
using System.Collections.Generic;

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

            if (IsInitPhase && _defaults.Contains(classType.FullName))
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

        public static bool IsInitPhase
        {
            get
            {
                return _bInitPhase;
            }
            set
            {
                // settings.xml beside the assembly is read on the first set only, as PublicInterface does.
                if (_defaults == null)
                {
                    string settingsFile = System.IO.Path.GetDirectoryName(new System.Uri(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\settings.xml";

                    _defaults = new List<string>();

                    Settings setts = new Settings(settingsFile);

                    int index = 0;

                    while (true)
                    {
                        string val = setts.ReadString("DefaultPublicInterfaces", "Type", null, index++);

                        if (val == null)
                        {
                            break;
                        }

                        _defaults.Add(val);
                    }
                }

                _bInitPhase = value;
            }
        }

        //////////////////////////////////////////////////////////////////////////

        private static MultiMapWithDefault<Type, Type> ClassMap = new MultiMapWithDefault<Type, Type>();
        private static List<string> _defaults = null; // full class names, which are defaults
        private static bool _bInitPhase = false;
    }
}
