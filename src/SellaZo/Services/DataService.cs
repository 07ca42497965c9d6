/*
 * Keeps an SQLite connection handed in through SetConnection, and offers Preload as a coroutine
 * that ends at once.
 */
using System.Collections;
using SQLite;
using UnityEngine;

namespace SellaZo.Services
{
public class DataService 
{
    private ISQLiteConnection _connection; 
	
	public DataService()
	{
	}
	
	public void SetConnection(ISQLiteConnection conn)
	{
		_connection = conn;
	}

	
	public IEnumerator Preload()
	{
		yield break;
	}
}
}
