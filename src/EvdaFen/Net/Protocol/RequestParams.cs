using System.Collections;
using EvdaFen.Net.Protocol;
using System.Collections.Generic;
namespace EvdaFen.Net.Protocol
{
	/// <summary>
	/// Named request parameters, sent as a request's "params".
	/// </summary>
	public class RequestParams : Dictionary<string, object>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RequestParams"/> class.
		/// </summary>
		public RequestParams()
			: base()
		{

		}
		/// <summary>
		/// Toes the hashtable.
		/// </summary>
		/// <returns></returns>
		public Hashtable ToHashtable()
		{
			Hashtable hash = new Hashtable();
			foreach (KeyValuePair<string, object> pair in this)
			{
				// Dictionary keys are unique, so Add never meets a duplicate here. Hashtable does
				// not keep the entry order.
				hash.Add(pair.Key, pair.Value);
			}
			return hash;
		}
	}
}
