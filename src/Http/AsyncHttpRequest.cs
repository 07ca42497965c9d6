using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using System.Text;

namespace Http
{
	public class AsyncHttpRequest  
	{
		public static string method="GET";
		public static string protocol="HTTP/1.1";
		public static byte[] EOL = {0x0d,0x0a};//\r\n
		
		private static string host = "downloads.example";
		private const int port = 10001;
		
		// The response from the remote device.
		private String response = string.Empty;


		
		// ManualResetEvent instances signal completion.
		private ManualResetEvent connectDone = new ManualResetEvent(false);
		private ManualResetEvent sendDone = new ManualResetEvent(false);
		private ManualResetEvent receiveDone = new ManualResetEvent(false);
		

		private void StartClient() {
			// Connect to a remote device.
			try {
				IPHostEntry host_entry = Dns.GetHostEntry(host);
				// Only the first resolved address is used, and the socket is IPv4, so a first
				// address that is IPv6 would fail to connect.
				IPAddress ipAddress = host_entry.AddressList[0];				
				IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

				Uri uri = new Uri("http://downloads.example:10001/Download/omg/bundles/7.32/a1a00ca9/packing_list.json");

				Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);			 
				client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
				// The connect callback sets this event on failure too, so the wait returns even if
				// no connection was made.
				connectDone.WaitOne();

				// Send data
				byte[] request = Encoding.ASCII.GetBytes(string.Format("{0} {1} {2}", method.ToUpper(), uri.PathAndQuery, protocol));
				// Each Send is a separate BeginSend; their completion order is not guaranteed by
				// the shown code.
				Send(client,request  );
				Send(client,EOL  );
				Send(client,"Host: "+  uri.Host );
				Send(client,EOL  );
				Send(client,"Connection: close" );
				Send(client,EOL  );
				// A blank line ends the request headers; sendDone is set by the first completed
				// send, not the last.
				Send(client,EOL  );
				Send(client,EOL  );				
				sendDone.WaitOne();

				// Receive the response from the remote device.
				Receive(client);
			    // The response is read until the server closes the connection, so this waits for
			    // the peer to close.
			    receiveDone.WaitOne();

				// Release the socket. and close it
				client.Shutdown(SocketShutdown.Both);
				client.Close();

			} catch (Exception e) {
				Console.WriteLine(e.ToString());
			}
		}

		private void ConnectCallback(IAsyncResult ar) {
			try {			
				// Retrieve the socket from the state object.
				Socket client = (Socket) ar.AsyncState;

				// Complete the connection.
				client.EndConnect(ar);

				Console.WriteLine("Socket connected to {0}",
									client.RemoteEndPoint.ToString());


				// Signal that the connection has been made.
				connectDone.Set();
			} catch (Exception e) {
				UnityEngine.Debug.Log("Connect error:" +e.Message);
				Console.WriteLine(e.ToString());
				connectDone.Set();
			}
		}

		private void Receive(Socket client) {
			try {
				StateObject state = new StateObject();
				state.workSocket = client;

				// Begin receiving the data from the remote device.
				client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
					new AsyncCallback(ReceiveCallback), state);
			} catch (Exception e) {
				UnityEngine.Debug.Log("Receive Error:" + e.Message);
				Console.WriteLine(e.ToString());
				receiveDone.Set();
			}
		}

		private void ReceiveCallback( IAsyncResult ar ) 
		{
			try {
				// Retrieve the state object and the client socket 
				// from the asynchronous state object.
				StateObject state = (StateObject) ar.AsyncState;
				Socket client = state.workSocket;

				// Read data from the remote device.
				int bytesRead = client.EndReceive(ar);

				if (bytesRead > 0) {
					// There might be more data, so store the data received so far.
					state.sb.Append(Encoding.ASCII.GetString(state.buffer,0,bytesRead));
					// Get the rest of the data.
					client.BeginReceive(state.buffer,0,StateObject.BufferSize,0,
						new AsyncCallback(ReceiveCallback), state);
				} else {
					// All the data has arrived; put it in response.
					if (state.sb.Length > 1) {
						response = state.sb.ToString();
					}
					// Signal that all bytes have been received.
					receiveDone.Set();
				}
			} catch (Exception e) {
				UnityEngine.Debug.Log("Receive callback error:"+ e.Message);
				Console.WriteLine(e.ToString());
				receiveDone.Set();
			}
		}

		private void Send(Socket client, String data) {
			// Convert the string data to byte data using ASCII encoding.
			byte[] byteData = Encoding.ASCII.GetBytes(data);

			// Begin sending the data to the remote device.
			client.BeginSend(byteData, 0, byteData.Length, 0, 
				new AsyncCallback(SendCallback), client);
		}

		private void Send(Socket client, byte[] byteData) {
			// Begin sending the data to the remote device.
			client.BeginSend(byteData, 0, byteData.Length, 0, 
				new AsyncCallback(SendCallback), client);
		}

		private void SendCallback(IAsyncResult ar) {
			try {
				// Retrieve the socket from the state object.
				Socket client = (Socket) ar.AsyncState;

				// Complete sending the data to the remote device.
				int bytesSent = client.EndSend(ar);

				// Signal that all bytes have been sent.
				sendDone.Set();
			} catch (Exception e) {
				UnityEngine.Debug.Log("Send callback error:" +e.Message);
				Console.WriteLine(e.ToString());
				sendDone.Set();
			}
		}
	
		
		public int Main(String[] args) {
			// The events are reset so a second call waits again instead of passing immediately.
			connectDone.Reset();
			sendDone.Reset();
			receiveDone.Reset();		

			
			// Runs synchronously on the calling thread and blocks until connect, send and receive
			// finish.
			StartClient();
			return 0;
		}
	}
}
