/*
 * Sends and receives XML-serialized objects over a local Windows named pipe: one side writes
 * through a write-only client, the other listens with a server. StartListening creates a server
 * instance that waits asynchronously. When a client connects, CreateCallbackObjectFromStream reads
 * the message, deserializes it through GetCallbackObject and passes it to the caller's callback on
 * the thread pool, then replaces the server instance so the next client can connect. SendObject
 * connects if needed, writes one serialized object and waits for the server to read it.
 * _readingLock keeps the read handler and StopListening's disposal from overlapping, and
 * _isListening decides whether a completed wait is handled at all.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Common.Utils
{
	public class FusionPipe<TPipeObject> where TPipeObject : SerializableXmlObject<TPipeObject>
	{
		/// <summary>
		/// The constructor appends the current user name, so a client and a server only meet when
		/// both use the same base name and run under the same user name.
		/// </summary>
		protected string _pipeName;

		protected NamedPipeClientStream _pipeClient;
		protected NamedPipeServerStream _pipeServer;

		protected bool _isListening;

		/// <summary>
		/// Both the connection handler and StopListening take this inside a using block, so it is
		/// released even when their code throws.
		/// </summary>
		protected Misc.LockOptions _readingLock = new Misc.LockOptions(1, 1, default(TimeSpan));

		private ZALRIRO.Common.Utils.ILogWriter _log;

		public FusionPipe(string pipeName, ZALRIRO.Common.Utils.ILogWriter log)
		{
            //Group Id + User Id to unique identify server and admin user
            _pipeName = pipeName + Environment.UserName;
			_log = log;
		}
		
		public bool IsConnected
		{
			get { return _pipeClient.IsConnected; }
		}

		public void OpenPipeClient()
		{
			WriteMessage("Connecting to pipe...");

			// "." means the local machine, and the client may only write.
			_pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.Asynchronous);
			try
			{
				// Waits at most 5000 ms. On timeout or any failure the stream is disposed and the
				// exception is rethrown to the caller.
				_pipeClient.Connect(5000);
			}
			catch
			{
				ClosePipeClient();
				throw;
			}

			WriteMessage("Connected to pipe");
		}
		
		public void ClosePipeClient()
		{
			if (_pipeClient != null)
			{
				_pipeClient.Dispose();
				_pipeClient = null;
			}
		}

		public void StopListening()
		{
			// Cleared before the background disposal, so a connection that completes after this
			// point is not handled.
			_isListening = false;

			// Disposal runs on a task so the caller does not wait for a read that holds the lock.
			// This method returns before the server is actually disposed.
			Task.Run(() =>
			{
				using (_readingLock.Wait())
				{
					if (_pipeServer != null)
					{
						_pipeServer.Dispose();
						_pipeServer = null;
						WriteMessage("Stopped listening objects");
					}
				}
			});
		}

		public void StartListening(Func<TPipeObject, Task> pipeCallback)
		{
			// Must be set before the server exists, because the connection handler checks it.
			_isListening = true;

			try
			{
				CreatePipeServerStream(pipeCallback);
			}
			catch (Exception ex)
			{
				// Failures are only logged, so the caller cannot tell whether listening started.
				WriteError("StartListening Exception!", ex);
			}
		}

		private void CreatePipeServerStream(Func<TPipeObject, Task> pipeCallback)
		{
			// At most one server instance is kept. A call made while one exists does nothing.
			if (_pipeServer != null)
				return;
			
			// One rule grants these rights to the current user and another to the built-in
			// Administrators group. No other account gets a rule.
			var rights = PipeAccessRights.ReadData
						| PipeAccessRights.WriteData
						| PipeAccessRights.ReadAttributes
						| PipeAccessRights.WriteAttributes
						| PipeAccessRights.ReadExtendedAttributes
						| PipeAccessRights.WriteExtendedAttributes
						| PipeAccessRights.CreateNewInstance
						| PipeAccessRights.ReadPermissions;
			
			var security = new PipeSecurity();
			using (var identity = WindowsIdentity.GetCurrent())
			{
				security.AddAccessRule(new PipeAccessRule(identity.User, rights, AccessControlType.Allow));
			}
			security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), rights, AccessControlType.Allow));
			
			_pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, security);

			WriteMessage("Instance created, opening pipe...");
			
			// The callback travels as the async state, so the completion handler can get it back
			// from the IAsyncResult.
			_pipeServer.BeginWaitForConnection(CreateCallbackObjectFromStream, pipeCallback);

			WriteMessage("Waiting for connections...");
		}

		/// <summary>
		/// Runs when BeginWaitForConnection completes. Because it is async void, only the
		/// exceptions caught inside it are reported, through the log.
		/// </summary>
		public async void CreateCallbackObjectFromStream(IAsyncResult ar)
		{
			using (await _readingLock.WaitAsync())
			{
				// After StopListening nothing is read and no new server is created, so listening
				// ends here.
				if (_isListening)
				{
					try
					{
						WriteMessage("Received data");

						var pipeCallback = (Func<TPipeObject, Task>)ar.AsyncState;

						//Wait for client connection. After function ends pipe connection is established
						_pipeServer.EndWaitForConnection(ar);

						//Start reading
						using (var sr = new StreamReader(_pipeServer))
						{
							string input;

							// ReadToEnd returns only when the client closes its end. The client
							// does that after each send, so in practice one object arrives per
							// connection.
							while (_pipeServer != null && _pipeServer.IsConnected && !string.IsNullOrEmpty(input = sr.ReadToEnd()))
							{
								var pipeObject = GetCallbackObject(input);
								
								// The callback is started without being awaited, so its work does
								// not hold the lock.
								Task.Run(() => pipeCallback(pipeObject));
							}
						}

						// Each connection uses up one server instance. Disposing it and creating a
						// new one lets the next client connect.
						_pipeServer.Dispose();
						_pipeServer = null;
						
						//Create new stream server
						CreatePipeServerStream(pipeCallback);
					}
					catch (Exception ex)
					{
						WriteError("CreateCallbackObjectFromStream Exception!", ex);

						try
						{
							_pipeServer?.Dispose();
							_pipeServer = null;

							//Create new stream server
							CreatePipeServerStream((Func<TPipeObject, Task>)ar.AsyncState);
						}
						catch (Exception innerEx)
						{
							WriteError("CreateCallbackObjectFromStream Exception!", innerEx);
						}
					}
				}
			}
		}

		public void SendObject(TPipeObject pipeObject)
		{
			// Only a connection opened because none existed is closed at the end of this call.
			var wasClosed = false;

			if (_pipeClient == null)
			{
				wasClosed = true;
				OpenPipeClient();
			}
			else if (!_pipeClient.IsConnected)
			{
				// A previous send closed the stream; each message needs its own connection.
				ClosePipeClient();
				OpenPipeClient();
			}

			if (_pipeClient.IsConnected)
			{
				WriteMessage("Sending data");

				var serverString = GetSendableObject(pipeObject);

				if (serverString != null)
				{
					// Disposing the writer also closes the client pipe stream. That close is what
					// ends the server's ReadToEnd, and it is why the next send finds the client
					// disconnected.
					using (var sw = new StreamWriter(_pipeClient))
					{
						sw.Write(serverString);
						sw.Flush();
						// Blocks until the server has read every byte written.
						_pipeClient.WaitForPipeDrain();

						WriteMessage("Data sent");
					}
				}
			}

			if (wasClosed)
			{
				ClosePipeClient();
			}
		}

		protected virtual TPipeObject GetCallbackObject(string serverString)
		{
			return SerializableXmlObject<TPipeObject>.Deserialize(serverString);
		}
		
		protected virtual string GetSendableObject(TPipeObject pipeObject)
		{
			// A null object gives an empty string, not null.
			var serverString = string.Empty;

			if (pipeObject != null)
			{
				serverString = pipeObject.Serialize();
			}

			return serverString;
		}

		private void WriteMessage(string message)
		{
			message = _pipeName + ": " + message;
			// Each message gets the pipe name as a prefix, and messages are dropped when no log
			// was given.
			_log?.Information(message);
		}

		private void WriteError(string message, Exception ex)
		{
			message = _pipeName + ": " + message;
			_log?.Error(message, ex);
		}
	}
}
