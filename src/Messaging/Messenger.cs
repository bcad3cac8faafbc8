/*
 * WCF duplex contracts for raw byte messages. Clients send one-way messages or wait for a
 * byte-array reply, and the service can push one-way messages back through the IClientMessenger
 * callback.
 */
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Privobex.Messaging
{
    [ServiceContract]
    internal interface IClientMessenger
    {
        [OperationContract(IsOneWay = true)]
        void SendMessage(byte[] message);
    }
    [ServiceContract(CallbackContract = typeof(IClientMessenger))]
    internal interface IServiceMessenger
    {
        [OperationContract(IsOneWay = true)]
        void SendMessage(byte[] message);
        [OperationContract(IsOneWay = false)]
        byte[] SendMessageWithResponse(byte[] message);
    }
}
