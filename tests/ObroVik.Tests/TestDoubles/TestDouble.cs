using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ObroVik.Tests.TestDoubles
{
	/// <summary>
	/// Test double: an object of one interface whose members are answered from a table by member
	/// name ("get_Name", "Item", ...); a member not in the table throws NotImplementedException.
	/// An answer gets the call's arguments and may fill out-arguments in place.
	/// </summary>
	sealed class TestDouble : RealProxy, IRemotingTypeInfo
	{
		private readonly Type type;
		private readonly Dictionary<string, Func<object[], object>> members;

		private TestDouble(Type type, Dictionary<string, Func<object[], object>> members) : base(type)
		{
			this.type = type;
			this.members = members;
		}

		public static T Of<T>(Dictionary<string, Func<object[], object>> members)
		{
			return (T)new TestDouble(typeof(T), members).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			Func<object[], object> answer;
			if (call.MethodName == "GetType") return new ReturnMessage(type, null, 0, call.LogicalCallContext, call);
			if (call.MethodName == "Equals") return new ReturnMessage(ReferenceEquals(call.Args[0], GetTransparentProxy()), null, 0, call.LogicalCallContext, call);
			if (call.MethodName == "GetHashCode") return new ReturnMessage(GetHashCode(), null, 0, call.LogicalCallContext, call);
			if (!members.TryGetValue(call.MethodName, out answer))
				return new ReturnMessage(new NotImplementedException(type.Name + "." + call.MethodName), call);
			object[] args = call.Args;
			try
			{
				object result = answer(args);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (Exception ex)
			{
				return new ReturnMessage(ex, call);
			}
		}

		public string TypeName
		{
			get { return type.FullName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return fromType.IsAssignableFrom(type);
		}
	}
}
