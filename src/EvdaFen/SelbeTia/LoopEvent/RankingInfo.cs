/*
 * Holds one ranking entry built from a response Hashtable, read-only once constructed. Any missing
 * key leaves its default of an empty string or 0, and numeric fields are parsed from strings with
 * int.Parse.
 */
using UnityEngine;
using System.Collections;

namespace EvdaFen.SelbeTia.LoopEvent{
	public class RankingInfo {
	string userId = string.Empty;
	string userName = string.Empty;
	string userProfilePicPath = string.Empty;
	string picPath = string.Empty;
	int rank = 0;
	int rankScore = 0;
	int win = 0;
	int lost = 0;
	/// <summary>
	/// Since "as string" yields null for a non-string value, a present key can leave a text field
	/// null, and int.Parse then throws.
	/// </summary>
	public RankingInfo(Hashtable data){
		if(data.ContainsKey("user_id")){
			userId = (data["user_id"] as string);
		}
		if(data.ContainsKey("user_name")){
			userName = (data["user_name"] as string);
		}
		if(data.ContainsKey("user_profile_pic")){
			userProfilePicPath = (data["user_profile_pic"] as string);
		}
		if(data.ContainsKey("pic")){
			picPath = (data["pic"] as string);
		}
		if(data.ContainsKey("rank")){
			rank = int.Parse(data["rank"] as string);
		}
		if(data.ContainsKey("rank_score")){
			rankScore = int.Parse(data["rank_score"] as string);
		}
		if(data.ContainsKey("win")){
			win = int.Parse(data["win"] as string);
		}
		if(data.ContainsKey("lost")){
			lost = int.Parse(data["lost"] as string);
		}

	}
	public string UserId{
		get{
			return userId;
		}
	}
	public string UserName{
		get{
			return userName;
		}
	}
	public string UserProfilePicPath{
		get{
			return userProfilePicPath;
		}
	}
	public string PicPath{
		get{
			return picPath;
		}
	}
	public int Rank{
		get{
			return rank;
		}
	}
	/// <summary>
	/// The stored integer is widened on read, for example 1200 becomes 1200f.
	/// </summary>
	public float RankScore{
		get{
			return rankScore;
		}
	}
	public int Win{
		get{
			return win;
		}
	}
	public int Lost{
		get{
			return lost;
		}
	}
}
}
