using System.Collections;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>IPC requests and responses carry a Hashtable or raw bytes as [type byte][data].</summary>
	public class IpcTests
	{
		static Hashtable Module()
		{
			var table = new Hashtable();
			table["Message"] = IPC.MSG_REGISTER_MODULE;
			table["ProgID"] = "MyAddon.IEModule";
			return table;
		}

		[Fact]
		public void RequestRoundTripsHashtableAndBytes()
		{
			byte[] data;
			using (var request = new IPC.IPCRequest(Module()))
				data = request.GetRequestData();
			// The first byte of the request data is the type tag, and the Hashtable follows it.
			Assert.Equal((byte)IPC.MessageDataType.Hashtable, data[0]);
			using (var received = new IPC.IPCRequest(data, data.Length))
			{
				Assert.Equal(IPC.MessageDataType.Hashtable, received.DataType);
				Assert.Equal(IPC.MSG_REGISTER_MODULE, received.DataTable["Message"]);
				Assert.Equal("MyAddon.IEModule", received.DataTable["ProgID"]);
			}

			byte[] raw = { 1, 2, 3 };
			using (var received = new IPC.IPCRequest(raw, raw.Length, IPC.MessageDataType.Bytes))
				data = received.GetRequestData();
			// Raw bytes get the Bytes tag, 1, in front: { 1, 2, 3 } is sent as { 1, 1, 2, 3 }.
			Assert.Equal(new byte[] { 1, 1, 2, 3 }, data);
			using (var received = new IPC.IPCRequest(data, data.Length))
				Assert.Equal(raw, received.DataBuffer);
		}

		[Fact]
		public void ResponseRoundTripsHashtableAndBytes()
		{
			Hashtable table = Module();
			var response = new IPC.IPCResponse(table);
			byte[] data = response.PrepareResponseData();
			using (var received = new IPC.IPCResponse(0))
			{
				Assert.True(received.SetResponseData(data) > 0);
				Assert.Equal(IPC.MessageDataType.Hashtable, received.DataType);
				Assert.Equal("MyAddon.IEModule", received.DataTable["ProgID"]);
			}

			using (var bytes = new IPC.IPCResponse(new byte[] { 4, 5 }))
				data = bytes.PrepareResponseData();
			Assert.Equal(new byte[] { 1, 4, 5 }, data);
			using (var received = IPC.IPCResponse.Empty())
			{
				// The count is the payload length without the tag byte: { 1, 4, 5 } gives 2.
				Assert.Equal(2, received.SetResponseData(data));
				Assert.Equal(new byte[] { 4, 5 }, received.DataBuffer);
			}
			using (var received = IPC.IPCResponse.Empty())
			{
				// Empty data gives 0 and leaves the type Unknown.
				Assert.Equal(0, received.SetResponseData(new byte[0]));
				Assert.Equal(IPC.MessageDataType.Unknown, received.DataType);
			}
		}
	}
}
