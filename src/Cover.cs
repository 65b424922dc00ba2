/*
 * Sets up a cover spot as child transforms: one "In" point snapped to the nav mesh and one "Out_"
 * child for each peek-out place judged present. ReInit rebuilds all of it in order: clear old
 * children, read the serialized placeIn, let the subclass fill place presences, resolve Auto
 * placeIn by ray tests, apply PostPlaceIn rules, test Auto places, then pick a random out. It also
 * gathers nearby destructibles that make up the cover. In play, Update polls them about once a
 * second and reports any that are destroyed.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class Cover:MonoBehaviourExt
{
  public enum Change
  {
    Uncovered
  }
  
  public enum Side
  {
    Left, Right
  }
  public Side side = Side.Right;

  protected const float sittingGunHeight = 0.7f;
  protected const float standingGunHeight = 1.5f;

  public enum Place
  {
    OutStand,
    OutSit,
    OutRoll,
    OutRaise,
    OutUp,
    OutDown,
  }

  public enum PlaceIn
  {
    Auto,
    Sit,
    Stand,
    SitUnc,
    StandUnc,
  }
  /// <summary>
  /// Serialized setting, copied into placeIn on each ReInit. The working value can then be resolved
  /// from Auto without losing the authored choice.
  /// </summary>
  [SerializeField]
  protected PlaceIn _placeIn;
  protected PlaceIn placeIn;

  public enum Presence
  {
    Auto,
    On,
    Off
  }

  /// <summary>
  /// Presence per out place. Missing keys read as Off through PresenceOfPlace.
  /// </summary>
  protected Dictionary<Cover.Place, Presence> places = new Dictionary<Cover.Place, Presence>();
  
  public Place place { get; protected set; }

  protected Dictionary<Place, Transform> _outs = new Dictionary<Place, Transform>();

  /// <summary>
  /// Gun-height test rays, kept only for places whose presence was Auto, for gizmo drawing.
  /// </summary>
  protected Dictionary<Place, Ray> _placesRays = new Dictionary<Place, Ray>();

  protected bool initialized = false;
  
  static GameObject manikin = null;

  Transform _in = null, _out = null;
  protected Quaternion _insideCharacterRotation;
  public Transform inside { get { return _in; } }
  public Transform outside { get { return _out; } }
  public Quaternion insideCharacterRotation { get { return _insideCharacterRotation; } }
  public Vector3 insideCharacterPosition { get { return inside.transform.position; } }
  HashSet<Destructible> destructibles;

  public HashSet<Destructible> GetDestructibles()
  {
    // Returns a fresh empty set when there is none, so an uncovered cover counts as fully broken.
    return destructibles != null ? destructibles : new HashSet<Destructible>();
  }

  public bool IsFullyBroken()
  {
    return GetDestructibles().Count == 0;
  }
  // coverless covers
  public bool IsCovered() { return placeIn != PlaceIn.SitUnc && placeIn != PlaceIn.StandUnc; }

  protected virtual void Awake()
  {
    if (Application.isPlaying)
    {
      ReInit();
    }
  }

  protected virtual void FillOutPlaces()
  {
  }

  protected virtual void PostPlaceIn()
  {
    if (PresenceOfPlace(Place.OutRaise) == Presence.Auto)
    {
      places[Place.OutRaise] = placeIn == PlaceIn.Sit ? Presence.On : Presence.Off;
    }
    
    if (placeIn == PlaceIn.SitUnc)
    {
      places[Place.OutDown] = Presence.On;
    }

    if (placeIn == PlaceIn.StandUnc)
    {
      places[Place.OutUp] = Presence.On;
    }

    if (!IsCovered())
    {
      Enum.GetValues(typeof(Place)).Cast<Place>().ToList()
        .ForEach(p =>
        {
          if (IsOutPlaceFromCovered(p))
          {
            places[p] = Presence.Off;
          }
        });
    }
  }

  protected virtual void ReInit()
  {
    LogTo("Mission.Cover");
    if (initialized)
    {
      // On re-init the old results are dropped, so presences come only from this pass.
      places.Clear();
      _outs.Clear();
      _placesRays.Clear();
    }
    // clean children
    Util.FindCustomChildren(this, c => c.name == "In" || c.name == "Out" || c.name.StartsWith("Out_"))
    .ForEach(c => Util.DoForHierarchyReverse(c, (n) =>
    {
      if (Application.isPlaying)
      {
        Destroy(n);
      }
      else
      {
        DestroyImmediate(n);
      }
    }));
    
    // FillOutPlaces runs before Auto is resolved, and PostPlaceIn runs after, so subclass rules
    // can depend on the final placeIn.
    placeIn = _placeIn;
    
    _in = Util.CreateChild(gameObject, "In").transform;
    DontSave(_in.gameObject);
    Util.PlaceOnNavMesh(_in.gameObject);
    _insideCharacterRotation = _in.rotation;

    FillOutPlaces();
    
    // auto high or low
    if (placeIn == PlaceIn.Auto)
    {
      // Probes 1 m forward at standing gun height, then at sitting height. A blocked higher probe
      // means a wall tall enough to stand behind.
      if (Util.AnyObstacles(inside.position + Vector3.up * standingGunHeight, inside.position + Vector3.up * standingGunHeight + inside.forward * 1))
      {
        placeIn = PlaceIn.Stand;
      }
      else if (Util.AnyObstacles(inside.position + Vector3.up * sittingGunHeight, inside.position + Vector3.up * sittingGunHeight + inside.forward * 1))
      {
        placeIn = PlaceIn.Sit;
      }
      else if (this is EnemyCover && (this as EnemyCover).sniper)
      {
        placeIn = PlaceIn.SitUnc;
      }
      else if (Application.isPlaying && Scene.Exists() && Scene.Mission && Scene.Mission.IsRobotMission())
      {
        placeIn = PlaceIn.StandUnc;
      }
      else
      {
        // pretty random
        placeIn = (transform.position.x + transform.position.z) % 1 < 0.66f ? PlaceIn.SitUnc : PlaceIn.StandUnc;
      }
    }

    PostPlaceIn();
    
    foreach (Place place in Enum.GetValues(typeof(Place)))
    {
      Presence presence = PresenceOfPlace(place);
      // Side offset from OutPlaceToRange. On the Right side, OutRoll moves 2 m right, OutStand and
      // OutSit move 0.7 m, and the others stay at 0.
      var outPos = Util.SamplePosition(transform.position + (transform.right * OutPlaceToRange(place)));
      var forward = transform.forward;
      if (presence == Presence.Auto)
      {
        var gunHeight = Vector3.up * (IsSittingOut(place) ? sittingGunHeight : standingGunHeight);
        var anyObstacles = Util.AnyObstacles(outPos + gunHeight, outPos + gunHeight + forward * 2f);
        var closeToNav = Mathf.Abs(Util.SamplePosition(outPos).y - inside.position.y) < 0.2f;
        var zeroSampleDiff = (Util.ZeroY(Util.SamplePosition(outPos)) - Util.ZeroY(outPos)).magnitude < 0.01f;
        // An Auto place is turned off if the 2 m forward ray hits something, if the sampled nav
        // height differs from In by 0.2 m or more, or if the sample moved the point sideways by
        // 0.01 m or more.
        presence = anyObstacles || !closeToNav || !zeroSampleDiff ? Presence.Off : Presence.On;
        _placesRays[place] = new Ray(outPos + gunHeight, forward * 0.5f);
      }
      places[place] = presence;
      if (presence == Presence.On)
      {
        _outs[place] = Util.CreateChild(gameObject, "Out_" + place.ToString()).transform;
        _outs[place].position = outPos;
        _outs[place].forward = forward;
        if (!Application.isPlaying)
        {
          DontSave(_outs[place].gameObject);
        }
      }
    }

    PickRandomPlaceOut();
    // In play, a cover left with no usable out removes its own GameObject and stops before
    // gathering destructibles.
    if (Application.isPlaying && _out == null)
    {
      Destroy(gameObject);
      return;
    }

    if (IsCovered())
    {
      var isEditor = !Application.isPlaying;
      // Searches a 0.8 m radius centred 1 m up and 0.8 m in front of In. In the editor, destroyed
      // ones are kept so the gizmos still show them.
      destructibles = Scene.Nearby<Destructible>(inside.position + Vector3.up + inside.forward * 0.8f, 0.8f, Const.MaskCover, true)
        .Where(d => d != null && (isEditor || !d.IsDestroyed()))
        .ToHashSet();
    }
    else
    {
      destructibles = null;
    }

    initialized = true;
  }

  protected virtual void Update()
  {
    // In the editor, Awake does not initialise, so the first Update builds the children.
    if (!Application.isPlaying && !initialized)
    {
      ReInit();
    }
    if (Application.isPlaying && destructibles != null && Util.DoRarely(this, "destroyed_destructibles", 1f))
    {
      if (destructibles.Any(d => d == null || d.IsDestroyed()))
      {
        destructibles.Where(d => d == null || d.IsDestroyed())
          .ToList().ForEach(d => Scene.Score.OnDestructibleWasDestroyed(this));
        var wasCovered = IsCovered();
        if (this is EnemyCover)
        {
          // Enemy covers re-initialise fully, so Auto placeIn is probed again and may become
          // uncovered. Other covers just prune the set.
          ReInit();
        }
        else
        {
          destructibles = destructibles.Where(d => !(d == null || d.IsDestroyed())).ToHashSet();
        }
        if (this is EnemyCover && wasCovered && !IsCovered())
        {
          Scene.Hive.OnCoverWasChanged(this, Change.Uncovered);
        }

      }
    }
  }

  protected virtual void OnDestroy()
  {
  }

  protected Presence PresenceOfPlace(Place place)
  {
    // Treats a place that was never filled as Off.
    return places.ContainsKey(place) ? places[place] : Presence.Off;
  }

  protected static void DontSave(GameObject obj)
  {
  }

  static GameObject PlaceManikin(Transform at, string animationName, Color color)
  {
    if (manikin == null)
    {
      manikin = Resources.Load("Manikin") as GameObject;
    }
    // The animation name is converted to underscore form and must match a clip on the loaded
    // "Manikin" resource. Otherwise the method warns and returns null.
    var anim = Util.CamelCaseToUnderscore(animationName);
    var names = manikin.animation.Cast<AnimationState>().Select(an => an.name).ToList();
    if (!manikin.animation.Cast<AnimationState>().Any(a => a.name == anim))
    {
      Debug.LogWarning(string.Format("no manikin animation: '{0}'", anim));
      return null;
    }
    var o = Instantiate(manikin, at.position, at.rotation) as GameObject;
    DontSave(o);
    Util.SetParent(o, at.gameObject);
    o.animation.Play(anim);
    o.animation.Sample();
    o.animation.Stop();
    var r = o.GetComponentInChildren<Renderer>();
    // Copies the material before tinting so the shared asset colour is left unchanged.
    r.sharedMaterial = new Material(r.sharedMaterial);
    r.sharedMaterial.color = color;
    return o;
  }

  protected bool IsOutPlaceFromCovered(Place place)
  {
    // OutUp and OutDown are the places for uncovered spots. Every other place needs a wall to lean
    // out from.
    return place != Place.OutUp && place != Place.OutDown;
  }

  protected virtual void OnDrawGizmos()
  {
    if (destructibles != null)
    {
      Gizmos.color = new Color(0.7f, 0.7f, 0.9f);
      destructibles.Where(d => d != null).ToList().ForEach(d =>
      {
        Gizmos.DrawLine(inside.position, d.transform.position);
      });
    }
  }
  protected bool IsSittingOut(Place p) { return p == Place.OutSit || p == Place.OutRoll || p == Place.OutDown; }

  protected float OutPlaceToRange(Place place)
  {
    return (side == Side.Right ? 1 : -1) *
      (place == Place.OutRaise || place == Place.OutUp || place == Place.OutDown ? 0 : 
       place == Place.OutRoll ? 2 : sittingGunHeight);
  }

  public float OutRange()
  {
    return OutPlaceToRange(place);
  }

  public int OutRangeAsInt()
  {
    // Integer version of the range: 0 for in-place outs, 3 for OutRoll, and 2 for OutStand and
    // OutSit.
    return (place == Place.OutRaise || place == Place.OutUp || place == Place.OutDown) ? 0 : (place == Place.OutRoll ? 3 : 2);
  }

  public bool IsSittingOut() { return IsSittingOut(place); }

  public virtual bool IsSittingIn()
  {
    return placeIn == PlaceIn.Sit || placeIn == PlaceIn.SitUnc;
  }

  public void PickRandomPlaceOut()
  {
    // Only places whose final presence is On have an entry in _outs, so the lookup below always
    // finds one.
    var possible = places.Keys.Where(p => places[p] == Presence.On).ToList();
    if (possible.Count == 0)
    {
      if (Application.isPlaying)
      {
        log.Error(gameObject, "no possible outs for cover at {0}", transform.position);
      }
      _out = null;
      return;
    }
    place = possible.RandomFrom();
    _out = _outs[place];
  }

  public void OnDestructibleChanged(Destructible destructible)
  {
    ReInit();
  }

  // called by destructible only (because of low level speed improvement during
  // continuap shooting into obstacle)
  public void OnInstantlyDestroyed(Destructible destructible)
  {
    // Removes the entry directly, with no re-init and no scoring call. The next poll in Update
    // then only sees entries still in the set.
    destructibles.Remove(destructible);
  }
}
