/*
 * Serves the client end of a virtual channel, carrying out operations that the host side requests.
 * Each message is an OperationKind prefix followed by XML-serialized parameters, and OnDataRead
 * dispatches on that prefix. For ListenToPort it starts a local HTTP server. Each request that
 * server receives is forwarded over the channel under a fresh Guid, and the listener thread blocks
 * on a ManualResetEvent until OnHttpResponse stores the matching reply or the timeout passes. Both
 * per-request dictionaries are guarded by a lock on resetEventDictionnary. The other kinds open
 * URLs, start a browser or show a folder picker on the client, and any errors are shown in message
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using PRIVIVAN.Automotive.Citrix.Common;
using PRIVIVAN.Automotive.Citrix.Common.HttpManagement;
using PRIVIVAN.Automotive.Citrix.Properties;
using PRIVIVAN.Citrix.ClientVirtualChannel.Managed;
using PRIVIVAN.Citrix.Common;

namespace PRIVIVAN.Automotive.Citrix
{
	/// <summary>
	/// Automotive client virtual channel implementation
	/// </summary>
	public class AutomotiveVirtualChannel : ClientVirtualChannelBase
	{
		/// <summary>
		/// Bound by the first ListenToPort or SelectFolderPath message that arrives while it is
		/// null. Later messages must carry an equal path to be acted on, and OnStopListening clears
		/// it.
		/// </summary>
		private string databaseShortcutPath;
		private HttpManager httpManager;

		/// <summary>
		/// Lets a raw window handle act as the owner of a WinForms dialog.
		/// </summary>
		private class Win32Window : IWin32Window
		{
			public Win32Window(IntPtr handle)
			{
				this.Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}

		/// <summary>
		/// Created lazily with the request handler subscribed once. After OnStopListening disposes
		/// it, the next access builds a fresh manager.
		/// </summary>
		private HttpManager HttpManager
		{
			get
			{
				if (this.httpManager == null)
				{
					this.httpManager = new HttpManager();
					this.httpManager.ProcessRequest += HttpManager_ProcessRequest;
				}

				return this.httpManager;
			}
		}

		/// <summary>Le nom du canal virtuel</summary>
		protected override string InternalName
		{
			get { return CitrixConstants.CitrixChannelName; }
		}

		/// <summary>
		/// Runs for each request the local HTTP server receives. The event is registered before the
		/// request is sent, so a fast reply always finds it.
		/// </summary>
		private void HttpManager_ProcessRequest(object sender, HttpListenerContextEventArgs e)
		{
			HttpRequestParams httpRequestParams = new HttpRequestParams(e);
			httpRequestParams.DatabaseShortcutPath = this.databaseShortcutPath;
			httpRequestParams.Id = Guid.NewGuid();

			var eventManager = new ManualResetEvent(false);
			lock (this.resetEventDictionnary)
			{
				this.resetEventDictionnary[httpRequestParams.Id.Value] = eventManager;
			}

			try
			{
				this.SendData(OperationKind.HttpRequest, httpRequestParams);
				// A timeout is detected by the lookup below rather than by the return value: with
				// no stored reply, the method returns without writing a body.
				eventManager.WaitOne(this.waitTimeOut);
				OperationParams operationParamsResult;
				lock (this.resetEventDictionnary)
				{
					if (!this.receivedParamsDictionnary.TryGetValue(httpRequestParams.Id.Value, out operationParamsResult))
					{
						return;
					}
				}

				if (operationParamsResult is HttpResponseParams httpResponseParamsResult && httpResponseParamsResult.Response != null)
				{
					e.Context.Response.ContentLength64 = httpResponseParamsResult.Response.Length;
					e.Context.Response.OutputStream.Write(
						httpResponseParamsResult.Response,
						0,
						httpResponseParamsResult.Response.Length);
					e.Context.Response.OutputStream.Close();
				}
			}
			finally
			{
				// Removing both entries under the lock means a late reply finds no event and is
				// dropped. OnHttpResponse calls Set only while holding this same lock, so it can
				// never signal the disposed event.
				lock (this.resetEventDictionnary)
				{
					this.resetEventDictionnary.Remove(httpRequestParams.Id.Value);
					this.receivedParamsDictionnary.Remove(httpRequestParams.Id.Value);
					eventManager.Dispose();
				}
			}
		}

		/// <summary>
		/// Frames a message as the kind's bytes followed by the XML of operationParams, serialized
		/// as its static type T.
		/// </summary>
		private void SendData<T>(OperationKind operationKind, T operationParams) where T : OperationParams
		{
			// MemoryStream automatic resource managing
			using (MemoryStream stream = new MemoryStream())
			{
				// Prepare XmlSerailzer to create data to send
				var xmlSerializer = new XmlSerializer(typeof(T));
				byte[] data = operationKind.ConvertDataToArray();
				stream.Write(data, 0, data.Length);
				xmlSerializer.Serialize(stream, operationParams);

				this.SendData(stream.ToArray());
			}
		}

		/// <summary>
		/// This method handles all received data from a remote process
		/// </summary>
		/// <param name="buffer">Data received from the remote process</param>
		protected override void OnDataRead(byte[] buffer)
		{
			// Kinds not listed in the switch are ignored.
			OperationKind operationKind = buffer.ReadDataFromArray<OperationKind>();

			// Dispatch the message to correct method
			switch (operationKind)
			{
				case OperationKind.ListenToPort:
					this.OnListenToPort(buffer);
					break;

				case OperationKind.OpenUrl:
					this.OnOpenUrl(buffer);
					break;

				case OperationKind.StopListening:
					this.OnStopListening();
					break;

				case OperationKind.HttpResponse:
					this.OnHttpResponse(buffer);
					break;

				case OperationKind.SelectFolderPath:
					this.OnSelectFolderPath(buffer);
					break;

				case OperationKind.StartWebBrowser:
					this.OnStartWebBrowser(buffer);
					break;
			}
		}

		/// <summary>
		/// Skips the prefix, whose length is the size of OperationKind's underlying type (4 bytes
		/// if it is int), and deserializes the rest with DTD processing prohibited and no resolver.
		/// Returns null after showing the message when deserialization throws
		/// InvalidOperationException.
		/// </summary>
		private T FillParams<T>(ref byte[] buffer) where T : class
		{
			int dataSize = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(OperationKind)));

			T operationParams = null;
			try
			{
				using (MemoryStream stream = new MemoryStream(buffer, dataSize, buffer.Length - dataSize, false))
				using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					var xmlSerializer = new XmlSerializer(typeof(T));
					operationParams = xmlSerializer.Deserialize(reader) as T;
				}
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				buffer = null;
			}

			return operationParams;
		}

		private void OnListenToPort(byte[] buffer)
		{
			var listenToPortParams = this.FillParams<ListenToPortParams>(ref buffer);

			CitrixErrors errors = null;
			bool isSupported = false;
			if (listenToPortParams != null)
			{
				if (this.databaseShortcutPath == null)
				{
					this.databaseShortcutPath = listenToPortParams.DatabaseShortcutPath;
				}

				// If the path differs, isSupported stays false and errors stays null, so the ack
				// reports failure with the bound path and nothing is shown.
				if (string.Compare(this.databaseShortcutPath, listenToPortParams.DatabaseShortcutPath) == 0)
				{
					errors = new CitrixErrors();
					// A non-null server means the requested port is now being served.
					isSupported = this.HttpManager.GetHttpServer(listenToPortParams.PortNumber, listenToPortParams.IsHttps, errors, true) != null;
				}

				var result = new OperationAckParams(listenToPortParams.Id, OperationKind.ListenToPort, isSupported);
				result.DatabaseShortcutPath = this.databaseShortcutPath;
				this.SendData(OperationKind.OperationAck, result);
				this.ShowErrors(errors);
			}
		}

		private void OnOpenUrl(byte[] buffer)
		{
			var errors = new CitrixErrors();
			try
			{
				var openUrlParams = this.FillParams<OpenUrlParams>(ref buffer);
				try
				{
					if (openUrlParams != null)
					{
						string url = openUrlParams.Url;
						if (openUrlParams.IsUrlLocalFile)
						{
							try
							{
								// For a local file, Url holds HTML content rather than an address.
								// It is written to a uniquely named temporary .html file, and that
								// file's path is what gets opened.
								url = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
								File.WriteAllText(url, openUrlParams.Url, Encoding.UTF8);
							}
							catch (ArgumentException ex)
							{
								errors.Add(CitrixErrorKind.AttentionError, ex.Message);
								return;
							}
							catch (IOException ex)
							{
								errors.Add(CitrixErrorKind.AttentionError, Resources.FileWriteError);
								errors.Add(CitrixErrorKind.AttentionError, ex.Message);
								return;
							}
						}
						else
						{
							// Any other URL must parse as an absolute http or https address,
							// otherwise an error is reported and nothing is started.
							if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
								|| (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
							{
								errors.Add(CitrixErrorKind.AttentionError, Resources.WebBrowserExecutionError);
								return;
							}

							url = uri.AbsoluteUri;
						}

						Process.Start(url);
					}
				}
				catch (System.ComponentModel.Win32Exception ex)
				{
					errors.Add(CitrixErrorKind.AttentionError, Resources.WebBrowserExecutionError);
					errors.Add(CitrixErrorKind.AttentionError, ex.Message);
				}
			}
			finally
			{
				// Runs on the early returns too, so errors collected before them are still shown.
				this.ShowErrors(errors);
			}
		}

		/// <summary>
		/// Has no effect when no manager exists, so a repeated call or the call from Dispose does
		/// nothing.
		/// </summary>
		private void OnStopListening()
		{
			if (this.httpManager != null)
			{
				this.httpManager.ProcessRequest -= HttpManager_ProcessRequest;
				this.httpManager.Dispose();
				this.httpManager = null;
				this.databaseShortcutPath = null;
			}
		}

		private void OnHttpResponse(byte[] buffer)
		{
			var httpResponseParams = this.FillParams<HttpResponseParams>(ref buffer);

			if (httpResponseParams != null)
			{
				// Drops replies with no operation id, replies for another path, and replies whose
				// request already timed out and was removed.
				if (httpResponseParams.OperationId.HasValue)
				{
					if (string.Compare(httpResponseParams.DatabaseShortcutPath, this.databaseShortcutPath) == 0)
					{
						lock (this.resetEventDictionnary)
						{
							if (this.resetEventDictionnary.TryGetValue(httpResponseParams.OperationId.Value, out ManualResetEvent eventManager))
							{
								this.receivedParamsDictionnary[httpResponseParams.OperationId.Value] = httpResponseParams;
								eventManager.Set();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows nothing for a null or empty list; otherwise shows one box with one message per
		/// line.
		/// </summary>
		private void ShowErrors(CitrixErrors errors)
		{
			if (errors?.Count > 0)
			{
				var sbError = new StringBuilder();
				foreach (CitrixError error in errors)
				{
					sbError.AppendLine(error.Message);
				}

				MessageBox.Show(sbError.ToString(), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Cleans the resources owned by the instance
		/// </summary>
		/// <param name="value"><c>True</c> to release both managed and unmanaged resources; <c>False</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool value)
		{
			base.Dispose(value);
			this.OnStopListening();
		}

		private Dictionary<Guid, ManualResetEvent> resetEventDictionnary = new Dictionary<Guid, ManualResetEvent>();
		/// <summary>
		/// In milliseconds: each forwarded HTTP request waits at most 15 seconds for its reply.
		/// </summary>
		private int waitTimeOut = 15000; // 15 sec max

		/// <summary>
		/// Holds replies keyed by request Guid. OnHttpResponse writes them and
		/// HttpManager_ProcessRequest reads and removes them, both under the lock on
		/// resetEventDictionnary.
		/// </summary>
		private Dictionary<Guid, OperationParams> receivedParamsDictionnary = new Dictionary<Guid, OperationParams>();

		private void OnSelectFolderPath(byte[] buffer)
		{
			var operationParams = this.FillParams<OperationParams>(ref buffer);

			CitrixErrors errors = null;
			bool isSuccess = false;
			if (operationParams != null)
			{
				if (this.databaseShortcutPath == null)
				{
					this.databaseShortcutPath = operationParams.DatabaseShortcutPath;
				}

				string selectedPath = null;
				if (string.Compare(this.databaseShortcutPath, operationParams.DatabaseShortcutPath) == 0)
				{
					errors = new CitrixErrors();

					using (var folderBrowser = new FolderBrowserDialog())
					{
						Win32Window window = null;
						// The dialog's owner is the main window handle of the current process.
						using (var process = Process.GetCurrentProcess())
						{
							if (process != null)
							{
								window = new Win32Window(process.MainWindowHandle);
							}
						}

						isSuccess = folderBrowser.ShowDialog(window) == DialogResult.OK;
						if (isSuccess)
						{
							selectedPath = folderBrowser.SelectedPath;
						}
					}
				}

				// The reply carries the success flag and, only when the user pressed OK, the
				// chosen path. A path mismatch sends false without showing the dialog.
				var result = new SelectFolderPathParams(operationParams.Id, OperationKind.SelectFolderPath, isSuccess);
				result.DatabaseShortcutPath = this.databaseShortcutPath;

				if (isSuccess)
				{
					result.Path = selectedPath;
				}

				this.SendData(OperationKind.SelectFolderPath, result);
				this.ShowErrors(errors);
			}
		}

		private void OnStartWebBrowser(byte[] buffer)
		{
			var errors = new CitrixErrors();
			try
			{
				var startWebBrowserParams = this.FillParams<StartWebBrowserParams>(ref buffer);
				try
				{
					if (startWebBrowserParams != null)
					{
						// Only a Win32Exception from starting the browser is collected into errors
						// here.
						WebBrowserWrapper.StartWebBrowser(new Uri(startWebBrowserParams.Url), startWebBrowserParams.WebBrowserType);
					}
				}
				catch (System.ComponentModel.Win32Exception ex)
				{
					errors.Add(CitrixErrorKind.AttentionError, Resources.WebBrowserExecutionError);
					errors.Add(CitrixErrorKind.AttentionError, ex.Message);
				}
			}
			finally
			{
				this.ShowErrors(errors);
			}
		}
	}
}
