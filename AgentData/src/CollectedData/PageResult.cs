using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One page of a longer list.
	/// </summary>
	[DataContract (Name = "PageResultOf{0}", Namespace = "Agent")]
	public class PageResult<T>
	{
		[DataMember]
		public List<T> Items { get; set; }

		/// <summary>
		/// The page number asked for.
		/// </summary>
		[DataMember]
		public int Page { get; set; }

		/// <summary>
		/// Count of all items over all pages.
		/// </summary>
		[DataMember]
		public int TotalCount { get; set; }
	}
}
