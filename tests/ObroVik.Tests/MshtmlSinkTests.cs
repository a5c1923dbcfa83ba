using mshtml;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The engine calls a sink through its events interface and gets the handler's answer.</summary>
	public class MshtmlSinkTests
	{
		[Fact]
		public void ControlSinkRunsHandlerAndReturnsItsResult()
		{
			var sink = new HTMLControlElementEvents2_SinkHelper();
			// Events go through the interface, as the engine calls them, not straight to the
			// delegate fields.
			HTMLControlElementEvents2 events = sink;
			int clicks = 0, keys = 0;
			sink.m_onclickDelegate = e => { clicks++; return true; };
			sink.m_onkeydownDelegate = e => keys++;

			Assert.True(events.onclick(null));
			events.onkeydown(null);

			Assert.Equal(1, clicks);
			Assert.Equal(1, keys);
		}

		[Fact]
		public void SinksWithoutHandlerIgnoreVoidEventsAndAnswerFalse()
		{
			// None of these sinks has a handler. Void events must pass without throwing, and
			// events with a result must answer false.
			HTMLControlElementEvents2 control = new HTMLControlElementEvents2_SinkHelper();
			HTMLMarqueeElementEvents2 marquee = new HTMLMarqueeElementEvents2_SinkHelper();
			HTMLSelectElementEvents2 select = new HTMLSelectElementEvents2_SinkHelper();

			control.onkeydown(null);
			marquee.onbounce(null);
			select.onchange(null);

			Assert.False(control.ondragstart(null));
			Assert.False(marquee.onclick(null));
			Assert.False(select.onselectstart(null));
		}

		[Fact]
		public void MarqueeAndSelectSinksRunTheirOwnEvents()
		{
			var marquee = new HTMLMarqueeElementEvents2_SinkHelper();
			var select = new HTMLSelectElementEvents2_SinkHelper();
			bool bounced = false, changed = false;
			marquee.m_onbounceDelegate = e => bounced = true;
			select.m_onchangeDelegate = e => changed = true;
			// The bool from this handler is what oncontextmenu returns.
			select.m_oncontextmenuDelegate = e => true;

			((HTMLMarqueeElementEvents2)marquee).onbounce(null);
			((HTMLSelectElementEvents2)select).onchange(null);

			Assert.True(bounced);
			Assert.True(changed);
			Assert.True(((HTMLSelectElementEvents2)select).oncontextmenu(null));
		}
	}
}
