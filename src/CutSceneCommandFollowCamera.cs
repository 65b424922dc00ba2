/*
 * Drives the camera during a cut scene so it follows a target, which is the player unless one is
 * assigned. It does this from LateUpdate while the command is enabled. Each frame it derives a
 * sway from the height gap between the target's feet, re-randomized on a timer. It looks at a
 * point ahead on the target's NavMeshAgent path and orbits the camera by the yaw toward that
 * point, avoiding nearby obstacles. Then it eases the camera's pose toward the result. Begin must
 * run first, since it creates the timer and caches the camera transform.
 */
using UnityEngine;
using System.Linq;

public sealed class CutSceneCommandFollowCamera : CutSceneCommand
{
  public Transform target;

  [Compact]
  public Vector3 positionOffset = new Vector3(-5f, 2f, -1f);

  [Compact]
  public Vector3 lookAtOffset = new Vector3(0f, 1f, 2f);

  // confusion parameters
  private Vector3 _swingAmplitudeDesired;
  private Vector3 _swingAmplitude;

  [Compact]
  public Vector3 swingAmplitude = new Vector3(10f, 10f, 10f);

  private Vector3 _moveAmplitudeDesired;
  private Vector3 _moveAmplitude;

  [Compact]
  public Vector3 moveAmplitude = new Vector3(10f, 10f, 10f);

  public float randomDelayTime = 0.4f;
  public float swingAmplitudeChangeSpeed = 10f;
  public float moveAmplitudeChangeSpeed = 10f;
  private CountdownTimer _beforeRandomTimer;

  private Transform _cameraTransform;

  private void Awake()
  {
    // Keeps LateUpdate from running before Begin has created the timer and cached the camera.
    enabled = false;
  }

  public override void Begin()
  {
    Scene.Camera.enabled = false;
    _beforeRandomTimer = new CountdownTimer();

    _cameraTransform = Scene.Camera.transform;

    Scene.MainCamera.fov = 70f;

    if (target == null)
    {
      target = Scene.Player.transform;
    }
    
    enabled = true;
  }

  public override void End()
  {
    enabled = false;
    base.End();
  }

  public override bool Next()
  {
    // Never finishes by itself; the command runs until something else ends it, and End then stops
    // LateUpdate.
    return true;
  }

  private void LateUpdate()
  {
    if (target == null)
    {
      return;
    }

    float deltaTime = Time.deltaTime;

    // -- COMPUTE CONFUSION
    float yLeftFoot = target.GetComponent<Animator>().GetIKPosition(AvatarIKGoal.LeftFoot).y;
    float yRightFoot = target.GetComponent<Animator>().GetIKPosition(AvatarIKGoal.RightFoot).y;

    // The gap is signed and flips as the stride alternates feet, so the sway goes back and forth.
    float leftRightDiff = yRightFoot - yLeftFoot;
    float leftRightDiffAbs = Mathf.Abs(leftRightDiff);
    // The delay is scaled by a random factor from 0.5 to 1.5, so with the default 0.4 new
    // amplitudes are picked every 0.2 to 0.6 seconds.
    if (_beforeRandomTimer.IsRunning() == false)
    {
      _swingAmplitudeDesired = Util.RandomVector(swingAmplitude);
      _moveAmplitudeDesired = Util.RandomVector(moveAmplitude);
      _beforeRandomTimer.Run(randomDelayTime * UnityEngine.Random.Range(0.5f, 1.5f));
    }
    
    Vector3 destMoveAmplitude = _moveAmplitudeDesired * leftRightDiff;
    _moveAmplitude = Vector3.Lerp(_moveAmplitude, destMoveAmplitude, deltaTime * moveAmplitudeChangeSpeed);
    
    // The x swing uses the absolute gap so it keeps one sign, while y and z follow the signed gap.
    Vector3 destSwingAmplitude = new Vector3(_swingAmplitudeDesired.x * leftRightDiffAbs, _swingAmplitudeDesired.y * leftRightDiff, _swingAmplitudeDesired.z * leftRightDiff);
    _swingAmplitude = Vector3.Lerp(_swingAmplitude, destSwingAmplitude, deltaTime * swingAmplitudeChangeSpeed);

    // -- COMPUTE LOOK-AT POINT
    Vector3 lookAt = target.position + target.TransformDirection(lookAtOffset);

    NavMeshAgent agent = target.GetComponent<NavMeshAgent>();
    if (agent && agent.hasPath) // player is moving
    {
      // Walks the path corners until 3 m of path is used. Example: with corners 1 m apart and then
      // 4 m apart, the first segment leaves 2 m. The second segment is long enough, so from moves
      // 2 m along it and the remainder drops below zero.
      float remainingLookAheadDist = 3f;
      Vector3 from = target.position;
      foreach (Vector3 to in agent.path.corners)
      {
        float segmentDist = Vector3.Distance(from, to);
        if (segmentDist >= remainingLookAheadDist)
        {
          from += remainingLookAheadDist * (to - from).normalized;
        }
        remainingLookAheadDist -= segmentDist;
        if (remainingLookAheadDist <= 0f)
        {
          break;
        }
        from = to;
      }

      if (remainingLookAheadDist <= 0f)
      {
        Debug.DrawLine(target.transform.position, from, new Color(1f, 0.5f, 0f));
        // A factor of 1 takes the look-ahead point's horizontal position at the original look-at
        // height; a path shorter than 3 m leaves the offset look-at point as it was.
        lookAt = Vector3.Lerp(lookAt, Util.ZeroY(from) + Vector3.up * lookAt.y, 1.0f);
      }
    }

    // -- COMPUTE CAMERA LOCATION
    Vector3 offset = positionOffset;
    offset.x = 0;

    float newAngleY = Quaternion.FromToRotation(target.forward, Util.ZeroY(lookAt) - target.position).eulerAngles.y;
    if (newAngleY > 180)
      newAngleY -= 360;

    bool obstacleOnLeft = Physics.OverlapSphere(target.transform.position + Vector3.up * positionOffset.y + 0.5f * target.transform.forward - 0.5f * target.transform.right, 0.5f, Const.MaskObstacles).Any();
    bool obstacleOnRight = Physics.OverlapSphere(target.transform.position + Vector3.up * positionOffset.y + 0.5f * target.transform.forward + 0.5f * target.transform.right, 0.5f, Const.MaskObstacles).Any();
    if (obstacleOnLeft) Debug.DrawRay(target.position, -target.right, Color.red);
    if (obstacleOnRight) Debug.DrawRay(target.position, target.right, Color.red);

    // If both sides are blocked, the camera goes straight behind. If one side is blocked, the yaw
    // is clamped to at least 90 degrees for the left or at most -90 for the right.
    if (obstacleOnLeft && obstacleOnRight)
    {
      newAngleY = 0.0f;
    }
    else
    {
      if (obstacleOnLeft) newAngleY = Mathf.Max(newAngleY, 90f);
      if (obstacleOnRight) newAngleY = Mathf.Min(newAngleY, -90f);
    }

    // Triples the yaw, so a 20 degree turn toward the look-at point becomes a 60 degree orbit.
    newAngleY *= 3;

    Vector3 desiredPosition = target.position + target.TransformDirection(Quaternion.Euler(0, newAngleY, 0) * (offset + _moveAmplitude));

    Debug.DrawLine(target.position, desiredPosition, Color.yellow);
    
    // -- Recompute at new position
    Vector3 cameraToLookAt = Quaternion.LookRotation(lookAt - desiredPosition).eulerAngles;
    cameraToLookAt += _swingAmplitude;

    _cameraTransform.position = Vector3.Lerp(_cameraTransform.position, desiredPosition, deltaTime * 5f);
    _cameraTransform.rotation = Quaternion.Lerp(_cameraTransform.rotation, Quaternion.Euler(cameraToLookAt), deltaTime * 3f);
  }
}
