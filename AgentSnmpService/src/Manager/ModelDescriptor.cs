using Lextm.SharpSnmpLib;
using Agent.SnmpService.Manager.Polling;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// What identifies a device's model: its sysObjectID, the printer key made of its hrDevice
	/// entry, its description and model name.
	/// </summary>
	public class ModelDescriptor
	{
		public ModelDescriptor(int? manufacturerId, string printerKey, ObjectIdentifier sysObjectId, string sysDescription, string modelName)
		{
			ManufacturerId = manufacturerId;
			PrinterKey = printerKey;
			SysObjectId = sysObjectId;
			SysDescription = sysDescription;
			ModelName = modelName;
		}

		public int? ManufacturerId { get; }
		public string PrinterKey { get; }
		public ObjectIdentifier SysObjectId { get; }
		public string SysDescription { get; }
		public string ModelName { get; }

		/// <summary>
		/// A device that gave no sysObjectID, or 0.0, is no model.
		/// </summary>
		public bool SysObjectIdIsValid => SysObjectId != null && !SysObjectId.IsEmpty();

		public override string ToString()
		{
			return $"ModelDescriptor(manufacturer {ManufacturerId}, key {PrinterKey}, sysObjectId {SysObjectId}, model {ModelName}, {SysDescription})";
		}
	}
}
