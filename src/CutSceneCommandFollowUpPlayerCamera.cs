/*
 * Turns the camera toward the player's position plus AimPointOffset at a capped angular speed,
 * measured in real time, and ends the command once Time seconds have passed.
 */
using UnityEngine;
using System;

public sealed class CutSceneCommandFollowUpPlayerCamera : CutSceneCommand
{
  private Transform CameraTransform
  {
    get
    {
      return Scene.Camera.transform;
    }
  }

  private Vector3 Target
  {
    get
    {
      return Scene.Player.transform.position + AimPointOffset;
    }
  }

  public Vector3 AimPointOffset;
  public float Time = 3;
  public float AimSpeedDegreePerSecond = 15;

  private float m_InitialTime;
  private float m_LastTime;

  public override void Begin()
  {
    base.Begin();
    m_InitialTime = TimeControl.realTime;
    m_LastTime = m_InitialTime;
    Scene.Camera.enabled = false;
  }

  private float GetAngle()
  {
    var a = CameraTransform.forward;
    var b = (Target - CameraTransform.position).normalized;
    var dot = Vector3.Dot(a, b);

    // Returns radians, which is why the speed below is converted from degrees.
    var angle = (float)System.Math.Acos(dot);

    return angle;
  }

  public override bool Next()
  {
    var t = TimeControl.realTime;
    if (t > m_InitialTime + Time)
    {
      return false;
    }

    var target = Target;

    var angle = GetAngle();

    // Example: at 15 degrees per second with 0.1 s between calls, the step is 1.5 degrees. With 10
    // degrees left, Slerp covers 0.15 of the way to the full look-at rotation. Under 0.01 rad the
    // camera snaps.
    if (angle > 0.01)
    {
      var deltaTime = t - m_LastTime;

      var not_lerped_angle = this.AimSpeedDegreePerSecond * Mathf.Deg2Rad;
      var max_angle = not_lerped_angle * deltaTime;

      var lerp_angle = Math.Min(angle, max_angle);

      var old_rotation = CameraTransform.rotation;
      CameraTransform.LookAt(target);
      var new_rotation = CameraTransform.rotation;

      CameraTransform.rotation = Quaternion.Slerp(old_rotation, new_rotation, lerp_angle / angle);
    }
    else
    {
      CameraTransform.LookAt(target);
    }
    m_LastTime = t;

    return true;
  }
}
