/*
 * Defines the channel identifiers that DebugLog.Trace and GBMess calls elsewhere receive, each a
 * UL pair of a user number and a level. The three groups Af, Perf and Dali each hold a UserBase.
 * Most of their nested classes compute their own user number u as that base plus a small offset;
 * some use a fixed number instead. The static UL fields then pair that u with levels counted from
 * 0.
 */
using System;

namespace Braveren.AppFramework
{
    public class DebugUser
    {
        // Additional unit Ids for debugging purpose

        public class UL
        {
            /// <summary>
            /// The number shared by every level of one group; the nested classes below set it from
            /// their u.
            /// </summary>
            public UInt16 user;
            /// <summary>
            /// Position within the group; the groups below number it 0, 1, 2 and upward, and gaps
            /// are allowed.
            /// </summary>
            public UInt16 level;

            public UL( UInt16 u, UInt16 l )
            {
                user = u;
                level = l;
            }
        }

        public class Af
        {
            /// <summary>
            /// Offsets are added to this base, so Default gets 550, Extender 551, ModelView 552 and
            /// Cache 553. The const sum must stay within UInt16 range, or the constant assignment
            /// is rejected.
            /// </summary>
            public const UInt16 UserBase = 550;

            public struct Default
            {
                public const UInt16 u = Af.UserBase + 0;
                /// <summary>
                /// Worked example: with u = 550 this is the pair (550, 0), and the other Default
                /// fields follow as (550, 1) to (550, 3).
                /// </summary>
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }
            public class Extender
            {
                public const UInt16 u = Af.UserBase + 1;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
                /// <summary>
                /// Extender adds a level beyond the four shared ones, giving (551, 4) for Types.
                /// </summary>
                public static UL Types = new UL( u, 4 );
            }
            public class ModelView
            {
                public const UInt16 u = Af.UserBase + 2;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
                public static UL Find = new UL( u, 4 );
            }
            public class Cache
            {
                public const UInt16 u = Af.UserBase + 3;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }
            public class TimelineModel
            {
                /// <summary>
                /// TimelineModel, Startup and MaskEditor take fixed user numbers rather than
                /// UserBase plus an offset, so changing UserBase does not move them.
                /// </summary>
                public const UInt16 u = 816;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
                public static UL SmartInsertParam = new UL( u, 4 );

            }

            public class Startup
            {
                public const UInt16 u = 817;
                public static UL Components = new UL( u, 0 );
                public static UL Method = new UL( u, 1 );
            }

            public class MaskEditor
            {
                public const UInt16 u = 818;
                /// <summary>
                /// MaskEditor starts with Error at level 0, unlike the groups above where level 0
                /// is CriticalError, so equal levels do not mean equal kinds across groups.
                /// </summary>
                public static UL Error      = new UL( u, 0 );
                public static UL Warn       = new UL( u, 1 );
                public static UL Message    = new UL( u, 2 );
            }
        }

        public class Perf
        {
            /// <summary>
            /// Perf's groups begin at offset 1, so Misc is 301, Disable 302 and Cache 303; no group
            /// here uses 300 itself.
            /// </summary>
            public const UInt16 UserBase = 300;

            public class Misc
            {
                public const UInt16 u = Perf.UserBase + 1;

                public static UL AppStart = new UL ( u, 0 );
                public static UL LoadExtenders = new UL( u, 1 );
                public static UL OpenEditor = new UL( u, 2 );
                public static UL Commands = new UL( u, 3 );
                public static UL WpfLayout = new UL( u, 4 );
                public static UL WpfLayoutVerbose = new UL( u, 5 );
                public static UL MemoryListen = new UL( u, 6 );
                /// <summary>
                /// Levels skip from 6 to 11 here; level numbers are written out explicitly and need
                /// not be contiguous.
                /// </summary>
                public static UL WpfLayoutUntilIdle = new UL( u, 11 );
                public static UL SmartTransformation = new UL( u, 12 );
            }

            public class Disable
            {
                public const UInt16 u = Perf.UserBase + 2;

                public static UL Seeks = new UL( u, 0 );
                public static UL Waveform = new UL( u, 1 );
                public static UL Thumbnails = new UL( u, 2 );
                public static UL ManualInlay = new UL( u, 3 );
                public static UL WPFInlay = new UL( u, 4 );
                public static UL BaseSingleObjectCommand = new UL( u, 5 );
                public static UL ThumbnailGeneratorSaveResultToFile = new UL( u, 7 );
                public static UL ThumbnailsUI = new UL( u, 8 );
                public static UL SourcePreview = new UL( u, 9 );
                /// <summary>
                /// Level 31 stands well apart from the other Disable levels, which run 0 to 9 with
                /// 6 unused.
                /// </summary>
                public static UL Ignore = new UL( u, 31 );
            }

            public class Cache
            {
                public const UInt16 u = Perf.UserBase + 3;

                public static UL DiskWrite = new UL( u, 0 );
                public static UL DiskRead = new UL( u, 1 );
                public static UL DiskMoveTmp = new UL( u, 2 );
            }
        }

        public class Dali
        {
            public const UInt16 UserBase = 750;

            /// <summary>
            /// Dali repeats Af's layout: Default 750, Desktop 751, ClipEditor 752 and Project 753,
            /// each with levels 0 to 3.
            /// </summary>
            public class Default
            {
                public const UInt16 u = Dali.UserBase + 0;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }

            public class Desktop
            {
                public const UInt16 u = Dali.UserBase + 1;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }

            public class ClipEditor
            {
                public const UInt16 u = Dali.UserBase + 2;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }

            public class Project
            {
                /// <summary>
                /// Here u is a static field, not a const, so it is set by the static initializers
                /// in textual order. It must stay above the UL fields, or they would read its
                /// default of 0 instead of 753.
                /// </summary>
                public static UInt16 u = Dali.UserBase + 3;
                public static UL CriticalError = new UL( u, 0 );
                public static UL Error = new UL( u, 1 );
                public static UL Warning = new UL( u, 2 );
                public static UL General = new UL( u, 3 );
            }

            public class MultiCamera
            {
                /// <summary>
                /// Same ordering rule as in Project: u must come before Error, which becomes (813,
                /// 0).
                /// </summary>
                public static UInt16 u = 813;
                public static UL Error = new UL( u, 0 );
            }

        }
    }
}
