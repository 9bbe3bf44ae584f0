/*
 * Finds extender assemblies in a folder, creates every ExtenderRegistration subclass they contain
 * and drives those objects through their lifecycle. Initialize runs the steps in order:
 * LoadExtenders fills _regInfo from files matching Pattern, InitExtenders calls PreInit and Init
 * in dependency waves and records the order in _initOrder, and PostInitExtenders finishes each
 * registration marked done. Folder and Pattern are writable only while _isInitialized is false;
 * Initialize sets it on an accepted result and Shutdown clears it. Shutdown walks _initOrder
 * backwards and then empties both lists. Load and init timings come back through EMMessResult into
 * the public timing fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework
{
    public class ExtenderManager
    {
        //
        // Public Data
        //
        public enum Result { Ok, Failed, PartlyFailed };

        /// <summary>
        /// Defaults Folder to the directory of the entry assembly, falling back to the current
        /// directory when GetEntryAssembly returns null.
        /// </summary>
        public ExtenderManager()
        {
            Assembly a = Assembly.GetEntryAssembly();
            if ( a != null )
            {
                _extenderFolder = Path.GetDirectoryName( a.Location );
            }
            else
            {
                _extenderFolder = Directory.GetCurrentDirectory();
            }
        }

        public string Folder
        {
            get { return _extenderFolder; }
            // Throws only while _isInitialized is true; after a rejected or failed Initialize, or
            // after Shutdown, the folder can be changed again.
            set { if ( _isInitialized ) { throw new System.InvalidOperationException( "Folder must be set before initialize." ); } else { _extenderFolder = value; } }
        }

        public string Pattern
        {
            get { return _extenderPattern; }
            // Pattern may hold several file masks separated by commas; LoadExtenders splits and
            // trims them.
            set { if ( _isInitialized ) { throw new System.InvalidOperationException( "Pattern must be set before initialize." ); } else { _extenderPattern = value; } }
        }

        public bool bCustomerReleaseBuild
        {
            get { return _bCustomerReleaseBuild; }
            // The value is only copied into StatisticsRegistration at the start of Initialize, so
            // a change takes effect on the next Initialize.
            set { _bCustomerReleaseBuild = value; }
        }

        /// <summary>
        /// Cache and statistics registrations are set up before any extender is loaded. The
        /// init-phase flags stay raised through loading, Init and PostInit, so
        /// PublicInterface.Publish can apply the settings.xml defaults to interfaces published
        /// meanwhile.
        /// </summary>
        public Result Initialize( bool allowPartlyFailed, Guid id )
        {
            new CacheRegistration().Init();

            // clr instrumentation ( if available )
            StatisticsRegistration.bCustomerReleaseBuild = _bCustomerReleaseBuild;
            new StatisticsRegistration().Init();

            Result res = Result.Failed;

            // assure Default arguments are taken as 'initial' for some interfaces
            PublicInterface.IsInitPhase = true;
            ClassTypeImplementingInterface.IsInitPhase = true;

            try
            {
                // Each step is wrapped twice, under the AppStart and the LoadExtenders channels.
                // The inner wrapper also gets EMMessResult and the tag "Load", which EMMessResult
                // matches to store LoadTiming and LoadTime.
                using ( new GBMess( DebugUser.Perf.Misc.AppStart, "Load Extenders" ) )
                {
                    using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, "Load Extenders", new GBMessResult( EMMessResult ), "Load" ) )
                    {
                        LoadExtenders();
                    }
                }

                using ( new GBMess( DebugUser.Perf.Misc.AppStart, "Init Extenders" ) )
                {
                    using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, "Init Extenders", new GBMessResult ( EMMessResult ), "Init" ) )
                    {
                        res = InitExtenders( allowPartlyFailed, id );
                    }
                }

                // InitExtenders returns PartlyFailed only when allowPartlyFailed is true, so this
                // accepts every result except Failed. When the result is rejected, PostInit is
                // skipped and _isInitialized stays false, so a later Shutdown returns at once.
                if ( ( res == Result.Ok ) || ( allowPartlyFailed && ( res == Result.PartlyFailed ) ) )
                {
                    PostInitExtenders();
                    _isInitialized = true;
                }

            }
            catch ( Exception exc )
            {
                DebugLog.Trace(
                    DebugUser.Af.Extender.CriticalError,
                    "ExtenderManager::Initialize() failed: ({0})\n",
                    exc.Message );
                // Any exception from loading, Init or PostInit ends here as Failed, with
                // _isInitialized still false.
                res = Result.Failed;
            }

            // Cleared after the try/catch, so the flags drop whether Initialize succeeds, is
            // rejected or throws.
            PublicInterface.IsInitPhase = false;
            ClassTypeImplementingInterface.IsInitPhase = false;

            return res;
        }

        /// <summary>
        /// Returns Ok without work when Initialize never succeeded. The flag is cleared first, so
        /// Folder and Pattern are writable again even if shutting down throws.
        /// </summary>
        public Result Shutdown()
        {
            if ( !_isInitialized )
            {
                return Result.Ok;
            }
            _isInitialized = false;

            Result res = Result.Failed;
            using ( new GBMess( DebugUser.Perf.Misc.AppStart, "Shutdown Extenders" ) )
            {
                using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, "Shutdown Extenders" ) )
                {
                    try
                    {
                        new CacheRegistration().ShutDown();

                        // Registrations stop in reverse of their Init order, so each stops before
                        // those it waited for: with _initOrder [1, 0, 2] the calls go to 2, then
                        // 0, then 1.
                        for ( int i = _initOrder.Count - 1; i >= 0; i-- )
                        {
                            using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, _regInfo[_initOrder[i]].dllName ) )
                            {
                                // An exception from one ShutDown is logged, and the loop goes on
                                // with the next registration.
                                try
                                {
                                    _regInfo[_initOrder[i]].xReg.ShutDown();
                                }
                                catch ( Exception exc )
                                {
                                    DebugLog.Trace(
                                        DebugUser.Af.Extender.Error,
                                        "SHUTDOWN EXCEPTION in {0} ({1})\n",
                                        _regInfo[_initOrder[i]].dllName,
                                        exc.Message );
                                }
                            }
                        }
                        // Reached unless CacheRegistration.ShutDown or the loop throws outside the
                        // per-registration catch; such exceptions are swallowed and leave res as
                        // Failed.
                        res = Result.Ok;
                    }
                    catch
                    {
                    }
                }
            }
            // Both lists are emptied in every case, so a later Initialize loads and orders
            // everything afresh.
            _regInfo.Clear();
            _initOrder.Clear();
            return res;
        }

        //
        // Private Stuff
        //

        [Conditional( "DEBUG" )]
        private void ErrorMessage( string msg )
        {
            // The Conditional attribute drops calls to ErrorMessage unless DEBUG is defined. The 0
            // asks for a box with only an OK button, and the return value is discarded.
            _ = MessageBox( IntPtr.Zero, msg, "ExtenderManager", 0 /* MB_OK */);
        }

        private void LoadExtenders()
        {
            DebugLog.Trace( DebugUser.Af.Extender.General, "ExtenderManager::LoadExtenders(): '{0}'\n", Folder );
            DirectoryInfo dirInfo = new DirectoryInfo( Folder );
            // Each comma-separated mask is trimmed and matched in Folder's top level only:
            // "X_*.dll, Y_*.dll" gives the masks "X_*.dll" and "Y_*.dll".
            string[] pi = Pattern.Split( new char[] { ',' } );
            foreach ( string patternItem in pi )
            {
                FileInfo[] fileInfo = dirInfo.GetFiles( patternItem.Trim() );
                foreach ( FileInfo info in fileInfo )
                {
                    using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, info.Name ) )
                    {
                        DebugLog.Trace( DebugUser.Af.Extender.General, "Try to load {0} ... ", info.Name );
                        try
                        {
                            // Loads by assembly name, not by the found path, so the runtime's
                            // usual assembly resolution decides which file is loaded. A failure is
                            // logged, and the next file is tried.
                            Assembly a = Assembly.Load( Path.GetFileNameWithoutExtension( info.Name ) );
                            DebugLog.Trace( DebugUser.Af.Extender.General, "OK\n" );

                            DebugLog.Trace( DebugUser.Af.Extender.Types, "Types:\n" );
                            // Collect the RegClass from Extenders
                            Type regType = typeof( ExtenderRegistration );
                            foreach ( Type type in a.GetTypes() )
                            {
                                // Any type assignable to ExtenderRegistration qualifies. An
                                // exception while creating one, such as for a type without a
                                // public parameterless constructor, jumps to the catch below. That
                                // skips the file's remaining types, while entries already added
                                // stay.
                                if ( regType.IsAssignableFrom( type ) )
                                {
                                    RegInfo r = new RegInfo();
                                    r.dllName = info.Name;
                                    r.xReg = Activator.CreateInstance( type ) as ExtenderRegistration;
                                    // The returned Error is not checked; null arrays mean no
                                    // dependencies or no published names.
                                    r.xReg.GetDependencies( out r.depends, out r.publish );
                                    _regInfo.Add( r );
                                    DebugLog.Trace( DebugUser.Af.Extender.Types, " # {0}\n", r.xReg.GetType().ToString() );
                                }
                            }
                        }
                        catch ( Exception exc )
                        {
                            DebugLog.Trace( DebugUser.Af.Extender.Error, "FAIL ({0})\n", exc.Message );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes in passes over _regInfo in list order. A registration is skipped while any
        /// name in its depends list is still published by a registration not yet done; otherwise
        /// PreInit and Init run. Any result but Retry, including Fail or an exception, marks it
        /// done and appends its index to _initOrder. Example: A depends on "X", which B publishes,
        /// with list order [A, B]. Pass one skips A and inits B, pass two inits A, giving
        /// _initOrder [1, 0].
        /// </summary>
        private Result InitExtenders( bool allowPartlyFailed, Guid id )
        {
            Result res = Result.Ok;
            ExtenderRegistration.Error eRes;

            int iNbrOk = 0;
            int i, iNbrThisWave;
            bool bBruteForce = false;
            bool bResult = false;

            do
            {
                i = iNbrThisWave = 0;
                for ( ; i < _regInfo.Count; i++ )
                {
                    RegInfo rInfo = _regInfo[i];
                    if ( !rInfo.bInitDone )
                    {
                        if ( rInfo.depends != null )
                        {
                            bResult = false;
                            foreach ( string val in rInfo.depends )
                            {
                                // bResult ends true at the first pending name, or false if none is
                                // pending. Done flags are checked live, so a registration finished
                                // earlier in the same pass no longer blocks.
                                if ( bResult = IsRegisterPending( val ) )
                                {
                                    break;
                                }
                            }
                            if ( bResult )
                            {
                                continue;
                            }
                        }
                        DebugLog.Trace(
                            DebugUser.Af.Extender.General,
                            "Initializing {0} ({1})...",
                                rInfo.xReg.GetType().ToString(),
                                rInfo.dllName );
                        try
                        {
                            using ( new GBMess( DebugUser.Perf.Misc.LoadExtenders, rInfo.dllName ) )
                            {
                                rInfo.xReg.PreInit( id );
                                eRes = rInfo.xReg.Init();
                            }
                        }
                        catch ( Exception exc )
                        {
                            DebugLog.Trace( DebugUser.Af.Extender.Error, "FAIL ({0})\n", exc.Message );
                            eRes = ExtenderRegistration.Error.Fail;
                        }
                        // Retry leaves bInitDone false, so the registration is offered again in
                        // the next pass.
                        if ( eRes != ExtenderRegistration.Error.Retry )
                        {
                            rInfo.bInitDone = true;
                            iNbrThisWave++;
                            // iNbrOk counts Fail results too, so a final Ok means no registration
                            // is left waiting, not that every Init returned OK.
                            iNbrOk++;
                            _initOrder.Add( i );
                        }
                        else
                        {
                            rInfo.bInitRetry = true;
                        }
                        DebugLog.Trace( DebugUser.Af.Extender.General, " done: result ==> {0}\n", eRes.ToString() );
                    }
                }
                // bBruteForce is set inside the body before the loop condition is tested, so the
                // loop ends at the first pass that initializes nothing, and blocked or retrying
                // registrations stay undone. A registration that depends on a name it publishes
                // itself is never done.
                if ( iNbrThisWave == 0 )
                {
                    DebugLog.Trace(
                       DebugUser.Af.Extender.Warning,
                       " UNRESOLVABLE DEPENDENCIES -> BRUTE FORCE\n" );
                    bBruteForce = true;
                }
            } while ( ( iNbrOk < _regInfo.Count ) && !( ( iNbrThisWave == 0 ) && bBruteForce ) );

            // Leftover registrations are listed in the log, and the result is PartlyFailed or
            // Failed as the caller allowed.
            if ( iNbrOk < _regInfo.Count )
            {
                if ( allowPartlyFailed )
                {
                    res = Result.PartlyFailed;
                }
                else
                {
                    res = Result.Failed;
                }
                DebugLog.Trace(
                    DebugUser.Af.Extender.Error,
                    "WARNING! These extenders not successfully initialized:\n" );
                i = 0;
                for ( ; i < _regInfo.Count; i++ )
                {
                    if ( !_regInfo[i].bInitDone )
                    {
                        DebugLog.Trace(
                            DebugUser.Af.Extender.Error,
                            " {0}\n",
                                _regInfo[i].xReg.GetType().ToString() );
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Calls PostInit in _regInfo order, not _initOrder, and only for registrations marked
        /// done. Results are ignored, and an exception ends the loop and reaches Initialize's
        /// catch.
        /// </summary>
        private void PostInitExtenders()
        {
            for ( int i = 0; i < _regInfo.Count; i++ )
            {
                RegInfo rInfo = _regInfo[i];
                if ( rInfo.bInitDone )
                {
                    rInfo.xReg.PostInit();
                }
            }
        }

        /// <summary>
        /// Returns true when any registration not yet done publishes exactly val, compared
        /// case-sensitively. A name no registration publishes is never pending, so depending on it
        /// does not block.
        /// </summary>
        private bool IsRegisterPending( string val )
        {
            for ( int i = 0; i < _regInfo.Count; i++ )
            {
                RegInfo rInfo = _regInfo[i];
                if ( !rInfo.bInitDone && ( rInfo.publish != null ) )
                {
                    foreach ( string valItem in rInfo.publish )
                    {
                        if ( valItem == val )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the timing reported for the tags "Load" and "Init"; any other name, or one that
        /// is not a string, is ignored.
        /// </summary>
        private void EMMessResult( double Time, string Details, object Name )
        {
            if ( Name is string )
            {
                switch ( Name as string )
                {
                    case "Load":
                        LoadTiming = Details;
                        LoadTime = Time;
                        break;
                    case "Init":
                        InitTiming = Details;
                        InitTime = Time;
                        break;
                }
            }
        }

        /// <summary>
        /// Win32 MessageBox from user32.dll, called by ErrorMessage.
        /// </summary>
        [ DllImport( "user32.dll", CharSet = CharSet.Auto )]
        public static extern uint MessageBox( IntPtr hWnd, String text, String caption, uint type );

        //
        // private members
        private String               _extenderFolder;
        /// <summary>
        /// Default mask, used unless Pattern is set before Initialize.
        /// </summary>
        private String               _extenderPattern = "X_*.dll";
        private bool                 _isInitialized = false;
        private bool                 _bCustomerReleaseBuild = false; // flag is used for CLR counter initialization

        /// <summary>
        /// One entry per registration object found; several entries share a dllName when an
        /// assembly holds more than one subclass.
        /// </summary>
        private class RegInfo
        {
            public bool bInitDone;
            public bool bInitRetry;
            public ExtenderRegistration xReg;
            public string[] depends;
            public string[] publish;
            public string dllName;
        }

        private List<RegInfo> _regInfo = new List<RegInfo>();
        /// <summary>
        /// Indices into _regInfo in the order Init ran. They stay valid because _regInfo only grows
        /// during LoadExtenders and is cleared together with this list.
        /// </summary>
        private List<int> _initOrder = new List<int>();
        /// <summary>
        /// Set through EMMessResult during Initialize, and left unchanged by Shutdown.
        /// </summary>
        public string LoadTiming;
        public string InitTiming;
        public double LoadTime;
        public double InitTime;
    }
}
