namespace Raltero.Metrics
{
    using System.Collections.Generic;
    using Utils;

    /// <summary>
    /// Used to track all data in the Metric System
    /// </summary>
    public class MetricSystemData
    {
        /// <summary>
        /// Holding place for everything, should only be included once
        /// </summary>
        private const string RootName = "_ROOT_";

        /// <summary>
        /// The end of the path that this Directory represents
        /// </summary>
        private string name;

        /// <summary>
        /// If this is the root, then their aren't any parents
        /// </summary>
        private MetricSystemData parent;

        /// <summary>
        /// A collection of the children
        /// </summary>
        private Dictionary<string, MetricSystemData> children;

        /// <summary>
        /// Metric leaves of this node, keyed by metric name. A name may map to a value, a group or
        /// an undefined placeholder.
        /// </summary>
        private Dictionary<string, IMetricSystemDataProperty> properties;

        /// <summary>
        /// Root-only lookup from a full id to its leaf, so repeat updates skip the tree walk.
        /// Entries are added once and never removed.
        /// </summary>
        private Dictionary<MetricId, IMetricSystemDataProperty> cachedProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricSystemData"/> class.
        /// </summary>
        /// <param name="name">The directory path or metric name that this node describes</param>
        private MetricSystemData(string name)
        {
            // Every node needs a non-empty name, because the name is both the child key and the
            // path segment matched in GetChild.
            Validation.CheckString(name, "name");

            this.name = name;
            this.parent = null;
        }

        /// <summary>
        /// Created lazily so leaf nodes with no children carry no empty dictionary.
        /// </summary>
        private Dictionary<string, MetricSystemData> Children
        {
            get
            {
                if (this.children == null)
                {
                    this.children = new Dictionary<string, MetricSystemData>();
                }

                return this.children;
            }
        }

        private Dictionary<string, IMetricSystemDataProperty> Properties
        {
            get
            {
                if (this.properties == null)
                {
                    this.properties = new Dictionary<string, IMetricSystemDataProperty>();
                }

                return this.properties;
            }
        }

        private Dictionary<MetricId, IMetricSystemDataProperty> CachedProperties
        {
            get
            {
                if (this.cachedProperties == null)
                {
                    this.cachedProperties = new Dictionary<MetricId, IMetricSystemDataProperty>();
                }

                return this.cachedProperties;
            }
        }

        /// <summary>
        /// Create the root node of the game event heirarchy
        /// </summary>
        /// <returns>The root node of the game event heirarch</returns>
        public static MetricSystemData CreateRootNode()
        {
            MetricSystemData root = new MetricSystemData(RootName);
            return root;
        }

        /// <summary>
        /// Used to add a new metric to the metric heirarchy
        /// </summary>
        /// <param name="id">
        /// The Metric Path and Name represented by this property
        /// </param>
        /// <param name="property">
        /// The data to be entered or updated with
        /// </param>
        public void UpdateProperty(MetricId id, IGameEventProperty property)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");

            if (!this.IsRootNode())
            {
                return;
            }

            // Fast path: a cached id already has its leaf, so the value is updated in place and
            // nothing is added to the cache again. A cached group stays untouched, as below.
            if (this.CachedProperties.ContainsKey(id))
            {
                IMetricSystemDataProperty cachedItem = this.CachedProperties[id];
                if (!(cachedItem is GroupMetricSystemDataProperty))
                {
                    cachedItem.UpdateValue(property);
                }
                return;
            }

            // Creates any missing directory nodes along the path, so the target is never null here
            // for a non-empty path.
            MetricSystemData target = this.GetChild(id.Path.Parts);
            if (target.Properties.ContainsKey(id.Name))
            {
                // A placeholder is swapped for a real property and its listeners are carried over.
                // The new property fires them once at construction, so early subscribers see the
                // first value.
                if (target.Properties[id.Name] is UndefinedMetricSystemDataProperty)
                {
                    UndefinedMetricSystemDataProperty placeholder = target.Properties[id.Name] as UndefinedMetricSystemDataProperty;
                    target.Properties[id.Name] = new MetricSystemDataProperty(id, property, placeholder.dataChangedHandler);
                }
                else if (!(target.Properties[id.Name] is GroupMetricSystemDataProperty))
                {
                    // Group entries are left untouched by direct updates; they take values only
                    // through their children.
                    target.Properties[id.Name].UpdateValue(property);
                }
            }
            else
            {
                // New leaf. Every ancestor that holds a group with the same name gets the leaf
                // added, so for example a group "kills" at "a" picks up a new "a/b[kills]".
                target.Properties.Add(id.Name, new MetricSystemDataProperty(id, property));

                // If the destination is part of a group, then it needs to be added to the group
                MetricSystemData parentData = target.parent;
                while (parentData != null)
                {
                    if (parentData.Properties.ContainsKey(id.Name))
                    {
                        if (parentData.Properties[id.Name] is GroupMetricSystemDataProperty)
                        {
                            GroupMetricSystemDataProperty group = parentData.Properties[id.Name] as GroupMetricSystemDataProperty;
                            group.AddChildProperty(target.Properties[id.Name]);
                        }
                    }

                    parentData = parentData.parent;
                }
            }

            // Runs on every branch past the cache check, so the id is cached the first time it is
            // seen, even when the entry already existed as a placeholder or group.
            this.CachedProperties.Add(id, target.Properties[id.Name]);
        }

        /// <summary>
        /// Used to determine whether or not a directory item is the root
        /// </summary>
        /// <returns>True if the item is the root, else false</returns>
        private bool IsRootNode()
        {
            return this.name == RootName;
        }

        /// <summary>
        /// Used to retrieve a node for a path, it will create child nodes as required
        /// </summary>
        /// <param name="path">The path of the nodes</param>
        /// <returns>The MetricSystemData representing the full path</returns>
        private MetricSystemData GetChild(IEnumerable<string> path)
        {
            return this.GetChild(new List<string>(path));
        }

        /// <summary>
        /// Used to retrieve a node for a path, it will create child nodes as required
        /// </summary>
        /// <param name="path">The path of the nodes</param>
        /// <returns>The MetricSystemData representing the full path</returns>
        private MetricSystemData GetChild(IList<string> path)
        {
            // If this isn't the root, and this name isn't the same as the path, this isn't a match.
            if (!this.IsRootNode() && path[0] != this.name)
            {
                return null;
            }

            // One segment left means this node is the end of the path. The root is never the end,
            // so a one-part path gets a child of its own.
            if (path.Count == 1 && !this.IsRootNode())
            {
                return this;
            }

            // If this isn't the root, remove the first path element because this metric is already it
            if (!this.IsRootNode())
            {
                path.RemoveAt(0);
            }

            // Check to see if one of the children has the path
            MetricSystemData theChild = null;
            foreach (MetricSystemData child in this.Children.Values)
            {
                theChild = child.GetChild(path);
                if (theChild != null)
                {
                    break;
                }
            }

            // If none of the child heirarchy includes this path, create the item in this level
            if (theChild == null)
            {
                // Nothing matched below, so a node named after the next segment is created and the
                // walk continues into it. The rest of the path is built one level per recursion.
                theChild = new MetricSystemData(path[0]);
                this.AddChild(theChild);
                theChild = theChild.GetChild(path);
            }

            return theChild;
        }

        /// <summary>
        /// Depth-first collection of every defined leaf, skipping placeholders. The order follows
        /// dictionary iteration, not insertion.
        /// </summary>
        public void GetAllChildrenProperties(ref IList<IMetricSystemDataProperty> allProperties)
        {
            if (this.Properties.Count > 0)
            {
                foreach (IMetricSystemDataProperty property in this.Properties.Values)
                {
                    if (!(property is UndefinedMetricSystemDataProperty))
                    {
                        allProperties.Add(property);
                    }
                }
            }

            if (this.Children.Count > 0)
            {
                foreach (MetricSystemData child in this.Children.Values)
                {
                    child.GetAllChildrenProperties(ref allProperties);
                }
            }
        }

        /// <summary>
        /// A method used to add a child to the parent
        /// </summary>
        /// <param name="child">
        /// The item to add to the children
        /// </param>
        private void AddChild(MetricSystemData child)
        {
            Validation.CheckNotNull(child, "child");
            // The name doubles as the child key, so an empty one is rejected before it is stored.
            Validation.CheckString(child.name, "child.pathName");

            // A duplicate name is ignored, and the existing child keeps its parent link.
            if (this.Children.ContainsKey(child.name))
            {
                return;
            }

            this.Children.Add(child.name, child);
            child.parent = this;
        }
    }
}
