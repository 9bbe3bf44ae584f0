/*
 * Tests for the value property types: how each kind clamps, rounds and resets its value, how bags
 * nest, look up, merge, intersect, compare and write XML, how item lists keep a recent block, how
 * presets are added and sorted, how locked properties keep their ratios, and how values convert to
 * and from text. The static helpers (Int, Dbl, Tree, List, LockedBag) build fresh properties and
 * bags for each test, so no test depends on another test's objects. Pump runs this thread's
 * dispatcher queue for the bag test that sets a UIDispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Xunit;

public class ValuePropertyTests
{
	/// <summary>
	/// Builds an int property whose ID is also passed as its second string; the trailing flags and
	/// nulls are the same for every property built here.
	/// </summary>
	static ValuePropertyInt Int(string id, int min, int max, int def)
	{
		return new ValuePropertyInt(id, id, "", min, max, def, true, true, false, null, null);
	}

	static ValuePropertyDouble Dbl(string id, double min, double max, double def, double step)
	{
		return new ValuePropertyDouble(id, id, "", min, max, def, step, true, true, false, null, null);
	}

	// Runs everything queued on this thread's dispatcher.
	static void Pump()
	{
		// PushFrame runs queued work until the frame's Continue is false, so the
		// Background-priority callback that ends the frame runs after work queued earlier or at
		// higher priorities.
		var frame = new DispatcherFrame();
		Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
		Dispatcher.PushFrame(frame);
	}

	[Fact]
	public void IntClampsDefaultAndValueAndResets()
	{
		// The default of 150 lies above the range 0..100, so Default, Value and IsDefault all
		// reflect the clamped 100.
		var p = Int("i", 0, 100, 150);
		Assert.Equal(100, p.Default);
		Assert.Equal(100, p.Value);
		Assert.True(p.IsDefault);
		p.Value = -5;
		Assert.Equal(0, p.Value);
		Assert.False(p.IsDefault);
		p.ResetValueToDefault();
		Assert.Equal(100, p.Value);
		Assert.True(p.IsDefault);
		// IsDefault compares by the kind's Equal: equal bytes in a new array.
		var bin = new ValuePropertyBinary("b", "", new byte[] { 1, 2 }, true, true, false, false, null, null);
		bin.Value = new byte[] { 9 };
		bin.Value = new byte[] { 1, 2 };
		Assert.True(bin.IsDefault);
		// A 0..0 range means no range at all.
		var free = new ValuePropertyInt("f", 0, 0, 1000);
		Assert.Equal(1000, free.Value);
		// The range here is 1..9, so the default of 5 is kept.
		var cap = new ValuePropertyIntCaptionedRange("c", "c", "", "low", "high", 1, 5, 9, true, true, false, null, null);
		Assert.Equal(5, cap.Value);
	}

	[Fact]
	public void InvertedRangeIsKeptAsGivenAndSubclassClampsAsWritten()
	{
		// Min 10 and max 0 are stored without swapping; the default 5 exceeds the max 0 and
		// becomes 0 before the lower bound is checked.
		var p = Int("i", 10, 0, 5);
		Assert.Equal(10, p.MinRange);
		Assert.Equal(0, p.MaxRange);
		// The upper bound is tested first.
		Assert.Equal(0, p.Value);
		// The constructor without Init sets the bounds one after the other.
		var q = new ValuePropertyInt("q", 10, 0, 5);
		Assert.Equal(0, q.Value);
	}

	[Fact]
	public void DoubleRoundsToGranularityThenClamps()
	{
		// Default 1.25 with step 0.5 is 2.5 steps, which the test expects to round up to 3 steps,
		// giving 1.5.
		var p = Dbl("d", -10, 10, 1.25, 0.5);
		Assert.Equal(1.5, p.Default);
		// -1.25 is -2.5 steps, which the test expects to round to -3 steps, giving -1.5, away from
		// zero as with the default.
		p.Value = -1.25;
		Assert.Equal(-1.5, p.Value);
		p.Value = 99;
		Assert.Equal(10, p.Value);
		// The test expects NaN to end at the lower bound of -10.
		p.Value = double.NaN;
		Assert.Equal(-10, p.Value);
		// A step of 0.5 needs one decimal place.
		Assert.Equal(1, p.DecimalPrecision);
		p.ResetValueToDefault();
		Assert.True(p.IsDefault);
	}

	[Fact]
	public void RectSizeAndFramerateClamp()
	{
		// Min size 10x10, max rectangle (0,0,100,50), default (20,20,5,100): width 5 grows to 10,
		// and height 100 is cut to 30, as the rectangle starting at y 20 must end at 50.
		var r = new ValuePropertyRect("r", "", new Rect(0, 0, 10, 10), new Rect(0, 0, 100, 50), new Rect(20, 20, 5, 100), true, true, false, null, null);
		// Grown to the minimum size, then cut to the max rectangle.
		Assert.Equal(new Rect(20, 20, 10, 30), r.Value);
		Assert.Equal(new Rect(0, 0, 10, 10), r.MinRange);
		// A min size that fits the max rectangle is no inverted range; a wider one is.
		string err = DiagnosticsTests.CaptureStdErr(() =>
		{
			// Output is captured while DebugUser.Af.Default.Warning is set through Levels, so the
			// message for the inverted range can be checked in the text.
			using (new DiagnosticsTests.Levels(DebugUser.Af.Default.Warning))
			{
				new ValuePropertyRect("ok", "", new Rect(0, 0, 10, 10), new Rect(0, 0, 100, 50), new Rect(), true, true, false, null, null);
				// A min width of 200 cannot fit in the max width of 100, which is the inverted
				// range the message names.
				new ValuePropertyRect("wide", "", new Rect(0, 0, 200, 10), new Rect(0, 0, 100, 50), new Rect(), true, true, false, null, null);
			}
		});
		Assert.DoesNotContain("'ok'", err);
		Assert.Contains("'wide' has min", err);

		var s = new ValuePropertySize("s", "", true, true, false, null, null);
		s.MinRange = new Size(16, 16);
		s.MaxRange = new Size(4096, 2160);
		// Each dimension clamps on its own: 8000 falls to the max width 4096, and 8 rises to the
		// min height 16.
		s.Value = new Size(8000, 8);
		Assert.Equal(new Size(4096, 16), s.Value);

		var f = new ValuePropertyFramerate("f", "", true, true, false, null, null);
		f.MinRange = 1;
		f.MaxRange = 120;
		f.Value = 240;
		Assert.Equal(120, f.Value);
		f.Value = 0;
		Assert.Equal(1, f.Value);
	}

	[Fact]
	public void ChangesBubbleUpToEveryParentBag()
	{
		var seen = new List<string>();
		// The outer bag's callback gets the changed property and the name of what changed, so a
		// change two levels down shows up as "i:Value".
		var outer = new ValuePropertyBag("outer", (s, n) => seen.Add(s.ID + ":" + n));
		var inner = new ValuePropertyBag("inner");
		var p = Int("i", 0, 100, 1);
		var innerProps = new List<string>();
		inner.PropertyChanged += (s, e) => innerProps.Add(e.PropertyName);
		outer.Add(inner);
		// The inner bag is added to outer before p is added to it, so p's change reaches outer
		// through inner.
		inner.Add(p);
		p.Value = 7;
		Assert.Contains("i:Value", seen);
		Assert.Contains("Value", innerProps);
	}

	/// <summary>
	/// Builds root with int a (0..100, default 1) and a sub bag holding double b (0..10, default 2,
	/// step 0.5) and bool c, so tests can check recursive lookup.
	/// </summary>
	static ValuePropertyBag Tree()
	{
		var bag = new ValuePropertyBag("root");
		var sub = new ValuePropertyBag("sub");
		bag.Add(Int("a", 0, 100, 1));
		bag.Add(sub);
		sub.Add(Dbl("b", 0, 10, 2, 0.5));
		sub.Add(new ValuePropertyBool("c", "c", "", false, true, true, false, null, null));
		return bag;
	}

	[Fact]
	public void BagAddInsertRemoveAndRecursiveLookup()
	{
		var bag = Tree();
		var sub = (ValuePropertyBag)bag.GetProperty("sub");
		// GetProperty searches nested bags, so b is found from root through sub.
		Assert.Same(sub[0], bag.GetProperty("b"));
		Assert.Same(sub[0], bag.GetProperty<ValuePropertyDouble>("b"));
		// The typed lookup returns null when the found property is not of the asked type.
		Assert.Null(bag.GetProperty<ValuePropertyInt>("b"));
		Assert.Null(bag.GetProperty("zz"));
		Assert.Same(bag, sub[0].Parent.Parent);

		var x = Int("x", 0, 9, 1);
		bag.InsertProperty(x, 0);
		Assert.Same(x, bag[0]);
		var y = Int("y", 0, 9, 1);
		// The test expects y to land at sub[1], just after b.
		bag.InsertProperty(y, 1, 2);
		Assert.Same(y, sub[1]);
		bag.RemoveProperty(x);
		Assert.Null(x.Parent);
		Assert.Null(bag.GetProperty("x"));
		// After x is removed the bag holds a then sub, so removing index 0 drops a and leaves one
		// entry.
		bag.RemoveAtProperty(0);
		Assert.Equal(1, bag.Count);
		// Two empty bags are Equal; the one given is removed.
		var e1 = new ValuePropertyBag("e1");
		var e2 = new ValuePropertyBag("e2");
		bag.Add(e1);
		bag.Add(e2);
		// e1 and e2 compare as Equal, yet only e2, the instance given, is removed.
		bag.RemoveProperty(e2);
		Assert.Same(e1, bag.GetProperty("e1"));
		Assert.Null(bag.GetProperty("e2"));
		bag.Clear();
		Assert.True(bag.IsEmpty);
	}

	[Fact]
	public void BagWithDispatcherQueuesChangesUntilTheDispatcherRuns()
	{
		var bag = new ValuePropertyBag("root");
		// With a UIDispatcher set, changes to the bag tree are queued on it; the sub bag added
		// next gets the same dispatcher.
		bag.UIDispatcher = Dispatcher.CurrentDispatcher;
		var sub = new ValuePropertyBag("sub");
		bag.Add(sub);
		Assert.Same(bag.UIDispatcher, sub.UIDispatcher);
		sub.Add(Int("a", 0, 10, 1));
		// Even the Add of sub is still queued here, so root stays empty until Pump runs the
		// dispatcher.
		Assert.True(bag.IsEmpty);
		Pump();
		Assert.Equal(1, bag.Count);
		Assert.NotNull(bag.GetProperty("a"));

		var other = new ValuePropertyBag("other");
		other.Add(Int("a", 0, 10, 5));
		// The merge is queued too, so the value 5 shows only after the next Pump.
		bag.Merge(other, false);
		Pump();
		Assert.Equal(5, ((ValuePropertyInt)bag.GetProperty("a")).Value);
	}

	[Fact]
	public void BagMergeIntersectAndEquals()
	{
		var to = Tree();
		var from = Tree();
		// Two trees built alike compare Equal; changing one value inside sub makes them differ.
		Assert.True(to.Equals(from));
		((ValuePropertyDouble)from.GetProperty("b")).Value = 4;
		Assert.False(to.Equals(from));
		var onlyInFrom = Int("n", 0, 9, 3);
		from.Add(onlyInFrom);

		// Merging with false copies values into properties that exist in both bags but adds none,
		// so n stays missing.
		to.Merge(from, false);
		Assert.Equal(4, ((ValuePropertyDouble)to.GetProperty("b")).Value);
		Assert.False(to.GetProperty("b").IsDefault);
		Assert.Null(to.GetProperty("n"));
		// Merging with true also adds properties found only in from, and the same instance is
		// added rather than a copy.
		to.Merge(from, true);
		Assert.Same(onlyInFrom, to.GetProperty("n"));

		var other = Tree();
		((ValuePropertyInt)other.GetProperty("a")).Value = 50;
		to.Intersect(other);
		// a differs, n is missing in other, b differs; c is equal and stays, the sub bag stays.
		Assert.Null(to.GetProperty("a"));
		Assert.Null(to.GetProperty("n"));
		Assert.Null(to.GetProperty("b"));
		Assert.NotNull(to.GetProperty("c"));
		Assert.NotNull(to.GetProperty<ValuePropertyBag>("sub"));
	}

	[Fact]
	public void XmlValueTreeRoundTrips()
	{
		var bag = Tree();
		((ValuePropertyInt)bag.GetProperty("a")).Value = 42;
		((ValuePropertyDouble)bag.GetProperty("b")).Value = 7.5;
		((ValuePropertyBool)bag.GetProperty("c")).Value = true;
		string xml = bag.XMLValueTree;
		// Each bag becomes an element named by its ID and each value an attribute, with nested
		// bags as child elements.
		Assert.Equal("<root a=\"42\"><sub b=\"7.5\" c=\"True\" /></root>", xml);

		var copy = Tree();
		copy.XMLMerge(xml);
		Assert.True(copy.Equals(bag));
		// A malformed string throws XmlException from XMLMerge.
		Assert.Throws<System.Xml.XmlException>(() => copy.XMLMerge("<root a="));
		// A bag built without an ID is written under the element name NoName.
		Assert.StartsWith("<NoName", new ValuePropertyBag().XMLValueTree);
	}

	static ValuePropertyItemList List(params string[] items)
	{
		// The final true gives this list the recent-items block the next test checks.
		var l = new ValuePropertyItemList("l", "l", "", true, true, false, null, null, true);
		foreach (var i in items) l.AddItem(i);
		return l;
	}

	[Fact]
	public void ItemListKeepsTwoRecentItemsBeforeASeparator()
	{
		var l = List("A", "B", "C", "D");
		// ValueSelectedIndex counts in the shown list and SelectedItem in the full item list;
		// before any pick, the shown list has no recent block, so index 2 is C.
		l.ValueSelectedIndex = 2;
		Assert.Equal(2, l.SelectedItem);
		Assert.Equal(new[] { "C" }, l.Value.RecentItemList);
		Assert.Equal(new[] { "C", null, "A", "B", "C", "D" }, l.Value.ItemList);
		// The shown list is now C, separator, A, B, C, D, so index 5 is D, which goes in front of
		// C in the recent block.
		l.ValueSelectedIndex = 5;
		Assert.Equal(new[] { "D", "C" }, l.Value.RecentItemList);
		// D, C, -, A, B, C, D: picking B from the full list drops the oldest recent item.
		l.ValueSelectedIndex = 4;
		Assert.Equal(new[] { "B", "D" }, l.Value.RecentItemList);
		Assert.Equal(new[] { "B", "D", null, "A", "B", "C", "D" }, l.Value.ItemList);
		Assert.Equal(1, l.SelectedItem);
		// A recent entry maps back to its place in the full list and leaves the recent block.
		l.ValueSelectedIndex = 1;
		Assert.Equal(3, l.SelectedItem);
		Assert.Equal(new[] { "B", "D" }, l.Value.RecentItemList);

		l.DefaultItem = 2;
		// Item 2 is C; in the shown list B, D, separator, A, B, C, D it sits at index 5.
		l.ResetValueToDefault();
		Assert.Equal(2, l.SelectedItem);
		Assert.Equal(5, l.ValueSelectedIndex);
		Assert.True(l.IsDefault);

		// Clearing the selection, with recent items and before any.
		l.ValueSelectedIndex = -1;
		Assert.Equal(-1, l.SelectedItem);
		Assert.Equal(-1, l.ValueSelectedIndex);
		var fresh = List("A", "B");
		fresh.ValueSelectedIndex = -1;
		// Clearing the selection before any pick adds nothing to the recent block.
		Assert.Empty(fresh.Value.RecentItemList);
		// A cleared and refilled list has no recent block.
		l.Clear();
		l.AddItem("X");
		l.AddItem("Y");
		// After Clear and refill the shown and full indexes match, so SelectedItem 1 shows at
		// ValueSelectedIndex 1.
		l.SelectedItem = 1;
		Assert.Equal(1, l.ValueSelectedIndex);
	}

	[Fact]
	public void ItemListSelectionClampsAndConvertsText()
	{
		var l = List("A", "B", "C");
		// 9 lies beyond the last item, so the test expects it clamped to index 2.
		l.SelectedItem = 9;
		Assert.Equal(2, l.SelectedItem);
		Assert.Equal(2, l.ValueSelectedIndex);
		Assert.Equal("2", l.ValueToText());
		l.TextToValue("0");
		Assert.Equal(0, l.SelectedItem);
		// Text that is not a number leaves the selection at 0.
		l.TextToValue("x");
		Assert.Equal(0, l.SelectedItem);
	}

	[Fact]
	public void MappedItemListTranslatesBothWaysAndResetsToDefault()
	{
		var m = new ValuePropertyMappedItemList("m", "m", "", true, true, false, null, null);
		foreach (var i in new[] { "mono", "stereo", "5.1" }) m.AddItem(i);
		// Mapping holds one value per item, so mapped value 4 selects index 2 and reads back as 4.
		m.Mapping = new[] { 1, 2, 4 };
		m.MappedSelectedItem = 4;
		Assert.Equal(2, m.SelectedItem);
		Assert.Equal(4, m.MappedSelectedItem);
		m.ReplaceStereoValue = true;
		// With ReplaceStereoValue set, the test expects mapped value 15 to select index 1 and 13
		// to select index 2.
		m.MappedSelectedItem = 15;
		Assert.Equal(1, m.SelectedItem);
		m.MappedSelectedItem = 13;
		Assert.Equal(2, m.SelectedItem);

		// DefaultItem reads back as 2, yet the reset selects index 1, the item whose mapping is 2.
		m.DefaultItem = 2;
		Assert.Equal(2, m.DefaultItem);
		m.ResetValueToDefault();
		Assert.Equal(1, m.SelectedItem);
		Assert.True(m.IsDefault);
	}

	[Fact]
	public void PresetsAreAddedUntypedAndCustomOnesSortLast()
	{
		ICanAddPresets size = new ValuePropertySize("s", "", true, true, false, null, null);
		size.AddPreset("HD", (object)new Size(1280, 720), false);
		size.AddPreset("FHD", "1920,1080", false);
		// The text "x" cannot become a size, so this preset is not added; HD, FHD and Custom make
		// the count of 3.
		size.AddPreset("bad", "x", false);
		size.AddPreset("Custom", true);
		var s = (ValuePropertySize)size;
		Assert.Equal(3, s.Presets.Count);
		Assert.True(s.IsPresetExist(new Size(1920, 1080)));
		Assert.False(s.IsPresetExist(new Size(1, 1)));

		ICanAddPresets rate = new ValuePropertyFramerate("f", "", true, true, false, null, null);
		rate.AddPreset("PAL", (object)25.0, false);
		rate.AddPreset("NTSC", "29.97", false);
		// A boxed int is not taken as a double frame rate and throws InvalidCastException.
		Assert.Throws<InvalidCastException>(() => rate.AddPreset("int", (object)30, false));
		Assert.True(((ValuePropertyFramerate)rate).IsPresetExist(29.97));

		var list = new ArrayList
		{
			new ValuePropertyPreset<double>("A", true),
			new ValuePropertyPreset<double>("C", 1, false),
			new ValuePropertyPreset<double>("0", true),
			new ValuePropertyPreset<double>("B", 2, false),
		};
		// The test expects the presets built with only a name and true after the others, each
		// group in name order: B and C before 0 and A.
		list.Sort(new PresetsComparer<double>());
		var names = new List<string>();
		foreach (ValuePropertyPreset<double> p in list) names.Add(p.Name);
		Assert.Equal(new[] { "B", "C", "0", "A" }, names);
	}

	static ValuePropertyBag LockedBag(out ValuePropertyInt w, out ValuePropertyInt h, bool locked)
	{
		var bag = new ValuePropertyBag("bag");
		w = Int("w", 1, 10000, 3);
		h = Int("h", 1, 10000, 2);
		// w and h share lock ID 1, so CreateLocks joins them in one lock; free has no lock ID and
		// gets none.
		w.LockID = h.LockID = 1;
		// The initial lock state comes from DefalutLock on h, the last member added with that ID.
		h.DefalutLock = locked;
		bag.Add(w);
		bag.Add(h);
		bag.Add(Int("free", 0, 100, 5));
		bag.CreateLocks();
		return bag;
	}

	[Fact]
	public void LockKeepsRatiosWhileLocked()
	{
		ValuePropertyInt w, h;
		var bag = LockedBag(out w, out h, true);
		Assert.NotNull(w.PropertyLocking);
		Assert.Same(w.PropertyLocking, h.PropertyLocking);
		Assert.Null(bag.GetProperty("free").PropertyLocking);
		Assert.True(w.PropertyLocking.IsLocked);

		// The ratio is the starting 3:2, so w 30 gives h 20 and h 4 gives w 6.
		w.Value = 30;
		Assert.Equal(20, h.Value);
		h.Value = 4;
		Assert.Equal(6, w.Value);

		w.PropertyLocking.IsLocked = false;
		// While unlocked, h keeps 4 when w changes.
		w.Value = 100;
		Assert.Equal(4, h.Value);
		// Locking again takes the current values as the ratio.
		h.PropertyLocking.IsLocked = true;
		h.Value = 8;
		Assert.Equal(200, w.Value);
	}

	[Fact]
	public void LockRatiosStayUntilTheBagUpdatesThem()
	{
		ValuePropertyInt w, h;
		var bag = LockedBag(out w, out h, true);
		// 3:2 scaled to 4 gives a rounded 3, which does not become the new ratio...
		w.Value = 4;
		Assert.Equal(3, h.Value);
		w.Value = 9;
		Assert.Equal(6, h.Value);
		// ...until the bag re-reads the ratios (9:6 is still 3:2, so take 4:3).
		w.Value = 4;
		// UpdateRatios takes the current 4:3 as the ratio, so w 8 then gives h 6.
		bag.UpdateRatios();
		w.Value = 8;
		Assert.Equal(6, h.Value);

		// A ratio from zero cannot be scaled: the new values become the ratio.
		var d = new ValuePropertyBag("d");
		var a = Dbl("a", 0, 100, 0, 0.5);
		var b = Dbl("b", 0, 100, 10, 0.5);
		a.LockID = b.LockID = 7;
		a.DefalutLock = true;
		d.Add(a);
		d.Add(b);
		d.CreateLocks();
		// With a at 0, a 0:10 ratio cannot be scaled, so b stays 10 and 5:10 becomes the ratio; a
		// 10 then gives b 20.
		a.Value = 5;
		Assert.Equal(10, b.Value);
		a.Value = 10;
		Assert.Equal(20, b.Value);
	}

	[Fact]
	public void LockIsNotCreatedForASingleMemberAndStartsFromDefalutLock()
	{
		var bag = new ValuePropertyBag("bag");
		var w = Int("w", 0, 100, 10);
		w.LockID = 3;
		bag.Add(w);
		// A lock ID with one member creates no lock; adding h and calling CreateLocks again does.
		bag.CreateLocks();
		Assert.Null(w.PropertyLocking);
		var h = Int("h", 0, 100, 20);
		h.LockID = 3;
		bag.Add(h);
		bag.CreateLocks();
		// Neither w nor h sets DefalutLock, so the lock starts open and h keeps 20 when w changes.
		Assert.False(w.PropertyLocking.IsLocked);
		w.Value = 20;
		Assert.Equal(20, h.Value);
	}

	[Fact]
	public void DeserializedLockFollowsAgainAfterUpdateLocks()
	{
		ValuePropertyInt w, h;
		var bag = LockedBag(out w, out h, true);
		// A listener such as a bound view is left out; presets and mapped lists go along.
		var seen = new List<string>();
		w.PropertyChanged += (s, e) => seen.Add(e.PropertyName);
		var size = new ValuePropertySize("s", "", true, true, false, null, null);
		size.AddPreset("HD", new Size(1280, 720), false);
		bag.Add(size);
		bag.Add(new ValuePropertyMappedItemList("m", "m", "", true, true, false, null, null));
		var ms = new MemoryStream();
		// The bag is sent through BinaryFormatter, and the copy is checked for its lock state and
		// NameVisible.
		new BinaryFormatter().Serialize(ms, bag);
		ms.Position = 0;
		var copy = (ValuePropertyBag)new BinaryFormatter().Deserialize(ms);
		var w2 = (ValuePropertyInt)copy.GetProperty("w");
		var h2 = (ValuePropertyInt)copy.GetProperty("h");
		Assert.True(w2.PropertyLocking.IsLocked);
		Assert.True(w2.NameVisible);
		// UpdateLocks is run on the copy before w2 changes, so h2 again follows the 3:2 ratio.
		copy.UpdateLocks();
		w2.Value = 30;
		Assert.Equal(20, h2.Value);
	}

	[Fact]
	public void TextConversionOfEachKind()
	{
		var i = Int("i", 0, 100, 1);
		// Parsed text is clamped like any value, so 150 reads back as 100, and text that does not
		// parse leaves the value unchanged.
		i.TextToValue("150");
		Assert.Equal("100", i.ValueToText());
		i.TextToValue("abc");
		Assert.Equal(100, i.Value);

		var d = Dbl("d", 0, 10, 1, 0.25);
		d.TextToValue("2.75");
		Assert.Equal("2.75", d.ValueToText());
		// 2.5.1 does not parse, so 2.75 stays.
		d.TextToValue("2.5.1");
		Assert.Equal(2.75, d.Value);

		var s = new ValuePropertySize("s", "", true, true, false, null, null);
		s.MaxRange = new Size(5000, 5000);
		s.TextToValue("1920,1080");
		Assert.Equal("1920,1080", s.ValueToText());
		// The test expects -1,5 to be refused, so the size stays 1920,1080.
		s.TextToValue("-1,5");
		Assert.Equal(new Size(1920, 1080), s.Value);

		var f = new ValuePropertyFramerate("f", "", true, true, false, null, null);
		f.MaxRange = 120;
		// Exponent notation is accepted: 1e1 is read as 10.
		f.TextToValue("1e1");
		Assert.Equal("10", f.ValueToText());
		f.TextToValue("fast");
		Assert.Equal(10, f.Value);

		var fi = new FileInfo(Path.Combine(Path.GetTempPath(), "a.txt"));
		var file = new ValuePropertyFile("file", "", fi, true, true, false, null);
		// The text of a file property parses back to the same full path.
		file.TextToValue(file.ValueToText());
		Assert.Equal(fi.FullName, file.Value.FullName);
	}
}
