/*
 * Runs the per-turn countdown shown in battle. Tick starts a coroutine only while the player-turn
 * sprite is visible. Each frame it lowers the active side's timer by unscaled time, shows whole
 * seconds in a colored label from 11 seconds down, and fades that side's icon; when time runs out
 * it starts a spinning refresh icon. GetMin, GetMax and GetIncrement take the armageddon value,
 * then the late-round value, then the early one, skipping non-positive armageddon and late values.
 * Increment uses them to add time to a timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TableTimeData = BravelandOnline.Core.Tables.TurnTimeData;

public class BattleSceneTimer : MonoBehaviour
{
    public PPSprite enemyTurn;
    public PPSprite playerTurn;

    public PPSprite refreshIcon;
    public PPSprite enemyTurnIcon;
    public PPSprite playerTurnIcon;

    public PPTextMesh timerLabel;
    public TextMesh charSize;

    public bool isPlayer;

    public float enemyTimer;
    public float playerTimer;

    public int currentRound;

    public bool armageddonMode;

    public TableTimeData turnTime = BravelandOnline.Core.Tables.TurnTime;
    public int defenseCount;

    IEnumerator _timerCoroutine;
    IEnumerator _refreshCoroutine;

    /// <summary>
    /// True only while the player-turn sprite is visible and the player's time has run out.
    /// </summary>
    public bool isOver
    {
        get { return playerTurn.opacityController.opacity != 0f && playerTimer <= 0f; }
    }

    /// <summary>
    /// Does nothing while the player-turn sprite is hidden. The started coroutine is stored so
    /// StopTick can stop it.
    /// </summary>
    public void Tick()
    {
        if (playerTurn.opacityController.opacity == 0f)
        {
            return;
        }

        StartCoroutine(_timerCoroutine = TimerCoroutine());
    }

    public void StopTick()
    {
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
        }
    }

    public int GetMax()
    {
        if (armageddonMode && turnTime.ArmageddonMax > 0)
        {
            return turnTime.ArmageddonMax;
        }

        // Late values apply from round LateRound onward. For example, with LateRound 10, round 9
        // uses early values and round 10 uses late ones, unless armageddon mode supplies its own.
        if ((currentRound >= turnTime.LateRound) && (turnTime.LateMax > 0))
        {
            return turnTime.LateMax;
        }

        return turnTime.EarlyMax;
    }

    public int GetMin()
    {
        if (armageddonMode && turnTime.ArmageddonMin > 0)
        {
            return turnTime.ArmageddonMin;
        }

        if ((currentRound >= turnTime.LateRound) && (turnTime.LateMin > 0))
        {
            return turnTime.LateMin;
        }

        return turnTime.EarlyMin;
    }

    public int GetIncrement()
    {
        if (armageddonMode && turnTime.ArmageddonIncrement > 0)
        {
            return turnTime.ArmageddonIncrement;
        }

        if ((currentRound >= turnTime.LateRound) && (turnTime.LateIncrement > 0))
        {
            return turnTime.LateIncrement;
        }

        return turnTime.EarlyIncrement;
    }

    private IEnumerator TimerCoroutine()
    {
        while (true)
        {
            // When this condition fails, the loop starts the refresh animation, exits and clears
            // _timerCoroutine.
            if ((isPlayer && playerTimer > 0f) || enemyTimer > 0f)
            {
                // Any refresh animation still running from an earlier timeout is stopped, faded
                // out, and has its rotation reset.
                if (_refreshCoroutine != null)
                {
                    StopCoroutine(_refreshCoroutine);
                    StartCoroutine(iconOpacityCoroutine(refreshIcon));
                    refreshIcon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                }

                float turnTimer = isPlayer ? playerTimer : enemyTimer;
                // Truncate drops the fraction, so 7.8 seconds shows as 7.
                string timerText = isPlayer ? System.Math.Truncate(playerTimer).ToString() : System.Math.Truncate(enemyTimer).ToString();

                if (!isPlayer)
                {
                    if (turnTimer > 11f)
                    {
                        enemyTurnIcon.opacity = 1f;
                    }
                    else
                    {
                        StartCoroutine(iconOpacityCoroutine(enemyTurnIcon));
                    }
                }

                if (isPlayer)
                {
                    if (turnTimer > 11f)
                    {
                        playerTurnIcon.opacity = 1f;
                    }
                    else
                    {
                        StartCoroutine(iconOpacityCoroutine(playerTurnIcon));
                    }
                }

                // Above 11 seconds the label is blank. The bands (10, 11], (5, 10] and 5 or below
                // each get their own color.
                if (turnTimer > 11f)
                {
                    timerLabel.text = string.Empty;
                }
                else if (turnTimer > 10f)
                {
                    timerLabel.text = "<color=#fff338>" + timerText + "</color>";
                }
                else if (turnTimer > 5f)
                {
                    timerLabel.text = "<color=#ff8627>" + timerText + "</color>";
                }
                else
                {
                    timerLabel.text = "<color=#e13d1b>" + timerText + "</color>";
                }

                // Only the active side's timer drops, and it uses unscaled frame time so game time
                // scaling does not change the countdown.
                playerTimer -= isPlayer ? Time.unscaledDeltaTime : 0f;
                enemyTimer -= !isPlayer ? Time.unscaledDeltaTime : 0f;
            }
            else
            {
                StartCoroutine(_refreshCoroutine = AppearRefreshCoroutine());
                break;
            }

            yield return null;
        }
        _timerCoroutine = null;
    }

    private IEnumerator AppearRefreshCoroutine()
    {
        timerLabel.text = string.Empty;

        // Fades the icon in by 0.05 per frame, about 20 frames from 0, then turns it 3 degrees per
        // frame until the coroutine is stopped.
        while (refreshIcon.opacity < 1f)
        {
            refreshIcon.opacity += 0.05f;
            yield return null;
        }

        refreshIcon.opacity = 1f;

        float refreshAngle = 0f;
        while (true)
        {
            refreshAngle -= 3f;
            refreshIcon.transform.localRotation = Quaternion.Euler(0f, 0f, refreshAngle);

            yield return null;
        }
    }

    /// <summary>
    /// Fades a sprite out by 0.05 per frame and sets it to exactly 0 at the end.
    /// </summary>
    private IEnumerator iconOpacityCoroutine(PPSprite sprite)
    {
        while (sprite.opacity > 0f)
        {
            sprite.opacity -= 0.05f;
            yield return null;
        }

        sprite.opacity = 0f;
    }

    public float Increment(float time)
    {
        // One second is held out during the calculation and added back, so the result is never
        // below the input. With increment 5, min 10 and max 30, an input of 20 becomes 19, then
        // 24, and returns 25. An input of 40 gives 39 + 5 = 44, clamped to 30, but the final Max
        // keeps 39 and returns 40. An input of 0.5 becomes -0.5, floors to 0, rises to 5, is
        // clamped up to 10 and returns 11.
        time -= 1f;
        float originalTime = time;

        time = Mathf.Max(0f, time);
        time += GetIncrement();
        time = Mathf.Max(originalTime, Mathf.Clamp(time, GetMin(), GetMax()));

        return time + 1f;
    }
}
