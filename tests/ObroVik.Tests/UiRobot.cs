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
		readonly List<Func<Form, bool>> steps = new List<Func<Form, bool>>();
		readonly HashSet<Form> done = new HashSet<Form>();
		System.Windows.Forms.Timer timer;

		/// <summary>Adds a step: when a form of that type is open (and not yet handled), act on it.</summary>
		public UiRobot On<T>(Action<T> act) where T : Form
		{
			steps.Add(f => { var t = f as T; if (t == null) return false; act(t); return true; });
			return this;
		}

		/// <summary>Adds a step for a dialog recognised by its title (file dialogs, message boxes).</summary>
		public UiRobot OnTitle(string title, Action<Form> act)
		{
			steps.Add(f => { if (f.Text != title) return false; act(f); return true; });
			return this;
		}

		public int Remaining { get { return steps.Count; } }

		/// <summary>Runs the body on an STA thread with the robot's timer pumping through modal loops.</summary>
		public void Run(Action body)
		{
			Exception failure = null;
			var thread = new Thread(() =>
			{
				timer = new System.Windows.Forms.Timer { Interval = 150 };
				timer.Tick += (s, e) => Tick();
				timer.Start();
				try { body(); }
				catch (Exception ex) { failure = ex; }
				finally { timer.Stop(); timer.Dispose(); }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			if (!thread.Join(120000)) throw new TimeoutException("the dialog did not close");
			if (failure != null) throw new Exception("UI body failed", failure);
		}

		void Tick()
		{
			if (steps.Count == 0) return;
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (done.Contains(form) || !form.Visible) continue;
				if (steps[0](form)) { done.Add(form); steps.RemoveAt(0); return; }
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

		/// <summary>Answers a file dialog: types the path in its file name box and clicks Open or Save.</summary>
		public static void ChooseFile(Form dialog, string path)
		{
			All<ComboBox>(dialog).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
			All<Button>(dialog).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
		}
	}
}
