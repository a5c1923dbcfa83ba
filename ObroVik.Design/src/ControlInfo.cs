using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

using ObroVik.Design.Controls;

namespace ObroVik.Design {
    /// <summary>
    /// What the bottom designer pane knows of one component of the designed document: its id, its
    /// parent's id, its node in the pane's tree, and the collection (such as Items) that holds its
    /// children.
    /// </summary>
    internal class ControlInfo {
        internal readonly IComponent Component;
        /// <summary>The property (such as Items) of the collection that holds its children, or null.</summary>
        internal readonly PropertyDescriptor CollectionProperty;
        private readonly List<int> controls = new List<int>();

        public ControlInfo(int id, IComponent component) {
            Id = id;
            Component = component;
            TypeName = component.GetType().FullName;
            CollectionProperty = GetCollectionProperty(component);
            if (CollectionProperty != null) {
                DefaultCollectionName = CollectionProperty.Name;
            }
        }

        public int Id { get; private set; }

        public int ParentId { get; set; }

        public Node Node { get; set; }

        public string TypeName { get; private set; }

        public byte[] RAWImage { get; set; }

        /// <summary>True for an entry that stands for a collection of its parent rather than a component.</summary>
        public bool IsCollectionItem {
            get { return false; }
        }

        public string DefaultCollectionName { get; private set; }

        /// <summary>The most children it takes, 0 for any number.</summary>
        public int ControlsRestricted {
            get { return 0; }
        }

        /// <summary>The ids of its children, in order.</summary>
        public List<int> Controls {
            get { return controls; }
        }

        /// <summary>False for the root, which stays where it is.</summary>
        public bool IsMovable { get; set; }

        /// <summary>The component's collection of children, or null when it has none.</summary>
        internal System.Collections.IList Collection {
            get { return CollectionProperty == null ? null : CollectionProperty.GetValue(Component) as System.Collections.IList; }
        }

        /// <summary>The type of the collection's items (its indexer's type), or null when it has no collection.</summary>
        internal Type ItemType {
            get {
                System.Collections.IList collection = Collection;
                if (collection == null) {
                    return null;
                }
                System.Reflection.PropertyInfo indexer = collection.GetType().GetProperty("Item", new Type[] { typeof(int) });
                return indexer != null ? indexer.PropertyType : typeof(object);
            }
        }

        /// <summary>True when the collection takes components of the type (its indexer's type or a subclass).</summary>
        public bool IsTypeSupported(string typeName) {
            Type itemType = ItemType;
            if (itemType == null) {
                return false;
            }
            Type type = null;
            IDesignerHost host = Component.Site == null ? null : Component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null) {
                type = host.GetType(typeName);
            }
            if (type == null) {
                type = itemType.Assembly.GetType(typeName);
            }
            return type != null && typeof(IComponent).IsAssignableFrom(type) && itemType.IsAssignableFrom(type);
        }

        private static PropertyDescriptor GetCollectionProperty(IComponent component) {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(component)) {
                if (typeof(System.Collections.IList).IsAssignableFrom(property.PropertyType)
                    && property.SerializationVisibility == DesignerSerializationVisibility.Content) {
                    return property;
                }
            }
            return null;
        }
    }
}
