/*
 * Keeps a static registry of services keyed by System.Type, where each key can hold several
 * IPublicInterface instances and one default. Publish adds an instance and creates the key's
 * change-notification entry. Get returns the default and the list overloads return all instances,
 * while SetDefault changes the default and calls the key's subscribers. While IsInitPhase is true,
 * a published instance whose ToString() equals a name listed in settings.xml becomes the default
 * at once. That name list is read on the first IsInitPhase assignment and then cached.
 */
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A service that one part publishes through PublicInterface for the others to find.
    /// </summary>
    public interface IPublicInterface
    {
        string Description { get; }
    }

    /// <summary>
    /// Created once per type on its first Publish and not removed by Revoke, so subscriptions
    /// outlive revoked instances.
    /// </summary>
    internal class PIRegInfo
    {
        public DefaultChangeNotification ChangeNotify = null;
    };

    public class PublicInterface
    {
        //////////////////////////////////////////////////////////////////////////

        public static bool Publish<T>(T interfaceReg) where T : IPublicInterface
        {
            // alignment of InterfaceMap key and IChangeNotify key is assured (T = T)
            return Publish(typeof(T), interfaceReg);
        }


        /// <summary>
        /// The key is the type passed in, not the instance's runtime type. The generic overload
        /// uses T, so publishing through a variable of the concrete class keys the instance under
        /// that class.
        /// </summary>
        public static bool Publish(System.Type type, IPublicInterface interfaceReg)
        {
            InterfaceMap.Add(type, interfaceReg);

            // add unique type to ChangeNotifyDict while Publish() is called (no work in Get() required)
            if (!ChangeNotifyDict.ContainsKey(type))
            {
                ChangeNotifyDict.Add(type, new PIRegInfo());
            }

            // in init phase correct IPublicInterface immediately (if possible)
            if (IsInitPhase)
            {
                // IsInitPhase can only be true after its setter ran, which loads _defaults, so the
                // list is not null here. A class that does not override ToString() yields its full
                // type name, so listing "Ns.Impl" selects Impl.
                if (_defaults.Contains(interfaceReg.ToString()))
                {
                    SetDefault(type, interfaceReg);
                }
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////

        public static bool Revoke<T>(T interfaceReg)
        {
            // The cast throws InvalidCastException when a non-null argument is not an
            // IPublicInterface; ChangeNotifyDict keeps its entry either way.
            return Revoke(typeof(T), (IPublicInterface)interfaceReg);
        }


        public static bool Revoke(System.Type type, IPublicInterface interfaceReg)
        {
            return InterfaceMap.Remove(type, interfaceReg);
        }

        //////////////////////////////////////////////////////////////////////////

        public static T Get<T>()
        {
            // Null from Get becomes null for a reference type T; for a value type T the unboxing
            // throws.
            return (T)Get( typeof( T ));
        }

        public static IPublicInterface Get(System.Type type)
        {
            IPublicInterface ret = null;

            if (!InterfaceMap.TryGetDefValue(type, out ret))
            {
                return null;
            }

            return ret;
        }


        //////////////////////////////////////////////////////////////////////////

        public static bool Get<T>(out IList<T> interfaceRegs)
        {
            // interfaceRegs stays null when the type has no entries; otherwise it is a new list
            // the caller owns.
            interfaceRegs = null;

            IList<IPublicInterface> result;
            if (!InterfaceMap.TryGetValues(typeof(T), out result))
            {
                return false;
            }

            interfaceRegs = new List<T>();
            foreach (IPublicInterface pIface in result)
            {
                // An entry stored under typeof(T) through the non-generic Publish that is not a T
                // throws InvalidCastException here.
                interfaceRegs.Add((T) pIface);
            }

            return true;
        }


        public static bool Get(System.Type type, out IList<IPublicInterface> interfaceRegs)
        {
            if (!InterfaceMap.TryGetValues(type, out interfaceRegs))
            {
                return false;
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////

        public static bool SetDefault<T>(T interfaceReg)
        {
            return SetDefault(typeof(T), (IPublicInterface)interfaceReg);
        }


        /// <summary>
        /// Subscribers run synchronously inside this call, with the type key as argument. They run
        /// only when the map accepted the new default and someone has subscribed, and a
        /// subscriber's exception reaches the caller.
        /// </summary>
        public static bool SetDefault(System.Type type, IPublicInterface interfaceReg)
        {
            if (!InterfaceMap.SetDefValue(type, interfaceReg))
            {
                return false;
            }

            // report default change if ChangeNotify has been registered before
            PIRegInfo regInfo;
            if (!ChangeNotifyDict.TryGetValue( type, out regInfo ) )
            {
                return true;
            }

            if (regInfo.ChangeNotify == null)
            {
                return true;
            }

            regInfo.ChangeNotify(type);

            return true;
        }


        /// <summary>
        /// Returns false until the type has been published once, because only Publish creates
        /// entries; subscribe after the first Publish of T.
        /// </summary>
        public static bool AddChangeNotify<T>(DefaultChangeNotification Notify)
        {
            PIRegInfo regInfo;
            if (!ChangeNotifyDict.TryGetValue(typeof(T), out regInfo))
            {
                return false;
            }

            regInfo.ChangeNotify += Notify;

            return true;
        }


        public static bool RemoveChangeNotify<T>(DefaultChangeNotification Notify)
        {
            PIRegInfo regInfo;
            if (!ChangeNotifyDict.TryGetValue(typeof(T), out regInfo))
            {
                return false;
            }

            regInfo.ChangeNotify -= Notify;

            return true;
        }

        //////////////////////////////////////////////////////////////////////////

        public static bool GetTypes(out System.Collections.Generic.ICollection<System.Type> types)
        {
            // Always reports true; types is whatever InterfaceMap.Keys yields.
            types = InterfaceMap.Keys;
            return true;
        }


        //////////////////////////////////////////////////////////////////////////

        public static bool IsInitPhase
        {
            get
            {
                return _bInitPhase;
            }
            // The first assignment, whatever its value, reads settings.xml from the directory of
            // this assembly's CodeBase. It caches the "Type" values found under
            // "DefaultPublicInterfaces", and later assignments only change the flag.
            set
            {
                if (_defaults == null)
                {
                    // read defaults setting only once (at first access to IsInitPhase property) and cache 
                    string settingsFile = System.IO.Path.GetDirectoryName(new System.Uri(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\settings.xml";

                    _defaults = new List<string>();

                    Settings setts = new Settings(settingsFile);

                    // used to iterate "Type" identifiers
                    int index = 0;

                    while (true)
                    {
                        // Indexes 0, 1, 2 and on are read until the fallback "bla" comes back.
                        // With two entries, the reads at 0 and 1 are kept and the read at 2 ends
                        // the loop; a stored value equal to "bla" would also end it.
                        string val = setts.ReadString("DefaultPublicInterfaces", "Type", "bla", index++);

                        if (val == "bla")
                        {
                            break;
                        }
                        else
                        {
                            _defaults.Add(val);
                        }
                    }
                }

                _bInitPhase = value;

            }
        }

        /// <summary>
        /// The type names settings.xml lists under DefaultPublicInterfaces, read as IsInitPhase reads them.
        /// </summary>
        internal static List<string> Defaults
        {
            get
            {
                if (_defaults == null)
                {
                    // Reassigns the current value to run the setter's one-time load without
                    // changing the phase.
                    IsInitPhase = _bInitPhase;
                }
                return _defaults;
            }
        }

        //////////////////////////////////////////////////////////////////////////

        private static MultiMapWithDefault<System.Type, IPublicInterface>   InterfaceMap    = new MultiMapWithDefault<System.Type, IPublicInterface>();
        /// <summary>
        /// One change-notification entry per published type, filled only by Publish.
        /// </summary>
        private static System.Collections.Generic.Dictionary<System.Type, PIRegInfo>        ChangeNotifyDict    = new System.Collections.Generic.Dictionary<System.Type, PIRegInfo>();
        /// <summary>
        /// Stays null until the first IsInitPhase assignment loads the names.
        /// </summary>
        private static List<string>                                 _defaults            = null; // IPublicInterface identifiers, which are defaults
        private static bool                                         _bInitPhase          = false;
    };
};
