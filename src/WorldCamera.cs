using System;
using UnityEngine;

/// <summary>
/// The island camera. While enabled, a one-finger drag pans it over the ground and a pinch zooms
/// its field of view. MoveTo eases it over a point at its own height.
/// </summary>
public class WorldCamera : MonoBehaviour
{
    const float MinFOV = 30;
    const float MaxFOV = 80;
    const float ZoomSpeed = 0.1f;
    // How far past the grid's edge the ground point at the screen centre may be panned.
    const float PanMargin = 5;

    public Camera cam;

    private bool isEnabled = true;
    private float targetFOV = -1;

    private bool panning;
    private Vector3 panGroundPoint;

    private bool moving;
    private Vector3 moveTarget;
    private Action moveCallback;

    private Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

    void Awake()
    {
        if (null == cam)
        {
            cam = GetComponent<Camera>();
        }
    }

    public void Enable(bool enable)
    {
        isEnabled = enable;
        panning = false;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public void SetTargetFOV(float fov)
    {
        targetFOV = Mathf.Clamp(fov, MinFOV, MaxFOV);
    }

    public void MoveTo(Vector3 point, Action callback)
    {
        moveTarget = new Vector3(point.x, transform.position.y, point.z);
        moveCallback = callback;
        moving = true;
    }

    public void TranslateX(float delta)
    {
        translate(new Vector3(delta, 0, 0));
    }

    public void TranslateZ(float delta)
    {
        translate(new Vector3(0, 0, delta));
    }

    void Update()
    {
        if (targetFOV > 0 && Mathf.Abs(cam.fieldOfView - targetFOV) > 0.05f)
        {
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFOV, 0.15f);
        }

        if (moving)
        {
            transform.position = Vector3.Lerp(transform.position, moveTarget, 0.12f);
            if (Vector3.Distance(transform.position, moveTarget) < 0.05f)
            {
                transform.position = moveTarget;
                moving = false;
                Action callback = moveCallback;
                moveCallback = null;
                if (null != callback)
                {
                    callback();
                }
            }
        }

        // Input waits while the camera is on its way, so the arrival callback always runs.
        if (!isEnabled || moving)
        {
            panning = false;
            return;
        }

        if (Input.touchCount >= 2)
        {
            panning = false;
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);
            float prevDistance = ((touchZero.position - touchZero.deltaPosition) - (touchOne.position - touchOne.deltaPosition)).magnitude;
            float distance = (touchZero.position - touchOne.position).magnitude;
            // Fingers moving apart zoom in (a smaller field of view).
            SetTargetFOV((targetFOV > 0 ? targetFOV : cam.fieldOfView) + (prevDistance - distance) * ZoomSpeed);
        }
        else if (Input.GetMouseButtonDown(0))
        {
            panning = !UtilsUnity.IsPointerOverUIObject() && groundPoint(Input.mousePosition, out panGroundPoint);
        }
        else if (Input.GetMouseButton(0) && panning)
        {
            // Keeps the ground point first touched under the finger.
            Vector3 point;
            if (groundPoint(Input.mousePosition, out point))
            {
                Vector3 delta = panGroundPoint - point;
                translate(new Vector3(delta.x, 0, delta.z));
            }
        }
        else
        {
            panning = false;
        }
    }

    private bool groundPoint(Vector3 screenPoint, out Vector3 point)
    {
        Ray ray = cam.ScreenPointToRay(screenPoint);
        float distance;
        if (groundPlane.Raycast(ray, out distance))
        {
            point = ray.GetPoint(distance);
            return true;
        }
        point = Vector3.zero;
        return false;
    }

    // Moves the camera, but not further away from the island than the grid's edge plus a margin,
    // judged by the ground point seen at the screen centre.
    private void translate(Vector3 delta)
    {
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Vector3 before, after;
        bool hasBefore = groundPoint(screenCenter, out before);
        transform.position += delta;
        if (!hasBefore || !groundPoint(screenCenter, out after))
        {
            return;
        }
        float limitX = WorldManager.GridWidth / 2f + PanMargin;
        float limitZ = WorldManager.GridHeight / 2f + PanMargin;
        Vector3 position = transform.position;
        if (Mathf.Abs(after.x) > limitX && Mathf.Abs(after.x) > Mathf.Abs(before.x))
        {
            position.x -= delta.x;
        }
        if (Mathf.Abs(after.z) > limitZ && Mathf.Abs(after.z) > Mathf.Abs(before.z))
        {
            position.z -= delta.z;
        }
        transform.position = position;
    }
}
