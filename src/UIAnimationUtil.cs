/*
 * Extension helpers that find UIAnimation components on a behaviour's own game object, or also on
 * its children, and then play, stop or look them up by id.
 */
using UnityEngine;

public static class UIAnimationUtil
{
    public static void PlayAllUIAnimations(this MonoBehaviour component)
    {
        var anims = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in anims)
        {
            anim.Play();
        }
    }

    public static UIAnimation GetUIAnimationsById(this MonoBehaviour component, string id)
    {
        var anims = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in anims)
        {
            // Returns the first match in component order, or null when none has this id.
            if (anim.id == id)
                return anim;
        }
        return null;
    }

    public static void GetAllUIAnimationsById(this MonoBehaviour component, string id, System.Action<UIAnimation> action)
    {
        var anims = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in anims)
        {
            // Calls the action once for each matching animation, not just the first.
            if (anim.id == id)
                action(anim);
        }
    }

    public static void StopAllUIAnimations(this MonoBehaviour component)
    {
        var anims = component.gameObject.GetComponents<UIAnimation>();
        foreach (var anim in anims)
        {
            anim.Stop();
        }
    }

    public static void PlayAllUIAnimationsInChildren(this MonoBehaviour component)
    {
        // GetComponentsInChildren includes the object itself and, called with no argument, skips
        // inactive children.
        var anims = component.gameObject.GetComponentsInChildren<UIAnimation>();
        foreach (var anim in anims)
        {
            anim.Play();
        }
    }

    public static void StopAllUIAnimationsInChildren(this MonoBehaviour component)
    {
        var anims = component.gameObject.GetComponentsInChildren<UIAnimation>();
        foreach (var anim in anims)
        {
            anim.Stop();
        }
    }
}
