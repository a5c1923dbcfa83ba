using System.Collections;

namespace ObroVik.Design
{
	/// <summary>
	/// The help panel of a root designer's visual designer: its links (by position, from 0) and
	/// what a click on one does.
	/// </summary>
	internal interface IHelpPanel
	{
		SortedList GetVerbs();
		void VisibleChanged(bool visible);
		void ExecuteVerb(int index);
	}
}
