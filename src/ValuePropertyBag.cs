using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;


namespace Braveren.AppFramework
{
    /// <summary>
    /// A value of this class can have sub-values.
    /// </summary>
    [Serializable]
    public class ValuePropertyBag : ValueProperty<ValuePropertyBagValue>, IValuePropertyBag, IEnumerable
    {
        /// <summary>Constructor.</summary>
        public ValuePropertyBag( )
        {
            // Each bag owns its own value object, so the child list is never shared between two
            // bags created this way.
            Value = new ValuePropertyBagValue();
            // An empty name makes the XML export fall back to a placeholder element name, because
            // XML element names cannot be empty.
            Name = "";
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        public ValuePropertyBag( string name )
        {
            Value = new ValuePropertyBagValue();
            Name = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="margin"></param>
        public ValuePropertyBag( string name, string margin )
        {
            Value = new ValuePropertyBagValue();
            Name = name;
            Margin = margin;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="change"> Notification method is called to aware the value has been changed by user. </param>
        public ValuePropertyBag( ValuePropertyBase.ChangeEventHandler change )
        {
            Value = new ValuePropertyBagValue();
            Name = "";
            // The handler is attached after the value is assigned, so assigning the initial value
            // here does not reach it.
            ChangeEvent += change;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="change"> Notification method is called to aware the value has been changed by user. </param>
        public ValuePropertyBag(string name, ValuePropertyBase.ChangeEventHandler change )
        {
            Value = new ValuePropertyBagValue();
            Name = name;
            ChangeEvent += change;
        }

        /// <summary>
        /// This property is used to control whether the properties under this bag
        /// should update or not.  If the number changes, then the properties will
        /// all update themselves.  This should only be used to trigger updating of
        /// preview info and propagating the info across the rest of the app, for
        /// example.
        /// </summary>
        public int UpdateTrigger
        {
            get
            {
                return _updateTrigger;
            }
            set
            {
                // Setting the same number again raises nothing; to force a refresh, callers must
                // change the number, for example by incrementing it.
                if ( _updateTrigger != value )
                {
                    _updateTrigger = value;
                    OnPropertyChanged( "UpdateTrigger" );
                }
            }
        }

        /// <summary>
        /// Store whether a bag is expanded or not expanded (collapsed).
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                if ( _isExpanded != value )
                {
                    // Expanding is always allowed, but collapsing is ignored while CanCollapse is
                    // false, and no notification is raised for the ignored request.
                    if ( value || _canCollapse )
                    {
                        _isExpanded = value;
                        OnPropertyChanged( "IsExpanded" );
                        // Margin depends on the expanded state and reads "0" while collapsed, so
                        // its bindings must be told to re-read it too.
                        OnPropertyChanged( "Margin" ); // force window update
                        // OnChange is raised as well as the binding notification, so change
                        // handlers learn about expand and collapse actions.
                        OnChange( "IsExpanded" );
                    }
                }
            }
        }

        /// <summary>
        /// used when restore user property bag table.
        /// </summary>
        public bool IsExpandedDefault
        {
            get
            {
                return _isExpandedDefault;
            }

            set
            {
                // Only stores the default; it does not change IsExpanded, and it raises no
                // notification.
                if ( _isExpandedDefault != value )
                {
                    _isExpandedDefault = value;
                }
            }
        }

        /// <summary>
        /// Get the left margin of this bag title.
        /// </summary>
        public override string Margin
        {
            get
            {
                // A collapsed bag always reports a margin of "0" whatever was stored; the stored
                // margin comes back when the bag expands again.
                if ( _isExpanded == false )
                {
                    return "0";
                }
                else
                {
                    return _margin;
                }
            }

            set
            {
                // The stored margin can change while the bag is collapsed; the notification is
                // still raised even though the getter keeps returning "0".
                if ( _margin != value )
                {
                    _margin = value;
                    OnPropertyChanged( "Margin" );
                }
            }
        }

        /// <summary>
        /// Shape's type is name.
        /// </summary>
        public bool IsShapeDynamicName
        {
            get
            {
                return _isShapeDynamicName;
            }
            set
            {
                if ( _isShapeDynamicName != value )
                {
                    _isShapeDynamicName = value;
                }
            }
        }

        public void UpdateBagName( string name )
        {
            // Name is assigned and then notified explicitly, so bindings refresh even when the
            // Name setter alone would raise no notification.
            Name = name;
            OnPropertyChanged( "Name" );
        }

        /// <summary>
        /// if I can be collapse, this store it.
        /// </summary>
        public bool CanCollapse
        {
            get
            {
                return _canCollapse;
            }
            set
            {
                if ( _canCollapse != value )
                {
                    _canCollapse = value;
                    OnPropertyChanged( "CanCollapse" );
                }
            }
        }


        #region IMPLEMENT INTERFACE IEnumerable

        /// <summary>
        /// Because of this class implements the interface IEnumerable.
        /// </summary>
        /// <returns>the enumerator</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates the direct children only; nested bags are yielded as single items and are
            // not flattened.
            return ValuePropertyList.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Store the selected sub property's index. 
        /// Since the SelectIndex property exist.
        /// </summary>
        public int SubPropSelectIndex
        {
            get
            {
                return _subPropSelectIndex;
            }

            set
            {
                if ( _subPropSelectIndex != value )
                {
                    _subPropSelectIndex = value;
                    // Raised through NotifyChanged rather than OnPropertyChanged, so any extra
                    // handling NotifyChanged performs also applies here.
                    NotifyChanged("SubPropSelectIndex");
                }
            }
        }

        /// <summary>
        /// In order to store the template sources.
        /// </summary>
        public string CustomizedSubPropItemTemplate 
        {
            get
            {
                return _customizedSubPropItemTemplate;
            }
            set
            {
                if ( _customizedSubPropItemTemplate != value )
                {
                    _customizedSubPropItemTemplate = value;
                    NotifyChanged("CustomizedSubPropItemTemplate");
                }
            }
        }

        /// <summary>
        /// Control and property dispatcher.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            set
            {
                // The dispatcher is not serialized, so a deserialized bag runs its list changes
                // inline until this is set again.
                _dispatcher = value;
            }

            get
            {
                return _dispatcher;
            }
        }

        /// <summary>
        /// Control's dispatcher.
        /// </summary>
        [NonSerialized]
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// The list stores all properties.
        /// </summary>
        public ObservableCollection<ValuePropertyBase> ValuePropertyList
        {
            // Exposes the live collection owned by Value, so edits made through it skip the Parent
            // and dispatcher handling that AddProperty applies.
            get { return Value.ValuePropertyList; }
        }

        public ValuePropertyBag Bag
        {
            // Returns the bag itself, so bindings can reach this object through a "Bag" path.
            get { return this; }
        }

        /// <summary>
        /// Check the value is valid.
        /// </summary>
        /// <param name="value">value to be checked</param>
        /// <returns>value after check</returns>
        protected override ValuePropertyBagValue GetRangedValue(ValuePropertyBagValue value)
        {
            // A bag has no range to enforce; any value passes through unchanged.
            return value;
        }

        protected override bool Equal(ValuePropertyBagValue value1, ValuePropertyBagValue value2)
        {
            // Compares references, not contents; for comparing the children use Equals.
            return ( value1 == value2 );
        }

        /// <summary>
        /// Get the property by ID
        /// </summary>
        /// <param name="fromID">the ID of the see get property</param>
        /// <returns>the see get property</returns>
        public ValuePropertyBase GetProperty(string fromID)
        {
            return GetProperty<ValuePropertyBase>(fromID);
        }

        /// <summary>
        /// Get the property by ID and see whether the property's type is in range of generic type
        /// </summary>
        /// <typeparam name="fromType"></typeparam>
        /// <param name="fromID">the ID of the see get property</param>
        /// <returns>the see get property</returns>
        public ValuePropertyBase GetProperty<fromType>(string fromID)
        {
            return GetProperty(fromID, typeof(fromType));
        }

        /// <summary>
        /// Get the property by ID and see whether the property's type is in range of generic type
        /// </summary>
        /// <param name="fromID">the ID of the see get property</param>
        /// <param name="fromType"></param>
        /// <returns>the see get property</returns>
        public ValuePropertyBase GetProperty(string fromID, Type fromType)
        {
            // Depth-first search in list order: each child is tested itself and then searched
            // into, before its later siblings are checked. The first match wins, so a duplicate ID
            // deeper in an earlier bag hides the same ID in a later sibling.
            foreach (ValuePropertyBase tempvp in Value.ValuePropertyList)
            {
                // Both the ID and the type must match; a child with the right ID but an unrelated
                // type is skipped and the search goes on.
                if (tempvp.ID == fromID
                    && fromType.IsAssignableFrom(tempvp.GetType()) == true)
                {
                    return tempvp;
                }

                // recurvive
                if (tempvp is ValuePropertyBag)
                {
                    // A nested bag can itself match the ID and type, and then the bag is returned
                    // without searching inside it.
                    ValuePropertyBase tempRet = (tempvp as ValuePropertyBag).GetProperty(fromID, fromType);
                    
                    if (tempRet != null)
                    {
                        return tempRet;
                    }
                }
            }

            // Returns null when nothing matches, including when the list is empty.
            return null;
        }

        /// <summary>
        /// item access
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>the property</returns>
        public ValuePropertyBase this[int index]
        {
            get
            {
                return Value.ValuePropertyList[index];
            }
        }

        /// <summary>
        /// to see how many sub properties.
        /// </summary>
        public int Count
        {
            get
            {
                return Value.ValuePropertyList.Count;
            }
        }

        private delegate void BagChangeEventHandler( );

        /// <summary>
        /// Execute the specified method in correct dispatcher.
        /// </summary>
        /// <param name="method">the method needed to execute</param>
        private void BagAction(BagChangeEventHandler method)
        {
            // With a dispatcher, the action is queued with BeginInvoke and returns before the list
            // has changed, so code right after the call may still see the old contents. Without
            // one, it runs at once on the calling thread.
            if ( _dispatcher != null )
            {
                _dispatcher.BeginInvoke( DispatcherPriority.Send, method ); 
            }
            else
            {
                method();
            }
        }

        /// <summary>
        /// to check whether there are any sub properies.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Value.ValuePropertyList.Count == 0;
            }
        }

        /// <summary>
        /// Add a property to this bag.
        /// </summary>
        /// <param name="addObject"> The property to add. </param>
        public void Add( object addObject )
        {
            // Anything that is not a ValuePropertyBase turns into null here, and AddProperty then
            // fails when it sets Parent.
            AddProperty( addObject as ValuePropertyBase );
        }

        /// <summary>
        /// Add a property to this bag.
        /// </summary>
        /// <param name="addObject"> The property to add. </param>
        public void AddProperty( ValuePropertyBase addObject )
        {
            // A nested bag inherits this bag's dispatcher, so its own list changes are queued on
            // the same thread.
            if ( addObject is ValuePropertyBag )
            {
                (addObject as ValuePropertyBag).UIDispatcher = UIDispatcher;
            }

            // Parent is set at once, before a queued insertion may have run, so for a short time
            // the child names this bag as parent without being in the list yet.
            addObject.Parent = this;

            BagAction( () =>
            {
                Value.ValuePropertyList.Add( addObject );
            } );
        }


        /// <summary>
        /// With bagIndex -1 the item goes into this bag's own list at insertIndex. Otherwise it
        /// goes into the child bag at bagIndex, and it is silently dropped if that child is not a
        /// bag, although Parent is still set to this bag.
        /// </summary>
        public void InsertProperty( ValuePropertyBase addObject, int insertIndex, int bagIndex = -1 )
        {
            if ( addObject is ValuePropertyBag )
            {
                ( addObject as ValuePropertyBag ).UIDispatcher = UIDispatcher;
            }

            addObject.Parent = this;
            BagAction( () =>
            {
                if ( bagIndex != -1 )
                {
                    if ( Value.ValuePropertyList[bagIndex] is ValuePropertyBag )
                    {
                        addObject.Parent = Value.ValuePropertyList[bagIndex];
                        (Value.ValuePropertyList[bagIndex] as ValuePropertyBag).ValuePropertyList.Insert( insertIndex, addObject );
                    }
                }
                else
                {
                    Value.ValuePropertyList.Insert( insertIndex, addObject );
                }
            } );
        }


        /// <summary>
        /// Remove a property.
        /// </summary>
        /// <param name="removeObject">The property to remove.</param>
        public void RemoveProperty( ValuePropertyBase removeObject )
        {
            // Parent is cleared at once, even if the queued removal later finds that the item was
            // not in the list.
            removeObject.Parent = null;
            BagAction( () => 
            {
                // Found by identity, as Equals also matches a sibling with equal contents.
                int index = Value.ValuePropertyList.TakeWhile( p => !ReferenceEquals( p, removeObject ) ).Count();
                if ( index < Value.ValuePropertyList.Count )
                {
                    Value.ValuePropertyList.RemoveAt( index );
                }
            } );
        }

        /// <summary>
        /// Remove a prop at a specified position.
        /// </summary>
        /// <param name="index">index in the subpropert collection</param>
        public void RemoveAtProperty( int index )
        {
            // The index is read when the action runs, so earlier queued changes may already have
            // shifted it. Parent of the removed item is left unchanged.
            BagAction( () =>
            {
                Value.ValuePropertyList.RemoveAt(index);
            } );
        }

        /// <summary>
        /// Remove all properties.
        /// </summary>
        public void Clear()
        {
            // Parent of the removed children is left unchanged.
            BagAction( () =>
            {
                Value.ValuePropertyList.Clear();
            } );
           
        }

        /// <summary>
        /// used to compare whether  two objects are the same.
        /// </summary>
        /// <param name="other">another object to be compared</param>
        /// <returns>if equal, return true, or return false</returns>
        public override bool Equals(object other)
        {
            // Equality is checked one level at a time, by position: the same count, the same
            // runtime type at each index, and each child's own Equals. Children in a different
            // order make the bags unequal. Nested bags compare recursively through this same
            // method.
            ValuePropertyBag otherBag = other as ValuePropertyBag;
            if ( otherBag == null )
            {
                return false;
            }
            
            // simple check first
            if ( otherBag.ValuePropertyList.Count != ValuePropertyList.Count )
            {
                return false;
            }
            
            // check each...
            for ( int i = 0; i < otherBag.ValuePropertyList.Count; ++i )
            {
                ValuePropertyBase otherProp = otherBag.ValuePropertyList[i];
                ValuePropertyBase ThisProp = ValuePropertyList[i];

                // Checking the type first stops a child's Equals from comparing values of
                // different property kinds.
                if ( otherProp.GetType( ) != ThisProp.GetType( ) )
                {
                    return false;
                }

                // go for it
                if ( false == ThisProp.Equals( otherProp ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Merge a bag.
        /// </summary>
        /// <param name="fromBag">The bag to be merged.</param>
        /// <param name="addIfNotExists">Whether add when the bag's property not exists. If true,
        ///   the property will be added,  else the property will not be added.</param>
        public void Merge( ValuePropertyBag fromBag, bool addIfNotExists )
        {
            // A bag is merged by recursing into it, so nested values are assigned one by one
            // rather than replacing the whole bag. A match is searched through the whole tree by
            // ID and type, so a source item can update a property at a different depth.
            BagAction( ()=>
            {
                foreach ( ValuePropertyBase fromProp in fromBag.ValuePropertyList )
                {
                    ValuePropertyBase toProp = GetProperty( fromProp.ID, fromProp.GetType() );
                    if ( toProp != null )
                    {
                        // Because the match is searched by the source item's own type, when toProp
                        // is a bag fromProp is one too, and the cast here cannot yield null.
                        if ( toProp is ValuePropertyBag )
                        {
                            (toProp as ValuePropertyBag).Merge( fromProp as ValuePropertyBag, addIfNotExists );
                        }
                        else
                        {
                            toProp.Assign( fromProp );
                        }                      
                    }
                    else if ( addIfNotExists == true )
                    {
                        // The source object itself is added, not a copy: it is re-parented to this
                        // bag while the source bag still lists it.
                        AddProperty( fromProp );
                    }
                }
            } );
        }

        /// <summary>
        /// Keep only the properties that the other bag holds with equal values.
        /// </summary>
        /// <param name="bag">the bag to do intersect</param>
        public void Intersect( ValuePropertyBag bag )
        {
            // Removals are collected first and done after the loop, because removing from the
            // collection while enumerating it would throw.
            BagAction( () =>
            {
                List<ValuePropertyBase> deletelist = new List<ValuePropertyBase>();
                foreach ( ValuePropertyBase prop in ValuePropertyList )
                {
                    // Uses the other bag's recursive lookup, so a match may sit at a different
                    // depth. A bag with no counterpart is removed whole.
                    ValuePropertyBase foundProp = bag.GetProperty( prop.ID, prop.GetType() );
                    if ( foundProp != null )
                    {
                        if ( prop is ValuePropertyBag && foundProp is ValuePropertyBag )
                        {
                            (prop as ValuePropertyBag).Intersect( foundProp as ValuePropertyBag );
                        }
                        else
                        {
                            // Only leaf properties are compared by value. A nested bag is kept
                            // after it is intersected, even if it ends up empty.
                            if ( foundProp.Equals( prop ) == false )
                            {
                                deletelist.Add( prop );
                            }
                        }
                    }
                    else
                    {
                        deletelist.Add( prop );
                    }
                }

                foreach ( ValuePropertyBase deleteitem in deletelist )
                {
                    // Runs inside the outer action. With a dispatcher each removal is queued
                    // again, so it happens after this action has returned.
                    RemoveProperty( deleteitem );
                }
            } );
        }

        /// <summary>
        /// Get a xml node of a specified document.
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <returns>the xml node</returns>
        private XmlElement GetXMLNode(XmlDocument doc)
        {
            // XML element names cannot be empty, so an unnamed bag is written under the
            // placeholder element name.
            string name = Name == "" ? "NoName" : Name;
            XmlElement thisNode = doc.CreateElement(name);

            foreach (ValuePropertyBase item in ValuePropertyList)
            {
                if (item is ValuePropertyBag)
                {
                    // Nested bags become child elements and leaf properties become attributes
                    // named by their ID, as text from ValueToText. Two leaves with the same ID
                    // collide as the same attribute.
                    thisNode.AppendChild(((item as ValuePropertyBag)).GetXMLNode(doc));
                }
                else
                {
                    XmlAttribute attr = doc.CreateAttribute(item.ID);
                    attr.Value = item.ValueToText();
                    thisNode.Attributes.Append(attr);
                }
            }

            return thisNode;
        }

        /// <summary>
        /// Get the values of the bag as xml text.
        /// </summary>
        public string XMLValueTree
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                // The document has one root element, named after this bag.
                doc.AppendChild(GetXMLNode(doc));

                StringBuilder sb = new StringBuilder();
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                // There is no declaration and no line breaks, so the result is a single line of
                // XML that can be stored as a compact string.
                xmlSettings.OmitXmlDeclaration = true;
                xmlSettings.NewLineChars = "";

                XmlWriter writer = XmlWriter.Create(sb, xmlSettings);

                doc.Save(writer);
                
                // Closing the writer flushes it; without this the builder could be incomplete.
                writer.Close();

                return sb.ToString();
            }
        }

        /// <summary>
        /// Merge values with XML node.
        /// </summary>
        /// <param name="node">node for merge</param>
        private void XMLMerge(XmlNode node)
        {
            if (node.Attributes != null)
            {
                foreach (XmlAttribute item in node.Attributes)
                {
                    // An attribute is matched by ID anywhere in the subtree, not only among the
                    // direct children, and attributes with no match are ignored.
                    ValuePropertyBase prop = this.GetProperty(item.Name);
                    if (prop != null)
                    {
                        // What happens to text that does not parse depends on the property type;
                        // the int and bool types shown here leave the value unchanged.
                        prop.TextToValue(item.Value);
                    }
                }
            }

            foreach (XmlNode item in node.ChildNodes)
            {
                // A child element is looked up by its name as a bag ID anywhere below, and
                // elements with no matching bag are skipped.
                ValuePropertyBag subBag = (ValuePropertyBag)this.GetProperty<ValuePropertyBag>(item.Name);
                if (subBag != null)
                {
                    subBag.XMLMerge(item);
                }
            }
        }

        /// <summary>
        /// Merge values from XML text.
        /// </summary>
        /// <param name="xml">xml text</param>
        public void XMLMerge(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, a DOCTYPE in the text cannot make the load fetch external
            // resources.
            doc.XmlResolver = null;
            StringReader rdr = new StringReader(xml);
            // Malformed XML throws from Load, before any value is changed.
            doc.Load(rdr);

            // The root element's name is not checked against this bag, so the root's attributes
            // and children merge straight into this bag.
            foreach (XmlNode item in doc.ChildNodes)
            {
                XMLMerge(item);
            }
        }

        /// <summary>
        /// Check whether has sub-property which are activated.
        /// </summary>
        public bool HasActiveChildren
        {
            get
            {
                return _HasActiveChildren;
            }
            set
            {
                if (_HasActiveChildren != value)
                {
                    _HasActiveChildren = value;
                    OnPropertyChanged("HasActiveChildren");
                }
            }
        }

        /// <summary>
        /// Check whether is sub-property.
        /// </summary>
        public bool IsSubProp
        {
            get
            {
                return _isSubProp;
            }

            set
            {
                if (_isSubProp != value)
                {
                    _isSubProp = value;
                    OnPropertyChanged("IsSubProp");
                }
            }
        }

        /// <summary>
        /// Create the locks of the sub properties, stored by this bag.
        /// </summary>
        public void CreateLocks()
        {
            // If Value is null there are no children to scan, so the method returns before using
            // the list.
            if ( Value == null ) return;

            foreach ( ValuePropertyBase temp in Value.ValuePropertyList )
            {
                // Int32.MinValue marks a child that belongs to no lock group.
                if ( temp.LockID != Int32.MinValue )
                {
                    // One lock per LockID. Calling this again only adds locks for IDs that are
                    // new, and it never removes the old ones.
                    if ( _locks.ContainsKey( temp.LockID ) == false )
                    {
                        PropertyLocking pl = Braveren.AppFramework.PropertyLocking.CreatePropertyLocking( this, temp.LockID );
                        // A lock that could not be created is not stored, so a later call tries
                        // that ID again.
                        if ( pl != null )
                        {
                            _locks.Add( temp.LockID, pl );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update all the locks this bag contains.
        /// </summary>
        public void UpdateLocks()
        {
            foreach ( PropertyLocking pl in _locks.Values )
            {
                // Updates every lock, whether or not it is currently locked.
                pl.UpdateLock( true );
            }
        }

        /// <summary>
        /// Update all the active locks.
        /// </summary>
        public void UpdateRatios()
        {
            foreach ( PropertyLocking pl in _locks.Values )
            {
                // Only locks that are engaged get their ratio refreshed.
                if ( pl.IsLocked == true )
                {
                    pl.UpdateRatio(); 
                }
            }
        }

        /// <summary>
        /// to get or set the property grouping this property.
        /// </summary>
        public ValuePropertyBase GroupProperty
        {
            get
            {
                return _groupProperty;
            }
            set
            {
                if ( _groupProperty != value )
                {
                    _groupProperty = value;
                    OnPropertyChanged( "GroupProperty" );
                }
            }
        }

        /// <summary>
        /// to get or set the top property grouping this property.
        /// </summary>
        public ValuePropertyBase TopProperty
        {
            get
            {
                return _topProperty;
            }
            set
            {
                if ( _topProperty != value )
                {
                    _topProperty = value;
                    OnPropertyChanged( "TopProperty" );
                }
            }
        }

        /// <summary>
        /// to get or set whether this bag is disabled when it is the first one.
        /// </summary>
        public bool DisableWhenFirst
        {
            get
            {
                return _disableWhenFirst;
            }
            set
            {
                if ( _disableWhenFirst != value )
                {
                    _disableWhenFirst = value;
                    OnPropertyChanged( "DisableWhenFirst" );
                }
            }
        }
        /// <summary>
        /// isdisplayeffect 属性
        /// </summary>
        public bool DisplayEffect
        {
            get
            {
                return _displayEffect;
            }
            set
            {
                if (_displayEffect != value)
                {
                    _displayEffect = value;
                    this.NotifyChanged("DisplayEffect");
                }
            }
        }

        /// <summary>
        /// to get or set the command deleting a sub property.
        /// </summary>
        public ICommand DeleteSubPropCommand
        {
            get
            {
                return _deleteSubPropCommand;
            }
            set
            {
                if ( _deleteSubPropCommand != value )
                {
                    _deleteSubPropCommand = value;
                    OnPropertyChanged( "DeleteSubPropCommand" );
                }
            }
        }

        /// <summary>
        /// to see whether this effect bag can be activated.
        /// For example, fade bag can be disabled but audiochannelmixer bag cannot be disabled.
        /// </summary>
        public bool CanUnDisplayEffect
        {
            get
            {
                return _canUnDisplayEffect;
            }
            set
            {
                if ( _canUnDisplayEffect != value )
                {
                    _canUnDisplayEffect = value;
                    OnPropertyChanged( "CanUnDisplayEffect" );
                }
            }
        }


        /// <summary>
        /// to see enable sub-property keyframes in tablepropview.
        /// </summary>
        public bool SubPropKeyframesEnabled
        {
            get
            {
                return _subPropKeyframesEnabled;
            }
            set
            {
                if ( _subPropKeyframesEnabled != value )
                {
                    _subPropKeyframesEnabled = value;
                    this.NotifyChanged("SubPropKeyframesEnabled");
                }
            }
        }


        /// <summary>
        /// check whether sub-property has any keyframes. 
        /// </summary>
        public bool SubPropHasKeyframe
        {
            get
            {
                return _subPropHasKeyframe;
            }
            set
            {
                if ( _subPropHasKeyframe != value )
                {
                    _subPropHasKeyframe = value;
                    this.NotifyChanged("SubPropHasKeyframe");
                }
            }
        }

        /// <summary>
        /// Get or set whether enable bag add add/remove/jump to keyframes button is enable or disable.
        /// </summary>
        public bool IsBagKeyframeEnabled
        {
            get
            {
                return _IsBagKeyframeEnabled;
            }
            set
            {
                if ( _IsBagKeyframeEnabled != value )
                {
                    _IsBagKeyframeEnabled = value;
                    this.NotifyChanged("IsBagKeyframeEnabled");
                }
            }
        }

        /// <summary>
        /// Get or set whether enable feature keyframe in bag.
        /// </summary>
        public bool FeatureBagKeyframeEnabled
        {
            get
            {
                return _FeatureBagKeyframeEnabled;
            }
            set
            {
                if ( _FeatureBagKeyframeEnabled != value )
                {
                    _FeatureBagKeyframeEnabled = value;
                    this.OnPropertyChanged("FeatureBagKeyframeEnabled");
                }
            }
        }

        /// <summary>
        /// Get or set whether has complex sub-property or not.
        /// </summary>
        public bool FeaturePath
        {
            get
            {
                return _FeaturePath;
            }
            set
            {
                if ( _FeaturePath != value )
                {
                    _FeaturePath = value;
                    OnPropertyChanged( "FeaturePath" );
                }
            }
        }

        /// <summary>
        /// Get or set whether is path has enabled or not.
        /// </summary>
        public bool IsPathEnabled
        {
            get
            {
                return _IsPathEnabled;
            }
            set
            {
                if (_IsPathEnabled != value)
                {
                    _IsPathEnabled = value;
                    this.OnChange("IsPathEnabled");
                }
            }
        }

        /// <summary>
        /// Furnish for kcom.
        /// DO NOT listen this!!
        /// </summary>
        /// <param name="isDisplayEffect">is efeect enabled or not</param>
        public void UpdateDisplayEffectState( bool isDisplayEffect )
        {
            if ( _displayEffect != isDisplayEffect )
            {
                // This sets the state without raising OnChange or NotifyChanged, unlike the
                // DisplayEffect setter; bindings still get the property change.
                _displayEffect = isDisplayEffect;
                OnPropertyChanged( "DisplayEffect" );
            }
        }

        /// <summary>
        /// Get the name of the property name.
        /// </summary>
        public string SubPropName
        {
            get
            {
                return _subPropName;
            }
            set
            {
                if ( _subPropName != value )
                {
                    _subPropName = value;
                    OnPropertyChanged( "SubPropName" );
                }
            }
        }

        /// <summary>
        /// Get or set whether track is enable or not.
        /// </summary>
        public bool IsMotionTrackEnable { get; set; }

        /// <summary>
        /// Get or set whether track the button is enable or not.
        /// In ActiveAnimatedValueRatioPresenter.
        /// </summary>
        public bool IsTrackButtonEnable
        {
            get
            {
                return _isTrackButtonEnable;
            }
            set
            {
                // Unlike the other setters, this one notifies even when the value has not changed.
                this._isTrackButtonEnable = value;
                OnPropertyChanged("IsTrackButtonEnable");
            }
        }

        /// <summary>
        /// User friendly tip.
        /// </summary>
        public string TrackBackwardAllTip
        {
            get
            {
                return _trackBackwardAllTip;
            }
            set
            {
                if ( _trackBackwardAllTip != value )
                {
                    _trackBackwardAllTip = value;
                    OnPropertyChanged( "TrackBackwardAllTip" );
                }
            }
        }

        /// <summary>
        /// User friendly tip.
        /// </summary>
        public string TrackBackwardOneTip
        {
            get
            {
                return _trackBackwardOneTip;
            }
            set
            {
                if ( _trackBackwardOneTip != value )
                {
                    _trackBackwardOneTip = value;
                    OnPropertyChanged( "TrackBackwardOneTip" );
                }
            }
        }

        /// <summary>
        /// User friendly tip.
        /// </summary>
        public string TrackBothTip
        {
            get
            {
                return _trackBothTip;
            }
            set
            {
                if ( _trackBothTip != value )
                {
                    _trackBothTip = value;
                    OnPropertyChanged( "TrackBothTip" );
                }
            }
        }

        /// <summary>
        /// User friendly tip.
        /// </summary>
        public string TrackForwardOneTip
        {
            get
            {
                return _trackForwardOneTip;
            }
            set
            {
                if ( _trackForwardOneTip != value )
                {
                    _trackForwardOneTip = value;
                    OnPropertyChanged( "TrackForwardOneTip" );
                }
            }
        }

        /// <summary>
        /// User friendly tip.
        /// </summary>
        public string TrackForwardAllTip
        {
            get
            {
                return _trackForwardAllTip;
            }
            set
            {
                if ( _trackForwardAllTip != value )
                {
                    _trackForwardAllTip = value;
                    OnPropertyChanged( "TrackForwardAllTip" );
                }
            }
        }

        /// <summary>
        /// Relative to the <see cref="PropertyBagCommandAssignation.Track_BackwardAll" />
        /// </summary>
        public ICommand MotionTrackBackwardCommand
        {
            get
            {
                return _motionTrackBackwardCommand;
            }
            set
            {
                if ( _motionTrackBackwardCommand != value )
                {
                    _motionTrackBackwardCommand = value;
                    OnPropertyChanged( "MotionTrackBackwardCommand" );
                }
            }
        }

        /// <summary>
        /// Relative to the <see cref="PropertyBagCommandAssignation.Track_BackwardOne" />
        /// </summary>
        public ICommand MotionTrackBackwardStepCommand
        {
            get
            {
                return _motionTrackBackwardStepCommand;
            }
            set
            {
                if ( _motionTrackBackwardStepCommand != value )
                {
                    _motionTrackBackwardStepCommand = value;
                    OnPropertyChanged( "MotionTrackBackwardStepCommand" );
                }
            }
        }

        /// <summary>
        /// Relative to the <see cref="PropertyBagCommandAssignation.Track_Both" />
        /// </summary>
        public ICommand MotionTrackBothCommand
        {
            get
            {
                return _motionTrackBothCommand;
            }
            set
            {
                if ( _motionTrackBothCommand != value )
                {
                    _motionTrackBothCommand = value;
                    OnPropertyChanged( "MotionTrackBothCommand" );
                }
            }
        }

        /// <summary>
        /// Relative to the <see cref="PropertyBagCommandAssignation.Track_ForwardOne" />
        /// </summary>
        public ICommand MotionTrackForwardStepCommand
        {
            get
            {
                return _motionTrackForwardStepCommand;
            }
            set
            {
                if ( _motionTrackForwardStepCommand != value )
                {
                    _motionTrackForwardStepCommand = value;
                    OnPropertyChanged( "MotionTrackForwardStepCommand" );
                }
            }
        }

        /// <summary>
        /// Relative to the <see cref="PropertyBagCommandAssignation.Track_ForwardAll" />
        /// </summary>
        public ICommand MotionTrackForwardCommand
        {
            get
            {
                return _motionTrackForwardCommand;
            }
            set
            {
                if ( _motionTrackForwardCommand != value )
                {
                    _motionTrackForwardCommand = value;
                    OnPropertyChanged( "MotionTrackForwardCommand" );
                }
            }
        }
        #region stored data

        /// <summary>
        /// whether this bag is a sub-property.
        /// </summary>
        private bool _isSubProp;

        /// <summary>
        /// whether this bag is expanded.
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// whether the shape's type is the name.
        /// </summary>
        private bool _isShapeDynamicName;

        /// <summary>
        /// trigger number for updating the sub properties.
        /// </summary>
        private int _updateTrigger;

        /// <summary>
        /// whether there are activated sub properties.
        /// </summary>
        private bool _HasActiveChildren;

        /// <summary>
        /// the property grouping this property.
        /// </summary>
        private ValuePropertyBase _groupProperty;

        /// <summary>
        /// the top property grouping this property.
        /// </summary>
        private ValuePropertyBase _topProperty;

        /// <summary>
        /// whether this bag is disabled when it is the first one.
        /// </summary>
        private bool _disableWhenFirst;

        /// <summary>
        /// command deleting a sub property.
        /// </summary>
        private ICommand _deleteSubPropCommand;

        /// <summary>
        /// whether the effect can be un-displayed.
        /// </summary>
        private bool _canUnDisplayEffect;

        /// <summary>
        /// whether sub-property keyframes are enabled.
        /// </summary>
        private bool _subPropKeyframesEnabled;

        /// <summary>
        /// whether a sub-property has keyframes.
        /// </summary>
        private bool _subPropHasKeyframe;

        /// <summary>
        /// whether the bag keyframe buttons are enabled.
        /// </summary>
        private bool _IsBagKeyframeEnabled;

        /// <summary>
        /// whether the keyframe feature is enabled in bag.
        /// </summary>
        private bool _FeatureBagKeyframeEnabled;

        /// <summary>
        /// whether there is a complex sub-property.
        /// </summary>
        private bool _FeaturePath;

        /// <summary>
        /// whether the path is enabled.
        /// </summary>
        private bool _IsPathEnabled;

        /// <summary>
        /// name of the sub property.
        /// </summary>
        private string _subPropName;

        /// <summary>
        /// tips of the track buttons.
        /// </summary>
        private string _trackBackwardAllTip;
        private string _trackBackwardOneTip;
        private string _trackBothTip;
        private string _trackForwardOneTip;
        private string _trackForwardAllTip;

        /// <summary>
        /// commands of the track buttons.
        /// </summary>
        private ICommand _motionTrackBackwardCommand;
        private ICommand _motionTrackBackwardStepCommand;
        private ICommand _motionTrackBothCommand;
        private ICommand _motionTrackForwardStepCommand;
        private ICommand _motionTrackForwardCommand;

        /// <summary>
        /// if I can be collapse. BE CAREFUL SAME NAME AS __CanCollapse
        /// </summary>
        private bool _canCollapse = true;

        /// <summary>
        /// my left alignment.
        /// </summary>
        private string _margin = "0";

        /// <summary>
        /// the state of being expanded or being collapsed .
        /// </summary>
        private bool _isExpandedDefault = true;
        


        /// <summary>
        /// Store the selected sub property's index.
        /// </summary>
        private int _subPropSelectIndex = -1;

        /// <summary>
        /// Store the template source.
        /// </summary>
        private string _customizedSubPropItemTemplate = string.Empty;

        /// <summary>
        /// Control whether display the properties's value, 
        /// Always see in ValuePropertyControlPresenter.
        /// Parameter <see cref="DisplayEffect" />relationship.
        /// </summary>
        private bool _displayEffect = true;

        /// <summary>
        /// Get or set whether is track botton is enable or not.
        /// </summary>
        private bool _isTrackButtonEnable = true;

        /// <summary>
        /// store all locks.
        /// </summary>
        private Dictionary<int, PropertyLocking> _locks = new Dictionary<int, PropertyLocking>();

        #endregion
    }

    /// <summary>
    /// Command query transfer parameter
    /// </summary>
    public class ValuePropertyQueryCommandBaseParameter
    {
        /// <summary>
        /// Whether the command is for subordinate submenu
        /// </summary>
        public bool IsSubcommand { get; set; }
    }

    /// <summary>
    /// Command query add LUT parameters
    /// </summary>
    public class ValuePropertyQueryCommand_AddLUTGUID:ValuePropertyQueryCommandBaseParameter
    {
        /// <summary>
        /// Lut file GUID
        /// </summary>
        public byte[] Guid { get; set; }
        /// <summary>
        /// Lut file path
        /// </summary>
        public string File { get;set; }
    }
}
