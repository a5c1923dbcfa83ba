using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.Design
{
	/// <summary>
	/// Opens the editor of a component's property from a designer verb, the way the Properties
	/// window's "..." does: the editor gets this as its context and editor service, and a new value
	/// is set back through the property so the host records the change.
	/// </summary>
	internal class EditorServiceContext : IWindowsFormsEditorService, ITypeDescriptorContext
	{
		private ComponentDesigner designer;
		private PropertyDescriptor targetProperty;

		private EditorServiceContext(ComponentDesigner designer, PropertyDescriptor prop)
		{
			this.designer = designer;
			this.targetProperty = prop;
		}

		public static object EditValue(ComponentDesigner designer, object objectToChange, string propName)
		{
			// propName must name a property of objectToChange that has a UITypeEditor.
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(objectToChange)[propName];
			EditorServiceContext context = new EditorServiceContext(designer, descriptor);
			UITypeEditor editor = descriptor.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
			object value = descriptor.GetValue(objectToChange);
			object newValue = editor.EditValue(context, context, value);
			// This is a reference comparison. An editor that returns the same object it edited in
			// place causes no SetValue. Setting through the descriptor lets the host see the
			// change.
			if (newValue != value)
				descriptor.SetValue(objectToChange, newValue);
			return newValue;
		}

		private IComponentChangeService ChangeService
		{
			get { return GetService(typeof(IComponentChangeService)) as IComponentChangeService; }
		}

		public IContainer Container
		{
			get { return designer.Component.Site != null ? designer.Component.Site.Container : null; }
		}

		public object Instance
		{
			get { return designer.Component; }
		}

		public PropertyDescriptor PropertyDescriptor
		{
			get { return targetProperty; }
		}

		public bool OnComponentChanging()
		{
			if (ChangeService != null)
			{
				try
				{
					// A CheckoutException means the file could not be checked out. Returning false
					// tells the editor to leave the value unchanged.
					ChangeService.OnComponentChanging(designer.Component, targetProperty);
				}
				catch (CheckoutException)
				{
					return false;
				}
			}
			return true;
		}

		public void OnComponentChanged()
		{
			if (ChangeService != null)
				ChangeService.OnComponentChanged(designer.Component, targetProperty, null, null);
		}

		public object GetService(Type serviceType)
		{
			// Editors ask their context for these two services. Answering with this object routes
			// their dialogs through ShowDialog below.
			if (serviceType == typeof(ITypeDescriptorContext) || serviceType == typeof(IWindowsFormsEditorService))
				return this;
			if (designer.Component.Site != null)
				return designer.Component.Site.GetService(serviceType);
			return null;
		}

		public void CloseDropDown()
		{
		}

		public void DropDownControl(Control control)
		{
		}

		public DialogResult ShowDialog(Form dialog)
		{
			// IUIService shows the dialog parented to the IDE. Without it, the dialog is shown on
			// its own.
			IUIService uiService = GetService(typeof(IUIService)) as IUIService;
			if (uiService != null)
				return uiService.ShowDialog(dialog);
			return dialog.ShowDialog();
		}
	}
}
