/*
 * Implements the HTMLControlElementEvents2 interface by forwarding each event call to a matching
 * delegate field, passing the IHTMLEventObj argument on unchanged. Every handler first checks its
 * own delegate for null, so an event with no delegate assigned does nothing. Handlers that return
 * bool give back the delegate's result, or false when none is set. Void handlers report nothing
 * back. ClassInterfaceType.None means no class interface is generated, so COM clients reach the
 * object only through the interface it implements. The internal constructor starts every delegate
 * at null, so nothing is forwarded until delegates are assigned.
 */
namespace mshtml {
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLControlElementEvents2_SinkHelper : HTMLControlElementEvents2 {
        /// <summary>
        /// For void events, a null m_ondragleaveDelegate makes the call simply return. Otherwise
        /// the event object goes to the delegate and nothing is reported back to the caller.
        /// </summary>
        public  void ondragleave(IHTMLEventObj a) {
            if (m_ondragleaveDelegate != null) {
                this.m_ondragleaveDelegate(a);
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits. With no delegate the result is false and nothing is
        /// called. With one, the result is exactly what the delegate returns, so a delegate
        /// returning true makes ondrop return true.
        /// </summary>
        public  bool ondrop(IHTMLEventObj a) {
            return ((this.m_ondropDelegate != null) && this.m_ondropDelegate(a));
        }

        /// <summary>
        /// A caller gets false both when no delegate is set and when the delegate itself returns
        /// false, and cannot tell the two cases apart.
        /// </summary>
        public  bool onbeforecut(IHTMLEventObj a) {
            return ((this.m_onbeforecutDelegate != null) && this.m_onbeforecutDelegate(a));
        }

        /// <summary>
        /// If m_oncutDelegate holds several combined handlers, all of them run in order and the
        /// value returned is the last one's, per standard delegate invocation.
        /// </summary>
        public  bool oncut(IHTMLEventObj a) {
            return ((this.m_oncutDelegate != null) && this.m_oncutDelegate(a));
        }

        public  bool onbeforecopy(IHTMLEventObj a) {
            return ((this.m_onbeforecopyDelegate != null) && this.m_onbeforecopyDelegate(a));
        }

        public  bool oncopy(IHTMLEventObj a) {
            return ((this.m_oncopyDelegate != null) && this.m_oncopyDelegate(a));
        }

        public  bool onbeforepaste(IHTMLEventObj a) {
            return ((this.m_onbeforepasteDelegate != null) && this.m_onbeforepasteDelegate(a));
        }

        public  bool onpaste(IHTMLEventObj a) {
            return ((this.m_onpasteDelegate != null) && this.m_onpasteDelegate(a));
        }

        /// <summary>
        /// Exceptions thrown by the delegate are not caught here; they pass straight out to whoever
        /// raised the event.
        /// </summary>
        public  bool oncontextmenu(IHTMLEventObj a) {
            return ((this.m_oncontextmenuDelegate != null) && this.m_oncontextmenuDelegate(a));
        }

        /// <summary>
        /// Row and cell notifications are void, so any outcome of the delegate is discarded and the
        /// caller only learns that the call finished.
        /// </summary>
        public  void onrowsdelete(IHTMLEventObj a) {
            if (m_onrowsdeleteDelegate != null) {
                this.m_onrowsdeleteDelegate(a);
            }
        }

        public  void onrowsinserted(IHTMLEventObj a) {
            if (m_onrowsinsertedDelegate != null) {
                this.m_onrowsinsertedDelegate(a);
            }
        }

        public  void oncellchange(IHTMLEventObj a) {
            if (m_oncellchangeDelegate != null) {
                this.m_oncellchangeDelegate(a);
            }
        }

        public  void onreadystatechange(IHTMLEventObj a) {
            if (m_onreadystatechangeDelegate != null) {
                this.m_onreadystatechangeDelegate(a);
            }
        }

        public  void onlayoutcomplete(IHTMLEventObj a) {
            if (m_onlayoutcompleteDelegate != null) {
                this.m_onlayoutcompleteDelegate(a);
            }
        }

        public  void onpage(IHTMLEventObj a) {
            if (m_onpageDelegate != null) {
                this.m_onpageDelegate(a);
            }
        }

        /// <summary>
        /// Mouse enter, leave, over, out, move, down and up are all void here. Among mouse events
        /// only onmousewheel, onclick and ondblclick return a bool.
        /// </summary>
        public  void onmouseenter(IHTMLEventObj a) {
            if (m_onmouseenterDelegate != null) {
                this.m_onmouseenterDelegate(a);
            }
        }

        public  void onmouseleave(IHTMLEventObj a) {
            if (m_onmouseleaveDelegate != null) {
                this.m_onmouseleaveDelegate(a);
            }
        }

        public  void onactivate(IHTMLEventObj a) {
            if (m_onactivateDelegate != null) {
                this.m_onactivateDelegate(a);
            }
        }

        public  void ondeactivate(IHTMLEventObj a) {
            if (m_ondeactivateDelegate != null) {
                this.m_ondeactivateDelegate(a);
            }
        }

        /// <summary>
        /// Each handler reads only its own field, so assigning one delegate never changes what
        /// another event does or returns.
        /// </summary>
        public  bool onbeforedeactivate(IHTMLEventObj a) {
            return ((this.m_onbeforedeactivateDelegate != null) && this.m_onbeforedeactivateDelegate(a));
        }

        public  bool onbeforeactivate(IHTMLEventObj a) {
            return ((this.m_onbeforeactivateDelegate != null) && this.m_onbeforeactivateDelegate(a));
        }

        public  void onfocusin(IHTMLEventObj a) {
            if (m_onfocusinDelegate != null) {
                this.m_onfocusinDelegate(a);
            }
        }

        public  void onfocusout(IHTMLEventObj a) {
            if (m_onfocusoutDelegate != null) {
                this.m_onfocusoutDelegate(a);
            }
        }

        public  void onmove(IHTMLEventObj a) {
            if (m_onmoveDelegate != null) {
                this.m_onmoveDelegate(a);
            }
        }

        /// <summary>
        /// With no delegate set, the caller receives false for a control selection.
        /// </summary>
        public  bool oncontrolselect(IHTMLEventObj a) {
            return ((this.m_oncontrolselectDelegate != null) && this.m_oncontrolselectDelegate(a));
        }

        public  bool onmovestart(IHTMLEventObj a) {
            return ((this.m_onmovestartDelegate != null) && this.m_onmovestartDelegate(a));
        }

        public  void onmoveend(IHTMLEventObj a) {
            if (m_onmoveendDelegate != null) {
                this.m_onmoveendDelegate(a);
            }
        }

        /// <summary>
        /// onresizestart returns a bool while onresizeend below is void, so only the start of a
        /// resize can pass a value back through this helper.
        /// </summary>
        public  bool onresizestart(IHTMLEventObj a) {
            return ((this.m_onresizestartDelegate != null) && this.m_onresizestartDelegate(a));
        }

        public  void onresizeend(IHTMLEventObj a) {
            if (m_onresizeendDelegate != null) {
                this.m_onresizeendDelegate(a);
            }
        }

        public  bool onmousewheel(IHTMLEventObj a) {
            return ((this.m_onmousewheelDelegate != null) && this.m_onmousewheelDelegate(a));
        }

        public  bool onhelp(IHTMLEventObj a) {
            return ((this.m_onhelpDelegate != null) && this.m_onhelpDelegate(a));
        }

        /// <summary>
        /// Example: with m_onclickDelegate null, onclick(e) evaluates the null test as false and
        /// returns false without a call. After a delegate that returns true is assigned, the same
        /// call returns true.
        /// </summary>
        public  bool onclick(IHTMLEventObj a) {
            return ((this.m_onclickDelegate != null) && this.m_onclickDelegate(a));
        }

        public  bool ondblclick(IHTMLEventObj a) {
            return ((this.m_ondblclickDelegate != null) && this.m_ondblclickDelegate(a));
        }

        public  bool onkeypress(IHTMLEventObj a) {
            return ((this.m_onkeypressDelegate != null) && this.m_onkeypressDelegate(a));
        }

        /// <summary>
        /// Unlike onkeypress above, keydown and keyup are void, so their delegates cannot return a
        /// value through this helper.
        /// </summary>
        public  void onkeydown(IHTMLEventObj a) {
            if (m_onkeydownDelegate != null) {
                this.m_onkeydownDelegate(a);
            }
        }

        public  void onkeyup(IHTMLEventObj a) {
            if (m_onkeyupDelegate != null) {
                this.m_onkeyupDelegate(a);
            }
        }

        public  void onmouseout(IHTMLEventObj a) {
            if (m_onmouseoutDelegate != null) {
                this.m_onmouseoutDelegate(a);
            }
        }

        public  void onmouseover(IHTMLEventObj a) {
            if (m_onmouseoverDelegate != null) {
                this.m_onmouseoverDelegate(a);
            }
        }

        public  void onmousemove(IHTMLEventObj a) {
            if (m_onmousemoveDelegate != null) {
                this.m_onmousemoveDelegate(a);
            }
        }

        public  void onmousedown(IHTMLEventObj a) {
            if (m_onmousedownDelegate != null) {
                this.m_onmousedownDelegate(a);
            }
        }

        public  void onmouseup(IHTMLEventObj a) {
            if (m_onmouseupDelegate != null) {
                this.m_onmouseupDelegate(a);
            }
        }

        public  bool onselectstart(IHTMLEventObj a) {
            return ((this.m_onselectstartDelegate != null) && this.m_onselectstartDelegate(a));
        }

        public  void onfilterchange(IHTMLEventObj a) {
            if (m_onfilterchangeDelegate != null) {
                this.m_onfilterchangeDelegate(a);
            }
        }

        public  bool ondragstart(IHTMLEventObj a) {
            return ((this.m_ondragstartDelegate != null) && this.m_ondragstartDelegate(a));
        }

        public  bool onbeforeupdate(IHTMLEventObj a) {
            return ((this.m_onbeforeupdateDelegate != null) && this.m_onbeforeupdateDelegate(a));
        }

        public  void onafterupdate(IHTMLEventObj a) {
            if (m_onafterupdateDelegate != null) {
                this.m_onafterupdateDelegate(a);
            }
        }

        /// <summary>
        /// Among the data-update events, onbeforeupdate, onerrorupdate and onrowexit return the
        /// delegate's bool. onafterupdate, onrowenter and the dataset events are void.
        /// </summary>
        public  bool onerrorupdate(IHTMLEventObj a) {
            return ((this.m_onerrorupdateDelegate != null) && this.m_onerrorupdateDelegate(a));
        }

        public  bool onrowexit(IHTMLEventObj a) {
            return ((this.m_onrowexitDelegate != null) && this.m_onrowexitDelegate(a));
        }

        public  void onrowenter(IHTMLEventObj a) {
            if (m_onrowenterDelegate != null) {
                this.m_onrowenterDelegate(a);
            }
        }

        public  void ondatasetchanged(IHTMLEventObj a) {
            if (m_ondatasetchangedDelegate != null) {
                this.m_ondatasetchangedDelegate(a);
            }
        }

        public  void ondataavailable(IHTMLEventObj a) {
            if (m_ondataavailableDelegate != null) {
                this.m_ondataavailableDelegate(a);
            }
        }

        public  void ondatasetcomplete(IHTMLEventObj a) {
            if (m_ondatasetcompleteDelegate != null) {
                this.m_ondatasetcompleteDelegate(a);
            }
        }

        public  void onlosecapture(IHTMLEventObj a) {
            if (m_onlosecaptureDelegate != null) {
                this.m_onlosecaptureDelegate(a);
            }
        }

        /// <summary>
        /// The helper neither reads nor alters the event object; it only hands it to the delegate.
        /// </summary>
        public  void onpropertychange(IHTMLEventObj a) {
            if (m_onpropertychangeDelegate != null) {
                this.m_onpropertychangeDelegate(a);
            }
        }

        public  void onscroll(IHTMLEventObj a) {
            if (m_onscrollDelegate != null) {
                this.m_onscrollDelegate(a);
            }
        }

        public  void onfocus(IHTMLEventObj a) {
            if (m_onfocusDelegate != null) {
                this.m_onfocusDelegate(a);
            }
        }

        public  void onblur(IHTMLEventObj a) {
            if (m_onblurDelegate != null) {
                this.m_onblurDelegate(a);
            }
        }

        public  void onresize(IHTMLEventObj a) {
            if (m_onresizeDelegate != null) {
                this.m_onresizeDelegate(a);
            }
        }

        /// <summary>
        /// Drag handlers are mixed: ondrag, ondragstart, ondragenter, ondragover and ondrop return
        /// bool, while ondragend and ondragleave are void.
        /// </summary>
        public  bool ondrag(IHTMLEventObj a) {
            return ((this.m_ondragDelegate != null) && this.m_ondragDelegate(a));
        }

        public  void ondragend(IHTMLEventObj a) {
            if (m_ondragendDelegate != null) {
                this.m_ondragendDelegate(a);
            }
        }

        public  bool ondragenter(IHTMLEventObj a) {
            return ((this.m_ondragenterDelegate != null) && this.m_ondragenterDelegate(a));
        }

        public  bool ondragover(IHTMLEventObj a) {
            return ((this.m_ondragoverDelegate != null) && this.m_ondragoverDelegate(a));
        }
        /// <summary>
        /// Sets m_dwCookie to 0 and every delegate to null. C# already zeroes fields on allocation,
        /// so these assignments state the starting values rather than change them. From this state
        /// every handler is a no-op, and the bool handlers return false. Being internal, the
        /// constructor can be called only from within this assembly.
        /// </summary>
        internal HTMLControlElementEvents2_SinkHelper() {
            this.m_dwCookie = 0;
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
            this.m_ondragoverDelegate = null;
        }
    }
}
