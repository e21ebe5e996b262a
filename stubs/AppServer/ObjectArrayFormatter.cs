// Stand-in for the application server: the message formatter of its operations.
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace AppServer
{
    /// <summary>
    /// Mono's formatter hands the DataContractSerializer no known types, so an object argument or
    /// result that holds an object[] fails. This one reads and writes each part with object[] known.
    /// </summary>
    public class ObjectArrayFormatter : IDispatchMessageFormatter, IOperationBehavior
    {
        private OperationDescription operation;

        public void DeserializeRequest(Message message, object[] parameters)
        {
            MessageBodyDescription body = operation.Messages[0].Body;
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(body.WrapperName, body.WrapperNamespace);
            foreach (MessagePartDescription part in body.Parts)
            {
                parameters[part.Index] = Serializer(part).ReadObject(reader);
            }
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            MessageDescription reply = operation.Messages[1];
            return Message.CreateMessage(version, reply.Action, new ReplyWriter(reply.Body, parameters, result));
        }

        private static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Writes the reply's wrapper element, the return value, then each out or ref part.
        /// </summary>
        private class ReplyWriter : BodyWriter
        {
            private readonly MessageBodyDescription body;
            private readonly object[] parameters;
            private readonly object result;

            public ReplyWriter(MessageBodyDescription body, object[] parameters, object result) : base(true)
            {
                this.body = body;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                {
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                }
                foreach (MessagePartDescription part in body.Parts)
                {
                    Serializer(part).WriteObject(writer, parameters[part.Index]);
                }
                writer.WriteEndElement();
            }
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operation = operationDescription;
            dispatchOperation.Formatter = this;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }
    }
}
