/*
 * Describes one call inside a JSON batch. Each instance takes the next id from a static counter
 * and holds a type, an optional bind object and a Hashtable of parameters limited to types
 * MiniJSON can encode. It becomes a JsonRequestObject when the batch is serialized, and Send wraps
 * it alone in a new JsonRequest.
 */
using System;
using EvdaFen.Net.Service;
using System.Collections;
using System.Collections.Generic;

namespace EvdaFen.Net.Protocol
{
	public class HeaderRequest
	{
		private static int lastRequestId = 0;

		private int id;
		private JsonRequestType type;
		private Hashtable data;
        private object bind;
        public int Priority = 0;
		
		public HeaderRequest() : this(JsonRequestType.Header) { }
		public HeaderRequest(JsonRequestType type) : this (type, null) { }
		public HeaderRequest(JsonRequestType type, object bind) {
            // Post-increment, so the first instance gets id 0 and the next gets 1.
            this.id = HeaderRequest.lastRequestId++;
			this.type = type;
            this.bind = bind;
		}

		public int Id {
			get { return id; }
			set { id = value; }
		}

        public object Bind {
            get { return bind; }
        }
		
		public Hashtable Data {
			get { return data; }
		}
		
		public void SetData (string key, object value) {
			if (data == null)
				data = new Hashtable();

			// Null is accepted, while other objects such as a List throw.
			if (value != null && !value.GetType().IsArray && !(value is string) && !(value is char) && !(value is Hashtable) && !(value is Dictionary<string, string>) && !(value is Dictionary<string, object>) && !(value is ArrayList) && !(value is bool) && !value.GetType().IsPrimitive)
				throw new NotSupportedException("HeaderRequest: only array, string, char, hashtable, arraylist, boolean and primitive types are supported by MiniJSON");
			
			// Hashtable.Add throws ArgumentException if the key was already set.
			data.Add(key, value);
		}
		
		public JsonRequestObject ToJsonRequestObject () {
            JsonRequestObject obj = new JsonRequestObject();
            obj.id = this.Id;
            obj.type = JsonRequest.RequestTypeToString(this.type);
            obj.data = this.data;
			return obj;
		}
		
		protected JsonRequestType RequestType {
			get { return type; }
		}
		
		public void Send () {
			JsonRequest request = new JsonRequest();
			request.AddRequest(this);
			request.Send();
		}
	}
}
