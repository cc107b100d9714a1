using System;

namespace PRIVIVAN.Citrix.ClientVirtualChannel.Managed
{
	/// <summary>
	/// Base of a client virtual channel, driven by the Citrix client (the host): the host hands
	/// each buffer received from the server side to ReceiveData, and sends on to the server side
	/// each buffer that DataSent carries.
	/// </summary>
	public abstract class ClientVirtualChannelBase : IDisposable
	{
		/// <summary>Raised with each buffer the channel sends to the server side.</summary>
		public event Action<byte[]> DataSent;

		/// <summary>The name of the virtual channel</summary>
		protected abstract string InternalName { get; }

		/// <summary>Called by the host with a buffer received from the server side.</summary>
		public void ReceiveData(byte[] buffer)
		{
			this.OnDataRead(buffer);
		}

		protected abstract void OnDataRead(byte[] buffer);

		protected void SendData(byte[] buffer)
		{
			this.DataSent?.Invoke(buffer);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool value)
		{
		}
	}
}
