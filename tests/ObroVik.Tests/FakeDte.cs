using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ObroVik.Tests
{
	/// <summary>
	/// A minimal EnvDTE object for a test: any EnvDTE interface, whose members answer by name
	/// ("get_Count", "Item", "get_FileNames") from the function given; what it doesn't answer is null.
	/// </summary>
	class FakeDte : RealProxy
	{
		private Func<string, object[], object> answer;

		private FakeDte(Type type, Func<string, object[], object> answer) : base(type)
		{
			this.answer = answer;
		}

		public static T Of<T>(Func<string, object[], object> answer)
		{
			return (T)new FakeDte(typeof(T), answer).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
		}
	}
}
