/*
 * Base for character add-ons: Awake caches the Character on the same object, and subclasses
 * override the empty virtual Unity callbacks.
 */
using UnityEngine;

public class CharacterComponent : MonoBehaviourExt
{
    protected Character             _character;

    protected virtual void Awake()
    {
        LogTo("Char.Component");

        _character = GetComponent<Character>();
    }

    protected virtual void Start() {}

    protected virtual void Update() {}

    protected virtual void LateUpdate() {}

	protected virtual void OnDestroy() {}

}
