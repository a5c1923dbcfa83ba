using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.Tests
{
	/// <summary>
	/// A designer host as the IDE gives it: a DesignSurface whose IUIService records the dialogs
	/// the designers open (and closes them with Cancel), and a property grid's context for one
	/// property of a component on it.
	/// </summary>
	class DesignHost : IDisposable
	{
		public readonly DesignSurface Surface;
		public readonly ArrayList Dialogs = new ArrayList();
		/// <summary>The IDE's services behind the surface; a test adds what the IDE would also give.</summary>
		public readonly ServiceContainer Services = new ServiceContainer();
		/// <summary>Shows the dialogs the designers open, modally, instead of cancelling them.</summary>
		public bool ShowDialogs;

		public DesignHost()
		{
			var services = Services;
			services.AddService(typeof(IUIService), new RecordingUIService(this));
			services.AddService(typeof(INameCreationService), new NameCreationService());
			Surface = new DesignSurface(services);
			Surface.BeginLoad(typeof(UserControl));
		}

		public IDesignerHost Host
		{
			get { return (IDesignerHost)Surface.GetService(typeof(IDesignerHost)); }
		}

		public T Create<T>() where T : IComponent
		{
			return (T)Host.CreateComponent(typeof(T));
		}

		/// <summary>Drops a component from the toolbox: the designer's InitializeNewComponent runs.</summary>
		public IComponent Drop(Type type)
		{
			return new System.Drawing.Design.ToolboxItem(type).CreateComponents(Host, new Hashtable())[0];
		}

		public void Dispose()
		{
			Surface.Dispose();
		}

		/// <summary>Names a new component as the IDE does: "adxieMenuItem1" for the first ADXIEMenuItem.</summary>
		internal class NameCreationService : INameCreationService
		{
			public string CreateName(IContainer container, Type dataType)
			{
				string stem = dataType.Name.StartsWith("ADXIE") ? "adxie" + dataType.Name.Substring(5) : char.ToLower(dataType.Name[0]) + dataType.Name.Substring(1);
				int n = 1;
				while (container != null && container.Components[stem + n] != null) n++;
				return stem + n;
			}
			public bool IsValidName(string name) { return true; }
			public void ValidateName(string name) { }
		}

		class RecordingUIService : IUIService
		{
			private DesignHost host;
			public RecordingUIService(DesignHost host) { this.host = host; }
			public IDictionary Styles { get { return new Hashtable(); } }
			public DialogResult ShowDialog(Form form) { host.Dialogs.Add(form); return host.ShowDialogs ? form.ShowDialog() : DialogResult.Cancel; }
			public bool CanShowComponentEditor(object component) { return false; }
			public IWin32Window GetDialogOwnerWindow() { return null; }
			public void SetUIDirty() { }
			public bool ShowComponentEditor(object component, IWin32Window parent) { return false; }
			public void ShowError(string message) { }
			public void ShowError(Exception ex) { }
			public void ShowError(Exception ex, string message) { }
			public void ShowMessage(string message) { }
			public void ShowMessage(string message, string caption) { }
			public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons) { return DialogResult.OK; }
			public bool ShowToolWindow(Guid toolWindow) { return false; }
		}
	}

	/// <summary>What the property grid hands a converter or editor for one property of a component.</summary>
	class GridContext : ITypeDescriptorContext, IWindowsFormsEditorService
	{
		private object instance;
		private PropertyDescriptor property;
		private IServiceProvider services;
		/// <summary>Plays the user on a drop-down the editor shows.</summary>
		public Action<Control> OnDropDown;
		/// <summary>Sees a dialog the editor opens; the dialog is then cancelled.</summary>
		public Action<Form> OnDialog;
		/// <summary>Shows the dialog modally instead of cancelling it.</summary>
		public bool ShowDialogs;

		public GridContext(object instance, string propertyName, IServiceProvider services)
		{
			this.instance = instance;
			this.property = TypeDescriptor.GetProperties(instance)[propertyName];
			this.services = services;
		}

		public TypeConverter Converter { get { return property.Converter; } }
		public System.Drawing.Design.UITypeEditor Editor { get { return (System.Drawing.Design.UITypeEditor)property.GetEditor(typeof(System.Drawing.Design.UITypeEditor)); } }
		public string Text { get { return Converter.ConvertToString(this, property.GetValue(instance)); } }
		public void SetText(string text) { property.SetValue(instance, Converter.ConvertFromString(this, text)); }
		public object Edit() { object value = Editor.EditValue(this, this, property.GetValue(instance)); property.SetValue(instance, value); return value; }

		public IContainer Container { get { return null; } }
		public object Instance { get { return instance; } }
		public PropertyDescriptor PropertyDescriptor { get { return property; } }
		public bool OnComponentChanging() { return true; }
		public void OnComponentChanged() { }
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IWindowsFormsEditorService)) return this;
			return services != null ? services.GetService(serviceType) : null;
		}
		public void CloseDropDown() { }
		public void DropDownControl(Control control) { if (OnDropDown != null) OnDropDown(control); }
		public DialogResult ShowDialog(Form dialog) { if (OnDialog != null) OnDialog(dialog); return ShowDialogs ? dialog.ShowDialog() : DialogResult.Cancel; }
	}
}
