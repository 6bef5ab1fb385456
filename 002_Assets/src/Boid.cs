/*
 * Steers one 2D flocking agent each frame and moves it inside a wrapped rectangle.
 * Do_SetStartValues places the agent and gives it a random heading. Each Do_Simulate call then
 * builds a raycast avoidance vector, adds separation, cohesion and alignment from the other boids
 * plus random noise, turns the heading partway toward the result, steps forward and wraps the
 * position. The heading is stored both as an angle in degrees (direction) and as a unit vector
 * (directionVector). do_RotateTowards updates the two together, and other boids read
 * directionVector for alignment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class Boid : MonoBehaviour
    {
        [SerializeField]
        private Transform rotateTransform;
        [SerializeField]
        private Transform seperationPointer;
        [SerializeField]
        private Transform alignmentPointer;
        [SerializeField]
        private Transform cohesionPointer;
        [SerializeField]
        private Transform directionPointer;
        [SerializeField]
        private LayerMask raycastMask = (LayerMask)0;
        /// <summary>
        /// Angles in degrees added to the heading for each probe ray. Element 0 is treated as the
        /// straight-ahead probe, and the array order decides which clear ray wins.
        /// </summary>
        [SerializeField]
        private float[] raycastAngles = null;

        [SerializeField]
        private Transform raycastTest;

        /// <summary>
        /// The boid's own collider; ray hits on it, or on anything touching it, are ignored.
        /// </summary>
        [SerializeField]
        private Collider2D collider;



        /// <summary>
        /// The ceiling is twice the floor, e.g. 0.6 once Do_SetStartValues sets minSpeed to 0.3.
        /// </summary>
        private float maxSpeed => minSpeed * 2;

        public Vector2 directionVector { get; private set; } = Vector2.zero;

        // Boid params

        private const float acceleration = 0.5f;

        private const float viewAngle = 110;
        private const float turnSpeed = 2;

        // steering
        private const float avoidanceRange = 2;
        private const float seperationRange = 3;
        private const float alignmentRange = 5;
        private const float cohesionRange = 7;

        private const float avoidanceFactor = 3;
        private const float seperationFactor = 3;
        private const float alignmentFactor = 1;
        private const float cohesionFactor = 1;
        private const float noiseFactor = 1;

        private float currentSpeed = 1;
        private float minSpeed = 1;

        /// <summary>
        /// Heading in degrees, counterclockwise from +Y, so 90 points along -X.
        /// </summary>
        private float direction;

        /// <summary>
        /// Radians-to-degrees and degrees-to-radians factors used by do_RotateVector.
        /// </summary>
        private const float rotateConst1 = 360 / (2 * Mathf.PI);
        private const float rotateConst2 = (2 * Mathf.PI) / 360;

        private bool debug;

        public Vector2 Get_Position()
        {
            return new Vector2(transform.localPosition.x, transform.localPosition.y);
        }

        public float Get_Rotation()
        {
            return direction;
        }

        public void Do_SetStartValues(Vector2 startPosition)
        {
            debug = true;
            seperationPointer.gameObject.SetActive(false);
            alignmentPointer.gameObject.SetActive(false);
            cohesionPointer.gameObject.SetActive(false);
            directionPointer.gameObject.SetActive(false);

            transform.localPosition = startPosition;
            // This is the integer overload of Random.Range, so the start heading is a whole degree
            // from 0 to 359.
            direction = Random.Range(0, 360);
            // Lerping from direction to itself keeps the angle but sets directionVector and the
            // visual rotation to match it.
            do_RotateTowards(direction);

            minSpeed = 0.3f;
            currentSpeed = minSpeed;
        }

        private void OnDrawGizmos()
        {
        }

        public void Do_Simulate(List<Boid> boids)
        {
            // Avoidance is computed first because its isAvoiding flag decides whether flocking and
            // noise count this frame.
            var avoidanceVector = get_AvoidanceVector(out bool isAvoiding);
            var targetVector = get_TargetVector(boids);
            var noise = get_Noise();

            var rotateVector = avoidanceVector;

            // While the preferred ray is blocked, only the avoidance vector steers.
            if (!isAvoiding)
            {
                rotateVector += targetVector + noise;
            }

            do_RotateTowards(rotateVector);
            do_MoveForward();

            do_WrapPosition();

            // Places the debug pointer at the heading vector's offset.
            directionPointer.localPosition = directionVector;
        }

        private Vector2 get_AvoidanceVector(out bool isAvoiding)
        {
            // Used when every ray is blocked: the reversed heading scaled by 3, with isAvoiding
            // left true. An empty raycastAngles array gives the same result.
            var avoidanceVector = -directionVector * avoidanceFactor;
            isAvoiding = true;
            for (int i = 0; i < raycastAngles.Length; i++)
            {
                var isHit = do_Raycast(raycastAngles[i], out var rayDirection);

                if (debug)
                    Debug.DrawLine(transform.position, new Vector3(transform.position.x + rayDirection.x, transform.position.y + rayDirection.y, transform.position.z), isHit ? Color.red : Color.green);

                // The first clear ray in array order decides. If it is element 0, the boid is not
                // avoiding and the ray (length 2) is only a bias. Any later clear ray is scaled by
                // avoidanceFactor to length 6 and overrides flocking.
                if (!isHit)
                {
                    avoidanceVector = rayDirection;
                    isAvoiding = i != 0;

                    if (!isAvoiding) break;
                    else avoidanceVector *= avoidanceFactor;
                    break;
                }
            }

            return avoidanceVector;
        }

        private Vector2 get_TargetVector(List<Boid> boids)
        {
            var speratorVector = Vector2.zero;
            var seperationCount = 0;

            var alignmentVector = Vector2.zero;
            var alignmentCount = 0;

            var cohesionVector = Vector2.zero;
            var cohesionCount = 0;

            var currentPosition = Get_Position();

            for (int i = 0; i < boids.Count; i++)
            {
                // Skips itself by reference so its own position never counts as a neighbour.
                if (boids[i] == this) continue;
                var otherPosition = boids[i].Get_Position();

                var distance = Vector2.Distance(currentPosition, otherPosition);

                //Seperation
                if (distance < seperationRange)
                {
                    // Separation counts every boid within range, whatever the view angle. Each
                    // push is a unit vector away weighted by 1/distance, so a neighbour 0.5 away
                    // adds length 2 and one 2 away adds 0.5.
                    speratorVector += (currentPosition - otherPosition).normalized / distance;
                    seperationCount++;
                }

                // neighbourhood 
                var angle = get_Angle(currentPosition, otherPosition);
                // Signed gap in degrees between the heading and the bearing to the neighbour.
                // Neighbours more than 110 degrees off either side are left out of cohesion and
                // alignment.
                var deltaAngle = Mathf.DeltaAngle(direction, angle);

                if (deltaAngle > 110 || deltaAngle < -110) // viewangle
                    continue;

                //Cohesion
                if (distance < cohesionRange)
                {
                    // Summed positions give the centroid of the visible neighbours within 7 units
                    // once averaged.
                    cohesionVector += otherPosition;
                    cohesionCount++;
                }

                // Alignment
                if (distance < alignmentRange)
                {
                    alignmentVector += boids[i].directionVector;
                    alignmentCount++;
                }  
            }

            // Each part stays zero when no neighbour qualified for it.
            if (seperationCount != 0)
            {
                speratorVector /= seperationCount;
                speratorVector *= seperationFactor;
            }

            if (alignmentCount != 0)
            {
                alignmentVector /= alignmentCount;
                // Normalizing gives alignment unit length, whatever the number of neighbours.
                alignmentVector.Normalize();
                alignmentVector *= alignmentFactor;
            }

            if (cohesionCount != 0)
            {
                cohesionVector /= cohesionCount;
                // Becomes a unit vector toward the centroid: a centroid at (2,0) seen from (0,0)
                // gives (1,0).
                cohesionVector = (cohesionVector - currentPosition).normalized;
                cohesionVector *= cohesionFactor;
            }

            seperationPointer.localPosition = speratorVector;
            alignmentPointer.localPosition = alignmentVector;
            cohesionPointer.localPosition = cohesionVector;

            return speratorVector + alignmentVector + cohesionVector;
        }

        private Vector2 get_Noise()
        {
            // Each component is uniform in [-1, 1].
            return new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * noiseFactor;
        }

        private bool do_Raycast(float angle, out Vector2 rayDirection)
        {
            // Rotates straight up by heading plus ray angle, then scales to length 2, the same as
            // the raycast distance avoidanceRange.
            rayDirection = do_RotateVector(Vector2.up, direction + angle);
            rayDirection = (rayDirection.normalized * 2);

            Vector2 origin = new(transform.position.x, transform.position.y);

            if(debug)
                Debug.DrawLine(origin, origin + rayDirection, Color.cyan);

            // RaycastAll returns every hit along the ray, so hits on the boid itself can be
            // skipped instead of ending the check.
            var hit = Physics2D.RaycastAll(origin, rayDirection, avoidanceRange, raycastMask);

            for (int i = 0; i < hit.Length; i++)
            {
                if (hit[i].collider == null || hit[i].collider == collider)
                    continue;

                if (hit[i].collider.IsTouching(collider))
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves halfway toward minSpeed times the multiplier, then clamps to [minSpeed, maxSpeed].
        /// With current 0.3, min 0.3 and multiplier 3, the target 0.9 gives 0.6, which equals the
        /// cap.
        /// </summary>
        private void do_SetSpeed(float targetMultiplier)
        {
            currentSpeed = Mathf.Clamp(Mathf.Lerp(currentSpeed, minSpeed * targetMultiplier, acceleration), minSpeed, maxSpeed);
        }

        private void do_MoveForward()
        {
            var rotateVector = new Vector2(0, 1);
            rotateVector = do_RotateVector(rotateVector, direction);

            // Moves at currentSpeed units per second: at 0.3 with a 0.02 s frame, the step is
            // 0.006. z is reset to 0.
            rotateVector *= currentSpeed * Time.deltaTime;

            transform.localPosition = new Vector3(transform.localPosition.x + rotateVector.x, transform.localPosition.y + rotateVector.y, 0);
        }

        private void do_WrapPosition()
        {
            Vector2 wrapPos = new Vector2(transform.localPosition.x, transform.localPosition.y);

            // Wraps into x in [-10, 10] and y in [-5, 5] with one shift per axis, e.g. x = 10.2
            // becomes -9.8.
            if (wrapPos.x < -10)
                wrapPos.x += 20;
            else if(wrapPos.x > 10)
                wrapPos.x -= 20;

            if (wrapPos.y < -5)
                wrapPos.y += 10;
            else if (wrapPos.y > 5)
                wrapPos.y -= 10;

            transform.localPosition = new Vector3(wrapPos.x, wrapPos.y, 0);
        }

        private void do_RotateTowards(Vector2 vector)
        {
            // A vector whose components sum to about zero leaves the heading unchanged.
            if (Mathf.Approximately(vector.x + vector.y, 0))
                return;

            do_RotateTowards(get_Angle(vector));
        }

        private void do_RotateTowards(float angle)
        {
            // LerpAngle takes the short way round 360 and covers turnSpeed * deltaTime of the gap
            // per call, about 3.3 percent at 60 fps.
            direction = Mathf.LerpAngle(direction, angle, turnSpeed * Time.deltaTime);
            directionVector = do_RotateVector(Vector2.up, direction);

            rotateTransform.localEulerAngles = new Vector3(0, 0, direction);
        }



        private Vector2 do_RotateVector(Vector2 v2, float angle)
        {
            // Takes v2's angle with Atan2, converts it to degrees, adds angle, converts back and
            // returns the unit vector. Rotating Vector2.up (90 degrees) by 90 gives (-1, 0).
            angle = (Mathf.Atan2(v2.y, v2.x) * rotateConst1 + angle) * rotateConst2;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)).normalized;
        }

        private float get_Angle(Vector2 vector)
        {
            // Positive counterclockwise from +Y, the same convention as direction: (-1, 0) gives
            // 90.
            return Vector2.SignedAngle(Vector2.up, vector);
        }

        private float get_Angle(Vector2 fromPosition, Vector2 toPosition)
        {
            return get_Angle(toPosition - fromPosition);
        }

    }
}
