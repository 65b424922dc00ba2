/*
 * Animates a public field of a component, found by its name, by writing a blend of from and to for
 * the factor passed to each OnUpdate call. Setup stores the target and endpoints, then hands
 * timing to the base Setup. Subclasses supply the blend for Color, float, int and Vector3.
 */
using UnityEngine;
using System.Reflection;

public abstract class UIAnimationCustomField<Type> : UIAnimation where Type : struct
{
    public Type from;
    public Type to;
    public Component component;
    public string field;

	public UIAnimationCustomField<Type> Setup(Component component, string field, Type from, Type to, float delay, 
		float duration, Interpolators.EasingType easingType)
	{
		this.component = component;
		this.field = field;
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationCustomField<Type>;
	}

	protected override void OnUpdate(float factor)
    {
        if (component == null) return;
        // The lookup runs again on every call, and the name must match exactly; if nothing
        // matches, the update is skipped without error.
        FieldInfo fieldInfo = component.GetType().GetField(field);
        if (fieldInfo != null)
        {
            Type value = GetValue(from, to, factor);
            fieldInfo.SetValue(component, value);
        }
    }

    protected abstract Type GetValue(Type from, Type to, float factor);
}

[AddComponentMenu("NGUI/Animation/Custom Field (Color)")]
public class UIAnimationCustomFieldColor : UIAnimationCustomField<Color> 
{
    protected override Color GetValue(Color from, Color to, float factor)
    {
        // With factor 0 this gives from and with 1 gives to; factors outside that range
        // extrapolate past the endpoints.
        return from*(1 - factor) + to*factor;
    }
}

[AddComponentMenu("NGUI/Animation/Custom Field (float)")]
public class UIAnimationCustomFieldFloat : UIAnimationCustomField<float> 
{
    protected override float GetValue(float from, float to, float factor)
    {
        return from*(1 - factor) + to*factor;
    }
}

[AddComponentMenu("NGUI/Animation/Custom Field (int)")]
public class UIAnimationCustomFieldInt : UIAnimationCustomField<int> 
{
    protected override int GetValue(int from, int to, float factor)
    {
        // The blend is computed as a float. For example, from 0, to 10 and factor 0.25 give 2.5,
        // which RoundToInt rounds to the even neighbour, 2.
        return Mathf.RoundToInt(from*(1 - factor) + to*factor);
    }
}

[AddComponentMenu("NGUI/Animation/Custom Field (Vector3)")]
public class UIAnimationCustomFieldVector3 : UIAnimationCustomField<Vector3> 
{
    protected override Vector3 GetValue(Vector3 from, Vector3 to, float factor)
    {
        return from * (1 - factor) + to * factor;
    }
}
