using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Braveren.AppFramework;
using Xunit;

public class CollectionsTests
{
	// Black height of the subtree; fails on a red node with a red child or unequal paths.
	static int BlackHeight(RBNode<int, string> n)
	{
		// The shared sentinel leaf counts as one black node, so an empty subtree has height 1.
		if (n == RBTree<int, string>.LeafNode) return 1;
		// A red node may not have a red child, and the sentinel is expected to read as Black here
		// too.
		if (n.Color == RBColor.Red)
		{
			Assert.Equal(RBColor.Black, n.LeftChild.Color);
			Assert.Equal(RBColor.Black, n.RightChild.Color);
		}
		// Parent links are checked only for real children, because the single static sentinel
		// cannot point back to every node.
		if (n.LeftChild != RBTree<int, string>.LeafNode) Assert.Same(n, n.LeftChild.Parent);
		if (n.RightChild != RBTree<int, string>.LeafNode) Assert.Same(n, n.RightChild.Parent);
		// Both sides must have equal black height. For example, a black node over two sentinels
		// gives 1 + 1 = 2, and a red node over two sentinels gives 1.
		int left = BlackHeight(n.LeftChild);
		Assert.Equal(left, BlackHeight(n.RightChild));
		return left + (n.Color == RBColor.Black ? 1 : 0);
	}

	[Fact]
	public void RBTreeStaysBalancedThroughInsertsAndRemoves()
	{
		var tree = new RBTree<int, string>();
		var rnd = new Random(7);
		// A seeded shuffle of 0..299 gives an insertion order that is unsorted but the same on
		// every run.
		var keys = Enumerable.Range(0, 300).OrderBy(k => rnd.Next()).ToList();
		foreach (int k in keys) tree.Add(k, "v" + k);
		Assert.Equal(RBColor.Black, tree.Root.Color);
		BlackHeight(tree.Root);
		// The first 150 shuffled keys are removed from all over the tree, so removing keys[0]
		// again must report false.
		foreach (int k in keys.Take(150)) Assert.True(tree.Remove(k));
		Assert.False(tree.Remove(keys[0]));
		BlackHeight(tree.Root);
		Assert.Equal(150, tree.Count);
		foreach (int k in keys.Take(150)) Assert.False(tree.ContainsKey(k));
		foreach (int k in keys.Skip(150))
		{
			string v;
			Assert.True(tree.TryGetValue(k, out v));
			Assert.Equal("v" + k, v);
		}
		// Both sides are sorted, so the check does not depend on the order in which Keys
		// enumerates.
		Assert.Equal(keys.Skip(150).OrderBy(k => k), tree.Keys.OrderBy(k => k));
		Assert.Equal(150, tree.Values.Count);
	}

	[Fact]
	public void RBTreeRejectsDuplicatesAndMissingKeys()
	{
		var tree = new RBTree<int, string>();
		tree.Add(5, "a");
		// Add refuses an existing key, while the indexer setter below replaces the value or
		// inserts a new key.
		Assert.Throws<ArgumentException>(() => tree.Add(5, "b"));
		tree[5] = "c";
		Assert.Equal("c", tree[5]);
		Assert.False(tree.ContainsKey(6));
		Assert.Throws<KeyNotFoundException>(() => tree[6]);
		tree[6] = "d";
		Assert.Equal("d", tree[6]);
		// Through the pair collection, Remove needs both key and value to match: (5,"e") is left
		// alone and (5,"c") is removed.
		ICollection<KeyValuePair<int, string>> pairs = tree;
		Assert.Throws<ArgumentException>(() => pairs.Add(new KeyValuePair<int, string>(5, "e")));
		Assert.Equal(2, tree.Count);
		Assert.False(pairs.Remove(new KeyValuePair<int, string>(5, "e")));
		Assert.True(pairs.Remove(new KeyValuePair<int, string>(5, "c")));
		Assert.Equal(new[] { 6 }, tree.Keys);
		// After Clear the tree must accept new keys again, negative ones included.
		tree.Clear();
		Assert.Empty(tree.Keys);
		Assert.Empty(tree);
		tree.Add(-3, "n");
		Assert.True(tree.ContainsKey(-3));
	}

	[Fact]
	public void IndexedInstanceTrackerHandsOutFreshIds()
	{
		var t = new IndexedInstanceTracker<string>();
		Assert.Equal(0UL, t.Add("a"));
		Assert.Equal(1UL, t.Add("b"));
		Assert.Equal(2UL, t.Add("c"));
		// The second Remove of id 1 finds nothing.
		Assert.True(t.Remove(1));
		Assert.False(t.Remove(1));
		// Freed ids are not reused before the counter wraps.
		Assert.Equal(3UL, t.Add("d"));
		Assert.Equal(new[] { "a", "c", "d" }, t.OrderBy(s => s));
		t.Clear();
		Assert.Empty(t);
		// Clear restarts the numbering at 0.
		Assert.Equal(0UL, t.Add("e"));
	}

	[Fact]
	public void ObservableDictionaryReportsEachChange()
	{
		var d = new ObservableDictionary<string, int>();
		var log = new List<string>();
		// Each event is logged as action, key, old>new. Absent values show as the int default 0,
		// and Reset carries no key, which gives the double space.
		d.DictionaryChanged += (s, e) => log.Add(e.Action + " " + e.Key + " " + e.OldValue + ">" + e.NewValue);
		d.Add("a", 1);
		d["b"] = 2;
		d["a"] = 3;
		Assert.True(d.Remove("b"));
		Assert.False(d.Remove("b"));
		d.Clear();
		Assert.Equal(new[] { "Add a 0>1", "Add b 0>2", "Replace a 1>3", "Remove b 2>0", "Reset  0>0" }, log);
		// Calls through the base type are not observed.
		((Dictionary<string, int>)d).Add("x", 1);
		Assert.Equal(5, log.Count);
	}

	[Fact]
	public void SerializableObservableCollectionRoundTripsInOrder()
	{
		var c = new SerializableObservableCollection<string> { "one", null, "three" };
		var ms = new MemoryStream();
		// The null element checks that nulls keep their place through serialization.
		new BinaryFormatter().Serialize(ms, c);
		ms.Position = 0;
		var copy = (SerializableObservableCollection<string>)new BinaryFormatter().Deserialize(ms);
		Assert.Equal(c, copy);
		int changes = 0;
		// The handler is attached to the copy after deserialization, and one Add must raise
		// exactly one event.
		copy.CollectionChanged += (s, e) => changes++;
		copy.Add("four");
		Assert.Equal(1, changes);
	}

	[Fact]
	public void TimeStringFormatterCarriesAndSigns()
	{
		// The S variants print seconds only, with a leading minus for negative input.
		Assert.Equal("-75.500", TimeStringFormatter.SecondsToTimeStringS(-75.5));
		// A carry into the next second neither clamps seconds nor wraps hours.
		Assert.Equal("60.000", TimeStringFormatter.SecondsToTimeStringS(59.99995));
		Assert.Equal("60.00", TimeStringFormatter.SecondsToTimeStringWithFramesS(59.99, 25));
		Assert.Equal("24:00:00.000", TimeStringFormatter.SecondsToTimeString(86399.99995));
		Assert.Equal("24:00:00.00", TimeStringFormatter.SecondsToTimeStringWithFrames(86399.99, 25));
		// 3661.25 s is 1 h + 1 min + 1.25 s.
		Assert.Equal("01:01:01.250", TimeStringFormatter.SecondsToTimeString(3661.25));
		Assert.Equal("01:00:00.000", TimeStringFormatter.SecondsToTimeString(3599.99995));
		// 0.98 s at 25 fps would be frame 24.5. The expected string carries it into a whole third
		// second and keeps the sign in front of the hours.
		Assert.Equal("-00:00:03.00", TimeStringFormatter.SecondsToTimeStringWithFrames(-2.98, 25));
		// At 29.97 fps, 0.5 s is about 14.985 frames, and the expected output is frame 15.
		Assert.Equal("00:00:01.15", TimeStringFormatter.SecondsToTimeStringWithFrames(1.5, 29.97));
		Assert.Equal("00:01:00.00", TimeStringFormatter.SecondsToTimeStringWithFrames(59.99, 25));
		Assert.Equal("03.00", TimeStringFormatter.SecondsToTimeStringWithFramesS(2.98, 25));
	}
}
