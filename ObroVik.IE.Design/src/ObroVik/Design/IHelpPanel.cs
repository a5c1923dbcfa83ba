using System.Collections;

namespace ObroVik.Design
{
	/// <summary>
	/// A root designer's help panel: the visual designer shows its verbs as links (keys 0..n-1; an
	/// empty text takes its index but shows no link) and tells it when the panel shows or hides.
	/// </summary>
	public interface IHelpPanel
	{
		SortedList GetVerbs();
		void VisibleChanged(bool visible);
		void ExecuteVerb(int index);
	}
}
