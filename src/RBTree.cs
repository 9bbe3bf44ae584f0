/*
 * Implements IDictionary as a red-black tree of RBNode objects, with one static LeafNode sentinel
 * standing in for every empty child. Add and the indexer setter insert through treeAdd: a plain
 * binary-search insert followed by treeInsertFix recolouring and rotating. Remove goes through
 * treeDelete and deleteFix, and lookups walk down from Root via treeGetNode using m_Comparer. The
 * tree tracks its count and the largest key added since the last Clear, which ContainsKey uses to
 * reject larger keys without a search. RBTreeEnumerator walks the nodes breadth-first, so
 * enumeration, Keys, Values and CopyTo follow level order, not key order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Tree node whose empty children point at the tree type's LeafNode; the root's Parent is null.
    /// </summary>
    public class RBNode<TKey, TValue>
    {
        public RBNode<TKey, TValue> Parent;
        public RBNode<TKey, TValue> LeftChild;
        public RBNode<TKey, TValue> RightChild;
        public TKey Key;
        public RBColor Color;
        public TValue Data;
    }

    public class RBTree<TKey, TValue> : IDictionary<TKey, TValue> where TKey : IComparable<TKey>
    {
        private int m_Count;
        /// <summary>
        /// Largest key added since construction or Clear, starting at default(TKey). Remove never
        /// lowers it, so it is an upper bound and not the exact maximum.
        /// </summary>
        private TKey m_MaxKey = default(TKey);
        private IComparer<TKey> m_Comparer;

        /// <summary>
        /// Sentinel held in a static field, so one node serves every tree with the same TKey and
        /// TValue. It is black and linked to itself; treeDelete also writes its Parent so that
        /// deleteFix can climb from it.
        /// </summary>
        public static RBNode<TKey, TValue> LeafNode;

        /// <summary>
        /// The tree is empty when this equals LeafNode; a null Parent marks the root for the
        /// rotations and treeDelete.
        /// </summary>
        public RBNode<TKey, TValue> Root;

        static RBTree()
        {
            LeafNode = new RBNode<TKey, TValue>();
        }

        public RBTree()
        {
            InitLeafNode();
            Root = LeafNode;
            m_MaxKey = default(TKey);
            m_Comparer = Comparer<TKey>.Default;
        }

        public RBTree(IComparer<TKey> comparer)
            : this()
        {
            m_Comparer = comparer;
        }

        private void InitLeafNode()
        {
            LeafNode.Color = RBColor.Black;
            LeafNode.LeftChild = LeafNode;
            LeafNode.RightChild = LeafNode;
        }

        private RBNode<TKey, TValue> treeMinimum(RBNode<TKey, TValue> rootNode)
        {
            while (rootNode.LeftChild != LeafNode && rootNode.LeftChild != null)
            {
                rootNode = rootNode.LeftChild;
            }
            return rootNode;
        }

        private RBNode<TKey, TValue> treeMaximum(RBNode<TKey, TValue> rootNode)
        {
            while (rootNode.RightChild != LeafNode && rootNode.RightChild != null)
            {
                rootNode = rootNode.RightChild;
            }
            return rootNode;
        }

        /// <summary>
        /// treeDelete calls this only for a node with two real children, and a real node's
        /// RightChild is never null, so the first branch returns the leftmost node of the right
        /// subtree.
        /// </summary>
        private RBNode<TKey, TValue> treeSuccessor(RBNode<TKey, TValue> node)
        {
            if (node.RightChild != null) return treeMinimum(node.RightChild);
            RBNode<TKey, TValue> parent = node.Parent;
            while (parent != null && node == parent.RightChild)
            {
                node = parent;
                parent = parent.Parent;
            }
            return parent;
        }

        private RBNode<TKey, TValue> treePredecessor(RBNode<TKey, TValue> node)
        {
            if (node.LeftChild != null) return treeMaximum(node.LeftChild);
            RBNode<TKey, TValue> parent = node.Parent;
            while (parent != null && node == parent.LeftChild)
            {
                node = parent;
                parent = parent.Parent;
            }
            return parent;
        }

        /// <summary>
        /// Returns null, not LeafNode, when the key is absent, and every caller tests for null. A
        /// negative Compare(node.Key, key) means the node's key is smaller, so the search goes
        /// right.
        /// </summary>
        private RBNode<TKey, TValue> treeGetNode(TKey key)
        {
            RBNode<TKey, TValue> node = Root;
            while (node != LeafNode)
            {
                int cmpRes = m_Comparer.Compare(node.Key, key);
                if (cmpRes == 0) return node;
                else if (cmpRes < 0) node = node.RightChild;
                else node = node.LeftChild;
            }
            return null;
        }

        /// <summary>
        /// Lifts the right child into inputNode's place and makes inputNode its left child. The
        /// lifted node's old left subtree becomes inputNode's right subtree, which keeps the key
        /// order. Does nothing when there is no real right child.
        /// </summary>
        private void treeLeftRotate(RBNode<TKey, TValue> inputNode)
        {
            RBNode<TKey, TValue> tempNode = inputNode.RightChild;
            if (tempNode == LeafNode) return;
            inputNode.RightChild = tempNode.LeftChild;
            if (tempNode.LeftChild != LeafNode)
            {
                tempNode.LeftChild.Parent = inputNode;
            }
            tempNode.Parent = inputNode.Parent;
            if (inputNode.Parent == null)
                Root = tempNode;
            else if (inputNode == inputNode.Parent.LeftChild)
                inputNode.Parent.LeftChild = tempNode;
            else
                inputNode.Parent.RightChild = tempNode;
            tempNode.LeftChild = inputNode;
            inputNode.Parent = tempNode;
        }

        /// <summary>
        /// Mirror of treeLeftRotate: the left child is lifted and its right subtree moves under
        /// inputNode.
        /// </summary>
        private void treeRightRotate(RBNode<TKey, TValue> inputNode)
        {
            RBNode<TKey, TValue> tempNode = inputNode.LeftChild;
            if (tempNode == LeafNode) return;
            inputNode.LeftChild = tempNode.RightChild;
            if (tempNode.RightChild != LeafNode)
            {
                tempNode.RightChild.Parent = inputNode;
            }
            tempNode.Parent = inputNode.Parent;
            if (inputNode.Parent == null)
                Root = tempNode;
            else if (inputNode == inputNode.Parent.LeftChild)
                inputNode.Parent.LeftChild = tempNode;
            else
                inputNode.Parent.RightChild = tempNode;
            tempNode.RightChild = inputNode;
            inputNode.Parent = tempNode;
        }

        /// <summary>
        /// New nodes start red with sentinel children, so placing one never changes black heights;
        /// treeInsert sets Parent.
        /// </summary>
        private RBNode<TKey, TValue> CreateNewNode(TKey key, TValue data)
        {
            RBNode<TKey, TValue> newNode = new RBNode<TKey, TValue>
            {
                Key = key,
                Data = data,
                Color = RBColor.Red,
                LeftChild = LeafNode,
                RightChild = LeafNode
            };
            return newNode;
        }

        /// <summary>
        /// Plain binary-search placement with no balancing. prevNode ends as the last real node
        /// passed, or null for an empty tree, in which case the node becomes Root.
        /// </summary>
        private void treeInsert(RBNode<TKey, TValue> node)
        {
            RBNode<TKey, TValue> prevNode = null;
            RBNode<TKey, TValue> currNode = Root;
            // Find place for new node
            while (currNode != LeafNode)
            {
                prevNode = currNode;
                int cmpRes = m_Comparer.Compare(node.Key, currNode.Key);
                // Equal keys go left, so the tree itself accepts duplicates; both Adds reject them
                // first.
                if (cmpRes > 0) currNode = currNode.RightChild;
                else currNode = currNode.LeftChild;
            }
            // Set new node to proper place
            node.Parent = prevNode;
            if (prevNode == null || prevNode == LeafNode) Root = node;
            else
            {
                // Compares again to pick the side, using the same rule as the descent, so the node
                // lands where the search stopped.
                int cmpRes = m_Comparer.Compare(node.Key, prevNode.Key);
                if (cmpRes > 0) prevNode.RightChild = node;
                else prevNode.LeftChild = node;
            }
        }

        /// <summary>
        /// Restores the red-black rules after an insert by climbing while a node and its parent are
        /// both red. A red parent is never the root, so a grandparent always exists.
        /// </summary>
        private RBNode<TKey, TValue> treeInsertFix(RBNode<TKey, TValue> insertNode)
        {
            RBNode<TKey, TValue> uncle;
            while (insertNode != Root && insertNode.Parent.Color == RBColor.Red)
            {
                // parent is left child
                if (insertNode.Parent == insertNode.Parent.Parent.LeftChild)
                {
                    uncle = insertNode.Parent.Parent.RightChild;
                    // if the uncle is red
                    if (uncle != LeafNode && uncle.Color == RBColor.Red)
                    {
                        // Red uncle: the grandparent's black moves down to the parent and the
                        // uncle, and the check repeats from the grandparent, which may now clash
                        // with its own parent.
                        insertNode.Parent.Color = RBColor.Black;
                        uncle.Color = RBColor.Black;
                        // change grandparent to Red
                        insertNode.Parent.Parent.Color = RBColor.Red;
                        insertNode = insertNode.Parent.Parent;

                    }
                    else
                    {
                        // if the node is right child
                        if(insertNode == insertNode.Parent.RightChild)
                        {
                            // Inner child: rotating at the parent puts the red pair on the
                            // outside, which the outer case then handles.
                            insertNode = insertNode.Parent;
                            treeLeftRotate(insertNode);
                        }
                        // Outer case: recolour and rotate at the grandparent; the new top of the
                        // subtree is black, so the loop ends.
                        insertNode.Parent.Color = RBColor.Black;
                        insertNode.Parent.Parent.Color = RBColor.Red;
                        treeRightRotate(insertNode.Parent.Parent);
                    }
                }
                else
                {
                    uncle = insertNode.Parent.Parent.LeftChild;
                    if (uncle != LeafNode && uncle.Color == RBColor.Red)
                    {
                        insertNode.Parent.Color = RBColor.Black;
                        uncle.Color = RBColor.Black;
                        insertNode.Parent.Parent.Color = RBColor.Red;
                        insertNode = insertNode.Parent.Parent;
                    }
                    else
                    {
                        if (insertNode == insertNode.Parent.LeftChild)
                        {
                            insertNode = insertNode.Parent;
                            treeRightRotate(insertNode);
                        }
                        insertNode.Parent.Color = RBColor.Black;
                        insertNode.Parent.Parent.Color = RBColor.Red;
                        treeLeftRotate(insertNode.Parent.Parent);
                    }
                }
            }
            // The uncle case may have turned the root red; making it black adds one to every
            // path's black height equally.
            Root.Color = RBColor.Black;
            return insertNode;
        }

        /// <summary>
        /// Does not check for duplicates: Add rejects them via ContainsKey and the indexer setter
        /// via treeGetNode. Example: adding keys 5 and then 3 leaves m_MaxKey at 5.
        /// </summary>
        private void treeAdd(TKey key, TValue data)
        {
            RBNode<TKey, TValue> node = CreateNewNode(key, data);
            treeInsert(node);
            node = treeInsertFix(node);
            m_Count++;
            if (m_Comparer.Compare(key, m_MaxKey) > 0)
                m_MaxKey = key;
        }

        /// <summary>
        /// Repairs a missing black on paths through node after a black node was removed; node may
        /// be the sentinel, reached through the Parent that treeDelete set. Each pass either moves
        /// the deficit up one level or fixes it with rotations, then sets node to Root to stop.
        /// </summary>
        private void deleteFix(RBNode<TKey, TValue> node)
        {
            RBNode<TKey, TValue> brother;
            while (node != null && node != Root && node.Color == RBColor.Black)
            {
                if (node == node.Parent.LeftChild)
                {
                    brother = node.Parent.RightChild;
                    // Red brother: rotating it above the parent makes the new brother black,
                    // reducing to the cases below.
                    if (brother.Color == RBColor.Red)
                    {
                        brother.Color = RBColor.Black;
                        node.Parent.Color = RBColor.Red;
                        treeLeftRotate(node.Parent);
                        brother = node.Parent.RightChild;
                    }
                    // Both nephews black: painting the brother red balances the two sides and
                    // carries the deficit up to the parent.
                    if (brother.LeftChild.Color == RBColor.Black && brother.RightChild.Color == RBColor.Black)
                    {
                        brother.Color = RBColor.Red;
                        node = node.Parent;
                    }
                    else
                    {
                        // Near nephew red and far nephew black: rotating at the brother makes the
                        // far nephew red.
                        if (brother.RightChild.Color == RBColor.Black)
                        {
                            brother.LeftChild.Color = RBColor.Black;
                            brother.Color = RBColor.Red;
                            treeRightRotate(brother);
                            brother = node.Parent.RightChild;
                        }
                        // Final case: the brother takes the parent's colour, the parent and the
                        // far nephew turn black, and the rotation at the parent supplies the
                        // missing black.
                        brother.Color = node.Parent.Color;
                        node.Parent.Color = RBColor.Black;
                        brother.RightChild.Color = RBColor.Black;
                        treeLeftRotate(node.Parent);
                        node = Root;
                    }
                }
                else
                {
                    brother = node.Parent.LeftChild;
                    if (brother.Color == RBColor.Red)
                    {
                        brother.Color = RBColor.Black;
                        node.Parent.Color = RBColor.Red;
                        treeRightRotate(node.Parent);
                        brother = node.Parent.LeftChild;
                    }
                    if (brother.LeftChild.Color == RBColor.Black && brother.RightChild.Color == RBColor.Black)
                    {
                        brother.Color = RBColor.Red;
                        node = node.Parent;
                    }
                    else
                    {
                        if (brother.LeftChild.Color == RBColor.Black)
                        {
                            brother.RightChild.Color = RBColor.Black;
                            brother.Color = RBColor.Red;
                            treeLeftRotate(brother);
                            brother = node.Parent.LeftChild;
                        }
                        brother.Color = node.Parent.Color;
                        node.Parent.Color = RBColor.Black;
                        brother.LeftChild.Color = RBColor.Black;
                        treeRightRotate(node.Parent);
                        node = Root;
                    }
                }
            }
            // A red node reached here absorbs the deficit by turning black, and the root is forced
            // black.
            if (node != null) node.Color = RBColor.Black;
        }

        /// <summary>
        /// Unlinks node itself if it has at most one real child; otherwise it unlinks node's
        /// in-order successor, which has no left child. Either way, the spliced-out node has at
        /// most one real child.
        /// </summary>
        private void treeDelete(RBNode<TKey, TValue> node)
        {
            if (node == null || node == LeafNode) return;
            RBNode<TKey, TValue> child;
            RBNode<TKey, TValue> deleteNode;
            if (node.LeftChild == LeafNode || node.RightChild == LeafNode)
                deleteNode = node;
            else
                deleteNode = treeSuccessor(node);

            if (deleteNode.LeftChild != LeafNode)
                child = deleteNode.LeftChild;
            else
                child = deleteNode.RightChild;

            // child may be LeafNode; its Parent is still set so that deleteFix can climb from it.
            child.Parent = deleteNode.Parent;

            if (deleteNode.Parent == null)
                Root = child;
            else if (deleteNode == deleteNode.Parent.LeftChild)
                deleteNode.Parent.LeftChild = child;
            else
                deleteNode.Parent.RightChild = child;

            // When the successor was unlinked, its key and data move into node, so node's object
            // survives holding a different entry.
            if (deleteNode != node)
            {
                node.Key = deleteNode.Key;
                node.Data = deleteNode.Data;
            }

            // Removing a red node leaves every black height unchanged, so only a black one needs
            // the fix.
            if (deleteNode.Color == RBColor.Black)
                deleteFix(child);
            m_Count--;
        }

        #region IDictionary implemetation
        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
                throw new ArgumentException(string.Format("Key {0} is already exists in dictionary", key.ToString()));
            else
                treeAdd(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            // Keys above the largest ever added cannot be present. Example with ulong keys 0 to 2:
            // ContainsKey(7) returns false without a search.
            if (m_Comparer.Compare(key, m_MaxKey) > 0)
                return false;
            if (treeGetNode(key) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Snapshot array of m_Count keys in the enumerator's breadth-first order; later changes to
        /// the tree do not affect it.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                UInt64 count = 0;
                TKey[] keys = new TKey[m_Count];
                foreach (KeyValuePair<TKey, TValue> v in this)
                {
                    keys[count] = v.Key;
                    count++;
                }
                return keys;
            }
        }

        public bool Remove(TKey key)
        {
            RBNode<TKey, TValue> keyNode = treeGetNode(key);
            if (keyNode != null)
            {
                treeDelete(keyNode);
                return true;
            }
            else return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            RBNode<TKey, TValue> keyNode = treeGetNode(key);
            if (keyNode != null)
            {
                value = keyNode.Data;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public ICollection<TValue> Values
        {
            get
            {
                UInt64 count = 0;
                TValue[] values = new TValue[m_Count];
                foreach (KeyValuePair<TKey, TValue> v in this)
                {
                    values[count] = v.Value;
                    count++;
                }
                return values;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                // An absent key yields a null node: the getter throws KeyNotFoundException and the
                // setter adds the key.
                RBNode<TKey, TValue> keyNode = treeGetNode(key);
                if (keyNode == null)
                    throw new KeyNotFoundException(string.Format("Key {0} is not in dictionary", key.ToString()));
                return keyNode.Data;
            }
            // An absent key is inserted through treeAdd; an existing key keeps its node, and only
            // Data changes.
            set
            {
                RBNode<TKey, TValue> keyNode = treeGetNode(key);
                if (keyNode == null)
                    treeAdd(key, value);
                else
                    keyNode.Data = value;
            }

        }
        #endregion

        #region ICollection implementation
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Drops the whole tree by resetting Root, and resets the sentinel and m_MaxKey so that
        /// later ContainsKey checks start fresh.
        /// </summary>
        public void Clear()
        {
            InitLeafNode();
            Root = LeafNode;
            m_Count = 0;
            m_MaxKey = default(TKey);
        }

        public int Count
        {
            get
            {
                return m_Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        /// <summary>
        /// Writes Count pairs from arrayIndex onward in enumeration order. There is no size check,
        /// so a short array fails on the write that passes its end.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> v in this)
            {
                array[arrayIndex] = v;
                arrayIndex++;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Only a pair whose key holds the same value is removed.
            if (!Contains(item)) return false;
            return Remove(item.Key);
        }
        #endregion

        #region IEnumerable implementation
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return new RBTreeEnumerator<TKey, TValue>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new RBTreeEnumerator<TKey, TValue>(this);
        }
        #endregion
    }

    /// <summary>
    /// Breadth-first walk: MoveNext dequeues a node, queues its real left and right children, and
    /// makes the dequeued node Current. Example: a root of 5 with children 3 and 8 yields 5, 3, 8.
    /// </summary>
    public class RBTreeEnumerator<TKey, TValue> : IEnumerator<KeyValuePair<TKey, TValue>> where TKey : IComparable<TKey>
    {
        private RBNode<TKey, TValue> m_Current;
        private RBTree<TKey, TValue> m_Tree;
        private RBNode<TKey, TValue> treeLeafNode { get { return RBTree<TKey, TValue>.LeafNode; } }
        private Queue<RBNode<TKey, TValue>> m_NodeQueue;

        public RBTreeEnumerator(RBTree<TKey, TValue> tree)
        {
            m_Tree = tree;
            Reset();
        }

        public KeyValuePair<TKey, TValue> Current
        {
            get
            {
                if (m_Current == null) return default(KeyValuePair<TKey, TValue>);
                return new KeyValuePair<TKey, TValue>(m_Current.Key, m_Current.Data);
            }
        }

        public void Dispose()
        {
            m_NodeQueue = null;
            m_Tree = null;
        }

        object IEnumerator.Current
        {
            get 
            {
                if (m_Current == null) return null;
                // The non-generic Current returns the same key-value pair, boxed.
                return Current;
            }
        }

        public bool MoveNext()
        {
            // An empty queue ends the walk. A dequeued sentinel means the tree was empty, because
            // only the root is queued without a sentinel check.
            if (m_NodeQueue.Count == 0) return false;
            RBNode<TKey, TValue> node = m_NodeQueue.Dequeue();
            if (node == treeLeafNode) return false;
            if (node.LeftChild != treeLeafNode)
                m_NodeQueue.Enqueue(node.LeftChild);
            if (node.RightChild != treeLeafNode)
                m_NodeQueue.Enqueue(node.RightChild);
            m_Current = node;
            return true;
        }

        /// <summary>
        /// Seeds the queue with Root and points Current at it, so Current already shows the root's
        /// pair before the first MoveNext. Nothing detects changes made to the tree while a walk
        /// runs.
        /// </summary>
        public void Reset()
        {
            m_NodeQueue = new Queue<RBNode<TKey, TValue>>();
            m_NodeQueue.Enqueue(m_Tree.Root);
            m_Current = m_Tree.Root;
        }
    }
}
