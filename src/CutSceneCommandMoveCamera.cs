/*
 * Moves the scene camera from a start pose to this command's own transform over distance divided
 * by Speed seconds of real time. The start is the live camera pose, unless an earlier command of
 * this type recorded its end pose in the shared static list. Begin consumes and clears that list,
 * and End records this command's pose, so consecutive moves start where the previous one was meant
 * to end. Each call computes a target pose along the straight path, and the camera then chases
 * that pose.
 */
using UnityEngine;

public sealed class CutSceneCommandMoveCamera : CutSceneCommand
{
  public float Speed = 3f;

  private float m_InitialTime = 0;
  private float m_PreviousTime = 0;
  private float m_DeltaTime = 0;
  private Vector3 m_InitialCameraPosition;
  private Quaternion m_InitialCameraRotation;
  private float m_InvTime = 0;
  private float m_Time = 0;
  private float m_AngularVel = 0;

  private struct InitialTrackData
  {
    public Vector3 position;
    public Quaternion rotation;

    public InitialTrackData(Vector3 p, Quaternion r)
    {
      position = p; rotation = r;
    }
  }
  private static System.Collections.Generic.List<InitialTrackData> m_InitialTrackData = new System.Collections.Generic.List<InitialTrackData>();
  public static void CleanupInitialTrackData()
  {
    m_InitialTrackData.Clear();
  }

  public override void Begin()
  {
    m_InitialTime = TimeControl.realTime;
    m_PreviousTime = m_InitialTime;
    m_DeltaTime = 0f;
    if (m_InitialTrackData.Count == 0)
    {
      m_InitialCameraPosition = Scene.Camera.transform.position;
      m_InitialCameraRotation = Scene.Camera.transform.rotation;
    }
    else
    {
      m_InitialCameraPosition = m_InitialTrackData[0].position;
      m_InitialCameraRotation = m_InitialTrackData[0].rotation;
    }
    CleanupInitialTrackData();
    // Example: 12 m at Speed 3 gives 4 s and an inverse of 0.25, so Next passes 0.25 one second
    // in.
    m_Time = (this.transform.position - m_InitialCameraPosition).magnitude / Speed;
    m_InvTime = 1f / m_Time;
    Scene.Camera.enabled = false;

    Scene.MainCamera.fov = 60f;
  }

  public override void End()
  {
    base.End();
    m_InitialTrackData.Add(new InitialTrackData(this.transform.position, this.transform.rotation));
  }

  public override bool Next()
  {
    // A move of almost no distance ends at once.
    if (m_Time < 0.001f)
    {
      End();
      return false;
    }

    float t = TimeControl.realTime - m_InitialTime;
    if (t >= m_Time)
    {
      End();
      return false;
    }

    m_DeltaTime = t - m_PreviousTime;

    Interpolate(t * m_InvTime);
    m_PreviousTime = t;
    return true;
  }

  private void SmoothRotation(Quaternion targetRotation, Transform t)
  {
    float angle = Quaternion.Angle(t.rotation, targetRotation);
    // Turn speed grows with the square of the gap. It reaches 360 degrees per second at 45 degrees
    // or more and is 90 at 22.5, so small gaps close slowly.
    float k_min_vel_factor = Mathf.Clamp01(Mathf.Abs(angle) / 45f);
    k_min_vel_factor = Mathf.Pow(k_min_vel_factor, 2.0f);
    float velocity = (1.0f - k_min_vel_factor) * 0.0f + k_min_vel_factor * 360.0f;
    float maxAngle = velocity * m_DeltaTime;
    t.rotation = Quaternion.RotateTowards(t.rotation, targetRotation, maxAngle);
  }

  private void SmoothTranslation(Vector3 distance, Transform t)
  {
    // The same curve applies to position: 50 m/s at a 5 m gap and 12.5 at 2.5 m. The step is
    // capped at the gap so it never overshoots.
    float k_min_vel_factor = Mathf.Clamp01(distance.magnitude / 5f);
    k_min_vel_factor = Mathf.Pow(k_min_vel_factor, 2.0f);
    float velocity = (1.0f - k_min_vel_factor) * 0.0f + k_min_vel_factor * 50.0f;
    float maxDistance = velocity * m_DeltaTime;
    if (maxDistance > distance.magnitude)
      maxDistance = distance.magnitude;
    t.Translate(distance.normalized * maxDistance, Space.World);
  }

  private void Interpolate(float t)
  {
    if (m_DeltaTime < 0)
    {
      return;
    }
    Transform t_cam = Scene.Camera.transform;
    {
      var targetRotation = Quaternion.Slerp(m_InitialCameraRotation, this.transform.rotation, t);
      SmoothRotation(targetRotation, t_cam);
    }
    {
      var distance = Vector3.Lerp(m_InitialCameraPosition, this.transform.position, t) - t_cam.position;
      SmoothTranslation(distance, t_cam);
    }
  }
}
