/*
 * Empty Unity component, listed under Soccer/Cameras in the Add Component menu.
 */
using Soccer;
using UnityEngine;

namespace Soccer.Cameras
{
    [AddComponentMenu("Soccer/Cameras/BallCamera")]
    public class BallCamera : MonoBehaviour
    {
    }
}
