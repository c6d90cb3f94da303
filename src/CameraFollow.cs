/*
 * Moves the camera each frame toward the player's position plus a fixed offset, easing in with
 * SmoothDamp.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform player;
    /// <summary>
    /// Holds SmoothDamp's current speed from one frame to the next; the easing depends on it
    /// keeping its value between calls.
    /// </summary>
    Vector3 velocity = Vector3.zero;
    public float smoothing;
    public Vector3 offset;

    // Update is called once per frame
    void Update()
    {
        Vector3 targetPosition = player.position + offset;
        
        Vector3 cameraPostion = Vector3.SmoothDamp(transform.position,targetPosition,ref velocity,smoothing);

        transform.position = cameraPostion;
    }
}
