using System;
using System.ComponentModel;

namespace ObroVik.IE.Design {
	/// <summary>
	/// The site of a collection editor's property grid: the grid's editors and converters get their
	/// services from the editing context (the designer host's).
	/// </summary>
	internal class PropertyGridSite : ISite {
		private IServiceProvider sp;
		private IComponent comp;
		private bool inGetService;

		public PropertyGridSite(IServiceProvider sp, IComponent comp) {
			this.sp = sp;
			this.comp = comp;
		}

		public IComponent Component {
			get { return comp; }
		}

		public IContainer Container {
			get { return null; }
		}

		public bool DesignMode {
			get { return false; }
		}

		public string Name {
			get { return null; }
			set { }
		}

		public object GetService(Type t) {
			// The context may ask the grid back; a nested request for the same service ends here.
			if (!inGetService && sp != null) {
				try {
					inGetService = true;
					return sp.GetService(t);
				}
				finally {
					inGetService = false;
				}
			}
			return null;
		}
	}
}
