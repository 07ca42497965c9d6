/*
 * Wraps one remote statistics data model so callers can build requests by action name. The
 * constructor hands the base DataModel a table name, its column list and a string that maps each
 * action to its parameter names. Each action has two overloads. The first takes optional named
 * arguments, packs every one of them into a Conditions object in a fixed order, and forwards to
 * the second. The second passes the action name, the caller's handler and the conditions to
 * GetModelRequest and returns the resulting request. The nested Row type gives typed access to the
 * columns, and GetRowType names it to the base.
 */
namespace EvdaFen.Diagnostics.WebService {
	
	using System;
	using EvdaFen.Net.Datamodel;

	
	/*   
	 Column list: 
	 ActorName,ActionName,ActorId,TableName,FieldString,ActionDataMapping,Condition
EvdaFen_SelbeTia_SelbeTiaStatistics,event_id,device_id,event_time,event_date,parameter_value,json_parameter,findAll:event_id,device_id,event_time,event_date,parameter_value,json_parameter
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionGetPlatform:device_model,operating_system
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionRegisterDevice:app,device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionGetSession:
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionMakeSession:app,platform,device_unique_id,openudid,version_name,version_numbers
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionAddEvent:app,platform,session_id,event_type,device_unique_id,openudid,parm_string
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionTesting:app,platform,category,date
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionLogin:app,platform,session_id,device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version,openudid,macaddress,parm_string
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionLevelUp:app,platform,session_id,device_unique_id,openudid,level,parm_string
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionIAP:app,platform,session_id,device_unique_id,openudid,sku,iapStatus,receipt,iapType,parm_string
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionAdd:device_id,event_time,event_date,parameter_value,json_parameter
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionUpdate:event_id,device_id,event_time,event_date,parameter_value,json_parameter
EvdaFen_SelbeTia_SelbeTiaStatistics,,,,,,,actionDelete:event_id
	*/
	class EvdaFenStatWebService : DataModel {
		
		/// <summary>
		/// The third string is a series of entries separated by ';', each of the form
		/// name:param,param,... and the same as the column list in the comment above. For example,
		/// 'actionDelete:event_id' lists one parameter and 'actionGetSession:' lists none. Every
		/// action name passed to GetModelRequest in this class appears here as a key, and the keys
		/// each wrapper adds to its Conditions match that entry's parameter list. An action or
		/// parameter renamed in one place therefore has to be renamed in the other to stay matched.
		/// </summary>
		public EvdaFenStatWebService () : base ("EvdaFen_SelbeTia_SelbeTiaStatistics", "event_id,device_id,event_time,event_date,parameter_value,json_parameter", "findAll:event_id,device_id,event_time,event_date,parameter_value,json_parameter;actionGetPlatform:device_model,operating_system;actionRegisterDevice:app,device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version_name,openudid,macaddress;actionGetSession:;actionMakeSession:app,platform,device_unique_id,openudid,version_name,version_numbers;actionAddEvent:app,platform,session_id,event_type,device_unique_id,openudid,parm_string;actionTesting:app,platform,category,date;actionLogin:app,platform,session_id,device_unique_id,device_model,device_name,graphics_device_name,graphics_memory_size,operating_system,processor_count,processor_type,system_memory_size,screen_width,screen_height,version,openudid,macaddress,parm_string;actionLevelUp:app,platform,session_id,device_unique_id,openudid,level,parm_string;actionIAP:app,platform,session_id,device_unique_id,openudid,sku,iapStatus,receipt,iapType,parm_string;actionAdd:device_id,event_time,event_date,parameter_value,json_parameter;actionUpdate:event_id,device_id,event_time,event_date,parameter_value,json_parameter;actionDelete:event_id") {		
		}
		
		// Selects rows from a table
		public EvdaFen.Net.Datamodel.DataModelRequest FindAll (object event_id=null, object device_id=null, object event_time=null, object event_date=null, object parameter_value=null, object json_parameter=null, EvdaFen.Net.Datamodel.DataModel.DataMatrixHandler dataMatrixHandler=null) {
			// Every column is added, including ones left at their null default, so these
			// conditions always hold the same six keys in table order; how null values are treated
			// is up to Conditions and the base request code.
			Conditions conditions = new Conditions ();
			
			conditions.Add ("event_id", event_id);
			conditions.Add ("device_id", device_id);
			conditions.Add ("event_time", event_time);
			conditions.Add ("event_date", event_date);
			conditions.Add ("parameter_value", parameter_value);
			conditions.Add ("json_parameter", json_parameter);
			// FindAll alone takes a DataMatrixHandler; every other action here takes a
			// JsonResponseHandler.
			return FindAll (conditions, dataMatrixHandler);
		}
		
		// Selects rows from a table
		public DataModelRequest FindAll (Conditions conditions, DataModel.DataMatrixHandler dataMatrixHandler) {
			// This overload lets a caller build or reuse a Conditions object directly, for example
			// with only some keys set, instead of going through the named-argument wrapper that
			// always adds all six.
			return GetModelRequest ("findAll", dataMatrixHandler, conditions);
		}

		/// <summary>
		/// Example: ActionGetPlatform(device_model: x) adds device_model=x and
		/// operating_system=null, then forwards to the two-argument overload with the handler,
		/// which may itself be null.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionGetPlatform (object device_model=null, object operating_system=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("device_model", device_model);
			conditions.Add ("operating_system", operating_system);
			return ActionGetPlatform (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionGetPlatform (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionGetPlatform", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Adds all fifteen parameters of the actionRegisterDevice entry in the same order as that
		/// entry; the handler is the only argument not put into the conditions.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionRegisterDevice (object app=null, object device_unique_id=null, object device_model=null, object device_name=null, object graphics_device_name=null, object graphics_memory_size=null, object operating_system=null, object processor_count=null, object processor_type=null, object system_memory_size=null, object screen_width=null, object screen_height=null, object version_name=null, object openudid=null, object macaddress=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("device_model", device_model);
			conditions.Add ("device_name", device_name);
			conditions.Add ("graphics_device_name", graphics_device_name);
			conditions.Add ("graphics_memory_size", graphics_memory_size);
			conditions.Add ("operating_system", operating_system);
			conditions.Add ("processor_count", processor_count);
			conditions.Add ("processor_type", processor_type);
			conditions.Add ("system_memory_size", system_memory_size);
			conditions.Add ("screen_width", screen_width);
			conditions.Add ("screen_height", screen_height);
			conditions.Add ("version_name", version_name);
			conditions.Add ("openudid", openudid);
			conditions.Add ("macaddress", macaddress);
			return ActionRegisterDevice (conditions, jsonResponseHandler);
		}
		
		/// <summary>
		/// The action name here is spelled exactly as its key in the constructor's mapping string.
		/// </summary>
		public DataModelRequest ActionRegisterDevice (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionRegisterDevice", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// actionGetSession has an empty parameter list in the mapping, so this overload sends an
		/// empty Conditions object and only the handler varies.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionGetSession (EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			return ActionGetSession (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionGetSession (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionGetSession", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Values are typed as object and handed to Conditions.Add as they are, so a caller may
		/// pass an int for version_numbers or a string with no conversion in this class.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionMakeSession (object app=null, object platform=null, object device_unique_id=null, object openudid=null, object version_name=null, object version_numbers=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("openudid", openudid);
			conditions.Add ("version_name", version_name);
			conditions.Add ("version_numbers", version_numbers);
			return ActionMakeSession (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionMakeSession (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionMakeSession", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Carries session_id and event_type for one event along with the device identifiers;
		/// parm_string is passed like any other value, with no formatting here.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionAddEvent (object app=null, object platform=null, object session_id=null, object event_type=null, object device_unique_id=null, object openudid=null, object parm_string=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("session_id", session_id);
			conditions.Add ("event_type", event_type);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("openudid", openudid);
			conditions.Add ("parm_string", parm_string);
			return ActionAddEvent (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionAddEvent (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionAddEvent", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Adds the four values in the order of the actionTesting entry, then forwards them with
		/// the handler.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionTesting (object app=null, object platform=null, object category=null, object date=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("category", category);
			conditions.Add ("date", date);
			return ActionTesting (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionTesting (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionTesting", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// actionLogin sends the device description fields also used by actionRegisterDevice, plus
		/// platform, session_id and parm_string. It uses the key 'version' where
		/// actionRegisterDevice uses 'version_name'. Each key matches its own mapping entry, so
		/// neither should be renamed alone.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionLogin (object app=null, object platform=null, object session_id=null, object device_unique_id=null, object device_model=null, object device_name=null, object graphics_device_name=null, object graphics_memory_size=null, object operating_system=null, object processor_count=null, object processor_type=null, object system_memory_size=null, object screen_width=null, object screen_height=null, object version=null, object openudid=null, object macaddress=null, object parm_string=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("session_id", session_id);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("device_model", device_model);
			conditions.Add ("device_name", device_name);
			conditions.Add ("graphics_device_name", graphics_device_name);
			conditions.Add ("graphics_memory_size", graphics_memory_size);
			conditions.Add ("operating_system", operating_system);
			conditions.Add ("processor_count", processor_count);
			conditions.Add ("processor_type", processor_type);
			conditions.Add ("system_memory_size", system_memory_size);
			conditions.Add ("screen_width", screen_width);
			conditions.Add ("screen_height", screen_height);
			conditions.Add ("version", version);
			conditions.Add ("openudid", openudid);
			conditions.Add ("macaddress", macaddress);
			conditions.Add ("parm_string", parm_string);
			return ActionLogin (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionLogin (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionLogin", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Example: ActionLevelUp(app: a, session_id: s, level: 5) yields seven keys: app=a,
		/// platform=null, session_id=s, device_unique_id=null, openudid=null, level=5,
		/// parm_string=null.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionLevelUp (object app=null, object platform=null, object session_id=null, object device_unique_id=null, object openudid=null, object level=null, object parm_string=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("session_id", session_id);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("openudid", openudid);
			conditions.Add ("level", level);
			conditions.Add ("parm_string", parm_string);
			return ActionLevelUp (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionLevelUp (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionLevelUp", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Passes the purchase fields sku, iapStatus, receipt and iapType after the shared app,
		/// platform, session and device identifiers, ten keys in all.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionIAP (object app=null, object platform=null, object session_id=null, object device_unique_id=null, object openudid=null, object sku=null, object iapStatus=null, object receipt=null, object iapType=null, object parm_string=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("app", app);
			conditions.Add ("platform", platform);
			conditions.Add ("session_id", session_id);
			conditions.Add ("device_unique_id", device_unique_id);
			conditions.Add ("openudid", openudid);
			conditions.Add ("sku", sku);
			conditions.Add ("iapStatus", iapStatus);
			conditions.Add ("receipt", receipt);
			conditions.Add ("iapType", iapType);
			conditions.Add ("parm_string", parm_string);
			return ActionIAP (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionIAP (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionIAP", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// actionAdd has no event_id among its parameters, unlike actionUpdate and actionDelete,
		/// which both lead with it.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionAdd (object device_id=null, object event_time=null, object event_date=null, object parameter_value=null, object json_parameter=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("device_id", device_id);
			conditions.Add ("event_time", event_time);
			conditions.Add ("event_date", event_date);
			conditions.Add ("parameter_value", parameter_value);
			conditions.Add ("json_parameter", json_parameter);
			return ActionAdd (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionAdd (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionAdd", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Sends all six columns with event_id first; any left null are still added as keys, so
		/// which ones count as set is decided by Conditions and the base.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionUpdate (object event_id=null, object device_id=null, object event_time=null, object event_date=null, object parameter_value=null, object json_parameter=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("event_id", event_id);
			conditions.Add ("device_id", device_id);
			conditions.Add ("event_time", event_time);
			conditions.Add ("event_date", event_date);
			conditions.Add ("parameter_value", parameter_value);
			conditions.Add ("json_parameter", json_parameter);
			return ActionUpdate (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionUpdate (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionUpdate", jsonResponseHandler, conditions);
		}

		/// <summary>
		/// Only event_id is put into the conditions.
		/// </summary>
		public EvdaFen.Net.Datamodel.DataModelRequest ActionDelete (object event_id=null, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler=null) {
			Conditions conditions = new Conditions ();
			
			conditions.Add ("event_id", event_id);
			return ActionDelete (conditions, jsonResponseHandler);
		}
		
		public DataModelRequest ActionDelete (Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {
			return GetModelRequest ("actionDelete", jsonResponseHandler, conditions);
		}
				
		/// <summary>
		/// Typed view of one row of this model; each property reads its column by the same name
		/// used in the constructor's column list.
		/// </summary>
		public class Row : EvdaFen.Net.Datamodel.DataMatrix.Row {
			
			// this is the designed data model
			public static EvdaFenStatWebService DataModel {
				// Each read builds a new EvdaFenStatWebService instance; nothing is cached.
				get {
					return new EvdaFenStatWebService ();
				}
			}
						
			/// <summary>
			/// event_id, device_id and parameter_value are read as int, while event_time,
			/// event_date and json_parameter are read as strings; how a missing or non-numeric
			/// value becomes an int is up to GetValueAsInt.
			/// </summary>
			public int EventId {
				get {
			        return GetValueAsInt ("event_id");
				}
			}
			
			public int DeviceId {
				get {
			        return GetValueAsInt ("device_id");
				}
			}
			
			/// <summary>
			/// Time and date come back as the stored strings, with no parsing into a date type
			/// here.
			/// </summary>
			public string EventTime {
				get {
			        return GetValueAsString ("event_time");
				}
			}
			
			public string EventDate {
				get {
			        return GetValueAsString ("event_date");
				}
			}
			
			public int ParameterValue {
				get {
			        return GetValueAsInt ("parameter_value");
				}
			}
			
			/// <summary>
			/// json_parameter is returned as text; any JSON decoding is left to the caller.
			/// </summary>
			public string JsonParameter {
				get {
			        return GetValueAsString ("json_parameter");
				}
			}
		}
		
		/// <summary>
		/// Overrides the base to name the nested Row as this model's row type, which links the
		/// model to the typed accessors above.
		/// </summary>
		public override Type GetRowType ()
		{
			return typeof(Row);
		}		
	}
}
