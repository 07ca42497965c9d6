/*
 * Lazily created singleton that flies the scene camera to the given furniture whose view is
 * closest to the camera's current position. Furniture without a view is skipped. Nothing moves
 * when the camera is missing or when no view is found.
 */
using System.Collections.Generic;
using SellaZo.Services;
using UnityEngine;

/// <summary>
/// Moves the camera to the nearest of a set of furniture.
/// </summary>
public class PanToTargetCameraController
{
    private static PanToTargetCameraController _instance;

    public static PanToTargetCameraController Instance
    {
        // Created on first access and kept from then on.
        get { return _instance ?? (_instance = new PanToTargetCameraController()); }
    }

    public void PanToNearestFurniture(IEnumerable<OmgFurniture> furnitures)
    {
        var camera = EvdaFen.Simulation.CameraController.Instance;
        if (camera == null)
            return;
        Vector3 from = camera.transform.position;
        FurnitureView nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (var furniture in furnitures)
        {
            var view = GameController.Instance.FurnitureService.GetFurnitureView(furniture);
            if (view == null)
                continue;
            // Squared distances order the views the same way as true distances without taking a
            // square root; views 3 and 4 units away compare as 9 and 16.
            float distance = (view.transform.position - from).sqrMagnitude;
            // Strict less-than keeps the first of several equally near views.
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = view;
            }
        }
        if (nearest != null)
            camera.FlyTo(nearest.transform.position, true);
    }
}
