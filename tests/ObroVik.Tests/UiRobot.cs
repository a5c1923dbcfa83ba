using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ObroVik.Tests
{
	/// <summary>
	/// Plays the user for the product's dialogs: each step waits for a form that it recognises to
	/// open and then acts on it (types, clicks). Steps run in order, on the UI thread.
	/// </summary>
	class UiRobot
	{
		readonly List<Func<Form, Action>> steps = new List<Func<Form, Action>>();
		System.Windows.Forms.Timer timer;
		Exception stepFailure;
		string seen = "";

		/// <summary>Adds a step: when a form of that type is open (and ready, if a test is given), act on it.</summary>
		public UiRobot On<T>(Action<T> act, Func<T, bool> ready = null) where T : Form
		{
			steps.Add(f => { var t = f as T; if (t == null || (ready != null && !ready(t))) return null; return () => act(t); });
			return this;
		}

		/// <summary>Adds a step for a dialog recognised by its title (file dialogs, message boxes).</summary>
		public UiRobot OnTitle(string title, Action<Form> act)
		{
			steps.Add(f => { if (f.Text != title) return null; return () => act(f); });
			return this;
		}

		public int Remaining { get { return steps.Count; } }

		/// <summary>Runs the body on an STA thread with the robot's timer pumping through modal loops.</summary>
		public void Run(Action body)
		{
			Exception failure = null;
			var thread = new Thread(() =>
			{
				OwnSynchronizationContext();
				timer = new System.Windows.Forms.Timer { Interval = 150 };
				timer.Tick += (s, e) => Tick();
				timer.Start();
				try { body(); }
				catch (Exception ex) { failure = ex; }
				finally { timer.Stop(); timer.Dispose(); }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			if (!thread.Join(60000))
				throw new TimeoutException("the dialog did not close; steps left: " + steps.Count + "; open: " + seen, stepFailure);
			if (stepFailure != null) throw new Exception("a UI step failed", stepFailure);
			if (failure != null) throw new Exception("UI body failed", failure);
		}

		/// <summary>
		/// Mono's Windows Forms posts to the UI thread (BackgroundWorker's completion among others)
		/// through one control made on the first thread that needed it; a program has one UI
		/// thread, the tests a new one for each run, so each run makes that control its own.
		/// </summary>
		static void OwnSynchronizationContext()
		{
			var field = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			if (field == null) return;
			var control = new Control();
			control.CreateControl();
			field.SetValue(null, control);
		}

		void Tick()
		{
			if (steps.Count == 0) return;
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				// A form under a modal dialog is disabled: only the dialog on top is acted on.
				if (!form.Visible || !form.Enabled) continue;
				if (!seen.Contains("[" + form.Text + "]")) seen += "[" + form.Text + "]";
				Action act = steps[0](form);
				if (act == null) continue;
				steps.RemoveAt(0);
				// The step runs after this tick, so that a dialog it opens does not stop the robot.
				form.BeginInvoke((Action)(() =>
				{
					try { act(); }
					catch (Exception ex) { stepFailure = ex; steps.Clear(); form.Close(); }
				}));
				return;
			}
		}

		public static IEnumerable<T> All<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T) yield return (T)c;
				foreach (T inner in All<T>(c)) yield return inner;
			}
		}

		public static T Named<T>(Control parent, string name) where T : Control
		{
			return All<T>(parent).First(c => c.Name == name);
		}

		public static void Click(Control parent, string text)
		{
			All<Button>(parent).First(b => b.Text.Replace("&", "") == text).PerformClick();
		}

		/// <summary>A message box's text: its labels', or, as Mono's message box draws its text, the field that keeps it.</summary>
		public static string MessageText(Form box)
		{
			string text = string.Join("|", All<Label>(box).Select(c => c.Text));
			if (text.Length > 0) return text;
			var field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return field != null ? (string)field.GetValue(box) : box.Text;
		}

		/// <summary>
		/// Picks an item of a drop-down list as a mouse click does in Mono's Windows Forms: the list
		/// drops down, and the button is released over the item's row in it (Mono then selects the item,
		/// raising SelectedIndexChanged, and commits it, raising SelectionChangeCommitted).
		/// </summary>
		public static void Pick(ComboBox combo, string item)
		{
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			combo.DroppedDown = true;
			object list = typeof(ComboBox).GetField("listbox_ctrl", flags).GetValue(combo);
			int top = (int)list.GetType().GetField("top_item", flags).GetValue(list);
			var row = (System.Drawing.Rectangle)list.GetType().GetMethod("GetItemDisplayRectangle", flags).Invoke(list, new object[] { combo.FindStringExact(item), top });
			list.GetType().GetMethod("OnMouseUp", flags).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, row.X + row.Width / 2, row.Y + row.Height / 2, 0) });
		}

		/// <summary>Answers a file dialog: types the path in its file name box and clicks Open or Save.</summary>
		public static void ChooseFile(Form dialog, string path)
		{
			All<ComboBox>(dialog).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
			All<Button>(dialog).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
		}
	}
}
