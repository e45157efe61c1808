/*
 * Destroys its own GameObject in Awake. UpdateColors marks debug toggles by recoloring the labels
 * of named child objects: yellow when a flag is on, black when it is off.
 */
using System.Collections;
using UnityEngine;

public class BattleSceneDebugPanel : MonoBehaviour
{
    public PPTextMesh debugButtonText;
    public PPOpacityController debugButton;

    public PPOpacityController debugPanel;

    [System.NonSerialized]
    private BattleScene scene;

    private void Awake()
    {
        Destroy(gameObject);
    }

    private IEnumerator Start()
    {
        yield break;
    }

    private void UpdateColors()
    {
        UpdateColor("UI", !scene.uiCamera.enabled);
        UpdateColor("Hover", scene.disableHover);
        UpdateColor("DebugAI", AILogicState.debugAI);
        UpdateColor("Damage", CreatureStack.debugDamage);
        UpdateColor("Spells", BattlePlayerBase.unlimitedSpells);
    }

    private void UpdateColor(string name, bool value)
    {
        // Transform.Find searches only direct children by this name, and a missing child is
        // skipped. The recolored label is the first PPTextMesh found under that child.
        var child = transform.Find(name);
        if (child)
        {
            child.GetComponentInChildren<PPTextMesh>().color = value ? Color.yellow : Color.black;
        }
    }
}
