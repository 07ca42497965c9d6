/*
 * Describes a named data model: a column header, plus actions that each map to a list of argument
 * names, given directly or parsed from delimited strings. It keeps one DataModelRequest per action
 * name, created on first use by GetModelRequest and reused afterwards, and the handler and
 * conditions of the latest call are applied to that request. GetRowType reports the Row type for
 * the model, which is DataMatrix.Row unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;

using EvdaFen.Net.Protocol;

namespace EvdaFen.Net.Datamodel
{
	public class DataModel
	{
		public class HeaderList : List<string>
		{
		}

		public class Conditions : RequestParams
		{
		}

		public delegate void DataMatrixHandler(DataMatrix dataMatrix, DataModelRequest dataModelRequest);
		public delegate void JsonResponseHandler(JsonResponse jsonResponse, DataModelRequest dataModelRequest);

		public delegate DataModelRequest DoAction(JsonResponseHandler jsonResponseHandler, Conditions conditions);
		public delegate DataModelRequest FindAction(DataMatrixHandler dataMatrixHandler, Conditions conditions);

		public class DataModelRequestList : Dictionary<string, DataModelRequest>
		{
		}

		public class ArgumentList : List<string>
		{
		}

		public class ActionDictionary : Dictionary<string, ArgumentList>
		{
		}

		protected string name;
		protected HeaderList header;
		protected ActionDictionary actions;

		protected DataModelRequestList modelRequests;

		public DataModel() : this(null)
		{
		}

		/// <summary>
		/// Goes through the string constructor with empty header and action text, so parsing is
		/// skipped and the header and action fields stay null until their properties create them.
		/// </summary>
		public DataModel(string name) : this(name, string.Empty, string.Empty)
		{
		}

		public DataModel(string name, HeaderList header) : this(name, header, null)
		{
		}

		public DataModel(string name, ActionDictionary actions) : this(name, null, actions)
		{
		}

		public DataModel(string name, HeaderList header, ActionDictionary actions)
		{
			this.name = name;
			this.header = header;
			this.actions = actions;
		}

		/// <summary>
		/// Header "id,name" becomes [id, name], and actions "save:id,name;load:id" become save →
		/// [id, name] and load → [id]. Parts are not trimmed, a segment without exactly one colon
		/// is skipped, and a repeated action name makes Actions.Add throw.
		/// </summary>
		public DataModel(string name, string header, string actions)
		{
			this.name = name;

			if (header != null && header != string.Empty)
			{
				foreach (string headerName in header.Split(','))
				{
					Header.Add(headerName);
				}
			}

			if (actions != null && actions != string.Empty)
			{
				foreach (string action in actions.Split(';'))
				{
					string[] parts = action.Split(':');

					if (parts.Length == 2)
					{
						string actionName = parts[0];
						string[] args = parts[1].Split(',');

						ArgumentList arguments = new ArgumentList();
						foreach (string arg in args)
						{
							arguments.Add(arg);
						}

						Actions.Add(actionName, arguments);
					}
				}
			}
		}

		public string Name { get { return name; } set { name = value; } }
		public HeaderList Header { get { if (header == null) header = new HeaderList(); return header; } set { header = value; } }
		public ActionDictionary Actions { get { if (actions == null) actions = new ActionDictionary(); return actions; } set { actions = value; } }

		public virtual Type GetRowType() // It can be override by inherited classes, but it must return a subclass of DataMatrix.Row class
		{
			return typeof(DataMatrix.Row);
		}

		/// <summary>
		/// Returns null, not an empty list, for an unknown action.
		/// </summary>
		public ArgumentList GetActionArguments(string actionName)
		{
			if (Actions.ContainsKey(actionName))
			{
				return Actions[actionName];
			}

			return null;
		}

		/// <summary>
		/// Reuses the cached request for the action and calls NoHandler on it, or creates a new
		/// one; the conditions are passed to Parameters only when they are not null.
		/// </summary>
		public DataModelRequest GetModelRequest(string actionName, Conditions conditions)
		{
			if (modelRequests == null) modelRequests = new DataModelRequestList();

			if (modelRequests.ContainsKey(actionName))
			{
				modelRequests[actionName].NoHandler();
			}
			else
			{
				modelRequests[actionName] = new DataModelRequest(this, actionName);
			}

			if (conditions != null) modelRequests[actionName].Parameters(conditions);
			return modelRequests[actionName];
		}

		/// <summary>
		/// Caches requests the same way as above, but an existing request gets the given JSON
		/// handler and a new request is built with it.
		/// </summary>
		public DataModelRequest GetModelRequest(string actionName, JsonResponseHandler jsonResponseHandler, Conditions conditions)
		{
			if (modelRequests == null) modelRequests = new DataModelRequestList();

			if (modelRequests.ContainsKey(actionName))
			{
				modelRequests[actionName].Handler(jsonResponseHandler);
			}
			else
			{
				modelRequests[actionName] = new DataModelRequest(this, actionName, jsonResponseHandler);
			}

			if (conditions != null) modelRequests[actionName].Parameters(conditions);
			return modelRequests[actionName];
		}

		/// <summary>
		/// Works like the overload above but with a DataMatrix handler. The cache is keyed by
		/// action name alone, so a later call of any overload for the same action returns the same
		/// request object.
		/// </summary>
		public DataModelRequest GetModelRequest(string actionName, DataMatrixHandler dataMatrixHandler, Conditions conditions)
		{
			if (modelRequests == null) modelRequests = new DataModelRequestList();

			if (modelRequests.ContainsKey(actionName))
			{
				modelRequests[actionName].Handler(dataMatrixHandler);
			}
			else
			{
				modelRequests[actionName] = new DataModelRequest(this, actionName, dataMatrixHandler);
			}

			if (conditions != null) modelRequests[actionName].Parameters(conditions);
			return modelRequests[actionName];
		}
	}
}
