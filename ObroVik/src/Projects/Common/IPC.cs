using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObroVik.Projects.Common
{
    internal class IPC
    {
        public const int MSG_REGISTER_MODULE = 0x1;
        public const int MSG_UNREGISTER_MODULE = 0x2;
        public const int MSG_SEND_CUSTOM_DATA = 0x3;

        public enum MessageDataType : byte
        {
            Unknown = 0x0,
            Bytes = 0x1,
            Hashtable = 0x2
        }

        /// <summary>
        /// Deserialization resolves only these types, plus one-dimensional arrays of them, matched
        /// by full type name; the assembly name is ignored. Anything else in a payload throws
        /// SerializationException.
        /// </summary>
        private static readonly Type[] allowedTypes =
        {
            typeof(Hashtable), typeof(bool), typeof(byte), typeof(sbyte), typeof(char),
            typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal), typeof(string),
            typeof(DateTime), typeof(TimeSpan), typeof(Guid)
        };

        private sealed class HashtableBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type t in allowedTypes)
                {
                    if (typeName == t.FullName) return t;
                    if (typeName == t.FullName + "[]") return t.MakeArrayType();
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
        
        public IPC() : base()
        {
        }

        public class IPCRequest : IDisposable
        {
            public static IPCRequest New()
            {
                return new IPCRequest();
            }

            /// <summary>
            /// Dispose clears the Hashtable only when this instance owns it. A table passed to the
            /// public constructor is left intact for the caller.
            /// </summary>
            private bool clearData = true; //we have to clear dataTable in some cases only            
            private bool disposed = false;
            private Hashtable data = null;
            private byte[] dataBuffer = null;
            private MessageDataType dataType;

            private IPCRequest()
            {
                data = new Hashtable();
                dataType = MessageDataType.Hashtable;
            }

            public IPCRequest(Hashtable data)
            {
                this.data = data;
                dataType = MessageDataType.Hashtable;
                clearData = false;
            }

            public IPCRequest(byte[] buffer, int dataLength)
            {   
                if ((buffer != null) && (dataLength > 0))
                {
                    // The first byte is the MessageDataType tag and the rest is payload. An
                    // unrecognised tag leaves both DataTable and DataBuffer null.
                    dataType = (MessageDataType)buffer[0];               
                    if (dataType == MessageDataType.Hashtable)
                    {                        
                        // dataLength includes the tag byte, so the payload is dataLength - 1 bytes
                        // starting at offset 1. For example, dataLength 51 gives a 50-byte
                        // payload.
                        using (MemoryStream ms = new MemoryStream(buffer, 1, dataLength - 1))
                        {                            
                            BinaryFormatter b = new BinaryFormatter { Binder = new HashtableBinder() };
                            // If the root object is some other allowed type, such as a string,
                            // DataTable becomes null rather than throwing.
                            data = b.Deserialize(ms) as Hashtable;
                        }                        
                    }
                    else if (dataType == MessageDataType.Bytes)
                    {
                        dataBuffer = new byte[dataLength - 1];
                        Array.Copy(buffer, 1, dataBuffer, 0, dataLength - 1);                        
                    }
                }
            }

            /// <summary>
            /// Unlike the tagged constructor, this buffer carries no tag byte, and dataLength is
            /// the whole payload taken from offset 0.
            /// </summary>
            public IPCRequest(byte[] buffer, int dataLength, MessageDataType dataType) 
            {
                if (buffer != null)
				{
				    this.dataType = dataType;
				    if (dataType == MessageDataType.Hashtable)
				    {
					    using (MemoryStream ms = new MemoryStream(buffer, 0, dataLength))
					    {						    
						    BinaryFormatter b = new BinaryFormatter { Binder = new HashtableBinder() };
						    data = b.Deserialize(ms) as Hashtable;
					    }
				    }
				    else if (dataType == MessageDataType.Bytes)
				    {
					    dataBuffer = new byte[dataLength];
					    Array.Copy(buffer, 0, dataBuffer, 0, dataLength);
				    }
				}
            }

            ~IPCRequest()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (!disposed)
                {                   
					disposed = true;
                    if (data != null && clearData)
                    {
                        data.Clear();
                        data = null;
                    }
                    dataBuffer = null; //do not dispose dataBuffer                    
                }
                GC.SuppressFinalize(this);
            }
            
            public MessageDataType DataType
            {
                get
                {
                    return dataType;
                }
            }

            public Hashtable DataTable
            {
                get
                {
                    return data;
                }
            }

            public byte[] DataBuffer
            {
                get
                {
                    return dataBuffer;
                }
            }
            
            public byte[] GetRequestData()
            {
                if (dataType == MessageDataType.Hashtable)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // No binder is set when serializing, so any serializable value can be
                        // written. The receiving side still rejects types outside allowedTypes.
                        BinaryFormatter b = new BinaryFormatter();
                        b.Serialize(ms, data);
                        int count = (int)ms.Length + 1;
                        byte[] n = new byte[count];
                        n[0] = (byte)dataType;
                        // GetBuffer can be longer than the written data, so only ms.Length bytes
                        // are copied. For example, a 100-byte serialization gives a 101-byte
                        // message.
                        Array.Copy(ms.GetBuffer(), 0, n, 1, ms.Length);

                        return n;
                    }
                }
                else if (dataType == MessageDataType.Bytes)
                {
                    int count = dataBuffer.Length + 1;
                    byte[] n = new byte[count];
                    n[0] = (byte)dataType;
                    Array.Copy(dataBuffer, 0, n, 1, dataBuffer.Length);

                    return n;
                }
                // An Unknown type produces no message at all.
                return null;
            }
        }
        
        public class IPCResponse : IDisposable
        {
            public static IPCResponse Empty()
            {
                return new IPCResponse();
            }

            private bool disposed = false;
            private Hashtable data = null;
            private byte[] dataBuffer = null;
            private MemoryStream stream = null;
            private MessageDataType dataType;

            private IPCResponse()
            {
                stream = new MemoryStream();
                dataType = MessageDataType.Bytes;
            }

            public IPCResponse(int capacity) 
            {
                // With a capacity of zero or less, stream stays null and PrepareResponseData
                // returns only the tag byte {0x00}.
                if (capacity > 0)
                    stream = new MemoryStream(capacity);
                dataType = MessageDataType.Unknown;
            }

            public IPCResponse(Hashtable data)
            {
                this.data = data;
                dataType = MessageDataType.Hashtable;
                stream = new MemoryStream();
            }

            public IPCResponse(byte[] data)
            {
                dataBuffer = data;
                dataType = MessageDataType.Bytes;
                stream = new MemoryStream();
            }

            ~IPCResponse()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (!disposed)
                {
                    disposed = true;
                    // Unlike IPCRequest, the Hashtable is cleared even when it was supplied by the
                    // caller.
                    if (data != null)
                    {
                        data.Clear();
                        data = null;
                    }
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream = null;
                    }
                    dataBuffer = null; // do not dispose dataBuffer
                }
                GC.SuppressFinalize(this);
            }

            public MemoryStream InternalStream
            {
                get
                {
                    return stream;
                }
            }

			public Hashtable DataTable
            {
                get
                {
                    return data;
                }
            }

            public byte[] DataBuffer
            {
                get
                {
                    return dataBuffer;
                }
            }

            public MessageDataType DataType
            {
                get
                {
                    return dataType;
                }
            }

            public byte[] PrepareResponseData()
            {                
                // The stream is null after Dispose, and also after a non-positive capacity. Both
                // cases fall through to the tag-only result.
                if (stream != null)
                {
                    if (dataType == MessageDataType.Hashtable)
                    {
                        if (data != null)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                //hashtable part
                                BinaryFormatter b = new BinaryFormatter();
                                b.Serialize(ms, data);

                                // Output is appended to the shared stream without resetting it.
                                // The result includes anything already written through
                                // InternalStream, and each call appends another tag and payload.
                                stream.WriteByte((byte)dataType);                                
                                ms.WriteTo(stream);
                                return stream.ToArray();
                            }
                        }
                    }
                    else if (dataType == MessageDataType.Bytes) 
                    {
                        if (dataBuffer != null)
                        {
                            stream.WriteByte((byte)dataType);
                            stream.Write(dataBuffer, 0, dataBuffer.Length);
                            return stream.ToArray();
                        }
                    }
                }

                // A missing payload is sent as the bare tag. For example, Empty() yields {0x01},
                // and the Unknown type yields {0x00}.
                return new byte[] { (byte)dataType };
            }

            public int SetResponseData(byte[] receivedData)
            {
                // Resetting the type first means an empty array or an unrecognised tag leaves
                // Unknown and returns 0. DataTable and DataBuffer from an earlier call are not
                // cleared.
                dataType = MessageDataType.Unknown;
                
                if (receivedData.Length > 0)
                {                      
                    byte handlerDataType = receivedData[0];
                    if (handlerDataType == (byte)MessageDataType.Hashtable)
                    {
                        dataType = MessageDataType.Hashtable;
                        using (MemoryStream ms = new MemoryStream(receivedData, 1, receivedData.Length - 1))
                        {                            
                            BinaryFormatter b = new BinaryFormatter { Binder = new HashtableBinder() };
                            data = b.Deserialize(ms) as Hashtable;
                            // This returns the payload length, excluding the tag. For example, a
                            // 51-byte message returns 50.
                            return (int)ms.Length;
                        }
                    }
                    if (handlerDataType == (byte)MessageDataType.Bytes)
                    {
                        dataType = MessageDataType.Bytes;
                        dataBuffer = new byte[receivedData.Length - 1];
                        Array.Copy(receivedData, 1, dataBuffer, 0, dataBuffer.Length);
                        return dataBuffer.Length;
                    }
                }
                return 0;
            }
        }
    }
}
