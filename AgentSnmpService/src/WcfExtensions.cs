/*
 * Extension methods that set data-contract serializer options on every operation of a WCF
 * endpoint's contract. An operation without a DataContractSerializerOperationBehavior gets a new
 * one first, so the setting always takes effect.
 */
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace Agent.SnmpService
{
	public static class WcfExtensions
	{
		public static void SetContractResolver(this ServiceEndpoint endpoint, DataContractResolver contractResolver)
		{
			foreach(var operation in endpoint.Contract.Operations)
			{
				var dataContractBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
				if(dataContractBehavior == null)
				{
					dataContractBehavior = new DataContractSerializerOperationBehavior(operation);
					operation.Behaviors.Add(dataContractBehavior);
				}
				// Replaces any resolver already set on this operation.
				dataContractBehavior.DataContractResolver = contractResolver;
			}
		}

		public static void SetMaxItemsInObjectGraph(this ServiceEndpoint endpoint, int maxItemsInObjectGraph)
		{
			foreach(var operation in endpoint.Contract.Operations)
			{
				var dataContractBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
				if(dataContractBehavior == null)
				{
					dataContractBehavior = new DataContractSerializerOperationBehavior(operation);
					operation.Behaviors.Add(dataContractBehavior);
				}
				// Passing int.MaxValue, as the control host does, leaves no practical limit on the
				// number of objects serialized in one message.
				dataContractBehavior.MaxItemsInObjectGraph = maxItemsInObjectGraph;
			}
		}
	}
}
