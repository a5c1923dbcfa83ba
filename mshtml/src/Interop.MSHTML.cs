/*
 * Maps background-position keywords to integer codes and routes control-element events to optional
 * delegates. Each event method on the sink helper reads one delegate field. When the field is set,
 * the method passes the event object through unchanged. When it is null, void methods do nothing
 * and bool methods return false. The constructor clears the cookie and every delegate, so a new
 * helper forwards nothing until a delegate is assigned.
 */
namespace mshtml {
    using System.Runtime.InteropServices;
    
    /// <remarks>
    /// This enum defines values for the X-coordinate positions of the background image.
    /// </remarks>
    public enum _styleBackgroundPositionX {
        /// <summary>
        /// NotSet is zero, the default for any enum, so a field of this type that was never
        /// assigned reads as not set rather than as left.
        /// </summary>
        styleBackgroundPositionXNotSet = 0,
        /// <summary>
        /// Left, center and right run from 1 to 3 in screen order, so comparing two values
        /// numerically matches their horizontal order.
        /// </summary>
        styleBackgroundPositionXLeft = 1,
        styleBackgroundPositionXCenter = 2,
        styleBackgroundPositionXRight = 3,
        /// <summary>
        /// This equals int.MaxValue (2,147,483,647), the top of the Int32 range behind the enum. It
        /// names no position, and a range check of 1 to 3 leaves it out.
        /// </summary>
        styleBackgroundPositionX_Max = 2147483647,
    }

    /// <remarks>
    /// This enum defines values for the vertical positions of a background image.
    /// </remarks>
    public enum _styleBackgroundPositionY {
        /// <summary>
        /// Zero again means not set, the same convention as the horizontal enum, so an unassigned
        /// vertical position is never read as top.
        /// </summary>
        styleBackgroundPositionYNotSet = 0,
        /// <summary>
        /// Top, center and bottom run from 1 to 3 downward, so a larger value always means a lower
        /// position.
        /// </summary>
        styleBackgroundPositionYTop = 1,
        styleBackgroundPositionYCenter = 2,
        styleBackgroundPositionYBottom = 3,
        /// <summary>
        /// Also int.MaxValue, far above the three real positions, so code testing for values 1 to 3
        /// never mistakes it for bottom.
        /// </summary>
        styleBackgroundPositionY_Max = 2147483647,
    }
    
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLControlElementEvents2_SinkHelper : HTMLControlElementEvents2 {
        
        /// <summary>
        /// Every void event method follows this shape. With the delegate set, the event object goes
        /// to it unchanged. With the delegate null, the call returns at once, so an unhandled
        /// drag-leave has no effect at all.
        /// </summary>
        public void ondragleave(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragleaveDelegate != null)) {
                this.m_ondragleaveDelegate(a);
            }
        }
        
        /// <summary>
        /// Every bool event method returns its delegate's answer as its own. For example, a drop
        /// with m_ondropDelegate set to a handler returning true yields true. The same drop with
        /// the field null falls through and yields false.
        /// </summary>
        public bool ondrop(mshtml.IHTMLEventObj a) {
            if ((this.m_ondropDelegate != null)) {
				// Returning inside the branch means the false below is reached only when no
				// handler is attached, so it never overrides a handler's answer.
				return this.m_ondropDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Cut, copy and paste each come as a pair with separate delegates. Assigning only the cut
        /// handler leaves this before-cut method answering false.
        /// </summary>
        public bool onbeforecut(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforecutDelegate != null)) {
				return this.m_onbeforecutDelegate(a);
            }
			
			return false;
        }
        
        public bool oncut(mshtml.IHTMLEventObj a) {
            if ((this.m_oncutDelegate != null)) {
				return this.m_oncutDelegate(a);
            }
			
			return false;
        }
        
        public bool onbeforecopy(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforecopyDelegate != null)) {
				return this.m_onbeforecopyDelegate(a);
            }
			
			return false;
        }
        
        public bool oncopy(mshtml.IHTMLEventObj a) {
            if ((this.m_oncopyDelegate != null)) {
				return this.m_oncopyDelegate(a);
            }
			
			return false;
        }
        
        public bool onbeforepaste(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforepasteDelegate != null)) {
				return this.m_onbeforepasteDelegate(a);
            }
			
			return false;
        }
        
        public bool onpaste(mshtml.IHTMLEventObj a) {
            if ((this.m_onpasteDelegate != null)) {
				return this.m_onpasteDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Like the other bool methods, a context menu with no handler reports false. Only an
        /// attached delegate can make it report true.
        /// </summary>
        public bool oncontextmenu(mshtml.IHTMLEventObj a) {
            if ((this.m_oncontextmenuDelegate != null)) {
				return this.m_oncontextmenuDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Row deletion, row insertion and cell change are void, so any value a handler computes is
        /// not passed back to the caller.
        /// </summary>
        public void onrowsdelete(mshtml.IHTMLEventObj a) {
            if ((this.m_onrowsdeleteDelegate != null)) {
                this.m_onrowsdeleteDelegate(a);
            }
        }
        
        public void onrowsinserted(mshtml.IHTMLEventObj a) {
            if ((this.m_onrowsinsertedDelegate != null)) {
                this.m_onrowsinsertedDelegate(a);
            }
        }
        
        public void oncellchange(mshtml.IHTMLEventObj a) {
            if ((this.m_oncellchangeDelegate != null)) {
                this.m_oncellchangeDelegate(a);
            }
        }
        
        /// <summary>
        /// The ready-state change is forwarded with the same event object the caller supplied. The
        /// helper neither reads nor alters it.
        /// </summary>
        public void onreadystatechange(mshtml.IHTMLEventObj a) {
            if ((this.m_onreadystatechangeDelegate != null)) {
                this.m_onreadystatechangeDelegate(a);
            }
        }
        
        public void onlayoutcomplete(mshtml.IHTMLEventObj a) {
            if ((this.m_onlayoutcompleteDelegate != null)) {
                this.m_onlayoutcompleteDelegate(a);
            }
        }
        
        public void onpage(mshtml.IHTMLEventObj a) {
            if ((this.m_onpageDelegate != null)) {
                this.m_onpageDelegate(a);
            }
        }
        
        /// <summary>
        /// Mouse enter and leave use their own delegates, separate from mouse over and out further
        /// below. A handler on one pair does not receive events from the other.
        /// </summary>
        public void onmouseenter(mshtml.IHTMLEventObj a) {
            if ((this.m_onmouseenterDelegate != null)) {
                this.m_onmouseenterDelegate(a);
            }
        }
        
        public void onmouseleave(mshtml.IHTMLEventObj a) {
            if ((this.m_onmouseleaveDelegate != null)) {
                this.m_onmouseleaveDelegate(a);
            }
        }
        
        /// <summary>
        /// Activate and deactivate are void, while their before-variants further down return bool.
        /// Only the before-variants can pass a handler's answer back.
        /// </summary>
        public void onactivate(mshtml.IHTMLEventObj a) {
            if ((this.m_onactivateDelegate != null)) {
                this.m_onactivateDelegate(a);
            }
        }
        
        public void ondeactivate(mshtml.IHTMLEventObj a) {
            if ((this.m_ondeactivateDelegate != null)) {
                this.m_ondeactivateDelegate(a);
            }
        }
        
        /// <summary>
        /// With no delegate this returns false, the same fallback as the before-activate method
        /// that follows.
        /// </summary>
        public bool onbeforedeactivate(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforedeactivateDelegate != null)) {
				return this.m_onbeforedeactivateDelegate(a);
            }
			
			return false;
        }
        
        public bool onbeforeactivate(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforeactivateDelegate != null)) {
				return this.m_onbeforeactivateDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Focus-in and focus-out are separate from the plain focus and blur methods near the end.
        /// Each of the four has its own delegate field.
        /// </summary>
        public void onfocusin(mshtml.IHTMLEventObj a) {
            if ((this.m_onfocusinDelegate != null)) {
                this.m_onfocusinDelegate(a);
            }
        }
        
        public void onfocusout(mshtml.IHTMLEventObj a) {
            if ((this.m_onfocusoutDelegate != null)) {
                this.m_onfocusoutDelegate(a);
            }
        }
        
        public void onmove(mshtml.IHTMLEventObj a) {
            if ((this.m_onmoveDelegate != null)) {
                this.m_onmoveDelegate(a);
            }
        }
        
        /// <summary>
        /// Control selection returns the handler's bool. With no handler it answers false.
        /// </summary>
        public bool oncontrolselect(mshtml.IHTMLEventObj a) {
            if ((this.m_oncontrolselectDelegate != null)) {
				return this.m_oncontrolselectDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Of the three move methods, only the start of a move returns a value. Move and move-end
        /// are void.
        /// </summary>
        public bool onmovestart(mshtml.IHTMLEventObj a) {
            if ((this.m_onmovestartDelegate != null)) {
				return this.m_onmovestartDelegate(a);
            }
			
			return false;
        }
        
        public void onmoveend(mshtml.IHTMLEventObj a) {
            if ((this.m_onmoveendDelegate != null)) {
                this.m_onmoveendDelegate(a);
            }
        }
        
        /// <summary>
        /// Resizing splits the same way as moving. This start method returns bool, while resize-end
        /// and resize are void.
        /// </summary>
        public bool onresizestart(mshtml.IHTMLEventObj a) {
            if ((this.m_onresizestartDelegate != null)) {
				return this.m_onresizestartDelegate(a);
            }
			
			return false;
        }
        
        public void onresizeend(mshtml.IHTMLEventObj a) {
            if ((this.m_onresizeendDelegate != null)) {
                this.m_onresizeendDelegate(a);
            }
        }
        
        /// <summary>
        /// The mouse wheel forwards the handler's result or, unhandled, returns false.
        /// </summary>
        public bool onmousewheel(mshtml.IHTMLEventObj a) {
            if ((this.m_onmousewheelDelegate != null)) {
				return this.m_onmousewheelDelegate(a);
            }
			
			return false;
        }
        
        public bool onhelp(mshtml.IHTMLEventObj a) {
            if ((this.m_onhelpDelegate != null)) {
				return this.m_onhelpDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Click and double-click are bool. Mouse down and mouse up below are void, so only these
        /// two can report a handler's answer.
        /// </summary>
        public bool onclick(mshtml.IHTMLEventObj a) {
            if ((this.m_onclickDelegate != null)) {
				return this.m_onclickDelegate(a);
            }
			
			return false;
        }
        
        public bool ondblclick(mshtml.IHTMLEventObj a) {
            if ((this.m_ondblclickDelegate != null)) {
				return this.m_ondblclickDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Key press is the only bool method among the three key events. Key down and key up
        /// discard any result.
        /// </summary>
        public bool onkeypress(mshtml.IHTMLEventObj a) {
            if ((this.m_onkeypressDelegate != null)) {
				return this.m_onkeypressDelegate(a);
            }
			
			return false;
        }
        
        public void onkeydown(mshtml.IHTMLEventObj a) {
            if ((this.m_onkeydownDelegate != null)) {
                this.m_onkeydownDelegate(a);
            }
        }
        
        public void onkeyup(mshtml.IHTMLEventObj a) {
            if ((this.m_onkeyupDelegate != null)) {
                this.m_onkeyupDelegate(a);
            }
        }
        
        /// <summary>
        /// Mouse out and over, move, down and up are all void and differ only in which delegate
        /// they read.
        /// </summary>
        public void onmouseout(mshtml.IHTMLEventObj a) {
            if ((this.m_onmouseoutDelegate != null)) {
                this.m_onmouseoutDelegate(a);
            }
        }
        
        public void onmouseover(mshtml.IHTMLEventObj a) {
            if ((this.m_onmouseoverDelegate != null)) {
                this.m_onmouseoverDelegate(a);
            }
        }
        
        public void onmousemove(mshtml.IHTMLEventObj a) {
            if ((this.m_onmousemoveDelegate != null)) {
                this.m_onmousemoveDelegate(a);
            }
        }
        
        public void onmousedown(mshtml.IHTMLEventObj a) {
            if ((this.m_onmousedownDelegate != null)) {
                this.m_onmousedownDelegate(a);
            }
        }
        
        public void onmouseup(mshtml.IHTMLEventObj a) {
            if ((this.m_onmouseupDelegate != null)) {
                this.m_onmouseupDelegate(a);
            }
        }
        
        /// <summary>
        /// Select-start returns the handler's answer, or false when no handler is set.
        /// </summary>
        public bool onselectstart(mshtml.IHTMLEventObj a) {
            if ((this.m_onselectstartDelegate != null)) {
				return this.m_onselectstartDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// The filter change is forwarded without a return value.
        /// </summary>
        public void onfilterchange(mshtml.IHTMLEventObj a) {
            if ((this.m_onfilterchangeDelegate != null)) {
                this.m_onfilterchangeDelegate(a);
            }
        }
        
        /// <summary>
        /// Drag start is bool, along with drag, drag-enter and drag-over further down. Drag-end and
        /// drag-leave are void.
        /// </summary>
        public bool ondragstart(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragstartDelegate != null)) {
				return this.m_ondragstartDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// The update trio splits: before-update and error-update return bool, while after-update
        /// is void.
        /// </summary>
        public bool onbeforeupdate(mshtml.IHTMLEventObj a) {
            if ((this.m_onbeforeupdateDelegate != null)) {
				return this.m_onbeforeupdateDelegate(a);
            }
			
			return false;
        }
        
        public void onafterupdate(mshtml.IHTMLEventObj a) {
            if ((this.m_onafterupdateDelegate != null)) {
                this.m_onafterupdateDelegate(a);
            }
        }
        
        public bool onerrorupdate(mshtml.IHTMLEventObj a) {
            if ((this.m_onerrorupdateDelegate != null)) {
				return this.m_onerrorupdateDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Row exit returns bool and row enter is void, so only leaving a row can report a
        /// handler's answer.
        /// </summary>
        public bool onrowexit(mshtml.IHTMLEventObj a) {
            if ((this.m_onrowexitDelegate != null)) {
				return this.m_onrowexitDelegate(a);
            }
			
			return false;
        }
        
        public void onrowenter(mshtml.IHTMLEventObj a) {
            if ((this.m_onrowenterDelegate != null)) {
                this.m_onrowenterDelegate(a);
            }
        }
        
        /// <summary>
        /// The three dataset methods are void. They forward the event object and nothing more.
        /// </summary>
        public void ondatasetchanged(mshtml.IHTMLEventObj a) {
            if ((this.m_ondatasetchangedDelegate != null)) {
                this.m_ondatasetchangedDelegate(a);
            }
        }
        
        public void ondataavailable(mshtml.IHTMLEventObj a) {
            if ((this.m_ondataavailableDelegate != null)) {
                this.m_ondataavailableDelegate(a);
            }
        }
        
        public void ondatasetcomplete(mshtml.IHTMLEventObj a) {
            if ((this.m_ondatasetcompleteDelegate != null)) {
                this.m_ondatasetcompleteDelegate(a);
            }
        }
        
        public void onlosecapture(mshtml.IHTMLEventObj a) {
            if ((this.m_onlosecaptureDelegate != null)) {
                this.m_onlosecaptureDelegate(a);
            }
        }
        
        /// <summary>
        /// Property changes are forwarded the same way. The helper does not inspect which property
        /// the event object describes.
        /// </summary>
        public void onpropertychange(mshtml.IHTMLEventObj a) {
            if ((this.m_onpropertychangeDelegate != null)) {
                this.m_onpropertychangeDelegate(a);
            }
        }
        
        /// <summary>
        /// Scroll, focus, blur and resize are void pass-throughs, each gated on its own field.
        /// </summary>
        public void onscroll(mshtml.IHTMLEventObj a) {
            if ((this.m_onscrollDelegate != null)) {
                this.m_onscrollDelegate(a);
            }
        }
        
        public void onfocus(mshtml.IHTMLEventObj a) {
            if ((this.m_onfocusDelegate != null)) {
                this.m_onfocusDelegate(a);
            }
        }
        
        public void onblur(mshtml.IHTMLEventObj a) {
            if ((this.m_onblurDelegate != null)) {
                this.m_onblurDelegate(a);
            }
        }
        
        public void onresize(mshtml.IHTMLEventObj a) {
            if ((this.m_onresizeDelegate != null)) {
                this.m_onresizeDelegate(a);
            }
        }
        
        /// <summary>
        /// Drag returns the handler's bool or false, the same fallback used by every other bool
        /// method here.
        /// </summary>
        public bool ondrag(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragDelegate != null)) {
				return this.m_ondragDelegate(a);
            }
			
			return false;
        }

        /// <summary>
        /// Drag-end is void, unlike drag and drag-start.
        /// </summary>
        public void ondragend(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragendDelegate != null)) {
                this.m_ondragendDelegate(a);
            }
        }
        
        public bool ondragenter(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragenterDelegate != null)) {
				return this.m_ondragenterDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Drag-over is the last event method and follows the bool pattern: the handler's answer if
        /// set, otherwise false.
        /// </summary>
        public bool ondragover(mshtml.IHTMLEventObj a) {
            if ((this.m_ondragoverDelegate != null)) {
				return this.m_ondragoverDelegate(a);
            }
			
			return false;
        }
        
        /// <summary>
        /// Internal access limits creation to code in this assembly. The C# access modifier alone
        /// enforces this.
        /// </summary>
        internal HTMLControlElementEvents2_SinkHelper() 
                : base() {
            // The cookie starts at zero alongside the cleared delegates, giving each new helper
            // the same known starting state.
            this.m_dwCookie = 0;
            // Reference fields already default to null, so these assignments restate that state
            // explicitly. Because every method above checks its field for null, a new helper makes
            // each void event a no-op and each bool event answer false until a delegate is
            // assigned.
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
            // Drag-over is cleared last. A new event method keeps the same explicit starting state
            // only if its delegate field is also cleared here.
            this.m_ondragoverDelegate = null;
        }
    }
}
