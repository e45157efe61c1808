/*
 * Tutorial message whose body sits at one of four corner offsets chosen by down and right, and
 * which closes when its button is tapped. WaitTutorial returns a tutorial state that holds phases
 * until the message closes, closing it itself once the given time has passed.
 */
using UnityEngine;

public class BattleTutorialMessageCorner : BattleTutorialMessage
{
    public PPButtonBase button;
    public Transform body;
    public Vector2 offset;

    private bool _down;
    private bool _right;

    public bool down
    {
        get { return _down; }
        // Setting either flag repositions the body at once.
        set { _down = value; Place(); }
    }

    public bool right
    {
        get { return _right; }
        set { _right = value; Place(); }
    }

    private void Start()
    {
        Place();
        if (button)
            button.Tap = b => Close();
    }

    private void Place()
    {
        if (!body)
            return;

        // For example, offset (2, 3) with right and down false gives (2, −3); with both true it
        // gives (−2, 3).
        body.localPosition = new Vector3(_right ? -offset.x : offset.x, _down ? offset.y : -offset.y, body.localPosition.z);
    }

    public BattleTutorialState WaitTutorial(float time)
    {
        return new WaitState { message = this, time = time };
    }

    private class WaitState : BattleTutorialState
    {
        public BattleTutorialMessageCorner message;
        public float time;
        private float? _end;

        private bool Hold(out bool done)
        {
            // The timer starts at the state's first call, not when the state is created.
            if (_end == null)
                _end = Time.time + time;

            if (message && !message.isClosed && Time.time >= _end.Value)
                message.Close();

            // A destroyed or closed message counts as done, so a tap ends the wait early.
            done = !message || message.isClosed;
            return !done;
        }

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            return Hold(out done);
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            return Hold(out done);
        }
    }
}
