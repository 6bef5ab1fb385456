/*
 * Moves a lawnmower model and spins its two wheel transforms to match. The movement and turn hooks
 * store a signed spin speed for each wheel, and Update applies those speeds each frame, scaled by
 * frame time and the game's time multiplier. The pro flag makes moves, turns and wheel spin
 * faster, and Do_MoveTowards provides a direct eased move to a world position.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class CharacterModel_Lawnmower : CharacterModel
    {
        [Header("Lawnmower")]
        [SerializeField] private Transform leftWheel;
        [SerializeField] private Transform rightWheel;
        [SerializeField] private bool isProLawnmower;

        private float leftRotation, rightRotation;
        private Vector3 _rotation;

        public bool IsProLawnmower { get { return isProLawnmower; } }

        public async Awaitable Do_MoveTowards (Vector3 position)
        {
            Vector3 startingPosition = transform.localPosition;
            // Assigning the world target and then reading localPosition converts the target into
            // parent-local space. The lerp then drives the local position from the start to that
            // point.
            transform.position = position;

            Vector3 endingPosition = transform.localPosition;
            // Example: a distance of 4 units at the regular 1 per unit gives 4 seconds, while a
            // pro mower takes 3.
            float duration = Vector3.Distance(startingPosition, endingPosition) * get_MoveTimePerTile();

            on_MoveStart();
            await Awaitables.Do_Vector3Lerp(v3 => transform.localPosition = v3,
                startingPosition, endingPosition, duration, EaseType.None);

            on_MoveEnd(true);
        }

        protected override float get_MoveTimePerTile ()
        {
            return isProLawnmower ? 0.75f : 1f;
        }
        protected override float get_MoveTimePerAngle ()
        {
            return isProLawnmower ? 0.0075f : 0.01f;
        }

        protected float get_RotationSpeed ()
        {
            return isProLawnmower ? 300f : 200f;
        }
        protected override bool get_PausesWhenTurning ()
        {
            return true;
        }
        protected override bool get_InvertMovementPenalties ()
        {
            return true;
        }

        protected override void on_MoveStart ()
        {
            this.leftRotation = this.get_RotationSpeed();
            this.rightRotation = this.leftRotation;
        }

        protected override void on_MoveEnd (bool isFinalStop)
        {
            this.leftRotation = 0f;
            this.rightRotation = 0f;
        }

        protected override void on_TurnStart (float deltaAngle)
        {
            // Turning spins the wheels in opposite directions, with the sign following the turn
            // direction.
            this.leftRotation = this.get_RotationSpeed() * Mathf.Sign(deltaAngle);
            this.rightRotation = -leftRotation;
        }

        protected override void on_TurnEnd ()
        {
            this.leftRotation = 0f;
            this.rightRotation = 0f;
        }

        private void Update ()
        {
            _rotation.z = leftRotation;
            // Example: pro speed 300, a 0.02 s frame and a multiplier of 1 give a 6 degree step
            // around local z.
            _rotation.z *= Time.deltaTime * TimeManager.StaticTimeMultiplier;

            if (!Mathf.Approximately(_rotation.z, 0f))
            {
                leftWheel.Rotate(_rotation);
            }

            // The right wheel's speed is negated here. During a straight move the two wheels
            // therefore get opposite z steps, and during a turn (where rightRotation is
            // -leftRotation) they get the same step.
            _rotation.z = -rightRotation;
            _rotation.z *= Time.deltaTime * TimeManager.StaticTimeMultiplier;

            if (!Mathf.Approximately(_rotation.z, 0f))
            {
                rightWheel.Rotate(_rotation);
            }
        }
    }
}
