using System;
using System.Collections;

namespace ObroVik.IE
{
	/// <summary>
	/// A typed list of components as the designers edit it. Dispose only empties the list: a copy
	/// shares the items of the collection it replaces.
	/// </summary>
	public abstract class ADXIECollectionBase<T> : CollectionBase, IDisposable where T : class
	{
		public T this[int index]
		{
			get { return (T)List[index]; }
		}

		public int Add(T item)
		{
			return List.Add(item);
		}

		public void Remove(T item)
		{
			List.Remove(item);
		}

		public int IndexOf(T item)
		{
			return List.IndexOf(item);
		}

		public void Dispose()
		{
			InnerList.Clear();
		}
	}

	public class ADXIEMenuItemCollection : ADXIECollectionBase<ADXIECustomMenuItem>
	{
		public ADXIEMenuItemCollection Copy()
		{
			ADXIEMenuItemCollection copy = new ADXIEMenuItemCollection();
			copy.InnerList.AddRange(InnerList);
			return copy;
		}
	}

	public class ADXIEContextMenuCommandCollection : ADXIECollectionBase<ADXIECustomContextMenuCommandItem>
	{
		public ADXIEContextMenuCommandCollection Copy()
		{
			ADXIEContextMenuCommandCollection copy = new ADXIEContextMenuCommandCollection();
			copy.InnerList.AddRange(InnerList);
			return copy;
		}
	}

	public class ADXIEMainMenuItemCollection : ADXIECollectionBase<ADXIEMainMenuItem> { }

	public class ADXIEBarCollection : ADXIECollectionBase<ADXIEBarItem> { }

	public class ADXIEToolBarCollection : ADXIECollectionBase<ADXIEToolBarItem> { }

	public class ADXIEAdvancedBarCollection : ADXIECollectionBase<ADXIEAdvancedBarItem> { }

	/// <summary>The commands of an ADXIECommands component; each command knows the collection it is in.</summary>
	public class ADXIECommandCollection : ADXIECollectionBase<ADXIECustomCommand>
	{
		private ADXIECommands owner;

		public ADXIECommandCollection(ADXIECommands owner)
		{
			this.owner = owner;
		}

		public ADXIECommands Owner
		{
			get { return owner; }
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((ADXIECustomCommand)value).Collection = this;
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((ADXIECustomCommand)value).Collection = null;
		}
	}
}
