/*
 * Steers a ship through interchangeable movement states. Each state turns every frame into a
 * thrust direction in the ship's local space and a heading angle, which callers read from
 * requestedRelativeDirection and requestedRelativeAngle. ShipMovementManager keeps states
 * registered for bands of absolute enemy angle and distance. It picks one at random among those
 * whose band fits and skips the state picked two choices back. Each state counts time since Enter
 * and asks its completion delegate on every Update; once done, the manager moves to the chained
 * next state or picks again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackwardTurnToEnemy : ShipMovementState
{
    public BackwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // Half the distance is compared with the ship's range: at MaxRange 10, a distance of 25
        // gives 12.5 and the ship moves forward, while 18 gives 9 and it backs away, still facing
        // the target.
        if (distanceToEnemy * 0.5f > owner.MaxRange)
            m_relativeDirection = Vector3.up;
        else
            m_relativeDirection = Vector3.down;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class DriftTurnToEnemy : ShipMovementState
{
    public DriftTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // No thrust is requested; the ship only turns toward the target.
        m_relativeDirection = Vector3.zero;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner,target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ForwardAwayFromEnemy : ShipMovementState
{
    public ForwardAwayFromEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = Vector3.up;
        // Adding 180 points the heading away from the target, so forward thrust moves away from
        // it; results lie in (0, 360], so -90 becomes 90.
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target) + 180;
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }

    public override void Enter( )
    {
        base.Enter();
    }
}

public class ForwardStrafeTurnToEnemy : ShipMovementState
{
    public ForwardStrafeTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // Thrust follows the normalized direction to the target in the ship's own frame while the
        // ship turns toward it.
        m_relativeDirection = RelativeVector(owner,target);
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ForwardTurnToEnemy : ShipMovementState
{
    public ForwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = Vector3.up;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ForwardTurnToEnemyUntilAtRange : ShipMovementState
{
    public ForwardTurnToEnemyUntilAtRange(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // Each frame this sets the same direction and angle as ForwardTurnToEnemy; any difference
        // comes from the completion delegate and next state it is built with.
        m_relativeDirection = Vector3.up;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class ShipMovementManager
{
    /// <summary>
    /// Registration record: the state is a candidate when the absolute enemy angle and the distance
    /// both lie within these inclusive bounds.
    /// </summary>
    private class StateItem
    {
        public float minAngle;
        public float maxAngle;
        public float minDistance;
        public float maxDistance;
        public ShipMovementState state;
    }
    private ShipMovementState m_currentState = null;
    /// <summary>
    /// The last two picks made by ChangeState; chained next states taken in Update do not enter
    /// this history.
    /// </summary>
    private ShipMovementState m_lastState = null;
    private ShipMovementState m_beforeLastState = null;
    List<StateItem> m_states = new List<StateItem>();
    
    public void ChangeState(float relativeAngleToEnemy, float distanceToEnemy)
    {
        // The current state is exited before the search. When no band matches, that state stays
        // current without a new Enter, and the history is unchanged.
        if (m_currentState != null)
            m_currentState.Exit();
        
        float absoluteAngleToEnemy = Mathf.Abs(relativeAngleToEnemy);
        List<ShipMovementState> candidates = new List<ShipMovementState>();
        
        foreach (StateItem stateItem in m_states)
        {
            // Only the state picked two choices ago is excluded, so A-B-A alternation is blocked
            // while repeating the last pick is allowed: after A then B, A is skipped but B may
            // come again.
            if (absoluteAngleToEnemy >= stateItem.minAngle
                && absoluteAngleToEnemy <= stateItem.maxAngle
                && distanceToEnemy >= stateItem.minDistance
                && distanceToEnemy <= stateItem.maxDistance
                && stateItem.state != m_beforeLastState)
                    candidates.Add(stateItem.state);
        }
        
        if (candidates.Count > 0)
        {
            // Random.Range with int bounds excludes the upper bound, so every candidate index can
            // be drawn.
            m_currentState = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            m_currentState.Enter();
            m_beforeLastState = m_lastState;
            m_lastState = m_currentState;
        }
    }

    public void AddState(float minAngle, float maxAngle, float minDistance, float maxDistance, ShipMovementState state)
    {
        // Bands may overlap. A state registered under two bands that both match appears twice
        // among the candidates and is twice as likely to be picked.
        m_states.Add(new StateItem { maxAngle = maxAngle, minAngle = minAngle, maxDistance = maxDistance, minDistance = minDistance, state = state });
    }

    public void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // Until a state has been picked, a frame only tries to pick one; the picked state's first
        // Update runs on the next call.
        if (m_currentState == null)
        {
            ChangeState(relativeAngleToEnemy, distanceToEnemy);
            return;
        }
        
        m_currentState.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
        
        // After a switch, the requested direction and angle come from the new state's stored
        // values until its own Update runs.
        if (m_currentState.isComplete)
        {
            if (m_currentState.nextState == null)
            {
                ChangeState(relativeAngleToEnemy, distanceToEnemy);
                return;
            }
            
            // A chained next state is given Enter, so its timer and completion flag start fresh.
            m_currentState = m_currentState.nextState;
            m_currentState.Enter();
        }
    }

    public Vector2 requestedRelativeDirection
    {
        get
        {
            // With no state, the ship requests no thrust and no turn.
            if (m_currentState == null)
                return Vector2.zero;
            
            return m_currentState.relativeDirection;
        }
    }

    public float requestedRelativeAngle
    {
        get
        {
            if (m_currentState == null)
                return 0;
            
            return m_currentState.relativeAngle;
        }
    }

    public override string ToString()
    {
        if (m_currentState == null)
            return "null";
        
        return m_currentState.ToString();
    }
}

public class ShipMovementState
{
    /// <summary>
    /// Snapshot handed to a completion delegate, where time is seconds since the state's last
    /// Enter.
    /// </summary>
    public struct CompletionEvalData
    {
        public Ship owner;
        public Ship target;
        public float relativeAngleToTarget;
        public float distanceToTarget;
        public float time;

        public CompletionEvalData(Ship owner, Ship target, float relativeAngleToTarget, float distanceToTarget, float time)
        {
            this.owner = owner;
            this.target = target;
            this.relativeAngleToTarget = relativeAngleToTarget;
            this.distanceToTarget = distanceToTarget;
            this.time = time;
        }
    }

    protected Vector2 m_relativeDirection = Vector2.zero;
    protected float m_relativeAngle = 0;
    /// <summary>
    /// When null, Update never marks the state complete.
    /// </summary>
    private readonly System.Func<CompletionEvalData, bool> _checkCompletion = null;
    private readonly ShipMovementState m_nextState;
    private float _time = 0;

    /// <summary>
    /// Set only by Update and cleared only by Enter, so a finished state stays complete until it is
    /// entered again.
    /// </summary>
    public bool isComplete
    {
        get;
        private set;
    }

    public Vector2 relativeDirection
    {
        get
        {
            return m_relativeDirection;
        }
    }

    public float relativeAngle
    {
        get
        {
            return m_relativeAngle;
        }
    }

    public ShipMovementState nextState
    {
        get
        {
            return m_nextState;
        }
    }

    protected ShipMovementState(ShipMovementState nextState, System.Func<CompletionEvalData, bool> checkCompletion)
    {
        _checkCompletion = checkCompletion;
        m_nextState = nextState;
    }

    public virtual void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // State objects are reused across picks, so Enter must run before each reuse to restart
        // this timer and the completion flag.
        _time += UnityEngine.Time.deltaTime;

        if (_checkCompletion != null)
        {
            var completionEval = new CompletionEvalData(owner, target, relativeAngleToEnemy, distanceToEnemy, _time);
            if (_checkCompletion(completionEval))
                isComplete = true;
        }
    }

    public virtual void Enter()
    {
        isComplete = false;
        _time = 0f;
    }

    public virtual void Exit() { }

    protected float CalculateRelativeAngleToTargetLeading(Ship owner, Ship target)
    {
        Vector2 shipDirection = owner.Transform.up;
        Vector2 vectorToEnemy = (target.Transform.position + new Vector3(target.Rigidbody2D.velocity.x, target.Rigidbody2D.velocity.y, 0)) - owner.Transform.position;
        // Atan2 of the cross and dot products gives the signed angle from the ship's up axis to
        // the aim point, in degrees within (-180, 180], with positive meaning counterclockwise.
        // With up (0, 1) and the aim point at (1, 0), cross is -1 and dot is 0, giving -90. Here
        // the aim point is the target position plus one second of its velocity.
        return Mathf.Atan2(shipDirection.x * vectorToEnemy.y - vectorToEnemy.x * shipDirection.y, shipDirection.x * vectorToEnemy.x + shipDirection.y * vectorToEnemy.y) % (2f * Mathf.PI) * Mathf.Rad2Deg;
    }
    
    protected float CalculateRelativeAngleToTarget(Ship owner, Ship target)
    {
        Vector2 shipDirection = owner.transform.up;
        Vector2 vectorToEnemy = (target.transform.position) - owner.transform.position;
        // The same signed angle as the leading version, aimed at the target's current position.
        return Mathf.Atan2(shipDirection.x * vectorToEnemy.y - vectorToEnemy.x * shipDirection.y, shipDirection.x * vectorToEnemy.x + shipDirection.y * vectorToEnemy.y) % (2f * Mathf.PI) * Mathf.Rad2Deg;
    }

    protected Vector2 InverseVelocityVector(Ship owner)
    {
        // The opposite of the current velocity in local space, normalized, serves as a braking
        // thrust; at rest, Unity's normalized returns a zero vector.
        return -owner.Transform.InverseTransformDirection(owner.Rigidbody2D.velocity).normalized;
    }
    
    protected Vector2 RelativeVector(Ship owner, Ship target)
    {
        return owner.Transform.InverseTransformDirection(target.Transform.position - owner.Transform.position).normalized;
    }
}

public class SidewaysTurnToEnemy : ShipMovementState
{
    public SidewaysTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // Strafes right for a negative caller angle and left otherwise, including zero, while
        // turning toward the predicted target position.
        if (relativeAngleToEnemy < 0)
            m_relativeDirection = Vector3.right;
        else
            m_relativeDirection = Vector3.left;
        
        m_relativeAngle = CalculateRelativeAngleToTargetLeading(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class StopTurnToEnemy : ShipMovementState
{
    public StopTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        // Faces the target while thrusting against the current velocity to come to a halt.
        m_relativeDirection = InverseVelocityVector(owner);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}

public class TurnToEnemyWaitForward : ShipMovementState
{
    private bool m_braking;

    public TurnToEnemyWaitForward(bool braking, ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
        m_braking = braking;
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // The check reads relativeAngle, which still holds last frame's angle; for example, 3
        // degrees last frame gives forward thrust. Beyond 5 degrees without braking, the direction
        // keeps its previous value, which is zero at first.
        if (Mathf.Abs(relativeAngle) < 5)
            m_relativeDirection = Vector3.up;
        else if (m_braking)
            m_relativeDirection = InverseVelocityVector(owner);
        m_relativeAngle = CalculateRelativeAngleToTargetLeading(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
