/*
 * Plain data carrier for one outgoing message: its identifiers, message type and content, with no
 * behavior.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
	public class ESocialSender
    {
        public string IdExterno { get; set; }
        public string clientGuid { get; set; }
        public string MessageType { get; set; }
        public string MessageContent { get; set; }
    }
}
