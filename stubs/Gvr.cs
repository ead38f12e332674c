// Stand-in for the headset's controller SDK, a device this machine lacks: the state that the device
// would give, set by the start each frame.
using UnityEngine;

public static class GvrController
{
    public static bool ClickButton, ClickButtonDown, AppButtonUp, TouchDown, TouchUp, IsTouching;
    public static Vector2 TouchPos; // 0..1, (0, 0) top left
}

public class GvrViewer
{
    public static readonly GvrViewer Instance = new GvrViewer();
    public bool BackButtonPressed;
}

public class GvrArmModel
{
    public static readonly GvrArmModel Instance = new GvrArmModel();
    public Vector3 pointerPosition;
    public Quaternion pointerRotation = Quaternion.identity;
}

public class GvrLaserPointer : MonoBehaviour
{
    public Color laserColor;
    public float maxReticleDistance;
}
