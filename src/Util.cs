/*
 * Collects static helpers for a Unity game: percent-based screen rectangles, vector, angle and
 * quaternion math, seeded and unseeded random picks, explosion damage spread over nearby
 * characters and destructibles, hierarchy searches and transform setters, reflection-based field
 * edits, string parsing with a natural-order comparer, and NavMesh sampling and path finding. Most
 * methods stand alone as extension or static calls. Three static caches are shared: a
 * name-to-object cache behind Find, a (parent, name) cache behind QuickFindChild, and the
 * per-object timestamp map behind DoRarely and ChancePerTime. ClearCaches empties all three. The
 * two lookup caches drop an entry only when it is read after Unity has destroyed its object. The
 * random helpers draw from UnityEngine.Random, so their results depend on its global state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;

using Object = UnityEngine.Object;

using Random    = UnityEngine.Random;
using Vector3   = UnityEngine.Vector3;
using Quaternion= UnityEngine.Quaternion;
using Rect      = UnityEngine.Rect;
using GameObject = UnityEngine.GameObject;
using Mathf     = UnityEngine.Mathf;
using Transform = UnityEngine.Transform;

using Zenmetor.AssetBundles;
using pbUtil = ProBuilder2.Common.pbUtil;


public static class Util {

    // converts in-game coordinates of in-center square with the center (centerX, center) and size (sizeX, sizeY) to screen square
    public static Rect Area(float centerX, float centerY, float sizeX, float sizeY, Rect parent) {
        // Coordinates are percentages of the parent. For centre (50, 50) and size (20, 10) in an
        // 800x600 parent at the origin, x = 800*(50-10)/100 = 320, y = 600*(50-5)/100 = 270, width
        // 160 and height 60.
        return new Rect(parent.x + parent.width * (centerX-sizeX/2)/100f,  parent.y + parent.height * (centerY-sizeY/2)/100f, parent.width * sizeX/100f, parent.height * sizeY/100f); 
    }

    public static Rect Area (float centerX, float centerY, float sizeX, float sizeY) {
        // Uses the whole screen as parent, so the percentages are of Screen.width and
        // Screen.height as read at call time.
        return Area(centerX, centerY, sizeX, sizeY, new Rect(0,0,Screen.width,Screen.height));
    }

    
    public static void LabelInEditor(Vector3 position, string text) {
    }

    public static bool IsSelectedInEditor(GameObject obj) {
        return false;
    }

    // converts [0, +Inf] to [0..1]
    public static float ZeroInfinityToZeroOne (float x) {
        // Expects x >= 0. x = 0 gives 0, x = 1 gives 0.5, x = 3 gives 0.75, and the result
        // approaches 1 without reaching it.
        return 1f - 1f/(x+1);
    }

    public static Vector3 XyzToXz0 (Vector3 vector) {
        // The world z component is moved into y, which maps the ground plane onto the XY plane
        // with z set to 0.
        return new Vector3(vector.x, vector.z, 0);
    }

    public static Vector2 XyzToXz (Vector3 vector) {
        return new Vector2(vector.x, vector.z);
    }
        
    public static Vector3 ZeroY(this Vector3 vector) {
        // Vector3 is a struct, so zeroing y here changes only the returned value and never the
        // caller's vector.
        var v = vector;
        v.y = 0;
        return v;
    }

    public static Quaternion OnlyY(this Quaternion rotation) {
        // Keeps only the yaw from the Euler decomposition and drops pitch and roll.
        return Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
    }

    public static Vector3 OnlyY(this Vector3 vector) {
        return new Vector3(0f, vector.y, 0f);
    }
    
    // returns floored number, increased by 1 with probability equal to (number - floor(number))
    public static int RoundToIntProb(float number) {
        // For 2.3 the floor is 2 and the fractional part 0.3 becomes Chance(30), so the result is
        // 3 about 30% of the time and 2 otherwise. Negative inputs behave the same way because
        // FloorToInt rounds down: -1.25 gives -2 plus Chance(75).
        return Mathf.FloorToInt(number) + (Chance(100*(number - Mathf.FloorToInt(number))) ? 1 : 0);
    }

    // returns quaternion corresponding to a given rotation matrix
    public static Quaternion MatrixToQuaternion(Matrix4x4 m) {
        Quaternion q = new Quaternion();
        // Each component's magnitude comes from a combination of the diagonal. Max(0, ...) keeps
        // rounding error from producing a negative square-root argument.
        q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
        q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
        q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
        q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
        // The signs of x, y and z come from the antisymmetric off-diagonal differences, while w
        // stays non-negative. Mathf.Sign returns 1 for zero, so a zero product leaves the
        // component positive.
        q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
        q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
        q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
        return q;
    }

    // returns whether n in range between a and b
    public static bool InRange<T>(this T n, T a, T b) where T : IComparable {
        // Both ends are exclusive and a < b is assumed. 5.InRange(5, 10) is false, and if a > b no
        // value is ever in range.
        return n.CompareTo(a) > 0 && n.CompareTo(b) < 0;
    }

    // returns whether n in range between a and b, bounds included
    public static bool InSegment<T>(this T n, T a, T b) where T : IComparable {
        // Same as InRange but with inclusive ends, so 5.InSegment(5, 10) is true.
        return n.CompareTo(a) >= 0 && n.CompareTo(b) <= 0;
    }

    // maps [a, b] interval to [0, 1], clamping everything that lies outside the interval
    public static float FractionInInterval(float value, float a, float b) {
        // The value 15 in [10, 20] gives 0.5, 25 gives 1 and 5 gives 0. Passing b < a reverses the
        // direction: 12 in [20, 10] gives 0.8.
        return Mathf.Clamp01((value-a)/(b-a));
    }

    // returns val if it lies outside (a, b), otherwise the nearest of a and b
    public static float ClampOutside(float val, float a, float b) {
        // With a = 0 and b = 10, 3 is nearer a and gives 0, and 7 gives 10. A tie at 5 gives a
        // because the comparison is strict. Values on or beyond the bounds pass through unchanged
        // because InRange excludes them.
        return val.InRange(a, b) ? ((val - a > b - val) ? b : a) : val;
    }

    // returns whether n is a valid Fibonacci number
    public static bool IsFibonacci(int n) {
        // Uses the identity that n is a Fibonacci number exactly when 5n²+4 or 5n²−4 is a perfect
        // square. Squareness is tested by comparing the float square root with its rounded value.
        int x = 5*n*n+4;
        int y = 5*n*n-4;
        var sx = Mathf.Sqrt(x);
        var sy = Mathf.Sqrt(y);
        return Mathf.Round(sx) == sx || Mathf.Round(sy) == sy;
    }

    /// <summary>
    /// Memo table for FibonacciNumber. It is created lazily, grows on demand, lives for the whole
    /// session and is not touched by ClearCaches.
    /// </summary>
    private static List<int> numbers = null;

    public static int FibonacciNumber(int number) {
        if (numbers == null)
            numbers = new List<int>{0,1};
        // Extends the table only as far as needed. Asking for index 6 with [0, 1] stored appends
        // 1, 2, 3, 5, 8 and returns 8, and later calls for smaller indices only read.
        if (number >= numbers.Count)
            for (int i=numbers.Count; i<=number; i++)
                numbers.Add(numbers[i-2] + numbers[i-1]);
        return numbers[number];
    }

    public static float SignedAngleXZ(Vector3 from, Vector3 to) {
        // Headings are measured from +Z toward +X through Atan2(x, z), and DeltaAngle returns the
        // shortest signed difference in degrees. From (0,0,1) to (1,0,0) gives 90, and the reverse
        // gives -90.
        return Mathf.DeltaAngle(Mathf.Atan2(from.x, from.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
    }

    public static float NormAngle(float angle) {
        // Repeat brings any angle into [0, 360), and values above 180 are then shifted down. 270
        // becomes -90, -30 becomes 330 and then -30, and 180 stays 180.
        angle = Mathf.Repeat(angle, 360);
        if (angle > 180)
            angle -= 360;
        return angle;
    }

    public static float PingPong(float time, float period, float from, float to, bool sinus = false) {
        // The span may be negative when to < from, in which case the wave simply runs downward.
        float diff = to-from;
        if (sinus)
            return (Mathf.Sin(time/period*Mathf.PI*2)+1)/2 * diff + from;
        else
            return from + diff - Mathf.Abs((((time*2/period) % 2) * diff) - diff);
    }

    public static Quaternion MoveTowards(Quaternion from, Quaternion to, float maxAngle) {
        // The slerp fraction is the allowed angle over the remaining angle, so at most maxAngle
        // degrees are covered. Rotations 90 degrees apart with maxAngle 30 move a third of the
        // way. Clamping lands exactly on the target once it is within reach, and equal rotations
        // give an infinite ratio that clamps to 1.
        return Quaternion.Slerp(from, to, Mathf.Clamp01(maxAngle / Quaternion.Angle(from, to)));
    }

    public static Vector3 VectorsAverage(this IEnumerable<Vector3> vectors) {
        return vectors.VectorsAverage(v => v);
    }

    public static Vector3 VectorsAverage<T>(this IEnumerable<T> vectors, Func<T, Vector3> selector) {
        // Sums with Aggregate and then divides by Count(), so the source is enumerated twice and
        // must yield the same items both times.
        return vectors.Aggregate(Vector3.zero, (s, v) => s + selector(v)) / vectors.Count();
    }

    public static float DivisionRatio(float a, float b) {
        // Returns the larger-to-smaller ratio for positive inputs, so (2, 8) and (8, 2) both give
        // 4.
        return a / b >= 1 ? a / b : b / a;
    }
    
    public static V Peek<K, V>(this IDictionary<K, V> dict, K key, V @default) {
        // Returns the fallback instead of throwing when the key is absent.
        return dict.ContainsKey(key) ? dict[key] : @default;
    }

    public static V Peek<V>(this IList<V> list, int index, V @default) {
        // Any index outside 0..Count-1, including a negative one, yields the fallback.
        return index >= 0 && index < list.Count ? list[index] : @default;
    }

    public static V PeekInBounds<V>(this IList<V> list, int index) {
        // Clamps the index to the ends, so -3 reads the first element and Count+5 reads the last.
        // An empty list still clamps to 0 and throws.
        return list[Mathf.Clamp(index, 0, list.Count-1)];
    }

    public static bool InArray<T>(this T obj, params T[] array) {
        // Membership in the params array is delegated to pbUtil.Contains.
        return pbUtil.Contains(array, obj);
    }

    public static void SetLayer(this GameObject obj, int layer) {
        // Sets the layer on the root as well as on every descendant.
        obj.SetLayer(true, layer);
    }

    public static void SetLayer(this GameObject obj, bool doForRoot, int layer) {
        // The callback always returns true, so DoForHierarchy descends into every child.
        obj.DoForHierarchy(doForRoot, (o) => {
            o.layer = layer;
            return true;
        });
    }

    public static bool AnyObstacles(Vector3 from, Vector3 to) {
        // The direction is left unnormalized and the cast length equals the distance, so only
        // obstacle-mask hits between the two points count.
        var esc = (to - from);
        return Physics.Raycast(from, esc, esc.magnitude, Const.MaskObstacles);
    }

    public static bool AnyObstaclesSphere(Vector3 from, Vector3 to, float radius) {
        var esc = (to - from);
        // Same as AnyObstacles but sweeps a sphere of the given radius, which also catches
        // obstacles that graze the line.
        return Physics.SphereCast(new Ray(from, esc), radius, esc.magnitude, Const.MaskObstacles);
    }
        
    public static bool AnyNavObstacles(Vector3 from, Vector3 to) {
        NavMeshHit hit;
        // The -1 mask includes every NavMesh area. The call's own return value is ignored, and
        // hit.hit is read instead.
        NavMesh.Raycast(from, to, out hit, -1);
        return hit.hit;
    }

    private static float GetExplosionDamage(float range, float radius, float damageInCenter, float damageOnBorder, float damageRandomness) {
        // Linear falloff by distance past the edge. A range of 0 or less gives the centre damage,
        // and a range at or beyond radius gives the border damage. With centre 100, border 20,
        // range 2.5 and radius 10, k is 0.25 and damage is 80 before randomness.
        float k = Mathf.Clamp(range / radius, 0, 1);
        float damage = (1 - k) * damageInCenter + k * damageOnBorder;
        // Randomness scales multiplicatively, so 0.1 spreads 80 over 72..88.
        damage = ApplyRandomness(damage, damageRandomness);
        return damage;
    }

    /// <summary>
    /// innerRadius is subtracted from every distance, so anything within it takes full centre
    /// damage, and radius is the falloff band beyond it. Candidates are gathered within radius +
    /// innerRadius of the centre.
    /// </summary>
    public static void ExplosionDealsDamage(float damageInCenter, float damageOnBorder, float damageRandomness, Vector3 center, float radius, float innerRadius, Character source, Consumable consumable, float impulse, Func<Character, bool> charFilter = null, Func<Destructible, bool> destructibleFilter = null) {
        foreach (Character c in Scene.Nearby<Character>(center, radius + innerRadius)) {
            // A filter that returns false exempts the character completely, including from the
            // impulse.
            if (charFilter != null && !charFilter(c))
                continue;
            // Distance is horizontal only and measured to the character's edge. A horizontal
            // offset of 6, character radius 0.5 and innerRadius 1 give a range of 4.5.
            var range = (c.Center() - center).ZeroY().magnitude - c.Radius() - innerRadius;
            float damage = GetExplosionDamage(range, radius, damageInCenter, damageOnBorder, damageRandomness);
            // Impulse falls off quadratically: range 4.5 in radius 10 gives (1-0.45)² = 0.3025 of
            // the full impulse, and a negative range clamps to full strength.
            var impulseDecrease = Mathf.Pow(1 - Mathf.Clamp01(range/radius), 2);
            // The push direction uses the full 3D offset, normalized, unlike the horizontal range,
            // so a character above the centre is pushed upward.
            c.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, source, impulse * (c.Center()-center).normalized * impulseDecrease, 0, 0, 100, center, radius + innerRadius, consumable));
        }
        // Destructibles are queried on the cover mask. Null entries and those rejected by the
        // filter are skipped.
        foreach (Destructible d in Scene.Nearby<Destructible>(center, radius + innerRadius, Const.MaskCover, true)) {
            if (d == null || (destructibleFilter != null && !destructibleFilter(d)))
                continue;
            var bounds = d.GetBounds();
            // Uses the bounds centre and the length of the extents (half the box diagonal) as the
            // object's reach, so large props count as closer than their centre.
            var range = (bounds.center - center).ZeroY().magnitude - bounds.extents.magnitude - innerRadius;
            float damage = GetExplosionDamage(range, radius, damageInCenter, damageOnBorder, damageRandomness);
            var impulseDecrease = Mathf.Pow(1 - Mathf.Clamp01(range/radius), 2);
            d.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, source, impulse * (bounds.center - center).normalized * impulseDecrease, 0, 0, 100, center, radius + innerRadius, consumable));
        }
    }

    /// <summary>
    /// Bounds-based variant: every character and destructible whose bounds intersect
    /// explosionBounds takes damageBase plus a uniform offset in ±damageBias, with no falloff by
    /// distance.
    /// </summary>
    public static void ExplosionDealsDamage(float damageBase, float damageBias, Bounds explosionBounds, Character source, Consumable consumable, float impulse, Func<Character, bool> charFilter, Func<Destructible, bool> destructibleFilter) {
        foreach (var c in Scene.CharsAll) {
            if (charFilter != null && !charFilter(c))
                continue;
            // The hit test uses the CapsuleCollider's bounds, so characters without one are never
            // damaged here.
            var cCollider = c.GetComponent<CapsuleCollider>();
            if (cCollider == null)
                continue;
            if (!explosionBounds.Intersects(cCollider.bounds))
                continue;
            // The float Random.Range includes both ends, so with base 50 and bias 5 the damage
            // lies in 45..55.
            float damage = damageBase + UnityEngine.Random.Range(-damageBias, damageBias);
            // The impulse is full strength regardless of distance, and the length of the extents
            // is passed as the explosion radius.
            c.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, source, impulse * (c.Center() - explosionBounds.center).normalized,
                0, 0, 100, explosionBounds.center, explosionBounds.extents.magnitude, consumable));
        }

        foreach (var d in Scene.Destructibles) {
            if (d == null || (destructibleFilter != null && !destructibleFilter(d)))
                continue;
            var dBounds = d.GetBounds();
            if (!explosionBounds.Intersects(dBounds))
                continue;
            float damage = damageBase + UnityEngine.Random.Range(-damageBias, damageBias);
            d.OnDamage(new ExplosionInfo(damage, DamageInfo.Type.Explosion, source, impulse * (dBounds.center - explosionBounds.center).normalized,
                0, 0, 100, explosionBounds.center, explosionBounds.extents.magnitude, consumable));
        }
    }
    
    /// <summary>
    /// Returns the collider so calls can be chained.
    /// </summary>
    public static CapsuleCollider ConfigureCapsule(this CapsuleCollider collider, int layer, float x, float y, float z, float radius, float height, int direction, PhysicMaterial physicMaterial) {
        collider.gameObject.layer = layer;
        collider.direction = direction;
        collider.center = new Vector3(x, y, z);
        collider.radius = radius;
        collider.height = height;
        // A null physicMaterial leaves the existing material in place.
        if (physicMaterial)
            collider.material = physicMaterial;
        return collider;
    }

    /// <summary>
    /// Sets the mass, kinematic and gravity flags and both drags, then returns the body for
    /// chaining.
    /// </summary>
    public static Rigidbody ConfigureRigidbody(this Rigidbody rigidbody, float mass, bool isKinematic, bool useGravity, float linearDrag, float angularDrag) {
        rigidbody.mass = mass;
        rigidbody.isKinematic = isKinematic;
        rigidbody.useGravity = useGravity;
        rigidbody.drag = linearDrag;
        rigidbody.angularDrag = angularDrag;
        return rigidbody;
    }
    
    public static T RandomFrom<T>(this IEnumerable<T> en) {
        // Copies the sequence into an array, then picks uniformly through the IList overload.
        return RandomFrom(en.ToArray());
    }

    public static T RandomFrom<T>(params T[] array) {
        return ((IList<T>)array).RandomFrom<T>();
    }
    
    public static T RandomFrom<T>(this List<T> list) {
        return ((IList<T>)list).RandomFrom<T>();
    }
    
    public static T RandomFrom<T>(this IList<T> list) {
        // The int overload of Random.Range excludes its upper bound, so each index 0..Count-1 is
        // equally likely. An empty list makes index 0 out of range.
        return list[Random.Range(0, list.Count)];
    }
    
    public static T RandomFrom<T>(int seed, IEnumerable<T> en) {
        return RandomFrom(seed, en.ToArray());
    }
    
    public static T RandomFrom<T>(int seed, params T[] array) {
        // Deterministic pick, so the same seed always yields the same element. Abs folds negative
        // seeds: seed -7 over 3 items picks index 1.
        return array[Mathf.Abs(seed) % array.Length];
    }
    
    public static T RandomFrom<T>(this IList<T> list, int seed) {
        // IList form of the seeded pick: seed 10 over 4 items picks index 2.
        return list[Mathf.Abs(seed) % list.Count];
    }

    public static KeyValuePair<K, T> RandomFromDictionary<K, T>(Dictionary<K, T> dictionary) {
        // Draws an index and walks the enumeration until it reaches that index, so the cost is
        // linear in the dictionary size.
        var n = Random.Range(0, dictionary.Count);
        int i = 0;
        foreach (var element in dictionary) {
            if (i++ == n)
                return element;
        }
        return dictionary.GetEnumerator().Current;
    }

    public static K RandomKeyFromDictionary<K, T>(Dictionary<K, T> dictionary) {
        return RandomFromDictionary(dictionary).Key;
    }

    public static T RandomValueFromDictionary<K, T>(Dictionary<K, T> dictionary) {
        return RandomFromDictionary(dictionary).Value;
    }

    /// <summary>
    /// Roulette-wheel selection. A point is drawn in [0, sum] and each weight is subtracted in
    /// enumeration order until the point drops to zero or below. With {a:1, b:3} and draw 2.2,
    /// subtracting 1 leaves 1.2 and subtracting 3 leaves -1.8, so b is chosen; b wins about three
    /// times in four.
    /// </summary>
    public static T RandomByWeights<T>(this Dictionary<T, float> dictionary) {
        float summ = 0;
        foreach (var element in dictionary)
            summ += element.Value;
        var key = Random.Range(0f, summ);
        foreach (var element in dictionary) {
            key -= element.Value;
            if (key <= 0)
                return element.Key;
        }
        // An empty dictionary sums to 0, skips the loop and returns default(T).
        return default(T);
    }

    public static List<T> Shuffle<T>(this IEnumerable<T> enumerable) {
        List<T> list = enumerable.ToList();
        // Fisher–Yates from the end: each step swaps a random index in [0, i) into the last
        // unfilled slot, so every permutation is equally likely. The caller's collection is never
        // reordered because ToList builds a new list.
        for (int i = list.Count; i > 1; i--)
        {
            int x = Random.Range(0, i);
            T temp = list[x];
            list[x] = list[i - 1];
            list[i - 1] = temp;
        }
        return list;
    }

    public static bool Chance (float percent) {
        // percent is on a 0..100 scale, so Chance(25) succeeds for draws below 25. Values of 100
        // or more always succeed, and 0 or less never do.
        return Random.Range(0f, 99.9f) < percent;
    }

    public static bool Chance (float percent, int seed) {
        // The seed's remainder mod 100 serves as the roll, so seed 1234 rolls 34 and passes at 50.
        // C# % keeps the sign, so a negative seed rolls negative and passes any non-negative
        // percent.
        return seed % 100 < percent;
    }

    /// very rough estimation by real-toime behaviour; will work okayish if Update or another continuous function is caling,
    /// at least should work better than simple Chance()
    /// possible problems: if check is being performed simultaneously by, say, 1000 items
    /// (they will all have the variation component for the whole session)
    public static bool ChancePerTime(float percent, object obj, string name, float recheckDelay = 1f) {
        // With an owner, a roll is attempted only when DoRarely lets the (obj, name) key through,
        // so Chance applies roughly once per recheckDelay seconds rather than on every call. A
        // null owner falls back to a plain Chance.
        return obj != null ? DoRarely(obj, name, recheckDelay) && Chance(percent) : Chance(percent);
    }

    public static Vector3 InCircle(float angle) {
        // Converts degrees to a unit vector on the XZ plane: 0 gives (1,0,0) and 90 gives (0,0,1).
        return new Vector3(Mathf.Cos(angle/180f*Mathf.PI), 0f, Mathf.Sin(angle/180f*Mathf.PI));
    }
    
    public static Vector3 RandomInCircle() {
        return Util.InCircle(Random.Range(0f, 360f));
    }

    public static float ApplyRandomness(float number, float randomness) {
        // Multiplies by a factor uniform in [1 - randomness, 1 + randomness]. A randomness of 0
        // returns the number unchanged.
        return number * (1 + Random.Range(-1f, 1f) * randomness);
    }

    public static float Range(float a, float b) {
        return Random.Range(a, b);
    }

    public static float PlusMinus (float a) {
        return Range(-a, a);
    }

    public static Vector3 RandomVector(Vector3 from, Vector3 to) {
        var x = Random.Range(from.x, to.x);
        var y = Random.Range(from.y, to.y);
        var z = Random.Range(from.z, to.z);
        return new Vector3(x, y, z);
    }

    public static Vector3 RandomVector(Vector3 size) {
        // Each component is uniform between 0 and the matching size component, so a negative size
        // component yields values in [size, 0].
        var x = Random.Range(0, size.x);
        var y = Random.Range(0, size.y);
        var z = Random.Range(0, size.z);
        return new Vector3(x, y, z);
    }

    public static void ModifyValues(GameObject obj, List<FieldModification> modifiers) {
        // Each FieldModification goes through ModifyValue separately, so a failing entry does not
        // stop the rest.
        modifiers.ForEach(m =>
            ModifyValue(obj, m.component, m.field, m.value));
    }

    public static void ModifyValuesOld(GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers) {
        // Outer keys are component type names, inner keys are field names, and values are the
        // string forms of the new values.
        foreach (KeyValuePair<string, Dictionary<string, string>> pair in modifiers) {
            var component = pair.Key;
            foreach (KeyValuePair<string, string> subPair in pair.Value) {
                var field = subPair.Key;
                var value = subPair.Value;
                ModifyValue(obj, component, field, value);
            }
        }
    }

    public static void ModifyValue(GameObject obj, string component, string field, string value) {
        // The component is looked up by type-name string. A missing component or missing field
        // returns silently.
        var c = obj.GetComponent(component);
        if (!c)
            return;
        // GetField(string) finds only public fields.
        var fieldInfo = c.GetType().GetField(field);
        if (fieldInfo == null)
            return;
        // An empty string becomes "0" for int and float fields so that the conversion can parse
        // it. Other field types keep the empty string.
        if (value == string.Empty) {
            if (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float))
                value = "0";
        }
        try {
            // Convert.ChangeType uses the current culture. Any conversion or assignment error is
            // swallowed and leaves the field unchanged.
            fieldInfo.SetValue(c, Convert.ChangeType(value, fieldInfo.FieldType));
        } catch (Exception) {}
    }

    /// <summary>
    /// Unlike ModifyValue, this overload ends the whole call at the first missing component,
    /// missing field or failed conversion. Assignments made before that point stay applied.
    /// </summary>
    public static void ModifyValues(GameObject obj, Dictionary<string, Dictionary<string, string>> modifiers) {
        foreach (var pair in modifiers) {
            var component = pair.Key;
            var c = obj.GetComponent(component);
            if (!c)
                return;
            var math = new Dictionary<string, string>(pair.Value);
            var type = c.GetType();
            foreach (var subPair in math) {
                var field = subPair.Key;
                var value = subPair.Value;
                var fieldInfo = type.GetField(field);
                if (fieldInfo == null)
                    return;
                if (value == string.Empty) {
                    if (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float))
                        value = "0";
                }
                try {
                    fieldInfo.SetValue(c, Convert.ChangeType(value, fieldInfo.FieldType));
                } catch (Exception) {
                    return;
                } 
            }
        }
    }

	
	// This functions finds transform for game object by name in its hierarchy
    public static Transform FindTransform(Transform parent, string name, bool findInactive) {
        // The parent's own name is checked first. Otherwise the first transform in
        // GetComponentsInChildren order whose name matches is returned, and inactive objects count
        // only when findInactive is true.
        if (parent.name == name)
            return parent;
		// find child transform
        Transform[] childs = parent.GetComponentsInChildren<Transform>(findInactive);
        foreach (Transform child in childs) {
            if (child.name == name) {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches inactive objects too. Returns null for a null parent or when nothing matches.
    /// </summary>
    public static GameObject FindObject(GameObject parent, string name) {
        if (null == parent) { return null; }
        Transform t = FindTransform(parent.transform, name, true);
        if (null == t) { return null; }
        return t.gameObject;
    }
	
	// This functions finds Game Object for tag in its hierarchy
    public static GameObject FindObjectWithTagInHierarchy(GameObject obj, string tagName) {
	    // Depth-first search: the object itself is checked, then each child subtree in order,
	    // stopping at the first match.
	    if (obj.tag == tagName) {
		    return obj;
	    }
	    GameObject sObj = null;
	    int children = obj.transform.GetChildCount();
	    for (int i = 0; i < children; ++i) {
		    sObj = FindObjectWithTagInHierarchy(obj.transform.GetChild(i).gameObject, tagName);
		    if (sObj) { break; }
	    }
	    return sObj;
    }

    public static Transform FindTransform(Transform parent, string name) {
        // Searches active objects only.
        return FindTransform(parent, name, false);
    }

    public static TComponent FindComponent<TComponent> (Transform parent, string name, bool findInactive) where TComponent : Component {
        Transform t = FindTransform(parent, name, findInactive);
        // Returns null when no transform matches or the match lacks the component.
        if (t != null) return t.GetComponent<TComponent>();
        return null;
    }

    public static TComponent FindComponent<TComponent> (Transform parent, string name) where TComponent : Component {
        return FindComponent<TComponent>(parent, name, false);
    }

    public static T CreateGameObject<T>() where T : Component {
        // Uses the full type name as the Resources path, so the prefab must sit at a path equal to
        // typeof(T).ToString().
        return CreateGameObject<T>(typeof(T).ToString());
    }

    public static T CreateGameObject<T>(string resourceName) where T : Component {
        return CreateGameObject(resourceName).GetComponent<T>();
    }
    
    public static GameObject CreateGameObject(string resourceName) {
        return CreateGameObject(resourceName, false);
    }

    public static GameObject CreateGameObject(string resourceName, bool bundles) {
        // Loads from asset bundles or from Resources and then instantiates. An asset that is
        // missing or not a GameObject returns null instead of throwing.
        GameObject prefab;
        if (bundles)
            prefab = AssetBundles.Load(resourceName) as GameObject;
        else prefab = Resources.Load(resourceName) as GameObject;
        if (prefab) {
            return Object.Instantiate(prefab) as GameObject;
        }
        return null;
    }

    public static GameObject CreateGameObject(string fileName, string path) {
        // Builds the bundle key as path/fileName.prefab, so ("Crate", "Props") loads
        // "Props/Crate.prefab".
        return CreateGameObject(path + "/" + fileName + ".prefab", true);
    }

    public static Texture2D CreateTexture(Color color) {
        // Creates a 1x1 texture of one colour. DontSave keeps it out of saved scenes, so the
        // caller owns its lifetime.
        var texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        texture.hideFlags = HideFlags.DontSave;
        return texture;
    }

    public static string GetFileNameWithBuildTag(string fileName) {
        // Drops any directory and inserts the build tag before the extension: "dir/config.json"
        // with tag T becomes "config_T.json".
        return Path.GetFileNameWithoutExtension(fileName) + "_" + Zenmetor.UnityBuildSystem.BuildInfo.buildTag + Path.GetExtension(fileName);
    }

    // search
    private static Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Empties the name cache used by Find. Without this, an entry lasts until it is read after its
    /// object has been destroyed.
    /// </summary>
    public static void ResetFind () {
        gameObjects.Clear();
    }

    public static GameObject Find (string name) {
        GameObject cached;
        // Unity's bool check is false for destroyed objects, so such entries are evicted and null
        // is returned without searching by name again on that call.
        if (gameObjects.TryGetValue(name, out cached)) {
            if (!cached) {
                gameObjects.Remove(name);
                return null;
            }
            return cached;
        }
        // GameObject.Find sees only active objects. Misses are not cached, so every miss searches
        // again.
        GameObject found = GameObject.Find(name);
        if (!found)
            return null;
        gameObjects[name] = found;
        return found;
    }

    public static GameObject FindChild(this GameObject parent, string name) {
        // Transform.FindChild matches a direct child or a slash-separated relative path.
        Transform child = parent.transform.FindChild(name);
        return child ? child.gameObject : null;
    }

    public static GameObject FindChild(this MonoBehaviour behaviour, string name) {
        return FindChild(behaviour.gameObject, name);
    }

    public static GameObject GetParent(this GameObject obj) {
        Transform parent = obj.transform.parent;
        return parent ? parent.gameObject : null;
    }

    public static GameObject SetParent(this GameObject obj, GameObject newParent) {
        // A null or destroyed newParent detaches the object to the scene root.
        obj.transform.parent = newParent ? newParent.transform : null;
        return obj;
    }

    public static void SetParent(this Transform obj, Transform newParent) {
        obj.parent = newParent;
    }

    public static GameObject SetParentAndReset(this GameObject obj, GameObject newParent) {
        obj.SetParent(newParent);
        // The reset happens after reparenting, so position, rotation and unit scale become local
        // defaults under the new parent.
        obj.Reset();
        return obj;
    }

    public static void SetParentAndReset(this Transform obj, Transform newParent) {
        obj.SetParent(newParent);
        obj.Reset();
    }
    
    public static void SetParentAndReset(this Transform obj, Transform newParent, Vector3 localPos) {
        obj.SetParent(newParent);
        obj.Reset();
        // The local position is applied after Reset, so it is the only non-default local value.
        obj.localPosition = localPos;
    }

    public static void AddChild(this GameObject obj, GameObject child) {
        // A null child is ignored. Assigning parent keeps the child's world pose.
        if (child != null) child.transform.parent = obj.transform;
    }
    
    public static void AddChild(this Transform obj, Transform child) {
        if (child != null) child.parent = obj;
    }

    public static void AddChildAndReset(this Transform obj, Transform child) {
        if (child != null) child.SetParentAndReset(obj);
    }

    public static void AddChildAndReset(this Transform obj, Transform child, Vector3 localPos) {
        if (child != null) child.SetParentAndReset(obj, localPos);
    }

    public static void Reset(this GameObject obj) {
        obj.transform.Reset();
    }

    public static void Reset(this Transform obj) {
        obj.localPosition = Vector3.zero;
        obj.localScale = Vector3.one;
        obj.localRotation = Quaternion.identity;
    }

    public static void CopyLocalFrom(this Transform obj, Transform source) {
        // Copies local values, so the world result matches only when both transforms share a
        // parent.
        obj.localPosition = source.localPosition;
        obj.localScale = source.localScale;
        obj.localRotation = source.localRotation;
    }
    
    public static GameObject CreateChild(this GameObject parent, string name) {
        // Assigning the parent keeps world scale, so local scale is left at whatever preserves it,
        // unlike SetParentAndReset.
        var go = new GameObject(name);
        go.SetParent(parent);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }
    
    public static GameObject CloneGameObject(GameObject obj) {
        var clone = Object.Instantiate(obj) as GameObject;
        // Instantiate puts the copy at the root, so it is reparented to the source's parent and
        // given the same local position and rotation.
        clone.SetParent(obj.GetParent());
        clone.transform.localPosition = obj.transform.localPosition;
        clone.transform.localRotation = obj.transform.localRotation;
        return obj;
    }

    public static void DestroyChildsNow(this Transform obj) {
        // Each child is detached before the deferred Destroy so that the child count drops at
        // once. Without the detach the loop would keep seeing child 0.
        while (obj.GetChildCount() > 0) {
            var child = obj.GetChild(0);
            child.SetParent(null);
            Object.Destroy(child.gameObject);
        }
    }

    public static GameObject FindCustomUpwards(this GameObject obj, Func<GameObject, bool> condition) {
        // Walks from the object itself up through its parents and returns null if none match.
        while (obj != null) {
            if (condition(obj))
                return obj;
            obj = obj.GetParent();
        }
        return null;
    }

    public static T FindComponentUpwards<T>(this GameObject obj) where T : Component {
        // Component presence is tested through Unity's implicit bool conversion, then the
        // component is fetched again from the matching object.
        var target = FindCustomUpwards(obj, n => n.GetComponent<T>());
        return target ? target.GetComponent<T>() : null;
    }

    public static TComponent FindComponentInParents<TComponent>(this GameObject obj) where TComponent : Component {
        // Starts at the parent, so a component on obj itself is ignored. A root object has no
        // parent and gets null.
        return obj.GetParent().FindComponentUpwards<TComponent>();
    }

    public static int MeasureChildDepth(this GameObject child, GameObject parent) {
        int depth = 0;
        // Counts parent steps, so a grandchild gives 2. If parent is not an ancestor, the walk
        // runs to the root and returns the number of objects from child to root inclusive.
        while (child != parent && child != null) {
            ++depth;
            child = child.GetParent();
        }
        return depth;
    }

    public static GameObject AttachInstantiated(this GameObject parent, string resource, Vector3 pos, Quaternion rot) {
        return (Object.Instantiate(Resources.Load(resource), pos, rot) as GameObject).SetParentAndReset(parent);
    }

    public static GameObject AttachInstantiated(this GameObject parent, string resource) {
        return (Object.Instantiate(Resources.Load(resource)) as GameObject).SetParentAndReset(parent);
    }

    public static GameObject AttachNew(this GameObject parent, string name) {
        // Creates an empty object at the parent's origin with identity local rotation and unit
        // local scale.
        return new GameObject(name).SetParentAndReset(parent);
    }

    public static GameObject MoveTo(this GameObject obj, Vector3 position, Quaternion rotation) {
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        return obj;
    }

    public static GameObject MoveTo(this GameObject obj, Vector3 position) {
        // Uses identity as the world rotation, overwriting any current rotation.
        return obj.MoveTo(position, Quaternion.identity);
    }
    
    public static GameObject MoveToLocal(this GameObject obj, Vector3 position, Quaternion rotation) {
        obj.transform.localPosition = position;
        obj.transform.localRotation = rotation;
        return obj;
    }

    public static GameObject MoveToLocal(this GameObject obj, Vector3 position) {
        // Uses identity as the local rotation.
        return obj.MoveToLocal(position, Quaternion.identity);
    }

    // search methods v2
    private static Dictionary<KeyValuePair<GameObject, string>, GameObject> gameObjectChildren = new Dictionary<KeyValuePair<GameObject, string>, GameObject>();

    /// <summary>
    /// Empties the (parent, name) cache used by QuickFindChild.
    /// </summary>
    public static void ResetFindChild () {
        gameObjectChildren.Clear();
    }

    public static GameObject QuickFindChild(this GameObject parent, string name) {
        // The key pairs the parent object with the name, so the same name under different parents
        // is cached separately.
        var idx = new KeyValuePair<GameObject, string>(parent, name);
        GameObject cached;
        if (gameObjectChildren.TryGetValue(idx, out cached)) {
            // A destroyed cached child is evicted and reported as null. Misses are not cached.
            if (!cached) {
                gameObjectChildren.Remove(idx);
                return null;
            }
            return cached;
        }
        var found = parent.FindChild(name);
        if (!found)
            return null;
        gameObjectChildren[idx] = found;
        return found;
    }

    public static GameObject QuickFindChild(this MonoBehaviour behaviour, string name) {
        return behaviour.gameObject.QuickFindChild(name);
    }
    
    public static void DoForHierarchy(this GameObject root, bool doForRoot, Func<GameObject, bool> action) {
        // Pre-order walk. The root's return value is ignored. Each child's action runs first, and
        // its subtree is visited only if the action returned true, which lets callers prune
        // branches.
        if (doForRoot)
            action(root);
        foreach (Transform child in root.transform) {
            if (action(child.gameObject))
                child.gameObject.DoForHierarchy(false, action);
        }
    }

    public static void DoForHierarchy(this GameObject root, Func<GameObject, bool> action) {
        DoForHierarchy(root, true, action);
    }

    public static void DoForHierarchyReverse(this GameObject root, bool doForRoot, Action<GameObject> action) {
        // Post-order walk: a child's descendants are handled before the child, and the root comes
        // last. Deeper objects are always processed before their ancestors.
        foreach (Transform child in root.transform) {
            child.gameObject.DoForHierarchyReverse(false, action);
            action(child.gameObject);
        }
        if (doForRoot)
            action(root);
    }

    public static void DoForHierarchyReverse(this GameObject root, Action<GameObject> action) {
        DoForHierarchyReverse(root, true, action);
    }

    public static Transform GetNearestTransform(Transform root, Vector3 target) {
        var list = new List<Transform>();
        // The action always returns true, so the list holds the root and all descendants.
        root.gameObject.DoForHierarchy(x => {
            list.Add(x.transform);
            return true;
        });
        // Starts from the root and replaces it only when another transform is strictly closer, so
        // ties keep the earlier element.
        var result = root;
        foreach (var item in list) {
            if ((target - item.position).sqrMagnitude < (target - result.position).sqrMagnitude) {
                result = item;
            }
        }
        return result;
    }

    public static Rigidbody GetNearestRigidbody(Transform root, Vector3 target) {
        var rigidbodies = root.GetComponentsInChildren<Rigidbody>();
        Rigidbody result = null;
        foreach (var rigidbody in rigidbodies) {
            // The first rigidbody seeds the result, and later ones replace it only when strictly
            // closer. No rigidbodies among the children returns null.
            if (result == null || (result != null && (target - rigidbody.position).sqrMagnitude < (target - result.position).sqrMagnitude)) {
                result = rigidbody;
            }
        }
        return result;
    }

    public static GameObject FindCustomChild(this GameObject root, Func<GameObject, bool> checkNode) {
        GameObject child = null;
        // A match stops descent only below the matched node. Siblings and other branches are still
        // visited, and each later match overwrites child, so the last match in pre-order is
        // returned. The root itself is never tested.
        root.DoForHierarchy(false, (GameObject node) => {
            if (checkNode(node)) {
                child = node;
                return false;
            }
            return true;
        });
        return child;
    }

    public static GameObject FindCustomChild(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode) {
        return behaviour.gameObject.FindCustomChild(checkNode);
    }
    
    public static List<GameObject> FindCustomChildren(this GameObject root, Func<GameObject, bool> checkNode) {
        var children = new List<GameObject>();
        // A matched node is added, but its subtree is not searched, so matches nested inside a
        // match are left out.
        root.DoForHierarchy(false, (GameObject node) => {
            if (checkNode(node)) {
                children.Add(node);
                return false;
            }
            return true;
        });
        return children;
    }

    public static List<GameObject> FindCustomChildren(this MonoBehaviour behaviour, Func<GameObject, bool> checkNode) {
        return behaviour.gameObject.FindCustomChildren(checkNode);
    }

    public static GameObject FindChildWithComponent<T>(this GameObject root) where T : Component {
        // Goes through FindCustomChild, so the root is excluded and the rules for multiple matches
        // are the same.
        return root.FindCustomChild((GameObject node) => node.GetComponent<T>() != null);
    }

    public static GameObject FindChildWithComponent<T>(this MonoBehaviour behaviour) where T : Component {
        return behaviour.gameObject.FindChildWithComponent<T>();
    }

    private static void FindChildrenWithComponent<T>(GameObject obj, List<T> result) where T : Component {
        // Unlike FindCustomChildren, this recurses into every child, matched or not, so nested
        // matches are included. The root is excluded.
        for (int i = 0; i < obj.transform.GetChildCount(); i++) {
            var c = obj.transform.GetChild(i).GetComponent<T>();
            if (c)
                result.Add(c);
            FindChildrenWithComponent(obj.transform.GetChild(i).gameObject, result);
        }
    }
    
    public static List<T> FindChildrenWithComponent<T>(GameObject obj) where T : Component {
        var result = new List<T>();
        FindChildrenWithComponent(obj, result);
        return result;
    }

    public static GameObject FindChildInHierarchy(this GameObject obj, string name) {
        // Matches names exactly. The root is excluded.
        return obj.FindCustomChild((GameObject node) => node.name == name);
    }
    
    public static GameObject FindChildInHierarchy(this MonoBehaviour behaviour, string name) {
        return behaviour.gameObject.FindChildInHierarchy(name);
    }

    public static GameObject FindOrCreate(string name) {
        return FindOrCreate(null, name);
    }

    public static GameObject FindOrCreate(GameObject parent, string name) {
        // With a parent, a leading slash is trimmed and the name is looked up among the parent's
        // children. Without one, the name goes to the cached Find. A new object is always named
        // without the leading slash.
        var result = parent ? parent.FindChild(name.TrimStart('/')) : Find(name);
        if (!result)
            result = new GameObject(name.TrimStart('/'));
        // The parent is reassigned even after a successful find. This is harmless for a found
        // child but places a new object under it while keeping its world pose.
        if (parent != null)
            result.transform.parent = parent.transform;
        return result;
    }

    /// <summary>
    /// Adapts CompareNatural to IComparer so it can be handed to sorting APIs such as List.Sort.
    /// </summary>
    public class NaturalComparer: IComparer<string> {
        public int Compare(string a, string b) {
            return CompareNatural(a, b);
        }
    }

    public static GameObject RemoveClonePostfix(this GameObject obj) {
        var name = obj.name;
        // Removes a single trailing "(Clone)", so "A(Clone)(Clone)" becomes "A(Clone)".
        TryRemovePostfix(ref name, "(Clone)");
        obj.name = name;
        return obj;
    }

    public static string WithoutClonePostfix(string name) {
        TryRemovePostfix(ref name, "(Clone)");
        return name;
    }

    public static void SetGameObjectVisible(GameObject obj, bool visible) {
        SetGameObjectVisible(obj, visible, new HashSet<string>());
    }

    public static void SetGameObjectVisible(GameObject obj, bool visible, HashSet<string> ignores) {
        // A node whose name is in ignores is skipped along with its whole subtree. The root's
        // return value is ignored, so a root in ignores keeps its renderer state while its
        // children are still processed.
        obj.DoForHierarchy(node => {
            if (ignores.Contains(node.name))
                return false;
            if (node.renderer != null)
                node.renderer.enabled = visible;
            return true;
        });
    }

    /// <summary>
    /// Builds a slash path from below baseGO down to childGO. For base/A/B starting at B it gives
    /// "A/B". childGO equal to baseGO gives an empty path and true, and a childGO outside baseGO
    /// gives an empty path and false.
    /// </summary>
    public static bool GetPathForObjectInHierarchy(GameObject childGO, GameObject baseGO, ref string path) {
        bool found = false;
        path = String.Empty;
        for (Transform t = childGO.transform; t != null; t = t.parent) {
            if (t == baseGO.transform) {
                found = true;
                break;
            }
            if (path.Length == 0) {
                path = t.name;
            }
            else {
                path = t.name + '/' + path;	
            }	
        }

        if (!found) {
            path = string.Empty;
        }

        return found;
    }

    public static T FindObjectOfType<T>() where T : Component {
        return Object.FindObjectOfType(typeof(T)) as T;
    }

    public static T[] FindObjectsOfType<T>() where T : Component {
        return Object.FindObjectsOfType(typeof(T)) as T[];
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component {
        var result = obj.GetComponent<T>();
        // Adds a component only when none of type T is present.
        return result ? result :  obj.AddComponent<T>();
    }

    public static void SafeDestroyComponent<T>(this GameObject obj) where T : Component {
        SafeDestroyComponent<T>(obj, false);
    }

    public static void SafeDestroyComponent<T>(GameObject obj, bool immediate) where T : Component {
        // Removes only the first component of type T. With immediate the removal happens at once;
        // otherwise Unity defers it.
        var result = obj.GetComponent<T>();
        if (result != null) {
            if (immediate)
                Object.DestroyImmediate(result);
            else
                Object.Destroy(result);
        }
    }

    public static T GetCachedOrLoad<T>(ref T cached, string path) where T : Object {
        // Loads only while the ref is null (Unity's check also treats destroyed assets as null)
        // and a path is given. Otherwise returns the current value, which may still be null.
        if (cached == null && !string.IsNullOrEmpty(path))
            cached = Resources.Load(path) as T;
        return cached;
    }

    // interfaces with StorageManager, fromAssetBundles disabled
    public static byte[] LoadConfigFile(string path) {
        return LoadConfigFile(path, false);
    }
    
    public static byte[] LoadConfigFile(string path, bool fromAssetBundles) {
        byte[] result = null;
        // First tries a build-tagged copy of the file name in the temporary cache folder. Any
        // exception from that read switches to the packaged asset.
        try {
            result = StorageManager.ReadFromLocation(Path.Combine(StorageManager.TemporaryCachePath,
                Util.GetFileNameWithBuildTag(Path.GetFileName(path))));
        }
        catch (Exception) {
            // Resources paths are given without extension, while bundles take the path as is.
            Object asset = fromAssetBundles ? AssetBundles.Load(path) : Resources.Load(GetPathWithoutExtension(path));
            if (asset == null)
                return null;
            var txt = asset as TextAsset;
            result = txt.bytes;
        }
        return result;
    }

    public static string GetPathWithoutExtension(string path) {
        if (path == null)
            return null;
        int idx;
        // Cuts at the last dot, so "cfg/items.json" gives "cfg/items". A path without a dot is
        // returned unchanged.
        if ((idx = path.LastIndexOf('.')) == -1)
            return path;
        return path.Substring(0, idx);
    }

    // anti-spam
    public static Dictionary<object, Dictionary<string, float>> rarelyMap = new Dictionary<object, Dictionary<string, float>>();

    /// <summary>
    /// Same throttle as DoRarely but timed by TimeControl.realTime instead of Time.time.
    /// </summary>
    public static bool DoRarelyReal(object obj, string name, float minDelay) {
        return DoRarely(obj, name, minDelay, true);
    }
    public static bool DoRarely(object obj, string name, float minDelay) {
        return DoRarely(obj, name, minDelay, false);
    }

    /// <summary>
    /// Throttle keyed by owner object and name. The first call for a key passes and stamps the
    /// time. Later calls pass only when minDelay, stretched by a per-object factor, has elapsed
    /// since the last pass.
    /// </summary>
    public static bool DoRarely(object obj, string name, float minDelay, bool useRealTime) {
        Dictionary<string, float> objMap;
        // Owner entries are never removed here, so every owner stays in rarelyMap until it is
        // cleared.
        if (!rarelyMap.TryGetValue(obj, out objMap)) {
            objMap = new Dictionary<string, float>();
            rarelyMap.Add(obj, objMap);
        }

        // Time.time stops while timeScale is 0, so the default throttle freezes during such
        // pauses.
        var currentTime = useRealTime ? TimeControl.realTime : Time.time;
        float lastTime;
        if (!objMap.TryGetValue(name, out lastTime)) {
            objMap.Add(name, currentTime);
            return true;
        }

        // The factor is 1 plus up to 0.1 taken from the hash code mod 997. A hash of 500 gives
        // about 1.05, so a 2 s delay becomes about 2.1 s. A negative hash makes the remainder
        // negative and the factor slightly below 1.
        var variation = 1.0f + 0.1f * (((obj != null ? obj.GetHashCode() : 0) % 997) / 997f);
        if (currentTime-lastTime >= minDelay * variation) {
            // Only a passing call updates the timestamp, so rejected calls never push the next
            // window back.
            objMap[name] = currentTime;
            return true;
        }

        return false;
    }

    public static void DoRarelyReset(object obj, string name) {
        // Removing the key makes the next DoRarely call for it pass at once.
        if (rarelyMap.ContainsKey(obj) && rarelyMap[obj].ContainsKey(name)) {
            rarelyMap[obj].Remove(name);
        }
    }

    // search helpers
    public static void TryGetComponent<T>(this NUIElement obj, ref T component, string path) where T : Component {
        // The NUIElement overloads search from its cachedTransform instead of transform.
        TryGetComponent<T>(obj.cachedTransform, ref component, path);
    }

    public static void GetComponent<T>(this NUIElement obj, ref T component, string path) where T : Component {
        GetComponent<T>(obj.cachedTransform, ref component, path);
    }

    public static void TryGetComponent<T>(this MonoBehaviour obj, ref T component, string path) where T : Component {
        TryGetComponent<T>(obj.transform, ref component, path);
    }
    
    public static void GetComponent<T>(this MonoBehaviour obj, ref T component, string path) where T : Component {
        GetComponent<T>(obj.transform, ref component, path);
    }

    public static void TryGetComponent<T>(this Transform obj, ref T component, string path) where T : Component {
        // Transform.Find resolves a relative slash path. The ref keeps its old value when the path
        // does not resolve.
        var transform = obj.Find(path);
        if (transform != null)
            component = transform.GetComponent<T>();
    }

    public static void GetComponent<T>(this Transform obj, ref T component, string path) where T : Component {
        var transform = obj.Find(path);
        // There is no null check here, unlike TryGetComponent, so a path that does not resolve
        // throws.
        component = transform.GetComponent<T>();
    }

    // transform position setter
    public static Transform SetX(this Transform t, float x) {
        // The X, Y and Z setters change one world-space coordinate and return the transform for
        // chaining.
        var position = t.position;
        t.position = new Vector3(x, position.y, position.z);
        return t;
    }

    public static Transform SetY(this Transform t, float y) {
        var position = t.position;
        t.position = new Vector3(position.x, y, position.z);
        return t;
    }

    public static Transform SetZ(this Transform t, float z) {
        var position = t.position;
        t.position = new Vector3(position.x, position.y, z);
        return t;
    }

    // local position setter
    public static Transform SetLocal(this Transform t, float x, float y, float z) {
        // The local setters work like the world ones but write localPosition.
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetLocalX(this Transform t, float x) {
        var position = t.localPosition;
        t.localPosition = new Vector3(x, position.y, position.z);
        return t;
    }

    public static Transform SetLocalY(this Transform t, float y) {
        var position = t.localPosition;
        t.localPosition = new Vector3(position.x, y, position.z);
        return t;
    }

    public static Transform SetLocalZ(this Transform t, float z) {
        var position = t.localPosition;
        t.localPosition = new Vector3(position.x, position.y, z);
        return t;
    }

    // transform angle setter
    public static Transform SetAngle(this Transform t, float x, float y, float z) {
        // The angle setters write world-space Euler angles in degrees.
        t.eulerAngles = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetAngleX(this Transform t, float x) {
        var angle = t.eulerAngles;
        t.eulerAngles = new Vector3(x, angle.y, angle.z);
        return t;
    }

    public static Transform SetAngleY(this Transform t, float y) {
        var angle = t.eulerAngles;
        t.eulerAngles = new Vector3(angle.x, y, angle.z);
        return t;
    }

    public static Transform SetAngleZ(this Transform t, float z) {
        var angle = t.eulerAngles;
        t.eulerAngles = new Vector3(angle.x, angle.y, z);
        return t;
    }

    // transform scale setter
    public static Transform SetScale(this Transform t, float x, float y, float z) {
        // The scale setters write localScale, since Unity exposes no settable world scale.
        t.localScale = new Vector3(x, y, z);
        return t;
    }

    public static Transform SetScaleX(this Transform t, float x) {
        var scale = t.localScale;
        t.localScale = new Vector3(x, scale.y, scale.z);
        return t;
    }

    public static Transform SetScaleY(this Transform t, float y) {
        var scale = t.localScale;
        t.localScale = new Vector3(scale.x, y, scale.z);
        return t;
    }

    public static Transform SetScaleZ(this Transform t, float z) {
        var scale = t.localScale;
        t.localScale = new Vector3(scale.x, scale.y, z);
        return t;
    }

    public static Color SetA(this Color color, float a) {
        return new Color(color.r, color.g, color.b, a);
    }

    public static void ToggleKeyword(this Material m, string turnOnKeyword, string turnOffKeyword) {
        // Rebuilds the keyword list through a set, so duplicates collapse and order may change.
        // Removal happens before adding, so passing the same keyword for both leaves it on.
        HashSet<string> keywords = new HashSet<string> (m.shaderKeywords);
        keywords.Remove (turnOffKeyword);
        keywords.Add (turnOnKeyword);
        m.shaderKeywords = keywords.ToArray();
    }

    public static string SafeFormat(string format, params object[] args) {
        string result;
        try {
            // Any formatting exception, such as a placeholder index beyond args, yields the fixed
            // text instead of propagating.
            result = string.Format(format, args);
        }
        catch {
            result = "INVALID FORMAT";   
        }
        return result;
    }

    public static bool TryRemovePrefix(ref string str, string prefix) {
        // StartsWith without a comparison argument uses the current culture.
        if (!str.StartsWith(prefix))
            return false;
        str = str.Substring(prefix.Length);
        return true;
    }

    public static void RemovePrefix(ref string str, string prefix) {
        var ok = TryRemovePrefix(ref str, prefix);
    }

    public static string WithoutPrefix(this string str, string prefix) {
        TryRemovePrefix(ref str, prefix);
        return str;
    }

    public static bool TryRemovePostfix(ref string str, string postfix) {
        if (!str.EndsWith(postfix))
            return false;
        // Cuts exactly the postfix length from the end. EndsWith also uses the current culture.
        str = str.Substring(0, str.Length - postfix.Length);
        return true;
    }

    public static void RemovePostfix(ref string str, string postfix) {
        var ok = TryRemovePostfix(ref str, postfix);
    }

    public static string WithoutPostfix(this string str, string postfix) {
        TryRemovePostfix(ref str, postfix);
        return str;
    }

    /// <summary>
    /// Natural order: digit runs are compared by numeric value and other runs case-insensitively,
    /// so "item2" sorts before "item10".
    /// </summary>
    public static int CompareNatural(string strA, string strB) {
        int indA, indB, cmp, delta;
        // Equal strings return 0 at once.
        if (strA == strB) {
            return 0;
        }
        
        indA = 0;
        indB = 0;
        delta = 0;
        while (indA < strA.Length && indB < strB.Length) {
            // both are same in class
            var isNumberA = IsDigit( strA[indA] );
            var isNumberB = IsDigit( strB[indB] );
            // A digit is facing a non-digit. At the very start of both strings this falls back to
            // a whole-string ordinal ignore-case compare. Later on, the side holding the digit
            // sorts first.
            if (isNumberA != isNumberB) {
                if (indA == 0 && indB == 0) {
                    // alphanumeric by standard method
                    return String.Compare(strA, strB, StringComparison.OrdinalIgnoreCase);
                }
                return isNumberA ? -1 : 1;  // signed compare
            }
            if (!isNumberA && !isNumberB) {
                //	non-numbers

                var fragIndA = indA + 1;
                while (fragIndA < strA.Length && !IsDigit(strA[fragIndA])) {
                    ++fragIndA;
                }

                var fragIndB = indB + 1;
                while (fragIndB < strB.Length && !IsDigit(strB[fragIndB])) {
                    ++fragIndB;
                }

                cmp = String.Compare(strA.Substring(indA, fragIndA - indA), strB.Substring(indB, fragIndB - indB),
                    StringComparison.OrdinalIgnoreCase);
                if (cmp != 0) {
                    return cmp;
                }

                indA = fragIndA;
                indB = fragIndB;
            }
            else {
                //	numbers
                bool start_nonzeroA = false;
                // Skips leading zeros. The loop stops at the first non-zero digit, marking the run
                // non-zero, or at the run's end, meaning the number was all zeros.
                do {
                    // skip zeros
                    if (strA[indA] != '0') {
                        start_nonzeroA = true;
                    }
                    else {
                        ++indA;
                    }
                } while (!start_nonzeroA && indA < strA.Length && IsDigit(strA[indA]) );

                bool start_nonzeroB = false;;
                do {
                    // skip zeros
                    if (strB[indB] != '0') {
                        start_nonzeroB = true;
                    }
                    else {
                        ++indB;
                    }
                } while (!start_nonzeroB && indB < strB.Length && IsDigit(strB[indB]) );
                
                // A zero-valued run sorts before a non-zero one, so both "x0" and "x00" come
                // before "x5".
                if (start_nonzeroA != start_nonzeroB) {
                    return start_nonzeroA ? 1 : -1;
                }
                else if (start_nonzeroA || start_nonzeroB) {
                    // both numbers with non-zero start
                    // parse ahead
                    cmp = 0;

                    // Walks both runs digit by digit, remembering the first differing digit. A
                    // longer run still wins regardless: "9" against "10" returns -1 by length, and
                    // "12" against "19" returns -1 by first difference.
                    while (indA < strA.Length && indB < strB.Length && IsDigit(strA[indA]) && IsDigit(strB[indB])) {
                        if (strA[indA] != strB[indB] && cmp == 0 ) {
                            cmp = strA[indA] < strB[indB] ? -1 : 1;
                        }
                        ++indA;
                        ++indB;
                    }
                    bool isDigitA = indA < strA.Length && IsDigit(strA[indA]);
                    bool isDigitB = indB < strB.Length && IsDigit(strB[indB]);

                    if (isDigitA != isDigitB) {
                        // end of number
                        // one number has a "higer value"
                        return isDigitA ? 1 : -1;
                    }

                    if (cmp != 0) {
                        // smallest number with "first difference"
                        return cmp;
                    }
                }

                // use this if longer string should be sorted first
                if (indA != indB && delta == 0 ) {
                    // digit number of zeros
                    delta = (indA > indB) ? -1 : 1;
                }

            }
        }

        // the lengths differ, return the longer as larger
        if (indA < strA.Length || indB < strB.Length) {
            // If one string still has characters left it sorts later, so "ab" comes before "ab1".
            return indA < strA.Length ? 1 : -1;
        }

        // all are same, use delta
        if (delta != 0) {
            // Strings equal in value but not in zero padding use delta, which is set at the first
            // such run. The side with more leading zeros sorts first, so "a01" comes before "a1".
            return delta;
        }

        return 0;
    }
    
    // special case of IsNumber
    public static bool IsDigit(char c) {
        // Accepts ASCII 0-9 only, unlike char.IsDigit, which accepts other Unicode digits too.
        return (c >= '0' && c <= '9');
    }
    
    public static string[] Split(this string str, params string[] dividers) {
        // Splits on string dividers and keeps empty entries, so "a,,b" split on "," gives three
        // parts.
        return str.Split(dividers, StringSplitOptions.None);
    }

    public static string Implode<T>(this IEnumerable<T> array, string divider, Func<T, string> elemToString) {
        // Puts the divider only between items, so one item gives no divider and an empty sequence
        // gives an empty string.
        string result = String.Empty;
        bool first = true;
        foreach (var item in array) {
            if (!first) {
                result += divider;
            }
            else {
                first = false;
            }
            result += elemToString(item);
        }
        return result;
    }

    /// <summary>
    /// Parses a pick spec. "2:a/b/c" picks two of the slash-separated options at random, "a/b"
    /// picks one, and an all-digit string like "3" returns that many "any" entries. Empty input
    /// gives an empty list.
    /// </summary>
    public static List<string> MakeChoice(string input) {
        int n = 1;
        string list = input;
        var split = input.Split(new []{":"});
        if (split.Length >= 2) {
            n = Int32.Parse(split[0]);
            list = split[1];
        }
        else if (input.All(c => IsDigit(c))) {
            return Enumerable.Range(0, input != String.Empty ? Int32.Parse(input) : 0).Select(x => "any").ToList();
        }
        // Options are deduplicated into a set before picking.
        var options = list.Split(new []{"/"}).ToHashSet();
        var result = new List<string>();
        for (int i=0; i<n; i++) {
            var current = options.RandomFrom();
            // An option is removed after being picked only once the remaining picks do not exceed
            // the remaining options. So "2:a/b/c" gives two distinct options, while "3:a/b" may
            // repeat its first pick but its last two picks always differ.
            if (n - i <= options.Count)
                options.Remove(current);
            result.Add(current);
        }
        return result;
    }

    // for example, "1 fuel, 30 oil, 30 kit" -> ["1 fuel", "30 oil", "30 kit"]
    public static List<string> HumanListToList(this string text) {
        // Empty input gives an empty list. Otherwise the text is trimmed, ", " is normalised to
        // ",", and it is split with empty pieces kept.
        return text == String.Empty ? new List<string>() : text.Trim().Replace(", ", ",").Split(",").ToList();
    }

    public static Dictionary<string, float> HumanListToDict(this string text) {
        // "N name" maps name to N, and a bare item maps to 1, so "1 fuel, 30 oil, kit" gives
        // {fuel: 1, oil: 30, kit: 1}. Only the first two space-separated parts are read, and a
        // repeated name makes ToDictionary throw.
        return text.HumanListToList().ToDictionary(s => s.Contains(" ") ? s.Split(" ")[1] : s, s => s.Contains(" ") ? Convert.ToSingle(s.Split(" ")[0]) : 1);
    }

    // for example, "fiery (added range), golden (range x3; multiplier x2)" -> {fiery: [added range], golden: [range x3; multiplier x2]}
    public static Dictionary<string, List<string>> HumanModsToDictionary(this string mods) {
        try {
            // The name is the trimmed text before "(", and the modifiers are the text between "("
            // and ")", split on ";" and trimmed. Items are split on commas first, so a modifier
            // list cannot contain commas. Any exception, including a duplicate name, returns an
            // empty dictionary.
            return mods.HumanListToList().ToDictionary(m => m.Contains("(") ? m.Split("(")[0].Trim() : m.Trim(),
                                                        m => m.Contains("(") ? m.Split("(", ")")[1].Split(";", "; ").Select(v => v.Trim()).ToList() : new List<string>());
        }
        catch (Exception) {
            return new Dictionary<string, List<string>>();
        }
    }

    // useful for Enums
    public static string CamelCaseToUnderscore(string str) {
        // Prefixes each uppercase letter with an underscore and lowercases it. "FireBall" becomes
        // "_fire_ball" and is trimmed to "fire_ball", and every capital gets its own underscore,
        // so "HPBar" gives "h_p_bar".
        var buffer = new StringBuilder();
        foreach (char c in str) {
            if (Char.IsUpper(c))
                buffer.Append("_");
            buffer.Append(Char.ToLower(c));
        }
        return buffer.ToString().Trim('_');
    }

    // removes the outer type prefix (up to '+') from the ToString() representation
    public static string ToStringShort(this object value) {
        return ToStringShort(value.ToString());
    }

    public static string ToStringShort(string str) {
        // Nested type names print as Outer+Inner, and everything after the first '+' is kept, so
        // "Util+NaturalComparer" becomes "NaturalComparer".
        return str.Contains('+') ? str.Substring(str.IndexOf('+') + 1) : str;
    }

    public static string ToStringShort(Vector3 v) {
        // Rounds each component to a whole number and joins them with commas, so (1.6, 2.4, 3)
        // gives "2,2,3". StringToVector can read this back.
        return string.Format("{0:0},{1:0},{2:0}", v.x, v.y, v.z);
    }

    public static Vector3 StringToVector(string s) {
        // Reads up to three comma-separated floats into x, y and z, so "1,2" gives (1,2,0). Any
        // part that fails to parse makes the whole result zero.
        var strs = s.Split(",");
        if (strs.Length == 0)
            return Vector3.zero;
        var result = Vector3.zero;
        for (int i=0; i<Mathf.Min(strs.Length, 3); i++) {
            float x = 0;
            if (float.TryParse(strs[i], out x))
                result[i] = x;
            else
                return Vector3.zero;
        }
        return result;
    }

    public static Color RGBAFromString(string s) {
        // Parses like StringToVector but into r, g and b of black, so alpha stays 1 and a fourth
        // value is ignored.
        var strs = s.Split(",");
        if (strs.Length == 0)
            return Color.black;
        var result = Color.black;
        for (int i=0; i<Mathf.Min(strs.Length, 3); i++) {
            float x = 0;
            if (float.TryParse(strs[i], out x))
                result[i] = x;
            else
                return Color.black;
        }
        return result;
    }

    public static Material NewMaterial(this Material mat, Shader shader) {
        // Copies mat's properties into a new material and then swaps the shader, leaving mat
        // unchanged.
        return new Material(mat) { shader = shader };
    }

    // general

    public static void ClearCaches() {
        // Empties the QuickFindChild, Find and DoRarely caches. The Fibonacci table is kept.
        ResetFindChild();
        ResetFind();
        Util.rarelyMap.Clear();
    }
    
    public static bool SamplePosition(ref Vector3 position) {
        NavMeshHit hit;
        // Searches within 5 units in all areas. On failure, position is left as it was and false
        // is returned.
        NavMesh.SamplePosition(position, out hit, 5f, -1);
        if (!hit.hit)
            return false;
        position = hit.position;
        return true;
    }

    // bad idea
    public static Vector3 SamplePosition(Vector3 position) {
        // Returns the snapped point, or the input unchanged when no NavMesh is near. The caller
        // cannot tell the two cases apart.
        SamplePosition(ref position);
        return position;
    }

    public static void PlaceOnNavMesh(this GameObject obj) {
        var position = obj.transform.position;
        // Moves the object only when a NavMesh point was found.
        if (SamplePosition(ref position))
            obj.transform.position = position;
    }
    
    public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path) {
        // Defaults to retrying with the destination snapped to the NavMesh, never the start.
        return FindPath(from, to, out path, false, true);
    }

    public static bool FindPath(Vector3 from, Vector3 to, out NavMeshPath path, bool sampleFrom, bool sampleTo) {
        path = new NavMeshPath();
        // Each failed attempt uses up one retry: first it snaps to, then from, then it gives up. A
        // failed snap ends the search, so there are at most three CalculatePath calls.
        while (true) {
            var result = NavMesh.CalculatePath(from, to, -1, path);
            if (result)
                return true;
            if (sampleTo) {
                sampleTo = false;
                if (!SamplePosition(ref to))
                    return false;
            }
            else if (sampleFrom) {
                sampleFrom = false;
                if (!SamplePosition(ref from))
                    return false;
            }
            else
                return false;
        }
    }

    public static float CalcNavDistance(Vector3 from, Vector3 to) {
        NavMeshPath path;
        // Returns -1 when no path exists, which no real path length can equal.
        return Util.FindPath(from, to, out path) ? path.GetPathLength() : -1;
    }

    public static V FirstOfType<V, T>(this IEnumerable<T> en) where V: class {
        return en.FirstOfType<V, T>(e => true);
    }

    public static V FirstOfType<V, T>(this IEnumerable<T> en, Func<V, bool> predicate) where V: class {
        // Returns the first element that is a V and satisfies the predicate, or null. V is a
        // reference type so that the as-cast can yield null.
        return en.FirstOrDefault(e => (e is V) && predicate(e as V)) as V;
    }

    public static Vector3 ClosestPointOnSegment(Vector3 point, Vector3 from, Vector3 to) {
        var segment = to - from;
        var v = point - from;
        // Projects onto the segment. A dot of zero or less means the point lies behind from, and a
        // dot of at least the squared length means past to. For (0,0,0)-(10,0,0) and point
        // (4,3,0), pv is 40, pp is 100, alpha is 0.4, and the result is (4,0,0).
        var pv = Vector3.Dot(v, segment);
        if (pv <= 0)
            return from;
        var pp = Vector3.Dot(segment, segment);
        if (pp <= pv)
            return to;
        var alpha = pv / pp;
        return from + alpha * segment;
    }

    public static float GetPerformanceTime() {
        return 0;
    }

    public static DateTime UtcNow {
        get {
            // Prefers the server-provided UTC time. A result of DateTime.MinValue is treated as
            // unavailable, and the local clock is used instead.
            var utc = ServerTime.GetCurrentUTCTime();
            return utc != DateTime.MinValue ? utc :  DateTime.UtcNow;
        }
    }

    // iterating enums
    public static T IterateEnum<T>(T e) where T : struct, IConvertible {
        // Steps to the next value returned by Enum.GetValues, which sorts by underlying value, and
        // wraps from the last to the first. With duplicate values IndexOf finds the first of them.
        var values = (T[]) Enum.GetValues(e.GetType());
        return values[(Array.IndexOf(values, e) + 1) % values.Length];
    }

    // converting IEnumerable to HashSet
    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) {
        // Duplicates collapse under the default equality comparer.
        var dest = new HashSet<T>();
        foreach (var element in source)
            dest.Add(element);
        return dest;
    }

    /// <summary>
    /// Returns the vector from the nearest segment point to the point, not a length.
    /// projectionInSegment is true only when the foot lies strictly between the endpoints.
    /// </summary>
    public static Vector3 DistanceToSegment(Vector3 point, Vector3 pA, Vector3 pB, out bool projectionInSegment) {
        var dir = pB - pA;
        var pq = point - pA;
        float pv = Vector3.Dot(dir, pq);
        float p2 = Vector3.Dot(dir, dir);

        projectionInSegment = false;

        if (pv <= 0)
            return point - pA;
        if (p2 <= pv)
            return point - pB;

        projectionInSegment = true;

        float alpha = pv / p2;
        var projection = pA + dir*alpha;
        return point - projection;
    }

    public static void Invert(ref bool b) {
        b = !b;
    }

    public static void RotateToCamera(this Transform transform) {
        // Copies the main camera's forward, so the object faces the same way as the camera.
        transform.forward = Scene.MainCamera.transform.forward;
    }

    public static string BuildTag() {
        return Zenmetor.UnityBuildSystem.BuildInfo.buildTag;
    }

    public static string IsoTime() {
        // Formats local time with its UTC offset in ISO 8601 style, using the invariant culture so
        // digits and separators do not vary by locale.
        return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static Color ColorFromBytes(byte r, byte g, byte b, byte a) {
        // Scales 0..255 bytes to 0..1, so 255 gives 1 and 128 about 0.502.
        return new Color(r/255f, g/255f, b/255f, a/255f);
    }

    // #00FF00
    public static Color ColorFromHex(string hex) {
        // Reads only the first six hex digits after any leading '#', so alpha is always 1 and
        // eight-digit input ignores its last two digits. Shorter strings throw from Substring.
        hex = hex.TrimStart('#');
        var r = Convert.ToInt32(hex.Substring(0, 2), 16);
        var g = Convert.ToInt32(hex.Substring(2, 2), 16);
        var b = Convert.ToInt32(hex.Substring(4, 2), 16);
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }

    // 0, 0, 255
    public static Color ColorFromRgb(string rgb) {
        // Parses comma-separated components on a 0..255 scale. Any count other than three returns
        // white, but a part that fails to parse throws from Convert.ToSingle.
        var shards = rgb.HumanListToList().Select(c => Convert.ToSingle(c)).ToList();
        if (shards.Count != 3)
            return Color.white;
        return new Color(shards[0] / 255f, shards[1] / 255f, shards[2] / 255f, 1f);
    }

    public static Color ColorFromString(string str) {
        // A leading '#' selects hex parsing, and anything else is read as an RGB list.
        return str.StartsWith("#") ? ColorFromHex(str) : ColorFromRgb(str);
    }

    // message params
    public static string[] GetTipsParams(string textParams, UISpriteCustom icon) {
        // Splits the comma list and replaces known codes. sc, hc and rp become colour markup plus
        // their UIUtil symbol, followed by a reset to white. t* and t1..t5 set the icon's tier (t*
        // as 0) and become "{}". Other entries pass through unchanged.
        var textParam = textParams.Trim().Replace(", ", ",").Split(",");

        for (int i=0; i<textParam.Length; i++) {
            var param = textParam[i];
            switch (param) {
                case "sc":
                    textParam[i] = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
                    break;
                case "hc":
                    textParam[i] = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);
                    break;
                case "rp":
                    textParam[i] = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white);
                    break;
                case "t*":
                    UIUtil.SetupTierIcon(icon, 0);
                    textParam[i] = "{}";
                    break;
                case "t1":
                    UIUtil.SetupTierIcon(icon, 1);
                    textParam[i] = "{}";
                    break;
                case "t2":
                    UIUtil.SetupTierIcon(icon, 2);
                    textParam[i] = "{}";
                    break;
                case "t3":
                    UIUtil.SetupTierIcon(icon, 3);
                    textParam[i] = "{}";
                    break;
                case "t4":
                    UIUtil.SetupTierIcon(icon, 4);
                    textParam[i] = "{}";
                    break;
                case "t5":
                    UIUtil.SetupTierIcon(icon, 5);
                    textParam[i] = "{}";
                    break;
            }
        }

        return textParam;
    }

    public static T ConvertGeneric<T>(string str) {
        // Supports string, int and float only. Float parsing uses the invariant culture while int
        // parsing uses the current one, and any other type throws.
        if (typeof(T) == typeof(string))
            return (T)(object) str;
        if (typeof(T) == typeof(int))
            return (T)(object) Int32.Parse(str);
        if (typeof(T) == typeof(float))
            return (T)(object) Single.Parse(str, CultureInfo.InvariantCulture);
        throw new Exception(string.Format("convertion to '{0}' failed", typeof(T).Name));
    }

    public static void ReversedCall<T>(this T deleg, Action<T> action) {
        // Reverses the delegate's invocation list and calls action on each single-cast delegate,
        // so handlers are visited last-subscribed first. T is expected to be a delegate type.
        var invocationList = (deleg as Delegate).GetInvocationList().Cast<T>().Reverse().ToList();
        invocationList.ForEach(f => action(f));
    }
}
