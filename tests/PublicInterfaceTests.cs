/*
 * Tests the PublicInterface registry and its change notifications and init-phase defaults, the
 * converter parameter classes, PublicEvent, and ClassTypeImplementingInterface. The registry is
 * process-wide static state, so each test publishes under its own probe interface and revokes in
 * finally blocks. The first instance published under a type is that type's default until
 * SetDefault or a revoke changes it, except during the init phase, when an implementation listed
 * in settings takes over. Two tests start a StatisticsRegistration to get a real IStatistics, take
 * the last one published, and shut it down at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Xunit;

public class PublicInterfaceTests
{
    // One probe interface per test, because PublicInterface keeps a type's change-notify entry
    // for the rest of the process.
    public interface IRegistryProbe : IPublicInterface { }
    public interface INotifyProbe : IPublicInterface { }
    /// <summary>
    /// Never published, so AddChangeNotify has no entry to attach to.
    /// </summary>
    public interface INeverPublished : IPublicInterface { }
    public interface IInitPhaseProbe : IPublicInterface { }

    /// <summary>
    /// One class implementing all three probes, so separate instances can be published under any of
    /// them.
    /// </summary>
    class Service : IRegistryProbe, INotifyProbe, IInitPhaseProbe
    {
        public string Description => "Service";
    }

    /// <summary>
    /// Doubling and halving make the converter easy to recognise; it is published as
    /// IVolumeConverter so the volume params can find it.
    /// </summary>
    class Converter : IVolumeConverter
    {
        public string Description => "Converter";
        public double Convert(double v) { return v * 2; }
        public double ConvertBack(double v) { return v / 2; }
    }

    /// <summary>
    /// Registered first in the class-registry test, so it is what CreateInstance builds outside the
    /// init phase.
    /// </summary>
    class OtherImplementation : IPublicInterface
    {
        public string Description => "Other";
    }

    [Fact]
    public void Publish_FirstIsDefault_GetAll_RevokePassesDefaultOn()
    {
        Service a = new Service(), b = new Service();
        PublicInterface.Publish<IRegistryProbe>(a);
        PublicInterface.Publish<IRegistryProbe>(b);

        // The first instance published is the default.
        Assert.Same(a, PublicInterface.Get<IRegistryProbe>());
        IList<IRegistryProbe> all;
        Assert.True(PublicInterface.Get(out all));
        // Get(out) lists every instance in publishing order.
        Assert.Equal(new IRegistryProbe[] { a, b }, all);
        ICollection<Type> types;
        PublicInterface.GetTypes(out types);
        Assert.Contains(typeof(IRegistryProbe), types);

        // Revoking the default hands the default on to the next instance, b.
        Assert.True(PublicInterface.Revoke<IRegistryProbe>(a));
        Assert.Same(b, PublicInterface.Get<IRegistryProbe>());
        // a is no longer published, so a second revoke reports false.
        Assert.False(PublicInterface.Revoke<IRegistryProbe>(a));

        Assert.True(PublicInterface.Revoke<IRegistryProbe>(b));
        // Once the last instance is revoked, Get returns null, Get(out) returns false, and the
        // type leaves GetTypes.
        Assert.Null(PublicInterface.Get<IRegistryProbe>());
        Assert.False(PublicInterface.Get(out all));
        PublicInterface.GetTypes(out types);
        Assert.DoesNotContain(typeof(IRegistryProbe), types);
    }

    [Fact]
    public void SetDefault_NotifiesAddedHandlers_OnlyWhenSet()
    {
        DefaultChangeNotification none = t => { };
        // A type with no entry yet refuses the handler.
        Assert.False(PublicInterface.AddChangeNotify<INeverPublished>(none));

        Service a = new Service(), b = new Service();
        PublicInterface.Publish<INotifyProbe>(a);
        PublicInterface.Publish<INotifyProbe>(b);
        List<Type> changed = new List<Type>();
        DefaultChangeNotification notify = t => changed.Add(t);
        try
        {
            Assert.True(PublicInterface.AddChangeNotify<INotifyProbe>(notify));
            // The handler is called once, with the type whose default changed.
            Assert.True(PublicInterface.SetDefault<INotifyProbe>(b));
            Assert.Same(b, PublicInterface.Get<INotifyProbe>());
            Assert.Equal(new[] { typeof(INotifyProbe) }, changed);

            // An instance not published under the type is refused and nobody is told.
            Assert.False(PublicInterface.SetDefault<INotifyProbe>(new Service()));
            Assert.Same(b, PublicInterface.Get<INotifyProbe>());
            Assert.Single(changed);

            Assert.True(PublicInterface.RemoveChangeNotify<INotifyProbe>(notify));
            // After RemoveChangeNotify, switching the default back to a tells nobody, so changed
            // still holds one entry.
            Assert.True(PublicInterface.SetDefault<INotifyProbe>(a));
            Assert.Same(a, PublicInterface.Get<INotifyProbe>());
            Assert.Single(changed);
        }
        finally
        {
            // Removing the handler a second time is allowed, and its result is ignored here.
            PublicInterface.RemoveChangeNotify<INotifyProbe>(notify);
            PublicInterface.Revoke<INotifyProbe>(a);
            PublicInterface.Revoke<INotifyProbe>(b);
        }
    }

    [Fact]
    public void InitPhase_ImplementationListedInSettingsBecomesDefaultWhenPublished()
    {
        // Statistics is listed in the shipped settings.xml; StatisticsRegistration publishes it.
        StatisticsRegistration reg = new StatisticsRegistration();
        reg.Init();
        IList<IStatistics> published;
        PublicInterface.Get(out published);
        // The instance that this Init just published, since others may have been published
        // earlier.
        IPublicInterface stats = published.Last();
        Service first = new Service();
        try
        {
            PublicInterface.Publish(typeof(IInitPhaseProbe), first);
            PublicInterface.Publish(typeof(IInitPhaseProbe), stats);
            // Outside the init phase the publishing order decides, so first stays default even
            // though the class of stats is listed in settings.
            Assert.Same(first, PublicInterface.Get(typeof(IInitPhaseProbe)));

            PublicInterface.IsInitPhase = true;
            // During the init phase, publishing an instance of a class listed in settings makes it
            // the default.
            PublicInterface.Publish(typeof(IInitPhaseProbe), stats);
            Assert.Same(stats, PublicInterface.Get(typeof(IInitPhaseProbe)));
        }
        finally
        {
            PublicInterface.IsInitPhase = false;
            // Revoked twice because it was published twice under the probe.
            PublicInterface.Revoke(typeof(IInitPhaseProbe), stats);
            PublicInterface.Revoke(typeof(IInitPhaseProbe), stats);
            PublicInterface.Revoke(typeof(IInitPhaseProbe), first);
            reg.ShutDown();
        }
    }

    [Fact]
    public void ConverterParams_LinearMidpointAndRange_VolumeHoldsPublishedConverter()
    {
        // The range 2 to 10 maps to 0 to 1; RealCenter defaults to the midpoint, (2 + 10) / 2 = 6.
        var linear = new LinearValueConverterParam { RealMin = 2, RealMax = 10, MapMin = 0, MapMax = 1 };
        Assert.True(linear.Valid());
        Assert.Equal(6, linear.RealCenter);
        linear.RealCenter = 3;
        Assert.Equal(3, linear.RealCenter);
        // NaN clears the set value, so the midpoint of 6 comes back.
        linear.RealCenter = double.NaN;
        Assert.Equal(6, linear.RealCenter);
        // An empty or reversed range, real or mapped, is invalid.
        Assert.False(new LinearValueConverterParam { RealMin = 1, RealMax = 1, MapMax = 1 }.Valid());
        // The mapped range runs from 1 down to 0, which is reversed.
        Assert.False(new LinearValueConverterParam { RealMax = 1, MapMin = 1, MapMax = 0 }.Valid());

        // Without a published IVolumeConverter, neither volume param is valid.
        Assert.False(new VolumeValueConverterParam().Valid());
        Assert.False(new dBVolumeValueConverterParam().Valid());
        Converter conv = new Converter();
        PublicInterface.Publish<IVolumeConverter>(conv);
        try
        {
            VolumeValueConverterParam p = new VolumeValueConverterParam();
            // A param created after publishing is valid and its IConv is the published converter,
            // for the dB variant as well.
            Assert.True(p.Valid());
            Assert.Same(conv, p.IConv);
            Assert.Same(conv, new dBVolumeValueConverterParam().IConv);
        }
        finally
        {
            PublicInterface.Revoke<IVolumeConverter>(conv);
        }
    }

    [Fact]
    public void StatisticsEvents_ReachHandlersAttachedThroughPublicEvent()
    {
        List<object> flushes = new List<object>();
        List<string> activity = new List<string>();
        FlushCache onFlush = h => flushes.Add(h);
        ControlBackgroundActivity onActivity = (s, h) => activity.Add(s + ":" + h);

        // Attached before the Statistics publishes its events, as Cache may be.
        PublicEvent.Attach(onFlush);
        // onFlush was attached before this Init, so the events must reach it even though the
        // Statistics published them later.
        StatisticsRegistration reg = new StatisticsRegistration();
        reg.Init();
        IList<IStatistics> published;
        PublicInterface.Get(out published);
        IStatistics stats = published.Last();
        try
        {
            PublicEvent.Attach(onActivity);
            // Both handlers get the calls, whether they were attached before or after the
            // Statistics published its events.
            stats.FlushCacheRequest("hint");
            stats.ControlBackgroundActivity(true, "bg");
            Assert.Equal(new object[] { "hint" }, flushes);
            Assert.Equal(new[] { "True:bg" }, activity);

            // After Detach, later calls reach neither handler.
            PublicEvent.Detach(onFlush);
            PublicEvent.Detach(onActivity);
            stats.FlushCacheRequest("again");
            stats.ControlBackgroundActivity(false, "again");
            Assert.Single(flushes);
            Assert.Single(activity);
        }
        finally
        {
            // Detaching again in finally covers an assertion failing before the detach in the test
            // body.
            PublicEvent.Detach(onFlush);
            PublicEvent.Detach(onActivity);
            reg.ShutDown();
        }
    }

    [Fact]
    public void ClassRegistry_FirstIsDefault_InitPhaseTakesClassListedInSettings()
    {
        // IPublicInterface is used as the key by this test only; Cache is listed in settings.xml.
        Type cacheType = Type.GetType("Braveren.AppFramework.Cache, Braveren.AppFramework", true);
        // The first registered class is the one CreateInstance builds; the second registration
        // does not replace it.
        ClassTypeImplementingInterface.Register<IPublicInterface>(typeof(OtherImplementation));
        ClassTypeImplementingInterface.Register<IPublicInterface>(cacheType);
        Assert.IsType<OtherImplementation>(ClassTypeImplementingInterface.CreateInstance<IPublicInterface>());
        try
        {
            // During the init phase, registering Cache again makes it the created class, because
            // settings lists it.
            ClassTypeImplementingInterface.IsInitPhase = true;
            ClassTypeImplementingInterface.Register<IPublicInterface>(cacheType);
            Assert.Equal(cacheType, ClassTypeImplementingInterface.CreateInstance<IPublicInterface>().GetType());
        }
        finally
        {
            // The flag is static, so it is reset for the tests that follow.
            ClassTypeImplementingInterface.IsInitPhase = false;
        }
    }
}
