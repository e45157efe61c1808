/*
 * Global singleton that, on awake, adds an EventSystem and a StandaloneInputModule forced to stay
 * active to its own GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UGuiEventSystem : GlobalSingletonBehaviour<UGuiEventSystem> {
    protected override void DoAwake()
    {
        base.DoAwake();
        var go = gameObject;
        go.AddComponent<EventSystem>();
        var inputModule = go.AddComponent<StandaloneInputModule>();
        inputModule.forceModuleActive = true;
    }
}
