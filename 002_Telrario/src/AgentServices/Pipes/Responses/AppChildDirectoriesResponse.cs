/*
 * Carries the child-directory payload back to the pipe client as a four-byte BitConverter length,
 * in the machine's byte order, followed by the payload serialized to UTF-8 JSON.
 */
using Telrario.Common.Serialization;
using Telrario.Common.SensorsMessages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Telrario.AgentServices.Pipes.Responses
{
    public class AppChildDirectoriesResponse : ServiceResponseMessage
    {
        public ChildDirectoryList Payload { get; }

        public AppChildDirectoriesResponse(ChildDirectoryList payload)
        {
            Payload = payload;
        }

        public override string GetPayload()
        {
            return string.Empty;
        }

        public override void AddPayloadToMessageBytes(List<byte> messageBytes)
        {
            var payloadBytes = JsonUtil.SerializeToBytes(Payload, Encoding.UTF8);

            // Here the prefix counts the bytes of the UTF-8 JSON, and GetPayload's empty string
            // plays no part in building these bytes.
            messageBytes.AddRange(BitConverter.GetBytes(payloadBytes.Length));
            messageBytes.AddRange(payloadBytes);
        }
    }
}
