/*
 * Collects child Walls, inactive ones included, into an array ordered by WallIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoutiqueIndexer : MonoBehaviour {

    public Wall[] Walls;
    
    public void MapWalls()
    {
        Dictionary<int,Wall> tempWalls = new Dictionary<int, Wall>();
        Wall[] tempWallsArray = GetComponentsInChildren<Wall>(true);
        foreach(Wall tempWall in tempWallsArray)
        {
            // Duplicate WallIndex values make Add throw.
            tempWalls.Add(tempWall.WallIndex,tempWall);
        }
        Debug.Log(tempWalls.Count + " Walls Found...");
        Walls = new Wall[tempWalls.Count];
        for (int i = 0; i < Walls.Length;i++ )
        {
            // Indices must run 0 to count-1 without gaps, or this lookup throws.
            Walls[i] = tempWalls[i];
        }
    }
}
