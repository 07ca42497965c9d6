/*
 * Switches a shop between a preview view and an editable component view, each shown with its own
 * container object. Entering the component view rebuilds the pathfinding grid graph so that it
 * matches the extent of the child rect grid.
 */
using UnityEngine;
using System.Linq;
using SellaZo.Models.DB;
using System;
using System.Collections.Generic;
using EvdaFen.Simulation;

public class ShopController : MonoBehaviour
{
    [Header("Preview")]
    public GameObject PreviewContainer;
    public GameObject ExpandArea;

    public Color PreviewColorFrom;
    public Color PreviewColorTo;

    [Header("Shop Component")]
	public GameObject ShopComponentContainer;
	public BoutiqueIndexer BoutiqueIndexer;

    public GameObject WallContainer;
    public GameObject[] WallSectionArray;

    public List<Collider> WallIntersectList;
    public Wall WallIntersectReplacement;

    public float NodeSize = 1.0f;
	// Use this for initialization
	void Awake ()
    {
        // Both views start hidden, so neither shows until one of the Enable methods is called.
        if (PreviewContainer)
        {
            PreviewContainer.SetActive(false);
        }
        
        if(ShopComponentContainer)
        {
            ShopComponentContainer.SetActive(false);
        }

	}

	void Start () {
	
	
	}
	// Update is called once per frame
	void Update ()
    {
	    
	}

    public void EnablePreviewShop()
    {
        ShopComponentContainer.SetActive(false);
        PreviewContainer.SetActive(true);

        // The camera moves only when the shop enters preview mode, not when it enters component
        // mode.
        var pos = ExpandArea.transform.position;
        CameraController.Instance.FlyTo(pos, true);
    }

    public void EnableShopComponent()
    {
        ShopComponentContainer.SetActive(true);
        PreviewContainer.SetActive(false);

        UpdateGrid(NodeSize);

    }


	public void UpdateGrid(float nodeSize=0)
	{
        // A zero argument, which is also the default, falls back to the inspector NodeSize.
        if (nodeSize == 0) nodeSize = NodeSize;

        var shop = this;

	    var grid = shop.GetComponentInChildren<GFRectGrid>();
        var gridsize = grid.renderTo-grid.renderFrom;
	    var astar = shop.GetComponentInChildren<AstarPath>();
        astar.astarData.Awake();
	    var graph = astar.astarData.gridGraph;

        graph.nodeSize = nodeSize;

        // The graph is three units deeper than the rect grid and its center is shifted back by 3.
        // For example, a grid size of (10, _, 8) with node size 1 gives Width 10 and Depth 11,
        // with center (5, 0, 2.5), so the graph spans x 0 to 10 and z -3 to 8. The casts truncate,
        // so a width of 10.5 still yields 10 nodes.
        graph.Width = (int) (gridsize.x/graph.nodeSize);
        graph.Depth = (int)((gridsize.z + 3) / graph.nodeSize);
        graph.center = new Vector3(gridsize.x / 2, 0, ((gridsize.z+3) / 2) - 3);
        // The size is recomputed from the new width and depth before Scan, so the scan builds
        // nodes over the updated area.
        graph.UpdateSizeFromWidthDepth();

        astar.Scan();
	}

    private Vector3 GetGridCenter(GFRectGrid grid)
    {
        Vector3 from;
        var from_ = grid.renderFrom;
        // The start point is moved back by 3 units in z. With renderFrom (0,0,0) and renderTo
        // (10,0,8), the result is (5, 0, 5.5), half the span.
        from = new Vector3(from_.x, grid.renderFrom.y, grid.renderFrom.z - 3);

        var gridSize = (grid.renderTo - from) / 2;
        return gridSize;
    }

    private GameObject GetGameObject(GameObject go, string name)
    {
        // The match is a case-insensitive substring test. It searches inactive children and the
        // object itself, and returns the first hit in hierarchy order.
        return go.GetComponentsInChildren<Transform>(true).Where(x =>x.name.ToLower().Contains(name.ToLower())).FirstOrDefault().gameObject;
    }
}
