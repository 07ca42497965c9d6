/*
 * Unity component holding one GameObject reference, reachable by field or property.
 */
using UnityEngine;

public class ImagePollManager : MonoBehaviour
{
	

		
	public GameObject imageUrl;
	
	public GameObject ImageUrl {
		get {
			return imageUrl;
		}
		set {
			imageUrl = value;
		}
	}
}
