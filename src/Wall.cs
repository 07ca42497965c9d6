/*
 * Component holding a wall index and its OmgWallpaper reference.
 */
using UnityEngine;



public class Wall : MonoBehaviour {

    public int WallIndex = 0;


    public OmgWallpaper OmgWallpaper;

}
