/*
 * Holds four URL strings read from the keys ios, android, amazon and web through
 * PJUtility.getString; virtual properties let callers read, replace or override them.
 */
using System.Collections;

public class ChoiceUrlsBO
{
	private string ios;
	private string android;
	private string amazon;
	private string web;
	
	/// <summary>
	/// Reads only these four keys; any other entries in res are ignored.
	/// </summary>
	public ChoiceUrlsBO(IDictionary res)
	{
		ios	= PJUtility.getString (res ["ios"]);
		
		
		android	= PJUtility.getString (res ["android"]);
		
		
		amazon	= PJUtility.getString (res ["amazon"]);
		
		
		web	= PJUtility.getString (res ["web"]);
		
		
	}
	
	public virtual string Ios {
		get {
			return ios;
		}
		set {
			ios = value;
		}
	}
	
	public virtual string Android {
		get {
			return android;
		}
		set {
			android = value;
		}
	}
	
	
	public virtual string Amazon {
		get {
			return amazon;
		}
		set {
			amazon = value;
		}
	}
	
	public virtual string Web {
		get {
			return web;
		}
		set {
			web = value;
		}
	}
	
}
