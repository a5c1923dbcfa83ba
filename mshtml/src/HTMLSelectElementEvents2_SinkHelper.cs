/*
 * Forwards incoming element events to optional handler delegates, one delegate field per event.
 * Each public method checks its own field and, if a handler is set, calls it with the event object
 * it was given. Void methods just call the handler. Bool methods return the handler's result, or
 * false when no handler is set, so the caller always gets an answer. The internal constructor
 * clears the cookie and every delegate field, so no event reaches a handler until one is assigned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace mshtml
{
	[TypeLibType( TypeLibTypeFlags.FHidden )]
	[ClassInterface( ClassInterfaceType.None )]
	public sealed partial class HTMLSelectElementEvents2_SinkHelper
	{
		/// <summary>
		/// The handler is optional. If the field is null the call does nothing and the event is
		/// dropped without error.
		/// </summary>
		public void ondragleave(IHTMLEventObj a)
		{
			if (this.m_ondragleaveDelegate != null)
			{
				// Calls every handler combined in the field, in order, and passes the event object
				// unchanged. An exception thrown by a handler propagates out of ondragleave to its
				// caller.
				this.m_ondragleaveDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Bool shape. With no handler the result is false. With a handler that returns true the
		/// result is true.
		/// </summary>
		public bool ondrop(IHTMLEventObj a)
		{
			// The && short-circuits, so a null field is never invoked and the method returns false
			// instead of throwing.
			return this.m_ondropDelegate != null && this.m_ondropDelegate(a);
		}

		/// <summary>
		/// If the field holds several combined handlers, each one runs in order, but only the last
		/// handler's return value becomes the result.
		/// </summary>
		public bool onbeforecut(IHTMLEventObj a)
		{
			return this.m_onbeforecutDelegate != null && this.m_onbeforecutDelegate(a);
		}

		public bool oncut(IHTMLEventObj a)
		{
			return this.m_oncutDelegate != null && this.m_oncutDelegate(a);
		}

		public bool onbeforecopy(IHTMLEventObj a)
		{
			return this.m_onbeforecopyDelegate != null && this.m_onbeforecopyDelegate(a);
		}

		public bool oncopy(IHTMLEventObj a)
		{
			return this.m_oncopyDelegate != null && this.m_oncopyDelegate(a);
		}

		public bool onbeforepaste(IHTMLEventObj a)
		{
			return this.m_onbeforepasteDelegate != null && this.m_onbeforepasteDelegate(a);
		}

		public bool onpaste(IHTMLEventObj a)
		{
			return this.m_onpasteDelegate != null && this.m_onpasteDelegate(a);
		}

		/// <summary>
		/// False has two meanings here: a handler returned false, or no handler is attached.
		/// Callers cannot tell the two apart from the result alone.
		/// </summary>
		public bool oncontextmenu(IHTMLEventObj a)
		{
			return this.m_oncontextmenuDelegate != null && this.m_oncontextmenuDelegate(a);
		}

		/// <summary>
		/// Void shape. Nothing flows back to the caller, so a handler for this event cannot report
		/// a value the way the bool-returning methods can.
		/// </summary>
		public void onrowsdelete(IHTMLEventObj a)
		{
			if (this.m_onrowsdeleteDelegate != null)
			{
				this.m_onrowsdeleteDelegate(a);
				return;
			}
		}

		public void onrowsinserted(IHTMLEventObj a)
		{
			if (this.m_onrowsinsertedDelegate != null)
			{
				this.m_onrowsinsertedDelegate(a);
				return;
			}
		}

		public void oncellchange(IHTMLEventObj a)
		{
			if (this.m_oncellchangeDelegate != null)
			{
				this.m_oncellchangeDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Same null-checked forwarding as ondragleave. The event object passes through unread by
		/// this class, so its contents depend only on the caller and the handler.
		/// </summary>
		public void onreadystatechange(IHTMLEventObj a)
		{
			if (this.m_onreadystatechangeDelegate != null)
			{
				this.m_onreadystatechangeDelegate(a);
				return;
			}
		}

		public void onlayoutcomplete(IHTMLEventObj a)
		{
			if (this.m_onlayoutcompleteDelegate != null)
			{
				this.m_onlayoutcompleteDelegate(a);
				return;
			}
		}

		public void onpage(IHTMLEventObj a)
		{
			if (this.m_onpageDelegate != null)
			{
				this.m_onpageDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Each event has its own field. Setting the handler for onmouseenter has no effect on
		/// onmouseleave or any other method.
		/// </summary>
		public void onmouseenter(IHTMLEventObj a)
		{
			if (this.m_onmouseenterDelegate != null)
			{
				this.m_onmouseenterDelegate(a);
				return;
			}
		}

		public void onmouseleave(IHTMLEventObj a)
		{
			if (this.m_onmouseleaveDelegate != null)
			{
				this.m_onmouseleaveDelegate(a);
				return;
			}
		}

		public void onactivate(IHTMLEventObj a)
		{
			if (this.m_onactivateDelegate != null)
			{
				this.m_onactivateDelegate(a);
				return;
			}
		}

		public void ondeactivate(IHTMLEventObj a)
		{
			if (this.m_ondeactivateDelegate != null)
			{
				this.m_ondeactivateDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Returns the handler's result directly, with no inversion or defaulting beyond false for
		/// a missing handler.
		/// </summary>
		public bool onbeforedeactivate(IHTMLEventObj a)
		{
			return this.m_onbeforedeactivateDelegate != null && this.m_onbeforedeactivateDelegate(a);
		}

		public bool onbeforeactivate(IHTMLEventObj a)
		{
			return this.m_onbeforeactivateDelegate != null && this.m_onbeforeactivateDelegate(a);
		}

		public void onfocusin(IHTMLEventObj a)
		{
			if (this.m_onfocusinDelegate != null)
			{
				this.m_onfocusinDelegate(a);
				return;
			}
		}

		public void onfocusout(IHTMLEventObj a)
		{
			if (this.m_onfocusoutDelegate != null)
			{
				this.m_onfocusoutDelegate(a);
				return;
			}
		}

		public void onmove(IHTMLEventObj a)
		{
			if (this.m_onmoveDelegate != null)
			{
				this.m_onmoveDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Example: a handler that returns false makes this method return false, the same value a
		/// missing handler gives.
		/// </summary>
		public bool oncontrolselect(IHTMLEventObj a)
		{
			return this.m_oncontrolselectDelegate != null && this.m_oncontrolselectDelegate(a);
		}

		public bool onmovestart(IHTMLEventObj a)
		{
			return this.m_onmovestartDelegate != null && this.m_onmovestartDelegate(a);
		}

		public void onmoveend(IHTMLEventObj a)
		{
			if (this.m_onmoveendDelegate != null)
			{
				this.m_onmoveendDelegate(a);
				return;
			}
		}

		public bool onresizestart(IHTMLEventObj a)
		{
			return this.m_onresizestartDelegate != null && this.m_onresizestartDelegate(a);
		}

		public void onresizeend(IHTMLEventObj a)
		{
			if (this.m_onresizeendDelegate != null)
			{
				this.m_onresizeendDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Each call is forwarded exactly once, and nothing is kept between calls.
		/// </summary>
		public bool onmousewheel(IHTMLEventObj a)
		{
			return this.m_onmousewheelDelegate != null && this.m_onmousewheelDelegate(a);
		}

		/// <summary>
		/// The handler for onchange receives the same object the caller passed in, with no copy or
		/// wrapping by this method.
		/// </summary>
		public void onchange(IHTMLEventObj a)
		{
			if (this.m_onchangeDelegate != null)
			{
				this.m_onchangeDelegate(a);
				return;
			}
		}

		public bool onhelp(IHTMLEventObj a)
		{
			return this.m_onhelpDelegate != null && this.m_onhelpDelegate(a);
		}

		/// <summary>
		/// Trace: with m_onclickDelegate null the left operand is false and onclick returns false.
		/// After a handler returning true is stored, both operands are evaluated and onclick
		/// returns true.
		/// </summary>
		public bool onclick(IHTMLEventObj a)
		{
			return this.m_onclickDelegate != null && this.m_onclickDelegate(a);
		}

		public bool ondblclick(IHTMLEventObj a)
		{
			return this.m_ondblclickDelegate != null && this.m_ondblclickDelegate(a);
		}

		public bool onkeypress(IHTMLEventObj a)
		{
			return this.m_onkeypressDelegate != null && this.m_onkeypressDelegate(a);
		}

		/// <summary>
		/// Keyboard events split across shapes: onkeypress returns a bool, while onkeydown and
		/// onkeyup are void and return no result.
		/// </summary>
		public void onkeydown(IHTMLEventObj a)
		{
			if (this.m_onkeydownDelegate != null)
			{
				this.m_onkeydownDelegate(a);
				return;
			}
		}

		public void onkeyup(IHTMLEventObj a)
		{
			if (this.m_onkeyupDelegate != null)
			{
				this.m_onkeyupDelegate(a);
				return;
			}
		}

		public void onmouseout(IHTMLEventObj a)
		{
			if (this.m_onmouseoutDelegate != null)
			{
				this.m_onmouseoutDelegate(a);
				return;
			}
		}

		public void onmouseover(IHTMLEventObj a)
		{
			if (this.m_onmouseoverDelegate != null)
			{
				this.m_onmouseoverDelegate(a);
				return;
			}
		}

		public void onmousemove(IHTMLEventObj a)
		{
			if (this.m_onmousemoveDelegate != null)
			{
				this.m_onmousemoveDelegate(a);
				return;
			}
		}

		public void onmousedown(IHTMLEventObj a)
		{
			if (this.m_onmousedownDelegate != null)
			{
				this.m_onmousedownDelegate(a);
				return;
			}
		}

		public void onmouseup(IHTMLEventObj a)
		{
			if (this.m_onmouseupDelegate != null)
			{
				this.m_onmouseupDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Bool shape. Replacing the delegate in m_onselectstartDelegate changes the result of
		/// later calls only; earlier results are unaffected.
		/// </summary>
		public bool onselectstart(IHTMLEventObj a)
		{
			return this.m_onselectstartDelegate != null && this.m_onselectstartDelegate(a);
		}

		public void onfilterchange(IHTMLEventObj a)
		{
			if (this.m_onfilterchangeDelegate != null)
			{
				this.m_onfilterchangeDelegate(a);
				return;
			}
		}

		public bool ondragstart(IHTMLEventObj a)
		{
			return this.m_ondragstartDelegate != null && this.m_ondragstartDelegate(a);
		}

		public bool onbeforeupdate(IHTMLEventObj a)
		{
			return this.m_onbeforeupdateDelegate != null && this.m_onbeforeupdateDelegate(a);
		}

		public void onafterupdate(IHTMLEventObj a)
		{
			if (this.m_onafterupdateDelegate != null)
			{
				this.m_onafterupdateDelegate(a);
				return;
			}
		}

		/// <summary>
		/// If the handler throws, no value is returned and the exception reaches the caller instead
		/// of a false result.
		/// </summary>
		public bool onerrorupdate(IHTMLEventObj a)
		{
			return this.m_onerrorupdateDelegate != null && this.m_onerrorupdateDelegate(a);
		}

		public bool onrowexit(IHTMLEventObj a)
		{
			return this.m_onrowexitDelegate != null && this.m_onrowexitDelegate(a);
		}

		public void onrowenter(IHTMLEventObj a)
		{
			if (this.m_onrowenterDelegate != null)
			{
				this.m_onrowenterDelegate(a);
				return;
			}
		}

		public void ondatasetchanged(IHTMLEventObj a)
		{
			if (this.m_ondatasetchangedDelegate != null)
			{
				this.m_ondatasetchangedDelegate(a);
				return;
			}
		}

		public void ondataavailable(IHTMLEventObj a)
		{
			if (this.m_ondataavailableDelegate != null)
			{
				this.m_ondataavailableDelegate(a);
				return;
			}
		}

		public void ondatasetcomplete(IHTMLEventObj a)
		{
			if (this.m_ondatasetcompleteDelegate != null)
			{
				this.m_ondatasetcompleteDelegate(a);
				return;
			}
		}

		public void onlosecapture(IHTMLEventObj a)
		{
			if (this.m_onlosecaptureDelegate != null)
			{
				this.m_onlosecaptureDelegate(a);
				return;
			}
		}

		/// <summary>
		/// The field is read, checked and invoked within one call. A handler stored later is picked
		/// up by the next event.
		/// </summary>
		public void onpropertychange(IHTMLEventObj a)
		{
			if (this.m_onpropertychangeDelegate != null)
			{
				this.m_onpropertychangeDelegate(a);
				return;
			}
		}

		public void onscroll(IHTMLEventObj a)
		{
			if (this.m_onscrollDelegate != null)
			{
				this.m_onscrollDelegate(a);
				return;
			}
		}

		public void onfocus(IHTMLEventObj a)
		{
			if (this.m_onfocusDelegate != null)
			{
				this.m_onfocusDelegate(a);
				return;
			}
		}

		public void onblur(IHTMLEventObj a)
		{
			if (this.m_onblurDelegate != null)
			{
				this.m_onblurDelegate(a);
				return;
			}
		}

		public void onresize(IHTMLEventObj a)
		{
			if (this.m_onresizeDelegate != null)
			{
				this.m_onresizeDelegate(a);
				return;
			}
		}

		/// <summary>
		/// Only the drag events that return bool (ondrag, ondragenter, ondragover, ondragstart,
		/// ondrop) can pass a handler's answer back. ondragend and ondragleave cannot.
		/// </summary>
		public bool ondrag(IHTMLEventObj a)
		{
			return this.m_ondragDelegate != null && this.m_ondragDelegate(a);
		}

		public void ondragend(IHTMLEventObj a)
		{
			if (this.m_ondragendDelegate != null)
			{
				this.m_ondragendDelegate(a);
				return;
			}
		}

		public bool ondragenter(IHTMLEventObj a)
		{
			return this.m_ondragenterDelegate != null && this.m_ondragenterDelegate(a);
		}

		/// <summary>
		/// Same rule as ondragenter: no handler means false, otherwise the handler decides.
		/// </summary>
		public bool ondragover(IHTMLEventObj a)
		{
			return this.m_ondragoverDelegate != null && this.m_ondragoverDelegate(a);
		}

		/// <summary>
		/// Internal, so only code in the same assembly can create the helper. It starts with no
		/// handlers attached.
		/// </summary>
		internal HTMLSelectElementEvents2_SinkHelper()
		{
			// The cookie starts at 0. None of the forwarding methods above read or change it.
			this.m_dwCookie = 0;
			// These assignments restate the default null of reference fields, so every method
			// starts on its no-handler path: void events are ignored and bool events return false
			// until a delegate is stored.
			this.m_ondragleaveDelegate = null;
			this.m_ondropDelegate = null;
			this.m_onbeforecutDelegate = null;
			this.m_oncutDelegate = null;
			this.m_onbeforecopyDelegate = null;
			this.m_oncopyDelegate = null;
			this.m_onbeforepasteDelegate = null;
			this.m_onpasteDelegate = null;
			this.m_oncontextmenuDelegate = null;
			this.m_onrowsdeleteDelegate = null;
			this.m_onrowsinsertedDelegate = null;
			this.m_oncellchangeDelegate = null;
			this.m_onreadystatechangeDelegate = null;
			this.m_onlayoutcompleteDelegate = null;
			this.m_onpageDelegate = null;
			this.m_onmouseenterDelegate = null;
			this.m_onmouseleaveDelegate = null;
			this.m_onactivateDelegate = null;
			this.m_ondeactivateDelegate = null;
			this.m_onbeforedeactivateDelegate = null;
			this.m_onbeforeactivateDelegate = null;
			this.m_onfocusinDelegate = null;
			this.m_onfocusoutDelegate = null;
			this.m_onmoveDelegate = null;
			this.m_oncontrolselectDelegate = null;
			this.m_onmovestartDelegate = null;
			this.m_onmoveendDelegate = null;
			this.m_onresizestartDelegate = null;
			this.m_onresizeendDelegate = null;
			this.m_onmousewheelDelegate = null;
			this.m_onchangeDelegate = null;
			this.m_onhelpDelegate = null;
			this.m_onclickDelegate = null;
			this.m_ondblclickDelegate = null;
			this.m_onkeypressDelegate = null;
			this.m_onkeydownDelegate = null;
			this.m_onkeyupDelegate = null;
			this.m_onmouseoutDelegate = null;
			this.m_onmouseoverDelegate = null;
			this.m_onmousemoveDelegate = null;
			this.m_onmousedownDelegate = null;
			this.m_onmouseupDelegate = null;
			this.m_onselectstartDelegate = null;
			this.m_onfilterchangeDelegate = null;
			this.m_ondragstartDelegate = null;
			this.m_onbeforeupdateDelegate = null;
			this.m_onafterupdateDelegate = null;
			this.m_onerrorupdateDelegate = null;
			this.m_onrowexitDelegate = null;
			this.m_onrowenterDelegate = null;
			this.m_ondatasetchangedDelegate = null;
			this.m_ondataavailableDelegate = null;
			this.m_ondatasetcompleteDelegate = null;
			this.m_onlosecaptureDelegate = null;
			this.m_onpropertychangeDelegate = null;
			this.m_onscrollDelegate = null;
			this.m_onfocusDelegate = null;
			this.m_onblurDelegate = null;
			this.m_onresizeDelegate = null;
			this.m_ondragDelegate = null;
			this.m_ondragendDelegate = null;
			this.m_ondragenterDelegate = null;
			// A delegate field added for a new event belongs in this list too, with a matching
			// forwarding method above, so that every event's empty starting state stays explicit.
			this.m_ondragoverDelegate = null;
		}
	}
}
