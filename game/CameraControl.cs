/*
 * Keeps the main camera on a target: each late update puts the camera at the target's position
 * plus offset, looking at the target.
 */
using UnityEngine;

public class CameraControl : Singleton<CameraControl>
{
    public Transform target;
    public Vector3 offset = new Vector3(0, 10, -10);

    public void OnUpdate(float dt)
    {
        Camera camera = Camera.main;
        if (target == null || camera == null)
        {
            return;
        }
        camera.transform.position = target.position + offset;
        camera.transform.LookAt(target.position);
    }
}
