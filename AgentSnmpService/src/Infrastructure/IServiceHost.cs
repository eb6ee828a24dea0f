/*
 * A host that can be opened, closed and disposed.
 */
using System;

namespace Agent.Infrastructure
{
	public interface IServiceHost : IDisposable
	{
		void Open();
		void Close();
	}
}
