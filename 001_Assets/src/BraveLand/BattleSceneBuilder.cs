/*
 * Sets up a battle when its scene starts. Awake hands control to the loader when the player is not
 * ready: offline battles need loaded player data, online ones an online player. Start puts a
 * battle scene object under this builder, links it to the current field and an optional tutorial,
 * and registers one battle player per army slot in scene.players, in the order left, left-bottom
 * (if assigned), right, neutral. It then gathers battle scene scripts from the builder and the
 * scene, sorts them by priority, activates the scene and starts its Launch coroutine.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleSceneBuilder : MonoBehaviour
{
    public GameObject battleSceneObject;

    public GameObject leftArmy;
    public GameObject leftBottomArmy;
    public GameObject rightArmy;
    public GameObject neutralArmy;

    public bool offlineBattle;

    private void Awake()
    {
        if (offlineBattle)
        {
            if (!BravelandOnline.Core.Player.current.isLoaded)
            {
                BravelandOnline.LoaderScreen.InitializeGame();
                return;
            }
        }
        else if (!BravelandOnline.Core.Player.current.isOnline)
        {
            BravelandOnline.LoaderScreen.TryLogin();
            return;
        }
    }

    private void Start()
    {
        // A prefab asset or an inactive object is not active in the hierarchy. Such an object is
        // cloned at z = 30 under the same name, and the clone replaces the reference; an already
        // active scene object is reused as is.
        if (!battleSceneObject.activeInHierarchy)
        {
            GameObject battleSceneInstance = Instantiate(battleSceneObject, new Vector3(0.0f, 0.0f, 30.0f), Quaternion.identity);
            battleSceneInstance.name = battleSceneObject.name;
            battleSceneObject = battleSceneInstance;
        }

        battleSceneObject.transform.parent = transform;

        Field field = Field.current;

        {
            // Moves the current field to z = 145 and keeps its x and y.
            Vector3 position = field.transform.position;
            position.z = 145.0f;
            field.transform.position = position;
        }

        BattleScene scene = battleSceneObject.GetComponent<BattleScene>();
        scene.field = field;

        // The tutorial is wired in only when a BattleTutorialLogic sits on this builder's own
        // GameObject.
        BattleTutorialLogic tutorialLogic = GetComponent<BattleTutorialLogic>();
        if (tutorialLogic != null)
        {
            tutorialLogic.scene = scene;
            scene.tutorial = new BattleTutorial(tutorialLogic);
        }

        {
            // Each slot resolves its player the same way. A BattlePlayerBase already on the army
            // object keeps its side and only gets a location; otherwise the scene configuration
            // may create one, which is then configured; if neither gives a player, a default type
            // is added with a fixed side.
            BattlePlayerBase player = leftArmy.GetComponent<BattlePlayerBase>();
            if (player) player.location = PlayerLocation.Left;

            if (!player && scene.configuration != null)
            {
                player = scene.configuration.CreateBattlePlayer(PlayerLocation.Left, leftArmy);
                if (player)
                {
                    player.location = PlayerLocation.Left;
                    player.Configure();
                }
            }

            // The left slot's fallback is a BravelandOnline.BattlePlayer on PlayerSide.Player.
            if (!player)
            {
                player = leftArmy.AddComponent<BravelandOnline.BattlePlayer>();
                player.side = PlayerSide.Player;
                player.location = PlayerLocation.Left;
                player.Configure();
            }

            scene.players.Add(player);
        }

        // The left-bottom slot is optional. When assigned, its fallback is an ally-side
        // BattlePlayer, and it is added between the left and right players.
        if (leftBottomArmy != null)
        {
            BattlePlayerBase player2 = leftBottomArmy.GetComponent<BattlePlayerBase>();
            if (player2) player2.location = PlayerLocation.LeftBottom;

            if (!player2 && scene.configuration != null)
            {
                player2 = scene.configuration.CreateBattlePlayer(PlayerLocation.LeftBottom, leftBottomArmy);
                if (player2)
                {
                    player2.location = PlayerLocation.LeftBottom;
                    player2.Configure();
                }
            }

            if (!player2)
            {
                player2 = leftBottomArmy.AddComponent<BravelandOnline.BattlePlayer>();
                player2.side = PlayerSide.Ally;
                player2.location = PlayerLocation.LeftBottom;
                player2.Configure();
            }

            scene.players.Add(player2);
        }

        {
            BattlePlayerBase player = rightArmy.GetComponent<BattlePlayerBase>();
            if (player) player.location = PlayerLocation.Right;

            if (!player && scene.configuration != null)
            {
                player = scene.configuration.CreateBattlePlayer(PlayerLocation.Right, rightArmy);
                if (player)
                {
                    player.location = PlayerLocation.Right;
                    player.Configure();
                }
            }

            // The right slot's fallback is a BattleCpuPlayer on the enemy side.
            if (!player)
            {
                player = rightArmy.AddComponent<BravelandOnline.BattleCpuPlayer>();
                player.side = PlayerSide.Enemy;
                player.location = PlayerLocation.Right;
                player.Configure();
            }

            scene.players.Add(player);
        }

        {
            // The neutral object comes from the inspector, else from the current FieldPlaceables
            // object, else from a new empty "Neutral" object under the builder, so this slot
            // always has an object to hold a player.
            FieldPlaceables placeables = FieldPlaceables.current;
            if (placeables) scene.placeables = placeables.transform;

            BattlePlayerBase player = null;

            if (!neutralArmy && placeables != null) neutralArmy = placeables.gameObject;
            if (!neutralArmy)
            {
                neutralArmy = new GameObject("Neutral");
                neutralArmy.transform.SetParent(transform, false);
            }

            player = neutralArmy.GetComponent<BattlePlayerBase>();
            if (player) player.location = PlayerLocation.Center;

            if (!player && scene.configuration != null)
            {
                player = scene.configuration.CreateBattlePlayer(PlayerLocation.Center, neutralArmy);
                if (player)
                {
                    player.location = PlayerLocation.Center;
                    player.Configure();
                }
            }

            if (!player)
            {
                // The neutral fallback is the plain BattlePlayerBase component with
                // PlayerSide.Neutral.
                player = neutralArmy.AddComponent<BattlePlayerBase>();
                player.side = PlayerSide.Neutral;
                player.location = PlayerLocation.Center;
                player.Configure();
            }

            scene.players.Add(player);
        }

        // Scripts on the builder come first in the list, then those on the scene. OnLoadScripts
        // receives this list before it is copied into scene.scripts.
        List<BattleSceneScriptBase> scripts = new List<BattleSceneScriptBase>();
        scripts.AddRange(GetComponents<BattleSceneScriptBase>());
        scripts.AddRange(scene.GetComponents<BattleSceneScriptBase>());

        scene.OnLoadScripts(scripts);

        scene.scripts = scripts.ToArray();
        // Sorts with the comparison a.priority - b.priority, so lower priorities come first; for
        // example, priorities 5, -1, 0 end up as -1, 0, 5.
        PPUtilities.BubbleSort(scene.scripts, ((a, b) => a.priority - b.priority));

        // The scene is activated before Launch starts because Unity cannot start a coroutine on an
        // inactive GameObject.
        scene.gameObject.SetActive(true);
        scene.StartCoroutine(scene.Launch());
    }
}
