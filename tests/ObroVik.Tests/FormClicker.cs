using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.Tests
{
	/// <summary>
	/// Works the open forms the way a user does, from a WinForms timer on the test's thread (so it
	/// runs inside the modal loops of the dialogs the code under test shows): the steps run in turn,
	/// each once it finds its control on the topmost form. A message box is read and closed wherever
	/// it appears; its text goes to Messages.
	/// </summary>
	sealed class FormClicker : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		private readonly Queue<Func<Form, bool>> steps;
		private readonly Timer timer = new Timer();
		private readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

		public FormClicker(params Func<Form, bool>[] steps)
		{
			this.steps = new Queue<Func<Form, bool>>(steps);
			timer.Interval = 200;
			timer.Tick += delegate { Tick(); };
			timer.Start();
		}

		/// <summary>A step that clicks the enabled, visible control with this text (a button or a radio button).</summary>
		public static Func<Form, bool> Click(string text)
		{
			return form =>
			{
				Control control = Find(form, text);
				if (control == null || !control.Enabled || !control.Visible) return false;
				if (control is RadioButton) ((RadioButton)control).PerformClick();
				else ((Button)control).PerformClick();
				return true;
			};
		}

		/// <summary>A step that checks the item with this text in the visible checked list of the form.</summary>
		public static Func<Form, bool> Check(string item)
		{
			return form =>
			{
				CheckedListBox list = FindList(form);
				if (list == null || list.Items.IndexOf(item) < 0) return false;
				list.SetItemChecked(list.Items.IndexOf(item), true);
				return true;
			};
		}

		private static CheckedListBox FindList(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				if (child is CheckedListBox && child.Visible) return (CheckedListBox)child;
				CheckedListBox found = FindList(child);
				if (found != null) return found;
			}
			return null;
		}

		private void Tick()
		{
			Form top = null;
			foreach (Form form in Application.OpenForms)
				if (form.Visible) top = form;
			if (top == null) return;
			if (watch.Elapsed.TotalSeconds > 30)
			{
				// A step that never finds its control would leave the dialog waiting for ever.
				Messages.Add("Timed out on " + top.Text);
				top.Close();
			}
			else if (top.GetType().Name.Contains("MessageBox") || top.GetType() == typeof(Form))
			{
				Messages.Add(ReadMessage(top));
				top.Close();
			}
			else if (steps.Count > 0 && steps.Peek()(top))
				steps.Dequeue();
		}

		private static Control Find(Control parent, string text)
		{
			foreach (Control child in parent.Controls)
			{
				if (child.Text == text) return child;
				Control found = Find(child, text);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>The texts a message box form holds (Mono keeps its text in a field, not a control).</summary>
		private static string ReadMessage(Form box)
		{
			string text = box.Text;
			for (Type t = box.GetType(); t != typeof(Form); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (field.FieldType == typeof(string)) text += "|" + field.GetValue(box);
			foreach (Control control in box.Controls)
				text += "|" + control.Text;
			return text;
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
