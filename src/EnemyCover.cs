/*
 * An enemy-side cover that takes place presences from inspector fields, adds enemy-only place
 * rules, and in play sorts itself into a distance range from the player covers of its Task. It can
 * also clone itself with changes through a static hook that runs inside the copy's Awake. Covers
 * tied to a specific Spawn register and unregister themselves in that spawn's list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class EnemyCover : Cover
{
  public enum Range
  {
    Auto,
    None,
    Close,
    Medium,
    Far
  }

  [SerializeField]
  Range _range;
  [NonSerialized]
  public Range range;

  public bool sniper, boss, onslaught;
  public Spawn specificSpawn;

  public Presence outStand, outSit, outRoll, outRaise;
  
  protected override void Awake()
  {
    // Instantiate runs the copy's Awake at once, so the hook set by CloneAndModify is applied
    // here, before the copy's own ReInit.
    if (cloning != null)
    {
      cloning(this);
    }
    base.Awake();
    if (specificSpawn)
    {
      specificSpawn.covers.Add(this);
    }
  }

  protected override void OnDestroy()
  {
    if (specificSpawn)
    {
      specificSpawn.covers.Remove(this);
    }
    base.OnDestroy();
  }

  protected override void FillOutPlaces()
  {
    places[Place.OutStand] = outStand;
    places[Place.OutSit] = outSit;
    places[Place.OutRoll] = outRoll;
    places[Place.OutRaise] = outRaise;
    base.FillOutPlaces();
  }

  protected override void PostPlaceIn()
  {
    // Rolling out is never allowed for enemies, whatever is set in the inspector.
    foreach (Place place in new[] { Place.OutRoll })
    {
      places[place] = Presence.Off;
    }
    if (placeIn == PlaceIn.Sit)
    {
      places[Place.OutStand] = Presence.Off;
    }
    if (placeIn == PlaceIn.Stand)
    {
      places[Place.OutSit] = Presence.Off;
    }
    base.PostPlaceIn();
  }

  protected override void ReInit()
  {
    base.ReInit();
    range = _range;
    if (range == Range.Auto && Application.isPlaying)
    {
      if (sniper)
      {
        range = Range.None;
      }
      else
      {
        // Ranges are measured from the mean In position of all player covers under the same Task.
        // If there are none, the range falls back to Medium.
        var playerCovers = Mission.GetCoversForTask(Util.FindComponentUpwards<Task>(gameObject), Mission.CoverFilter.Player);
        if (!playerCovers.Any())
        {
          range = Range.Medium;
        }
        else
        {
          var killEnemies = Util.FindComponentUpwards<KillEnemies>(gameObject);
          var closeInRange = killEnemies ? killEnemies.distanceClose : 5f;
          var mediumInRange = killEnemies ? killEnemies.distanceMedium : 8f;
          var center = playerCovers.Select(c => c.inside.position).Aggregate((a, b) => a + b) / playerCovers.Count;
          var distance = Vector3.Distance(inside.position, center);
          // With the default 5 m and 8 m limits, a distance of 6 m gives Medium and 9 m gives Far.
          range = distance < closeInRange ? Range.Close : distance < mediumInRange ? Range.Medium : Range.Far;
        }
      }
    }

    // Covered spots turn the character 40° when sitting, or ±115° by side when standing. Uncovered
    // spots keep the In rotation set by the base ReInit.
    _insideCharacterRotation = IsCovered() ? inside.rotation * Quaternion.Euler(0, IsSittingIn() ? 40 : (side == Cover.Side.Right ? 115 : -115), 0) : _insideCharacterRotation;
  }

  protected override void OnDrawGizmos()
  {
    if (!initialized)
    {
      return;
    }

    var isSelectedRecursively = Util.IsSelectedInEditor(gameObject);

    Gizmos.color = onslaught ? new Color(1f, 0.5f, 0f) : Color.red;
    Gizmos.DrawSphere(inside.position, 0.15f);
    if (isSelectedRecursively)
    {
      Debug.DrawLine(inside.position, inside.position + inside.forward * 0.5f, Color.red);
    }
    foreach (var p in _outs)
    {
      var place = p.Value;
      if (!place)
      {
        continue;
      }
      Debug.DrawLine(inside.position, place.position, Color.grey);
      Gizmos.color = Color.grey;
      Gizmos.DrawSphere(place.position, 0.05f); 
    }
    if (isSelectedRecursively)
    {
      foreach (var p in _placesRays)
      {
        // Green or red shows whether each Auto-tested place ended up present.
        Gizmos.color = places[p.Key] == Presence.On ? Color.green : Color.red;
        Gizmos.DrawRay(p.Value);
      }
      if (Util.IsSelectedInEditor(gameObject))
      {
        var t = string.Empty;
        t += placeIn.ToString(); 
        t += " " + (range != Range.None ? range.ToString() : string.Empty);
        t += " " + (sniper ? "Sniper" : string.Empty);
        Util.LabelInEditor(inside.position + Vector3.up * 0.5f, t);
      }
    }
    base.OnDrawGizmos();  
  }

  static Action<EnemyCover> cloning = null;

  public EnemyCover CloneAndModify(bool destroyOriginal, Action<EnemyCover> modify)
  {
    // The callback places the copy under the same parent with the same local transform, applies
    // the caller's changes, and re-initialises. It clears itself so later covers do not run it.
    cloning = copy =>
    {
      Util.SetParent(copy.gameObject, gameObject.GetParent());
      copy.transform.localPosition = gameObject.transform.localPosition;
      copy.transform.localRotation = gameObject.transform.localRotation;
      modify(copy);
      copy.ReInit();
      cloning = null;
    };
    var o = Instantiate(gameObject) as GameObject;
    // Cleared again after Instantiate returns, so the hook never outlives this call.
    cloning = null;
    if (destroyOriginal)
    {
      Destroy(gameObject);
    }
    return o.GetComponent<EnemyCover>();
  }

  public System.Action<EnemyCover> ModificationsForRobot()
  {
    // A sitting cover with a raise-out is turned into an uncovered standing one. Otherwise null
    // means no change is needed.
    if (placeIn == PlaceIn.Sit && _outs.ContainsKey(Place.OutRaise))
    {
      return c =>
      {
        c._placeIn = PlaceIn.StandUnc;
      };
    }
    return null;
  }
}
