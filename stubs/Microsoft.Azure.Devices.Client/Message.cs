// Stand-in for the Azure IoT device SDK's message types (Message, MethodRequest, MethodResponse) and the
// exception it raises when the IoT Hub cannot be reached. Written from the agent's calls only.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// A device-to-cloud message: a body and string properties. The body can be read any number of times.
    /// </summary>
    public class Message
    {
        private readonly byte[] body;

        public Message(byte[] body)
        {
            this.body = body ?? new byte[0];
        }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public byte[] GetBytes()
        {
            return (byte[])body.Clone();
        }
    }

    /// <summary>
    /// A direct method call from the hub to a device.
    /// </summary>
    public class MethodRequest
    {
        public MethodRequest(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public byte[] Data { get; }
        public string DataAsJson => Data == null ? null : Encoding.UTF8.GetString(Data);
    }

    /// <summary>
    /// A device's answer to a direct method call.
    /// </summary>
    public class MethodResponse
    {
        public MethodResponse(byte[] result, int status)
        {
            Result = result;
            Status = status;
        }

        public byte[] Result { get; }
        public int Status { get; }
    }

    /// <summary>
    /// Raised when the hub cannot be reached.
    /// </summary>
    public class IotHubCommunicationException : Exception
    {
        public IotHubCommunicationException(string message) : base(message)
        {
        }
    }
}
