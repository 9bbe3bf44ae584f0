/*
 * Checks the command base class CCommand through a small serializable subclass whose overrides
 * return fixed values. Its Target, Operation and Succeeded fields let each fact set the contexts
 * and the success state. The facts cover how unique ids are numbered across threads, how
 * CustomCommandInfo captures state, how attachments are keyed and validated, when a context lock
 * is needed, how progress reaches subscribers, and which state survives a BinaryFormatter round
 * trip. Report and Fail expose protected base members so the facts can drive them from outside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Braveren.AppFramework;
using Braveren.AppFramework.Constants;
using Xunit;

public class CommandTests
{
    /// <summary>
    /// Serializable so the round-trip fact can pass it through BinaryFormatter. The overridden
    /// context and success members read its public fields.
    /// </summary>
    [Serializable]
    private class TestCommand : CCommand
    {
        public CommandContext Target;
        public CommandContext Operation;
        public bool Succeeded;

        public override CommandContext TargetContext { get { return Target; } }
        public override CommandContext OperationContext { get { return Operation; } }
        public override ICommand CancelSimulationCommand { get { return null; } }
        public override bool ProvidesProgress { get { return true; } }
        public override bool IsInitialized { get { return true; } }
        public override string Name { get { return "Cut"; } }
        public override string Description { get { return "Cuts"; } }
        public override object UserData { get { return null; } }
        public override bool SubCommand { get { return false; } }
        public override bool ProtectDocumentVesion { get { return false; } }
        public override void Do() { Succeeded = true; }
        public override bool QuerySuccess() { return Succeeded; }
        public override Type GetPublicType() { return typeof(ICommandControl); }

        public void Report(CommandExecutionProgressedEventArgs e) { OnProgress(e); }
        public void Fail(ICommandError error) { SetExecutionError(error); }
    }

    [Serializable]
    private class TestError : ICommandError { }

    /// <summary>
    /// Lacks [Serializable] and is used to show that SetAttachment refuses such values.
    /// </summary>
    private class NotSerializable { }

    /// <summary>
    /// A serializable payload whose Value shows that the attachment survived the round trip.
    /// </summary>
    [Serializable]
    private class Marker { public int Value; }

    /// <summary>
    /// Fixed progress arguments. The fact only checks that this exact instance is passed through.
    /// </summary>
    private class TestProgressArgs : CommandExecutionProgressedEventArgs
    {
        public override T GetAttachment<T>() { return default(T); }
        public override double Progress { get { return 0.5; } }
        public override ICommandInfo CustomCommandInfo { get { return null; } }
    }

    [Fact]
    public void UniqueIdsArePositiveAndDistinctAcrossThreads()
    {
        var ids = new System.Collections.Concurrent.ConcurrentBag<long>();
        // Eight parallel workers create 500 commands each, 4000 ids in all, all drawn from the
        // shared id counter at the same time.
        Parallel.For(0, 8, t =>
        {
            for (int i = 0; i < 500; i++)
                ids.Add(new TestCommand().UniqueId);
        });

        // After sorting, any duplicate or gap breaks the run of consecutive values that begins at
        // sorted[0].
        long[] sorted = ids.OrderBy(id => id).ToArray();
        Assert.True(sorted[0] >= 1);
        // Tests do not run side by side, so the ids handed out here are one unbroken run.
        Assert.Equal(Enumerable.Range(0, sorted.Length).Select(i => sorted[0] + i), sorted);

        // Two commands created in a row on one thread get consecutive ids.
        var a = new TestCommand();
        var b = new TestCommand();
        Assert.Equal(a.UniqueId + 1, b.UniqueId);
    }

    [Fact]
    public void CustomCommandInfoIsASnapshot()
    {
        var cmd = new TestCommand { Simulate = true, ExecutionMode = CommandExecutionMode.Redo };
        cmd.Do();

        // The snapshot is taken after Do, while Succeeded is true, so it must report success.
        ICommandInfo info = cmd.CustomCommandInfo;
        cmd.Simulate = false;
        cmd.ExecutionMode = CommandExecutionMode.Undo;
        cmd.Succeeded = false;

        // Later changes to the command don't reach the snapshot.
        Assert.True(info.Success);
        Assert.True(info.Simulate);
        Assert.Equal(CommandExecutionMode.Redo, info.ExecutionMode);
    }

    [Fact]
    public void AttachmentsAreKeyedByStaticTypeAndReplaced()
    {
        var cmd = new TestCommand();
        var first = new Marker { Value = 1 };
        var second = new Marker { Value = 2 };

        // The type argument is inferred as Marker, so the second call replaces the first under the
        // Marker key. SetAttachment<object> files the same instance under object instead.
        Assert.True(cmd.SetAttachment(first));
        Assert.True(cmd.SetAttachment(second));
        Assert.True(cmd.SetAttachment<object>(first));

        Dictionary<Type, object> attachments = cmd.GetAttachments();
        // Three calls succeeded, but only two keys remain: Marker and object.
        Assert.Equal(2, attachments.Count);
        Assert.Same(second, attachments[typeof(Marker)]);
        Assert.Same(first, attachments[typeof(object)]);

        // The dictionary is the command's own, not a copy.
        attachments.Remove(typeof(object));
        Assert.False(cmd.GetAttachments().ContainsKey(typeof(object)));
    }

    [Fact]
    public void SetAttachmentRejectsNonSerializableValue()
    {
        var cmd = new TestCommand();
        Assert.Throws<ArgumentException>(() => cmd.SetAttachment(new NotSerializable()));
        // The runtime type is checked, not the static one.
        Assert.Throws<ArgumentException>(() => cmd.SetAttachment<object>(new NotSerializable()));
        // The failed calls stored nothing.
        Assert.Empty(cmd.GetAttachments());
    }

    [Fact]
    public void NeedsContextLockOnlyWhenAContextHasContent()
    {
        // A context built without arguments counts as empty, and one wrapping an object has
        // content.
        var empty = new CommandContext();
        var full = new CommandContext(new object());

        // Null Target and Operation, the field defaults, need no lock either.
        Assert.False(new TestCommand().NeedsContextLock);
        Assert.False(new TestCommand { Target = empty, Operation = empty }.NeedsContextLock);
        Assert.False(new TestCommand { Operation = empty }.NeedsContextLock);
        Assert.True(new TestCommand { Operation = full }.NeedsContextLock);
        // Content in either context is enough to require the lock.
        Assert.True(new TestCommand { Target = full, Operation = empty }.NeedsContextLock);
    }

    [Fact]
    public void ProgressReachesHandlersThroughOnProgress()
    {
        var cmd = new TestCommand();
        var args = new TestProgressArgs();
        // Without handlers nothing is raised.
        cmd.Report(args);

        // These locals capture what the handler saw and are checked after it is unsubscribed.
        object sender = null;
        CommandExecutionProgressedEventArgs received = null;
        int calls = 0;
        EventHandler<CommandExecutionProgressedEventArgs> handler = (s, e) => { sender = s; received = e; calls++; };
        cmd.Progress += handler;
        cmd.Report(args);
        // The Report after removal must not reach the handler, so calls stays at 1.
        cmd.Progress -= handler;
        cmd.Report(args);

        Assert.Equal(1, calls);
        // The sender is the command itself, and the args object arrives unchanged.
        Assert.Same(cmd, sender);
        Assert.Same(args, received);
    }

    /// <summary>
    /// An instance method, so its delegate targets this test class, which is not serializable.
    /// </summary>
    private void IgnoreProgress(object sender, CommandExecutionProgressedEventArgs e) { }

    [Fact]
    public void SerializationKeepsIdAndAttachmentsButDropsErrorAndHandlers()
    {
        var cmd = new TestCommand();
        cmd.SetAttachment(new Marker { Value = 7 });
        // An error is recorded first so the copy can show it was not carried over.
        cmd.Fail(new TestError());
        // A handler on this non-serializable test class would break serialization if kept.
        cmd.Progress += IgnoreProgress;

        var formatter = new BinaryFormatter();
        TestCommand copy;
        using (var stream = new MemoryStream())
        {
            formatter.Serialize(stream, cmd);
            stream.Position = 0;
            copy = (TestCommand)formatter.Deserialize(stream);
        }

        // The copy keeps the original UniqueId instead of drawing a new one.
        Assert.Equal(cmd.UniqueId, copy.UniqueId);
        Assert.Equal(7, ((Marker)copy.GetAttachments()[typeof(Marker)]).Value);
        // The copy reports no error even though the original had a TestError.
        Assert.Null(copy.GetExecutionError());
    }
}
