/*
 * Forwards command add and remove requests to the DevConsole on the same object, returning false
 * when none is found and otherwise whatever the console returns.
 */
using UnityEngine;
[RequireComponent(typeof(DevConsole))]
public class ExtendCommand : MonoBehaviour
{
	public bool AddCommand(string _name , string _description , TheCommand _callback)
	{
		DevConsole con = GetComponent<DevConsole>();
		if(con == null)
			return false;
		return con.AddCommand(_name , _description , _callback);
	}
	public bool DelCommand(string _name)
	{
		DevConsole con = GetComponent<DevConsole>();
		if(con == null)
			return false;
		return con.DelCommand(_name);
	}
	void Start()
	{

	}
}
