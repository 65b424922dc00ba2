/*
 * A player cover: uncovered results are forced to Sit, OutStand on Auto is enabled only for
 * standing covers, and the character faces 130° or 160° away from In depending on posture and
 * side. It also holds camera and aim settings for this spot.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerCover : Cover
{
  public Cover.Presence outStand, outRaise;
  
  public bool missionStartsHere;
  
  public float angleConstraintDirection;
  public float angleConstraintSpread = 90;
  public float cameraMaxDistance = float.PositiveInfinity;
  public float cameraAngleDirection;
  
  protected override void Awake()
  {
    base.Awake();
  }

  protected override void ReInit()
  {
    base.ReInit();
    var deg = IsSittingIn() ? 130 : 160;
    _insideCharacterRotation = inside.rotation * Quaternion.Euler(0, side == Cover.Side.Right ? deg : -deg, 0);
  }

  protected override void FillOutPlaces()
  {
    places[Place.OutStand] = outStand;
    places[Place.OutRaise] = outRaise;
    base.FillOutPlaces();
  }

  protected override void PostPlaceIn()
  {
    if (!IsCovered())
    {
      // Player covers are never left uncovered, so the base rules that switch outs off never run
      // here.
      placeIn = PlaceIn.Sit;
    }
    if (PresenceOfPlace(Place.OutStand) == Presence.Auto)
    {
      places[Place.OutStand] = placeIn == PlaceIn.Stand ? Presence.On : Presence.Off;
    }
    base.PostPlaceIn();
  }

  public override bool IsSittingIn()
  {
    // Once all destructibles are gone, the player is treated as sitting.
    return base.IsSittingIn() || IsFullyBroken();
  }

  public Vector3 CameraForward()
  {
    return (Quaternion.Euler(0, cameraAngleDirection, 0) * transform.forward);
  }

  public Vector2 GetAngleYConstraints(bool inWorld = false)
  {
    var start = inWorld ? transform.rotation.eulerAngles.y + angleConstraintDirection : 0;
    // With zero direction and the default spread of 90, the result is (-45, 45). With inWorld, a
    // yaw of 30 and a direction of 10, it is (-5, 85).
    return new Vector2(start - angleConstraintSpread / 2, start + angleConstraintSpread / 2);
  }
}
