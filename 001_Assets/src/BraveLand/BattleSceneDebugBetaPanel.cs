/*
 * Holds debug button and panel references but destroys its own GameObject in Awake.
 */
using UnityEngine;

public class BattleSceneDebugBetaPanel : MonoBehaviour
{
    public PPTextMesh debugButtonText;
    public PPOpacityController debugButton;

    public PPOpacityController debugPanel;
    public GameObject devPanel;

    private void Awake()
    {
        Destroy(gameObject);
    }
}
